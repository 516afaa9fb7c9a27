/*
 * Level intro descent. Init drops the camera at a random spot 160 up, pitched 45 degrees down with
 * a random heading. Process ties ship speed to camera height, adds random roll shake and weak
 * steering, and switches to ManualMode once the camera is below 28.
 */
using UnityEngine;

public class LevelEntryMode : AtmosphereMode
{
	public LevelEntryMode(WorldScript world) : base(world)
	{
	}

	public override bool AllowAutoViewOverlayColor { get { return false; } }

	protected override void Init()
	{
		base.Init();
		World.PrimaryCamera.transform.position = new Vector3(Random.Range(-100.0f, 100.0f), 160.0f, Random.Range(-100.0f, 100.0f));
		World.PrimaryCamera.transform.rotation = Quaternion.Euler(45.0f, Random.Range(0.0f, 360.0f), 0.0f);
	}

	public override void Enter()
	{
		base.Enter();
	}

	protected override void Process()
	{
		base.Process();
		World.CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, Mathf.Clamp(0.65f, 0.0f, 1.0f));

		// Ship Velocity
		World.InputVelocityEnabled = true;
		// At height 160 this gives 0.5 + 8 × (130 / 160) = 7 times ShipMaxSpeed, and at height 30
		// it gives half ShipMaxSpeed.
		World.ShipVelocity = World.ShipMaxSpeed / 2.0f + World.ShipMaxSpeed * (2.0f * 4.0f * ((World.PrimaryCamera.transform.position.y - 30.0f) / 160.0f));

		// Check if done
		if (World.PrimaryCamera.transform.position.y < 28.0f)
		{
			World.ShowGoodMessage("Welcome to Fractalus");
			World.ActiveMode = new ManualMode(World);
		}

		// Debris
		
		float maxDebrisAmount = 0.25f;		
		// Shake grows with speed: at ShipMaxSpeed the roll offset lies within ±0.25, at zero speed
		// within ±0.125.
		World.InputRoll += Random.Range(-maxDebrisAmount, maxDebrisAmount) * (0.5f + ((World.ShipVelocity / World.ShipMaxSpeed) * 0.50f));

		// Ship Controller
		World.InputYaw = Input.GetAxis("Horizontal") * 0.2f;
		World.InputPitch = (WorldSettings.Controls.InvertY ? -Input.GetAxis("Vertical") : Input.GetAxis("Vertical")) * 0.1f;
	}
	
	protected override void ProcessAudio()
	{
		base.ProcessAudio();

		// Fade Out
		if (ModeTime < 2.0f)
		{
			// During the first two seconds of the mode, each call multiplies the current engine
			// volume by ModeTime / 2.
			World.SetAudioShipEngine(World.AudioShipEngineNoise.volume * (ModeTime / 2.0f), World.AudioShipEngineNoise.pitch);
		}
	}
}
