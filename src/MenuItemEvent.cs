/*
 * Records pointer events on a menu item as plain flags that MenuHandler reads and clears each
 * frame. A click counts as left or right by where it was pressed, with the split at x 350.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuItemEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
  public bool Hover;
  public bool Clicked;
  public bool ClickLeft;
  public bool ClickRight;

  private void Start()
  {
  }

  private void Update()
  {
  }

  public void ClearClick()
  {
    Clicked = false;
    ClickLeft = false;
    ClickRight = false;
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    // Screen-space press position; left of 350 counts as a left click and anything else as a right
    // click.
    ClickLeft = eventData.pressPosition.x < 350f;
    ClickRight = !ClickLeft;
    Clicked = true;
  }

  public void OnPointerEnter(PointerEventData eventData) { Hover = true; }
  public void OnPointerExit(PointerEventData eventData) { Hover = false; }
}
