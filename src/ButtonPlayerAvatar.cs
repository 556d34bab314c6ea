/*
 * One avatar card in a horizontal snap scroller for buying and picking player avatars. Set fills
 * the card from an avatar and shows its owned or price state. ChangeAvatar swaps the drawn skin
 * and records it, so OnUnfocus can restore that skin's still frames. OnFocus and OnUnfocus start
 * or stop the head and body animators and fade the shadow; OnFocus also reports the card's index
 * to the buy-avatar screen. UpdateBasedOnDistance scales and fades the card by a distance value.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using DG.Tweening;

public class ButtonPlayerAvatar : MonoBehaviour
{
    [Header("Objects")]
    public RectTransform content;

    [HideInInspector] public PlayerAvatar playerAvatar;
    /// <summary>
    /// The skin currently drawn, which differs from playerAvatar after ChangeAvatar is called with
    /// another skin; OnUnfocus restores its default frames.
    /// </summary>
    private PlayerAvatar shownAvatar;
    public int scrollListIndex; // index of HorizontalScrollSnap 
    public Image imageBg;
    public GameObject contentSelected;
    public GameObject contentNew;
    public GameObject iconCoin;
    public GameObject iconGem;
    public TextMeshProUGUI textPrice;
    public GameObject contentOwned;
    public GameObject contentPrice;
    public HorizontalScrollSnapAvatarSelection horizontalScrollSnap;

    public Animator animatorHead;
    public Animator animatorBody;

    public Image imageHead;
    public Image imageBody;
    public Image imageShadow;

    public List<ButtonPlayerAvatarSkin> childButtonsAvatarSkin;
    public RectTransform rect;
    public CanvasGroup canvasGroup;

    public void Set(PlayerAvatar playerAvatar, int scrollListIndex)
    {
        imageShadow.SetAlpha(0.3f);
        this.playerAvatar = playerAvatar;
        this.scrollListIndex = scrollListIndex;

        ChangeAvatar(playerAvatar);

        // Cards start still with the shadow at 0.3 alpha, and OnFocus enables the animators.
        animatorHead.enabled = false;
        animatorBody.enabled = false;


        if (PlayerAvatarManager.Instance.IsAvatarOwned(playerAvatar))
        {
            SetOwned();
        }
        else
        {
            if (playerAvatar.priceCurrency == Prices.PriceCurrency.Gem)
            {
                iconCoin.SetActive(false);
                iconGem.SetActive(true);
            }

            contentPrice.SetActive(true);
            contentOwned.SetActive(false);
        }

        textPrice.text = playerAvatar.Price.ToString();
    }

    public void RefreshInfo()
    {
        if (PlayerAvatarManager.Instance.IsAvatarOwned(playerAvatar))
        {
            SetOwned();
        }
    }

    public void ResetToDefaultAvatar()
    {
        // Uses the first child skin button's avatar as the default, so the list needs at least one
        // entry.
        ChangeAvatar(childButtonsAvatarSkin[0].playerAvatar);
    }

    public void ChangeAvatar(PlayerAvatar playerAvatar)
    {
        shownAvatar = playerAvatar;
        animatorHead.runtimeAnimatorController = playerAvatar.animatorControllerHead;
        animatorBody.runtimeAnimatorController = playerAvatar.animatorControllerBody;

        imageHead.sprite = playerAvatar.spriteHeadDefaultFrame;
        imageBody.sprite = playerAvatar.spriteBodyDefaultFrame;

        imageHead.SetNativeSize();
        imageBody.SetNativeSize();

        // Sprites are sized to native pixels and then doubled, so a 32-pixel frame is drawn at 64.
        imageHead.transform.SetScale(2f);
        imageBody.transform.SetScale(2f);

        if (playerAvatar.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageHead, playerAvatar.listColorSwap);
            ColorSwapTool.Instance.ChangeToTargetColors(imageBody, playerAvatar.listColorSwap);
        }
        else
        {
            // Skins without custom colours get no material, so the images use their default
            // rendering.
            imageHead.material = null;
            imageBody.material = null;
        }


    }

    public void Select()
    {
        contentSelected.SetActive(true);
    }

    public void Deselect()
    {
        contentSelected.SetActive(false); ;
    }

    public void OnFocus()
    {
        animatorHead.enabled = true;
        animatorBody.enabled = true;

        imageShadow.DOFade(1f, 0.1f);

        ScreenManager.Instance.screenBuyAvatar.OnChangeAvatarCollection(scrollListIndex);

    }

    public void OnUnfocus()
    {
        animatorHead.enabled = false;
        animatorBody.enabled = false;

        imageShadow.DOFade(0.3f, 0.1f);

        // The animators are stopped first, then the default frames are set again so the card rests
        // on a still pose.
        imageHead.sprite = shownAvatar.spriteHeadDefaultFrame;
        imageBody.sprite = shownAvatar.spriteBodyDefaultFrame;
    }
    public void ButtonAvatar()
    {
        horizontalScrollSnap.GoToScreen(scrollListIndex);
    }

    public void SetOwned()
    {
        contentPrice.SetActive(false);
        contentOwned.SetActive(true);
    }

    public void UpdateBasedOnDistance(float distance)
    {
        // Distance 0 gives full size and full opacity, while distance 1 gives scale 0.8 and alpha
        // 0.6. Alpha reaches 0 at distance 2.5.
        content.SetScale(1f - (distance * 0.2f));

        var newAlpha = 1f - (distance * 0.4f);
        canvasGroup.alpha = newAlpha;
    }
}
