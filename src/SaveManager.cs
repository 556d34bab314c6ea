/*
 * Keeps the player's save in PlayerPrefs, one key per value, behind properties that read and write
 * the key on each access. LoadGame fills the stage fields and the recent-stage list and applies
 * the saved settings, so it has to run before SaveProgress, GetLocalSaveUserData or LogPlayedStage
 * use those fields. Setters for values that are copied into UserData call Stamp, so LastSaveDate
 * follows the last change to the cloud part of the save. LoadGameFromServer and EraseSave rewrite
 * the keys and then call LoadGame again to rebuild the fields. The workshop members hold a like
 * and a vote in memory until SubmitStageInteractionToServer sends them together and clears them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The local save: every value lives in PlayerPrefs. Coins and gems are stored scrambled by
/// EncryptorDecryptor. The stage progress is kept in fields (loaded by LoadGame, written by
/// SaveProgress). Values that go to the cloud copy (UserData) also stamp LastSaveDate.
/// </summary>
public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; until Awake has run, the getter looks up a SaveManager in the scene instead.
    /// </summary>
    static SaveManager instance;
    public static SaveManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<SaveManager>();
            }
            return instance;
        }
    }

    public const int qtyWorlds = 3;
    /// <summary>
    /// The recent-stage list is trimmed back to this length after each new entry.
    /// </summary>
    const int maxRecentPlayedStages = 20;

    public int currentWorldId;
    public int currentStageId;
    /// <summary>
    /// One hard-stage progress value per world, indexed by world id. LoadGame keeps it at least
    /// qtyWorlds long.
    /// </summary>
    public int[] currentHardStageIds;
    /// <summary>
    /// Most recent first, without duplicates, as maintained by LogPlayedStage.
    /// </summary>
    public List<int> recentPlayedStagesIds;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Reads the stage fields back from the save. It is also the last step of LoadGameFromServer
    /// and EraseSave.
    /// </summary>
    public void LoadGame()
    {
        // A new save starts with full energy and tickets.
        if (PlayerPrefs.GetInt("SaveCreated") == 0)
        {
            // "SaveCreated" is 0 only on a fresh save or after PlayerPrefs.DeleteAll, so the
            // refill happens once per save.
            Energy = EnergySystem.maximumEnergy;
            DungeonTickets = DungeonTicketSystem.maximumTickets;
            WorkshopTickets = WorkshopTicketSystem.maximumTickets;
            PlayerPrefs.SetInt("SaveCreated", 1);
        }
        currentWorldId = PlayerPrefs.GetInt("CurrentWorldId");
        currentStageId = PlayerPrefs.GetInt("CurrentStageId");
        // "0,0,0" is used only when the key is missing. A stored empty string yields an empty list
        // instead, and the resize below covers that.
        currentHardStageIds = ParseIds(PlayerPrefs.GetString("CurrentHardStageIds", "0,0,0")).ToArray();
        // Pads with zeros. For example, a stored "" becomes [0,0,0], and a stored "4,2" becomes
        // [4,2,0].
        if (currentHardStageIds.Length < qtyWorlds)
            Array.Resize(ref currentHardStageIds, qtyWorlds);
        recentPlayedStagesIds = ParseIds(PlayerPrefs.GetString("RecentPlayedStages"));
        // These calls decrypt the stored coins and gems so the counters show the loaded values.
        ScreenManager.Instance.UpdateCoins(Coins.ToString());
        ScreenManager.Instance.UpdateGems(Gems.ToString());

        // The welcome pack runs for 24 hours from the first boot.
        if (string.IsNullOrEmpty(WelcomePackStartTime))
            WelcomePackStartTime = DateTime.Now.ToString();

        // The saved settings are put in force: volumes, control scheme and d-pad position.
        DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel = NGUITools.soundVolume = SoundVolume;
        DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = MusicVolume;
        InputManager.Instance.SetControlScheme(ControlType);
        InputManager.Instance.SetDpadPosition(DpadPosition);
        // A paying user is shown no interstitials, in later sessions too.
        if (PayingUser)
            AdsManager.Instance.adsDisabled = true;
    }

    /// <summary>
    /// Writes the stage progress fields (normal and hard) to the save.
    /// </summary>
    public void SaveProgress()
    {
        PlayerPrefs.SetInt("CurrentWorldId", currentWorldId);
        PlayerPrefs.SetInt("CurrentStageId", currentStageId);
        // Written as "a,b,c", the format that ParseIds reads back in LoadGame.
        PlayerPrefs.SetString("CurrentHardStageIds", string.Join(",", currentHardStageIds));
        Stamp();
    }

    static List<int> ParseIds(string ids)
    {
        // Empty pieces are dropped, so "" gives an empty list and "3,,5" gives [3,5]. A piece that
        // is not an integer makes int.Parse throw a FormatException.
        return ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
    }

    /// <summary>
    /// Every change of cloud-saved data marks the save's date, shown by the save-conflict screen.
    /// </summary>
    void Stamp()
    {
        PlayerPrefs.SetString("LastSaveDate", DateTime.Now.ToString());
    }

    /// <summary>
    /// A missing or empty key reads as 0. Otherwise the stored text goes through the same
    /// EncryptDecrypt call that SetSecureInt used to store it, and the result is parsed as an int.
    /// </summary>
    int GetSecureInt(string key)
    {
        string value = PlayerPrefs.GetString(key);
        return string.IsNullOrEmpty(value) ? 0 : int.Parse(EncryptorDecryptor.EncryptDecrypt(value));
    }

    void SetSecureInt(string key, int value)
    {
        // Stored as a scrambled string rather than with SetInt, so the plain number does not
        // appear in PlayerPrefs.
        PlayerPrefs.SetString(key, EncryptorDecryptor.EncryptDecrypt(value.ToString()));
        Stamp();
    }

    /// <summary>
    /// Any stored int other than 1 reads as false, and so does a missing key.
    /// </summary>
    bool GetBool(string key) { return PlayerPrefs.GetInt(key) == 1; }
    void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }
    /// <summary>
    /// These two helpers are for values included in UserData, which is why they stamp.
    /// </summary>
    void SetSavedInt(string key, int value) { PlayerPrefs.SetInt(key, value); Stamp(); }
    void SetSavedString(string key, string value) { PlayerPrefs.SetString(key, value); Stamp(); }

    #region MONEY
    public int Coins
    {
        get { return GetSecureInt("Coins"); }
        // Updates the on-screen counter on every change, including changes from spending and from
        // a cloud load.
        set { SetSecureInt("Coins", value); ScreenManager.Instance.UpdateCoins(value.ToString()); }
    }

    public int Gems
    {
        get { return GetSecureInt("Gems"); }
        set { SetSecureInt("Gems", value); ScreenManager.Instance.UpdateGems(value.ToString()); }
    }

    /// <summary>
    /// Only checks the amounts and spends nothing. The caller deducts afterwards.
    /// </summary>
    public bool CanSpendCoinsAndGems(int coins, int gems)
    {
        // Each getter decrypts again here, so the check uses the values currently stored.
        if (coins <= Coins && gems <= Gems)
            return true;

        AskOpenShop();
        return false;
    }

    public bool TrySpendCoins(int qty)
    {
        // A zero or negative amount succeeds and leaves the balance unchanged.
        if (qty <= 0)
            return true;
        if (qty > Coins)
        {
            AskOpenShop();
            return false;
        }
        // This reads through the getter and writes through the setter, so the new amount is stored
        // encrypted, stamped and shown. For example, 50 coins minus 20 stores and shows 30.
        Coins -= qty;
        return true;
    }

    public bool TrySpendGems(int qty)
    {
        if (qty <= 0)
            return true;
        if (qty > Gems)
        {
            AskOpenShop();
            return false;
        }
        Gems -= qty;
        return true;
    }

    /// <summary>
    /// Not enough money: the answers go to ScreenManager by name.
    /// </summary>
    void AskOpenShop()
    {
        ScreenPopup.Instance.ShowPopupYesNo(ScreenManager.Instance.gameObject, "Message", "NotEnoughMoney", "OpenShopScreen", "DenyOpenShop");
    }
    #endregion

    #region PROGRESS AND ITEMS
    public bool StageAlreadySkipped(int worldId, int stageId)
    {
        // "SkippedStages" is built as "w,s|w,s|...". Splitting on '|' gives whole "w,s" entries
        // plus one trailing empty entry, and Contains compares whole entries only. So world 1,
        // stage 12 matches "1,12" but not "11,12".
        return PlayerPrefs.GetString("SkippedStages").Split('|').Contains(worldId + "," + stageId);
    }

    public void SetStageSkipped(int worldId, int stageId)
    {
        // The check keeps each world and stage pair in the list at most once.
        if (!StageAlreadySkipped(worldId, stageId))
            SetSavedString("SkippedStages", PlayerPrefs.GetString("SkippedStages") + worldId + "," + stageId + "|");
    }

    public string EquipmentsEquipped
    {
        get { return PlayerPrefs.GetString("EquipmentsEquipped"); }
        set { SetSavedString("EquipmentsEquipped", value); }
    }

    public string EquipmentInventory
    {
        get { return PlayerPrefs.GetString("EquipmentInventory"); }
        set { SetSavedString("EquipmentInventory", value); }
    }

    public int AccessorySlots
    {
        get { return PlayerPrefs.GetInt("AccessorySlots"); }
        set { SetSavedInt("AccessorySlots", value); }
    }

    public int CurrentAvatar
    {
        get { return PlayerPrefs.GetInt("CurrentAvatar"); }
        set { SetSavedInt("CurrentAvatar", value); }
    }

    public string AvatarInventory
    {
        get { return PlayerPrefs.GetString("AvatarInventory"); }
        set { SetSavedString("AvatarInventory", value); }
    }

    public string HousePlacedItems
    {
        get { return PlayerPrefs.GetString("HousePlacedItems"); }
        set { SetSavedString("HousePlacedItems", value); }
    }

    public string HouseInventory
    {
        get { return PlayerPrefs.GetString("HouseInventory"); }
        set { SetSavedString("HouseInventory", value); }
    }
    #endregion

    #region ENERGY, TICKETS AND TIMERS
    /// <summary>
    /// Energy, tickets and the timers below are not part of UserData, so their setters leave
    /// LastSaveDate alone.
    /// </summary>
    public int Energy
    {
        get { return PlayerPrefs.GetInt("Energy"); }
        set { PlayerPrefs.SetInt("Energy", value); }
    }

    public string LocalTimeRefilledEnergy
    {
        get { return PlayerPrefs.GetString("LocalTimeRefilledEnergy"); }
        set { PlayerPrefs.SetString("LocalTimeRefilledEnergy", value); }
    }

    public string ServerTimeRefilledEnergy
    {
        get { return PlayerPrefs.GetString("ServerTimeRefilledEnergy"); }
        set { PlayerPrefs.SetString("ServerTimeRefilledEnergy", value); }
    }

    public int DungeonTickets
    {
        get { return PlayerPrefs.GetInt("DungeonTickets"); }
        set { PlayerPrefs.SetInt("DungeonTickets", value); }
    }

    public string ServerTimeRefilledDungeonTicket
    {
        get { return PlayerPrefs.GetString("ServerTimeRefilledDungeonTicket"); }
        set { PlayerPrefs.SetString("ServerTimeRefilledDungeonTicket", value); }
    }

    public int WorkshopTickets
    {
        get { return PlayerPrefs.GetInt("WorkshopTickets"); }
        set { PlayerPrefs.SetInt("WorkshopTickets", value); }
    }

    public string ServerTimeRefilledWorkshopTicket
    {
        get { return PlayerPrefs.GetString("ServerTimeRefilledWorkshopTicket"); }
        set { PlayerPrefs.SetString("ServerTimeRefilledWorkshopTicket", value); }
    }

    public int CurrentDailyRewardDay
    {
        get { return PlayerPrefs.GetInt("CurrentDailyRewardDay"); }
        set { PlayerPrefs.SetInt("CurrentDailyRewardDay", value); }
    }

    public string ServerTimeGotDailyReward
    {
        get { return PlayerPrefs.GetString("ServerTimeGotDailyReward"); }
        set { PlayerPrefs.SetString("ServerTimeGotDailyReward", value); }
    }

    public string LocalTimeGotDailyReward
    {
        get { return PlayerPrefs.GetString("LocalTimeGotDailyReward"); }
        set { PlayerPrefs.SetString("LocalTimeGotDailyReward", value); }
    }

    public string ServerTimeGotTimedChest
    {
        get { return PlayerPrefs.GetString("ServerTimeGotTimedChest"); }
        set { PlayerPrefs.SetString("ServerTimeGotTimedChest", value); }
    }

    public string LocalTimeGotTimedChest
    {
        get { return PlayerPrefs.GetString("LocalTimeGotTimedChest"); }
        set { PlayerPrefs.SetString("LocalTimeGotTimedChest", value); }
    }

    /// <summary>
    /// Never got: a time long past, so the first free gem is ready.
    /// </summary>
    public string TimeGotFreeGems
    {
        // DateTime.MinValue is the default when the key is missing.
        get { return PlayerPrefs.GetString("TimeGotFreeGems", DateTime.MinValue.ToString()); }
        set { PlayerPrefs.SetString("TimeGotFreeGems", value); }
    }

    public string WelcomePackStartTime
    {
        get { return PlayerPrefs.GetString("WelcomePackStartTime"); }
        set { PlayerPrefs.SetString("WelcomePackStartTime", value); }
    }

    public bool WelcomePackAvailable()
    {
        // The start time is parsed with the current culture, the same culture that
        // DateTime.Now.ToString used when LoadGame wrote it. For example, a start at 10:00 keeps
        // the pack available until 10:00 the next day, unless WelcomePackEnded was set earlier.
        return !GetBool("WelcomePackEnded") && DateTime.Now < DateTime.Parse(WelcomePackStartTime).AddHours(24);
    }

    public void SetWelcomePackEnd()
    {
        SetBool("WelcomePackEnded", true);
    }
    #endregion

    #region FLAGS
    public int BootCount
    {
        get { return PlayerPrefs.GetInt("BootCount"); }
        set { PlayerPrefs.SetInt("BootCount", value); }
    }

    public bool VisitedTown
    {
        get { return GetBool("VisitedTown"); }
        set { SetBool("VisitedTown", value); }
    }

    public bool VisitedCheckpoint
    {
        get { return GetBool("VisitedCheckpoint"); }
        set { SetBool("VisitedCheckpoint", value); }
    }

    public bool WorkshopUnlocked
    {
        get { return GetBool("WorkshopUnlocked"); }
        // Unlike the other flags here, this one and InfinityEnergy are copied into UserData, so
        // they stamp.
        set { SetBool("WorkshopUnlocked", value); Stamp(); }
    }

    public bool InfinityEnergy
    {
        get { return GetBool("InfinityEnergy"); }
        set { SetBool("InfinityEnergy", value); Stamp(); }
    }

    public bool PayingUser
    {
        get { return GetBool("PayingUser"); }
        set { SetBool("PayingUser", value); }
    }

    public bool AnalyticsBlocked
    {
        get { return GetBool("AnalyticsBlocked"); }
        set { SetBool("AnalyticsBlocked", value); }
    }

    public bool GameServicesSignedIn
    {
        get { return GetBool("GameServicesSignedIn"); }
        set { SetBool("GameServicesSignedIn", value); }
    }

    public bool StartedTownTutorialAndHaventCompleted
    {
        get { return GetBool("StartedTownTutorialAndHaventCompleted"); }
        set { SetBool("StartedTownTutorialAndHaventCompleted", value); }
    }
    #endregion

    #region SETTINGS
    public float MusicVolume
    {
        // Stored as a string in the invariant culture, so a value such as "0.5" parses the same
        // way under any system locale. A missing key means full volume.
        get { return float.Parse(PlayerPrefs.GetString("MusicVolume", "1"), CultureInfo.InvariantCulture); }
        set { PlayerPrefs.SetString("MusicVolume", value.ToString(CultureInfo.InvariantCulture)); }
    }

    public float SoundVolume
    {
        get { return float.Parse(PlayerPrefs.GetString("SoundVolume", "1"), CultureInfo.InvariantCulture); }
        set { PlayerPrefs.SetString("SoundVolume", value.ToString(CultureInfo.InvariantCulture)); }
    }

    public InputManager.ControlType ControlType
    {
        // A missing key reads as 0, which is the enum member whose value is 0.
        get { return (InputManager.ControlType)PlayerPrefs.GetInt("ControlType"); }
        set { PlayerPrefs.SetInt("ControlType", (int)value); }
    }

    public InputManager.DpadPosition DpadPosition
    {
        get { return (InputManager.DpadPosition)PlayerPrefs.GetInt("DpadPosition"); }
        set { PlayerPrefs.SetInt("DpadPosition", (int)value); }
    }

    /// <summary>
    /// The same key LoadingScene reads at boot.
    /// </summary>
    public void ChangeLanguage(string languageName)
    {
        PlayerPrefs.SetString("Language", languageName);
        Localization.language = languageName;
    }
    #endregion

    #region CLOUD SAVE
    /// <summary>
    /// The part of the save that is kept on the server.
    /// </summary>
    public UserData GetLocalSaveUserData()
    {
        // This is a snapshot of the values at the moment of the call. The saved date falls back to
        // the current time when nothing has stamped the save yet.
        return new UserData
        {
            coins = Coins,
            gems = Gems,
            worldId = currentWorldId,
            stageId = currentStageId,
            hardStageIds = string.Join(",", currentHardStageIds),
            skippedStages = PlayerPrefs.GetString("SkippedStages"),
            equipmentsEquipped = EquipmentsEquipped,
            equipmentInventory = EquipmentInventory,
            accessorySlots = AccessorySlots,
            currentAvatar = CurrentAvatar,
            avatarInventory = AvatarInventory,
            housePlacedItems = HousePlacedItems,
            houseInventory = HouseInventory,
            workshopUnlocked = WorkshopUnlocked,
            infinityEnergy = InfinityEnergy,
            lastSaveDate = PlayerPrefs.GetString("LastSaveDate", DateTime.Now.ToString())
        };
    }

    /// <summary>
    /// The cloud copy replaces the local one; the equipment and avatar are put on again.
    /// </summary>
    public void LoadGameFromServer(UserData data)
    {
        // Coins, gems and the properties below go through their setters, which stamp LastSaveDate
        // with the current time. The world, stage and skip keys are written directly and do not
        // stamp.
        Coins = data.coins;
        Gems = data.gems;
        PlayerPrefs.SetInt("CurrentWorldId", data.worldId);
        PlayerPrefs.SetInt("CurrentStageId", data.stageId);
        PlayerPrefs.SetString("CurrentHardStageIds", data.hardStageIds);
        PlayerPrefs.SetString("SkippedStages", data.skippedStages);
        EquipmentsEquipped = data.equipmentsEquipped;
        EquipmentInventory = data.equipmentInventory;
        AccessorySlots = data.accessorySlots;
        CurrentAvatar = data.currentAvatar;
        AvatarInventory = data.avatarInventory;
        HousePlacedItems = data.housePlacedItems;
        HouseInventory = data.houseInventory;
        WorkshopUnlocked = data.workshopUnlocked;
        InfinityEnergy = data.infinityEnergy;
        // Written after every stamping setter, so the cloud copy's own date is the one that
        // remains.
        PlayerPrefs.SetString("LastSaveDate", data.lastSaveDate);
        // Rebuilds the stage fields and the recent list from the keys just written. "SaveCreated"
        // is normally already set at this point, so energy and tickets are not refilled.
        LoadGame();

        // Equipment and avatars are reloaded after the save keys hold the cloud values, so these
        // managers read the new data.
        PlayerEquipmentManager.Instance.LoadEquipments();
        PlayerAvatarManager.Instance.LoadAvatars();
    }

    /// <summary>
    /// Wipes the whole save, account included.
    /// </summary>
    public void EraseSave()
    {
        // Every key is removed, including "SaveCreated", "Language" and the flags.
        PlayerPrefs.DeleteAll();
        // Because "SaveCreated" is now 0, this refills energy and tickets and restarts the welcome
        // pack from the current time.
        LoadGame();
    }
    #endregion

    #region WORKSHOP
    /// <summary>
    /// These are held in memory only until SubmitStageInteractionToServer sends them.
    /// </summary>
    bool likedStage;
    /// <summary>
    /// -1 means no vote. It is also the value sent when the player did not vote.
    /// </summary>
    int votedStage = -1;

    /// <summary>
    /// Counts a play on the server and keeps the stage first among the recent ones. Stages being
    /// made in create mode are not on the server.
    /// </summary>
    public void LogPlayedStage(WorkshopStageData stageData)
    {
        if (stageData.stageType == WorkshopStageData.StageType.LocalCreation)
            return;

        // The counter changes only on the passed object. The server is told about the play through
        // the call at the end.
        stageData.qtyPlays++;
        // Removing the id first and then inserting it at index 0 moves a replayed stage to the
        // front without duplicating it.
        recentPlayedStagesIds.Remove(stageData.stageID);
        recentPlayedStagesIds.Insert(0, stageData.stageID);
        // Only one id is added per call, so the list is at most one over the limit. Removing index
        // 20 drops the oldest entry.
        if (recentPlayedStagesIds.Count > maxRecentPlayedStages)
            recentPlayedStagesIds.RemoveAt(maxRecentPlayedStages);
        PlayerPrefs.SetString("RecentPlayedStages", string.Join(",", recentPlayedStagesIds));

        // The arguments are positional: the stage id, true in the second slot for a play, and
        // false, false, -1 in the remaining slots.
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("SubmitStageInteraction", new object[] { stageData.stageID, true, false, false, -1 }, false);
    }

    public void LogLikedStage(WorkshopStageData stageData)
    {
        if (stageData.alreadyLiked)
            return;
        stageData.alreadyLiked = true;
        stageData.qtyLikes++;
        likedStage = true;
    }

    public void LogVotedStage(WorkshopStageData stageData, int voteId)
    {
        // A second call replaces the stored vote with the latest voteId.
        stageData.alreadyVoted = true;
        votedStage = voteId;
    }

    /// <summary>
    /// Sent when the stage-completed screen closes: the completion, with the like and vote given there.
    /// </summary>
    public void SubmitStageInteractionToServer(int stageId)
    {
        // Here the third slot is true, and the stored like and vote fill the last two slots.
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("SubmitStageInteraction", new object[] { stageId, false, true, likedStage, votedStage }, false);
        // Reset so the next stage starts with no like and no vote.
        likedStage = false;
        votedStage = -1;
    }
    #endregion
}
