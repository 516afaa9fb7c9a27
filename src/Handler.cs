/// <summary>
/// Base of helpers that WorldScript keeps in its Handlers list.
/// </summary>
public abstract class Handler
{
  public Handler(WorldScript world)
  {
    World = world;
  }

  public WorldScript World { get; private set; }
}
