/*
 * Wraps every GameServer call in Request, which runs the call at once and delivers its result
 * through the Answer coroutine one frame later. On that frame Answer records Server.Now next to
 * the device time, which GetUpdatedServerTime uses to extrapolate. It then closes the loading
 * popup if asked and runs the method's callback. loadingShown belongs to the next Request only: it
 * is captured for that answer and then cleared, so it must be set just before the call it covers.
 * Callbacks store results in AccountManager, TimeAttackManager, WorkshopManager or
 * HouseEditorManager and open screens, or show an OK popup when a result is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// The game's client of its server. InternetChecker calls these methods by name. Each sends its
/// request at once and hands the answer to the waiting sinks on a later frame, as a network
/// answer would come; every answer also brings the server time.
/// </summary>
public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; before that, Instance searches the scene, so an early caller still finds an
    /// active ServerManager.
    /// </summary>
    static ServerManager instance;
    public static ServerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ServerManager>();
            }
            return instance;
        }
    }

    /// <summary>
    /// False until the first Answer runs; while false GetUpdatedServerTime returns device time.
    /// </summary>
    public bool receivedServerTime;
    /// <summary>
    /// Set by InternetChecker for the request being sent: its answer closes the loading popup.
    /// </summary>
    public bool loadingShown;

    /// <summary>
    /// Written together in Answer; only their pairing matters, as the base for the elapsed-time
    /// offset.
    /// </summary>
    DateTime serverTime;
    DateTime localTimeReceivedServerTime;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The last server time plus the device time passed since; the device time until one came.
    /// </summary>
    public DateTime GetUpdatedServerTime()
    {
        if (!receivedServerTime)
            return DateTime.Now;
        // Example: the server said 12:00:00 when the device read 11:58:30; at device time 11:59:30
        // this returns 12:01:00. Changing the device clock shifts the result by the same amount.
        return serverTime + (DateTime.Now - localTimeReceivedServerTime);
    }

    static GameServer Server { get { return GameServer.Instance; } }
    static int UserId { get { return AccountManager.Instance.UserId; } }

    void Request<T>(Func<T> send, Action<T> onAnswer)
    {
        // send() runs here, on the caller's frame; only the delivery waits. loadingShown is passed
        // by value before the reset below, so a request sent later does not close the popup.
        StartCoroutine(Answer(send(), onAnswer, loadingShown));
        loadingShown = false;
    }

    IEnumerator Answer<T>(T answer, Action<T> onAnswer, bool hideLoading)
    {
        // The one-frame wait means a callback never runs before the calling method returns, so
        // state the caller sets right after the request is already in place.
        yield return null;

        // The time is read at delivery, not at send, so each answer refreshes it.
        serverTime = Server.Now;
        localTimeReceivedServerTime = DateTime.Now;
        receivedServerTime = true;

        // The popup closes before the callback, so a callback that shows its own OK popup opens a
        // fresh one instead of having it hidden straight after. Hide does nothing when the popup
        // is not open.
        if (hideLoading)
            ScreenPopup.Instance.Hide();
        onAnswer(answer);
    }

    #region ACCOUNT
    /// <summary>
    /// Links the signed-in user to an account. A cloud save of another account, or one further in
    /// the stages, goes to the save-conflict screen; otherwise the sync is complete. The answer goes
    /// to the options screen when it is open, else to the loading flow.
    /// </summary>
    public void SyncAccountOnServer()
    {
        Request(() => Server.SyncAccount(NPBinding.GameServices.LocalUser.Identifier, UserId, AccountManager.Instance.Username), answer =>
        {
            // The answer holds the user id at [0], the username at [1] (empty when none) and the
            // raw user data at [2]; a non-numeric id makes int.Parse throw.
            int serverUserId = int.Parse(answer[0]);
            // Compared before CreateAccount stores the server's id, so UserId is still the id held
            // before this sync.
            bool otherAccount = serverUserId != UserId;
            AccountManager.Instance.CreateAccount(serverUserId, answer[1]);
            AccountManager.Instance.UsernameAlreadySet = answer[1].Length > 0;
            AccountManager.Instance.rawUserData = answer[2];
            AccountManager.Instance.ParseDataFromServer();

            UserData local = SaveManager.Instance.GetLocalSaveUserData();
            UserData cloud = AccountManager.Instance.currentUserDataOnServer;
            // Read when the answer arrives, so it reflects whichever screen is open then.
            bool fromOptions = ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenOptions);

            // Example: local world 2 stage 5 against cloud world 2 stage 7 opens the conflict
            // screen; cloud world 1 stage 9 on the same account continues the sync. A null cloud
            // save never conflicts.
            if (cloud != null && UserData.LocalDataChanged(cloud, local) &&
                (otherAccount || cloud.worldId > local.worldId || (cloud.worldId == local.worldId && cloud.stageId > local.stageId)))
            {
                ScreenManager.Instance.screenSaveOverrideChecker.Set(local, cloud);
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenSaveOverrideChecker);
            }
            else if (fromOptions)
                ScreenManager.Instance.screenOptions.OnCompleteSyncAccountOnServer();
            else
                LoadingManager.Instance.OnCompleteSyncAccountOnServer();
        });
    }

    /// <summary>
    /// A name given here is the player's chosen username. The save is uploaded once signed up.
    /// </summary>
    public void CreateUser(string username)
    {
        // An empty username creates an account without a chosen name; the save upload below runs
        // either way.
        Request(() => Server.CreateUser(username), userId =>
        {
            AccountManager.Instance.CreateAccount(userId, username);
            // Only a non-empty name marks the username set and completes the username screen.
            if (username.Length > 0)
            {
                AccountManager.Instance.UsernameAlreadySet = true;
                ScreenManager.Instance.screenCreateUsername.CreateUsernameComplete();
            }
            AccountManager.Instance.TrySaveGameOnServer();
        });
    }

    public void CreateUsername(string username)
    {
        Request(() => Server.SetUsername(UserId, username), ok =>
        {
            AccountManager.Instance.Username = username;
            AccountManager.Instance.UsernameAlreadySet = true;
            ScreenManager.Instance.screenCreateUsername.CreateUsernameComplete();
        });
    }

    /// <summary>
    /// Uploads the fields changed since the server copy; that copy then matches what was sent.
    /// </summary>
    public void SaveUserData()
    {
        // Both are taken before sending, so the server copy stored on the answer is exactly what
        // this upload carried, even if the data changes meanwhile.
        string modifiedData = AccountManager.Instance.GetStringModifiedUserData();
        UserData sentData = AccountManager.Instance.GetModifiedUserData();
        Request(() => Server.SaveUserData(UserId, modifiedData), ok => AccountManager.Instance.currentUserDataOnServer = sentData);
    }

    public void GetPromocode(string code)
    {
        Request(() => Server.RedeemPromocode(UserId, code), reward =>
        {
            if (reward.Length == 0)
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "InvalidPromocode");
                return;
            }
            // The reward is "coins,gems": "500,0" animates 500 coins, skips the gems and passes
            // "500" and "0" to the message. A string without a comma throws on qty[1].
            string[] qty = reward.Split(',');
            if (int.Parse(qty[0]) > 0)
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnCoins(int.Parse(qty[0]), 0.5f);
            if (int.Parse(qty[1]) > 0)
                ScreenManager.Instance.screenInfoAboveUI.AnimateEarnGems(int.Parse(qty[1]), 0.5f);
            ScreenPopup.Instance.ShowPopupOk("Message", "CoinsAndGemsAdded", qty[0], qty[1]);
        });
    }

    public void GetServerTimeAndCallMethod(GameObject target, string method)
    {
        // Nothing is sent; the request only waits a frame and refreshes the server time before
        // calling the method on target.
        Request(() => true, ok => target.SendMessage(method));
    }
    #endregion

    #region TIME ATTACK
    public void SaveTimeAttackScore(int milliseconds)
    {
        // The score call returns nothing, so true stands in as the answer; the callback is empty,
        // and only the server time is refreshed.
        Request(() => { Server.SaveTimeAttackScore(UserId, AccountManager.Instance.Username, milliseconds); return true; }, ok => { });
    }

    public void GetTimeAttackInfo()
    {
        Request(() => Server.GetTimeAttackInfo(UserId), info =>
        {
            TimeAttackManager timeAttack = TimeAttackManager.Instance;
            // Entries 1 and 3 are parsed as integers, 0, 2 and 4 pass as strings, and 5 and 6 feed
            // the ranking; the countdown starts before the entry screen is shown.
            timeAttack.SetTimeAttackInfo(info[0], int.Parse(info[1]), info[2], int.Parse(info[3]), info[4]);
            timeAttack.SetRanking(info[5], info[6]);
            timeAttack.StartCountdown();
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenEnterTimeAttack, 0f, true);
        });
    }

    public void GetTimeAttackReward()
    {
        Request(() => Server.ClaimTimeAttackReward(UserId), ok =>
        {
            if (ok)
                ScreenManager.Instance.screenEnterTimeAttack.OnCompleteGetReward();
            else
                ScreenPopup.Instance.ShowPopupOk(TimeAttackManager.Instance.gameObject, "Message", "TimeAttackEnded", "OnTimeAttackEventEnd");
        });
    }
    #endregion

    public void GetShopOffers()
    {
        Request(() => Server.GetShopOffers(), offers =>
        {
            ShopOffersSystem.Instance.SetOfferInfo(offers);
            ScreenManager.Instance.screenShop.ShowOffer(ShopOffersSystem.Instance.GetCurrentOffer());
        });
    }

    #region HOUSES
    public void GetHouseById(int userId)
    {
        Request(() => Server.GetHouse(userId), house =>
        {
            // An empty string means no house; otherwise only the first parsed house is visited.
            if (house.Length == 0)
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "HouseNotFound");
                return;
            }
            HouseEditorManager.Instance.searchedHouse = HouseEditorManager.ParseFriendsHouses(house)[0];
            LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToFriendHouse(HouseEditorManager.Instance.searchedHouse));
        });
    }

    public void GetRandomHouses()
    {
        Request(() => Server.GetRandomHouses(UserId), houses =>
        {
            HouseEditorManager.Instance.randomHouses = HouseEditorManager.ParseFriendsHouses(houses);
            // The list is stored even when empty; the visit is confirmed only when at least one
            // house came back.
            if (HouseEditorManager.Instance.randomHouses.Count > 0)
                ScreenManager.Instance.screenHouse.ConfirmVisitRandomFriends();
            else
                ScreenPopup.Instance.ShowPopupOk("Message", "HouseNotFound");
        });
    }
    #endregion

    #region WORKSHOP
    /// <summary>
    /// Copies the server record into the client type. Votes are copied by index, so labelsVotes
    /// needs at least as many entries as qtyVotes. The three already* flags are true when the
    /// current user id appears in the matching list.
    /// </summary>
    WorkshopStageData ToStageData(GameServerStage stage, WorkshopStageData.StageType stageType)
    {
        WorkshopStageData data = new WorkshopStageData(stage.userId, stage.username, (LocationManager.World)stage.world, stage.contentLevel,
            stage.stringStage, stage.width, stage.height, stage.isPuzzle, stage.qtyEnemies);
        data.stageID = stage.id;
        data.stageType = stageType;
        data.qtyPlays = stage.qtyPlays;
        data.qtyCompleted = stage.qtyCompleted;
        data.qtyLikes = stage.qtyLikes;
        for (int i = 0; i < stage.qtyVotes.Length; i++)
            data.labelsVotes[i].qtyVotes = stage.qtyVotes[i];
        data.alreadyCompleted = stage.completedBy.Contains(UserId);
        data.alreadyLiked = stage.likedBy.Contains(UserId);
        data.alreadyVoted = stage.votedBy.Contains(UserId);
        return data;
    }

    List<WorkshopStageData> ToStageList(List<GameServerStage> stages, WorkshopStageData.StageType stageType)
    {
        return stages.Select(s => ToStageData(s, stageType)).ToList();
    }

    public void CanCreateWorkshopStage()
    {
        Request(() => Server.CanCreateStage(UserId), ok =>
        {
            if (ok)
                ScreenManager.Instance.screenWorkshop.ConfirmCreateWorkshopStage();
            else
                ScreenPopup.Instance.ShowPopupOk("Message", "WorkshopStagesLimit");
        });
    }

    /// <summary>
    /// The stage gets its id from the server.
    /// </summary>
    public void SaveStage(WorkshopStageData stageData)
    {
        // No id is set here; the server's id is written back into stageData when the answer
        // arrives.
        GameServerStage stage = new GameServerStage
        {
            userId = UserId, username = AccountManager.Instance.Username, world = (int)stageData.world, contentLevel = stageData.contentLevel,
            stringStage = stageData.stringStage, width = stageData.width, height = stageData.height, isPuzzle = stageData.isPuzzle, qtyEnemies = stageData.qtyEnemies
        };
        Request(() => Server.SaveStage(stage), stageId =>
        {
            stageData.stageID = stageId;
            ScreenManager.Instance.screenWorkshopCreateMode.OnCompleteSaveStage(stageData);
        });
    }

    public void GetMyStages()
    {
        Request(() => Server.GetMyStages(UserId), stages =>
        {
            // Stored even when empty; an empty list shows the no-stages message instead of the
            // list.
            WorkshopManager.Instance.myStages = ToStageList(stages, WorkshopStageData.StageType.Custom);
            if (stages.Count == 0)
                ScreenManager.Instance.screenWorkshop.StartCoroutine(ScreenManager.Instance.screenWorkshop.ShowNoStagesCreated());
            else
                ScreenManager.Instance.screenWorkshop.CreateMyStagesList(WorkshopManager.Instance.myStages);
        });
    }

    public void GetNewestStages()
    {
        Request(() => Server.GetNewestStages(), stages =>
        {
            WorkshopManager.Instance.newestStages = ToStageList(stages, WorkshopStageData.StageType.Newest);
            ScreenManager.Instance.screenWorkshop.CreateNewestStagesList(WorkshopManager.Instance.newestStages);
        });
    }

    public void GetRecentPlayedStages()
    {
        Request(() => Server.GetStages(SaveManager.Instance.recentPlayedStagesIds), stages =>
        {
            WorkshopManager.Instance.recentPlayedStages = ToStageList(stages, WorkshopStageData.StageType.RecentPlayed);
            ScreenManager.Instance.screenWorkshop.CreateRecentPlayedStagesList(WorkshopManager.Instance.recentPlayedStages);
        });
    }

    /// <summary>
    /// The dropdown lists the worlds by save id (World - 2), then the test room.
    /// </summary>
    public void GetTopStages(int dropdownIndex, bool isTestRoom)
    {
        // Example: dropdown index 0 asks for world 2. The test room ignores the index for the
        // query, but the result is still stored under dropdownIndex.
        int world = isTestRoom ? (int)LocationManager.World.TestRoom : dropdownIndex + 2;
        Request(() => Server.GetTopStages(world), stages =>
        {
            // allTopStages is indexed by dropdown position, not by world id.
            WorkshopManager.Instance.allTopStages[dropdownIndex] = ToStageList(stages, WorkshopStageData.StageType.Top);
            ScreenManager.Instance.screenWorkshop.CreateTopStagesList(WorkshopManager.Instance.allTopStages[dropdownIndex]);
        });
    }

    /// <summary>
    /// Random stages are played without a row's lock checks: only those of worlds and content the
    /// player has unlocked are kept.
    /// </summary>
    public void GetRandomStages()
    {
        WorkshopManager workshop = WorkshopManager.Instance;
        Request(() => Server.GetRandomStages(UserId), stages =>
        {
            // A stage is kept only if its world is unlocked, its content level is at most the
            // current one and that content exists in this version; when none remain, a popup shows
            // instead of a stage.
            workshop.randomStages = ToStageList(stages, WorkshopStageData.StageType.Random).FindAll(s => workshop.IsWorkshopWorldUnlocked(s.world)
                && s.contentLevel <= workshop.CurrentWorkshopContentLevel() && workshop.IsContentAvailableInThisVersion(s.contentLevel));
            if (workshop.randomStages.Count > 0)
                ScreenManager.Instance.screenWorkshop.PlayRandomStage();
            else
                ScreenPopup.Instance.ShowPopupOk("Message", "NoStagesFound");
        });
    }

    public void GetStageById(int stageId)
    {
        Request(() => Server.GetStage(stageId), stage =>
        {
            // A null answer means no stage with that id.
            if (stage == null)
            {
                ScreenPopup.Instance.ShowPopupOk("Message", "StageNotFound");
                return;
            }
            WorkshopManager.Instance.searchedStage = ToStageData(stage, WorkshopStageData.StageType.Search);
            ScreenManager.Instance.screenWorkshop.PlaySearchedStage();
        });
    }

    public void GetFilteredStages(int world, int difficulty, int puzzle, int fun, int noEnemies)
    {
        Request(() => Server.GetFilteredStages(world, difficulty, puzzle, fun, noEnemies), stages =>
        {
            WorkshopManager.Instance.filteredStages = ToStageList(stages, WorkshopStageData.StageType.Discover);
            // The filtered list is stored even when empty; only a non-empty one is shown.
            if (stages.Count > 0)
                ScreenManager.Instance.screenWorkshop.CreateDiscoverStagesList(WorkshopManager.Instance.filteredStages);
            else
                ScreenPopup.Instance.ShowPopupOk("Message", "NoStagesFound");
        });
    }

    public void SubmitStageInteraction(int stageId, bool played, bool completed, bool liked, int vote)
    {
        // The interaction call returns nothing, so true stands in as the answer and the callback
        // is empty.
        Request(() => { Server.SubmitStageInteraction(UserId, stageId, played, completed, liked, vote); return true; }, ok => { });
    }
    #endregion
}
