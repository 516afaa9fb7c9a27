/*
 * Console overlay mode whose Allow flags turn off the pause menu, reopening the console,
 * cooldowns, sky, entities, ship controls and sound loops while it is open. Enter saves a snapshot
 * of the world's control state, shows the cursor and panel, and focuses the input field. Exit
 * restores that snapshot and hides them again. Process returns to PriorMode on backquote or
 * Cancel, and on Return echoes and runs the typed command.
 */
using UnityEngine;

public class ConsoleMode : Mode
{
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowConsole { get { return false; } }
  public override bool AllowProcessCooldowns { get { return false; } }
  public override bool AllowProcessSky { get { return false; } }
  public override bool AllowProcessEntities { get { return false; } }
  public override bool AllowProcessShipControls { get { return false; } }
  public override bool AllowSoundLoops { get { return false; } }

  public Mode PriorMode { get; private set; }

  private WorldControlSnapshot controlSnapshot;

  public ConsoleMode(WorldScript world, Mode priorMode) : base(world)
  {
    PriorMode = priorMode;
  }

  public override void Enter()
  {
    base.Enter();

    controlSnapshot = new WorldControlSnapshot(World);
    Cursor.visible = true;
    World.ConsolePanel.SetActive(true);
    World.ConsoleInput.Select();
    World.ConsoleInput.ActivateInputField();
  }

  public override void Exit()
  {
    base.Exit();

    controlSnapshot.Restore();
    World.ConsoleInput.Select();
    World.ConsoleInput.ActivateInputField();
    // The backquote key that opens or closes the console can end up in the field; clear it when it
    // is the whole text.
    if (World.ConsoleInput.text == "`")
      World.ConsoleInput.text = string.Empty;
    World.ConsolePanel.SetActive(false);
    Cursor.visible = false;
  }

  protected override void Process()
  {
    if (Input.GetKeyDown(KeyCode.BackQuote)
     || Input.GetButtonDown("Cancel"))
    {
      World.ConsoleInput.Select();
      World.ConsoleInput.ActivateInputField();
      if (World.ConsoleInput.text == "`")
        World.ConsoleInput.text = string.Empty;
      // Goes back to the mode that was active when the console opened.
      World.ActiveMode = PriorMode;
    }
    else if (Input.GetKeyDown(KeyCode.Return))
    {
      string cmd = World.ConsoleInput.text;
      // The field is cleared before the command runs, so the next line starts empty.
      World.ConsoleInput.text = string.Empty;
      // Echoes the command in yellow using a rich-text colour tag.
      World.PrintConsole("> <color=yellow>{0}</color>", cmd);
      World.RunConsoleCommand(cmd);
      World.ConsoleInput.Select();
      World.ConsoleInput.ActivateInputField();
    }
  }
}
