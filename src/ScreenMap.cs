/*
 * Map overlay opened during play. Show freezes the game with a time scale of zero, hides the
 * in-game HUD and opens either the normal or the hard-mode panel. That panel shows the current
 * world's image and stage counter. Every tween uses unscaled time so it runs while paused.
 * ButtonClose restores the time scale before asking ScreenManager to hide. The hide animation
 * shrinks the chosen panel and ends in EndHide, which shows the HUD again. Returning to town
 * spends energy and starts the move through LocationManager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

// Screen for the map between stages
public class ScreenMap : MonoBehaviour, IScreen {

    public RectTransform contentScreen;
    public RectTransform contentScreenHard;
    public Image imageBlackMask;
    public Image imageWorld;
    public Image imageWorldEffect;
    public CanvasGroup canvasWorld;
    public Sprite[] spritesWorlds; 
    public TextMeshProUGUI textCurrentWorld;
    public TextMeshProUGUI textCurrentStage;
    public TextMeshProUGUI textCurrentWorldHard;
    public TextMeshProUGUI textCurrentStageHard;
    public AnimationCurve animationCurveEffect;
    /// <summary>
    /// Set by AnimateOpen to the normal or hard panel. AnimateHide shrinks this same panel, so it
    /// relies on AnimateOpen having run.
    /// </summary>
    private RectTransform screenToOpen;

    void Awake () {
        // Both panels and the world canvas start collapsed and transparent so the first open
        // animates from nothing.
        contentScreen.SetScale(0f);
        contentScreenHard.SetScale(0f);
        imageBlackMask.SetAlpha(0f);
        canvasWorld.alpha = 0f;
    }

    public void Show(float delay = 0f) {
		//set the time scale to zero so the stage can't run
		//while the map is open
		Time.timeScale = 0f;

        InputManager.Instance.StopPlayerMovement();
        gameObject.SetActive(true);
        AnimateOpen();
        // The in-game HUD stays hidden until EndHide restores it.
        ScreenManager.Instance.screenIngame.SetVisible(false);
    }

    public void Hide() {
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
    }

    public void Confirm() {
        ButtonClose();
    }

    public void Back() {
        ButtonClose();
    }

    private void EndShow() {
        ScreenManager.Instance.Animating = false;
    }

    private void EndHide() {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);
        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    private void AnimateOpen() {
        ScreenManager.Instance.Animating = true;
        SetWorld();
        contentScreen.gameObject.SetActive(false);
        contentScreenHard.gameObject.SetActive(false);
        // Only one panel is active at a time. Both are turned off first, then the one matching the
        // stage's difficulty is enabled.
        screenToOpen = LocationManager.Instance.playingHardStage ? contentScreenHard : contentScreen;
        screenToOpen.gameObject.SetActive(true);
        imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
        // The size first grows to 410x710 over 0.3 s, then settles to 360x640 after a 0.3 s delay.
        // EndShow fires when this second step ends.
        screenToOpen.DOScaleSize(new Vector2(410f, 710f), 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
        screenToOpen.DOScaleSize(new Vector2(360f, 640f), 0.15f).SetDelay(0.3f).SetEase(Ease.OutBack).OnComplete(EndShow).SetUpdate(true);
        screenToOpen.DOScale(1f, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
        canvasWorld.DOFade(1f, 0.15f).SetDelay(0.25f).SetUpdate(true);
        AnimateWorld();
    }

    private void AnimateHide() {
        ScreenManager.Instance.Animating = true;
        canvasWorld.DOFade(0f, 0.1f).SetUpdate(true);
        imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
        screenToOpen.DOScale(0f, 0.2f).SetEase(Ease.InOutQuad).OnComplete(EndHide).SetUpdate(true);
    }

    private void SetWorld() {
        // Clamping keeps the index inside the sprite array. For example, world id 7 with 5 sprites
        // uses sprite 4.
        int worldId = Mathf.Clamp(LocationManager.Instance.currentPlayingWorldId, 0, spritesWorlds.Length - 1);
        imageWorld.sprite = spritesWorlds[worldId];
        imageWorldEffect.sprite = spritesWorlds[worldId];

        if (LocationManager.Instance.playingHardStage) {
            imageWorldEffect.enabled = true;
            textCurrentWorldHard.text = Localization.Get("WorldName" + worldId);
            // The stage number is shown one-based. Stage id 2 in a world with 5 hard stages reads
            // "3/5".
            textCurrentStageHard.text = string.Format("{0}/{1}", LocationManager.Instance.currentPlayingStageId + 1, LocationManager.Instance.worldStagesHard[worldId].Length);
        }

        else {
            imageWorldEffect.enabled = false;
            textCurrentWorld.text = Localization.Get("WorldName" + worldId);
            textCurrentStage.text = string.Format("{0}/{1}", LocationManager.Instance.currentPlayingStageId + 1, LocationManager.Instance.worldStages[worldId].Length);
        }
    }

    public void ButtonBackToTown() {
        if (LocationManager.Instance.currentLocation.type == Location.Type.Stage) {
            ScreenPopup.Instance.ShowPopupYesNo(this.gameObject, "Message", "MessageBackToTown", "ConfirmBackToTown");
        }

        else {
            ConfirmBackToTown();
        }
    }

    private void ConfirmBackToTown() {
        // Leaving a stage from the map costs energy before the move to town starts.
        EnergySystem.Instance.SpendEnergy();
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown(true, false));

        // The boss health bar is hidden when leaving a boss stage.
        if (LocationManager.Instance.currentStage.bossStage) {
            ScreenManager.Instance.screenIngame.HideBossBar();
        }

        ScreenManager.Instance.Hide(this);
    }

    public void ButtonClose() {
        if (!ScreenManager.Instance.Animating) {
			//set the time scale back to normal
			Time.timeScale = 1f;
            ScreenManager.Instance.Hide(this);
        }
    }

    public void AnimateWorld() {
        // Stops earlier loops so reopening the map does not stack bobbing or fading tweens.
        imageWorld.rectTransform.DOKill();
        imageWorldEffect.DOKill();
        imageWorldEffect.rectTransform.DOKill();
        imageWorld.rectTransform.SetAnchoredPositionY(0f);
        imageWorldEffect.rectTransform.SetAnchoredPositionY(0f);
        imageWorldEffect.SetAlpha(0.68f);
        // The world image bobs 3 units up and down every 0.6 s. The effect copy follows 0.2 s
        // later, and its alpha swings between 0.68 and 0.4 over 10 s along the curve.
        imageWorld.rectTransform.DOAnchorPosY(3f, 0.6f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        imageWorldEffect.rectTransform.DOAnchorPosY(3f, 0.6f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetDelay(0.2f).SetUpdate(true);
        imageWorldEffect.DOFade(0.4f, 10f).SetEase(animationCurveEffect).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
    }
}
