/*
 * Minimal main menu screen that is shown and hidden by toggling its object. Back and ButtonBack
 * ask ScreenManager to hide it only when no screen transition is running.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

// Placeholder screen for the main menu
public class ScreenMainMenu : MonoBehaviour, IScreen {

    public GameObject touchToBegin;

    private bool started;

    void Start() {
    }

    public void Show(float delay = 0f) {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Confirm() {
    }

    public void Back() {
        if (!ScreenManager.Instance.Animating) {
            ButtonBack();
        }
    }

    private void EndShow() {
        ScreenManager.Instance.Animating = false;
    }

    private void EndHide() {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The animate helpers only set the shared Animating flag and start no tweens.
    /// </summary>
    private void AnimateOpen() {
        ScreenManager.Instance.Animating = true;
    }

    private void AnimateHide() {
        ScreenManager.Instance.Animating = true;
    }

    public void ButtonBack() {
        if (!ScreenManager.Instance.Animating) {
            ScreenManager.Instance.Hide(this);
        }
    }

    public void ButtonTouchToBegin() {
    }
}
