/*
 * A username entry dialog. Show fills the field with the account's current name and opens the
 * panel. CheckInputUsername and Confirm both allow only names of 2 to 14 characters. ButtonConfirm
 * sends the name to a server call that depends on whether the account has already signed up, and
 * CreateUsernameComplete closes the dialog. Closing turns input detection back on, and once the
 * hide animation ends it resets the player's animators and sets Time.timeScale back to 1.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScreenCreateUsername : MonoBehaviour, IScreen
{
    public Transform content;
    public Image imageBlackMask;
    public TMP_InputField inputUsername;
    public TextMeshProUGUI textUsernameLimit;
    public Button buttonConfirm;

    public void Show(float delay = 0f)
    {
        inputUsername.text = AccountManager.Instance.Username;

        buttonConfirm.interactable = true;
        buttonConfirm.interactable = false;

        gameObject.SetActive(true);
        AnimateOpen();
    }

    public void Hide()
    {
        InputManager.Instance.detectionEnabled = true;
        AnimateHide();
    }

    public void Confirm()
    {
        // Confirm uses the same 2 to 14 bounds as CheckInputUsername, so this route can't submit a
        // name the disabled button would refuse: "A" (1 character) and any 15-character name are
        // ignored.
        if (inputUsername.text.Length >= 2 && inputUsername.text.Length <= 14)
        {
            ButtonConfirm();
        }
    }

    public void Back()
    {
        // Back is ignored while a screen animation is running.
        if (!ScreenManager.Instance.Animating)
        {
            ButtonClose();
        }
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        gameObject.SetActive(false);

        GameManager.Instance.player.ResetAnimators();
        // Normal game speed is restored only after the close animation has finished; that
        // animation runs unscaled, so it plays even when time is stopped.
        Time.timeScale = 1f;
    }

    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0f);
        content.SetScale(0f);
        ScreenManager.Instance.Animating = true;


        content.DOScale(1f, 0.35f).SetUpdate(true).SetEase(Ease.OutBack).OnComplete(EndShow);
        imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;

        imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
        content.DOScale(0f, 0.2f).SetUpdate(true).SetEase(Ease.InBack).OnComplete(EndHide);
    }

    void EndAnimationHide()
    {
        gameObject.SetActive(false);
    }

    public void ButtonConfirm()
    {
        print(inputUsername.text);
        // A signed-up account goes to "CreateUsername" and any other account to "CreateUser"; both
        // pass the typed name as their only argument in an object array.
        if (AccountManager.Instance.AlreadySignup)
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("CreateUsername", new object[] { inputUsername.text });
        }
        else
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("CreateUser", new object[] { inputUsername.text });
        }
    }

    public void ButtonClose()
    {
        ScreenManager.Instance.Hide(this);
    }

    public void CreateUsernameComplete()
    {
        // This takes the same route as ButtonClose, so Hide and EndHide still re-enable input,
        // reset the animators and restore the time scale.
        ScreenManager.Instance.Hide(this);
    }

    public void CheckInputUsername()
    {
        // The warning is visible exactly when confirm is disabled: a 1-character name shows it and
        // disables the button, and a 2-character name hides it and enables the button.
        textUsernameLimit.enabled = inputUsername.text.Length < 2 || inputUsername.text.Length > 14;
        buttonConfirm.interactable = (inputUsername.text.Length >= 2 && inputUsername.text.Length <= 14);
    }
}
