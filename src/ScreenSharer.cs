/*
 * Shows a captured screenshot in a popup with share and close buttons. Show stops player movement
 * and activates the popup. The content shrinks in from double size while tilting, then settles
 * into an endless gentle rocking loop. Hide turns input detection back on and scales the content
 * away. When that finishes, EndHide kills the content tweens, asks Sharer to destroy the
 * screenshot, and sets Time.timeScale to the value Sharer stored.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScreenSharer : MonoBehaviour, IScreen {
    public RectTransform contentScreen;
    public Image imageBlackMask;
    public RawImage imageShare;
    

    /// <summary>
    /// The scale the content starts from when opening. With 2, it begins at twice its size and
    /// shrinks to 1 over 0.35 s.
    /// </summary>
    float startScale = 2;

    void Awake() {
        contentScreen.SetScale(0f);
        imageBlackMask.SetAlpha(0f);
    }

    public void Show (float delay= 0f) {
        InputManager.Instance.StopPlayerMovement();
        gameObject.SetActive(true);
        AnimateOpen();
	}

	public void Hide () {
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
	}

	public void Confirm () {
        ButtonClose();
	}

	public void Back () {
        ButtonClose();
    }

	void EndShow () {
		ScreenManager.Instance.Animating = false;
	}

	void EndHide () {
        // Kills the infinite yoyo rotation started in AnimateOpen, which would otherwise keep
        // running. Passing false means no completion callbacks fire for the killed tweens.
        contentScreen.DOKill(false);
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive (false);
        Sharer.Instance.DestroyScreenshot();
        Time.timeScale = Sharer.Instance.timeScaleWhenShare;
    }

	void AnimateOpen () {
        ScreenManager.Instance.Animating = true;
        contentScreen.SetScale(startScale);
        imageBlackMask.DOFade (1f, 0.2f).SetUpdate (true);
        contentScreen.DOScale (1f, 0.35f).SetEase(Ease.InQuad).SetUpdate (true).OnComplete (EndShow);
        contentScreen.DOLocalRotate(new Vector3(0f, 0f, -3f), 0.35f, RotateMode.Fast).SetEase(Ease.InQuad).SetUpdate(true);
        // Timing: the tilt to -3° ends at 0.35 s, and this swing to +1° runs from 0.75 s to 1.75
        // s. The loop below starts at 1.75 s and swings between +1° and -1° once per second,
        // without end.
        contentScreen.DOLocalRotate(new Vector3(0f, 0f, 1f), 1f, RotateMode.Fast).SetEase(Ease.InOutQuad).SetUpdate(true).SetDelay(0.75f);
        contentScreen.DOLocalRotate(new Vector3(0f, 0f, -1f), 1f, RotateMode.Fast).SetEase(Ease.InOutQuad).SetUpdate(true).SetLoops(-1, LoopType.Yoyo).SetDelay(1.75f);
    }

	void AnimateHide () {
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade (0f, 0.2f).SetUpdate (true);
		contentScreen.DOScale (0f, 0.2f).SetEase (Ease.InOutQuad).SetUpdate (true).OnComplete (EndHide);
    }

    public void ButtonShare()
    {
        Sharer.Instance.ShareScreenshot();
    }


    public void ButtonClose() {
        // A close request during a running transition is ignored, so a second Hide cannot start on
        // top of the first.
        if(ScreenManager.Instance.Animating == false)
            ScreenManager.Instance.Hide(this);
    }
}
