/*
 * Shows the minecart minigame's countdown and ore counts. The screen appears and disappears by
 * toggling its object. UpdateTimeRemainingLabel writes the time as minutes and two-digit seconds
 * to a front and back label, then pops both. UpdateOreLabel sets one ore count with a pop, and
 * ResetLabelsQty zeroes the counts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

// Screen for the minigame minecart
public class ScreenMinigameMinecart : MonoBehaviour, IScreen {

    public Text textTimeRemaining;
    public Text textBackTimeRemaining;
    public Text[] textsOres;
    public Text[] textsBackOres;

    public void Show(float delay = 0f) {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Confirm() {
    }

    public void Back() {
    }

    private void EndShow() {
        ScreenManager.Instance.Animating = false;
    }

    private void EndHide() {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    private void AnimateOpen() {
        ScreenManager.Instance.Animating = true;
    }

    private void AnimateHide() {
        ScreenManager.Instance.Animating = true;
    }

    public void UpdateTimeRemainingLabel(int timeRemaining) {
        // 125 seconds gives 2 minutes and 5 seconds, shown as "2:05". Only seconds are
        // zero-padded.
        int seconds = timeRemaining % 60;
        int minutes = timeRemaining / 60;
        textTimeRemaining.text = minutes + ":" + (seconds > 9 ? seconds.ToString() : "0" + seconds.ToString());
        textBackTimeRemaining.text = textTimeRemaining.text;
        // Killing tweens and resetting scale first keeps rapid updates from compounding the pop.
        textTimeRemaining.DOKill();
        textBackTimeRemaining.DOKill();
        textTimeRemaining.transform.SetScale(1f);
        textBackTimeRemaining.transform.SetScale(1f);
        // Scales to 1.3 in 0.1 s and back, returning to 1 after 0.2 s.
        textTimeRemaining.transform.DOScale(1.3f, 0.1f).SetEase(Ease.InOutBack).SetLoops(2, LoopType.Yoyo);
        textBackTimeRemaining.transform.DOScale(1.3f, 0.1f).SetEase(Ease.InOutBack).SetLoops(2, LoopType.Yoyo);
    }

    /// <summary>
    /// Index must be within textsOres. Only the front label is changed here.
    /// </summary>
    public void UpdateOreLabel(int index, int qty) {
        textsOres[index].text = qty.ToString();
        textsOres[index].transform.DOScale(1.3f, 0.1f).SetEase(Ease.InOutBack).SetLoops(2, LoopType.Yoyo);
    }

    public void ResetLabelsQty() {
        for (int i = 0; i < textsOres.Length; i++) {
            // Resets only the front ore labels to "0".
            textsOres[i].text = 0.ToString();
        }
    }
}
