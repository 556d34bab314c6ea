/*
 * Shows one avatar skin inside a parent avatar button. Set adds this button to the parent's
 * childButtonsAvatarSkin list, applies gem styling when needed, fills the price and head icon, and
 * marks it owned when the avatar manager reports ownership or it is the default. Clicking passes
 * the button to the buy-avatar screen. Select and Deselect swap the background and tween the
 * content size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ButtonPlayerAvatarSkin : MonoBehaviour
{
    [Header("Objects")]
    public RectTransform content;
    public ButtonPlayerAvatar parentButtonPlayerAvatar;
    [HideInInspector]
    public PlayerAvatar playerAvatar;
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

    bool isOwned = false;

    public bool isDefaultAvatar = false;

    /// <summary>
    /// Each call adds this button to the parent's list, so calling Set again leaves a duplicate
    /// entry.
    /// </summary>
    public void Set(PlayerAvatar playerAvatar, ButtonPlayerAvatar parentButtonPlayerAvatar, bool isDefaultAvatar = false)
    {
        parentButtonPlayerAvatar.childButtonsAvatarSkin.Add(this);
        this.isDefaultAvatar = isDefaultAvatar;
        this.playerAvatar = playerAvatar;
        this.parentButtonPlayerAvatar = parentButtonPlayerAvatar;

        // Only gem prices change the styling here; coin prices keep the sprite and icons the
        // instance already has.
        if (playerAvatar.priceCurrency == Prices.PriceCurrency.Gem)
        {
            imageBg.sprite = spriteBgGem;
            iconCoin.SetActive(false);
            iconGem.SetActive(true);
        }

        // The price text is still written afterwards, but an owned button hides its price
        // container.
        if (PlayerAvatarManager.Instance.IsAvatarOwned(playerAvatar) || isDefaultAvatar)
        {
            SetOwned();
        }

        textPrice.text = playerAvatar.Price.ToString();
        imageIcon.sprite = playerAvatar.spriteHeadDefaultFrame;

        if (playerAvatar.customColor)
        {
            // The recolor follows the sprite assignment, so it applies to the head sprite just
            // set.
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, playerAvatar.listColorSwap);
        }
    }

    public void Select()
    {
        imageBg.sprite = spriteBgSelected;
        imageBg.color = Color.white;
        imageIcon.color = Color.white;

        // SetUpdate(true) runs the tween on unscaled time, so it still plays when Time.timeScale
        // is zero; selected grows to 52 by 68, and Deselect returns it to 48 by 60.
        content.DOScaleSize(new Vector2(52, 68), .15f).SetUpdate(true).SetEase(Ease.OutBack);
    }

    public void Deselect()
    {
        imageBg.sprite = playerAvatar.priceCurrency == Prices.PriceCurrency.Gem ? spriteBgGem : spriteBgCoin;
        content.DOScaleSize(new Vector2(48, 60), .1f).SetUpdate(true).SetEase(Ease.OutBack);
        // Unowned buttons keep the white colors that Select set.
        if (isOwned)
        {
            imageBg.color = colorBgOwned;
            imageIcon.color = colorBgOwned;
        }
    }

    public void ButtonSelect()
    {
        ScreenManager.Instance.screenBuyAvatar.TrySelectAvatarSkin(this);
    }

    public void SetOwned()
    {
        isOwned = true;
        contentPrice.SetActive(false);
        contentLocked.SetActive(false);
        contentOwned.SetActive(true);

        imageBg.color = colorBgOwned;
        imageIcon.color = colorBgOwned;
    }

    public void SetLocked()
    {

    }

}
