using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plain screen template that blocks game input while open and scales and fades its content in and
/// out.
/// </summary>
public class ScreenBaseModel : MonoBehaviour, IScreen
{
    public Transform contentScreen;
    public Image imageBlackMask;

    /// <summary>
    /// Show the screen.
    /// </summary>
    public void Show(float delay = 0)
    {
        InputManager.Instance.detectionEnabled = false;
        gameObject.SetActive(true);
        AnimateOpen();
    }

    /// <summary>
    /// Hide the screen.
    /// </summary>
    public void Hide()
    {
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
    }

    public void Confirm()
    {
        ButtonClose();
    }

    public void Back()
    {
        // Back and Confirm both just close the screen.
        ButtonClose();
    }

    /// <summary>
    /// End method for when the screen shows.
    /// </summary>
    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    /// <summary>
    /// End method for when the screen hides.
    /// </summary>
    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Animate open screen.
    /// </summary>
    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0);
        contentScreen.SetScale(0);

        // Animating is held until the tween's OnComplete, so ButtonClose is ignored mid-animation.
        // SetUpdate(true) ignores Time.timeScale.
        ScreenManager.Instance.Animating = true;
        contentScreen.DOScale(1, 0.35f).SetEase(Ease.OutBack).SetUpdate(true)
            .OnComplete(new TweenCallback(EndShow));
        imageBlackMask.DOFade(1, 0.2f).SetUpdate(true);
    }

    /// <summary>
    /// Animate close screen.
    /// </summary>
    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(0, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad)
            .OnComplete(new TweenCallback(EndHide));
    }

    /// <summary>
    /// Click on the close button.
    /// </summary>
    public void ButtonClose()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ScreenManager.Instance.Hide(this);
        }
    }
}
