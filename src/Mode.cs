using UnityEngine;

/// <summary>
/// One screen or phase of the game. WorldScript calls Update and UpdateAudio once a frame on the
/// active mode; the Allow… flags tell it which shared steps to run while this mode is active.
/// </summary>
public abstract class Mode
{
  private bool initialized;

  public Mode(WorldScript world)
  {
    World = world;
  }

  public WorldScript World { get; private set; }

  /// <summary>
  /// Seconds of game time since the mode was first entered.
  /// </summary>
  public float ModeTime { get; private set; }

  public virtual bool AllowPauseMenu { get { return true; } }
  public virtual bool AllowConsole { get { return true; } }
  public virtual bool AllowProcessCooldowns { get { return true; } }
  public virtual bool AllowProcessSky { get { return true; } }
  public virtual bool AllowProcessEntities { get { return true; } }
  public virtual bool AllowProcessShipControls { get { return true; } }
  public virtual bool AllowSoundLoops { get { return true; } }
  public virtual bool AllowAutoViewOverlayColor { get { return true; } }
  public virtual bool AllowTerrainCollision { get { return true; } }

  /// <summary>
  /// Runs once, on the first Enter; a mode re-entered after an overlay keeps its state.
  /// </summary>
  protected virtual void Init()
  {
  }

  public virtual void Enter()
  {
    if (!initialized)
    {
      initialized = true;
      Init();
    }
  }

  public virtual void Exit()
  {
  }

  public void Update()
  {
    ModeTime += Time.deltaTime;
    Process();
  }

  public void UpdateAudio()
  {
    ProcessAudio();
  }

  protected abstract void Process();

  protected virtual void ProcessAudio()
  {
  }
}
