/*
 * Builds rescue situations by hand: clears the level's entities, creates one crashed ship at the
 * origin, moves the camera that stands for the player's ship and sets the mode directly, then runs
 * frames and checks pilots, stats, sounds and cockpit text. Pilots lists only pilot markers not
 * yet destroyed, so a pilot counts as gone once removed. Place sets ShipOriginalCameraAngle
 * together with the camera's pose.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Pilot rescue and the level exit, on a level set up directly on the placeholder terrain.
/// </summary>
public class RescueTests : GameTest
{
  /// <summary>One crashed ship at the origin; the player's ship landed at x beside it, systems on.</summary>
  EntityCrashedShipScript LandBesideShip(float x)
  {
    Play("wait 0.1");
    World.ClearEntities();
    var ship = (EntityCrashedShipScript)World.CreateCrashedShip(Vector3.zero).Behaviour;
    // The ship is put at its minimum altitude and LandedMode is set directly, with systems on,
    // instead of flying down.
    Place(new Vector3(x, World.ShipMinimumAltitude, 0), Quaternion.identity);
    World.ShipSystemsOn = true;
    World.ActiveMode = new LandedMode(World);
    Play("wait 0.5");
    return ship;
  }

  void Place(Vector3 position, Quaternion rotation)
  {
    World.PrimaryCamera.transform.position = position;
    World.PrimaryCamera.transform.rotation = rotation;
    World.ShipOriginalCameraAngle = rotation.eulerAngles;
  }

  /// <summary>
  /// Destroyed entities are filtered out before their behaviours are taken.
  /// </summary>
  EntityPilotMarkerScript[] Pilots => World.Entities.Where(e => !e.IsDestroyed())
    .Select(e => e.Behaviour).OfType<EntityPilotMarkerScript>().ToArray();

  [Fact]
  public void PilotWalksOverKnocksAtTheShutAirlockAndClimbsIn()
  {
    // The ground rises 0.05 a unit eastward.
    var data = World.TerrainMain.terrainData;
    // Heights rise linearly from 0 in the first column to 0.25 in the last; the first index is z.
    int n = data.heightmapResolution;
    var heights = new float[n, n];
    for (int z = 0; z < n; z++)
      for (int x = 0; x < n; x++)
        heights[z, x] = 0.25f * x / (n - 1);
    data.SetHeights(0, 0, heights);
    var ship = LandBesideShip(5);
    Assert.Equal(EntityCrashedShipScript.PopulationLevel.Pilot, ship.Populated);
    Play("screen");
    // At x = 5 the ship is reported 2 km away.
    Assert.Contains("CockpitTextPilotRange: <mspace=1.85em>2</mspace> km", Log);
    // Within 2 km the pilot light blinks.
    World.CockpitLightGoodOn = Color.green;
    var seen = new System.Collections.Generic.HashSet<Color>();
    for (int i = 0; i < 20; i++)
    {
      Play("wait 0.0333");
      seen.Add(World.CockpitLightPilot.GetComponent<UnityEngine.UI.Image>().color);
    }
    Assert.Equal(2, seen.Count);

    // Switching systems off releases the pilot: one marker appears and the ship is left empty.
    Play("press Systems\nwait 0.1");
    var pilot = Assert.Single(Pilots);
    Assert.Equal(EntityCrashedShipScript.PopulationLevel.Empty, ship.Populated);
    // In one second he closes between 0.5 and 1.5 units and walks on the ground height, to three
    // places.
    float start = pilot.Entity.RelativePlayerDistance2D;
    Play("wait 1");
    Assert.InRange(start - pilot.Entity.RelativePlayerDistance2D, 0.5f, 1.5f);
    Vector3 at = pilot.Entity.Position;
    Assert.Equal(World.TerrainMain.SampleHeight(at), at.y, 3);
    Assert.True(World.AudioPilotWorldStep.All(s => s.isPlaying), "each step sound played in turn");

    // At the shut airlock he knocks now and then (every 2 s), and waits.
    Play("wait 5");
    Assert.True(pilot.Entity.RelativePlayerDistance2D <= pilot.AirlockRange);
    // Stops the sound, waits up to 70 frames (about 2.3 s) for a knock, stops it again, then
    // expects silence for 1.5 s and a new knock by 2.5 s.
    World.AudioPilotKnock.Stop();
    for (int i = 0; i < 70 && !World.AudioPilotKnock.isPlaying; i++)
      Play("wait 0.0333");
    World.AudioPilotKnock.Stop();
    Play("wait 1.5");
    Assert.False(World.AudioPilotKnock.isPlaying);
    Play("wait 1");
    Assert.True(World.AudioPilotKnock.isPlaying, "knocks again");
    Assert.Single(Pilots);
    Assert.Equal(0, World.StatPilotsRescued);

    // Opening the airlock takes him in: the marker goes, and the rescued count reaches 1 of 3.
    Play("press Airlock\nwait 0.2\nscreen");
    Assert.Empty(Pilots);
    Assert.Equal(1, World.StatPilotsRescued);
    Assert.True(World.AudioPilotAirlockStep.isPlaying);
    Assert.Equal("Pilot Rescued", World.CockpitTextGoodMessage.text);
    Assert.Contains("CockpitTextPilotsRescued: <mspace=1.85em>1/3</mspace>", Log);
    // The empty ship no longer counts on the range readout.
    Assert.Contains("CockpitTextPilotRange: <mspace=1.85em>-</mspace> --", Log.Substring(Log.LastIndexOf("CockpitTextLevel")));
  }

  [Fact]
  public void PilotStaysAboardWhileSystemsAreOnOrAwayFromTheRescueTargetAndIsLostWhenSystemsComeOn()
  {
    // With systems left on, no pilot comes out.
    var ship = LandBesideShip(5);
    Play("wait 2");
    Assert.Empty(Pilots);

    // Beyond 2 km (8 units) the ship is not the rescue target.
    ship = LandBesideShip(10);
    Play("press Systems\nwait 2");
    Assert.Empty(Pilots);
    Assert.Equal(EntityCrashedShipScript.PopulationLevel.Pilot, ship.Populated);

    ship = LandBesideShip(5);
    Play("press Systems\nwait 1");
    Assert.Single(Pilots);
    // Systems coming back on while he is outside remove him, leave the ship empty and rescue
    // nobody.
    Play("press Systems\nwait 0.1");
    Assert.Empty(Pilots);
    Assert.Equal(EntityCrashedShipScript.PopulationLevel.Empty, ship.Populated);
    Play("wait 2");
    Assert.Empty(Pilots);
    Assert.Equal(0, World.StatPilotsRescued);

    // Splash damage kills him too.
    LandBesideShip(5);
    Play("press Systems\nwait 1");
    // Splash damage centred on his position removes him within 0.1 s.
    World.SplashDamage(null, Pilots[0].Entity.Position, 100, 2);
    Play("wait 0.1");
    Assert.Empty(Pilots);
  }

  [Fact]
  public void WithEnoughPilotsAClimbAboveThirtyLeavesAndDocksAtTheNextLevel()
  {
    Play("wait 0.1");
    // Climbing from 29 pitched 30 degrees up passes 30 within 3 s, but with 2 pilots the mode
    // stays ManualMode.
    World.ActiveMode = new ManualMode(World);
    Place(new Vector3(0, 29, 0), Quaternion.Euler(-30, 0, 0));
    World.StatPilotsRescued = 2;
    Play("wait 3");
    Assert.True(World.PrimaryCamera.transform.position.y > 30);
    Assert.IsType<ManualMode>(World.ActiveMode);

    // At 3 rescued, the next frame starts the level exit; dock entry and docking then follow
    // within 60 s each.
    World.StatPilotsRescued = 3;
    Play("wait 0.1");
    Assert.IsType<LevelExitMode>(World.ActiveMode);
    WaitForMode<DockEntryMode>(60);
    WaitForMode<DockedMode>(60);
    Assert.Equal("Level 01 Completed!", World.CockpitTextGoodMessage.text);
    // Finishing level 1 raises WorldLevel to 2, and the launch door shows "02".
    Assert.Equal(2, World.WorldLevel);
    Assert.Equal("02", World.LaunchDoorLevelNum.GetComponent<TextMesh>().text);
  }
}
