using System;

public enum MenuGroupItemType
{
  Button,
  Selector
}

public enum MenuGroupItemAction
{
  Activate,
  Left,
  Right
}

/// <summary>
/// One menu row. A selector shows its Value after the text; a button's Value is null.
/// </summary>
public class MenuGroupItem
{
  public string ID;
  public string Text;
  public string Value;
  public MenuGroupItemType Type;
  public Action<MenuGroupItem, MenuGroupItemAction> Callback;
}
