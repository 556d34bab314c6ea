/*
 * Holds the scene's play-state flags and its references to the player, the angle arrow and the
 * in-game UI, and reacts to the player's death according to the current location type. Die logs
 * analytics, lowers the music and then opens the matching revive screen or restarts the stage.
 * ConfirmRevive and CancelRevive close that flow, either reviving the player or spending energy
 * and respawning at the checkpoint. The MovePlayerTo methods place the player on a door, a portal
 * or a stored position of the current location, passing both a local position and a grid index to
 * player.SetPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using Firebase.Analytics;

public class GameManager : MonoBehaviour
{
	[Header("States")]
	public bool isPlaying = false;
	public bool swipeTutorial = false;
	public bool keepPressingTutorial = false;
	public bool firstStageTutorial = false;
	public bool respawnOnCheckpoint = false;
	public bool timeAttackMode = false;
    public bool canReviveWithVideo;
    public int qtyRevivesInSequence;

    public static float dropRateBush = 10;
    public static float dropRateAnimatedBlock = 0;

    public static int tileDistance = 1;

    public static float depthMultiplier = 100f;
    [Header("Objects")]
	public Player player;
    public Transform arrowAngle;
    public Transform targetArrowAngle;
    public SpriteRenderer spriteRendererArrowAngle;
	public Transform playerTargetPos; // Set para giros pré-definidos
	public SpriteRenderer playerTargetPosRenderer;
	public Transform cameraTransform;
	public IngameUI ingameUI;

    public enum Direction
    {
        Left,
        Right,
        Up,
        Down,
        None
    }

    #region Singleton
    private static GameManager instance;
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameManager>();
            }

            return instance;
        }
    }
    #endregion

    private void Awake()
	{   
		// Requires playerTargetPos to be assigned; its SpriteRenderer is cached here.
		playerTargetPosRenderer = playerTargetPos.GetComponent<SpriteRenderer> ();

		instance = this;
        canReviveWithVideo = true;

        // By default the angle arrow follows the player's transform, and Update copies that
        // position every frame.
        targetArrowAngle = player.cachedTransform;
		isPlaying = true;

		Application.targetFrameRate = 60;
	}


	private void Update()
	{   
        arrowAngle.localPosition = targetArrowAngle.GetLocalPositionCustomY(0.4f);
    }

    	

	/// <summary>
	/// Runs as a coroutine, so its waits only take effect when it is started with StartCoroutine.
	/// It clears isPlaying first, and Revive sets it again.
	/// </summary>
	public IEnumerator Die ()
	{
        isPlaying = false;

		switch (LocationManager.Instance.currentLocation.type) {
		case Location.Type.Stage:
			// Music is faded down to 0.3 here and brought back to 1 on revive.
			MasterAudio.FadePlaylistToVolume (0.3f, 1);
			// The level label joins the world name, the hard-mode suffix and the one-based stage
			// number, so stage id 0 is reported as "-1"; the death position joins the two grid
			// indices with an x.
			AnalyticsManager.LogEventFirebase ("player_died", new Parameter ("level", LocationManager.Instance.CurrentPlayingWorldName() + LocationManager.Instance.PlayingHardIncrementString() + "-" + (LocationManager.Instance.currentPlayingStageId + 1)), new Parameter ("death_position", player.currentPosIndex [0] + "x" + player.currentPosIndex [1]), new Parameter ("cause_of_death", player.causeOfDeath));
                AnalyticsManager.LogEventUnity ("player_died", new Dictionary<string, object>
                {
                    {"world_name", LocationManager.Instance.CurrentPlayingWorldName() + LocationManager.Instance.PlayingHardIncrementString()},
                    {"level_id", LocationManager.Instance.currentPlayingStageId + 1},
                    {"death_position", player.currentPosIndex [0] + "x" + player.currentPosIndex [1]},
                    {"cause_of_death", player.causeOfDeath}
                });
			// On the normal-difficulty stage with id 1 of world 0, death skips the revive screen:
			// the screen fades to white, the second tutorial resets, the stage restarts, HP is
			// recovered and the fade clears, with 2 seconds of waits in total.
			if (!LocationManager.Instance.playingHardStage && LocationManager.Instance.currentPlayingWorldId == 0 && LocationManager.Instance.currentPlayingStageId == 1) {
				yield return new WaitForSeconds (0.75f);
				ScreenManager.Instance.FadeInScreenToWhite(0.5f, 0f);
				yield return new WaitForSeconds (0.5f);
				ScreenManager.Instance.screenSecondTutorial.tutorialSecondLevel.Reset ();
				LocationManager.Instance.RestartStage ();
				player.RecoverHP ();
				yield return new WaitForSeconds (0.75f);
				ScreenManager.Instance.FadeOutScreen(0.2f);
			} else {
				yield return new WaitForSeconds (2.2f); // Tempo de animação de a nave explodir
				ScreenManager.Instance.screenRevive.Set ();
				ScreenManager.Instance.ShowUpon (ScreenManager.Instance.screenRevive, 0f);
			}
			break;
		case Location.Type.TimeAttackStage:		
			// Started as a separate coroutine, so Die returns at once.
			StartCoroutine(DieInTimeAttack());
			break;
		case Location.Type.WorkshopStageCreate:
			
			// Create mode only waits one second and restarts, with no analytics and no revive
			// screen.
			yield return new WaitForSeconds(1f);
			WorkshopManager.Instance.RestartStageCreateMode();
			
			break;
		case Location.Type.WorkshopStage:	
			MasterAudio.FadePlaylistToVolume (0.3f, 1);
			AnalyticsManager.LogEventFirebase ("player_died_workshop", new Parameter ("level_id", WorkshopManager.Instance.loadedStageData.StageIDBase36));
                AnalyticsManager.LogEventUnity ("player_died_workshop", new Dictionary<string, object>
                {
                    {"level_id", WorkshopManager.Instance.loadedStageData.StageIDBase36}
                });
            yield return new WaitForSeconds (2.2f); // Tempo de animação de a nave explodir
			ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenReviveWorkshop, 0f);

            break;
		case Location.Type.Dungeon:
			MasterAudio.FadePlaylistToVolume (0.3f, 1);
			// Dungeon deaths are logged without parameters.
			AnalyticsManager.LogEventFirebase ("player_died_dungeon");
                AnalyticsManager.LogEventUnity ("player_died_dungeon");
            yield return new WaitForSeconds (2.2f); // Tempo de animação de a nave explodir
			ScreenManager.Instance.screenReviveDungeon.Set();
			ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenReviveDungeon, 0f);
			break;
		}
	}

	public void ConfirmRevive()
	{
		StartCoroutine (Revive ());
	}

	public void CancelRevive()
	{
		// Declining a revive fades to white, marks the stage as not completed, costs one energy
		// and respawns at the checkpoint through a coroutine run on LocationManager.
		ScreenManager.Instance.FadeInScreenToWhite(0.25f, 0f);
		LocationManager.Instance.currentStage.completed = false;
		EnergySystem.Instance.SpendEnergy ();
		LocationManager.Instance.StartCoroutine (LocationManager.Instance.RespawnOnCheckpoint ());
	}

	private IEnumerator Revive()
	{
        // Only the Stage, WorkshopStage and Dungeon types are logged; other types revive without
        // analytics.
        switch (LocationManager.Instance.currentStage.type) {
		case Location.Type.Stage:
			AnalyticsManager.LogEventFirebase ("player_revive_campaign", new Parameter ("level", LocationManager.Instance.CurrentPlayingWorldName() + LocationManager.Instance.PlayingHardIncrementString() + "-" + (LocationManager.Instance.currentPlayingStageId + 1)), new Parameter ("revive_sequence", qtyRevivesInSequence));
                AnalyticsManager.LogEventUnity ("player_revive_campaign", new Dictionary<string, object>
                {
                    {"world_name", LocationManager.Instance.CurrentPlayingWorldName() + LocationManager.Instance.PlayingHardIncrementString()},
                    {"level_id", LocationManager.Instance.currentPlayingStageId + 1},
                    {"revive_sequence", qtyRevivesInSequence}
                });
            break;
		case Location.Type.WorkshopStage:
			// The currency field reads revivedWithVideo from the workshop revive screen, giving
			// RewardedVideo or Gems.
			AnalyticsManager.LogEventFirebase ("player_revive_workshop", new Parameter ("level_id", WorkshopManager.Instance.loadedStageData.StageIDBase36), new Parameter("revive_sequence", qtyRevivesInSequence), new Parameter("virtual_currency_name", ScreenManager.Instance.screenReviveWorkshop.revivedWithVideo ? "RewardedVideo" : "Gems"));
                AnalyticsManager.LogEventUnity ("player_revive_workshop", new Dictionary<string, object>
                {
                    {"level_id", WorkshopManager.Instance.loadedStageData.StageIDBase36},
                    {"revive_sequence", qtyRevivesInSequence},
                    {"virtual_currency_name", ScreenManager.Instance.screenReviveWorkshop.revivedWithVideo ? "RewardedVideo" : "Gems"}
                });
            break;
		case Location.Type.Dungeon:
			AnalyticsManager.LogEventFirebase ("player_revive_dungeon");
                AnalyticsManager.LogEventUnity ("player_revive_dungeon");
            break;
		}

        MasterAudio.FadePlaylistToVolume (1f, 0.4f);
        // The count is logged above before this increment, so the first revive reports 0.
        Instance.qtyRevivesInSequence++;
        Instance.canReviveWithVideo = false;
		// The player's own Revive coroutine runs on the player object, and isPlaying becomes true
		// right after it starts.
		player.StartCoroutine(player.Revive());
		isPlaying = true;

		yield break;
	}

	private IEnumerator DieInTimeAttack()
	{
		ScreenManager.Instance.FadeInScreenToWhite (0.25f, 0.5f);
		LocationManager.Instance.canRestart = false;
		// Invoke finds EnableRestart by name, so renaming that method stops restarts from being
		// re-enabled after 3 seconds, with no compile error.
		LocationManager.Instance.Invoke ("EnableRestart", 3f);
		yield return new WaitForSeconds(0.75f);
		// After the 0.75 s wait the time-attack run is reset and restarted, then an interstitial
		// ad is requested.
		TimeAttackManager.Instance.Reset();
		LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTimeAttack(0f, true));	
		AdsManager.Instance.ShowInterstitial();	
	}

	public void MovePlayerToStageDoor (Extensions.Direction direction)
	{
		var door = LocationManager.Instance.currentStage.GetDoorToSpawn(direction);		
		player.SetPosition (door.transform.localPosition, door.currentPosIndex);
		// The second argument is true only when the previous location was a Stage.
		door.Open (4f, LocationManager.Instance.lastLocationType == Location.Type.Stage);
	}

	
	public void MovePlayerToStageEntranceDoor ()
	{
		var door = LocationManager.Instance.currentStage.doors.Find (i => i.stageOrder == Door.StageOrder.Previous);
		var pos = door.direction.ToVector2();
		// Places the player one tile inside the entrance: the position moves back against the door
		// direction, the first index subtracts x and the second adds y. A door with direction
		// (1,0) at [5,3] gives [4,3], and one with direction (0,1) gives [5,4].
		player.SetPosition((Vector2)door.transform.localPosition - door.direction.ToVector2(), new int[]{door.currentPosIndex[0] - (int)pos.x, door.currentPosIndex[1] + (int)pos.y} );
	}

	public void MovePlayerToStageExitDoor ()
	{
		var door = LocationManager.Instance.currentStage.doors.Find (i => i.stageOrder == Door.StageOrder.Next);
		// Unlike the entrance, the player stands on the exit door itself, which is then opened.
		player.SetPosition (door.transform.localPosition, door.currentPosIndex);
		door.Open (4f, true);
	}

	public void MovePlayerToCheckpointDoor (Extensions.Direction direction)
	{		
		var door = LocationManager.Instance.currentLocation.GetComponent<Checkpoint>().GetDoorToSpawn(direction);
		player.SetPosition (door.transform.localPosition, door.currentPosIndex);
		// Checkpoint doors open instantly instead of animating.
		door.SetOpenInstant();
	}

	public void MovePlayerToTreasureRoomDoor ()
	{
		var door = LocationManager.Instance.currentLocation.GetComponent<TreasureRoom>().door;
		player.SetPosition (door.transform.localPosition, door.currentPosIndex);
		door.Open (1f, true);
	}

	public void MovePlayerToPortal (Location.Type locationType)
	{
        // Scale is reset for every location type, but only Checkpoint and Town also move the
        // player.
        player.body.SetScale(1f);

		if (locationType == Location.Type.Checkpoint) {
			var checkpoint = LocationManager.Instance.currentLocation.GetComponent<Checkpoint>();
			player.SetPosition(checkpoint.townPortal.transform.localPosition, checkpoint.townPortal.currentPosIndex);				
			checkpoint.townPortal.playerIsNext = true;
		} else if (locationType == Location.Type.Town) {
			var town = LocationManager.Instance.currentLocation.GetComponent<Town>();
			player.SetPosition(town.townPortal.transform.localPosition, town.townPortal.currentPosIndex);				
			town.townPortal.playerIsNext = true;
		}
	}

	public void MovePlayerToRespawnPoint ()
	{
        // Resets the player, applies the same one-tile offset as MovePlayerToStageEntranceDoor
        // from the location's last door, and turns the player to face that door's direction.
        player.Reset();
        
        Door door = LocationManager.Instance.currentLocation.lastDoor;

        var pos = door.direction.ToVector2();
        player.SetPosition((Vector2)door.transform.localPosition - door.direction.ToVector2(), new int[] { door.currentPosIndex[0] - (int)pos.x, door.currentPosIndex[1] + (int)pos.y });
        player.FaceDirectionNow(door.direction);
    }

    public void MovePlayerToLastPosition()
    {
		// Uses the position and grid index stored in LocationManager.lastPosition.
		player.SetPosition (LocationManager.Instance.lastPosition.position, LocationManager.Instance.lastPosition.indexPosition);
    }

	public void ButtonMount ()
	{
	}
}
