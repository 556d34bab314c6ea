/*
 * Describes a purchasable avatar: its identity, category, price tier, animators, sprites and
 * colour swaps. Price reads the tier's value from the Prices tables for the chosen currency, and
 * Owned asks the avatar manager's inventory whether it holds this instance. InventoryPlayerAvatar
 * is declared here with no members.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryPlayerAvatar {

}

[System.Serializable]
public class PlayerAvatar {

    public enum Category { Dog, Cat };

    public int id;
    public string referemceName;
    public bool isCollection;
    public int collectionId;
    public Prices.PriceCurrency priceCurrency;
    public Prices.CoinTierAvatar priceCoin = Prices.CoinTierAvatar.Tier1;
    public Prices.GemTierAvatar priceGem = Prices.GemTierAvatar.Tier1;
    public Category category;

    public RuntimeAnimatorController animatorControllerBody;
    public RuntimeAnimatorController animatorControllerHead;

    public Sprite spriteHeadDefaultFrame;
    public Sprite spriteBodyDefaultFrame;

    public Sprite spriteIconAvatar;

    public bool customColor;
    public List<ColorSwapColors> listColorSwap = new List<ColorSwapColors>();

    public PlayerAvatar() {
    }

    public PlayerAvatar(int id) {
        this.id = id;
    }

    public PlayerAvatar(PlayerAvatar playerAvatar) {
        id = playerAvatar.id;
        collectionId = playerAvatar.collectionId;
        isCollection = playerAvatar.isCollection;
        referemceName = playerAvatar.referemceName;
        category = playerAvatar.category;
        customColor = playerAvatar.customColor;

        // Only custom-colour avatars get their swap list copied, rebuilt as new ColorSwapColors
        // objects so edits to the copy leave the source alone; otherwise the list stays the empty
        // one from the field initializer.
        if (playerAvatar.customColor) {
            List<ColorSwapColors> listColor = new List<ColorSwapColors>(playerAvatar.listColorSwap.ConvertAll(x => new ColorSwapColors(x.sourceColor, x.targetColor)));
            listColorSwap = listColor;
        }

        animatorControllerHead = playerAvatar.animatorControllerHead;
        animatorControllerBody = playerAvatar.animatorControllerBody;
        spriteHeadDefaultFrame = playerAvatar.spriteHeadDefaultFrame;
        spriteBodyDefaultFrame = playerAvatar.spriteBodyDefaultFrame;
        spriteIconAvatar = playerAvatar.spriteIconAvatar;
    }
    
    public int Price {
        // The tier enum cast to int indexes the currency's value table, so the tier order must
        // match the table order.
        get { return priceCurrency == Prices.PriceCurrency.Coin ? Prices.coinTierAvatarValues[(int) priceCoin] : Prices.gemTierAvatarValues[(int) priceGem]; }
    }

    public int OrderValue {
        // Coin prices sort by their own value, while gem prices are multiplied by 11, so a gem
        // price of 5 sorts as 55.
        get { return priceCurrency == Prices.PriceCurrency.Coin ? Prices.coinTierAvatarValues[(int) priceCoin] : Mathf.RoundToInt(Prices.gemTierAvatarValues[(int) priceGem] * 11); }
    }

    public bool Owned() {
        return PlayerAvatarManager.Instance.inventoryPlayerAvatar.Contains(this);
    }
}
