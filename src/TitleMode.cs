using UnityEngine;

/// <summary>
/// Title screen with its root menu: Start, Options, Help and Quit. The simulation is paused as in
/// HelpMode, but the console may be opened from here.
/// </summary>
public class TitleMode : Mode
{
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowProcessCooldowns { get { return false; } }
  public override bool AllowProcessSky { get { return false; } }
  public override bool AllowProcessEntities { get { return false; } }
  public override bool AllowProcessShipControls { get { return false; } }
  public override bool AllowSoundLoops { get { return false; } }

  private MenuHandler menu;
  private MenuGroup rootMenu;

  public TitleMode(WorldScript world) : base(world)
  {
  }

  protected override void Init()
  {
    base.Init();

    menu = new MenuHandler(World, this, World.TitleCanvas.gameObject, -40);
    rootMenu = new MenuGroup();
    rootMenu.Items.Add(new MenuGroupItem { ID = "start", Text = "Start", Type = MenuGroupItemType.Button, Callback = (item, action) => { World.StatScore = 0; World.ActiveMode = new DockedMode(World); } });
    rootMenu.Items.Add(new MenuGroupItem { ID = "options", Text = "Options", Type = MenuGroupItemType.Button, Callback = (item, action) => World.ActiveMode = new OptionsMode(World, this) });
    rootMenu.Items.Add(new MenuGroupItem { ID = "help", Text = "Help", Type = MenuGroupItemType.Button, Callback = (item, action) => World.ActiveMode = new HelpMode(World, this) });
    rootMenu.Items.Add(new MenuGroupItem { ID = "quit", Text = "Quit", Type = MenuGroupItemType.Button, Callback = (item, action) => Application.Quit() });
  }

  public override void Enter()
  {
    base.Enter();

    Cursor.visible = true;
    World.Cockpit.SetActive(false);
    World.CockpitCanvas.gameObject.SetActive(false);
    World.OptionsCanvas.gameObject.SetActive(false);
    World.MenuCanvas.gameObject.SetActive(false);
    World.TitleCanvas.gameObject.SetActive(true);
    World.TitleStarBackground.SetActive(true);

    // The theme keeps playing across options, help and the console; DockExitMode stops it.
    if (!World.AudioMusicTheme.isPlaying)
      World.AudioMusicTheme.Play();

    // The root menu is shown again each time the title is re-entered.
    menu.SetActiveMenu(rootMenu);
  }

  public override void Exit()
  {
    base.Exit();

    menu.SetActiveMenu(null);
    World.TitleCanvas.gameObject.SetActive(false);
  }

  protected override void Process()
  {
    menu.Process();

    // Cancel at the root leaves no menu; the title has nowhere to go back to, so the root
    // returns. A callback that left the title has already cleared the menu in Exit.
    if (World.ActiveMode == this && menu.ActiveMenu == null)
      menu.SetActiveMenu(rootMenu);
  }
}
