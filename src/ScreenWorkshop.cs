/*
 * Drives the workshop menu for user-made stages: a main page, a hub of stage-list buttons, five
 * stage lists (my, newest, top, recent played, discover results), a discover filter page and a
 * search-by-id popup. Buttons either ask the server for data by passing a method name to
 * InternetChecker or, when a list's loaded flag is set, reopen the containers already built. Each
 * Create...List method takes a list of stage data, returns the old pooled containers, spawns one
 * per stage, starts the thumbnail queue and then runs its Show...Screen coroutine in its
 * instantiating mode. The field currentScreen is the shared state: it decides the title, the back
 * target, which request Refresh sends and which list Show refreshes. Most moves between
 * sub-screens scale the content to 0 over 0.2 s, swap the active objects and scale it back up.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenWorkshop : MonoBehaviour, IScreen
{
    /// <summary>
    /// The active sub-screen; it is compared by reference in Show and HandleBackScreen but by
    /// GameObject name in SetTitle and ButtonRefresh, so those object names must match the strings
    /// there.
    /// </summary>
    public GameObject currentScreen;
    /// <summary>
    /// Scaled between 0 and 1 for every open, close and sub-screen transition.
    /// </summary>
    public Transform content;
    public Image imageBlackMask;
    public TextMeshProUGUI textTitle;

    [Header("Main screen")]
    public GameObject contentMain;
    public GameObject contentStagesList;
    public GameObject contentChallenge;

    public TextMeshProUGUI textTimeRemainingToRefill;

    public TextMeshProUGUI textRewardRandomStage;
    public TextMeshProUGUI textRewardDiscoverStage;
    public TextMeshProUGUI textRewardNewestStage;
    public TextMeshProUGUI textRewardTopStage;
    public TextMeshProUGUI textRewardRecentPlayedStage;
    /// <summary>
    /// Indexed by position: RefreshBadges passes each button its index and whether that index is
    /// unlocked.
    /// </summary>
    public ButtonBadgeInfo[] buttonsBadges;
    public ContainerBadgeInfo containerBadgeInfo;

    [Header("Stage List screen")]
    public GameObject contentMainStagesList;
    public GameObject contentMyStages;
    public GameObject contentNewestStages;
    public GameObject contentRecentPlayedStages;
    public GameObject contentTopStages;
    public GameObject contentDiscoverStagesResults;
    public GameObject contentDiscoverStages;
    public Transform contentSearchStage;
    /// <summary>
    /// Activated when the search popup opens and deactivated once its close tween finishes;
    /// contentSearchStage inside it is what gets scaled.
    /// </summary>
    public GameObject parentSearchStage;
    public Image imageBlackMaskSearch;
    public GameObject contentNoStagesCreated;
    public CanvasGroup buttonRefresh;

    [Header("Lists Objects")]
    public ContainerWorkshopStageInfo prefabContainerWorkshopStageInfo;
    /// <summary>
    /// One parent per list; spawned containers go under these and RefreshContainers scans them.
    /// </summary>
    public Transform parentMyStagesItems;
    public Transform parentNewestStagesItems;
    public Transform parentRecentPlayedStagesItems;
    public Transform parentTopStagesItems;
    public Transform parentDiscoverStagesItems;

    /// <summary>
    /// Each list is put back at its top after it is shown.
    /// </summary>
    public ScrollRect scrollRectMyStages;
    public ScrollRect scrollRectNewestStages;
    public ScrollRect scrollRectTopStages;
    public ScrollRect scrollRectRecentPlayedStages;
    public ScrollRect scrollRectDiscoverStages;

    /// <summary>
    /// Its value indexes both selectedWorldDropdownTopStages and WorkshopManager.allTopStages; the
    /// last option is the test room.
    /// </summary>
    public TMP_Dropdown dropdownTopStagesWorlds;
    /// <summary>
    /// Front images cover a list while its freshly spawned containers appear, then fade out.
    /// </summary>
    public Image imageTopStagesFront;
    public Image imageNewestStagesFront;
    public Image imageMyStagesFront;
    public Image imageDiscoverStagesFront;
    public Image imageRecentPlayedStagesFront;

    /// <summary>
    /// Set true by the matching Create...List; once true, the list's button reopens the existing
    /// containers instead of asking the server.
    /// </summary>
    private bool newestStagesLoaded;
    private bool myStagesLoaded;
    private bool topStagesLoaded;
    private bool discoverStagesLoaded;
    private bool recentPlayedStagesLoaded;

    /// <summary>
    /// ButtonChangePlace keeps this within -1 .. themes.Count-1.
    /// </summary>
    private int themeIndex = -1; // -1 means the user wants any location
    /// <summary>
    /// ButtonChangeDifficulty keeps this within 1..3.
    /// </summary>
    private int difficultyIndex = 2; // 1 = easy, 2 = medium, 3 = hard

    public TMP_InputField inputStageId;

    private bool filterChanged = false;

    public Toggle togglePuzzle;
    public Toggle toggleFun;
    public Toggle toggleNoEnemies;

    public TextMeshProUGUI textDifficulty;
    public TextMeshProUGUI textPlace;

    /// <summary>
    /// Starts true, is set true again by ButtonClose and is cleared by Show after ResetScreen, so
    /// only the first Show after a close returns to the main page.
    /// </summary>
    private bool resetScreen = true; // flag is true if the screen must be cleared

    /// <summary>
    /// One list per stage list, so rebuilding one list never recycles another list's containers.
    /// </summary>
    private List<ContainerWorkshopStageInfo> newestStagesContainers = new List<ContainerWorkshopStageInfo>();
    private List<ContainerWorkshopStageInfo> topStagesContainers = new List<ContainerWorkshopStageInfo>();
    private List<ContainerWorkshopStageInfo> myStagesContainers = new List<ContainerWorkshopStageInfo>();
    private List<ContainerWorkshopStageInfo> discoverStagesContainers = new List<ContainerWorkshopStageInfo>();
    private List<ContainerWorkshopStageInfo> recentPlayedStagesContainers = new List<ContainerWorkshopStageInfo>();
    /// <summary>
    /// Minimum gap in seconds between list rebuilds enforced by ButtonRefresh.
    /// </summary>
    private int secondsToRefresh = 5;
    /// <summary>
    /// Whole seconds of Time.time at the last list build, truncated by the int cast.
    /// </summary>
    private int timeRefreshed;
    /// <summary>
    /// Selected top-stages world; when it equals the last dropdown index it marks the test room,
    /// sent to the server as a second boolean argument.
    /// </summary>
    private int selectedWorldDropdownTopStages;

    #region CONSTRUCTORS
    /// <summary>
    /// Must run before lists are built: it creates the container pool and fills the world dropdown.
    /// </summary>
    public void InitObjects()
    {
        // Create pool for object pooler inside the script
        prefabContainerWorkshopStageInfo.CreatePool(30);

        // Create the options of worlds of the top stages
        List<string> options = new List<string>();
        // Clearing first keeps a repeated call from doubling the options.
        dropdownTopStagesWorlds.ClearOptions();
        // Runs worldStages.Count-1 times: with 5 world entries this adds WorldName0..WorldName3,
        // and TestRoom below becomes option 4, giving 5 options in total.
        for(int i = 0; i < LocationManager.Instance.worldStages.Count-1; i++)
        {
            options.Add(Localization.Get("WorldName" + i).ToUpper());
        }
        options.Add(Localization.Get("TestRoom").ToUpper());

        dropdownTopStagesWorlds.AddOptions(options);

    }
    /// <summary>
    /// Each reward label reads a fixed index of WorkshopManager.rewards (1, 2, 3, 4 and 6), so that
    /// array needs at least seven entries.
    /// </summary>
    void Start()
    {
        textRewardNewestStage.text = WorkshopManager.rewards[1].qtyCoins.ToString();
        textRewardRandomStage.text = WorkshopManager.rewards[2].qtyCoins.ToString();
        textRewardTopStage.text = WorkshopManager.rewards[3].qtyCoins.ToString();
        textRewardDiscoverStage.text = WorkshopManager.rewards[4].qtyCoins.ToString();
        textRewardRecentPlayedStage.text = WorkshopManager.rewards[6].qtyCoins.ToString();

        // Zero x and y scale keeps the badge info invisible while its GameObject is active.
        containerBadgeInfo.transform.localScale = new Vector3(0, 0, 1);
        containerBadgeInfo.gameObject.SetActive(true);

    }

    /// <summary>
    /// GetComponentsInChildren is called without includeInactive, so only active containers under
    /// parent get RefreshInfo.
    /// </summary>
    void RefreshContainers(Transform parent)
    {
        // Refresh current list
        ContainerWorkshopStageInfo[] containers = parent.GetComponentsInChildren<ContainerWorkshopStageInfo>();
        foreach (ContainerWorkshopStageInfo container in containers)
        {
            container.RefreshInfo();
        }
    }

    #endregion

    #region SHOW / HIDE
    /// <summary>
    /// Show the screen
    /// </summary>
    public void Show(float delay = 0)
    {
        // Activated here and deactivated again in ButtonClose.
        WorkshopManager.Instance.gameObject.SetActive(true);

        // Reset screen variables
        if (resetScreen)
        {
            // ResetScreen sets currentScreen to contentMain, so none of the list branches below
            // match on this path.
            ResetScreen();
            LocationManager.Instance.SetLastPosition();
            resetScreen = false;
        }

        // When the screen reopens without a reset, the list left open keeps its containers and
        // only their info is re-read.
        if (currentScreen == contentMyStages)
        {
            RefreshContainers(parentMyStagesItems);
        }
        else if(currentScreen == contentNewestStages)
        {
            RefreshContainers(parentNewestStagesItems);
        }
        else if(currentScreen == contentTopStages)
        {
            RefreshContainers(parentTopStagesItems);
        }
        else if(currentScreen == contentDiscoverStagesResults)
        {
            RefreshContainers(parentDiscoverStagesItems);
        }
        else if(currentScreen == contentRecentPlayedStages)
        {
            RefreshContainers(parentRecentPlayedStagesItems);
        }

        // Input detection stays off while the screen is open; ButtonClose turns it back on only
        // when the current location is the town.
        InputManager.Instance.releasedTouch = true;
        InputManager.Instance.detectionEnabled = false;

        // Hidden here and shown again in EndHide.
        ScreenManager.Instance.screenIngame.SetVisible(false);

        // AnimateOpen activates currentScreen, which the title lookup below relies on.
        AnimateOpen();
        SetTitle();

        RefreshBadges();
    }

    public void RefreshBadges()
    {
        // Unlocked workshop uses 99 so every badge index passes i <= level; otherwise a content
        // level of 2 unlocks badges 0, 1 and 2 and locks the rest.
        int currentContentLevel = WorkshopManager.Instance.workshopIsUnlocked ? 99 : WorkshopManager.Instance.CurrentWorkshopContentLevel();

        for (int i = 0; i < buttonsBadges.Length; i++)
        {
            buttonsBadges[i].Set(i, i <= currentContentLevel);
        }
    }

    /// <summary>
    /// Picks the title from currentScreen's GameObject name; a name not listed leaves the previous
    /// title in place.
    /// </summary>
    void SetTitle()
    {
        bool isList0 = false;

        switch (currentScreen.name)
        {
            case "Content Main":
                textTitle.text = Localization.Get("Workshop");
                break;

            case "Discover":
                textTitle.text = Localization.Get("Discover");
                break;

            case "Discover Results":
                textTitle.text = Localization.Get("Discover");
                break;

            case "Content Stages":
                textTitle.text = Localization.Get("Stages");
                break;

            case "My Stages":
                isList0 = true;
                textTitle.text = Localization.Get("MyStages");
                break;

            case "Newest Stages":
                isList0 = true;
                textTitle.text = Localization.Get("NewestStages");
                break;

            case "Recent Played Stages":
                isList0 = true;
                textTitle.text = Localization.Get("RecentPlayedStages");
                break;

            case "Top Stages":
                isList0 = true;
                textTitle.text = Localization.Get("TopStages");
                break;
        }
    }

    /// <summary>
    /// Only starts the close tween; deactivation happens in EndHide when it completes.
    /// </summary>
    public void Hide()
    {
        AnimateHide();
    }

    public void Confirm()
    {

    }

    /// <summary>
    /// Ignored while ScreenManager.Animating is true, which lasts from AnimateOpen or AnimateHide
    /// until EndShow or EndHide.
    /// </summary>
    public void Back()
    {
        if (!ScreenManager.Instance.Animating)
        {
            ButtonBack();
        }
    }

    /// <summary>
    /// Runs when the 0.35 s open scale finishes.
    /// </summary>
    void EndShow()
    {
        ScreenManager.Instance.Animating = false;
    }

    /// <summary>
    /// currentScreen is deactivated but kept assigned, so a later Show without a reset reopens the
    /// same sub-screen.
    /// </summary>
    void EndHide()
    {
        // Animation is complete
        ScreenManager.Instance.Animating = false;

        gameObject.SetActive(false);
        currentScreen.SetActive(false);

        // Because the ingame screen must not be visible in this screen
        ScreenManager.Instance.screenIngame.SetVisible(true);
    }

    /// <summary>
    /// Alpha and scale are zeroed before activation so the screen does not appear at full size for
    /// a frame.
    /// </summary>
    void AnimateOpen()
    {
        imageBlackMask.SetAlpha(0);
        content.SetScale(0);

        gameObject.SetActive(true);
        currentScreen.SetActive(true);

        ScreenManager.Instance.Animating = true;

        // Ease.OutBack overshoots past 1 before settling.
        content.DOScale(1, 0.35f).SetEase(Ease.OutBack).OnComplete(EndShow);

        imageBlackMask.DOFade(1, 0.2f);

        // Tickets and money stay shown while the screen is open; ButtonClose and
        // ConfirmCreateWorkshopStage hide both.
        ScreenManager.Instance.screenInfoAboveUI.ShowWorkshopTickets(false, false);
        ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
    }

    void AnimateHide()
    {
        ScreenManager.Instance.Animating = true;

        // SetUpdate(true) makes the tween use unscaled time, so the close still completes when
        // Time.timeScale is 0.
        content.DOScale(0, 0.2f).SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(EndHide);

        imageBlackMask.DOFade(0, 0.2f);
    }
    /// <summary>
    /// Deactivates the old currentScreen before reassigning it, so whatever sub-screen was left
    /// open gets hidden.
    /// </summary>
    public void ResetScreen()
    {
        // Disable all content in the main and stages list because they load dynamically for each user Workshop
        currentScreen.SetActive(false);
        contentStagesList.SetActive(false);
        contentNoStagesCreated.SetActive(false);
        contentMyStages.SetActive(false);
        contentRecentPlayedStages.SetActive(false);

        // Enable main content of the stages list
        contentMainStagesList.SetActive(true);

        // contentMain is not activated here; AnimateOpen activates currentScreen afterwards.
        currentScreen = (contentMain);
    }
    #endregion

    #region BUTTON MAIN SCREEN
    public void ButtonCreateStage()
    {
        // The server method is chosen by name through InternetChecker;
        // ButtonCreateInMyStagesScreen sends the same request.
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("CanCreateWorkshopStage");
    }

    public void ButtonStagesList()
    {
        // currentScreen changes at once while the visible swap waits for the 0.2 s close in
        // OpenStagesList.
        currentScreen = contentStagesList;
        StartCoroutine(OpenStagesList());
    }

    /// <summary>
    /// Same transition pattern as the other sub-screen moves: scale to 0 in 0.2 s, wait that long,
    /// swap objects, scale to 1 after 0.05 s.
    /// </summary>
    IEnumerator OpenStagesList()
    {
        // Close animation
        content.DOScale(0, 0.2f);
        yield return new WaitForSeconds(0.2f);

        contentMain.SetActive(false);

        // Enable main content containing the stage list buttons
        contentMainStagesList.SetActive(true);

        contentStagesList.SetActive(true);

        // Open animation
        content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
    }

    public void ButtonChallenge()
    {
        ScreenPopup.Instance.ShowPopupOk("Message", "ComingSoon");
    }
    #endregion

    #region BUTTON STAGES SCREEN
    /// <summary>
    /// Three paths: reopen built containers, build from stage data already held in
    /// WorkshopManager.myStages without a request, or ask the server when that list is empty.
    /// </summary>
    public void ButtonMyStages()
    {
        if (!myStagesLoaded)
        {
            if (WorkshopManager.Instance.myStages.Count > 0)
            {
                ScreenManager.Instance.screenWorkshop.CreateMyStagesList(WorkshopManager.Instance.myStages);
            }
            else
            {
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetMyStages");

            }
        }
        else
        {
            ShowMyStages();

        }
    }

    /// <summary>
    /// Reopens My Stages with the plain transition and no rebuild.
    /// </summary>
    public void ShowMyStages()
    {
        StartCoroutine(ShowMyStagesScreen());

    }

    public void ButtonCreateInMyStagesScreen()
    {
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("CanCreateWorkshopStage");
    }

    public void ConfirmCreateWorkshopStage()
    {
        // Started on LocationManager, so the coroutine keeps running even after this screen's
        // GameObject is deactivated.
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToWorkshopCreateMode());
        ScreenManager.Instance.screenInfoAboveUI.HideWorkshopTickets();
        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
    }

    /// <summary>
    /// No local-data path here: either request from the server or reopen the built list.
    /// </summary>
    public void ButtonNewestStages()
    {
        if (!newestStagesLoaded)
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetNewestStages");
        }
        else
        {
            StartCoroutine(ShowNewestStagesScreen());
        }
    }

    public void ButtonRecentPlayedStages()
    {
        // Saved ids are checked first, so with none saved a popup appears and no request is sent.
        if (SaveManager.Instance.recentPlayedStagesIds.Count == 0)
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "NoRecentPlayedStages");
        }
        else
        {
            if (!recentPlayedStagesLoaded)
            {
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetRecentPlayedStages");
            }
            else
            {
                StartCoroutine(ShowRecentPlayedStagesScreen());
            }

        }
    }

    public void ButtonTopStages()
    {
        if (!topStagesLoaded)
        {
            // Arguments are the world index and whether it is the test room option; with 5
            // options, index 4 sends {4, true}.
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetTopStages", new object[] { selectedWorldDropdownTopStages, selectedWorldDropdownTopStages == dropdownTopStagesWorlds.options.Count-1 }, true);
        }
        else
        {
            StartCoroutine(ShowTopStagesScreen());
        }
    }

    void LoadTopStages()
    {

    }

    public void ButtonRandomStages()
    {
        // randomStages is consumed from the front; an empty list triggers a fetch, otherwise the
        // next stage is played.
        if (WorkshopManager.Instance.randomStages.Count == 0)
        {
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetRandomStages");
        }
        else
        {
            PlayRandomStage();
        }
    }

    public void ButtonOpenSearchStage()
    {
        // Popup starts at scale 0 and the mask at alpha 0; the mask image is enabled before it
        // fades in.
        contentSearchStage.transform.SetScale(0);

        parentSearchStage.SetActive(true);

        contentSearchStage.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
        imageBlackMaskSearch.SetAlpha(0);
        imageBlackMaskSearch.enabled = true;
        imageBlackMaskSearch.DOFade(1, 0.2f);
    }

    public void ButtonCloseSearchStage()
    {
        // Deactivation and mask disabling wait for the 0.2 s tweens to complete.
        contentSearchStage.transform.DOScale(0, 0.2f).OnComplete(() => parentSearchStage.SetActive(false));
        imageBlackMaskSearch.DOFade(0, 0.2f).OnComplete(() => imageBlackMaskSearch.enabled = false);
    }

    public void ButtonSearch()
    {
        if (inputStageId.text.Length > 0)
        {
            // The typed id is Base36-decoded to a number before it is sent; empty text shows a
            // popup instead.
            InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetStageById", new object[] { Base36.Decode(inputStageId.text) }, true);
        }
        else
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "SearchStageEmptyId");
        }
    }

    public void ButtonDiscoverStages()
    {
        StartCoroutine(ShowDiscoverStages());
    }

    /// <summary>
    /// Filter labels are rebuilt from the stored indices, so the filter persists between visits;
    /// difficulty 2 shows "Medium", place -1 shows "AllPlaces", any other place uses the world enum
    /// name of that theme as the key.
    /// </summary>
    public IEnumerator ShowDiscoverStages()
    {
        // Close animation
        content.DOScale(0, 0.2f);
        yield return new WaitForSeconds(0.2f);

        // Set the texts of difficulty and place
        textDifficulty.text = Localization.Get(difficultyIndex == 1 ? "Easy" : difficultyIndex == 2 ? "Medium" : "Hard");
        textPlace.text = Localization.Get(themeIndex == -1 ? "AllPlaces" : WorkshopManager.Instance.themes[themeIndex].world.ToString());

        contentMainStagesList.SetActive(false);
        contentDiscoverStages.SetActive(true);

        currentScreen = contentDiscoverStages;
        SetTitle();

        // Open animation
        content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
    }

    public void ButtonConfirmFilterStage()
    {
        // Sends world as int or -1, difficulty 1..3 and three toggles as 0 or 1; any place,
        // medium, puzzle only gives {-1, 2, 1, 0, 0}.
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetFilteredStages", new object[] { themeIndex == -1 ? -1 : (int)WorkshopManager.Instance.themes[themeIndex].world, difficultyIndex, togglePuzzle.isOn? 1 : 0, toggleFun.isOn ? 1 : 0, toggleNoEnemies.isOn ? 1 : 0 }, true);

        string difficulty = difficultyIndex == 1 ? "Easy" : difficultyIndex == 2 ? "Medium" : "Hard";

        // The same values go to Firebase and then to Unity analytics; toggleFun is logged under
        // "chaotic" and an unset place as "All".
        AnalyticsManager.LogEventFirebase("discover_workshop_level",
            new Firebase.Analytics.Parameter("world_name", themeIndex == -1 ? "All" : WorkshopManager.Instance.themes[themeIndex].world.ToString()),
            new Firebase.Analytics.Parameter("difficulty", difficulty),
            new Firebase.Analytics.Parameter("puzzle", togglePuzzle.isOn ? 1 : 0),
            new Firebase.Analytics.Parameter("chaotic", toggleFun.isOn ? 1 : 0),
            new Firebase.Analytics.Parameter("no_enemies", toggleNoEnemies.isOn ? 1 : 0));

        Dictionary<string, object> eventParameters = new Dictionary<string, object>
        {
            { "world_name", themeIndex == -1 ? "All" : WorkshopManager.Instance.themes[themeIndex].world.ToString() },
            { "difficulty", difficulty },
            { "puzzle", togglePuzzle.isOn ? 1 : 0 },
            { "chaotic", toggleFun.isOn ? 1 : 0 },
            { "no_enemies", toggleNoEnemies.isOn ? 1 : 0 },

        };

        AnalyticsManager.LogEventUnity("discover_workshop_level", eventParameters);
    }

    public void ButtonChangeDifficulty(int indexChange)
    {
        // With steps of +1 or -1 the index stays within 1..3: at 3 a +1 step would give 4 and
        // returns unchanged.
        if (difficultyIndex + indexChange == 0 || difficultyIndex + indexChange == 4) return;

        difficultyIndex += indexChange;

        textDifficulty.text = Localization.Get(difficultyIndex == 1 ? "Easy" : difficultyIndex == 2 ? "Medium" : "Hard");
    }

    public void ButtonChangePlace(int indexChange)
    {
        // Keeps -1 .. themes.Count-1: from -1 a -1 step gives -2 and from Count-1 a +1 step gives
        // Count, and both return unchanged.
        if (themeIndex + indexChange == -2 || themeIndex + indexChange == WorkshopManager.Instance.themes.Count) return;

        themeIndex += indexChange;

        textPlace.text = Localization.Get(themeIndex == -1 ? "AllPlaces" : WorkshopManager.Instance.themes[themeIndex].world.ToString());

    }

    public void ButtonBack()
    {
        StartCoroutine(HandleBackScreen());

    }

    /// <summary>
    /// Back target depends on currentScreen: main closes the workshop, the stage hub returns to
    /// main, discover results return to the filter, anything else returns to the stage hub.
    /// </summary>
    IEnumerator HandleBackScreen()
    {
        if (currentScreen == contentMain)
        {
            // ButtonClose runs at once and the coroutine ends without yielding.
            ButtonClose();
        }
        else if (currentScreen == contentStagesList)
        {
            // Close animation
            content.DOScale(0, 0.2f);
            yield return new WaitForSeconds(0.2f);

            currentScreen.SetActive(false);

            currentScreen = contentMain;
            currentScreen.SetActive(true);
            SetTitle();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }
        else if(currentScreen == contentDiscoverStagesResults)
        {
            // Close animation
            content.DOScale(0, 0.2f);
            yield return new WaitForSeconds(0.2f);

            currentScreen.SetActive(false);

            currentScreen = contentDiscoverStages;
            currentScreen.SetActive(true);
            SetTitle();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }
        else
        {
            // Close animation
            content.DOScale(0, 0.2f);
            yield return new WaitForSeconds(0.2f);

            // This branch serves the five lists and the discover filter page; re-activating
            // contentMainStagesList undoes what those screens hid, and badges are refreshed on the
            // way back.
            currentScreen.SetActive(false);

            currentScreen = contentStagesList;

            contentMainStagesList.SetActive(true);

            currentScreen.SetActive(true);
            SetTitle();
            RefreshBadges();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }
    }

    /// <summary>
    /// Setting resetScreen makes the next Show start at the main page; outside the town a move back
    /// to town starts, while in the town only input detection is restored.
    /// </summary>
    public void ButtonClose()
    {
        resetScreen = true;

        WorkshopManager.Instance.gameObject.SetActive(false);

        ScreenManager.Instance.Hide(this);

        if (LocationManager.Instance.currentLocation.type != Location.Type.Town)
        {
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown(false, false, 0, false));
        }
        else
        {
            InputManager.Instance.detectionEnabled = true;
        }
        ScreenManager.Instance.screenInfoAboveUI.HideWorkshopTickets();
        ScreenManager.Instance.screenInfoAboveUI.HideMoney();
    }
    #endregion

    #region SCREENS
    /// <summary>
    /// Two modes: when containers were just spawned, a front image at full alpha hides them for one
    /// frame plus 0.7 s and then fades over 0.4 s; otherwise the usual 0.2 s close and open runs
    /// over the existing containers.
    /// </summary>
    public IEnumerator ShowNewestStagesScreen(bool instantiatingContent = false)
    {
        if(instantiatingContent)
        {
            // Enable front image to avoid seeing the elements of the content appearing
            imageNewestStagesFront.enabled = true;
            imageNewestStagesFront.SetAlpha(1);

            contentMainStagesList.SetActive(false);
            contentNewestStages.SetActive(true);

            currentScreen = contentNewestStages;

            // Points the shared current list at the newest stages list object itself.
            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.newestStages;

            SetTitle();

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.7f);
            imageNewestStagesFront.DOFade(0, 0.4f).OnComplete(() => imageNewestStagesFront.enabled = false);

        }
        else
        {
            // Close animation
            content.DOScale(0, 0.2f);
            imageNewestStagesFront.enabled = false;
            yield return new WaitForSeconds(0.2f);

            contentMainStagesList.SetActive(false);
            contentNewestStages.SetActive(true);

            currentScreen = contentNewestStages;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.newestStages;

            SetTitle();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }

        // Put scroll to top
        yield return new WaitForSeconds(0.1f);
        // verticalNormalizedPosition 1 is the top of a ScrollRect; it is set 0.1 s after the swap.
        scrollRectNewestStages.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Same two-mode flow as ShowNewestStagesScreen, for My Stages.
    /// </summary>
    public IEnumerator ShowMyStagesScreen(bool instantiatingContent = false)
    {
        if(instantiatingContent)
        {
            // Enable front image to avoid seeing the elements of the content appearing
            imageMyStagesFront.enabled = true;
            imageMyStagesFront.SetAlpha(1);

            contentMainStagesList.SetActive(false);
            contentMyStages.SetActive(true);

            currentScreen = contentMyStages;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.myStages;

            SetTitle();
            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.7f);
            imageMyStagesFront.DOFade(0, 0.4f).OnComplete(() => imageMyStagesFront.enabled = false);
        }
        else
        {
            // Close animation
            content.DOScale(0, 0.2f);
            imageMyStagesFront.enabled = false;
            yield return new WaitForSeconds(0.2f);

            contentMainStagesList.SetActive(false);
            contentMyStages.SetActive(true);

            currentScreen = contentMyStages;


            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.myStages;

            SetTitle();
            // Open animation

            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);

        }

        // Put scroll to top
        yield return new WaitForSeconds(0.1f);
        scrollRectMyStages.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Same two-mode flow, for the top stages of the selected world.
    /// </summary>
    public IEnumerator ShowTopStagesScreen(bool instantiatingContent = false)
    {
        if (instantiatingContent)
        {
            // Enable front image to avoid seeing the elements of the content appearing
            imageTopStagesFront.enabled = true;
            imageTopStagesFront.SetAlpha(1);

            contentMainStagesList.SetActive(false);
            contentTopStages.SetActive(true);

            currentScreen = contentTopStages;

            // allTopStages is indexed by the dropdown selection, so the entry for that world must
            // already be filled.
            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.allTopStages[selectedWorldDropdownTopStages];

            SetTitle();

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.7f);
            imageTopStagesFront.DOFade(0, 0.4f).OnComplete(() => imageTopStagesFront.enabled = false);

        }
        else
        {
            // Close animation
            content.DOScale(0, 0.2f);
            imageTopStagesFront.enabled = false;
            yield return new WaitForSeconds(0.2f);

            contentMainStagesList.SetActive(false);
            contentTopStages.SetActive(true);

            currentScreen = contentTopStages;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.allTopStages[selectedWorldDropdownTopStages];

            SetTitle();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }

        // Put scroll to top
        yield return new WaitForSeconds(0.1f);
        scrollRectTopStages.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Same two-mode flow, but it swaps from the discover filter page to the results rather than
    /// from the stage hub.
    /// </summary>
    public IEnumerator ShowDiscoverStagesScreen(bool instantiatingContent = false)
    {
        if (instantiatingContent)
        {
            // Enable front image to avoid seeing the elements of the content appearing
            imageDiscoverStagesFront.enabled = true;
            imageDiscoverStagesFront.SetAlpha(1);

            contentDiscoverStages.SetActive(false);
            contentDiscoverStagesResults.SetActive(true);

            currentScreen = contentDiscoverStagesResults;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.filteredStages;

            SetTitle();

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.7f);
            imageDiscoverStagesFront.DOFade(0, 0.4f).OnComplete(() => imageDiscoverStagesFront.enabled = false);
        }
        else
        {
            // Close animation
            content.DOScale(0, 0.2f);
            imageDiscoverStagesFront.enabled = false;
            yield return new WaitForSeconds(0.2f);

            contentDiscoverStages.SetActive(false);
            contentDiscoverStagesResults.SetActive(true);

            currentScreen = contentDiscoverStagesResults;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.filteredStages;

            SetTitle();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }

        // Put scroll to top
        yield return new WaitForSeconds(0.1f);
        scrollRectDiscoverStages.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Same two-mode flow, for recently played stages.
    /// </summary>
    public IEnumerator ShowRecentPlayedStagesScreen(bool instantiatingContent = false)
    {
        if (instantiatingContent)
        {
            // Enable front image to avoid seeing the elements of the content appearing
            imageRecentPlayedStagesFront.enabled = true;
            imageRecentPlayedStagesFront.SetAlpha(1);

            contentMainStagesList.SetActive(false);
            contentRecentPlayedStages.SetActive(true);

            currentScreen = contentRecentPlayedStages;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.recentPlayedStages;

            SetTitle();

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(0.7f);
            imageRecentPlayedStagesFront.DOFade(0, 0.4f).OnComplete(() => imageRecentPlayedStagesFront.enabled = false);

        }
        else
        {
            // Close animation
            content.DOScale(0, 0.2f);
            imageRecentPlayedStagesFront.enabled = false;
            yield return new WaitForSeconds(0.2f);

            contentMainStagesList.SetActive(false);
            contentRecentPlayedStages.SetActive(true);

            currentScreen = contentRecentPlayedStages;

            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.recentPlayedStages;

            SetTitle();

            // Open animation
            content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
        }

        // Put scroll to top
        yield return new WaitForSeconds(0.1f);
        scrollRectRecentPlayedStages.verticalNormalizedPosition = 1;
    }
    #endregion

    /// <summary>
    /// Runs only when a ticket is spent; the stage at index 0 is handed to the move coroutine first
    /// and then removed, so each press plays the next random stage.
    /// </summary>
    public void PlayRandomStage()
    {
        if (WorkshopTicketSystem.Instance.TrySpendTicket())
        {
            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.randomStages;
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToWorkshopStage(WorkshopManager.Instance.randomStages[0], 0));

            // currentStageList is the same list object as randomStages here, so this removal
            // shrinks randomStages.
            WorkshopManager.Instance.currentStageList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Always plays the first filtered stage and leaves it in the list.
    /// </summary>
    public void PlayFilteredStage()
    {
        if (WorkshopTicketSystem.Instance.TrySpendTicket())
        {
            WorkshopManager.Instance.currentStageList = WorkshopManager.Instance.filteredStages;
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToWorkshopStage(WorkshopManager.Instance.filteredStages[0], 0));
        }
    }

    /// <summary>
    /// Closes the search popup and clears the current list, since the searched stage is not part of
    /// any list.
    /// </summary>
    public void PlaySearchedStage()
    {
        ButtonCloseSearchStage();
        WorkshopManager.Instance.currentStageList = null;
        LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToWorkshopStage(WorkshopManager.Instance.searchedStage, 0));
    }


    /// <summary>
    /// Order: recycle old containers, stamp the refresh time, mark loaded, replace the thumbnail
    /// queue, spawn and set one container per stage, start the queue, then show with the front
    /// cover.
    /// </summary>
    public void CreateNewestStagesList(List<WorkshopStageData> listStageData)
    {
        // Recycle container list
        RecycleContainerList(newestStagesContainers);
        timeRefreshed = (int)Time.time;

        newestStagesLoaded = true;

        int i = 0;
        // The queue is replaced before the containers are set and only started once all of them
        // are set.
        WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
        foreach (WorkshopStageData workshopStageData in listStageData)
        {
            ContainerWorkshopStageInfo newContainer = prefabContainerWorkshopStageInfo.Spawn(parentNewestStagesItems);
            newestStagesContainers.Add(newContainer);

            // i is the stage's position in the list: the third stage gets 2.
            newContainer.Set((WorkshopStageData) workshopStageData, i);
            newContainer.gameObject.SetActive(true);
            i++;
        }

        WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();
        StartCoroutine(ShowNewestStagesScreen(true));
    }

    /// <summary>
    /// Same build sequence as CreateNewestStagesList, for recently played stages.
    /// </summary>
    public void CreateRecentPlayedStagesList(List<WorkshopStageData> listStageData)
    {
        // Recycle container list
        RecycleContainerList(recentPlayedStagesContainers);
        timeRefreshed = (int)Time.time;

        recentPlayedStagesLoaded = true;

        int i = 0;
        WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
        foreach (WorkshopStageData workshopStageData in listStageData)
        {
            ContainerWorkshopStageInfo newContainer = prefabContainerWorkshopStageInfo.Spawn(parentRecentPlayedStagesItems);
            recentPlayedStagesContainers.Add(newContainer);

            newContainer.Set((WorkshopStageData)workshopStageData, i);
            newContainer.gameObject.SetActive(true);
            i++;
        }
        WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();
        StartCoroutine(ShowRecentPlayedStagesScreen(true));
    }

    /// <summary>
    /// Same build sequence, and it also hides the "no stages" panel that ShowNoStagesCreated may
    /// have left on.
    /// </summary>
    public void CreateMyStagesList(List<WorkshopStageData> listStageData)
    {
        timeRefreshed = (int)Time.time;

        // Recycle container list
        RecycleContainerList(myStagesContainers);
        contentNoStagesCreated.SetActive(false);

        myStagesLoaded = true;

        int i = 0;
        WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
        foreach (WorkshopStageData workshopStageData in listStageData)
        {
            ContainerWorkshopStageInfo newContainer = prefabContainerWorkshopStageInfo.Spawn(parentMyStagesItems);
            myStagesContainers.Add(newContainer);
            newContainer.Set(workshopStageData, i);
            newContainer.gameObject.SetActive(true);
            i++;
        }
        WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();

        // Scroll is put at the bottom here; the show coroutine moves it to the top 0.1 s after the
        // swap.
        scrollRectMyStages.verticalNormalizedPosition = 0;
        StartCoroutine(ShowMyStagesScreen(true));
    }

    /// <summary>
    /// Returns each container to the pool, then clears the list so it holds only the containers of
    /// the next build.
    /// </summary>
    void RecycleContainerList(List<ContainerWorkshopStageInfo> listContainer)
    {
        for (int i = 0; i < listContainer.Count; i++)
        {
            listContainer[i].Recycle();
        }

        listContainer.Clear();
    }

    /// <summary>
    /// Opens My Stages with the empty-state panel on; currentScreen becomes contentMyStages so Back
    /// and Refresh treat it as My Stages.
    /// </summary>
    public IEnumerator ShowNoStagesCreated()
    {
        // Close animation
        content.DOScale(0, 0.2f);
        yield return new WaitForSeconds(0.2f);

        contentMainStagesList.SetActive(false);
        contentMyStages.SetActive(true);
        contentNoStagesCreated.SetActive(true);

        currentScreen = contentMyStages;
        SetTitle();

        // Open animation
        content.DOScale(1, 0.3f).SetDelay(0.05f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Same build sequence, for the selected world's top stages.
    /// </summary>
    public void CreateTopStagesList(List<WorkshopStageData> listStageData)
    {
        // Recycle container list
        RecycleContainerList(topStagesContainers);
        timeRefreshed = (int)Time.time;

        topStagesLoaded = true;

        int i = 0;
        WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
        foreach (WorkshopStageData workshopStageData in listStageData)
        {
            ContainerWorkshopStageInfo newContainer = prefabContainerWorkshopStageInfo.Spawn(parentTopStagesItems);
            topStagesContainers.Add(newContainer);

            newContainer.Set(workshopStageData, i);
            newContainer.gameObject.SetActive(true);
            i++;
        }
        WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();

        scrollRectTopStages.verticalNormalizedPosition = 0;
        StartCoroutine(ShowTopStagesScreen(true));
    }

    /// <summary>
    /// Same build sequence, for the filtered discover results.
    /// </summary>
    public void CreateDiscoverStagesList(List<WorkshopStageData> listStageData)
    {
        // Recycle container list
        RecycleContainerList(discoverStagesContainers);
        timeRefreshed = (int)Time.time;

        discoverStagesLoaded = true;

        int i = 0;
        WorkshopManager.Instance.queueGenerateThumbnails = new CoroutineQueue(WorkshopManager.Instance);
        foreach (WorkshopStageData workshopStageData in listStageData)
        {
            ContainerWorkshopStageInfo newContainer = prefabContainerWorkshopStageInfo.Spawn(parentDiscoverStagesItems);
            discoverStagesContainers.Add(newContainer);

            newContainer.Set(workshopStageData, i);
            newContainer.gameObject.SetActive(true);
            i++;
        }

        WorkshopManager.Instance.queueGenerateThumbnails.StartLoop();
        scrollRectDiscoverStages.verticalNormalizedPosition = 0;
        StartCoroutine(ShowDiscoverStagesScreen(true));
    }

    /// <summary>
    /// Destroys the objects found under parent instead of returning them to the pool.
    /// </summary>
    void RecycleContainerElements(Transform parent)
    {
        Transform[] elements = parent.GetComponentsInChildren<Transform>();

        foreach (Transform element in elements)
        {
            Destroy(element.gameObject);
        }
    }

    /// <summary>
    /// Rate limit: a list built at 100.8 s stores 100, so a refresh at 103 s shows a wait popup and
    /// one at 105 s goes through; screens not named below do nothing.
    /// </summary>
    public void ButtonRefresh()
    {
        if(Time.time < timeRefreshed + secondsToRefresh)
        {
            ScreenPopup.Instance.ShowPopupOk("Message", "RefreshLevelWait");
            return;
        }

        switch (currentScreen.name)
        {
            case "My Stages":
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetMyStages");
                break;

            case "Newest Stages":
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetNewestStages");
                break;

            case "Recent Played Stages":
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetRecentPlayedStages");
                break;

            case "Top Stages":
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetTopStages", new object[] { selectedWorldDropdownTopStages, selectedWorldDropdownTopStages == dropdownTopStagesWorlds.options.Count - 1 }, true);
                break;
        }
        
    }

    /// <summary>
    /// Acts only on a real index change; a non-null allTopStages entry is rebuilt locally, while a
    /// null entry is requested from the server.
    /// </summary>
    public void DropdownTopStagesChanged()
    {
        print("Change dropdown " + dropdownTopStagesWorlds.value);
        if (selectedWorldDropdownTopStages != dropdownTopStagesWorlds.value)
        {
            print("Changed");
            selectedWorldDropdownTopStages = dropdownTopStagesWorlds.value;
            if (WorkshopManager.Instance.allTopStages[selectedWorldDropdownTopStages] != null)
            {
                CreateTopStagesList(WorkshopManager.Instance.allTopStages[selectedWorldDropdownTopStages]);
            }
            else
            {
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetTopStages", new object[] { selectedWorldDropdownTopStages, selectedWorldDropdownTopStages == dropdownTopStagesWorlds.options.Count - 1 }, true);
            }
        }
    }

}
