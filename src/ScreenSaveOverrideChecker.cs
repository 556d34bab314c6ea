/*
 * Shows a popup comparing a local save with a cloud save and passes the player's choice on to
 * whichever flow is listening. Call Set with both saves to fill the labels. Show resets the mask
 * and the content scale, then DOTween fades the mask in and scales the content up.
 * ScreenManager.Instance.Animating stays true until the scale tween's completion callback clears
 * it. Each button first asks ScreenManager to hide this screen. It then hands the decision to the
 * options screen if that screen is open, and to LoadingManager if not.
 */
using DG.Tweening;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenSaveOverrideChecker : MonoBehaviour, IScreen {

	public RectTransform contentScreen;
	public Image imageBlackMask;
    public TextMeshProUGUI textSaveDateLocal;
    public TextMeshProUGUI textCurrentWorldLocal;
    public TextMeshProUGUI textCurrentStageLocal;
    public TextMeshProUGUI textSaveDateCloud;
    public TextMeshProUGUI textCurrentWorldCloud;
    public TextMeshProUGUI textCurrentStageCloud;



    public void Show(float delay = 0f) {
		gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		AnimateOpen();
	}

	public void Hide() {
		AnimateHide();
	}

	public void Confirm() {
		
	}

	public void Back() {
		
	}

	void EndShow() {
		ScreenManager.Instance.Animating = false;
	}

	void EndHide() {
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive(false);
	}

	void AnimateOpen() {
		ScreenManager.Instance.Animating = true;
		// SetUpdate(true) runs the tween on unscaled time, so it still plays when Time.timeScale
		// is zero. Only this scale tween ends the Animating state, not the shorter fade.
		contentScreen.DOScale(1f, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(EndShow);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	void AnimateHide() {
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(EndHide);
	}


    public void Set(UserData localData, UserData cloudData)
    {
        textCurrentStageLocal.text = localData.stageId.ToString();
        textCurrentWorldLocal.text = localData.worldId.ToString();
        // The stored string is parsed with the current culture, so it must be in a form that
        // culture accepts. The output is an abbreviated month with a period, a two-digit day, the
        // year and a 24-hour time.
        textSaveDateLocal.text = System.DateTime.Parse(localData.lastSaveDate, CultureInfo.CurrentCulture).ToString("MMM. dd, yyyy HH:mm");

        textCurrentStageCloud.text = cloudData.stageId.ToString() ;
        textCurrentWorldCloud.text = cloudData.worldId.ToString();
        textSaveDateCloud.text = System.DateTime.Parse(cloudData.lastSaveDate, CultureInfo.CurrentCulture).ToString("MMM. dd, yyyy HH:mm");
    }

    public void ButtonKeepLocal()
    {
        ScreenManager.Instance.Hide(this);
        // If the options screen is open, the choice goes to it. In every other case LoadingManager
        // receives the choice.
        if(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenOptions))
        {
            ScreenManager.Instance.screenOptions.OnConfirmKeepLocalSave(true);
        }
        else
        {
            LoadingManager.Instance.OnConfirmKeepLocalSave();
        }
    }

    public void ButtonKeepCloud()
    {
        ScreenManager.Instance.Hide(this);

        // Uses the same routing as ButtonKeepLocal, but calls the override-local handlers of the
        // options screen and LoadingManager.
        if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenOptions))
        {
            ScreenManager.Instance.screenOptions.OnConfirmOverrideLocalSave();
        }
        else
        {
            LoadingManager.Instance.OnConfirmOverrideLocalSave();
        }
    }
}
