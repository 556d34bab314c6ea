/*
 * Serves dungeon stage prefabs in order, picks chest rewards and switches the dungeon music.
 * LoadDungeon gathers the stages under parentsStages once: a shuffled pool of first rooms, plus,
 * for each difficulty group, shuffled pools of stages entered from the left and from below.
 * InitDungeon resets the run counters and calls LoadDungeon; GetFirstStage and GetCurrentStage
 * then hand out prefabs round-robin from those pools. When the completed count hits a multiple of
 * qtyStagesBetweenChestRooms, a chest room (or an end room at qtyStagesToFinish) is served
 * instead, and its reward is drawn by SetCurrentChestReward. The playlist methods build a
 * randomized gapless track list and later restore the default playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Random = UnityEngine.Random;
using static Extensions;
using DG.Tweening;

public class DungeonManager : MonoBehaviour
{
    //Stages
    private List<Stage[]> stages = new List<Stage[]>(); // All stages
    /// <summary>
    /// One list per difficulty group, in parentsStages order from element 1. Each holds the
    /// shuffled stages of that group whose start direction is Left.
    /// </summary>
    List<List<Stage>> stagesStartingFromLeft = new List<List<Stage>>();
    /// <summary>
    /// Same grouping as stagesStartingFromLeft, but for stages whose start direction is Down.
    /// </summary>
    List<List<Stage>> stagesStartingFromBottom = new List<List<Stage>>();
    public Transform[] parentsStages;
    /// <summary>
    /// GetCurrentChestRoom uses indices 0–1 when entering from below and 2–3 when entering from the
    /// left, so the order here matters.
    /// </summary>
    [Tooltip("Down to Up, Down to Right, Left to Up, Left to Up")]
    public Stage[] chestRooms;
    /// <summary>
    /// Element 0 is served when entering from below and element 1 for any other direction.
    /// </summary>
    [Tooltip("Down, Left")]
    public Stage[] endDungeonRooms;

    //Level Difficulty
    int qtyDifficultyLevels; // The number of different group of stages
    /// <summary>
    /// CheckAdvanceDifficulty compares qtyStagesCompleted + 2 with the entry at
    /// indexCheckChangeDifficulty, using equality only. For example, entry 3 matches once the count
    /// reaches 1, and entry 8 matches at 6. The 99 entries can't be reached within
    /// qtyStagesToFinish stages.
    /// </summary>
    public readonly int[] levelsToChangeDifficulty = new int[5] { 3, 8, 14, 99, 99 };
    public int currentDifficulty; // Each subarray in the multiarray means a level of difficulty
    Stage[] stagesFirstRoom;
    int lastLoadedStageDifficulty;
    int indexLastLoadedStage = 0;

    //Progress
    public int qtyStagesCompleted = 0;
    public int qtyChestRoomsReached;
    const int stageIntervalChangeDifficulty = 1;
    public const int qtyStagesBetweenChestRooms = 4;
    public const int qtyStagesToFinish = 16;

    private static DungeonManager instance;
    Coroutine routinePlaylist;
    bool playlistStarted = false;
    string[] tracksA = new string[]
    {
        "world_dungeon_level_A1",
        "world_dungeon_level_A2",
    };
    string[] tracksB = new string[]
    {
        "world_dungeon_level_B1",
        "world_dungeon_level_B2",
    };
    string[] tracksT = new string[]
    {
        "world_dungeon_level_t1",
        "world_dungeon_level_t2",
    };
    string[] tracksTEnd = new string[]
    {
        "world_dungeon_level_endt1",
        "world_dungeon_level_endt2",
    };
    int delaySecondsToQueue = 4;
    public struct PlaylistTrackInfo
    {
        public string clipName;
        public int durationMiliseconds;

        public PlaylistTrackInfo(string clipName, int durationMiliseconds)
        {
            this.clipName = clipName;
            this.durationMiliseconds = durationMiliseconds;
        }
    }

    List<MusicSetting> randomDungeonPlaylistMusics = new List<MusicSetting>();
    /// <summary>
    /// Entry n - 1 is the reward level (1–3) for the nth chest room reached. For example, the third
    /// chest room uses level 2.
    /// </summary>
    public readonly int[] chestRewardSequence = new int[10] { 1, 1, 2, 3, 2, 2, 2, 2, 2, 3 };
    /// <summary>
    /// Static tables shared by all instances. Assigning an entry to currentChestReward copies the
    /// struct, but its coinPacks still refers to the same list.
    /// </summary>
    public static ChestReward[] chestRewardsLv1 = new ChestReward[]
    {
        new ChestReward(13, RewardType.Equipment, PlayerEquipment.Category.Shirt, 28, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 2),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 10),
        }),
        new ChestReward(8, RewardType.HouseDecoration, DecorationItem.Category.Seat, 5),
        new ChestReward(8, RewardType.HouseDecoration, DecorationItem.Category.Seat, 3),
        new ChestReward(8, RewardType.HouseDecoration, DecorationItem.Category.Seat, 2),
        new ChestReward(8, RewardType.HouseDecoration, DecorationItem.Category.Seat, 1),

        new ChestReward(5, RewardType.Coins, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 5),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 9)
        }),
        new ChestReward(10, RewardType.Coins, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 2),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 10),
        }),
        new ChestReward(10, RewardType.Coins, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 4),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 8),
        }),
        new ChestReward(15, RewardType.HouseDecoration, DecorationItem.Category.Decorative, 3),
        new ChestReward(15, RewardType.HouseDecoration, DecorationItem.Category.DecorativeWall, 4),
    };
    public static ChestReward[] chestRewardsLv2 = new ChestReward[]
    {
        new ChestReward(20, RewardType.CoinsAndGems, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 10),
        }, 1),
        new ChestReward(10, RewardType.CoinsAndGems, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 3),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 5),
        }, 1),
        new ChestReward(10, RewardType.CoinsAndGems, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 5),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 5),
        }, 2),
        new ChestReward(10, RewardType.HouseDecoration, DecorationItem.Category.DecorativeWall, 1),
        new ChestReward(5, RewardType.HouseDecoration, DecorationItem.Category.Decorative, 7),
        new ChestReward(5, RewardType.HouseDecoration, DecorationItem.Category.Decorative, 11),
        new ChestReward(5, RewardType.HouseDecoration, DecorationItem.Category.Decorative, 12),
        new ChestReward(8, RewardType.HouseDecoration, DecorationItem.Category.Carpet, 4),
        new ChestReward(8, RewardType.HouseDecoration, DecorationItem.Category.Carpet, 11),
        new ChestReward(9, RewardType.HouseDecoration, DecorationItem.Category.Carpet, 20),
        new ChestReward(10, RewardType.HouseDecoration, DecorationItem.Category.Seat, 41),
    };
    public static ChestReward[] chestRewardsLv3 = new ChestReward[]
    {
        new ChestReward(10, RewardType.CoinsAndGems, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 4),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 4),
        }, 3),
        new ChestReward(9, RewardType.HouseDecoration, DecorationItem.Category.DecorativeWall, 3),
        new ChestReward(9, RewardType.HouseDecoration, DecorationItem.Category.Decorative, 9),
        new ChestReward(9, RewardType.HouseDecoration, DecorationItem.Category.Carpet, 1),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Accessory, 8, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Silver, 5),
        }),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Accessory, 9, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 2),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 4),
        }),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Accessory, 25, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 2),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 4),
        }, 3),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Accessory, 16, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 2),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 8),
        }),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Accessory, 15, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 2),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 8),
        }),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Shirt, 6, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 4),
        }),
        new ChestReward(9, RewardType.Equipment, PlayerEquipment.Category.Shirt, 8, new List<ItemManager.CoinTypePack>
        {
            new ItemManager.CoinTypePack(ItemManager.CoinType.Rainbow, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Blue, 1),
            new ItemManager.CoinTypePack(ItemManager.CoinType.Gold, 4),
        }),
    };

    // Reward
    public ChestReward currentChestReward;
    public int currentChestRewardLevel;

    bool alreadyLoadedDungeon;
    bool lastStageWasChestRoom;

    public Stage lastLoadedStagePrefab;


    int indexLoadFirstStages = 0;
    /// <summary>
    /// Per-difficulty cursors into the pools of stages entered from the left and from below. Only
    /// LoadDungeon resets them, and it runs once, so a new run continues the rotation where the
    /// previous run stopped.
    /// </summary>
    int[] indexLoadStagesStartingFromLeft;
    int[] indexLoadStagesStartingFromBottom;
    int indexCheckChangeDifficulty = 0;

    private void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Awake normally sets the instance; FindObjectOfType covers access that happens before Awake
    /// has run.
    /// </summary>
    public static DungeonManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<DungeonManager>();

            return instance;
        }
    }
    /// <summary>
    /// Builds the "DungeonRandom" list from tracks in the "Dungeon" playlist and starts it gapless
    /// with no crossfade. The "Dungeon" playlist must have at least nine tracks. Slot 0 goes first.
    /// Each of four rounds then adds one track from slots 1–2, one or two from 3–4, one or two from
    /// 5–6, and one from 7–8, for 17 to 25 entries in total.
    /// </summary>
    public void StartDungeonPlaylist()
    {
        playlistStarted = true;
        var index = 0;
        var normalTracks = MasterAudio.Instance.musicPlaylists.Find(x => x.playlistName == "Dungeon").MusicSettings; // Track - Gapless Playlist
        MasterAudio.Instance.crossFadeTime = 0;
        MasterAudio.Instance.useGaplessPlaylists = true;
        randomDungeonPlaylistMusics = MasterAudio.Instance.musicPlaylists.Find(x => x.playlistName == "DungeonRandom").MusicSettings;// Groups - Gapless Playlist
        // The list taken from the "DungeonRandom" playlist is emptied and refilled here, so its
        // previous contents are dropped.
        randomDungeonPlaylistMusics.Clear();
        randomDungeonPlaylistMusics.Add(normalTracks[0]);
        for (int i = 0; i < 4; i++)
        {
            // With j limited to 0, this loop always adds exactly one track from slots 1–2.
            for (int j = 0; j < 1; j++)
            {
                if (j == 0 || (j == 1 && Random.Range(0, 2) == 0))
                {
                    index = Random.Range(0, 2);
                    randomDungeonPlaylistMusics.Add(normalTracks[1 + index]);
                }
            }
            for (int j = 0; j < 2; j++)
            {
                if (j == 0 || (j == 1 && Random.Range(0, 2) == 0))
                {
                    // The first pass picks a random track of the pair. The optional second pass,
                    // taken on a 50% roll, picks the other one. For example, if index 1 gives slot
                    // 4, the second pass gives slot 3, so the same track never plays twice in a
                    // row.
                    index = j == 0 ? Random.Range(0, 2) : index == 0 ? 1 : 0;
                    randomDungeonPlaylistMusics.Add(normalTracks[3 + index]);
                }
            }
            for (int j = 0; j < 2; j++)
            {
                if (j == 0 || (j == 1 && Random.Range(0, 2) == 0))
                {
                    index = j == 0 ? Random.Range(0, 2) : index == 0 ? 1 : 0;
                    randomDungeonPlaylistMusics.Add(normalTracks[5 + index]);
                }
            }
            // Each round ends with one random track from slots 7–8.
            index = Random.Range(0, 2);
            randomDungeonPlaylistMusics.Add(normalTracks[7 + index]);

        }
        MasterAudio.ChangePlaylistByName("DungeonRandom", true);
        MasterAudio.FadePlaylistToVolume(1, 0.1f);
        // The slot-0 entry is removed from the list only after the playlist has been switched to
        // and faded in.
        randomDungeonPlaylistMusics.RemoveAt(0);
    }
    /// <summary>
    /// Fades over 0.5 s and then switches playlists 0.6 s later, so the switch happens after the
    /// fade has finished.
    /// </summary>
    public void EndDungeonPlaylist()
    {
        MasterAudio.FadePlaylistToVolume(0, 0.5f);
        // Invoke looks the method up by its name, so this string has to match
        // BackToDefaultPlaylist exactly.
        Invoke("BackToDefaultPlaylist", 0.6f);
    }
    /// <summary>
    /// Turns off the gapless mode that StartDungeonPlaylist enabled, then switches to "Game
    /// Musics".
    /// </summary>
    private void BackToDefaultPlaylist()
    {
        MasterAudio.StopPlaylist();
        MasterAudio.Instance.useGaplessPlaylists = false;
        MasterAudio.ChangePlaylistByName("Game Musics", true);
    }

    /// <summary>
    /// Number of completed stages since the last multiple of qtyStagesBetweenChestRooms. For
    /// example, 6 completed gives 2.
    /// </summary>
    public int ProgressBetweenChestRooms()
    {
        return (qtyStagesCompleted % qtyStagesBetweenChestRooms);
    }
    #region Dungeon Manager
    /// <summary>
    /// qtyChestRoomsReached must be at least 1. GetCurrentStage increments it before calling this
    /// method.
    /// </summary>
    public void SetCurrentChestReward()
    {
        currentChestRewardLevel = chestRewardSequence[qtyChestRoomsReached - 1];
        switch (currentChestRewardLevel)
        {
            // The pick is uniform over the table. The probability field of each entry isn't read
            // here.
            case 1: currentChestReward = chestRewardsLv1[UnityEngine.Random.Range(0, chestRewardsLv1.Length)]; break;
            case 2: currentChestReward = chestRewardsLv2[UnityEngine.Random.Range(0, chestRewardsLv2.Length)]; break;
            case 3: currentChestReward = chestRewardsLv3[UnityEngine.Random.Range(0, chestRewardsLv3.Length)]; break;
        }
    }
    /// <summary>
    /// Runs only once per instance, because later calls return early. A new run therefore reuses
    /// the same shuffled order.
    /// </summary>
    public void LoadDungeon()
    {
        if (alreadyLoadedDungeon)
            return;

        alreadyLoadedDungeon = true;

        // parentsStages[0] holds the first rooms, and every later element is one difficulty group.
        // For example, four parents give groups 0–2.
        qtyDifficultyLevels = parentsStages.Length - 1; // All - The first 1
        indexLoadFirstStages = 0;
        indexLoadStagesStartingFromLeft = new int[qtyDifficultyLevels];
        indexLoadStagesStartingFromBottom = new int[qtyDifficultyLevels];

        stagesStartingFromLeft.Clear();
        stagesStartingFromBottom.Clear();

        // First room
        List<Stage> firstTemp = parentsStages[0].GetComponentsInChildren<Stage>(true).ToList();
        // Shuffle comes from Extensions. It is applied once here, and GetFirstStage then steps
        // through the result in order.
        firstTemp.Shuffle();
        stagesFirstRoom = firstTemp.ToArray();
        // The parents are hidden after their stages are collected. The true passed to
        // GetComponentsInChildren makes inactive children count as well.
        parentsStages[0].gameObject.SetActive(false);
        // Others
        for (int i = 1; i < parentsStages.Length; i++)
        {
            // Every group needs at least one stage starting Left and one starting Down, or
            // GetCurrentStage indexes an empty list.
            List<Stage> temp = parentsStages[i].GetComponentsInChildren<Stage>(true).ToList();
            stagesStartingFromLeft.Add(temp.FindAll(x => x.GetStartDirection() == Direction.Left));
            stagesStartingFromBottom.Add(temp.FindAll(x => x.GetStartDirection() == Direction.Down));
            stagesStartingFromLeft[i - 1].Shuffle();
            stagesStartingFromBottom[i - 1].Shuffle();
            parentsStages[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the counters for a new run. The per-difficulty cursors are left as they are.
    /// </summary>
    public void InitDungeon()
    {
        GameManager.Instance.canReviveWithVideo = true;
        lastStageWasChestRoom = false;
        qtyChestRoomsReached = 0;
        qtyStagesCompleted = 0;
        currentDifficulty = 0;
        indexCheckChangeDifficulty = 0;
        indexLastLoadedStage = -1;
        GameManager.Instance.qtyRevivesInSequence = 0;
        LoadDungeon();
    }

    /// <summary>
    /// Steps through the shuffled first rooms and wraps to 0 after the last one. LoadDungeon must
    /// already have filled stagesFirstRoom.
    /// </summary>
    public Stage GetFirstStage()
    {
        lastLoadedStagePrefab = stagesFirstRoom[indexLoadFirstStages];
        indexLoadFirstStages++;
        if (indexLoadFirstStages >= stagesFirstRoom.Length )
        {
            indexLoadFirstStages = 0;
        }

        return lastLoadedStagePrefab;
    }
    /// <summary>
    /// Counts a stage, then decides what to serve. A multiple of qtyStagesBetweenChestRooms yields
    /// a chest room, or an end room at qtyStagesToFinish; any other count yields the next stage
    /// from the current difficulty pool for this start direction.
    /// </summary>
    public Stage GetCurrentStage(Direction startDirection)
    {
        Stage temp = null;

        qtyStagesCompleted++;

        // Generate Chest Room
        if (qtyStagesCompleted % qtyStagesBetweenChestRooms == 0)
        {
            // At stage 16, this counter becomes 4 even though an end room is served, so
            // SetCurrentChestReward reads sequence entry 3.
            qtyChestRoomsReached++;

            SetCurrentChestReward();

            if (qtyStagesCompleted == qtyStagesToFinish)
            {
                temp = startDirection == Direction.Down ? endDungeonRooms[0] : endDungeonRooms[1];
            }
            else
            {
                temp = GetCurrentChestRoom(startDirection);
                lastStageWasChestRoom = true;
            }
        }
        else
        {
            // Taking back the count means the chest room doesn't count as a stage. After a chest
            // room at 4, the next stage is counted as 4 again, so four regular stages come before
            // the chest room at 8.
            if (lastStageWasChestRoom)
            {
                qtyStagesCompleted--;
                lastStageWasChestRoom = false;
            }

            List<List<Stage>> sortedStages = null;
            int indexStage = 0;

            // startDirection must be Left or Down here, because no other value sets sortedStages.
            if (startDirection == Direction.Left)
            {
                sortedStages = stagesStartingFromLeft;

                indexStage = indexLoadStagesStartingFromLeft[currentDifficulty];
                indexLoadStagesStartingFromLeft[currentDifficulty]++;
                // The cursor wraps once it reaches the pool size. For example, with 3 stages the
                // picks go 0, 1, 2, 0.
                if (indexLoadStagesStartingFromLeft[currentDifficulty] >= sortedStages[currentDifficulty].Count)
                {
                    indexLoadStagesStartingFromLeft[currentDifficulty] = 0;
                }
            }
            else if (startDirection == Direction.Down)
            {
                sortedStages = stagesStartingFromBottom;

                indexStage = indexLoadStagesStartingFromBottom[currentDifficulty];
                indexLoadStagesStartingFromBottom[currentDifficulty]++;
                if (indexLoadStagesStartingFromBottom[currentDifficulty] >= sortedStages[currentDifficulty].Count)
                {
                    indexLoadStagesStartingFromBottom[currentDifficulty] = 0;
                }
            }

            temp = sortedStages[currentDifficulty][indexStage];
            indexLastLoadedStage = indexStage;
            lastLoadedStageDifficulty = currentDifficulty;

            // The check runs only after regular stages, never after chest rooms or end rooms.
            CheckAdvanceDifficulty();
        }

        lastLoadedStagePrefab = temp;
        return temp;
    }

    /// <summary>
    /// Because this is an equality test, a threshold whose value is skipped by the count is never
    /// met, and difficulty stays where it is.
    /// </summary>
    void CheckAdvanceDifficulty()
    {
        if (qtyStagesCompleted + 2 == levelsToChangeDifficulty[indexCheckChangeDifficulty])
            IncreaseDifficulty();
    }

    /// <summary>
    /// Killing the "PlayerLight" tweens first makes a repeated call restart the sequence instead of
    /// adding overlapping tweens.
    /// </summary>
    public void ResetTorch()
    {
        DOTween.Kill("PlayerLight");
        // Brings the light intensity up to 1 over 1 second.
        DOTween.To(() => GameManager.Instance.player.LightIntensity, intensity => GameManager.Instance.player.LightIntensity = intensity, 1f, 1f).SetId("PlayerLight");
        // After a 10 second delay, fades the light to 0 over 8 seconds. The first tween has
        // finished by then, so the fade starts from 1.
        DOTween.To(() => GameManager.Instance.player.LightIntensity, intensity => GameManager.Instance.player.LightIntensity = intensity, 0, 8).SetId("PlayerLight").SetDelay(10);
    }

    /// <summary>
    /// Difficulty is capped at the last group index. indexCheckChangeDifficulty moves forward only
    /// together with currentDifficulty, so after the cap the same threshold is checked again.
    /// </summary>
    public void IncreaseDifficulty()
    {
        if (currentDifficulty < qtyDifficultyLevels - 1)
        {
            indexCheckChangeDifficulty++;
            currentDifficulty++;
        }
    }

    /// <summary>
    /// Picks one of the two chest rooms that match the entry door. A direction other than Down or
    /// Left leaves index at 0.
    /// </summary>
    private Stage GetCurrentChestRoom(Direction doorDirectionIn)
    {
        int index = 0;

        switch (doorDirectionIn)
        {
            case Direction.Down: index = Random.Range(0, 2); break;
            case Direction.Left: index = Random.Range(2, 4); break;
        }

        return chestRooms[index];
    }
    #endregion

    /// <summary>
    /// A reward entry. Which fields matter depends on type, and fields a constructor doesn't set
    /// keep their defaults from this().
    /// </summary>
    public struct ChestReward
    {
        public RewardType type;
        public List<ItemManager.CoinTypePack> coinPacks;
        public int qtyGems;
        public int probability;
        public PlayerEquipment.Category equipmentCategory;
        public int equipmentId;
        public DecorationItem.Category houseDecorationCategory;
        public int houseDecorationId;

        /// <summary>
        /// Used for coin and gem rewards. The equipment and decoration fields stay at their
        /// defaults.
        /// </summary>
        public ChestReward(int probability, RewardType type, List<ItemManager.CoinTypePack> coinPacks = null, int qtyGems = 0) : this()
        {
            this.type = type;
            this.coinPacks = coinPacks;
            this.qtyGems = qtyGems;
            this.probability = probability;
        }

        /// <summary>
        /// Used for equipment, optionally with coins or gems attached.
        /// </summary>
        public ChestReward(int probability, RewardType type, PlayerEquipment.Category equipmentCategory, int equipmentId, List<ItemManager.CoinTypePack> coinPacks = null, int qtyGems = 0) : this()
        {
            this.type = type;
            this.probability = probability;
            this.equipmentCategory = equipmentCategory;
            this.equipmentId = equipmentId;
            this.coinPacks = coinPacks;
            this.qtyGems = qtyGems;
        }

        /// <summary>
        /// Used for decorations. coinPacks stays null and qtyGems stays 0.
        /// </summary>
        public ChestReward(int probability, RewardType type, DecorationItem.Category houseDecorationCategory, int houseDecorationId) : this()
        {
            this.type = type;
            this.probability = probability;
            this.houseDecorationCategory = houseDecorationCategory;
            this.houseDecorationId = houseDecorationId;
        }
    }

    /// <summary>
    /// Explicit values keep the numbers stable if members are reordered.
    /// </summary>
    public enum RewardType
    {
        Coins = 0,
        Gems = 1,
        CoinsAndGems = 2,
        HouseDecoration = 3,
        Equipment = 4,
    }
}
