/*
 * Shows one accessory in the shop. Set fills the slot from a PlayerEquipment: gem or coin styling
 * first, then the owned or locked state, then the price and icon. Select and Deselect swap the
 * background sprite and tween the content size. ButtonEquipment either shows a stage-lock notice
 * or hands this slot to the accessories shop screen.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ButtonPlayerEquipmentAccessoriesShop : MonoBehaviour
{
    [Header("Objects")]
    public RectTransform content;
    [HideInInspector] public PlayerEquipment playerEquipment;
    public Image imageBg;
    public Image imageIcon;
    public GameObject contentNew;
    public GameObject iconCoin;
    public GameObject iconGem;
    public TextMeshProUGUI textPrice;
    public TextMeshProUGUI textQty;
    public TextMeshProUGUI textMinimumStage;
    public GameObject contentOwned;
    public GameObject contentPrice;
    public GameObject contentLocked;

    [Header("Sprites")] 
    public Sprite spriteBgCoin;
    public Sprite spriteBgGem;
    public Sprite spriteBgSelected;

    public Color colorBgOwned;
    
    bool isOwned;
    
    public void Set(PlayerEquipment playerEquipment)
    {
        this.playerEquipment = playerEquipment;
        
        // Only gem pricing changes the sprite and icons here; coin items keep whatever the slot
        // already shows.
        if (playerEquipment.priceCurrency == Prices.PriceCurrency.Gem)
        {
            imageBg.sprite = spriteBgGem;
            iconCoin.SetActive(false);
            iconGem.SetActive(true);
        }
        
        // Owned is checked first, so an owned item shows its quantity even if its stage
        // requirement is unmet.
        if (PlayerEquipmentManager.Instance.IsEquipmentOwned(playerEquipment))
        {
            SetOwned();
        }
        else if (!playerEquipment.IsUnlocked())
        {
            SetLocked();
        }

        // The price is written even for locked items, whose contentPrice is hidden by SetLocked.
        textPrice.text = playerEquipment.Price.ToString();
        imageIcon.sprite = playerEquipment.iconSprite;
        
        if (playerEquipment.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, playerEquipment.listColorSwap);
        }
    }
    
    public void Select()
    {
        imageBg.sprite               = spriteBgSelected;
        imageBg.color                = Color.white;
        imageIcon.color              = Color.white;

        // SetUpdate(true) runs the tween on unscaled time, so it still animates when
        // Time.timeScale is zero. Deselect shrinks the content back from 52x68 to 48x60.
        content.DOScaleSize(new Vector2(52f, 68f), 0.15f).SetEase(Ease.OutBack).SetUpdate(true);
    }

    public void Deselect()
    {
        imageBg.sprite  = playerEquipment.priceCurrency == Prices.PriceCurrency.Gem ? spriteBgGem : spriteBgCoin;
        content.DOScaleSize(new Vector2(48f, 60f), 0.1f).SetEase(Ease.OutBack).SetUpdate(true);
        
        if (isOwned)
        {
            imageBg.color = colorBgOwned;
            imageIcon.color = colorBgOwned;
        }
    }
    
    public void ButtonEquipment()
    {
        if (!playerEquipment.IsUnlocked())
        {
            // The world index is offset by 2 for the localization key but by 1 in SetLocked. For
            // example, minimumWorld 3 looks up "WorldName1" and displays "2-5" for stage 5.
            ScreenManager.Instance.screenNotifications.ShowBalloonNotificationWithParameters("LockedByStage",
                new object[] {playerEquipment.minimumStage, Localization.Get("WorldName" + ((int)playerEquipment.minimumWorld - 2), true)},
                transform.GetPositionCustomY(14f));
            return;
        }
        
        ScreenManager.Instance.screenAccessoriesShop.TrySelectEquipment(this);
    }
    
    public void SetOwned()
    {
        contentLocked.SetActive(false);
        contentOwned.SetActive(true);
        // The quantity is read from the manager only when this runs, so it stays stale until
        // SetOwned is called again.
        textQty.text = PlayerEquipmentManager.Instance.GetQtyEquipmentOwned(playerEquipment).ToString();
    }
    
    public void SetLocked()
    {
        imageIcon.SetAlpha(0.5f);
        textMinimumStage.text = $"{(int) playerEquipment.minimumWorld - 1}-{playerEquipment.minimumStage}";

        contentPrice.SetActive(false);
        contentOwned.SetActive(false);
        contentLocked.SetActive(true);
    }
}
