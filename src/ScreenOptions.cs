/*
 * Runs the options screen opened over gameplay: Show pauses time, disables input detection and
 * hides the in-game screen, and the close animation's EndHide undoes all three and writes the
 * sliders back to the save. Sub-panels (language, game data, credits, promo code) open on top with
 * their own mask and are tracked in currentUponScreen, so Back closes a sub-panel first and the
 * whole screen only after that. Open and close animations set ScreenManager.Instance.Animating,
 * and the close and controls buttons ignore presses while it is true. The rest are button handlers
 * for account sign-in and sign-out, control scheme, graphics quality, support mail and a set of
 * debug tools that change saves, stages and inventory.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using VoxelBusters.NativePlugins;

public class ScreenOptions : MonoBehaviour, IScreen
{
    public Transform contentScreen;
    public Image imageBlackMask;
    public GameObject devButtons;
    public GameObject checkInvencible;

    /// <summary>
    /// The sub-panel now open over this screen, or null when none is open.
    /// </summary>
    Transform currentUponScreen;

    public GameObject buttonQuit;
    public Transform contentGameData;
    public Transform contentLanguage;
    public Transform contentCredits;
    public Transform contentPromocode;
    public RectTransform[] buttonsLanguage;
    public RectTransform cursorSelectedLanguage;
    public Image imageBlackMaskUponScreens;
    public Slider sliderSound;
    public Slider sliderMusic;
    public GameObject buttonPlayServicesConnect;
    public GameObject buttonPlayServicesDisconnect;
    public TextMeshProUGUI textUsername;
    public TextMeshProUGUI textUserId;
    public TextMeshProUGUI textGameVersion;
    public VirtualGamepadEnabler virtualGamepadEnabler;
    /// <summary>
    /// Counts taps on the dev-mode trigger; it is reset to zero on every Show.
    /// </summary>
    int qtyClicks;

    public GameObject contentLevelSelector;
    public TextMeshProUGUI textLevel;
    public TMP_InputField inputPerspectiveCameraAngle;
    public GameObject contentInputPasswordDevMode;
    public TMP_InputField inputPasswordDevMode;
    public GameObject devActivate;
    /// <summary>
    /// Position in the first world's stage list for the jump-to-level tool; it persists between
    /// openings.
    /// </summary>
    int indexLevel;
    int qtyClickDevMode;
    public Toggle toggleVirtualGamepad;
    public Toggle togglePerspective;
    public Toggle togglePerspective2;
    public TMP_InputField inputPromocodeId;
    /// <summary>
    /// Quality level indexes passed to QualitySettings by the three quality buttons.
    /// </summary>
    public int indexLow;
    public int indexMedium;
    public int indexHigh;

    void Start()
    {
        devButtons.SetActive(false);
        devActivate.SetActive(false);
        contentInputPasswordDevMode.SetActive(false);
        checkInvencible.SetActive(false);
        imageBlackMaskUponScreens.enabled = false;
        // Alpha starts at 0 so the first sub-panel fade goes from transparent to opaque.
        imageBlackMaskUponScreens.SetAlpha(0);
    }

    // Screen manager implementation
    #region SCREEN_MANAGER

    public void Show(float delay = 0)
    {
        // Volumes are loaded from the save on each show; slider moves apply live but are only
        // written back in EndHide.
        sliderMusic.value = SaveManager.Instance.MusicVolume;
        sliderSound.value = SaveManager.Instance.SoundVolume;
        InputManager.Instance.detectionEnabled = false;
        qtyClickDevMode = 0;
        // Pauses gameplay; every tween on this screen uses SetUpdate(true) so it still runs on
        // unscaled time.
        Time.timeScale = 0;

        this.gameObject.SetActive(true);
        AnimateOpen();

        ScreenManager.Instance.screenIngame.SetVisible(false);
    }

    public void Hide()
    {
        // Input comes back at once, but time stays paused until the close animation reaches
        // EndHide.
        InputManager.Instance.detectionEnabled = true;

        AnimateHide();
    }

    public void Confirm()
    {

    }

    public void Back()
    {
        if (currentUponScreen != null)
        {
            ButtonCloseUponScreen();
        }
        else
        {
            ButtonClose();
        }
    }

    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }
    /// <summary>
    /// Runs when the close tween ends: unpauses time, stores both slider values and shows the
    /// in-game screen again.
    /// </summary>
    void EndHide()
    {
        ScreenManager.Instance.Animating = false;
        this.gameObject.SetActive(false);
        Time.timeScale = 1;
        SaveManager.Instance.MusicVolume = sliderMusic.value;
        SaveManager.Instance.SoundVolume = sliderSound.value;

        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0);
        contentScreen.SetScale(0);
        ScreenManager.Instance.Animating = true;
        contentScreen.DOScale(1, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
        imageBlackMask.DOFade(1, 0.2f).SetUpdate(true);
    }
    void AnimateHide()
    {
        // The dev buttons shrink and deactivate, so they are hidden the next time the screen
        // opens.
        devButtons.transform.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(() =>
        {
            devButtons.SetActive(false);
        });
        ScreenManager.Instance.Animating = true;
        imageBlackMask.DOFade(0, 0.2f).SetUpdate(true);
        contentScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(EndHide);
    }

    #endregion

    public void ButtonClose()
    {
        if (!ScreenManager.Instance.Animating)
            ScreenManager.Instance.Hide(this, true);
    }

    /// <summary>
    /// Each press adds 100 coins and 50 gems.
    /// </summary>
    public void ButtonMoneyHack()
    {
        SaveManager.Instance.Coins += 100;
        SaveManager.Instance.Gems += 50;
    }

    public void ButtonReset()
    {
        ScreenManager.Instance.Hide(this);
        LocationManager.Instance.ResetStage();
    }

    public void ButtonCompleteStage()
    {
        // Only acts when the current location is a stage; elsewhere the press does nothing.
        if (LocationManager.Instance.currentLocation.type == Location.Type.Stage)
        {
            ScreenManager.Instance.Hide(this);
            LocationManager.Instance.currentStage.completed = false;
            LocationManager.Instance.EndStage();
        }
    }

    public void ButtonResetProgress()
    {
        // Time must be unpaused here because the scene reload at index 0 skips EndHide.
        Time.timeScale = 1;
        SaveManager.Instance.EraseSave();
        Application.LoadLevel(0);
    }

    public void ButtonMakePlayerInvencible()
    {
        GameManager.Instance.player.ToggleInvencible();
        // The check mark mirrors the player's flag after the toggle.
        checkInvencible.SetActive(GameManager.Instance.player.invencible);
    }

    public void ButtonLockJoystick()
    {
        InputManager.Instance.joystickSwipe.lockJoystick = !InputManager.Instance.joystickSwipe.lockJoystick;
        ScreenManager.Instance.Hide(this);
    }

    public void ButtonShowJoystick()
    {
        // Each press flips both joystick sprites, so pressing twice restores the original
        // visibility.
        InputManager.Instance.joystickSwipe.spriteBackground.enabled = !InputManager.Instance.joystickSwipe.spriteBackground.enabled;
        InputManager.Instance.joystickSwipe.spriteCenter.enabled = !InputManager.Instance.joystickSwipe.spriteCenter.enabled;
        ScreenManager.Instance.Hide(this);
    }

    public void ButtonSetLanguage(string languageName)
    {
        SaveManager.Instance.ChangeLanguage(languageName);
        SetLanguage(languageName);
        ButtonCloseUponScreen();
    }

    /// <summary>
    /// Maps the language name to its button: Portuguese gives 1, Spanish gives 2, any other name
    /// gives 0. For example, "Spanish" moves the cursor onto buttonsLanguage[2], so the array needs
    /// at least three entries in that order.
    /// </summary>
    void SetLanguage(string languageName)
    {
        int index = 0;

        switch (languageName)
        {
            case ("Portuguese"):
                index = 1;
                break;

            case ("Spanish"):
                index = 2;
                break;
        }

        cursorSelectedLanguage.anchoredPosition = buttonsLanguage[index].anchoredPosition;
    }

    public void ButtonLanguage()
    {
        SetLanguage(Localization.language);
        OpenUponScreen(contentLanguage);
    }

    public void ButtonGameData()
    {
        RefreshGameData();
        // The version label shows "v" followed by the version string.
        textGameVersion.text = "v" + GameVersion.GetVersion();
        OpenUponScreen(contentGameData);
    }

    public void ButtonPromocode()
    {
        OpenUponScreen(contentPromocode);
    }
    
    public void RefreshGameData()
    {
        textUsername.text = AccountManager.Instance.Username;
        textUserId.text = AccountManager.Instance.UserIdBase36;
    }

    public void ButtonPlayServicesConnect()
    {
        // Sign-in is allowed only with no current location or in the town; anywhere else a popup
        // explains and nothing else happens.
        if (LocationManager.Instance.currentLocation != null && LocationManager.Instance.currentLocation.type != Location.Type.Town)
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "FeatureAvailableInTown");
            return;
        }
        
        // Authentication is asynchronous: on success the signed-in flag is saved and a server sync
        // is requested by name through the internet check.
        NPBinding.GameServices.LocalUser.Authenticate((bool _success, string _error) => {
            if (_success)
            {
                print("Sign-In Successfully");
                SaveManager.Instance.GameServicesSignedIn = true;
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("SyncAccountOnServer");
            }
            else
            {
                Debug.Log("Sign-In Failed with error " + _error);
            }
        });
    }

    public void SetGooglePlayButtons(bool connected)
    {
        // Exactly one of the two buttons is visible: connect when signed out, disconnect when
        // signed in.
        buttonPlayServicesConnect.SetActive(!connected);
        buttonPlayServicesDisconnect.SetActive(connected);
    }

    public void OnCompleteSyncAccountOnServer()
    {
        print("Sync completed.");
        SetGooglePlayButtons(true);
        AccountManager.Instance.TrySaveGameOnServer();
    }

    /// <summary>
    /// Ends the welcome pack, parses the server data, replaces the local save with it, then shows a
    /// popup whose OK calls ButtonOkAfterLoadSave on this object.
    /// </summary>
    public void OnConfirmOverrideLocalSave()
    {
        SaveManager.Instance.SetWelcomePackEnd();
        AccountManager.Instance.ParseDataFromServer();
        SaveManager.Instance.LoadGameFromServer(AccountManager.Instance.currentUserDataOnServer);
        ScreenPopup.Instance.ShowPopupOk(this.gameObject,"Message", "GameServicesConnected", "ButtonOkAfterLoadSave");
        print("CONFIRM OVERRIDE");
    }

    /// <summary>
    /// Keeps the local save and pushes it to the server; the confirmation popup appears only when
    /// connected is true.
    /// </summary>
    public void OnConfirmKeepLocalSave(bool connected)
    {
        print("CANCEL OVERRIDE");
        AccountManager.Instance.TrySaveGameOnServer();
        
        if (connected)
            ScreenPopup.Instance.ShowPopupOk(this.gameObject, "Message", "GameServicesConnected", "ButtonOkAfterLoadSave");
    }

    public void ButtonOkAfterLoadSave()
    {
        ButtonCloseUponScreen();
    }

    public void ButtonPlayServicesDisconnect()
    {
        // Sign-out is asynchronous; on success the flag is cleared and the connect button comes
        // back, otherwise an error popup is shown.
        NPBinding.GameServices.LocalUser.SignOut((bool _success, string _error) => {
            if (_success)
            {
                Debug.Log("Local user is signed out successfully!");
                SaveManager.Instance.GameServicesSignedIn = false;
                buttonPlayServicesConnect.SetActive(true);
                buttonPlayServicesDisconnect.SetActive(false);
                ScreenPopup.Instance.ShowPopupOk("Message", "GameServicesDisconnected");
            }
            else
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "DisconnectError");
                Debug.Log("Request to signout local user failed.");
                Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
            }
        });
    }

    public void ButtonCredits()
    {
        OpenUponScreen(contentCredits);
    }

    public void ButtonFacebook()
    {
        Application.OpenURL("http://fb.com/FennoTix");
    }

    public void ButtonTiwtter()
    {
        Application.OpenURL("http://twitter.com/FennoTix");
    }

    public void ButtonSupport()
    {
        EmailUs();
    }

    public void RestorePurchases()
    {
    }

    /// <summary>
    /// The promo code panel opens from the game data panel: the panel open now shrinks first and
    /// the promo panel takes its place.
    /// </summary>
    void OpenUponScreen(Transform screenTransform)
    {
        if (screenTransform == contentPromocode)
        {
            currentUponScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad);
        }

        currentUponScreen = screenTransform;
        // Every sub-panel starts at zero scale and grows to full size, with the shared mask fading
        // in behind it.
        screenTransform.SetScale(0);

        imageBlackMaskUponScreens.enabled = true;
        currentUponScreen.gameObject.SetActive(true);

        currentUponScreen.DOScale(1, 0.35f).SetUpdate(true).SetEase(Ease.OutBack);
        imageBlackMaskUponScreens.DOFade(1, 0.2f).SetUpdate(true);
    }

    public void ButtonCloseUponScreen()
    {
        // Closing the promo code panel returns to game data: it shrinks, and the game data panel
        // grows back while the mask stays up.
        if (currentUponScreen == contentPromocode)
        {
            currentUponScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad);
            currentUponScreen = contentGameData;

            currentUponScreen.DOScale(1, 0.35f).SetUpdate(true).SetEase(Ease.OutBack);
        }
        else
        {
            // Any other panel shrinks while the mask fades, and the mask is disabled once the
            // shrink ends.
            imageBlackMaskUponScreens.DOFade(0, 0.2f).SetUpdate(true);
            currentUponScreen.DOScale(0, 0.2f).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(() =>
            {
                imageBlackMaskUponScreens.enabled = false;
            });
            // Cleared at once, so the next Back closes the whole screen even while the shrink is
            // still running.
            currentUponScreen = null;
        }  
    }

    public void ButtonExitGame()
    {
        // A yes/no popup; yes calls ConfirmQuit on this object.
        ScreenPopup.Instance.ShowPopupYesNo(this.gameObject, "Message", "AskQuitGame", "ConfirmQuit");
    }

    public void ConfirmQuit()
    {
        Application.Quit();
    }

    public void OnSliderSoundChange()
    {
        // Applies the sound volume to both audio systems at once.
        DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel = sliderSound.value;
        NGUITools.soundVolume = sliderSound.value;
    }
    
    public void OnSliderMusicChange()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = sliderMusic.value;
    }

    public void ButtonInvertOrientation()
    {
        Screen.orientation = ScreenOrientation.PortraitUpsideDown;
    }

    public void ButtonBoss()
    {
        LocationManager.Instance.currentPlayingStageId = 17;
    }

    public void ButtonJumpToLevel()
    {
        // The jump-to-level tool only lists stages of the first world (worldStages[0]).
        textLevel.text = LocationManager.Instance.worldStages[0][indexLevel].name;
        contentLevelSelector.SetActive(true);
    }

    public void ButtonCloseJumpToLevel()
    {
        contentLevelSelector.SetActive(false);
    }

    public void ButtonConfirmJumpToLevel()
    {
        contentLevelSelector.SetActive(false);
        ScreenManager.Instance.Hide(this);
        LocationManager.Instance.LoadSpecificLevel(indexLevel);
    }

    public void ButtonNextLevel()
    {
        // Clamped so the index stays in range: with 10 stages, index 9 plus 1 stays at 9.
        indexLevel = Mathf.Clamp(indexLevel + 1, 0, LocationManager.Instance.worldStages[0].Length - 1);
        textLevel.text = LocationManager.Instance.worldStages[0][indexLevel].name;
    }

    public void ButtonPreviousLevel()
    {
        // Clamped at the bottom: index 0 minus 1 stays at 0.
        indexLevel = Mathf.Clamp(indexLevel - 1, 0, LocationManager.Instance.worldStages[0].Length - 1);
        textLevel.text = LocationManager.Instance.worldStages[0][indexLevel].name;
    }

    public void TryActivateDevMode()
    {
        qtyClickDevMode++;
        // The seventh tap (count above 6) resets the count and shows the password field, but only
        // while the stored DevMode value is 0, which is also what GetInt returns when the key is
        // missing.
        if (qtyClickDevMode > 6)
        {
            qtyClickDevMode = 0;
            if (PlayerPrefs.GetInt("DevMode") == 0)
                contentInputPasswordDevMode.SetActive(true);
        }
    }

    public void OnValueChangeInputDevMode()
    {
        
    }

    public void ButtonCloseDevMode()
    {
        // Stores 0 so dev mode is off, and hides the dev buttons.
        PlayerPrefs.SetInt("DevMode", 0);
        devButtons.SetActive(false);
    }

    public void ToggleVirtualGamepad()
    {
        // On means landscape-left orientation, off means portrait.
        if (toggleVirtualGamepad.isOn)
            virtualGamepadEnabler.ChangeOrientation(ScreenOrientation.LandscapeLeft);
        else
            virtualGamepadEnabler.ChangeOrientation(ScreenOrientation.Portrait);
    }

    public void TogglePerspectiveCamera()
    {
        // An empty angle field falls back to 10; text that is not a whole number makes int.Parse
        // throw. TogglePerspectiveCamera2 reads the same field.
        CameraController.Instance.perspectiveAngle = string.IsNullOrEmpty(inputPerspectiveCameraAngle.text) ? 10 : int.Parse(inputPerspectiveCameraAngle.text);     
        CameraController.Instance.SetCameraMode(togglePerspective.isOn);
        ScreenManager.Instance.Hide(this);
    }

    public void TogglePerspectiveCamera2()
    {
        CameraController.Instance.perspectiveAngle = string.IsNullOrEmpty(inputPerspectiveCameraAngle.text) ? 10 : int.Parse(inputPerspectiveCameraAngle.text);    
        CameraController.Instance.SetCameraMode(togglePerspective2.isOn);
        ScreenManager.Instance.Hide(this);
    }

    public void EmailUs()
    {
        string email = "support@fennotix.com";
        string subject = MyEscapeURL("Support Hoppia Tale");
        // The body adds device model, OS, game version and the user ID after a separator line, so
        // support requests carry this data.
        string body = MyEscapeURL("\n\n\n\n________\n\nPlease Do Not Modify This\n\nDevice Model: " + SystemInfo.deviceModel + "\n\nOS: " + SystemInfo.operatingSystem + "\n\nGameVersion: " + GameVersion.GetVersion() + "\n\nUser ID: " + AccountManager.Instance.UserIdBase36 + "\n\n________");
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    private string MyEscapeURL(string url)
    {
        // EscapeURL turns spaces into '+', and mail clients show '+' as-is in mailto links, so it
        // becomes %20. For example "a b" gives "a+b", then "a%20b". A literal '+' is already
        // encoded as %2B, so it is not affected.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    public void ButtonControls()
    {
        // Opens the controls screen on top of this one, only when no screen animation is running.
        if (!ScreenManager.Instance.Animating)
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenControls, 0, true);
    }

    public void ButtonControlSwipe()
    {
        ScreenManager.Instance.Hide(this);
        // Swipe mode turns alternative control off and hides both on-screen pads.
        InputManager.Instance.alternativeControlMode = false;
        InputManager.Instance.joystickArrows.gameObject.SetActive(false);
        InputManager.Instance.joystickDpad.gameObject.SetActive(false);
    }

    public void ButtonControlArrow()
    {
        ScreenManager.Instance.Hide(this);
        // Arrow and d-pad modes both turn alternative control on and show only their own pad.
        InputManager.Instance.alternativeControlMode = true;
        InputManager.Instance.joystickArrows.gameObject.SetActive(true);
        InputManager.Instance.joystickDpad.gameObject.SetActive(false);
    }

    public void ButtonControlDpad()
    {
        ScreenManager.Instance.Hide(this);
        InputManager.Instance.alternativeControlMode = true;
        InputManager.Instance.joystickArrows.gameObject.SetActive(false);
        InputManager.Instance.joystickDpad.gameObject.SetActive(true);
    }

    public void ButtonConfirmSearchPromocode()
    {
        // Empty input is ignored; the code is sent in upper case.
        if (inputPromocodeId.text.Length > 0)
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetPromocode", inputPromocodeId.text.ToUpper());
    }

    public void ButtonTestAds()
    {
        ShowMediationTestSuite();
    }
    
   void ShowMediationTestSuite() {
    }

    public void ButtonQualityLow()
    {
        ScreenManager.Instance.Hide(this);
        // The true argument applies the costly quality changes as well.
        UnityEngine.QualitySettings.SetQualityLevel(
                        this.indexLow, true);
    }

    public void ButtonQualityMedium()
    {
        ScreenManager.Instance.Hide(this);
        UnityEngine.QualitySettings.SetQualityLevel(
                        this.indexMedium, true);
    }

    public void ButtonQualityHigh()
    {
        ScreenManager.Instance.Hide(this);
        UnityEngine.QualitySettings.SetQualityLevel(
                        this.indexHigh, true);
    }

    public void ButtonTest()
    {
        // Adds two dungeon tickets.
        DungeonTicketSystem.Instance.AddTicket(2);
    }

    public void ButtonTest2()
    {
        // Adds accessories 1 to 5 (5 twice) and mounts 1 to 5 to the inventory.
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, 1));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, 2));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, 3));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, 4));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, 5));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, 5));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Mount, 1));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Mount, 2));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Mount, 3));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Mount, 4));
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Mount, 5));
    }
    
    public void ButtonRestorePurchases()
    {
        InAppPurchaseManager.Instance.RestorePurchases();
    }
}
