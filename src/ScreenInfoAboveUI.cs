/*
 * Drives the top-of-screen HUD for coins, gems and workshop tickets: it slides the money and
 * ticket panels in and out with DOTween, pulses the ticket counter and plays a short spend-ticket
 * effect. Earned coins and gems are queued per currency and counted up by a coroutine that shows a
 * "+N" label, ticks the displayed total toward the new value with a sound per step, and only then
 * adds the queued amount to SaveManager. The queue counts and animating flags are shared by the
 * Animate methods, their coroutines and HideMoney, which will not hide the panel while either
 * count-up runs. Most tweens use SetUpdate(true), so they run on unscaled time and keep playing
 * when Time.timeScale is 0.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScreenInfoAboveUI : MonoBehaviour {
    public RectTransform transformMoney, transformWorkshopTickets;
    public TextMeshProUGUI textCoins, textGems, textAddedGems, textAddedCoins, textWorkshopTickets, textGameVersion, textDebugDungeonStage;
    public CanvasGroup canvasSpendTicket;
    public RectTransform transformSpendTicket;

    private int qtyCoinsInQueue = 0;
    private bool animatingEarningCoins = false;
    private Coroutine coroutineAnimateEarnCoins;

    private int qtyGemsInQueue = 0;
    private bool animatingEarningGems = false;
    private Coroutine coroutineAnimateEarnGems;

    private Tween tweenTicketPulse;

    /// <summary>
    /// Both panels start hidden and parked at y = 20, the same position the Hide methods tween back
    /// to, so the first Show slides them down into view.
    /// </summary>
    void Awake() {
        transformMoney.gameObject.SetActive(false);
        transformWorkshopTickets.gameObject.SetActive(false);

        transformMoney.SetAnchoredPositionY(20f);
        transformWorkshopTickets.SetAnchoredPositionY(20f);

        canvasSpendTicket.alpha = 0f;

        textAddedCoins.enabled = false;
        textAddedCoins.alpha = 0f;
        textAddedGems.enabled = false;
        textAddedGems.alpha = 0f;
        textGameVersion.text = "BetaVersion: " + GameVersion.GetVersion();
    }
    public void ShowMoney() {
        transformMoney.gameObject.SetActive(true);
        transformMoney.DOAnchorPosY(-16f, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
    }
    /// <summary>
    /// Returns early while either count-up is running; each coroutine calls this itself when it
    /// finishes, so the panel stays up until the last currency is done. The panel is deactivated
    /// only after the slide-out completes.
    /// </summary>
    public void HideMoney() {
        if (animatingEarningGems || animatingEarningCoins)
            return;

        transformMoney.DOAnchorPosY(20f, 0.2f).SetEase(Ease.InQuad).SetUpdate(true).OnComplete(delegate {
            transformMoney.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Kills any running tween and snaps back to y = 20 first, so a repeated call restarts the
    /// slide-in instead of fighting the previous one. With anchorRight the panel sits at the
    /// top-right corner at x = -65 when the puzzle button is enabled and -35 otherwise; without it,
    /// it sits top-left at x = 52. This slide has no SetUpdate(true), so its delay and motion
    /// follow scaled time.
    /// </summary>
    public void ShowWorkshopTickets(bool anchorRight = false, bool puzzleButtonIsEnabled = false, float delay = 0f) {
        transformWorkshopTickets.DOKill();
        transformWorkshopTickets.SetAnchoredPositionY(20);
        transformWorkshopTickets.anchorMin = new Vector2((anchorRight ? 1 : 0), 1);
        transformWorkshopTickets.anchorMax = new Vector2((anchorRight ? 1 : 0), 1);
        transformWorkshopTickets.SetAnchoredPositionX((anchorRight ? (puzzleButtonIsEnabled ? -65 : -35) : 52));
        transformWorkshopTickets.gameObject.SetActive(true);
        transformWorkshopTickets.DOAnchorPosY(-17, 0.3f).SetEase(Ease.OutQuad).SetDelay(delay);
    }
    public void HideWorkshopTickets() {
        transformWorkshopTickets.DOAnchorPosY(20f, 0.2f).SetEase(Ease.InQuad).SetUpdate(true).OnComplete(delegate {
            transformWorkshopTickets.gameObject.SetActive(false);
        });
    }
    public void ButtonCoins() {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenShop, 0f);
    }
    public void ButtonGems() {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenShop, 0f);
    }
    /// <summary>
    /// A tap while the ticket purchase screen is already open is ignored.
    /// </summary>
    public void ButtonTickets() {
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenBuyWorkshopTicket))
            return;

        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenBuyWorkshopTicket, 0f);
    }
    public void UpdateQtyTicket(string qtyFormated) {
        textWorkshopTickets.text = qtyFormated;
        // Killing the previous pulse stops pulses from stacking. Resetting the scale to 1
        // keeps the pulse from growing past 1.4.
        if (tweenTicketPulse != null && tweenTicketPulse.IsActive())
            tweenTicketPulse.Kill();

        transformWorkshopTickets.SetScale(1f);
        // Two yoyo loops scale up to 1.4 over 0.13s and back to 1, about 0.26s in total.
        tweenTicketPulse = transformWorkshopTickets.DOScale(1.4f, 0.13f)
            .SetLoops(2, LoopType.Yoyo)
            .SetEase(Ease.InOutQuad).SetUpdate(true);
    }
    /// <summary>
    /// Fades in over 0.15s while drifting to y = -25 over 0.6s; the fade-out starts at 0.5s and
    /// lasts 0.3s, so it overlaps the end of the drift. ResetSpendTicket then moves the transform
    /// back to y = 1 for the next call.
    /// </summary>
    public void AnimateSpendTicket() {
        canvasSpendTicket.DOFade(1f, 0.15f).SetUpdate(true);
        transformSpendTicket.DOAnchorPosY(-25f, 0.6f, false).SetUpdate(true);
        canvasSpendTicket.DOFade(0f, 0.3f).SetDelay(0.5f).SetUpdate(true).OnComplete(ResetSpendTicket);
    }
    private void ResetSpendTicket() {
        transformSpendTicket.SetAnchoredPositionY(1f);
    }

    /// <summary>
    /// Amounts add to the queue, and any running coroutine is replaced by a fresh one that shows
    /// the combined total. For example, +30 arriving during a +20 count-up gives one +50 run. The
    /// stopped run has credited nothing yet, because SaveManager is updated only at the coroutine's
    /// end.
    /// </summary>
    public void AnimateEarnCoins(int qtyEarned, float delay = 0f) {
        qtyCoinsInQueue += qtyEarned;

        if (animatingEarningCoins)
            StopCoroutine(coroutineAnimateEarnCoins);

        coroutineAnimateEarnCoins = StartCoroutine(CoroutineAnimateEarnCoins(delay));
    }
    /// <summary>
    /// Sequence: wait for the delay, slide in, wait 0.3s, show the saved total and pop the "+N"
    /// label, hold 1.5s, count up, hold 0.5s, fade the label, then save.
    /// </summary>
    IEnumerator CoroutineAnimateEarnCoins(float delay) {
        animatingEarningCoins = true;
        StringBuilder strCoins = new StringBuilder();
        yield return new WaitForSecondsRealtime(delay);
        ShowMoney();
        yield return new WaitForSecondsRealtime(0.3f);
        int currentMoney = SaveManager.Instance.Coins;

        strCoins.Append("+");
        strCoins.Append(qtyCoinsInQueue);
        textCoins.text = currentMoney.ToString();
        textAddedCoins.text = strCoins.ToString();

        textAddedCoins.transform.DOKill();
        textAddedCoins.transform.SetScale(1f);
        // DOKill and the scale reset keep a restarted run from starting mid-pop. The label
        // overshoots to 1.1 and then settles back to 1.
        textAddedCoins.transform.DOScale(1.1f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() => textAddedCoins.transform.DOScale(1f, 0.1f).SetEase(Ease.Linear));
        textAddedCoins.enabled = true;
        textAddedCoins.DOFade(1f, 0.2f).SetUpdate(true);

        yield return new WaitForSecondsRealtime(1.5f);

        float time = 0f;
        float start = 0;
        int incrementValue = 0;
        int lastValue = 0;
        // The lerp parameter reaches 1 after 1/timeMultiplier seconds. That is 1s for more than 10
        // coins and faster for fewer: 5 coins gives a multiplier of 2 and 0.5s, 1 coin gives 10
        // and 0.1s.
        float timeMultiplier = qtyCoinsInQueue > 10 ? 1f : 10f / qtyCoinsInQueue;
        float end = qtyCoinsInQueue;
        do {
            time += Time.unscaledDeltaTime * timeMultiplier;

            // The label shows what is left and the total shows base plus what has moved. For
            // example, 40 coins at time 0.25 gives an increment of 10, a label of +30 and a total
            // of base + 10. Lerp clamps time at 1, so the last frame shows +0 and the full total.
            incrementValue = Mathf.RoundToInt(Mathf.Lerp(start, end, time));
            strCoins.Length = 0;
            strCoins.Append("+");
            strCoins.Append(qtyCoinsInQueue - incrementValue);
            textAddedCoins.text = strCoins.ToString();
            strCoins.Length = 0;
            strCoins.Append(currentMoney + incrementValue);
            textCoins.text = strCoins.ToString();

            // The sound plays only on frames where the rounded value changed, so there is at most
            // one per frame.
            if (lastValue != incrementValue)
                MasterAudio.PlaySoundAndForget("ui_coin_increment");

            lastValue = incrementValue;

            yield return null;
        } while (time <= 1f);

        yield return new WaitForSecondsRealtime(0.5f);
        textAddedCoins.DOFade(0f, 0.1f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.15f);

        // The save is written only here, after the animation, and then the queue and flag are
        // cleared. The panel hides only if gems are also done and the shop screen is not open.
        SaveManager.Instance.Coins += qtyCoinsInQueue;
        qtyCoinsInQueue = 0;
        animatingEarningCoins = false;

        if (!animatingEarningGems && !ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenShop))
            HideMoney();
    }
    /// <summary>
    /// Gem version of AnimateEarnCoins: queue the amount, replace any running run, and restart with
    /// the combined total.
    /// </summary>
    public void AnimateEarnGems(int qtyEarned, float delay = 0f) {
        qtyGemsInQueue += qtyEarned;

        if (animatingEarningGems)
            StopCoroutine(coroutineAnimateEarnGems);

        coroutineAnimateEarnGems = StartCoroutine(CoroutineAnimateEarnGems(delay));
    }
    IEnumerator CoroutineAnimateEarnGems(float delay) {
        animatingEarningGems = true;
        StringBuilder strGems = new StringBuilder();
        yield return new WaitForSecondsRealtime(delay);
        ShowMoney();
        yield return new WaitForSecondsRealtime(0.3f);
        int currentMoney = SaveManager.Instance.Gems;

        strGems.Append("+");
        strGems.Append(qtyGemsInQueue);
        textGems.text = currentMoney.ToString();
        textAddedGems.text = strGems.ToString();

        textAddedGems.transform.DOKill();
        textAddedGems.transform.SetScale(1f);
        textAddedGems.transform.DOScale(1.1f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() => textAddedGems.transform.DOScale(1f, 0.1f).SetEase(Ease.Linear));
        textAddedGems.enabled = true;
        textAddedGems.DOFade(1f, 0.2f).SetUpdate(true);

        yield return new WaitForSecondsRealtime(1.5f);
        float time = 0f;
        float start = 0;
        int incrementValue = 0;
        int lastValue = 0;
        // Same timing rule as coins: 1s for more than 10 gems, otherwise 1/(10/qty) seconds, e.g.
        // 4 gems takes 0.4s.
        float timeMultiplier = qtyGemsInQueue > 10 ? 1f : 10f / qtyGemsInQueue;
        float end = qtyGemsInQueue;
        do {
            time += Time.unscaledDeltaTime * timeMultiplier;

            incrementValue = Mathf.RoundToInt(Mathf.Lerp(start, end, time));
            strGems.Length = 0;
            strGems.Append("+");
            strGems.Append(qtyGemsInQueue - incrementValue);
            textAddedGems.text = strGems.ToString();
            strGems.Length = 0;
            strGems.Append(currentMoney + incrementValue);
            textGems.text = strGems.ToString();

            if (lastValue != incrementValue)
                MasterAudio.PlaySoundAndForget("ui_gem_increment");

            lastValue = incrementValue;

            yield return null;
        } while (time <= 1f);

        yield return new WaitForSecondsRealtime(0.5f);
        textAddedGems.DOFade(0f, 0.1f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.15f);

        // The gems are saved only after the count-up finishes. The panel hides only if coins are
        // done too and the shop is closed.
        SaveManager.Instance.Gems += qtyGemsInQueue;
        qtyGemsInQueue = 0;
        animatingEarningGems = false;

        if (!animatingEarningCoins && !ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenShop))
            HideMoney();
    }
}
