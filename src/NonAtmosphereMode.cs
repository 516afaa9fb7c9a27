using UnityEngine;

/// <summary>
/// Shared setup for the modes inside the mothership's tunnel: cockpit shown, planet hidden, no
/// fog.
/// </summary>
public abstract class NonAtmosphereMode : Mode
{
  public NonAtmosphereMode(WorldScript world) : base(world)
  {
  }

  public override void Enter()
  {
    base.Enter();

    Cursor.visible = false;
    World.Cockpit.SetActive(true);
    World.CockpitCanvas.gameObject.SetActive(true);
    World.TitleCanvas.gameObject.SetActive(false);
    World.OptionsCanvas.gameObject.SetActive(false);

    World.TerrainGroup.SetActive(false);
    World.WorldEntityGroup.SetActive(false);
    RenderSettings.fog = false;
  }

  protected override void Process()
  {
  }
}
