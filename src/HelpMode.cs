/*
 * Help overlay shown above PriorMode with the same processing disabled as the console. Enter shows
 * the cursor and help panel, Exit hides both, and Cancel returns to PriorMode.
 */
using UnityEngine;

public class HelpMode : Mode
{
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowConsole { get { return false; } }
  public override bool AllowProcessCooldowns { get { return false; } }
  public override bool AllowProcessSky { get { return false; } }
  public override bool AllowProcessEntities { get { return false; } }
  public override bool AllowProcessShipControls { get { return false; } }
  public override bool AllowSoundLoops { get { return false; } }

  public Mode PriorMode { get; private set; }

  public HelpMode(WorldScript world, Mode priorMode) : base(world)
  {
    PriorMode = priorMode;
  }

  public override void Enter()
  {
    base.Enter();

    Cursor.visible = true;
    World.HelpPanel.SetActive(true);
  }

  public override void Exit()
  {
    base.Exit();

    World.HelpPanel.SetActive(false);
    Cursor.visible = false;
  }

  protected override void Process()
  {
    if (Input.GetButtonDown("Cancel"))
      World.ActiveMode = PriorMode;
  }
}
