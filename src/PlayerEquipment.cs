/*
 * Holds the data for one wearable or mount item: its stats, accessory kind, unlock requirement,
 * price tier and visuals, marked serializable so Unity can store and edit it. The copy constructor
 * duplicates an item and gives it a fresh color swap list. Price and OrderValue turn the price
 * tiers into numbers through the Prices tables. Description and ShortDescription build localized
 * text from the accessory kind and stat fields, and IsUnlocked checks the world and stage saved in
 * SaveManager.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PlayerEquipment{
	/// <summary>
	/// Stays -1 unless set in the asset or through the id constructor; Name builds its localization
	/// key from it.
	/// </summary>
	public int id = -1;
	public string referemceName;
	public bool lockedByStage;
	/// <summary>
	/// IsUnlocked compares its integer value minus 2 against the saved world id.
	/// </summary>
	public LocationManager.World minimumWorld;
	/// <summary>
	/// Only consulted when the saved world id equals that world threshold exactly.
	/// </summary>
	public int minimumStage;
	public bool cantBuy;
	public GameObject prefab;
	public Prices.PriceCurrency priceCurrency;
	public Prices.CoinTierEquipment priceCoin = Prices.CoinTierEquipment.Tier1;
	public Prices.GemTierEquipment priceGem = Prices.GemTierEquipment.Tier1;

	public enum Category{
		Shirt,
		Pants,
		Shoes,
		Accessory,
		Mount
	}
	public Category category;

	public enum AccessoryType{
		Health  = 0, 
		Luck	= 1,
		Critical= 2,
		Evasion = 3,
		Magnet  = 4
	}
	/// <summary>
	/// Picks the first line of Description and ShortDescription; extraAccessoryAttribute adds a
	/// second line only when haveExtraAttribute is set.
	/// </summary>
	public AccessoryType accessoryType;
	public bool haveExtraAttribute;
	public AccessoryType extraAccessoryAttribute;

	/// <summary>
	/// Both the primary and the extra line read the stat field that matches their accessory type,
	/// so a Luck item with an extra Luck attribute prints lucky twice.
	/// </summary>
	public int health;
	public int lucky;
	public int critical;
	public int evasion;
	public float speed;
	public bool isCollection;
	public int collectionId;
	public RuntimeAnimatorController animatorController;

	public bool customColor;
	public List<ColorSwapColors> listColorSwap = new List<ColorSwapColors>();
	public Sprite iconSprite;

	public PlayerEquipment(){}
	public PlayerEquipment(int id){
		this.id = id;
	}
	public PlayerEquipment(PlayerEquipment playerEquipment){
		id = playerEquipment.id;
		referemceName = playerEquipment.referemceName;

		category = playerEquipment.category;
		customColor = playerEquipment.customColor;
		collectionId = playerEquipment.collectionId;
		isCollection = playerEquipment.isCollection;

		lockedByStage = playerEquipment.lockedByStage;
		minimumStage = playerEquipment.minimumStage;
		minimumWorld = playerEquipment.minimumWorld;

		if (playerEquipment.customColor)
		{
			// Each entry is rebuilt from its source and target colors into a new list, so adding
			// or removing entries on the copy leaves the source's list untouched; without
			// customColor the copy keeps its own empty list.
			List<ColorSwapColors> newColorsSwap = new List<ColorSwapColors> (playerEquipment.listColorSwap.ConvertAll (x => new ColorSwapColors (x.sourceColor, x.targetColor)));
			listColorSwap = newColorsSwap;

		}
		animatorController = playerEquipment.animatorController;
		iconSprite = playerEquipment.iconSprite;

		lucky = playerEquipment.lucky;
		critical = playerEquipment.critical;
		evasion = playerEquipment.evasion;
		speed = playerEquipment.speed;
		health = playerEquipment.health;

		accessoryType = playerEquipment.accessoryType;
		haveExtraAttribute = playerEquipment.haveExtraAttribute;
		extraAccessoryAttribute = playerEquipment.extraAccessoryAttribute;
	}
		
	public int Price{
		// Enum ordinals index the tier tables, so each tier enum must stay in step with its
		// table's order and length.
		get{ return priceCurrency == Prices.PriceCurrency.Coin ? ((int) Prices.coinTierEquipmentValues [(int) priceCoin]) : (Prices.gemTierEquipmentValues [(int)priceGem]); }
	}

	/// <summary>
	/// Builds the primary sentence from accessoryType, then for an extra attribute appends a
	/// newline and wraps the bonus text in the BonusTitle format; Magnet inserts its text with no
	/// number.
	/// </summary>
	public string Description (string highlightColor){
		string text = "";
		switch (accessoryType) {
		case AccessoryType.Luck: text = string.Format (Localization.Get ("AccessoryDescriptionLuck"), lucky);
			break;
		case AccessoryType.Evasion: text = string.Format (Localization.Get ("AccessoryDescriptionEvasion"), evasion);
			break;
		case AccessoryType.Critical: text = string.Format (Localization.Get ("AccessoryDescriptionCritical"), critical);
			break;
		case AccessoryType.Health: text = string.Format (Localization.Get ("AccessoryDescriptionHealth"), health);
			break;
        case AccessoryType.Magnet: 
                text = Localization.Get("AccessoryDescriptionMagnet");
            break;
		}
		if (haveExtraAttribute) {
			switch (extraAccessoryAttribute) {
			case AccessoryType.Luck: text += "\n" + string.Format (Localization.Get("BonusTitle"), string.Format (Localization.Get ("LuckBonus"), lucky));
				break;
			case AccessoryType.Evasion: text += "\n" + string.Format (Localization.Get("BonusTitle"), string.Format (Localization.Get ("EvasionBonus"), evasion));
				break;
			case AccessoryType.Critical: text += "\n" + string.Format (Localization.Get("BonusTitle"), string.Format(Localization.Get ("CriticalBonus"), critical));
				break;
			case AccessoryType.Health: text += "\n" + string.Format (Localization.Get("BonusTitle"), string.Format(Localization.Get ("HealthBonus"), health));
				break;
            case AccessoryType.Magnet: text += "\n" + string.Format(Localization.Get("BonusTitle"), Localization.Get ("AccessoryDescriptionMagnet"));
                break;
            }
		}
		// Every "colorName" placeholder in the localized strings becomes highlightColor.
		return text.Replace ("colorName", highlightColor);
	}
	/// <summary>
	/// Chooses lines the same way as Description but uses the shorter bonus strings with no
	/// BonusTitle wrapper.
	/// </summary>
	public string ShortDescription (string highlightColor){
		string text = "";
		switch (accessoryType) {
		case AccessoryType.Luck: text = string.Format (Localization.Get ("LuckBonus"), lucky);
			break;
		case AccessoryType.Evasion: text =  string.Format (Localization.Get ("EvasionBonus"), evasion);
			break;
		case AccessoryType.Critical: text = string.Format (Localization.Get ("CriticalBonus"), critical);
			break;
		case AccessoryType.Health: text = string.Format (Localization.Get ("HealthBonus"), health);
			break;
        case AccessoryType.Magnet: text = Localization.Get("AccessoryDescriptionMagnet");
            break;
        }
		if (haveExtraAttribute) {
			switch (extraAccessoryAttribute) {
			case AccessoryType.Luck: text += "\n" + string.Format (Localization.Get ("LuckBonus"), lucky);
				break;
			case AccessoryType.Evasion: text += "\n" + string.Format (Localization.Get ("EvasionBonus"), evasion);
				break;
			case AccessoryType.Critical: text += "\n" + string.Format (Localization.Get ("CriticalBonus"), critical);
				break;
			case AccessoryType.Health: text += "\n" + string.Format (Localization.Get ("HealthBonus"), health);
				break;
            case AccessoryType.Magnet: text = text + "\n" + Localization.Get("AccessoryDescriptionMagnet");
                break;
            }
		}
		return text.Replace ("colorName", highlightColor);
	}

	public string Name{
		// For example, id 7 reads the key AccessoryName7, and the default id -1 reads
		// AccessoryName-1.
		get{ return Localization.Get ("AccessoryName" + id); }
	}

	public int OrderValue{
		get{
			// Gem values are scaled by 30 so coin and gem items sort on one scale: a gem value of
			// 5 orders like a coin value of 150.
			return priceCurrency == Prices.PriceCurrency.Coin ? ((int) Prices.coinTierEquipmentValues [(int) priceCoin]) : ((int) (Prices.gemTierEquipmentValues [(int) priceGem] * 30)); }
	}

	public bool IsUnlocked(){
		// Unlocked when not stage-locked, when the saved world id is past (int)minimumWorld - 2,
		// or when it equals that threshold and the saved stage reaches minimumStage. With a world
		// value of 3 the threshold is 1: world 2 unlocks, world 1 needs the stage, and world 0
		// stays locked.
		return (!lockedByStage || 
			(lockedByStage && ((SaveManager.Instance.currentWorldId > ((int) minimumWorld - 2)) || 
				(SaveManager.Instance.currentWorldId == ((int) minimumWorld - 2) && SaveManager.Instance.currentStageId >= minimumStage))));
	}
}
