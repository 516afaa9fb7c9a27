/// <summary>
/// Ground mode that guards the Systems, Airlock and Land/Launch buttons: systems cannot turn on
/// while the airlock is open, the airlock cannot toggle while systems are on, and launching needs a
/// closed airlock and systems on, then switches to LaunchingMode. A destroyed ship switches to
/// ManualMode. While systems are on, yaw and pitch come from the stick plus tilt terms, crashed
/// ships are marked as rescue targets, and Fire shoots.
/// </summary>
public class LandedMode : AtmosphereMode
{
  public LandedMode(WorldScript world) : base(world)
  {
  }

  protected override void Process()
  {
    base.Process();

    if (World.ShipDestroyed)
    {
      World.ActiveMode = new ManualMode(World);
      return;
    }

    // Forward speed input is disabled every frame while landed.
    World.InputVelocityEnabled = false;

    if (UnityEngine.Input.GetButtonDown("Systems"))
    {
      if (!World.ShipSystemsOn && World.ShipAirlockOpen)
      {
        World.ShowBadMessage("Airlock is Open");
      }
      else
      {
        World.ShipSystemsOn = !World.ShipSystemsOn;
        if (World.ShipSystemsOn)
        {
          Common.PlaySound(World.AudioShipSystemsOn);
          World.ShowGoodMessage("Systems ON");
          // Turning systems on zeroes every pilot marker's health and then deals 1 damage to it.
          World.AllEntities<EntityPilotMarkerScript>((e, b) =>
          {
            b.Health = 0.0f;
            b.Damage(null, 1.0f);
          });
        }
        else
        {
          Common.PlaySound(World.AudioShipSystemsOff);
          World.ShowGoodMessage("Systems OFF");
        }
      }
    }
    else if (UnityEngine.Input.GetButtonDown("Airlock"))
    {
      if (World.ShipSystemsOn)
      {
        World.ShowBadMessage("Systems are ON");
      }
      else
      {
        World.ShipAirlockOpen = !World.ShipAirlockOpen;
        if (World.ShipAirlockOpen)
        {
          Common.PlaySound(World.AudioShipAirlockOpen);
          World.ShowGoodMessage("Airlock Open");
        }
        else
        {
          Common.PlaySound(World.AudioShipAirlockClosed);
          World.ShowGoodMessage("Airlock Closed");
        }
      }
    }
    else if (UnityEngine.Input.GetButtonDown("Land/Launch"))
    {
      if (World.ShipAirlockOpen)
      {
        World.ShowBadMessage("Airlock is open");
      }
      else if (!World.ShipSystemsOn)
      {
        World.ShowBadMessage("Systems are off");
      }
      else
      {
        World.ShowGoodMessage("Launching");
        World.JitterShip(1.0f);
        World.ActiveMode = new LaunchingMode(World);
      }
    }

    if (World.ShipSystemsOn)
    {
      World.InputYaw = UnityEngine.Input.GetAxis("Horizontal") * 2;
      // InvertY flips the sign of the vertical axis before it is scaled by 2.
      World.InputPitch = (WorldSettings.Controls.InvertY ? -UnityEngine.Input.GetAxis("Vertical") : UnityEngine.Input.GetAxis("Vertical")) * 2;

      // Vertical rise of a unit step along the camera's forward vector, which is its forward.y;
      // this adds four times its value to pitch.
      float forwardTilt = (World.PrimaryCamera.transform.position
                         + World.PrimaryCamera.transform.forward).y
                        - World.PrimaryCamera.transform.position.y;

      // Same rise along the camera's right vector; roll gets -2 times this value.
      float rightTilt = (World.PrimaryCamera.transform.position
                       + World.PrimaryCamera.transform.right).y
                      - World.PrimaryCamera.transform.position.y;

      if (forwardTilt > 0)
        World.InputPitch += forwardTilt * 4;
      else if (forwardTilt < 0)
        World.InputPitch += forwardTilt * 4;

      if (rightTilt > 0)
        World.InputRoll += -rightTilt * 2;
      else if (rightTilt < 0)
        World.InputRoll += -rightTilt * 2;

      // A crashed ship is a rescue target only when it is the nearest populated ship to the player
      // and its 2D distance is under 2000 converted world units.
      World.AllEntities<EntityCrashedShipScript>((e, b) => b.RescueTarget = b.NearestPopulatedShipToPlayer 
                                                                         && e.RelativePlayerDistance2D < World.ToWorldUnits(2000));

      // GetButton is true while held, so ShipFireWeapon is called every frame the button is down.
      if (UnityEngine.Input.GetButton("Fire"))
        World.ShipFireWeapon();
    }
  }
}
