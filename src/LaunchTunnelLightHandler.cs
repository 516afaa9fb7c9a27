/// <summary>
/// Shows the launch tunnel lights as the bits of WorldScript.LaunchTunnelLightState: light i is on
/// when bit i is set.
/// </summary>
public class LaunchTunnelLightHandler : Handler
{
  public LaunchTunnelLightHandler(WorldScript world) : base(world)
  {
  }

  public void UpdateLights()
  {
    for (int i = 0; i < World.LaunchTunnelLights.Length; i++)
      World.LaunchTunnelLights[i].SetActive((World.LaunchTunnelLightState & (1 << i)) != 0);
  }
}
