using UnityEngine;

/// <summary>
/// Free flight: the player steers, sets the speed with the throttle, fires and starts a landing;
/// with the level's pilots aboard, a climb above height 30 leaves the level. A destroyed ship
/// ignores the controls while WorldScript flies it down, and the game ends a few seconds after it
/// has crashed.
/// </summary>
public class ManualMode : AtmosphereMode
{
  private const float GameOverDelay = 5.0f;
  private float crashedTime = 0;

  public ManualMode(WorldScript world) : base(world)
  {
  }

  protected override void Process()
  {
    base.Process();

    World.InputVelocityEnabled = true;

    // Ship lost
    if (World.ShipDestroyed)
    {
      if (World.ShipCrashed)
      {
        crashedTime += Time.deltaTime;
        if (crashedTime > GameOverDelay)
        {
          World.ActiveMode = new TitleMode(World);
        }
      }
      return;
    }

    // Ship Controller
    World.InputYaw = Input.GetAxis("Horizontal");
    World.InputPitch = WorldSettings.Controls.InvertY ? -Input.GetAxis("Vertical") : Input.GetAxis("Vertical");

    // Throttle: asking for more (or less) than the current speed makes WorldScript speed up (or
    // slow down); with no throttle the current speed is held.
    float throttle = Input.GetAxis("Throttle Up (Trigger)") - Input.GetAxis("Throttle Down (Trigger)");
    World.InputVelocity = World.ShipVelocity + throttle;
    if (World.EnableShipSpeedLimits)
    {
      World.InputVelocity = Mathf.Clamp(World.InputVelocity, World.ShipMinSpeed, World.ShipMaxSpeed);
    }

    // Weapons
    if (Input.GetButton("Fire"))
    {
      World.ShipFireWeapon();
    }

    // Land
    if (Input.GetButtonDown("Land/Launch"))
    {
      World.ActiveMode = new LandingMode(World);
      return;
    }

    // Leave the level once enough pilots are aboard
    if (World.StatPilotsRescued >= World.WorldPilotsNeededCount && World.PrimaryCamera.transform.position.y > 30.0f)
    {
      World.ActiveMode = new LevelExitMode(World);
    }
  }
}
