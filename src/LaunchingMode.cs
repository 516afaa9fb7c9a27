/*
 * Lift-off mode: applies a fixed upward thrust and a forward speed that ramps toward ShipMinSpeed
 * while the player steers and fires, then hands over to ManualMode.
 */
using UnityEngine;

public class LaunchingMode : AtmosphereMode
{
	private float timeTaken = 0;

	public LaunchingMode(WorldScript world) : base(world)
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

		// Ship control
		World.InputVelocityEnabled = true;
		World.InputYaw = Input.GetAxis("Horizontal") * 0.75f;
		World.InputPitch = (WorldSettings.Controls.InvertY ? -Input.GetAxis("Vertical") : Input.GetAxis("Vertical")) * 0.75f;
		// timeTaken is read before it grows, and the exit below fires once it passes 1.5, so the
		// ramp gets to about 1.5 / 3, half of ShipMinSpeed.
		World.InputVelocity = Mathf.Min(1.0f, timeTaken / 3.0f) * World.ShipMinSpeed;
		World.InputVerticalThrust = 0.5f;
		timeTaken += Time.deltaTime;

		// Weapons
		if (Input.GetButton("Fire"))
		{
			World.ShipFireWeapon();
		}

		// Done launching
		if (World.GroundDistance > 1.0f || timeTaken > 1.5f)
		{
			World.ShowGoodMessage("Manual Control");
			World.ActiveMode = new ManualMode(World);
		}
	}
}
