using System;
using UnityEngine;

// Crashed Ship Entity: holds a stranded pilot, who comes out when the player lands beside it

public class EntityCrashedShipScript : WorldEntityBehaviour
{
	// The default value means nobody is aboard.
	public enum PopulationLevel { Empty, Pilot }

	public PopulationLevel Populated;
	public bool NearestPopulatedShipToPlayer; // set each frame by WorldScript
	public bool RescueTarget; // set by LandedMode while systems are on

	protected override void EntityStart()
	{
		Populated = PopulationLevel.Pilot;
	}

	protected override void EntityUpdate()
	{
		// The pilot only leaves his ship for a landed player whose systems are off.
		if (RescueTarget && Populated != default(PopulationLevel)
			&& World.ActiveMode.GetType() == typeof(LandedMode) && !World.ShipSystemsOn)
		{
			// He steps out one unit from the ship on the player's side, on the ground.
			Vector3 toPlayer = Entity.RelativePlayerPosition - Entity.Position;
			toPlayer.y = 0;
			Vector3 position = World.ClampVectorToWorld(Entity.Position + toPlayer.normalized);
			position.y = World.TerrainMain.SampleHeight(position);

			Debug.Log($"Pilot left crashed ship at {Entity.Position}");
			World.CreatePilotMarker(position);
			Populated = PopulationLevel.Empty;
		}
	}
}
