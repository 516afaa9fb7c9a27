/*
 * Runs flight and combat scenarios on the flat test level, feeding scripted input through Play and
 * setting World fields directly, then checks the ship, the entities, the score and the cockpit
 * messages. Fly and Place put the primary camera, whose pose the tests read as the ship's, at a
 * known place and heading. Hover stops the ship, Command types a command line, and WaitWhile steps
 * frames until a condition fails. Most tests read a value such as ShipEnergy or StatScore before a
 * step and compare it after, so the steps within a test depend on their order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Flight and combat: manual flight, the weapon, turrets and saucers, landing and
/// launching, the ship lost; on a level set up directly on the blank flat terrain.
/// </summary>
public class FlightTests : GameTest
{
  /// <summary>Manual flight from the given place, level and heading north.</summary>
  void Fly(float x, float y, float z)
  {
    Common.DebugMode = true;
    Play("wait 0.1");
    World.ActiveMode = new ManualMode(World);
    // Placing comes last, so the next Play starts from exactly this pose.
    Place(new Vector3(x, y, z), Quaternion.identity);
  }

  void Place(Vector3 position, Quaternion rotation)
  {
    World.PrimaryCamera.transform.position = position;
    World.PrimaryCamera.transform.rotation = rotation;
    // WorldScript puts this rotation back at the start of each frame.
    World.ShipOriginalCameraAngle = rotation.eulerAngles;
  }

  /// <summary>The ship stands still in the air (speed limits off, no throttle).</summary>
  void Hover()
  {
    // With the limits on, a zero speed is held at ShipMinSpeed or above, as
    // SpeedIsHeldWithinTheLimitsUntilSpdlimitOff shows, so they are turned off first.
    World.EnableShipSpeedLimits = false;
    World.ShipVelocity = 0;
  }

  void Command(string command)
  {
    // The command is typed and submitted with Return between two BackQuote presses, so one call
    // takes several frames of input.
    Play("press BackQuote\ntype " + command + "\npress Return\npress BackQuote");
  }

  /// <summary>Runs frames while the condition holds, at most the given seconds.</summary>
  void WaitWhile(System.Func<bool> condition, float seconds)
  {
    // The condition is tested before each frame, so one that is false at the start runs no frame;
    // the limit grows by Player.Runner.Step per frame, not by the 0.0333 waited.
    for (float t = 0; t < seconds && condition(); t += Player.Runner.Step)
      Play("wait 0.0333");
  }

  /// <summary>
  /// Entities already destroyed are skipped, as are those whose behaviour is not a T.
  /// </summary>
  T[] Alive<T>() => World.Entities.Where(e => !e.IsDestroyed()).Select(e => e.Behaviour).OfType<T>().ToArray();

  string Good => World.CockpitTextGoodMessage.text;
  string Bad => World.CockpitTextBadMessage.text;

  [Fact]
  public void FlightSteersThrottlesDrainsEnergyAndScrapesTheGround()
  {
    Fly(0, 20, 0);
    float energy = World.ShipEnergy;
    Play("axis Horizontal 1\naxis Vertical -1\nwait 1\naxis Horizontal 0\naxis Vertical 0\nwait 1");
    Vector3 heading = World.PrimaryCamera.transform.forward;
    // Horizontal 1 yaws right, giving a positive x, and Vertical -1 raises the nose, giving a
    // positive y.
    Assert.True(heading.x > 0.2f && heading.y > 0.2f, "turned right and nose up: " + heading);
    Assert.InRange(energy - World.ShipEnergy, 2, 20);

    Play("axis Throttle Up (Trigger) 1\nwait 6");
    Assert.InRange(World.ShipVelocity, World.ShipMaxSpeed - 0.06f, World.ShipMaxSpeed + 0.06f);
    Play("axis Throttle Up (Trigger) 0\nwait 1");
    // Once the throttle is released the speed holds at the maximum rather than falling back.
    Assert.InRange(World.ShipVelocity, World.ShipMaxSpeed - 0.06f, World.ShipMaxSpeed + 0.06f);

    // Into the ground: pushed back up, and the scrape costs energy by speed (50 at full speed).
    energy = World.ShipEnergy;
    // The current rotation is kept, so only the height changes.
    Place(new Vector3(0, -1, 0), World.PrimaryCamera.transform.rotation);
    Play("wait 0.0333");
    // Compared to 2 decimal places.
    Assert.Equal(World.ShipMinimumAltitude, World.PrimaryCamera.transform.position.y, 2);
    Assert.InRange(energy - World.ShipEnergy, 45, 55);
  }

  [Fact]
  public void SpeedIsHeldWithinTheLimitsUntilSpdlimitOff()
  {
    Fly(0, 30, 0);
    Play("axis Throttle Down (Trigger) 1\nwait 3");
    Assert.InRange(World.ShipVelocity, World.ShipMinSpeed - 0.06f, World.ShipMinSpeed + 0.06f);
    Command("spdlimit off");
    Play("wait 1");
    Assert.True(World.ShipVelocity < World.ShipMinSpeed - 1, "below the minimum: " + World.ShipVelocity);
  }

  [Fact]
  public void BoltsDestroyTurretsAndSaucers()
  {
    Fly(0, 30, 0);
    // Sharp 20-unit peaks every 12.5 units, where new turrets can stand.
    var heights = new float[33, 33];
    // Only even rows and columns are raised, so every peak has zero-height samples on each side.
    for (int i = 0; i < 33; i += 2)
      for (int j = 0; j < 33; j += 2)
        heights[i, j] = 0.5f;
    World.TerrainMain.terrainData.SetHeights(0, 0, heights);
    Vector3 turretAt = World.PlaceTurret(0, 0);
    // Six units above the turret and pitched 89°, so the bolt goes almost straight down.
    Place(turretAt + new Vector3(0, 6, 0), Quaternion.Euler(89, 0, 0));
    Play("wait 0.1\npress Fire\nwait 0.5");

    Assert.Equal("Turret Destroyed", Good);
    Assert.Equal(100, World.StatScore);
    Assert.NotEmpty(Alive<EntityExplosionScript>());
    // The smoke stands where the turret stood, and a new turret has appeared more than 90 units
    // away.
    Assert.Equal(turretAt, Alive<EntityTurretSmokeScript>().Single().Entity.Position);
    Assert.True(Alive<EntityTurretScript>().Single().Entity.RelativePlayerDistance2D > 90, "a new turret far away");

    Place(new Vector3(0, 30, 0), Quaternion.identity);
    Hover();
    Command("spawn saucer");
    EntitySaucerScript saucer = Alive<EntitySaucerScript>().Single();
    // Waits until the saucer is within 8 units, for at most 6 seconds, then fires level and north.
    WaitWhile(() => saucer.DistanceToPlayer > 8, 6);
    Play("press Fire\nwait 0.5");
    Assert.Equal("Saucer Destroyed", Good);
    // 350 is the 100 for the turret plus the saucer's points.
    Assert.Equal(350, World.StatScore);
    Assert.Empty(Alive<EntitySaucerScript>());
  }

  [Fact]
  public void TurretsLockOnAndFireAndSaucersRam()
  {
    Fly(0, 10, 0);
    Hover();
    World.PlaceTurret(0, 20);
    float energy = World.ShipEnergy;
    var stages = new List<int> { 0 };
    // Records each change of lock stage until 300 energy is lost or 25 seconds pass.
    WaitWhile(() =>
    {
      if (World.TurretLockStage != stages.Last())
        stages.Add(World.TurretLockStage);
      return energy - World.ShipEnergy < 300;
    }, 25);
    // The first seven stages must come in order, with none skipped.
    Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, stages.Take(7));
    Assert.True(World.CockpitLockDots.All(d => d.GetComponent<Image>().material == World.MaterialHudDotOnYellow));
    Assert.NotEmpty(Alive<EntityLaserBeamScript>());
    // The wait stops on the first frame with 300 or more lost, so the hit that crosses 300 must
    // bring the loss to between 350 and 420.
    Assert.InRange(energy - World.ShipEnergy, 350, 420);

    // Clears the turret and its beams, so only the saucer costs energy from here on.
    World.Entities.ForEach(e => e.Destroy());
    energy = World.ShipEnergy;
    Command("spawn saucer");
    WaitWhile(() => Alive<EntitySaucerScript>().Length > 0, 8);
    Assert.InRange(energy - World.ShipEnergy, 300, 320);
    // A ram costs energy but gives no score.
    Assert.Equal(0, World.StatScore);
  }

  [Fact]
  public void YawSwingBreaksATurretLock()
  {
    Fly(0, 10, 0);
    Hover();
    World.PlaceTurret(0, 20);
    WaitWhile(() => World.TurretLockStage < 3, 12);
    Play("axis Horizontal 1\nwait 0.5");
    Assert.True(World.TurretLockStage >= 3, "a steady turn keeps the lock");
    Play("axis Horizontal -1\nwait 0.1");
    // A sudden swing to the other side drops the lock to stage 0 or 1.
    Assert.InRange(World.TurretLockStage, 0, 1);
  }

  [Fact]
  public void LandingLandedAndLaunching()
  {
    Fly(0, 4, 0);
    Play("press Land/Launch");
    Assert.IsType<LandingMode>(World.ActiveMode);
    // The descent only slows as the ground comes nearer.
    Play("wait 0.0333");
    float thrust = World.InputVerticalThrust;
    WaitWhile(() =>
    {
      // Each frame's vertical thrust is no lower than the previous frame's, and it ends at -0.25.
      Assert.True(World.InputVerticalThrust >= thrust);
      thrust = World.InputVerticalThrust;
      return World.ActiveMode is LandingMode;
    }, 10);
    Assert.Equal(-0.25f, thrust);
    Assert.IsType<LandedMode>(World.ActiveMode);
    Assert.Equal("Landed", Good);

    // Pairs of a button and the answer expected in either message: with the systems on, the
    // airlock is refused; with the systems off, launching is refused; with the airlock open, the
    // systems and launching are refused; closed and on, it launches.
    var answers = new[]
    {
      "Airlock", "Systems are ON", "Systems", "Systems OFF", "Land/Launch", "Systems are off",
      "Airlock", "Airlock Open", "Systems", "Airlock is Open", "Land/Launch", "Airlock is open",
      "Airlock", "Airlock Closed", "Systems", "Systems ON", "Land/Launch", "Launching",
    };
    for (int i = 0; i < answers.Length; i += 2)
    {
      Play("press " + answers[i]);
      Assert.Contains(answers[i + 1], new[] { Good, Bad });
      // Clears both messages, so the next check sees only the new answer.
      World.CockpitTextGoodMessage.text = World.CockpitTextBadMessage.text = "";
    }
    Assert.IsType<LaunchingMode>(World.ActiveMode);
    WaitForMode<ManualMode>(2);
    Assert.Equal("Manual Control", Good);
  }

  [Fact]
  public void ShipLostCrashesAndReturnsToTheTitle()
  {
    Fly(0, 5, 0);
    World.PlaceTurret(40, 40);
    Play("wait 0.1");
    // Destroying the turret gives the 100 points that are still shown at the title.
    Alive<EntityTurretScript>()[0].Damage(null, 1000);
    Command("damage 6000");
    Assert.True(World.ShipDestroyed);
    Assert.Equal("Ship Energy Depleted", Bad);
    WaitWhile(() => !World.ShipCrashed, 30);
    Assert.Equal("Ship Crashed", Bad);
    Play("wait 3");
    // Three seconds after the crash the mode is still ManualMode; the title comes later.
    Assert.IsType<ManualMode>(World.ActiveMode);
    WaitForMode<TitleMode>(4);

    // A new game starts from score 0.
    Assert.Equal(100, World.StatScore);
    Play("wait 0.5\nclick Start\nwait 0.5\npress Submit");
    WaitForMode<LevelEntryMode>(120);
    Play("wait 0.1");
    // The score field shows 0 wrapped in a monospace tag.
    Assert.Equal("<mspace=1.85em>0</mspace>", World.CockpitTextScore.text);
  }

  [Fact]
  public void DamageDestroysOnceAndSplashFallsWithDistance()
  {
    Fly(0, 10, 0);
    Hover();
    World.PlaceTurret(40, 40);
    World.PlaceTurret(43.5f, 40);
    World.PlaceTurret(46, 40);
    Play("wait 0.1");
    var turrets = Alive<EntityTurretScript>();
    Place(new Vector3(40, 6, 40), Quaternion.Euler(89, 0, 0));
    Play("press Fire\nwait 0.5");
    Assert.Equal(100, World.StatScore);
    Assert.True(turrets[0].Entity.IsDestroyed());
    Assert.InRange(turrets[1].Health, 1, 999);
    // The first turret takes the direct hit; the one 3.5 units away is only damaged by the splash,
    // and the one 6 units away keeps its full 1000.
    Assert.Equal(1000, turrets[2].Health);

    turrets[1].Damage(null, 1000);
    turrets[1].Damage(null, 1000);
    // Further damage to a destroyed turret adds no score and no kill, so two turrets give 200 and
    // 2.
    Assert.Equal(200, World.StatScore);
    Assert.Equal(2, World.StatEnemiesDestroyed);
  }

  [Fact]
  public void CopiesFollowTheCentreAcrossTheWrap()
  {
    // Flying east from x = 95, the bolt passes the edge and reappears between -100 and -90.
    Fly(95, 20, 0);
    Place(new Vector3(95, 20, 0), Quaternion.Euler(0, 90, 0));
    Play("press Fire\nwait 0.2");
    WorldEntity bolt = World.Entities.Single(e => e.Behaviour is EntityAMBBoltScript);
    bolt.Behaviour.enabled = false; // held still, so the copies catch up in the next frame
    Play("wait 0.0333");
    Assert.InRange(bolt.Position.x, -100, -90);
    // Each copy sits at the bolt's position plus its fixed world offset, with the centre's
    // rotation.
    Assert.Equal(bolt.Position + Common.WorldOffsetE, bolt.ObjectE.position);
    Assert.Equal(bolt.Position + Common.WorldOffsetSW, bolt.ObjectSW.position);
    Assert.Equal(bolt.ObjectC.rotation, bolt.ObjectE.rotation);
    // Measured across the edge, the bolt is 5 to 15 units away although its x differs by about
    // 190.
    Assert.InRange(bolt.RelativePlayerDistance3D, 5, 15);
  }

  [Fact]
  public void EntityGoesWhenItsScriptDestroysItsOwnObject()
  {
    Fly(0, 30, 0);
    WorldEntity smoke = World.CreateTurretSmoke(new Vector3(10, 0, 10), Quaternion.identity);
    // The smoke lasts between 16.5 and 17.5 seconds after it is made.
    Play("wait 16.5");
    Assert.False(smoke.IsDestroyed());
    Play("wait 1");
    Assert.True(smoke.IsDestroyed());
    Assert.DoesNotContain(smoke, World.Entities);
    // Once the object is destroyed its copies compare equal to null.
    Assert.True(smoke.ObjectN == null && smoke.ObjectSE == null);
  }
}
