/*
 * Drives the menus with the Runner's script lines (axis, wait, press, click, type, screen) and
 * checks the World's active mode, the WorldSettings statics and the text captured in the log.
 * Screen returns only the part of the log added by one "screen" command, so rows printed earlier
 * never reach an assertion. Step and RunCommand wrap the common input patterns. Every test starts
 * from a freshly built scene with default settings, and all but the first begin with "wait 1",
 * after which the title menu is active.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start, the title, options, help and pause menus, the docked level choice, the console and
/// screenshots, driven as the player drives them.
/// </summary>
public class MenuTests : GameTest
{
  private string Screen()
  {
    // The log length is noted before printing, so the substring holds this screen's rows alone.
    int start = Log.Length;
    Play("screen");
    return Log.Substring(start);
  }

  /// <summary>One move of an axis, then released until the menu's cooldown has passed.</summary>
  private void Step(string axis, int value)
  {
    // The axis is zeroed within the same script, so no call leaves input held for the next line or
    // test.
    Play($"axis {axis} {value}\nwait 0.1\naxis {axis} 0\nwait 0.2");
  }

  private void RunCommand(string command)
  {
    // Types into the console's input, and Return submits the line.
    Play($"type {command}\npress Return");
  }

  [Fact]
  public void StartShowsEachPreloadItemThenTheTitleMenu()
  {
    // Advances in frames of about 1/30 s, at most 30 of them (about 1 s), until the third preload
    // label shows.
    for (int i = 0; i < 30 && World.LoadingItemText.text != "PreloadItem3"; i++)
      Play("wait 0.0333");
    Transform items = World.PreloadItemsContainer.transform;
    // While "PreloadItem3" is shown, only the child at index 2 is active.
    for (int i = 0; i < items.childCount; i++)
      Assert.Equal(i == 2, items.GetChild(i).gameObject.activeSelf);
    // The bar width is 160 times the fraction loaded: 3 of 5 items gives 96, compared to 3 decimal
    // places.
    Assert.Equal(160f * 3 / 5, World.LoadingProgress.GetComponent<RectTransform>().sizeDelta.x, 3);

    Play("wait 1");
    string shown = Screen();
    // Both mode names are logged, and the loading mode comes before the title mode.
    Assert.True(Log.IndexOf("'LoadingMode'") < Log.IndexOf("'TitleMode'"));
    // Screen rows print as "name: text", so the ": " prefix matches the shown text rather than
    // object names.
    foreach (string row in new[] { "Start", "Options", "Help", "Quit", "Version 1.0.0" })
      Assert.Contains(": " + row, shown);
    Assert.False(World.LoadingCanvas.gameObject.activeSelf);
    Assert.False(World.PreloadGroup.activeSelf);
    Assert.False(World.Cockpit.activeSelf);
    Assert.True(World.AudioMusicTheme.isPlaying);
    Assert.True(Cursor.visible);
  }

  /// <summary>The title row drawn in the selected (orange) colour.</summary>
  private string SelectedRow()
  {
    // Only children with a MenuItemEvent are rows; a red channel of exactly 1 marks the selected
    // colour, and null means none is selected.
    foreach (Transform row in World.TitleCanvas.transform)
      if (row.GetComponent<MenuItemEvent>() != null && row.GetComponent<Text>().color.r == 1f)
        return row.GetComponent<Text>().text;
    return null;
  }

  [Fact]
  public void TitleMenuMovesWrapsKeepsItsRootAndTakesClicks()
  {
    Play("wait 1");
    Assert.Equal("Start", SelectedRow());
    Step("Vertical", 1);
    Assert.Equal("Options", SelectedRow());
    // Three more moves from Options pass Help and Quit and wrap to Start; a move of -1 then wraps
    // up to Quit.
    for (int i = 0; i < 3; i++)
      Step("Vertical", 1);
    Assert.Equal("Start", SelectedRow());
    Step("Vertical", -1);
    Assert.Equal("Quit", SelectedRow());

    // Cancel at the root brings the root back.
    Play("press Cancel\nwait 0.1");
    Assert.IsType<TitleMode>(World.ActiveMode);
    Assert.Equal("Quit", SelectedRow());

    // Start goes straight to DockedMode; Cancel brings the title back, and Quit ends the run.
    Play("click Start");
    Assert.IsType<DockedMode>(World.ActiveMode);
    Play("press Cancel\nclick Quit");
    Assert.True(Runner.Ended);
  }

  [Fact]
  public void OptionsFromTitleWriteSettingsWithinBoundsAndCancelBackOut()
  {
    // Volumes move in steps of 0.1: one left from 1 gives 0.9, and two rights stop at 1.
    Play("wait 1\nclick Options\nclick Audio");
    Step("Horizontal", -1);
    Assert.Equal(0.9f, WorldSettings.Audio.MasterVolume);
    Assert.Contains(": Master volume: 0.9", Screen());
    Step("Horizontal", 1);
    Step("Horizontal", 1);
    Assert.Equal(1f, WorldSettings.Audio.MasterVolume);
    // Twelve clicks from 1 would pass zero, but the volume stops at 0, and one right click gives
    // 0.1.
    for (int i = 0; i < 12; i++)
      Play("click Music volume left");
    Assert.Equal(0f, WorldSettings.Audio.MusicVolume);
    Play("click Music volume right\nwait 0.0333");
    Assert.Contains(": Music volume: 0.1", Screen());

    Play("press Cancel\nclick Graphics");
    // Each right step selects the next style in this order; a left step from the last one goes
    // back to None.
    foreach (string style in new[] { "Cockpit", "Flat", "Wide", "Minimal", "None", "Cockpit with frame" })
    {
      Step("Horizontal", 1);
      Assert.Equal(style, WorldSettings.Graphics.HudStyle);
    }
    Step("Horizontal", -1);
    Assert.Contains(": HUD style: None", Screen());
    // Dust and Invert Y flip on each click; Back and Cancel both leave a submenu.
    Play("click Dust\nclick Back\nclick Controls\nclick Invert Y\nwait 0.0333");
    Assert.False(WorldSettings.Graphics.Dust);
    Assert.True(WorldSettings.Controls.InvertY);
    Assert.Contains(": Invert Y: On", Screen());

    // Cancel climbs one level at a time: Controls to the options list, then to the title, which
    // hides the options canvas.
    Play("press Cancel");
    Assert.IsType<OptionsMode>(World.ActiveMode);
    Assert.Contains(": Audio", Screen());
    Play("press Cancel");
    Assert.IsType<TitleMode>(World.ActiveMode);
    Assert.False(World.OptionsCanvas.gameObject.activeSelf);
  }

  [Fact]
  public void HelpFromTitleShowsItsTextAndCancelReturns()
  {
    Play("wait 1");
    // Two moves down from Start select Help, and Submit opens it.
    Step("Vertical", 1);
    Step("Vertical", 1);
    Play("press Submit");
    Assert.IsType<HelpMode>(World.ActiveMode);
    Assert.Contains("HelpText: CONTROLS", Screen());
    Play("press Cancel");
    Assert.IsType<TitleMode>(World.ActiveMode);
    string shown = Screen();
    Assert.DoesNotContain("HelpText", shown);
    Assert.Contains(": Start", shown);
  }

  [Fact]
  public void PauseMenuDuringTheLaunchResumesOpensOptionsAndHelpAndQuits()
  {
    // Start docks, Submit launches, and Pause after 0.5 s catches the launch in DockExitMode.
    Play("wait 1\nclick Start\npress Submit\nwait 0.5\npress Pause");
    Mode launch = Assert.IsType<PausedMode>(World.ActiveMode).PriorMode;
    Assert.IsType<DockExitMode>(launch);
    // While paused, the prior mode's ModeTime must not advance, and unpausing returns that same
    // mode object.
    float time = launch.ModeTime;
    string shown = Screen();
    foreach (string row in new[] { "Resume", "Options", "Help", "Quit to title" })
      Assert.Contains(": " + row, shown);
    Play("wait 0.5\npress Pause");
    Assert.Same(launch, World.ActiveMode);
    Assert.Equal(time, launch.ModeTime);

    // Options and Help opened from pause keep PausedMode as their prior mode, so Cancel returns to
    // the pause menu.
    Play("press Pause\nclick Options");
    Assert.IsType<PausedMode>(Assert.IsType<OptionsMode>(World.ActiveMode).PriorMode);
    Play("press Cancel");
    Assert.IsType<PausedMode>(World.ActiveMode);
    Play("click Help");
    Assert.Contains("HelpText: CONTROLS", Screen());
    Play("press Cancel\nclick Resume");
    Assert.Same(launch, World.ActiveMode);
    Assert.False(World.MenuCanvas.gameObject.activeSelf);

    // Cancel in the pause menu resumes just as Resume does.
    Play("press Pause\npress Cancel");
    Assert.Same(launch, World.ActiveMode);
    Play("press Pause\nclick Quit to title");
    Assert.IsType<TitleMode>(World.ActiveMode);
    Assert.True(World.AudioMusicTheme.isPlaying);
  }

  [Fact]
  public void DockedLevelStaysWithinOneToSixteen()
  {
    Play("wait 1\nclick Start");
    // The level starts at 01, shown with two digits; pushing the axis to -1 raises it.
    Assert.Equal("01", World.LaunchDoorLevelNum.text);
    Play("axis Vertical -1\nwait 0.1");
    Assert.Equal("02", World.LaunchDoorLevelNum.text);
    // Holding on runs the level up to 16 and stops there; holding the other way runs it back to 1
    // and stops.
    Play("wait 4");
    Assert.Equal(16, World.WorldLevel);
    Assert.Equal("16", World.LaunchDoorLevelNum.text);
    Play("axis Vertical 1\nwait 4");
    Assert.Equal(1, World.WorldLevel);
    Assert.Equal("01", World.LaunchDoorLevelNum.text);
  }

  [Fact]
  public void ConsoleNeedsDebugModeRunsCommandsAndRestoresTheControls()
  {
    // Without debug mode the back quote leaves the title mode active.
    Play("wait 1\npress BackQuote");
    Assert.IsType<TitleMode>(World.ActiveMode);

    Common.DebugMode = true;
    Play("press BackQuote");
    Assert.IsType<ConsoleMode>(World.ActiveMode);
    // Each command, even an unknown one or one lacking its argument, writes to the console output
    // and leaves the console open.
    foreach (string command in new[] { "version", "nonsense", "edge", "fog off", "debug on", "lat 12.5" })
      RunCommand(command);
    string output = World.ConsoleOutput.text;
    Assert.Contains("> <color=yellow>nonsense</color>", output);
    Assert.Contains("version <color=lime>" + Common.Version, output);
    Assert.Contains("Unknown command 'nonsense'", output);
    Assert.Contains("Usage:</color> edge (on/off)", output);
    Assert.Contains("lat=<color=green>12.5", output);
    Assert.False(World.EnableFog);
    Assert.True(World.DebugCanvas.gameObject.activeSelf);

    // Up in the sky, pitching while landing: the console keeps the controls as they were.
    // Decimals are read the same with a comma decimal separator.
    CultureInfo culture = CultureInfo.CurrentCulture;
    // Under a culture that writes decimals with a comma, "0.5" still reads as one half; the
    // culture is put back straight after.
    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
    RunCommand("tp 0.5 30 0");
    CultureInfo.CurrentCulture = culture;
    Assert.Equal(0.5f, World.PrimaryCamera.transform.position.x);
    // In landing mode a held axis gives a positive ship pitch.
    RunCommand("mode landing");
    Play("axis Vertical 1\nwait 0.3");
    float pitch = World.InputPitch;
    Assert.True(World.ShipActivePitch > 0);
    // Opening the console zeroes the pitch input, and Cancel restores the value it had.
    Play("press BackQuote\nwait 0.1");
    Assert.Equal(0f, World.InputPitch);
    Play("press Cancel");
    Assert.IsType<LandingMode>(World.ActiveMode);
    Assert.Equal(pitch, World.InputPitch);

    // With InvertY on, the same held axis now gives negative input and ship pitch.
    WorldSettings.Controls.InvertY = true;
    Play("wait 1");
    Assert.True(World.InputPitch < 0);
    Assert.True(World.ShipActivePitch < 0);
  }

  [Fact]
  public void F9AndSshotWriteScreenshots()
  {
    // A new folder per run means the file count sees only screenshots from this test.
    string folder = Path.Combine(Path.GetTempPath(), "menus-shots-" + System.Guid.NewGuid());
    Directory.CreateDirectory(folder);
    // Screenshots are written under the engine's persistent data path, pointed here at the temp
    // folder.
    UnityEngine.StandIn.Engine.PersistentDataPath = folder;
    Common.DebugMode = true;
    Play("wait 1\npress F9\nwait 0.1");
    Assert.Single(Directory.GetFiles(folder));
    Directory.Delete(folder, true);
    // The folder is emptied so the second count holds only the "sshot" file.
    Directory.CreateDirectory(folder);

    Play("press BackQuote");
    RunCommand("sshot");
    Play("wait 0.1");
    // After "sshot" the title is active again rather than the console, and one file was written.
    Assert.IsType<TitleMode>(World.ActiveMode);
    Assert.Single(Directory.GetFiles(folder));
    Directory.Delete(folder, true);
  }
}
