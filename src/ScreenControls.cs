/*
 * A settings panel for choosing one of three control schemes and, for the on-screen pad, one of
 * three positions on screen. Show plays the open animation, delayed if asked, and at once syncs
 * both highlights to the values stored in SaveManager. Choosing a scheme closes the panel through
 * ScreenManager and passes the choice to InputManager, while a position choice stays open and
 * updates both the panel and InputManager. The open and close animations set
 * ScreenManager.Instance.Animating, and their completion callbacks clear it again; ButtonClose
 * checks this flag. Every tween calls SetUpdate(true), so the panel animates even when
 * Time.timeScale is 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class ScreenControls : MonoBehaviour, IScreen
{
    public Transform contentScreen;
    public Image imageBlackMask;

    public RectTransform transformPositionSelector;
    public RectTransform[] transformPositions;

    public Image[] imagesPosition;
    public Sprite[] spritesPositionDefault;
    public Sprite[] spritesPositionSelected;

    public Button[] selectButtons;
    public TextMeshProUGUI[] textsButtons;

    public void Show(float delay = 0f)
    {
        if (delay > 0f)
        {
            // The third argument, true, makes the delay ignore Time.timeScale, matching the
            // unscaled tweens, so the panel still opens in a paused game.
            DOVirtual.DelayedCall(delay, AnimateOpen, true);
        }
        else
        {
            AnimateOpen();
        }

        // The highlights are refreshed straight away, even when the animation is delayed, so the
        // content is already correct when it scales in.
        SetCurrentControl(SaveManager.Instance.ControlType);
        SetDpadPosition(SaveManager.Instance.DpadPosition);
    }

    public void Hide()
    {
        AnimateHide();
    }

    public void Confirm()
    {
    }

    public void Back()
    {
        ButtonClose();
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    void AnimateOpen()
    {
        gameObject.SetActive(true);
        imageBlackMask.SetAlpha(0f);
        contentScreen.SetScale(0f);

        ScreenManager.Instance.Animating = true;
        // Animating stays true until EndShow runs at the end of this 0.35s OutBack scale, which
        // overshoots slightly past 1 before it settles.
        contentScreen.DOScale(1f, 0.35f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(EndShow);
        imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);

    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;

        imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0f, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(EndHide);
    }

    public void ButtonClose()
    {
        // While any screen animation is running, the tap is ignored, so tapping during an open or
        // close does not request a second Hide.
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }

    public void ButtonDpadPosition(int indexPosition)
    {
        // The int comes from the button's event setup and is cast straight to the enum; it must be
        // 0 to 2, because SetDpadPosition indexes arrays of three.
        SetDpadPosition((InputManager.DpadPosition)indexPosition);
        InputManager.Instance.SetDpadPosition((InputManager.DpadPosition)indexPosition);
    }

    public void ButtonControlSwipe()
    {
        ScreenManager.Instance.Hide(this);
        InputManager.Instance.SetControlScheme(InputManager.ControlType.Swipe);
    }

    public void ButtonControlArrow()
    {
        ScreenManager.Instance.Hide(this);
        InputManager.Instance.SetControlScheme(InputManager.ControlType.Arrows);
    }

    public void ButtonControlDpad()
    {
        ScreenManager.Instance.Hide(this);
        InputManager.Instance.SetControlScheme(InputManager.ControlType.Dpad);
    }

    void SetDpadPosition(InputManager.DpadPosition dpadPosition)
    {
        // The enum value is used as the index into transformPositions, imagesPosition and both
        // sprite arrays, so all of them must follow the enum's order.
        int index = (int)dpadPosition;

        // Only X moves: index 2, for example, slides the selector to the anchored X of
        // transformPositions[2] over 0.15s of unscaled time.
        transformPositionSelector.DOAnchorPosX(transformPositions[index].anchoredPosition.x, 0.15f).SetUpdate(true);
        for (int i = 0; i < 3; i++)
        {
            imagesPosition[i].sprite = ((i == index) ? spritesPositionSelected[i] : spritesPositionDefault[i]);
        }
    }

    void SetCurrentControl(InputManager.ControlType controlType)
    {
        int index = (int)controlType;
        for (int i = 0; i < 3; i++)
        {
            // The active scheme gets the warm tint and the "Selected" text, its label sits at Y -1
            // instead of 2, and its button is disabled so it can't be picked again.
            textsButtons[i].color = ((i == index) ? new Color(1f, 0.85f, 0.61f) : Color.white);
            textsButtons[i].text = ((i == index) ? Localization.Get("Selected") : Localization.Get("Select"));
            textsButtons[i].rectTransform.SetAnchoredPositionY((i == index) ? -1 : 2);
            selectButtons[i].interactable = (i != index);
        }
    }
}
