/*
 * Shows a loading overlay whose content canvas fades in and out while a "Loading" label cycles
 * through trailing dots. A mushroom button plays a short animation with sounds. A separate
 * rewarded-video overlay shows a spinner while polling AdsManager every half second of real time.
 * It gives up after three seconds or at once when there is no internet connection. All fades use
 * unscaled time, so they still play when Time.timeScale is zero.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using DarkTonic.MasterAudio;

// Screen used to block inputs during loading time
public class ScreenLoading : MonoBehaviour {

    public CanvasGroup canvasContent;
    public TextMeshProUGUI textLoading;
    public TextMeshProUGUI textLoadingBack;
    private string stringLoading;
    public Animator animatorMushroom;
    public CanvasGroup canvasRewardedVideoLoading;
    public Transform imageRewardVideoLoading;

    private Coroutine routineLoading;
    private bool animating;
    /// <summary>
    /// Seconds each dot step of the loading label stays on screen.
    /// </summary>
    private float interval = 0.5f;
    /// <summary>
    /// Real-time seconds spent polling for a rewarded video since TryLoadRewardedAd last reset it.
    /// </summary>
    private float currentTimeCheckingForRewardedVideo;
    private Coroutine routineCheckRewardedVideo;
    /// <summary>
    /// With a 0.5 s interval and a 3 s timeout, at most six checks run before giving up.
    /// </summary>
    private float intervalCheckRewarded = 0.5f;
    private float timeoutCheckRewarded = 3f;

    void Awake() {
        // The rewarded-video overlay starts invisible and lets taps pass through.
        canvasRewardedVideoLoading.blocksRaycasts = false;
        canvasRewardedVideoLoading.alpha = 0f;
    }

    public void Show(float delay = 0f) {
        gameObject.SetActive(true);
        canvasContent.alpha = 0f;
        OnShowScreen();
        AnimateOpen();
    }

    public void Hide() {
        AnimateHide();
    }

    public void Confirm() {
    }

    public void Back() {
    }

    private void EndShow() {
        ScreenManager.Instance.Animating = false;
        // Stops the dot animation once the fade-in completes. routineLoading always holds the
        // latest link of the self-restarting chain.
        StopCoroutine(routineLoading);
    }

    private void EndHide() {
        ScreenManager.Instance.Animating = false;
        // Only the content canvas is deactivated. The screen object stays active, so the
        // rewarded-video overlay can still be used.
        canvasContent.gameObject.SetActive(false);
    }

    private void AnimateOpen() {
        ScreenManager.Instance.Animating = true;
        canvasContent.DOFade(1f, 0.3f).SetUpdate(true).OnComplete(EndShow);
    }

    private void AnimateHide() {
        ScreenManager.Instance.Animating = true;
        canvasContent.DOFade(0f, 0.7f).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(EndHide);
    }

    public void UpdateLoadingLabel() {
    }

    public void ShowInstant() {
        gameObject.SetActive(true);
        canvasContent.alpha = 1f;
        OnShowScreen();
    }

    private void OnShowScreen() {
        stringLoading = Localization.Get("Loading");
        routineLoading = StartCoroutine(TextLoadingAnimation());
    }

    /// <summary>
    /// Shows "Loading", then one, two and three dots, each for the interval. It then starts a fresh
    /// copy and stores it, so the loop repeats until stopped.
    /// </summary>
    private IEnumerator TextLoadingAnimation() {
        StringBuilder str = new StringBuilder(stringLoading);

        for (int i = 0; i <= 3; i++) {
            textLoading.text = str.ToString();
            textLoadingBack.text = textLoading.text;
            yield return new WaitForSeconds(interval);
            str.Append('.');
        }

        routineLoading = StartCoroutine(TextLoadingAnimation());
    }

    public void ButtonMushroom() {
        // Ignored while a sequence is playing, so taps cannot overlap animations.
        if (!animating) {
            StartCoroutine(AnimateMushroom());
        }
    }

    private IEnumerator AnimateMushroom() {
        animating = true;
        MasterAudio.PlaySoundAndForget("enemy_sleepyMushroom_awake");
        animatorMushroom.SetTrigger("Prepare");
        animatorMushroom.SetTrigger("Jump");
        yield return new WaitForSeconds(0.35f);
        // The poison sound comes 0.35 s after the jump. Sleep follows after a further 0.95 s, 1.3
        // s in total.
        MasterAudio.PlaySoundAndForget("enemy_sleepyMushroom_poison");

        yield return new WaitForSeconds(0.95f);
        animatorMushroom.SetTrigger("Sleep");
        MasterAudio.PlaySoundAndForget("enemy_sleepyMushroom_sleep");
        animating = false;
    }

    public void TryLoadRewardedAd() {
        currentTimeCheckingForRewardedVideo = 0f;
        // Kills any running spin and resets rotation, so repeated calls do not stack tweens.
        imageRewardVideoLoading.DOKill();
        imageRewardVideoLoading.localEulerAngles = new Vector3(0, 0, 0);
        // Turns 180 degrees every 0.4 s without end. Incremental loops keep adding rotation rather
        // than snapping back.
        imageRewardVideoLoading.DOLocalRotate(new Vector3(0, 0, -180f), 0.4f).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        canvasRewardedVideoLoading.blocksRaycasts = true;
        canvasRewardedVideoLoading.DOFade(1f, 0.3f);
        routineCheckRewardedVideo = StartCoroutine(CheckForRewardedVideo());
    }

    private IEnumerator CheckForRewardedVideo() {
        // Real-time wait, so polling continues while the game is paused.
        yield return new WaitForSecondsRealtime(intervalCheckRewarded);
        currentTimeCheckingForRewardedVideo += intervalCheckRewarded;

        if (AdsManager.Instance.HasRewardedVideo()) {
            HideRewardedVideoLoading();
            AdsManager.Instance.ShowRewardedVideo();
        }

        else {
            // Before the timeout, each failed check requests another video and schedules the next
            // check. At the sixth check the total reaches 3.0, which is not below the timeout, so
            // the "no video" popup appears.
            if (currentTimeCheckingForRewardedVideo < timeoutCheckRewarded) {
                if (InternetChecker.Instance.Reachable()) {
                    AdsManager.Instance.RequestRewardedVideo();
                    routineCheckRewardedVideo = StartCoroutine(CheckForRewardedVideo());
                }

                else {
                    HideRewardedVideoLoading();
                    ScreenPopup.Instance.ShowPopupOk("Message", "NoInternetConnection");
                }
            }

            else {
                HideRewardedVideoLoading();
                ScreenPopup.Instance.ShowPopupOk("Message", "NoRewardedVideoAvailable");
            }
        }
    }

    private void HideRewardedVideoLoading() {
        // Stops a pending check if one was started. The spinner is then killed and the overlay
        // released.
        if (routineCheckRewardedVideo != null) {
            StopCoroutine(routineCheckRewardedVideo);
        }

        imageRewardVideoLoading.DOKill();
        canvasRewardedVideoLoading.blocksRaycasts = false;
        canvasRewardedVideoLoading.DOFade(0f, 0.2f);
    }

    public void ButtonSkipLoadingRewarded() {
        // Dismissal is allowed only after the elapsed polling time exceeds the timeout.
        if (currentTimeCheckingForRewardedVideo > timeoutCheckRewarded) {
            HideRewardedVideoLoading();
        }
    }
}
