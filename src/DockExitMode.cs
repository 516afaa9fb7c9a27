/*
 * Runs the launch from the dock down to the planet. Init resets ship movement, closes the doors
 * with the camera facing +X, clears the level, resets time, plays the systems-on sound, stops the
 * theme music and starts a worker thread that resets and generates terrain. Process chases the
 * tunnel lights, raises energy over 2 s and opens the doors between 0.5 s and 3.5 s. After 5 s it
 * speeds the camera along +X. At x=76 the camera stops and sinks, and once y is at most -70 and
 * terrain is ready it applies the terrain, prepares the level and switches to LevelEntryMode.
 */
using UnityEngine;
using System.Threading;

public class DockExitMode : NonAtmosphereMode
{
  /// <summary>
  /// Keeps the door sound to one play inside the door-opening window.
  /// </summary>
  private bool launchDoorSoundPlayed;
  /// <summary>
  /// Set by the worker thread when generation ends; Process polls it before it leaves the tunnel.
  /// </summary>
  private bool terrainGenerated;
  private Thread terrainGeneratorThread;

  public DockExitMode(WorldScript world) : base(world)
  {
  }

  protected override void Init()
  {
    base.Init();

    World.ClearShipMovement();
    World.InputVelocityEnabled = false;

    World.PrimaryCamera.transform.position = new Vector3(-4, -50, 0);
    World.PrimaryCamera.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
    World.LaunchDoorUpper.transform.localPosition = new Vector3(0, 0, 0);
    World.LaunchDoorLower.transform.localPosition = new Vector3(0, 0, 0);

    World.ClearLevel();
    World.ResetTime();

    World.LaunchDoorLevelNum.GetComponent<TextMesh>().text = World.WorldLevel.ToString("d2");

    Common.PlaySound(World.AudioShipSystemsOn);

    World.AudioMusicTheme.Stop();

    terrainGenerated = false;
    terrainGeneratorThread = new Thread(() =>
    {
      World.TerrainGen.Reset();
      World.TerrainGen.Generate();
      terrainGenerated = true;
    });
    terrainGeneratorThread.Start();
  }

  public override void Enter()
  {
    base.Enter();

    World.ClearShipMovement();
    World.InputVelocityEnabled = false;
  }

  protected override void Process()
  {
    base.Process();

    if (World.Cooldown(ref World.LaunchTunnelLightChangeCooldown))
    {
      World.LaunchTunnelLightChangeCooldown = 0.1f;
      // Lights step left every 0.1 s and wrap to 1 after passing 1 << LaunchTunnelLights.Length.
      // With 6 lights this gives 1, 2, 4 … 64, then 1.
      World.LaunchTunnelLightState <<= 1;
      if (World.LaunchTunnelLightState > 1 << World.LaunchTunnelLights.Length)
        World.LaunchTunnelLightState = 1;
      World.LaunchTunnelLightsHandler.UpdateLights();
    }

    World.SunLight.transform.rotation = Quaternion.Euler(new Vector3(45, 0, 0));
    // Energy rises linearly to full over 2 s; at 1 s it is half of ShipMaxEnergy.
    World.ShipEnergy = World.ShipMaxEnergy * Mathf.Clamp(ModeTime / 2.0f, 0.0f, 1.0f);

    if (ModeTime > 0.5f && ModeTime < 3.5f)
    {
      if (!launchDoorSoundPlayed)
      {
        Common.PlaySound(World.AudioLaunchDoorsOpen);
        launchDoorSoundPlayed = true;
      }
      // Doors slide apart at 0.5 units per second each during the 3-second window, about 1.5 units
      // each.
      World.LaunchDoorUpper.transform.Translate(0, Time.deltaTime * 0.5f, 0);
      World.LaunchDoorLower.transform.Translate(0, -Time.deltaTime * 0.5f, 0);
    }

    if (World.PrimaryCamera.transform.position.x >= 76)
    {
      World.PrimaryCamera.transform.position = new Vector3(76, World.PrimaryCamera.transform.position.y, World.PrimaryCamera.transform.position.z);
      // Sinks 2 units per second from y=-50 to -70, about 10 s. Ambient volume |y+50|/20 rises
      // from 0 to 1 while the engine's first value falls from 0.75 to 0, and its second value
      // stays as it is.
      if (World.PrimaryCamera.transform.position.y > -70)
      {
        World.PrimaryCamera.transform.position += new Vector3(0, Time.deltaTime * -2, 0);
        World.SkyboxCamera.transform.Rotate(new Vector3(Time.deltaTime * 2, 0, 0), Space.Self);
        World.SetAudioAmbientVolume(Mathf.Abs(World.PrimaryCamera.transform.position.y + 50) / 20.0f);
        World.SetAudioShipEngine(0.75f - World.AudioAmbient.volume * 0.75f, World.AudioShipEngineNoise.pitch);
      }
      else if (World.PrimaryCamera.transform.position.y <= -70 && terrainGenerated)
      {
        foreach (GameObject terrainObj in World.TerrainAll)
          World.TerrainGen.ApplyTerrainObject(terrainObj);
        World.Latitude = World.TerrainGen.Latitude;

        World.PrepareLevel();
        World.ActiveMode = new LevelEntryMode(World);
      }

      World.JitterShip(0.015f);
    }
    else if (ModeTime > 5f)
    {
      // Tunnel speed grows 40 per second after 5 s, capped at 3.75 times max speed; with a max
      // speed of 20 the cap is 75, reached at about 6.9 s.
      float tunnelSpeed = Mathf.Min((World.ShipMaxSpeed / 2) + World.ShipMaxSpeed * 3.25f, (ModeTime - 5f) * 40.0f);
      World.SetAudioShipEngine(0.75f, tunnelSpeed * 0.15f);
      World.PrimaryCamera.transform.position += new Vector3(Time.deltaTime * tunnelSpeed, 0, 0);
      World.JitterShip(0.025f);
    }
  }

  /// <summary>
  /// Empty, because Process sets the engine and ambient audio itself.
  /// </summary>
  protected override void ProcessAudio()
  {
  }
}
