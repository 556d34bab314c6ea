using UnityEngine;

/// <summary>
/// A workshop stage as saved and shared: its grid string (see WorkshopStage.GetStageString), its
/// author and what the community did with it (plays, clears, likes, label votes).
/// </summary>
public class WorkshopStageData
{
    /// <summary>Also the index of WorkshopManager.rewards.</summary>
    public enum StageType
    {
        Custom,
        Newest,
        Random,
        Top,
        Discover,
        Search,
        RecentPlayed,
        LocalCreation
    }

    /// <summary>Labels in the order challenging, boring, chaotic, fun.</summary>
    public struct LabelVote
    {
        public int qtyVotes;
    }

    public int stageID;
    public string username;
    public LocationManager.World world;
    public int contentLevel;
    public string stringStage;
    public int width;
    public int height;
    public bool isPuzzle;
    public int qtyEnemies;
    public StageType stageType = StageType.LocalCreation;

    public int qtyPlays;
    public int qtyCompleted;
    public int qtyLikes;
    public LabelVote[] labelsVotes = new LabelVote[4];
    public bool alreadyVoted;
    public bool alreadyLiked;
    public bool alreadyCompleted;
    public Texture thumbnail;

    /// <summary>Coins the last completion earned: only the first one pays.</summary>
    public int StageReward { get; private set; }

    public WorkshopStageData(int userId, string username, LocationManager.World world, int contentLevel, string stringStage, int width, int height, bool isPuzzle, int qtyEnemies)
    {
        this.username = username;
        this.world = world;
        this.contentLevel = contentLevel;
        this.stringStage = stringStage;
        this.width = width;
        this.height = height;
        this.isPuzzle = isPuzzle;
        this.qtyEnemies = qtyEnemies;
    }

    public string StageIDBase36
    {
        get { return Base36.Encode(stageID); }
    }

    /// <summary>The world's save id (Forest 0).</summary>
    public int WorldId
    {
        get { return (int)world - 2; }
    }

    public void AddLabelVote(int labelId)
    {
        labelsVotes[labelId].qtyVotes++;
    }

    public void Complete()
    {
        StageReward = alreadyCompleted ? 0 : WorkshopManager.rewards[(int)stageType].qtyCoins;
        alreadyCompleted = true;
        qtyCompleted++;
    }
}
