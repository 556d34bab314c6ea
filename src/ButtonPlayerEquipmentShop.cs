/*
 * Runs one clothes-shop item button. Set shows the price currency, the owned or locked state, the
 * price text and the icon with optional recolouring. Select and Deselect swap the background and
 * the content size; ButtonEquipment either explains a stage lock or passes the button to the shop
 * screen. The isOwned flag written by SetOwned is what Deselect later reads to reapply the owned
 * tint, so Select's white colours last only until the next deselect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ButtonPlayerEquipmentShop : MonoBehaviour
{
    [Header("Objects")]
    public RectTransform content;
    [HideInInspector]
    public PlayerEquipment playerEquipment;
    public Image imageBg;
    public Image imageIcon;
    public GameObject contentNew;
    public GameObject iconCoin;
    public GameObject iconGem;
    public TextMeshProUGUI textPrice;
    public TextMeshProUGUI textMinimumStage;
    public GameObject contentOwned;
    public GameObject contentPrice;
    public GameObject contentLocked;

    [Header("Sprites")]
    public Sprite spriteBgCoin;
    public Sprite spriteBgGem;
    public Sprite spriteBgSelected;
    public Color colorBgOwned;

    private bool isOwned;

    public void Set(PlayerEquipment playerEquipment)
    {
        this.playerEquipment = playerEquipment;

        // Price currency
        if (playerEquipment.priceCurrency == Prices.PriceCurrency.Gem)
        {
            // Only the gem case changes the background and icons. Coin items keep whatever the
            // components already show.
            imageBg.sprite = spriteBgGem;
            iconCoin.SetActive(false);
            iconGem.SetActive(true);
        }

        // Owned/Locked flags
        if (PlayerEquipmentManager.Instance.IsEquipmentOwned(playerEquipment))
        {
            // Ownership is checked first, so an owned item never shows the locked state, even if
            // its minimum stage has not been reached.
            SetOwned();
        }
        else if (!playerEquipment.IsUnlocked())
        {
            SetLocked();
        }

        // The price text is written in every case, even when SetOwned or SetLocked has hidden the
        // price block.
        textPrice.text = playerEquipment.Price.ToString();
        imageIcon.sprite = playerEquipment.iconSprite;

        // Color swap tool
        if (playerEquipment.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, playerEquipment.listColorSwap);
        }
    }
    public void Select()
    {
        // White overrides the owned tint so a selected item shows at full colour.
        imageBg.sprite = spriteBgSelected;
        imageBg.color = Color.white;
        imageIcon.color = Color.white;
        content.DOScaleSize(new Vector2(52, 68), 0.15f).SetUpdate(true).SetEase(Ease.OutBack);
    }
    public void Deselect()
    {
        // The background is chosen from the currency again because Select replaced it with the
        // selected sprite.
        imageBg.sprite = playerEquipment.priceCurrency == Prices.PriceCurrency.Gem ? spriteBgGem : spriteBgCoin;
        content.DOScaleSize(new Vector2(48, 60), 0.1f).SetUpdate(true).SetEase(Ease.OutBack);

        if (isOwned)
        {
            imageBg.color = colorBgOwned;
            imageIcon.color = colorBgOwned;
        }
    }

    public void ButtonEquipment()
    {
        if(!playerEquipment.IsUnlocked())
        {
            // The world enum value is offset by 2 to form the key, as IsUnlocked counts worlds,
            // e.g. value 3 gives "WorldName1".
            string worldName = Localization.Get("WorldName" + ((int)playerEquipment.minimumWorld - 2), true);

            // The parameters go in the order minimum stage, then localized world name, for the
            // LockedByStage text.
            ScreenManager.Instance.screenNotifications.ShowBalloonNotificationWithParameters("LockedByStage", 
                                                  new object[] { playerEquipment.minimumStage , worldName}, transform.GetPositionCustomY(14));
        }
        else
        {
            // Unlocked items, owned or not, go to the shop screen to decide what selecting does.
            ScreenManager.Instance.screenClothesShop.TrySelectEquipment(this);
        }
    }

    public void SetOwned()
    {
        // Deselect reads this flag to reapply colorBgOwned after a selection.
        isOwned = true;
        contentPrice.SetActive(false);
        contentLocked.SetActive(false);
        contentOwned.SetActive(true);

        imageBg.color = colorBgOwned;
        imageIcon.color = colorBgOwned;
    }
    public void SetLocked()
    {
        imageIcon.SetAlpha(0.5f);
        // The label is world minus one, a dash, then the stage. For example, minimumWorld value 3
        // with minimumStage 5 shows "2-5".
        textMinimumStage.text = string.Format("{0}-{1}", (int)playerEquipment.minimumWorld - 1, playerEquipment.minimumStage);

        contentPrice.SetActive(false);
        contentOwned.SetActive(false);
        contentLocked.SetActive(true);
    }
}
