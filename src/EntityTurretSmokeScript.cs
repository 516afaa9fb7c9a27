/*
 * Plays the smoke particles once, with one random seed shared by all nine copies, then destroys
 * the object when Life, counting down from 15, reaches -2 (about 17 seconds).
 */
using System;
using UnityEngine;

// Turret Smoke Entity

public class EntityTurretSmokeScript : WorldEntityBehaviour
{
	public float Life = 15;
	bool particlesTriggered = false;

	protected override void EntityStart()
	{
		
	}

	protected override void EntityUpdate()
	{
		if (!particlesTriggered)
		{
			var randSeed = (uint)UnityEngine.Random.Range(0, 65536);

			All(tf =>
			{
				tf.GetComponentsInChildren<ParticleSystem>()[0].randomSeed = randSeed;
				tf.GetComponentsInChildren<ParticleSystem>()[0].Play();
			});

			particlesTriggered = true;
		}

		// delete
		Life -= UnityEngine.Time.deltaTime;

		if (Life <= -2)
		{
			Destroy(gameObject);
			return;
		}
	}
}
