/*
 * Automatic descent mode. Each Process call lets the player steer yaw and pitch at a reduced rate
 * and nudges pitch and roll toward level. It also sets a downward thrust that eases off as
 * GroundDistance falls. Control passes to ManualMode if the ship is destroyed or Land/Launch is
 * pressed, and to LandedMode near the ground.
 */
using UnityEngine;

public class LandingMode : AtmosphereMode
{
	public LandingMode(WorldScript world) : base(world)
	{
	}

	protected override void Process()
	{
		base.Process();

		// Stop if ship destroyed
		if (World.ShipDestroyed)
		{
			World.ActiveMode = new ManualMode(World);
			return;
		}

		// Ship Controller
		World.InputVelocityEnabled = true;
		World.InputYaw = Input.GetAxis("Horizontal") * 0.75f;
		World.InputPitch = (WorldSettings.Controls.InvertY ? -Input.GetAxis("Vertical") : Input.GetAxis("Vertical")) * 0.75f;
		
		// Try to level out
		Vector3 viewForward = (World.PrimaryCamera.transform.position + World.PrimaryCamera.transform.forward) - World.PrimaryCamera.transform.position;
		Vector3 viewRight = (World.PrimaryCamera.transform.position + World.PrimaryCamera.transform.right) - World.PrimaryCamera.transform.position;		
		// The leveling nudge is a fixed 0.4 added on top of the stick input, chosen by the sign of
		// the camera's forward and right y components, so an axis that is already exactly level
		// gets no nudge.
		if (viewForward.y > 0)
		{
			World.InputPitch += 0.4f;
		}
		else if (viewForward.y < 0)
		{
			World.InputPitch += -0.4f;
		}
		if (viewRight.y > 0)
		{
			World.InputRoll += -0.4f;
		}
		else if (viewRight.y < 0)
		{
			World.InputRoll += 0.4f;
		}

		// Adjust thrust
		World.InputVelocity = 0.1f;		
		// Descent slows step by step as the ground comes nearer.
		if (World.GroundDistance > 5.0f) World.InputVerticalThrust = -3.0f;
		else if (World.GroundDistance > 4.0f) World.InputVerticalThrust = -2.5f;
		else if (World.GroundDistance > 3.0f) World.InputVerticalThrust = -2.0f;
		else if (World.GroundDistance > 2.0f) World.InputVerticalThrust = -1.0f;
		else if (World.GroundDistance > 1.0f) World.InputVerticalThrust = -0.75f;
		else if (World.GroundDistance > 0.5f) World.InputVerticalThrust = -0.5f;
		else if (World.GroundDistance > 0.25f) World.InputVerticalThrust = -0.25f;
		else if (World.GroundDistance > 0.1f) World.InputVerticalThrust = -0.125f;
		else World.InputVerticalThrust = -0.0625f;

		// Cancel
		if (Input.GetButtonDown("Land/Launch"))
		{
			// Process keeps running after this assignment, so if the ground check below also
			// passes in the same call, LandedMode replaces ManualMode.
			World.ActiveMode = new ManualMode(World);
			World.ShowGoodMessage("Landing Aborted");
		}

		// Land
		if (World.GroundDistance <= World.ShipMinimumAltitude * 2.0f)
		{
			// The landing threshold is twice ShipMinimumAltitude, so a minimum altitude of 0.5
			// lands at a GroundDistance of 1.0 or less.
			World.ActiveMode = new LandedMode(World);
			World.ShowGoodMessage("Landed");
			World.JitterShip(1.0f);
		}

		// Weapons
		if (Input.GetButton("Fire"))
		{
			World.ShipFireWeapon();
		}
	}
}
