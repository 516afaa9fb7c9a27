using UnityEngine;

// Laser Bolt Entity: flies straight on through the wrapped world and leaves a laser strike where it
// meets the ground

public class EntityLaserBoltScript : WorldEntityBehaviour
{
	public float Speed;

	float life = 3;

	protected override void EntityStart()
	{
	}

	protected override void EntityUpdate()
	{
		life -= Time.deltaTime;
		if (life <= 0)
		{
			Entity.Destroy();
			return;
		}

		Vector3 from = Entity.ObjectC.position;
		Vector3 step = Entity.ObjectC.forward * Speed * Time.deltaTime;
		Vector3 to = World.ClampVectorToWorld(from + step);

		if (Physics.Linecast(from, from + step) || to.y < World.TerrainMain.SampleHeight(to))
		{
			World.CreateLaserStrike(World.ClampVectorToTerrainHeight(to), Quaternion.identity);
			Entity.Destroy();
			return;
		}

		Entity.ObjectC.position = to;
	}
}
