/*
 * Holds the game's fixed prices and drop amounts as public static fields with no logic; because
 * they are static and not readonly, any code can change them at runtime and the change is seen
 * everywhere.
 */
using UnityEngine;

public class Prices {

	public static int[] coinsDropValue = new int[5]{1, 5, 25, 150, 500};
	public static int gemDropValue = 5;

	public static int[] priceCoinPacks = new int[3]{20, 150, 1200};

	public static int priceRefill1Energy = 5;
	public static int priceRefillAllEnergy = 20;
	public static int priceRefillAllWorkshopTickets = 5;


	public static int price1AccessorySlot = 100;
	public static int price2AccessoriesSlots = 150;

	public static int[] reviveWithDiamond = new int[5]{3, 15, 40, 80, 160};
	public static int[] reviveWithDiamondInWorkshop = new int[5]{2, 4, 8, 16, 32};

	public static int skipStagePrice = 5;

	public static int[] upgradeHousePrices = new int[3]{50, 100, 120};

	public enum PriceCurrency {
		Coin,
		Gem
	}

	/// <summary>
	/// Its five members match coinTierAvatarValues; PlayerAvatarManager.tierPricesInCoins is a
	/// separate nine-entry table.
	/// </summary>
	public enum CoinTierAvatar {
		Free,
		Tier1,
		Tier2,
		Tier3,
		Tier4		
	}

	public enum GemTierAvatar {
		Free,
		Tier1,
		Tier2,
		Tier3,
		Tier4,
		Tier5
	}

	public enum CoinTierDecoration {
		Free,
		Tier1,
		Tier2,
		Tier3,
		Tier4,
		Tier5,
		Tier6,
		Tier7,
		Tier8,
		Tier9,
		Tier10,
		Tier11,
		Tier12,
		Tier13,
		Tier14,
		Tier15,
		Tier16		
	}

	public enum GemTierDecoration {
		Free,
		Tier1,
		Tier2,
		Tier3,
		Tier4,
		Tier5
	}

	public enum CoinTierEquipment {
		Free,
		Tier1,
		Tier2,
		Tier3,
		Tier4,
		Tier5,
		Tier6,
		Tier7,
		Tier8,
		Tier9,
		Tier10,
		Tier11
	}

	public enum GemTierEquipment {
		Free,
		Tier1,
		Tier2,
		Tier3,
		Tier4,
		Tier5,
		Tier6,
		Tier7,
		Tier8,
		Tier9,
		Tier10,
		Tier11,
		Tier12
	}

	/// <summary>
	/// Each tier values array has one entry per member of its matching tier enum, with Free at
	/// index 0 costing 0, so an enum value cast to int can index it; for example,
	/// (int)CoinTierEquipment.Tier3 is 3, which gives 200. Adding an enum member needs a matching
	/// array entry.
	/// </summary>
	public static int[] coinTierEquipmentValues = new int[12]{0, 100, 150, 200, 500, 800, 1000, 1200, 1500, 2000, 2500, 3000};
	public static int[] gemTierEquipmentValues = new int[13]{0, 75, 100, 150, 200, 250, 300, 400, 500, 600, 750, 800, 1000};

	public static int[] coinTierDecorationValues = new int[17]{0, 50, 75, 100, 125, 200, 250, 300, 350, 400, 450, 500, 600, 750, 850, 1000, 1200};
	public static int[] gemTierDecorationValues = new int[6]{0, 25, 50, 75, 120, 150};

	public static int[] coinTierAvatarValues = new int[5]{0, 250, 300, 400, 500};
	public static int[] gemTierAvatarValues = new int[6]{0, 50, 100, 150, 200, 250};
}
