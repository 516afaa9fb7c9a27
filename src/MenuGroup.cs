using System.Collections.Generic;

/// <summary>
/// One level of a menu: its rows, the selected row and the menu that Cancel returns to.
/// </summary>
public class MenuGroup
{
  public List<MenuGroupItem> Items = new List<MenuGroupItem>();
  public int SelectedIndex;
  public MenuGroup ParentMenu;
}
