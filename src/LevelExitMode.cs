/*
 * Exit climb: rolls the view upright first, then pitches up and accelerates, fading the cockpit
 * overlay toward sky color above height 15, and switches to DockEntryMode once the camera is above
 * height 80.
 */
using UnityEngine;

public class LevelExitMode : AtmosphereMode
{
	public LevelExitMode(WorldScript world) : base(world)
	{
	}

	protected override void Process()
	{
		base.Process();

		// Need to rotate ship to be flat with the ground and point to sky
		bool viewUpsideDown = (World.PrimaryCamera.transform.position + World.PrimaryCamera.transform.up).y < World.PrimaryCamera.transform.position.y;
		Vector3 viewRight = (World.PrimaryCamera.transform.position + World.PrimaryCamera.transform.right) - World.PrimaryCamera.transform.position;
		Vector3 viewForward = (World.PrimaryCamera.transform.position + World.PrimaryCamera.transform.forward) - World.PrimaryCamera.transform.position;

		// Max speed
		World.InputVelocity = World.ShipVelocity;

		// Check Camera
		if (viewUpsideDown)
		{
			// Roll input is set only outside a ±0.05 band on the right vector's y, so a nearly
			// level view keeps its current roll.
			if (viewRight.y > 0.05f)
			{
				World.InputRoll = -1.5f;
			}
			else if (viewRight.y < -0.05f)
			{
				World.InputRoll = 1.5f;
			}
		}
		else 
		{
			if (viewRight.y > 0.05f)
			{
				World.InputRoll = -1.5f;
			}
			else if (viewRight.y < -0.05f)
			{
				World.InputRoll = 1.5f;
			}
			else		
			{
				// Pitch
				if (viewForward.y < 0.85f)
				{
					World.InputPitch = -1.0f;
				}			
				
				// Fly
				World.InputVelocity = World.ShipMaxSpeed * 2.0f;
				World.ShipVelocity += 1.0f * Time.deltaTime;
				
				// Fade Out UI
				if (World.PrimaryCamera.transform.position.y > 15.0f)
				{
					// Alpha is (y − 15) / 20 clamped to 0..1: 0 at height 15, 0.5 at 25, fully
					// opaque from 35 on.
					World.CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, Mathf.Clamp(((World.PrimaryCamera.transform.position.y - 15.0f) / 20.0f), 0.0f, 1.0f));
				}

				// Check if done
				if (World.PrimaryCamera.transform.position.y > 80)
				{
					World.ActiveMode = new DockEntryMode(World);
				}
			}
		}
	}
}
