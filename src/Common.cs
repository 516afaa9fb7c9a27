using System;
using UnityEngine;

/// <summary>
/// Shared constants, per-level tables and small helpers.
/// </summary>
public static class Common
{
  public const string Version = "1.0.0";

  public static bool DebugMode = false;

  /// <summary>
  /// HUD styles in the order WorldScript.ProcessHud reads them by index.
  /// </summary>
  public static readonly string[] HudStyles = { "Cockpit with frame", "Cockpit", "Flat", "Wide", "Minimal", "None" };

  // Per-level tables, level 1 first; ByLevel holds levels past either end at the end values.
  public static readonly float[] SaucerSpawnDelay = { 60f, 56f, 52f, 48f, 45f, 42f, 39f, 36f, 33f, 30f, 28f, 26f, 24f, 22f, 20f, 18f };
  public static readonly float[] TurretLockOnDelay = { 1.50f, 1.40f, 1.30f, 1.20f, 1.10f, 1.00f, 0.92f, 0.84f, 0.76f, 0.68f, 0.60f, 0.54f, 0.48f, 0.42f, 0.36f, 0.30f };
  public static readonly float[] TurretFireDelay = { 6.0f, 5.6f, 5.2f, 4.8f, 4.4f, 4.0f, 3.7f, 3.4f, 3.1f, 2.8f, 2.5f, 2.3f, 2.1f, 1.9f, 1.7f, 1.5f };
  public static readonly float[] TerrainCellTurretChance = { 0.125f, 0.15f, 0.175f, 0.2f, 0.225f, 0.25f, 0.275f, 0.3f, 0.325f, 0.35f, 0.375f, 0.4f, 0.425f, 0.45f, 0.475f, 0.5f };
  public static readonly int[] PilotsNeeded = { 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10 };

  // Offsets to the eight neighbouring copies of the wrapped 200-unit world; N is +z, E is +x.
  public static readonly Vector3 WorldOffsetN = new Vector3(0, 0, 200);
  public static readonly Vector3 WorldOffsetNE = new Vector3(200, 0, 200);
  public static readonly Vector3 WorldOffsetE = new Vector3(200, 0, 0);
  public static readonly Vector3 WorldOffsetSE = new Vector3(200, 0, -200);
  public static readonly Vector3 WorldOffsetS = new Vector3(0, 0, -200);
  public static readonly Vector3 WorldOffsetSW = new Vector3(-200, 0, -200);
  public static readonly Vector3 WorldOffsetW = new Vector3(-200, 0, 0);
  public static readonly Vector3 WorldOffsetNW = new Vector3(-200, 0, 200);

  public static void PlaySound(AudioSource source)
  {
    PlaySound(source, 1f);
  }

  /// <summary>
  /// Plays the source from its start at volume scaled by the sound effects setting.
  /// </summary>
  public static void PlaySound(AudioSource source, float volume)
  {
    source.volume = volume * WorldSettings.Audio.SoundEffectsVolume;
    source.Play();
  }

  /// <summary>
  /// The table entry for a level counted from 1; levels outside the table take its first or last
  /// entry.
  /// </summary>
  public static T ByLevel<T>(int level, T[] table)
  {
    return table[Mathf.Clamp(level - 1, 0, table.Length - 1)];
  }

  public static int IndexOf<T>(T[] array, T value)
  {
    return Array.IndexOf(array, value);
  }

  public static Vector3 LerpNoClamp(Vector3 a, Vector3 b, float t)
  {
    return a + (b - a) * t;
  }

  /// <summary>
  /// Distance over the ground, ignoring height.
  /// </summary>
  public static float Distance2D(Vector3 a, Vector3 b)
  {
    float dx = a.x - b.x;
    float dz = a.z - b.z;
    return Mathf.Sqrt(dx * dx + dz * dz);
  }
}
