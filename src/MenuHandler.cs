/*
 * Builds and drives an on-screen menu for a MenuGroup. SetActiveMenu destroys the old item objects
 * and creates one prefab text per item, so menuObjects[i] always pairs with ActiveMenu.Items[i].
 * Process runs every frame: it refreshes labels, handles mouse clicks and hover through each
 * item's MenuItemEvent, then handles stick and keyboard navigation with a 0.15 s cooldown, then
 * Submit and Cancel, and finally colours the items. Item callbacks receive the item and the
 * action, and Cancel moves to ParentMenu. A null menu leaves nothing shown, and Process then does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuHandler
{
  public MenuHandler(WorldScript world, Mode mode, GameObject container, float initialY)
  {
    World = world;
    Mode = mode;
    Container = container;
    InitialY = initialY;
  }

  public WorldScript World { get; private set; }
  public Mode Mode { get; private set; }
  public GameObject Container { get; private set; }
  public float InitialY { get; private set; }
  public MenuGroup ActiveMenu { get; private set; }
  public bool ExitedRootMenu;

  private List<GameObject> menuObjects = new List<GameObject>();
  /// <summary>
  /// Passed to World.Cooldown at the start of each navigation step, and set to 0.15 s after a move
  /// so a held stick does not skip items every frame.
  /// </summary>
  private float menuSelectionChangeCooldown;

  public void Clear()
  {
    foreach (GameObject obj in menuObjects)
      Object.Destroy(obj.gameObject);
    menuObjects.Clear();
  }

  public void SetActiveMenu(MenuGroup menu)
  {
    Clear();
    ActiveMenu = menu;

    // A null menu leaves the container empty with ActiveMenu null; this happens when Cancel is
    // pressed at a menu whose ParentMenu is null.
    if (menu != null)
    {
      float x = 0;
      float y = InitialY;

      for (int i = 0; i < ActiveMenu.Items.Count; i++)
      {
        MenuGroupItem item = ActiveMenu.Items[i];

        Transform newMenu = Object.Instantiate(World.PrefabMenuItem, Container.transform);
        Text menuItemText = newMenu.GetComponent<Text>();
        RectTransform menuItemRT = newMenu.GetComponent<RectTransform>();

        menuItemText.text = item.Text;
        menuItemRT.localPosition = new Vector3(x, y, 0);

        menuObjects.Add(newMenu.gameObject);

        // Items stack downward 20 units apart; with InitialY 100 they sit at 100, 80, 60 and so
        // on.
        y -= 20;
      }

      // Fills in the labels with their values right away instead of waiting for the next Process.
      UpdateMenuText();
    }
  }

  private void UpdateMenuText()
  {
    for (int i = 0; i < ActiveMenu.Items.Count; i++)
    {
      MenuGroupItem item = ActiveMenu.Items[i];
      GameObject menuItem = menuObjects[i];

      // Label is Text alone or "Text: Value" when Value is set, for example "Volume: 5".
      menuItem.GetComponent<Text>().text = item.Text + (item.Value != null ? ": " + item.Value : string.Empty);
    }
  }

  public void Process()
  {
    if (ActiveMenu != null)
    {
      // Refreshed each frame so values changed by callbacks show at once.
      UpdateMenuText();
      
      for (int i = 0; i < ActiveMenu.Items.Count; i++)
      {
        MenuGroupItem item = ActiveMenu.Items[i];
        GameObject menuItem = menuObjects[i];
        MenuItemEvent menuItemEvent = menuItem.GetComponent<MenuItemEvent>();

        // Clicks are handled before keys, and the return below ends this frame, so at most one
        // click acts per frame and keyboard input is skipped.
        if (menuItemEvent.Clicked)
        {
          if (item.Type == MenuGroupItemType.Button)
          {
            Debug.Log(string.Format("Menu activate '{0}' with mouse", item.ID));
            Common.PlaySound(World.AudioMenuMove);
            item.Callback.Invoke(item, MenuGroupItemAction.Activate);
          }
          else if (item.Type == MenuGroupItemType.Selector)
          {
            if (menuItemEvent.ClickLeft)
            {
              Debug.Log(string.Format("Menu select-left '{0}' with mouse", item.ID));
              Common.PlaySound(World.AudioMenuDown);
              item.Callback.Invoke(item, MenuGroupItemAction.Left);
            }
            else if (menuItemEvent.ClickRight)
            {
              Debug.Log(string.Format("Menu select-right '{0}' with mouse", item.ID));
              Common.PlaySound(World.AudioMenuUp);
              item.Callback.Invoke(item, MenuGroupItemAction.Right);
            }
          }

          // Clear the flags so the same click does not fire again next frame.
          menuItemEvent.ClearClick();
          return;
        }
        else if (menuItemEvent.Hover)
        {
          if (i != ActiveMenu.SelectedIndex)
          {
            ActiveMenu.SelectedIndex = i;
            Common.PlaySound(World.AudioMenuMove);
          }

          // OnPointerEnter sets Hover only on entry, and resetting it here means the pointer
          // selects an item once per entry, so keys can then move the selection away.
          menuItemEvent.Hover = false;
        }
      }

      World.Cooldown(ref menuSelectionChangeCooldown);

      if (World.IsCool(menuSelectionChangeCooldown)
       && Input.GetAxis("Vertical") < -0.25f)
      {
        // Moves to the previous item, wrapping from index 0 to the last item.
        ActiveMenu.SelectedIndex = ActiveMenu.SelectedIndex > 0 ? ActiveMenu.SelectedIndex - 1 : ActiveMenu.Items.Count - 1;
        menuSelectionChangeCooldown = 0.15f;
        Common.PlaySound(World.AudioMenuUp);
      }
      else if (World.IsCool(menuSelectionChangeCooldown)
            && Input.GetAxis("Vertical") > 0.25f)
      {
        // Moves to the next item, wrapping from the last item back to 0.
        ActiveMenu.SelectedIndex = ActiveMenu.SelectedIndex < ActiveMenu.Items.Count - 1 ? ActiveMenu.SelectedIndex + 1 : 0;
        menuSelectionChangeCooldown = 0.15f;
        Common.PlaySound(World.AudioMenuDown);
      }
      else if (World.IsCool(menuSelectionChangeCooldown)
            && Input.GetAxis("Horizontal") > 0.25f)
      {
        MenuGroupItem item = ActiveMenu.Items[ActiveMenu.SelectedIndex];

        // Sideways input acts only on Selector items; on a Button nothing happens and no cooldown
        // is set.
        if (item.Type == MenuGroupItemType.Selector)
        {
          Debug.Log(string.Format("Menu select-right '{0}'", item.ID));
          menuSelectionChangeCooldown = 0.15f;
          Common.PlaySound(World.AudioMenuUp);
          item.Callback.Invoke(item, MenuGroupItemAction.Right);
        }
      }
      else if (World.IsCool(menuSelectionChangeCooldown)
            && Input.GetAxis("Horizontal") < -0.25f)
      {
        MenuGroupItem item = ActiveMenu.Items[ActiveMenu.SelectedIndex];

        if (item.Type == MenuGroupItemType.Selector)
        {
          Debug.Log(string.Format("Menu select-left '{0}'", item.ID));
          menuSelectionChangeCooldown = 0.15f;
          Common.PlaySound(World.AudioMenuDown);
          item.Callback.Invoke(item, MenuGroupItemAction.Left);
        }
      }
      else if (Input.GetButtonDown("Submit"))
      {
        MenuGroupItem item = ActiveMenu.Items[ActiveMenu.SelectedIndex];

        if (item.Type == MenuGroupItemType.Button)
        {
          Debug.Log(string.Format("Menu activate '{0}'", item.ID));
          Common.PlaySound(World.AudioMenuMove);
          item.Callback.Invoke(item, MenuGroupItemAction.Activate);
        }
        else if (item.Type == MenuGroupItemType.Selector)
        {
          Debug.Log(string.Format("Menu activate '{0}'", item.ID));
          Common.PlaySound(World.AudioMenuUp);
          // Submit on a Selector acts like a step to the right.
          item.Callback.Invoke(item, MenuGroupItemAction.Right);
        }

        // Returning here skips the colouring pass for this frame.
        return;
      }
      else if (Input.GetButtonDown("Cancel"))
      {
        Common.PlaySound(World.AudioMenuMove);
        // Goes up one level; at a root with no parent this clears the menu.
        SetActiveMenu(ActiveMenu.ParentMenu);
        return;
      }

      for (int i = 0; i < ActiveMenu.Items.Count; i++)
      {
        MenuGroupItem item = ActiveMenu.Items[i];
        GameObject menuItem = menuObjects[i];
        Text menuText = menuItem.GetComponent<Text>();
        
        if (i == ActiveMenu.SelectedIndex)
          menuText.color = World.IsBlink(4.0f, 0.5f) ? new Color(1, 0.5f, 0) : new Color(1, 0.75f, 0.25f);
        else
          menuText.color = new Color(0.75f, 0.75f, 0.75f);
      }
    }
  }
}
