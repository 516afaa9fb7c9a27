/// <summary>
/// Player settings changed in the options menu; kept in memory for the session.
/// </summary>
public static class WorldSettings
{
  public static class Controls
  {
    public static bool InvertY = false;
  }

  public static class Audio
  {
    public static float MasterVolume = 1f;
    public static float MusicVolume = 1f;
    public static float SoundEffectsVolume = 1f;
  }

  public static class Graphics
  {
    public static string HudStyle = Common.HudStyles[0];
    public static bool Dust = true;
    public static bool CockpitMotion = true;
  }
}
