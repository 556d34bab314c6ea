/*
 * Runs the boot sequence: Awake loads the save, counts the boot and shows the loading screen.
 * Start skips sign-in when offline or when game services are missing, starting the game after 1.5
 * s; otherwise it authenticates. A failed sign-in starts the game at once, while a successful one
 * marks the save signed in and asks for a server sync without starting the game. Each public
 * callback below calls StartGame. StartGame loads the timed systems and opens either character
 * select or the current stage.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public class LoadingManager : MonoBehaviour {

    static LoadingManager instance;
    public static LoadingManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<LoadingManager>();
                return instance;
            } else {
                return instance;
            }
        }
    }

    /// <summary>
    /// LoadGame runs before BootCount++, so the increment applies to the loaded data.
    /// </summary>
    void Awake() {
        instance = this;

        SaveManager.Instance.LoadGame();

        SaveManager.Instance.BootCount++;

        ScreenManager.Instance.screenLoading.ShowInstant();
    }

    private void Start() {
        if (!InternetChecker.Instance.Reachable()) {
            Debug.Log("No internet connection. Just load the game.");
            // Invoke by method name; the 1.5 s delay keeps the loading screen up.
            Invoke("StartGame", 1.5f);
            return;
        }

        if (!NPBinding.GameServices.IsAvailable()) {
            Debug.Log("Game services isn't available. Just load the game.");
            Invoke("StartGame", 1.5f);
            return;
        }
        
        NPBinding.GameServices.LocalUser.Authenticate((bool _success, string _error) => {
            if (_success) {
                Debug.Log("Sign-In Successfully");
                Debug.Log("Local User Details : " + NPBinding.GameServices.LocalUser.ToString());

                SaveManager.Instance.GameServicesSignedIn = true;

                //Success initialising to the services.
                //Lets try to sync the save on server.
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("SyncAccountOnServer", false);

                return;
            }
            Debug.Log("Sign-In Failed with error " + _error);

            StartGame();

        });
    }

    public void StartGame() {
        DailyRewardManager.Instance.Load();
        TimedChestManager.Instance.Load();
        EnergySystem.Instance.Load();
        WorkshopTicketSystem.Instance.Load();
        DungeonTicketSystem.Instance.Load();

        // The in-game screen is shown at once, while the loading screen hides 1.5 s later and
        // covers it until then.
        ScreenManager.Instance.screenLoading.Invoke("Hide", 1.5f);

        ScreenManager.Instance.Show(ScreenManager.Instance.screenIngame);

        // A test stage skips the intro screens by destroying them and loads the stage directly.
        if (LocationManager.Instance.testSpecificStage) {
            Destroy(ScreenManager.Instance.screenCharacterSelect.gameObject);
            Destroy(ScreenManager.Instance.screenFirstTutorial.gameObject);
            Destroy(ScreenManager.Instance.screenSecondTutorial.gameObject);

            LocationManager.Instance.LoadCurrentStage();
        } else {
            // Only world 0, stages 0 and 1 show character select after 0.9 s; any later stage
            // drops the three intro screens.
            if (SaveManager.Instance.currentWorldId == 0 && SaveManager.Instance.currentStageId < 2) {
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenCharacterSelect, 0.9f, true);
            } else {
                Destroy(ScreenManager.Instance.screenCharacterSelect.gameObject); //Remove character select so the player can play more stages (mainly for tests)
                Destroy(ScreenManager.Instance.screenFirstTutorial.gameObject);
                Destroy(ScreenManager.Instance.screenSecondTutorial.gameObject);

                LocationManager.Instance.LoadCurrentStage();
            }
        }
    }

    public void OnCompleteSyncAccountOnServer() {
        print("Sync completed. Load Game.");

        ScreenManager.Instance.screenOptions.SetGooglePlayButtons(true);

        StartGame();

        AccountManager.Instance.TrySaveGameOnServer();
    }

    /// <summary>
    /// Server data is parsed and loaded over the local save, with VisitedTown set, before StartGame
    /// so the game starts from the server state.
    /// </summary>
    public void OnConfirmOverrideLocalSave() {
        SaveManager.Instance.SetWelcomePackEnd();

        ScreenManager.Instance.screenOptions.SetGooglePlayButtons(true);

        AccountManager.Instance.ParseDataFromServer();
        SaveManager.Instance.LoadGameFromServer(AccountManager.Instance.currentUserDataOnServer);
        SaveManager.Instance.VisitedTown = true;

        StartGame();

        print("CONFIRM OVERRIDE");
    }

    /// <summary>
    /// Keeping the local save starts the game first, then tries to write that save to the server.
    /// </summary>
    public void OnConfirmKeepLocalSave() {
        ScreenManager.Instance.screenOptions.SetGooglePlayButtons(true);

        print("CANCEL OVERRIDE");
        StartGame();
        AccountManager.Instance.TrySaveGameOnServer();
    }
}
