/*
 * Init builds the menu tree once and hands it to a MenuHandler. Enter shows the options canvas and
 * puts the handler back on the root menu; Exit clears the handler's menu. No selector keeps a
 * value of its own: its callback reads the setting through get, writes it through set, then
 * rebuilds the row's Value from the stored setting. Process lets the handler act on the frame's
 * input, then checks whether it has been left with no menu.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Options menu over PriorMode: audio, graphics and controls sub-menus whose selectors write
/// WorldSettings at once. Leaving the root menu returns to PriorMode.
/// </summary>
public class OptionsMode : Mode
{
  /// <summary>
  /// While the options are open, every shared step is off except the auto view overlay colour and
  /// terrain collision, which keep Mode's defaults.
  /// </summary>
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowConsole { get { return false; } }
  public override bool AllowProcessCooldowns { get { return false; } }
  public override bool AllowProcessSky { get { return false; } }
  public override bool AllowProcessEntities { get { return false; } }
  public override bool AllowProcessShipControls { get { return false; } }
  public override bool AllowSoundLoops { get { return false; } }

  /// <summary>
  /// PausedMode passes itself here, so closing the options brings the pause menu back as it was.
  /// </summary>
  public Mode PriorMode { get; private set; }

  private MenuHandler menu;
  private MenuGroup rootMenu;

  public OptionsMode(WorldScript world, Mode priorMode) : base(world)
  {
    PriorMode = priorMode;
  }

  protected override void Init()
  {
    base.Init();

    // Mode runs Init only on the first Enter, so this handler and tree are built once for each
    // OptionsMode object.
    menu = new MenuHandler(World, this, World.OptionsPanel, 60);
    rootMenu = new MenuGroup();

    // Each sub-menu names the root as its parent, which is where Cancel returns; its Back row
    // reaches the same menu through a callback.
    MenuGroup audioMenu = new MenuGroup { ParentMenu = rootMenu };
    audioMenu.Items.Add(VolumeSelector("master", "Master volume", () => WorldSettings.Audio.MasterVolume, v => WorldSettings.Audio.MasterVolume = v));
    audioMenu.Items.Add(VolumeSelector("music", "Music volume", () => WorldSettings.Audio.MusicVolume, v => WorldSettings.Audio.MusicVolume = v));
    audioMenu.Items.Add(VolumeSelector("sfx", "Sound effects volume", () => WorldSettings.Audio.SoundEffectsVolume, v => WorldSettings.Audio.SoundEffectsVolume = v));
    audioMenu.Items.Add(Button("back", "Back", () => menu.SetActiveMenu(rootMenu)));

    MenuGroup graphicsMenu = new MenuGroup { ParentMenu = rootMenu };
    graphicsMenu.Items.Add(new MenuGroupItem
    {
      ID = "hudstyle",
      Text = "HUD style",
      Value = WorldSettings.Graphics.HudStyle,
      Type = MenuGroupItemType.Selector,
      Callback = (item, action) =>
      {
        // Steps through the styles in either direction and wraps at both ends.
        int count = Common.HudStyles.Length;
        // Common.IndexOf gives -1 for a style not in the list; Right then lands on index 0 and
        // Left on (-1 + 5) % 6 = 4, Minimal.
        int index = Common.IndexOf(Common.HudStyles, WorldSettings.Graphics.HudStyle);
        // Left adds count - 1 rather than subtracting 1 because C#'s % keeps the sign; from index
        // 0, Left gives 5 % 6 = 5, None.
        index = (index + (action == MenuGroupItemAction.Left ? count - 1 : 1)) % count;
        WorldSettings.Graphics.HudStyle = Common.HudStyles[index];
        item.Value = WorldSettings.Graphics.HudStyle;
      }
    });
    graphicsMenu.Items.Add(OnOffSelector("dust", "Dust", () => WorldSettings.Graphics.Dust, v => WorldSettings.Graphics.Dust = v));
    graphicsMenu.Items.Add(OnOffSelector("cockpitmotion", "Cockpit motion", () => WorldSettings.Graphics.CockpitMotion, v => WorldSettings.Graphics.CockpitMotion = v));
    graphicsMenu.Items.Add(Button("back", "Back", () => menu.SetActiveMenu(rootMenu)));

    MenuGroup controlsMenu = new MenuGroup { ParentMenu = rootMenu };
    controlsMenu.Items.Add(OnOffSelector("inverty", "Invert Y", () => WorldSettings.Controls.InvertY, v => WorldSettings.Controls.InvertY = v));
    controlsMenu.Items.Add(Button("back", "Back", () => menu.SetActiveMenu(rootMenu)));

    rootMenu.Items.Add(Button("audio", "Audio", () => menu.SetActiveMenu(audioMenu)));
    rootMenu.Items.Add(Button("graphics", "Graphics", () => menu.SetActiveMenu(graphicsMenu)));
    rootMenu.Items.Add(Button("controls", "Controls", () => menu.SetActiveMenu(controlsMenu)));
    rootMenu.Items.Add(Button("back", "Back", () => World.ActiveMode = PriorMode));
  }

  private static MenuGroupItem Button(string id, string text, Action activate)
  {
    return new MenuGroupItem { ID = id, Text = text, Type = MenuGroupItemType.Button, Callback = (item, action) => activate() };
  }

  /// <summary>
  /// A volume from 0 to 1 in tenths, shown like "0.9"; Left lowers it and Right raises it, held
  /// at both ends.
  /// </summary>
  private static MenuGroupItem VolumeSelector(string id, string text, Func<float> get, Action<float> set)
  {
    return new MenuGroupItem
    {
      ID = id,
      Text = text,
      Value = get().ToString("0.0", CultureInfo.InvariantCulture),
      Type = MenuGroupItemType.Selector,
      Callback = (item, action) =>
      {
        // Whole tenths are counted, so repeated steps do not drift, e.g. 0.3 stays 0.3.
        int tenths = Mathf.RoundToInt(get() * 10) + (action == MenuGroupItemAction.Left ? -1 : 1);
        set(Mathf.Clamp(tenths, 0, 10) / 10f);
        // The shown text is read back from the setting, so at an end it stays put: 1.0 with Right
        // gives 11 tenths, clamped to 10, still 1.0.
        item.Value = get().ToString("0.0", CultureInfo.InvariantCulture);
      }
    };
  }

  /// <summary>
  /// A setting shown as "On" or "Off"; Left and Right both switch it.
  /// </summary>
  private static MenuGroupItem OnOffSelector(string id, string text, Func<bool> get, Action<bool> set)
  {
    return new MenuGroupItem
    {
      ID = id,
      Text = text,
      Value = get() ? "On" : "Off",
      Type = MenuGroupItemType.Selector,
      Callback = (item, action) =>
      {
        set(!get());
        item.Value = get() ? "On" : "Off";
      }
    };
  }

  public override void Enter()
  {
    base.Enter();

    Cursor.visible = true;
    World.OptionsCanvas.gameObject.SetActive(true);
    World.OptionsPanel.SetActive(true);
    // Each Enter starts at the root, even if a sub-menu was open when the mode was left.
    menu.SetActiveMenu(rootMenu);
  }

  public override void Exit()
  {
    base.Exit();

    menu.SetActiveMenu(null);
    World.OptionsCanvas.gameObject.SetActive(false);
    Cursor.visible = false;
  }

  protected override void Process()
  {
    // The handler may run a row's callback here; the check after it leaves alone a mode switch
    // that a callback has already made.
    menu.Process();

    // Cancel at the root leaves no menu: back to the mode the options were opened from.
    if (World.ActiveMode == this && menu.ActiveMenu == null)
      World.ActiveMode = PriorMode;
  }
}
