using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One category's decorations; HouseEditorManager.itemLists holds one asset per Category, in its
/// order, and the asset name titles the house screen's tab.
/// </summary>
public class DecorationItemList : ScriptableObject
{
	public List<DecorationItem> itemList = new List<DecorationItem>();
}
