/*
 * Plays the ship's return into the dock tunnel at the end of a level. Init clears entities, puts
 * the camera at x=105 facing -X and opens the doors, and Enter zeroes every input and active
 * control value. Process steps the tunnel lights down, fades the sky-coloured overlay and ambient
 * sound over the first 2 seconds, and sets velocity from the camera's x position. Once x reaches
 * -4 it closes the doors, holds the camera still and turns it toward +X, then reports the level
 * complete, raises WorldLevel and switches to DockedMode.
 */
using UnityEngine;

public class DockEntryMode : NonAtmosphereMode
{
  public override bool AllowAutoViewOverlayColor { get { return false; } }

  public DockEntryMode(WorldScript world) : base(world)
  {
  }

  protected override void Init()
  {
    base.Init();

    World.ClearEntities();
    World.PrimaryCamera.transform.position = new Vector3(105, -50, 0);
    World.PrimaryCamera.transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
    World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 1.484219f, 0);
    World.LaunchDoorLower.transform.localPosition = new Vector3(0, -1.484219f, 0);
  }

  public override void Enter()
  {
    base.Enter();

    World.InputVelocity = 0;
    World.InputRoll = 0;
    World.InputPitch = 0;
    World.InputYaw = 0;
    World.InputLateralThrust = 0;
    World.InputVerticalThrust = 0;
    World.ShipActiveRoll = 0;
    World.ShipActivePitch = 0;
    World.ShipActiveYaw = 0;
    World.ShipActiveLateralThrust = 0;
    World.ShipActiveVerticalThrust = 0;
  }

  protected override void Process()
  {
    base.Process();

    if (World.Cooldown(ref World.LaunchTunnelLightChangeCooldown))
    {
      World.LaunchTunnelLightChangeCooldown = 0.1f;
      // Lights step right every 0.1 s, and the value restarts at 32 once it reaches 0: 32, 16, 8,
      // 4, 2, 1, 32.
      World.LaunchTunnelLightState >>= 1;
      if (World.LaunchTunnelLightState <= 0)
        World.LaunchTunnelLightState = 32;
      World.LaunchTunnelLightsHandler.UpdateLights();
    }

    if (ModeTime <= 2.0f)
    {
      // Alpha is (2 - ModeTime) / 2: 0.75 at 0.5 s and 0 at 2 s, so the overlay fades out as the
      // ambient volume falls.
      World.CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, Mathf.Clamp((2.0f - ModeTime) / 2.0f, 0.0f, 1.0f));
      World.SetAudioAmbientVolume(1 - (ModeTime / 2.0f));
    }
    else
    {
      World.CockpitViewOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, 0.0f);
      World.SetAudioAmbientVolume(0.0f);
    }

    World.InputVelocityEnabled = true;

    if (World.PrimaryCamera.transform.position.x <= -4)
    {
      World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 0, 0);
      World.LaunchDoorLower.transform.localPosition = new Vector3(0, 0, 0);
      World.InputVelocityEnabled = false;
      World.InputVelocity = 0.0f;
      World.PrimaryCamera.transform.position = new Vector3(-4, -50, 0);
      // Turns 90 degrees per second about local Y until forward.x reaches 0.99. Starting from the
      // -X facing set in Init, that is a half turn of about 2 seconds.
      if (World.PrimaryCamera.transform.forward.x < 0.99f)
      {
        World.PrimaryCamera.transform.Rotate(new Vector3(0, 90.0f * Time.deltaTime, 0), Space.Self);
      }
      else
      {
        // "d2" pads the number to two digits, so level 3 shows as "03".
        World.ShowGoodMessage("Level " + World.WorldLevel.ToString("d2") + " Completed!");
        World.WorldLevel++;
        World.LaunchDoorLevelNum.GetComponent<TextMesh>().text = World.WorldLevel.ToString("d2");
        World.ActiveMode = new DockedMode(World);
      }
    }
    else if (World.PrimaryCamera.transform.position.x > 80)
    {
      // Past x=80 both Lerp ends are twice max speed, so the speed here is always ShipMaxSpeed*2.
      World.InputVelocity = Mathf.Lerp(World.ShipMaxSpeed * 2, 
                                       World.ShipMaxSpeed * 2, 
                                       (World.PrimaryCamera.transform.position.x - 80) / 25.0f);
    }
    else if (World.PrimaryCamera.transform.position.x < 5)
    {
      // From x=-4 to x=5 speed blends from ShipMinSpeed to twice max; at x=0.5 the fraction is
      // 4.5/9 = 0.5, which is halfway.
      World.InputVelocity = Mathf.Lerp(World.ShipMinSpeed, 
                                       World.ShipMaxSpeed * 2, 
                                       (World.PrimaryCamera.transform.position.x + 4) / 9.0f);
    }
    else
    {
      World.InputVelocity = World.ShipMaxSpeed * 2;
    }

    // Ship velocity takes the input value directly, with no gradual acceleration.
    World.ShipVelocity = World.InputVelocity;
  }

  protected override void ProcessAudio()
  {
    // Engine value is the speed fraction times 0.75; at twice max speed this gives 1.5.
    World.SetAudioShipEngine(World.ShipVelocity / World.ShipMaxSpeed * 0.75f, 
                             World.ShipVelocity * 0.15f);
  }
}
