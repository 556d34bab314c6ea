using UnityEngine;
using System.Collections.Generic;
using CreativeSpore.SuperTilemapEditor;

/// <summary>
/// One house decoration of a DecorationItemList asset. An id of -1 stands for none (an empty cart
/// slot, a prize without decoration).
/// </summary>
[System.Serializable]
public class DecorationItem
{
	/// <summary>
	/// The value indexes HouseEditorManager.itemLists and is written in the house save strings, so
	/// the order must stay.
	/// </summary>
	public enum Category
	{
		Seat,
		Table,
		Decorative,
		Carpet,
		DecorativeWall,
		Trophy,
		Floor,
		Wall
	}

	/// <summary>
	/// Floor and Wall retile the room; the others are placed on the floor, on a wall cell or on
	/// the floor layer (carpets, which floor furniture may stand on).
	/// </summary>
	public enum Type
	{
		FurnitureFloor,
		FurnitureWall,
		Carpet,
		Floor,
		Wall
	}

	public enum LockInfo
	{
		None,
		Stage,
		World,
		WorldHard,
		TimeAttack
	}

	public int id = -1;
	public string referemceName;
	public Category category;
	public Type type;
	public DecorationItemPrefab prefab;
	public Sprite iconSprite;

	public Prices.PriceCurrency priceCurrency;
	public Prices.CoinTierDecoration priceCoin = Prices.CoinTierDecoration.Tier1;
	public Prices.GemTierDecoration priceGem = Prices.GemTierDecoration.Tier1;
	public bool cantBuy;

	public LockInfo lockInfo;
	public LocationManager.World minimumWorld;
	public int minimumStage;

	public bool isCollection;
	public int collectionId;

	public bool customColor;
	public List<ColorSwapColors> listColorSwap = new List<ColorSwapColors>();

	[Header("Floor and Wall")]
	public Tileset tileset;
	public int startTileId;
	public int qtyTiles;

	public DecorationItem() {}
	public DecorationItem(int id)
	{
		this.id = id;
	}

	public int Price
	{
		get { return priceCurrency == Prices.PriceCurrency.Coin ? Prices.coinTierDecorationValues[(int)priceCoin] : Prices.gemTierDecorationValues[(int)priceGem]; }
	}

	/// <summary>
	/// Gem prices count 30 times, so gem items sort after coin items of a similar price.
	/// </summary>
	public int OrderValue
	{
		get { return priceCurrency == Prices.PriceCurrency.Coin ? Price : Price * 30; }
	}

	/// <summary>
	/// Save world ids are two below the World value: a Stage lock opens at minimumStage of that
	/// world, a World lock once that world is reached (the one before finished), a WorldHard lock
	/// once the world before is finished in hard mode. TimeAttack items are only won.
	/// </summary>
	public bool IsUnlocked()
	{
		int worldId = (int)minimumWorld - 2;
		switch (lockInfo)
		{
			case LockInfo.Stage:
				return SaveManager.Instance.currentWorldId > worldId || (SaveManager.Instance.currentWorldId == worldId && SaveManager.Instance.currentStageId >= minimumStage);
			case LockInfo.World:
				return SaveManager.Instance.currentWorldId >= worldId;
			case LockInfo.WorldHard:
				int hardStageId = SaveManager.Instance.currentHardStageIds[worldId - 1];
				return hardStageId == -1 || hardStageId >= LocationManager.Instance.worldStagesHard[worldId - 1].Length;
			case LockInfo.TimeAttack:
				return false;
		}
		return true;
	}
}
