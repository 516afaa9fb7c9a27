using UnityEngine;

// AMB Bolt Entity: the ship's weapon. Flies straight on through the wrapped world and explodes at
// the ground or beside a damageable entity.

public class EntityAMBBoltScript : WorldEntityBehaviour
{
	public float Speed;

	const float HitRange = 1.5f; // distance from a damageable entity that counts as a hit
	const float ExplosionDamage = 2000; // with ExplosionRange, destroys a 1000-health target up to 2.5 units away
	const float ExplosionRange = 5;
	float life = 3; // seconds before a bolt that hit nothing is removed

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

		// Damageable entities along this step; the offset is wrapped, so a target across the
		// world's edge is found too.
		foreach (WorldEntity e in World.Entities)
		{
			if (e == Entity || e.IsDestroyed() || !(e.Behaviour is EntityDamageable))
				continue;
			Vector3 offset = World.ClampVectorToWorld(e.Position - from);
			// Nearest point of the step to the target, as a share of the step.
			float along = Mathf.Clamp01(Vector3.Dot(offset, step) / Vector3.Dot(step, step));
			Vector3 miss = offset - step * along;
			if (miss.magnitude < HitRange)
			{
				Explode(e.Position - miss);
				return;
			}
		}

		// The ground: the terrain crossed during this step, or the bolt below it.
		if (Physics.Linecast(from, from + step) || to.y < World.TerrainMain.SampleHeight(to))
		{
			Explode(World.ClampVectorToTerrainHeight(to));
			return;
		}

		Entity.ObjectC.position = to;
	}

	void Explode(Vector3 point)
	{
		World.CreateExplosion(point);
		World.SplashDamage(Entity, point, ExplosionDamage, ExplosionRange);
		Entity.Destroy();
	}
}
