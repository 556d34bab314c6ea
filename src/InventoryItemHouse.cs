/// <summary>
/// Copies of a decoration the player owns and has not placed, saved in SaveManager.HouseInventory
/// as "category,id,qty|".
/// </summary>
public class InventoryItemHouse
{
	public DecorationItem.Category category;
	public int id;
	public int qty;

	public InventoryItemHouse(DecorationItem.Category category, int id, int qty)
	{
		this.category = category;
		this.id = id;
		this.qty = qty;
	}

	public InventoryItemHouse(DecorationItem decorationItem, int qty) : this(decorationItem.category, decorationItem.id, qty)
	{
	}
}
