/*
 * Shows two kinds of transient on-screen messages: a default banner that opens, stays about four
 * seconds and closes itself, and a balloon placed at a given position that closes after three
 * seconds or on the next mouse press. Both take localized text, optionally filled in with
 * string.Format. Delayed hides are scheduled with Invoke and cancelled by method name, so a new
 * message resets the timer instead of being cut short. While the default banner is closing,
 * canShow is false for half a second and new default messages are dropped. The component is
 * enabled only while a balloon is up, so Update checks for clicks only then.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;

public class ScreenNotifications : MonoBehaviour
{
    public enum NotificationType
    {
        Default,
        Balloon
    }

    public RectTransform transformNotification;
    public TextMeshProUGUI textNotification;
    public RectTransform transformNotificationBalloon;
    public TextMeshProUGUI textNotificationBalloon;

    /// <summary>
    /// True from the moment a balloon is shown until HideBalloon; HideNow uses it to skip hiding
    /// when nothing is up.
    /// </summary>
    bool showingBalloon;
    bool canShow = true;

    void Awake()
    {
        transformNotification.gameObject.SetActive(false);
        transformNotificationBalloon.gameObject.SetActive(false);
        // Disabling the component stops Update, so clicks are not checked until a balloon turns it
        // on.
        this.enabled = false;
    }

    public void ShowDefaultNotification(string messageKey)
    {
        ShowDefault(Localization.Get(messageKey));
    }

    /// <summary>
    /// The notificationType argument is not read; the formatted text always goes to the default
    /// banner.
    /// </summary>
    public void ShowDefaultNotificationWithParameters(string messageKey, object[] values, NotificationType notificationType = NotificationType.Default)
    {
        string message = Localization.Get(messageKey);
        message = string.Format(message, values);

        ShowDefault(message);
    }

    void ShowDefault(string message)
    {
        if (!canShow)
            return;

        // Cancels any pending hide so a fresh message gets its full four seconds.
        CancelInvoke("HideDefault");

        textNotification.alpha = 0;
        textNotification.text = message;
        // The width is collapsed to zero so the banner grows in from nothing each time.
        transformNotification.sizeDelta = new Vector2(0, transformNotification.sizeDelta.y);
        transformNotification.gameObject.SetActive(true);

        // The text fades in over 0.1s after a 0.6s delay, by which point the 0.5s widening is
        // done.
        textNotification.DOFade(1, 0.1f).SetDelay(0.6f);
        transformNotification.DOScaleWidth(240f, 0.5f).SetEase(Ease.OutBack);
        Invoke("HideDefault", 4f);
    }


    public void HideDefault()
    {
        // Blocks new default messages until EnableShow runs 0.5s later, after the 0.1s delay plus
        // 0.35s shrink (0.45s) has ended.
        canShow = false;
        // Kills a fade-in that may still be waiting, so it cannot bring the text back during the
        // close.
        textNotification.DOKill();
        textNotification.DOFade(0, 0.1f);
        transformNotification.DOScaleWidth(0f, 0.35f).SetDelay(0.1f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            transformNotification.gameObject.SetActive(false);
        });
        Invoke("EnableShow", 0.5f);
    }

    void EnableShow()
    {
        canShow = true;
    }

    public void ShowBalloontNotification(string messageKey, Vector2 position)
    {
        StartCoroutine(ShowBalloon(Localization.Get(messageKey)));
        // StartCoroutine runs the coroutine only up to its first wait, so the balloon is moved
        // here before it appears.
        transformNotificationBalloon.position = position;
        transformNotificationBalloon.SetLocalPositionZ(0);
    }

    public void ShowBalloonNotificationWithParameters(string messageKey, object[] values, Vector2 position)
    {
        StartCoroutine(ShowBalloon(string.Format(Localization.Get(messageKey), values)));
        transformNotificationBalloon.position = position;
        transformNotificationBalloon.SetLocalPositionZ(0);
    }

    IEnumerator ShowBalloon(string message)
    {
        // Update is enabled only after this wait, so the press that opened the balloon has already
        // passed and does not close it at once.
        yield return new WaitForSeconds(0.1f);

        this.enabled = true;
        showingBalloon = true;
        CancelInvoke("HideBalloon");
        textNotificationBalloon.text = message;
        transformNotificationBalloon.DOKill();
        // Starts flat (zero height) and 0.4 wide, then grows to full size; SetUpdate(true) keeps
        // the tween running when time is paused.
        transformNotificationBalloon.localScale = new Vector2(0.4f, 0f);
        transformNotificationBalloon.gameObject.SetActive(true);
        transformNotificationBalloon.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack).SetUpdate(true);
        Invoke("HideBalloon", 3);
    }

    public void HideBalloon()
    {
        showingBalloon = false;
        // Turns Update off again, so clicks are ignored until the next balloon.
        this.enabled = false;
        transformNotificationBalloon.DOKill();
        transformNotificationBalloon.DOScale(0f, 0.2f).SetUpdate(true).OnComplete(() =>
        {
            transformNotificationBalloon.gameObject.SetActive(false);
        });
    }

    public void ButtonClickBalloon()
    {
        CancelInvoke("HideBalloon");
        HideBalloon();
    }

    public void HideNow()
    {
        if (showingBalloon)
        {
            CancelInvoke("HideBalloon");
            HideBalloon();
        }
    }

    public void Update()
    {
        if (Input.GetMouseButtonDown(0))
            HideNow();
    }
}
