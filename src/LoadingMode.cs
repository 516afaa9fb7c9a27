using UnityEngine;

/// <summary>
/// First mode: shows each child of PreloadItemsContainer for one frame so its assets are loaded
/// before play, with its name and the share done on the loading canvas, then opens the title.
/// </summary>
public class LoadingMode : Mode
{
  public override bool AllowPauseMenu { get { return false; } }
  public override bool AllowConsole { get { return false; } }

  private int preloadIndex;

  public LoadingMode(WorldScript world) : base(world)
  {
  }

  public override void Enter()
  {
    base.Enter();

    World.LoadingCanvas.gameObject.SetActive(true);
    World.PreloadGroup.SetActive(true);
  }

  public override void Exit()
  {
    base.Exit();

    World.LoadingCanvas.gameObject.SetActive(false);
    World.PreloadGroup.SetActive(false);
  }

  protected override void Process()
  {
    Transform container = World.PreloadItemsContainer.transform;

    // Only the current item is shown; after the last one none is.
    for (int i = 0; i < container.childCount; i++)
      container.GetChild(i).gameObject.SetActive(i == preloadIndex);

    if (preloadIndex < container.childCount)
    {
      World.LoadingItemText.text = container.GetChild(preloadIndex).name;
      preloadIndex++;
      // The bar shows the share done, e.g. half full after 2 of 4 items.
      World.SetHorizontalMeter(World.LoadingProgress, preloadIndex, container.childCount);
    }
    else
    {
      World.ActiveMode = new TitleMode(World);
    }
  }
}
