/// <summary>
/// Keeps the ship's control inputs, active control values and velocity so an overlay mode can put
/// them back as they were.
/// </summary>
public class WorldControlSnapshot
{
  /// <summary>
  /// The snapshot keeps the world it was taken from, so Restore writes back into that same
  /// WorldScript rather than into whichever world is current then.
  /// </summary>
  private readonly WorldScript world;
  /// <summary>
  /// Inputs and the ship's active values are kept apart so that a restore gives back both the
  /// controls as set and the motion they had already produced; no other world state is saved.
  /// </summary>
  private readonly float inputYaw, inputRoll, inputPitch, inputVerticalThrust, inputLateralThrust, inputVelocity;
  private readonly float activeYaw, activePitch, activeRoll, activeVerticalThrust, activeLateralThrust;
  private readonly float velocity;

  public WorldControlSnapshot(WorldScript world)
  {
    this.world = world;
    inputYaw = world.InputYaw;
    inputRoll = world.InputRoll;
    inputPitch = world.InputPitch;
    inputVerticalThrust = world.InputVerticalThrust;
    inputLateralThrust = world.InputLateralThrust;
    inputVelocity = world.InputVelocity;
    activeYaw = world.ShipActiveYaw;
    activePitch = world.ShipActivePitch;
    activeRoll = world.ShipActiveRoll;
    activeVerticalThrust = world.ShipActiveVerticalThrust;
    activeLateralThrust = world.ShipActiveLateralThrust;
    velocity = world.ShipVelocity;
  }

  /// <summary>
  /// Writes all twelve saved values back without checks, so it may be called more than once with
  /// the same result; anything the overlay changed beyond these values stays as the overlay left
  /// it.
  /// </summary>
  public void Restore()
  {
    world.InputYaw = inputYaw;
    world.InputRoll = inputRoll;
    world.InputPitch = inputPitch;
    world.InputVerticalThrust = inputVerticalThrust;
    world.InputLateralThrust = inputLateralThrust;
    world.InputVelocity = inputVelocity;
    world.ShipActiveYaw = activeYaw;
    world.ShipActivePitch = activePitch;
    world.ShipActiveRoll = activeRoll;
    world.ShipActiveVerticalThrust = activeVerticalThrust;
    world.ShipActiveLateralThrust = activeLateralThrust;
    world.ShipVelocity = velocity;
  }
}
