using System;
using UnityEngine;

// Pilot Marker Entity: a rescued pilot walking over the ground to the landed ship's airlock

public class EntityPilotMarkerScript : EntityDamageable
{
	public float WalkSpeed = 1; // world units a second
	public float StepInterval = 0.4f; // seconds between footsteps
	public float KnockInterval = 2; // seconds between knocks on a shut airlock
	public float AirlockRange = 0.5f; // 2D distance from the ship at which he reaches the airlock

	private float stepCooldown;
	private float knockCooldown;
	private int stepSound; // index into World.AudioPilotWorldStep, played in turn

	protected override void EntityStart()
	{
		Health = 10;
	}

	protected override void EntityUpdate()
	{
		World.Cooldown(ref stepCooldown);
		World.Cooldown(ref knockCooldown);

		// The player's ship in this copy of the wrapped world.
		Vector3 toShip = Entity.RelativePlayerPosition - Entity.Position;
		toShip.y = 0;

		if (toShip.magnitude > AirlockRange)
		{
			// Walk toward the ship, keeping to the ground.
			Vector3 position = World.ClampVectorToWorld(Entity.Position
				+ toShip.normalized * Mathf.Min(WalkSpeed * Time.deltaTime, toShip.magnitude));
			position.y = World.TerrainMain.SampleHeight(position);
			Entity.ObjectC.position = position;

			if (World.IsCool(stepCooldown))
			{
				stepCooldown = StepInterval;
				Common.PlaySound(World.AudioPilotWorldStep[stepSound]);
				stepSound = (stepSound + 1) % World.AudioPilotWorldStep.Length;
			}
		}
		else if (World.ShipAirlockOpen)
		{
			Common.PlaySound(World.AudioPilotAirlockStep);
			World.StatPilotsRescued += 1;
			World.ShowGoodMessage("Pilot Rescued");
			Debug.Log($"Pilot rescued, {World.StatPilotsRescued} of {World.WorldPilotsNeededCount}");
			Entity.Destroy();
		}
		else if (World.IsCool(knockCooldown))
		{
			// The airlock is shut: he knocks now and then and waits.
			knockCooldown = KnockInterval;
			Common.PlaySound(World.AudioPilotKnock);
			Debug.Log("Pilot knocks on the shut airlock");
		}
	}

	protected override void EntityDestroyed()
	{
		base.EntityDestroyed();

		Debug.Log($"Pilot lost at {Entity.Position}");
		Entity.Destroy();
	}
}
