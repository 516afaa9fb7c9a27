/*
 * A saucer enemy spawns StartDistance ahead of the camera with a random sideways offset, then
 * flies back along a path of 32 waypoints as DistanceToPlayer falls each frame. Every update it
 * eases a target frame (position, forward, right) toward the camera, then rebuilds and blends the
 * waypoints from that frame. It places the saucer between the two waypoints around its progress,
 * and a capped vertical velocity smooths its height. It removes itself after passing the camera,
 * or explodes and damages the ship when within 1 unit; EntityDestroyed adds score and resets the
 * spawn cooldown.
 */
using System;
using System.Linq;
using UnityEngine;

// Saucer Entity

public class EntitySaucerScript : EntityDamageable
{
	public float DistanceCloseRate = 20;
	public float StartDistance = 100;
	public float DistanceToPlayer;
	public float ApproachSideOffset;
	public Vector3 LastPosition;
	public Vector3 TargetPosition;
	public Vector3 TargetForward;
	public Vector3 TargetRight;
	public float LastY;
	public float MotionY;

	/// <summary>
	/// Index 0 sits at the target position and higher indices lie farther out along the approach; a
	/// zero vector marks a slot not yet built.
	/// </summary>
	Vector3[] waypoints = new Vector3[32];

	protected override void EntityStart()
	{
		Health = 1000;

		DistanceToPlayer = StartDistance;
		TargetPosition = World.PrimaryCamera.transform.position;
		TargetForward = World.PrimaryCamera.transform.forward;
		TargetRight = World.PrimaryCamera.transform.right;

		ApproachSideOffset = UnityEngine.Random.Range(-50f, 50f);
		LastPosition = TargetPosition + TargetForward * (DistanceToPlayer) +
			TargetRight * ApproachSideOffset;
		LastPosition.y = 35;
		// LastY starts at the spawn height of 35 with zero MotionY, so vertical smoothing begins
		// at rest.
		LastY = 35;
		MotionY = 0;
		
		for (int i = 0; i < waypoints.Length; i ++)
			waypoints[i] = Vector3.zero;

		Entity.ObjectC.transform.position = LastPosition;
	}

	/// <summary>
	/// Waypoint i lies at fraction t = i/32 of StartDistance forward and of the side offset; for
	/// example i = 16 gives t = 0.5, so 50 units forward and half the offset sideways.
	/// </summary>
	void BuildWaypoints()
	{
		for (int i = 0; i < waypoints.Length; i ++)
		{
			float interpValue = (float)i / waypoints.Length;
			Vector3 plotPos = TargetPosition + (TargetForward * (interpValue * StartDistance))
				+ (TargetRight * (ApproachSideOffset * interpValue));
			
			var terrainLoc = World.ClampVectorToWorld(plotPos);
			float terrainHeight = World.TerrainMain.SampleHeight(terrainLoc);

			// Height moves from the target's height at t = 0 toward max(target height, terrain + 4
			// + 4t) at the far end, so near points track the camera and far points clear the
			// ground.
			plotPos.y = Mathf.Lerp(TargetPosition.y, Mathf.Max(TargetPosition.y, terrainHeight + 4 + 4 * interpValue), interpValue);

			// Points below 30 with a blocked line to the target are raised 2 units at a time until
			// the line is clear or they reach 30.
			while (plotPos.y < 30 && Physics.Linecast(plotPos, TargetPosition))
				plotPos.y += 2;

			// The first build takes the point as is; later builds move each waypoint only a
			// deltaTime fraction toward it, so the path drifts smoothly as the camera moves.
			if (waypoints[i] == Vector3.zero)
				waypoints[i] = plotPos;
			else
				waypoints[i] = Vector3.Lerp(waypoints[i], plotPos, Time.deltaTime);
		}
	}

	protected override void EntityUpdate()
	{
		base.EntityUpdate();

		All(t =>
		{
			t.Find("Light Ring").transform.Rotate(Vector3.up, Time.deltaTime * 1000);
			t.Find("AudioSaucerEngine").GetComponent<AudioSource>().volume = WorldSettings.Audio.SoundEffectsVolume;
		});

		// At the default 20 per second from 100, the saucer reaches the camera in about 5 seconds.
		DistanceToPlayer -= Time.deltaTime * DistanceCloseRate;

		// Past -10 it has overshot the camera, so it sets the spawn cooldown to twice the level
		// delay and removes itself.
		if (DistanceToPlayer < -10)
		{
			World.SaucerSpawnCooldown = Common.ByLevel(World.WorldLevel,
				Common.SaucerSpawnDelay) * 2;
			Entity.Destroy();
			return;
		}

		// When player and target sit beyond ±50 on opposite sides of x, shifting the target, last
		// position and every waypoint by 200 keeps the path in step with the player's position.
		if (TargetPosition.x < -50 && World.PlayerPosition.x > 50)
		{
			LastPosition.x += 200;
			TargetPosition.x += 200;

			for (int i = 0; i < waypoints.Length; i++)
				waypoints[i].x += 200;
		}
		else if (World.PlayerPosition.x < -50 && TargetPosition.x > 50)
		{
			LastPosition.x -= 200;
			TargetPosition.x -= 200;

			for (int i = 0; i < waypoints.Length; i++)
				waypoints[i].x -= 200;
		}

		// Same 200-unit shift as above, applied on z.
		if (TargetPosition.z < -50 && World.PlayerPosition.z > 50)
		{
			LastPosition.z += 200;
			TargetPosition.z += 200;

			for (int i = 0; i < waypoints.Length; i++)
				waypoints[i].z += 200;
		}
		else if (World.PlayerPosition.z < -50 && TargetPosition.z > 50)
		{
			LastPosition.z -= 200;
			TargetPosition.z -= 200;

			for (int i = 0; i < waypoints.Length; i++)
				waypoints[i].z -= 200;
		}

		TargetPosition = Vector3.Lerp(TargetPosition, World.PrimaryCamera.transform.position,
			Time.deltaTime);
		TargetForward = Vector3.Lerp(TargetForward, World.PrimaryCamera.transform.forward,
			Time.deltaTime);
		TargetRight = Vector3.Lerp(TargetRight, World.PrimaryCamera.transform.right,
			Time.deltaTime);
		BuildWaypoints();

		// Progress maps distance onto waypoint slots: distance 50 gives 16.0, so progressInt 16
		// and progressDec 1, landing exactly on waypoint 15; at 50.5 it gives 16.16 and
		// progressDec 0.84, mostly toward waypoint 15.
		int progressInt = (int)((DistanceToPlayer / StartDistance) * waypoints.Length);
		float progressDec = 1 - ((DistanceToPlayer / StartDistance) * waypoints.Length - progressInt);
		var toPlotA = progressInt > -1 && progressInt < waypoints.Length ?
			waypoints[progressInt] : waypoints[0];
		// Below slot 1 the second point is extrapolated past waypoint 0 and moved by TargetForward
		// times DistanceToPlayer, which is negative once past the camera.
		var toPlotB = progressInt > 0 && progressInt < waypoints.Length ?
			waypoints[progressInt - 1] : Common.LerpNoClamp(waypoints[1], waypoints[0], 2) +
			TargetForward * DistanceToPlayer;

		LastPosition = Vector3.Lerp(toPlotA, toPlotB, progressDec);

		// MotionY changes by 20 per second toward the path height and is capped at ±5, so LastY
		// climbs and dives smoothly instead of snapping.
		if (LastPosition.y > LastY)
			MotionY += 20 * Time.deltaTime;
		else if (LastPosition.y < LastY)
			MotionY -= 20 * Time.deltaTime;

		MotionY = Mathf.Clamp(MotionY, -5, 5);
		LastY += MotionY * Time.deltaTime;
		LastPosition.y = LastY;

		Entity.ObjectC.transform.position = World.ClampVectorToTerrainHeight(World.ClampVectorToWorld(LastPosition));
		// Pitch and roll wobble up to 30 degrees, with roll four times faster than pitch.
		Entity.ObjectC.transform.localRotation = Quaternion.Euler(Mathf.Sin(Time.time / 2) * 30,
			0, Mathf.Sin(Time.time * 2) * 30);

		// Within 1 unit of the camera the saucer counts as a collision.
		if (Mathf.Abs((World.PrimaryCamera.transform.position - Entity.ObjectC.transform.position).magnitude) < 1)
		{
			Health = -1;
			Entity.Destroy();
			World.CreateExplosion(Entity.ObjectC.transform.position);
			World.DamageShip(300, true);
			World.JitterShip(15);
			World.ShipActivePitch = UnityEngine.Random.Range(-8f, 8f);
			World.ShipActiveRoll = UnityEngine.Random.Range(-8f, 8f);
			World.ShipActiveYaw = UnityEngine.Random.Range(-8f, 8f);
			World.ShipActiveLateralThrust = UnityEngine.Random.Range(-8f, 8f);
			World.ShipActiveVerticalThrust = UnityEngine.Random.Range(-8f, 8f);
			return;
		}
	}

	protected override void EntityDestroyed()
	{
		base.EntityDestroyed();

		Debug.Log($"Player destroyed Saucer at {Entity.ObjectC.transform.position}");
		World.ShowGoodMessage("Saucer Destroyed");
		World.StatEnemiesDestroyed += 1;
		World.StatScore += 250;

		World.CreateExplosion(Entity.ObjectC.transform.position);
		// Jitter is 15 at the camera and drops to 0 at 50 units; at 25 units it is 7.5.
		World.JitterShip((1 - Mathf.Min(1, Mathf.Abs((Entity.ObjectC.transform.position -
			World.PrimaryCamera.transform.position).magnitude) / 50)) * 15);

		World.SaucerSpawnCooldown = Common.ByLevel<float>(World.WorldLevel, Common.SaucerSpawnDelay) * 2;
		Entity.Destroy();
	}
}
