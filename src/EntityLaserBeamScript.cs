using UnityEngine;

// Laser Beam Entity: a turret's shot, stretched from Origin to Target and thinning out over its
// short life

public class EntityLaserBeamScript : WorldEntityBehaviour
{
	public Vector3 Origin;
	public Vector3 Target;
	public AudioSource AudioLaserBeam;

	const float Life = 0.5f;
	float lifeLeft = Life;

	protected override void EntityStart()
	{
	}

	protected override void EntityUpdate()
	{
		lifeLeft -= Time.deltaTime;
		if (lifeLeft <= 0)
		{
			Entity.Destroy();
			return;
		}

		// The beam points along z from Origin (CreateLaserBeam turns it); z scale is its length.
		float width = lifeLeft / Life;
		Entity.ObjectC.localScale = new Vector3(width, width, Vector3.Distance(Origin, Target));
	}
}
