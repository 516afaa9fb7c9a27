using UnityEngine;

// Explosion Entity: plays its particles (its sound is started by WorldScript.CreateExplosion) and
// is removed after its life

public class EntityExplosionScript : WorldEntityBehaviour
{
	public AudioSource AudioExplosion;

	float life = 4;

	protected override void EntityStart()
	{
		All(t => t.GetComponentsInChildren<ParticleSystem>()[0].Play());
	}

	protected override void EntityUpdate()
	{
		life -= Time.deltaTime;
		if (life <= 0)
			Entity.Destroy();
	}
}
