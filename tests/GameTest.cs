using System;
using System.IO;
using Player;
using UnityEngine;

/// <summary>
/// Builds the player's placeholder scene for each test and drives it with player scripts; the
/// game's own static settings are put back to their defaults first.
/// </summary>
public abstract class GameTest : IDisposable
{
  private readonly TextWriter consoleOut = Console.Out;
  protected readonly StringWriter Output = new StringWriter();
  protected readonly WorldScript World;
  protected readonly Runner Runner;

  protected GameTest()
  {
    Common.DebugMode = false;
    WorldSettings.Controls.InvertY = false;
    WorldSettings.Audio.MasterVolume = 1f;
    WorldSettings.Audio.MusicVolume = 1f;
    WorldSettings.Audio.SoundEffectsVolume = 1f;
    WorldSettings.Graphics.HudStyle = Common.HudStyles[0];
    WorldSettings.Graphics.Dust = true;
    WorldSettings.Graphics.CockpitMotion = true;
    Console.SetOut(Output);
    World = Scene.Build();
    UnityEngine.Random.InitState(1);
    Runner = new Runner(World, Output);
  }

  /// <summary>Runs player script lines (separated by newlines).</summary>
  protected void Play(string script)
  {
    Runner.Run(script);
  }

  /// <summary>Everything printed so far: Debug.Log lines and `screen` output.</summary>
  protected string Log => Output.ToString();

  /// <summary>Runs frames until the active mode is T, at most the given seconds of game time.</summary>
  protected void WaitForMode<T>(float seconds) where T : Mode
  {
    for (float t = 0; t < seconds && !(World.ActiveMode is T); t += Runner.Step)
      Runner.Execute("wait " + Runner.Step.ToString(System.Globalization.CultureInfo.InvariantCulture));
    Xunit.Assert.IsType<T>(World.ActiveMode);
  }

  public void Dispose()
  {
    Console.SetOut(consoleOut);
  }
}
