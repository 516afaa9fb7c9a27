/*
 * A ground turret watches for the player while ship systems are on and the mode is not
 * LevelEntryMode. It needs the player within 40 units with a clear line of sight, waits a random
 * noticing delay, then raises LockLevel from 0 to 6, one step per lock delay. Update only decides
 * whether the turret is ready. Firing happens in EntityPostUpdate and also needs PermittedToFire,
 * a public flag this class clears after each shot but never sets. Destruction adds score, leaves
 * smoke and places a new turret.
 */
using System;
using System.Linq;
using UnityEngine;

// Turret Entity

public class EntityTurretScript : EntityDamageable
{
	private float laserCooldown; // cooldown before turret can fire again
	private float lockCooldown; // cooldown between each turret lock level increase
	private float noticePlayerCooldown; // determines how long turret spends 'noticing' player before targetting
	public int LockLevel; // turret lock level: 0-6 (six is fully locked)
	private float lastPlayerYaw; // tracks player yaw to reset lock
	public bool ReadyToFireAtPlayer; // whether the turret sees the player and its laser is cooled down
	public bool PermittedToFire; // whether or not this turret has permission to fire this tick

	protected override void EntityStart()
	{
		Health = 1000;
		// Random starting cooldowns stop turrets spawned together from locking or firing on the
		// same frames.
		laserCooldown = UnityEngine.Random.Range(0, 1f);
		lockCooldown = UnityEngine.Random.Range(0f, 3f);
		noticePlayerCooldown = UnityEngine.Random.Range(0f, 3);
	}

	protected override void EntityUpdate()
	{
		if (World.ShipDestroyed)
		{
			LockLevel = 0;
			return;
		}

		// The full model shows under 15 units and the terrain-blend model under 40, on all nine
		// copies.
		bool showTurretModel = Entity.RelativePlayerDistance2D < 15;
		bool showTurretBlendModel = Entity.RelativePlayerDistance2D < 40;

		All(t =>
		{
			t.Find("turret").gameObject.SetActive(showTurretModel);
			t.Find("turret_terrainblend").gameObject.SetActive(showTurretBlendModel);
		});

		World.Cooldown(ref laserCooldown);
		World.Cooldown(ref lockCooldown);
		World.Cooldown(ref noticePlayerCooldown);

		float playerDist = Entity.RelativePlayerDistance3D;

		if (World.ShipSystemsOn && World.ActiveMode.GetType() != typeof(LevelEntryMode))
		{
			// check line of sight
			if (playerDist < 40 && !Physics.Linecast(Entity.ObjectC.position + Entity.ObjectC.transform.up * 1,
					Entity.RelativePlayerPosition))
			{
				if (World.IsCool(noticePlayerCooldown))
				{
					// Readiness follows the laser cooldown only; the shot also waits for
					// PermittedToFire in post-update.
					ReadyToFireAtPlayer = World.IsCool(laserCooldown);

					if (playerDist < 40)
					{
						// lock turret if valid
						if (lockCooldown <= 0 && LockLevel < 6)
						{
							// Each lock step waits the level's lock delay, and reaching 6 restarts
							// the laser cooldown, so the player gets one fire delay of warning
							// after full lock.
							lockCooldown = Common.ByLevel<float>(World.WorldLevel, Common.TurretLockOnDelay);
							LockLevel += 1;

							if (LockLevel == 6)
							{
								laserCooldown = Common.ByLevel<float>(World.WorldLevel, Common.TurretFireDelay);
								Common.PlaySound(World.AudioTurretLockComplete);
							}
							else
								Common.PlaySound(World.AudioTurretLock);
						}
					}
					else
					{
						// otherwise reset it
						LockLevel = 0;
					}

					// A sharp yaw reversal, with input past 0.5 one way while the smoothed
					// previous yaw is past 0.5 the other way, breaks the lock.
					if (World.InputYaw < -0.5f && lastPlayerYaw > 0.5f || World.InputYaw > 0.5f && lastPlayerYaw < -0.5f)
					{
						LockLevel = 0;
					}

					// lastPlayerYaw follows input at rate 8 per second, so only a quick swing
					// trips the reversal test above.
					lastPlayerYaw = Mathf.Lerp(lastPlayerYaw, World.InputYaw, Time.deltaTime * 8);
				}
				else
				{
					ReadyToFireAtPlayer = false;
				}
			}
			else
			{
				// Losing range or sight drops the lock and starts a new 1–3 second noticing delay
				// before the turret can ready again.
				LockLevel = 0;
				noticePlayerCooldown = UnityEngine.Random.Range(1, 3f);
				ReadyToFireAtPlayer = false;
			}
		}
		else
		{
			LockLevel = 0;
			noticePlayerCooldown = UnityEngine.Random.Range(1f, 3f);
			ReadyToFireAtPlayer = false;
		}
	}

	protected override void EntityPostUpdate()
	{
		if (!World.ShipDestroyed && ReadyToFireAtPlayer && PermittedToFire)
		{
			// Each granted permission is used up by a single shot.
			PermittedToFire = false;
			var randOffset = TargetLockOffset();

			// Damage applies only when the offset is under 2; full lock gives a zero offset and
			// always hits, while partial lock draws each axis from 0 to 6.
			if (randOffset.magnitude < 2)
			{
				World.JitterShip(1);
				World.DamageShip(350, true);
				World.ShipActivePitch = UnityEngine.Random.Range(-4f, 4f);
				World.ShipActiveRoll = UnityEngine.Random.Range(-4f, 4f);
				World.ShipActiveYaw = UnityEngine.Random.Range(-4f, 4f);

				// Thrust jolts apply only in ManualMode.
				if (World.ActiveMode.GetType() == typeof(ManualMode))
				{
					World.ShipActiveLateralThrust = UnityEngine.Random.Range(-4f, 4f);
					World.ShipActiveVerticalThrust = UnityEngine.Random.Range(-4f, 4f);
				}
			}

			World.CreateLaserBeam(Entity.ObjectC.position, Entity.RelativePlayerPosition
				- World.PrimaryCamera.transform.up * 1 + randOffset);
			// The turret's own cooldown is 1.25 × fire delay ±10%, and the shared cooldown is the
			// fire delay ±10%; after a full-lock shot the own cooldown grows 2.5×, so a delay of 2
			// gives about 6.25.
			laserCooldown = Common.ByLevel<float>(World.WorldLevel, Common.TurretFireDelay) * 1.25f
				* UnityEngine.Random.Range(0.9f, 1.1f);
			World.TurretFireSharedCooldown = Common.ByLevel<float>(World.WorldLevel,
				Common.TurretFireDelay) * UnityEngine.Random.Range(0.9f, 1.1f);

			if (LockLevel == 6)
				laserCooldown *= 2.5f;
		}
	}

	Vector3 TargetLockOffset()
	{
		// Range(0, 0) returns 0, which removes all scatter at full lock.
		float posOffsetValue = LockLevel == 6 ? 0 : 1;
		return new Vector3(UnityEngine.Random.Range(0, posOffsetValue) * 6,
			UnityEngine.Random.Range(0, posOffsetValue) * 6,
			UnityEngine.Random.Range(0, posOffsetValue) * 6);
	}

	protected override void EntityDestroyed()
	{
		base.EntityDestroyed();

		Debug.Log($"Player destroyed Turret at {Entity.ObjectC.transform.position}");
		World.ShowGoodMessage("Turret Destroyed");
		World.StatEnemiesDestroyed += 1;
		World.StatScore += 100;

		World.CreateExplosion(Entity.ObjectC.transform.position);
		World.CreateTurretSmoke(Entity.ObjectC.transform.position, Quaternion.identity);
		// Jitter is 15 at zero distance and 0 at 50 units or more.
		World.JitterShip((1 - Mathf.Min(1, Entity.RelativePlayerDistance3D / 50)) * 15);
		Entity.Destroy();
		World.PlaceNewTurret(true);
	}
}
