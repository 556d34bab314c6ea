using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SaveManager's community-stage log (needs WorkshopStageData): recently played stage ids, and the
/// play, like and vote of a stage, sent to the server.
/// </summary>
public partial class SaveManager
{
    bool likedStage;
    int votedStage = -1;

    /// <summary>
    /// Counts a play on the server and keeps the stage first among the recent ones. Stages being
    /// made in create mode are not on the server.
    /// </summary>
    public void LogPlayedStage(WorkshopStageData stageData)
    {
        if (stageData.stageType == WorkshopStageData.StageType.LocalCreation)
            return;

        stageData.qtyPlays++;
        recentPlayedStagesIds.Remove(stageData.stageID);
        recentPlayedStagesIds.Insert(0, stageData.stageID);
        if (recentPlayedStagesIds.Count > maxRecentPlayedStages)
            recentPlayedStagesIds.RemoveAt(maxRecentPlayedStages);
        PlayerPrefs.SetString("RecentPlayedStages", string.Join(",", recentPlayedStagesIds));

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
        stageData.alreadyVoted = true;
        votedStage = voteId;
    }

    /// <summary>
    /// Sent when the stage-completed screen closes: the completion, with the like and vote given there.
    /// </summary>
    public void SubmitStageInteractionToServer(int stageId)
    {
        InternetChecker.Instance.CheckInternetAndExecuteOnServer("SubmitStageInteraction", new object[] { stageId, false, true, likedStage, votedStage }, false);
        likedStage = false;
        votedStage = -1;
    }
}
