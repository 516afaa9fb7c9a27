/*
 * Abstract base for modes played inside the atmosphere. Enter shows the cockpit, hides the title
 * and options canvases, turns on terrain, world entities and sunlight, and applies the sky colour
 * to the skybox and fog and the star alpha to the starbox. Process reapplies those sky settings
 * every frame, then turns the sky by time of day and latitude and sets ambient and engine audio
 * from the ship's state. ProcessAudio repeats only the audio step.
 */
using UnityEngine;

public abstract class AtmosphereMode : Mode
{
  public AtmosphereMode(WorldScript world) : base(world)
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

    World.TerrainGroup.SetActive(true);
    World.WorldEntityGroup.SetActive(true);
    World.SunLight.GetComponent<Light>().enabled = true;

    World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
    RenderSettings.fogColor = World.SkyColor;
    RenderSettings.fog = World.EnableFog;
    // Copy the material's current colour and replace only its alpha, so the starbox keeps its RGB
    // and only its opacity follows StarAlpha.
    Color col = World.Starbox.GetComponent<Renderer>().material.color;
    col.a = World.StarAlpha;
    World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", col);
  }

  protected override void Process()
  {
    World.Skybox.GetComponent<Renderer>().material.SetColor("_Color", World.SkyColor);
    RenderSettings.fogColor = World.SkyColor;
    RenderSettings.fog = World.EnableFog;
    Color col = World.Starbox.GetComponent<Renderer>().material.color;
    col.a = World.StarAlpha;
    World.Starbox.GetComponent<Renderer>().material.SetColor("_Color", col);

    float normalizedTime = World.TimeOfDay / World.DayLength;
    // Tilts the whole sky container about Z by the negative latitude, before the daily X rotation
    // of the skybox inside it.
    World.SkyContainer.transform.localRotation = Quaternion.Euler(0, 0, -World.Latitude);
    World.Skybox.transform.localRotation = Quaternion.Euler(-(normalizedTime * 360 + 90), 0, 0);
    // The stars take the skybox's local rotation, so both turn together.
    World.Starbox.transform.localRotation = World.Skybox.transform.localRotation;
    // The sun light copies the skybox's world rotation, so the light direction follows the sky's
    // daily turn and latitude tilt.
    World.SunLight.transform.rotation = World.Skybox.transform.rotation;

    // rotate the skybox camera to match the game camera
    World.SkyboxCamera.transform.rotation = World.PrimaryCamera.transform.rotation;

    // update ambient audio
    World.SetAudioAmbientVolume(World.IsInAtmosphere() ? 1.0f : 0.0f);
    // First value: 0 when systems are off or the ship has crashed, otherwise the speed fraction
    // times 0.75 (half of max speed gives 0.375), scaled by a fresh random 0..1 on each call once
    // the ship is destroyed. Second value: 0.75 when destroyed, otherwise velocity times 0.15.
    World.SetAudioShipEngine(World.ShipSystemsOn
                           ? World.ShipCrashed
                           ? 0.0f
                           : (World.ShipVelocity / World.ShipMaxSpeed) * 0.75f * (World.ShipDestroyed
                                                                                ? Random.Range(0.0f, 1.0f)
                                                                                : 1.0f)
                           : 0.0f,
                              World.ShipDestroyed ? 0.75f : World.ShipVelocity * 0.15f);
  }

  protected override void ProcessAudio()
  {
    // Same ambient and engine formulas as the end of Process.
    World.SetAudioAmbientVolume(World.IsInAtmosphere() ? 1.0f : 0.0f);
    World.SetAudioShipEngine(World.ShipSystemsOn
                           ? World.ShipCrashed
                           ? 0.0f
                           : (World.ShipVelocity / World.ShipMaxSpeed) * 0.75f * (World.ShipDestroyed
                                                                                ? Random.Range(0.0f, 1.0f)
                                                                                : 1.0f)
                           : 0.0f,
                             World.ShipDestroyed ? 0.75f : World.ShipVelocity * 0.15f);
  }
}
