/*
 * Idle mode in the dock between levels, where the player picks the level; the pause menu and
 * console are disabled. Enter puts the camera at the dock facing +X, clears the level and ship
 * movement, closes the doors and empties energy. Process changes WorldLevel from the vertical axis
 * within 1 to 16 with a 0.2 s cooldown and updates the door number. Submit starts DockExitMode and
 * Cancel returns to TitleMode.
 */
using UnityEngine;

public class DockedMode : NonAtmosphereMode
{
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowConsole { get { return false; } }

  public DockedMode(WorldScript world) : base(world)
  {
  }

  public override void Enter()
  {
    base.Enter();

    World.PrimaryCamera.transform.position = new Vector3(-4, -50, 0);
    World.PrimaryCamera.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
    World.ClearLevel();
    World.ClearShipMovement();
    World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 0, 0);
    World.LaunchDoorLower.transform.localPosition = new Vector3(0, 0, 0);
    World.ShipEnergy = 0;
  }

  protected override void Process()
  {
    base.Process();

    // A vertical axis below -0.25 raises the level and above 0.25 lowers it; at the limits nothing
    // happens and no cooldown is set.
    if (World.IsCool(World.LaunchDoorLevelChangeCooldown)
     && Input.GetAxis("Vertical") < -0.25f)
    {
      if (World.WorldLevel < 16)
      {
        World.WorldLevel++;
        World.LaunchDoorLevelNum.GetComponent<TextMesh>().text = World.WorldLevel.ToString("d2");
        World.LaunchDoorLevelChangeCooldown = 0.2f;
        Common.PlaySound(World.AudioMenuUp);
      }
    }
    else if (World.IsCool(World.LaunchDoorLevelChangeCooldown)
          && Input.GetAxis("Vertical") > 0.25f)
    {
      if (World.WorldLevel > 1)
      {
        World.WorldLevel--;
        World.LaunchDoorLevelNum.GetComponent<TextMesh>().text = World.WorldLevel.ToString("d2");
        World.LaunchDoorLevelChangeCooldown = 0.2f;
        Common.PlaySound(World.AudioMenuDown);
      }
    }
    else if (Input.GetButtonDown("Submit"))
    {
      World.ActiveMode = new DockExitMode(World);
    }
    else if (Input.GetButtonDown("Cancel"))
    {
      World.ActiveMode = new TitleMode(World);
    }
  }

  /// <summary>
  /// Silences ambient and engine while docked.
  /// </summary>
  protected override void ProcessAudio()
  {
    World.SetAudioAmbientVolume(0.0f);
    World.SetAudioShipEngine(0.0f, 1.0f);
  }
}
