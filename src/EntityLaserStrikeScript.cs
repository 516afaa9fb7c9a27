using UnityEngine;

// Laser Strike Entity: the mark a laser bolt leaves on the ground, removed after its life

public class EntityLaserStrikeScript : WorldEntityBehaviour
{
	float life = 1;

	protected override void EntityStart()
	{
	}

	protected override void EntityUpdate()
	{
		life -= Time.deltaTime;
		if (life <= 0)
			Entity.Destroy();
	}
}
