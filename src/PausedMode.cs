/*
 * Init builds the four-row root menu once and drives it through a MenuHandler. Enter shows the
 * menu canvas at the root; Exit clears the handler and hides the canvas. Options and Help open
 * with this mode as their prior mode, so returning from them re-enters this same object with its
 * menu kept. Quit starts a new TitleMode instead of going back to PriorMode.
 */
using UnityEngine;

/// <summary>
/// Pause menu over PriorMode: Resume, Options, Help and Quit to title. Pause, or Cancel at the
/// root, resumes PriorMode.
/// </summary>
public class PausedMode : Mode
{
  /// <summary>
  /// Cooldowns, sky, entities, ship controls and sound loops are all skipped while paused.
  /// </summary>
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowConsole { get { return false; } }
  public override bool AllowProcessCooldowns { get { return false; } }
  public override bool AllowProcessSky { get { return false; } }
  public override bool AllowProcessEntities { get { return false; } }
  public override bool AllowProcessShipControls { get { return false; } }
  public override bool AllowSoundLoops { get { return false; } }

  public Mode PriorMode { get; private set; }

  private MenuHandler menu;
  private MenuGroup rootMenu;

  public PausedMode(WorldScript world, Mode priorMode) : base(world)
  {
    PriorMode = priorMode;
  }

  protected override void Init()
  {
    base.Init();

    menu = new MenuHandler(World, this, World.MenuPanel, 40);
    rootMenu = new MenuGroup();
    rootMenu.Items.Add(new MenuGroupItem { ID = "resume", Text = "Resume", Type = MenuGroupItemType.Button, Callback = (item, action) => World.ActiveMode = PriorMode });
    rootMenu.Items.Add(new MenuGroupItem { ID = "options", Text = "Options", Type = MenuGroupItemType.Button, Callback = (item, action) => World.ActiveMode = new OptionsMode(World, this) });
    rootMenu.Items.Add(new MenuGroupItem { ID = "help", Text = "Help", Type = MenuGroupItemType.Button, Callback = (item, action) => World.ActiveMode = new HelpMode(World, this) });
    rootMenu.Items.Add(new MenuGroupItem { ID = "quit", Text = "Quit to title", Type = MenuGroupItemType.Button, Callback = (item, action) => World.ActiveMode = new TitleMode(World) });
  }

  public override void Enter()
  {
    base.Enter();

    Cursor.visible = true;
    World.MenuCanvas.gameObject.SetActive(true);
    menu.SetActiveMenu(rootMenu);
  }

  public override void Exit()
  {
    base.Exit();

    menu.SetActiveMenu(null);
    World.MenuCanvas.gameObject.SetActive(false);
    Cursor.visible = false;
  }

  protected override void Process()
  {
    // Pause is checked before the menu, so the press resumes at once and the menu does not act on
    // this frame's input.
    if (Input.GetButtonDown("Pause"))
    {
      World.ActiveMode = PriorMode;
      return;
    }

    menu.Process();

    // Cancel at the root leaves no menu: resume.
    if (World.ActiveMode == this && menu.ActiveMenu == null)
      World.ActiveMode = PriorMode;
  }
}
