using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ServerManager's community-stage requests (need WorkshopManager and WorkshopStageData).
/// </summary>
public partial class ServerManager
{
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
        int world = isTestRoom ? (int)LocationManager.World.TestRoom : dropdownIndex + 2;
        Request(() => Server.GetTopStages(world), stages =>
        {
            WorkshopManager.Instance.allTopStages[dropdownIndex] = ToStageList(stages, WorkshopStageData.StageType.Top);
            ScreenManager.Instance.screenWorkshop.CreateTopStagesList(WorkshopManager.Instance.allTopStages[dropdownIndex]);
        });
    }

    public void GetRandomStages()
    {
        Request(() => Server.GetRandomStages(UserId), stages =>
        {
            WorkshopManager.Instance.randomStages = ToStageList(stages, WorkshopStageData.StageType.Random);
            if (stages.Count > 0)
                ScreenManager.Instance.screenWorkshop.PlayRandomStage();
            else
                ScreenPopup.Instance.ShowPopupOk("Message", "NoStagesFound");
        });
    }

    public void GetStageById(int stageId)
    {
        Request(() => Server.GetStage(stageId), stage =>
        {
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
            if (stages.Count > 0)
                ScreenManager.Instance.screenWorkshop.CreateDiscoverStagesList(WorkshopManager.Instance.filteredStages);
            else
                ScreenPopup.Instance.ShowPopupOk("Message", "NoStagesFound");
        });
    }

    public void SubmitStageInteraction(int stageId, bool played, bool completed, bool liked, int vote)
    {
        Request(() => { Server.SubmitStageInteraction(UserId, stageId, played, completed, liked, vote); return true; }, ok => { });
    }
}
