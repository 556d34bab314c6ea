using System.Linq;
using UnityEngine;
using Xunit;

public class FlowTests
{
	public FlowTests() { Session.NewWorld(); }

	static string Presses(string keys) => string.Join("\n", keys.Split(' ').Select(k => "press " + k + "Arrow\nwait 0.4"));

	// Fresh save: pick avatar 2 (after first trying avatar 1) and confirm.
	const string FirstLaunch = "wait 5\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect SelectCharacter 1\ncall ScreenCharacterSelect ButtonConfirm\nwait 3";

	// One arrow press toward a cell, as a player looking at the screen: the longer axis first, the other when that is blocked.
	static string StepToward(Session s, int[] target, bool otherAxis = false)
	{
		int[] p = PlayerCell;
		int dx = target[0] - p[0], dy = target[1] - p[1];
		string key = (Mathf.Abs(dx) >= Mathf.Abs(dy)) != otherAxis && dx != 0 ? (dx > 0 ? "Right" : "Left") : dy != 0 ? (dy > 0 ? "Down" : "Up") : (dx > 0 ? "Right" : "Left");
		string output = s.Run("press " + key + "Arrow\nwait 0.4");
		return PlayerCell.SequenceEqual(p) && !otherAxis ? output + StepToward(s, target, true) : output;
	}

	// Clears the stage by walking into its enemies, then leaves by its exit door.
	static string ClearAndExit(Session s)
	{
		string output = "", from = Where;
		Stage stage = LocationManager.Instance.currentStage;
		for (int i = 0; i < 100 && stage.currentQtyEnemies > 0; i++) output += StepToward(s, stage.enemies.First(e => !e.dead).currentPosIndex);
		Door exit = stage.doors.First(d => d.stageOrder == Door.StageOrder.Next);
		for (int i = 0; i < 30 && Where == from; i++) output += StepToward(s, exit.currentPosIndex) + s.Run("wait 0.5");
		return output;
	}

	static string Where => LocationManager.Instance.currentLocation.name;
	static int[] PlayerCell => (int[])GameManager.Instance.player.currentPosIndex.Clone();

	[Fact]
	public void FirstLaunchPicksAvatarPlaysOnAndResumesSavedStage()
	{
		Session s = new Session();
		try
		{
			string output = s.Run("wait 5");
			Assert.True(ScreenManager.Instance.screenCharacterSelect.gameObject.activeInHierarchy);
			Assert.False(ScreenManager.Instance.screenLoading.canvasContent.gameObject.activeSelf);
			Assert.Equal(1, SaveManager.Instance.BootCount);
			Assert.Contains("Sync completed", output);
			output += s.Run(FirstLaunch.Substring("wait 5\n".Length));
			Assert.Equal("Forest0", Where);
			Assert.Equal(2, SaveManager.Instance.CurrentAvatar);
			int[] start = PlayerCell;
			output += s.Run(Presses("Right Up"));
			Assert.Equal(new[] { start[0] + 1, start[1] - 1 }, PlayerCell);
			output += s.Run(Presses("Up Up Up"));
			Assert.Equal(new[] { start[0] + 1, 1 }, PlayerCell);   // the wall above row 1 blocks
			output += ClearAndExit(s);
			Assert.Equal("Forest1", Where);
			output += ClearAndExit(s);
			Assert.Equal("Forest2", Where);
			Assert.Equal(2, SaveManager.Instance.currentStageId);
			Assert.DoesNotContain("Exception", output);

			s = s.Restart();
			output = s.Run("wait 5");
			Assert.Equal(2, SaveManager.Instance.BootCount);
			Assert.Equal("Forest2", Where);
			Assert.True(ScreenManager.Instance.screenCharacterSelect == null);
			Assert.Equal(2, SaveManager.Instance.CurrentAvatar);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// Swipe by default; Options > Controls: the arrows (a swipe no longer moves) and the d-pad on the right; the scheme is saved.
	[Fact]
	public void ControlSchemesFromOptionsMoveThePlayerAndAreSaved()
	{
		Session s = new Session();
		try
		{
			string output = s.Run(FirstLaunch);
			int[] start = PlayerCell;
			output += s.Run("pointer press 500 500\npointer move 500 700\nwait 0.2\npointer release 500 700\nwait 0.4");
			Assert.Equal(new[] { start[0], start[1] - 1 }, PlayerCell);
			const string Controls = "call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonControls\nwait 1\n";
			const string Close = "call ScreenControls ButtonClose\nwait 1\ncall ScreenOptions ButtonClose\nwait 1\n";
			output += s.Run(Controls + "call ScreenControls ButtonControlArrow\n" + Close);
			output += s.Run("pointer press 500 500\npointer move 500 300\nwait 0.2\npointer release 500 300\nwait 0.4");
			Assert.Equal(new[] { start[0], start[1] - 1 }, PlayerCell);
			output += s.Run("pointer press 100 0 joystickArrows\nwait 0.2\npointer release 100 0 joystickArrows\nwait 0.4");
			Assert.Equal(new[] { start[0] + 1, start[1] - 1 }, PlayerCell);
			output += s.Run(Controls + "call ScreenControls ButtonControlDpad\ncall ScreenControls ButtonDpadPosition 2\n" + Close);
			Assert.False(InputManager.Instance.joystickArrows.gameObject.activeSelf);
			output += s.Run("pointer press -120 -100 joystickDpad\nwait 0.2\npointer release -120 -100 joystickDpad\nwait 0.4");
			Assert.Equal(new[] { start[0] + 1, start[1] }, PlayerCell);
			Assert.DoesNotContain("Exception", output);

			s = s.Restart();
			s.Run("wait 5");
			Assert.Equal(InputManager.ControlType.Dpad, SaveManager.Instance.ControlType);
			Assert.Equal(InputManager.DpadPosition.Right, SaveManager.Instance.DpadPosition);
			Assert.True(InputManager.Instance.alternativeControlMode && InputManager.Instance.joystickDpad.gameObject.activeSelf);
		}
		finally { s.Dispose(); }
	}

	// A returning player's save at that stage (its world's first button on the world selection, or the second), started again: town > portal > the stage's button > through the checkpoint's right door.
	static Session AtStage(int world, int stage, int button)
	{
		Session s = InTown(world, stage);
		ToStage(s, button);
		return s;
	}

	static Session InTown(int world, int stage) => Session.Returning(world, stage);

	// Town (the daily reward closed if it opened) > portal > the stage's button > through the checkpoint's right door.
	static string ToStage(Session s, int button) => s.Run((ScreenManager.Instance.screenDailyReward.gameObject.activeSelf ? "wait 1\ncall ScreenDailyReward ButtonClose\nwait 1\n" : "") + "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ButtonPortalWorldSelection(Clone)[" + button + "] ButtonPortal\nwait 3\n" + Presses("Down Right Right Right") + "\nwait 2");

	const string Skip = "call ScreenIngame ButtonSkip\nwait 1\ncall ScreenSkip ButtonSkip\nwait 2";
	// Arrived on one of the checkpoint's doors: a step in, and back through it.
	static string ThroughCheckpoint(Session s) => s.Run(PlayerCell[0] == 0 ? "press RightArrow\nwait 0.4\npress LeftArrow\nwait 2" : "press LeftArrow\nwait 0.4\npress RightArrow\nwait 2");

	[Fact]
	public void RestartAndSkipThenTheCheckpointDoorLeadsOn()
	{
		Session s = AtStage(0, 3, 0);
		try
		{
			Assert.Equal("Forest3", Where);
			int[] entry = PlayerCell;
			string output = s.Run(Presses("Up") + "\ncall ScreenIngame ButtonRestart\nwait 1");
			Assert.Equal(entry, PlayerCell);
			Assert.Equal("Forest3", Where);
			// Skip without gems: the shop is offered, nothing changes; closed, the game runs again.
			output += s.Run(Skip);
			Assert.Equal(Localization.Get("NotEnoughMoney"), ScreenPopup.Instance.textMessage.text);
			output += s.Run("call ScreenPopup ButtonNo\nwait 0.5\ncall ScreenSkip ButtonClose\nwait 1");
			Assert.Equal(("Forest3", 0, 3, 1f), (Where, SaveManager.Instance.Gems, SaveManager.Instance.currentStageId, Time.timeScale));
			SaveManager.Instance.Gems = 12;
			output += s.Run(Skip);
			Assert.Equal(("Checkpoint", 7, 4), (Where, SaveManager.Instance.Gems, SaveManager.Instance.currentStageId));
			output += ThroughCheckpoint(s);
			Assert.Equal("ForestBoss", Where);
			// No restart on a boss stage.
			int[] cell = PlayerCell;
			output += s.Run(Presses("Up") + "\ncall ScreenIngame ButtonRestart\nwait 1");
			Assert.Equal(cell[1] - 1, PlayerCell[1]);
			// Started again (the skip is saved): back to Forest3, already skipped, the skip is free.
			s = s.Restart();
			output += s.Run("wait 6") + ToStage(s, 0);
			Assert.Equal("Forest3", Where);
			output += s.Run("call ScreenIngame ButtonSkip\nwait 2");
			Assert.Equal(("Checkpoint", 7, 4), (Where, SaveManager.Instance.Gems, LocationManager.Instance.currentPlayingStageId));
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The toy boss stage leads to the treasure room; its chest gives coins, its door leads to the checkpoint and the next world.
	[Fact]
	public void TreasureRoomAfterTheBossLeadsToTheNextWorld()
	{
		Session s = AtStage(1, 1, 1);
		try
		{
			Assert.Equal("ToyBoss", Where);
			SaveManager.Instance.Gems = 5;
			string output = s.Run(Skip);
			Assert.Equal("TreasureRoom", Where);
			output += s.Run(Presses("Right Right Right Up") + "\nwait 3");
			// The chest's spill lands at random and may hold the hero up a step on the way back.
			for (int i = 0; i < 6 && Where == "TreasureRoom"; i++)
				output += s.Run(Presses("Left") + "\nwait 1");
			output += s.Run("wait 2");
			Assert.True(SaveManager.Instance.Coins > 0);
			Assert.Equal(("Checkpoint", 2, 0), (Where, LocationManager.Instance.currentPlayingWorldId, LocationManager.Instance.currentPlayingStageId));
			Assert.Equal((2, 0), (SaveManager.Instance.currentWorldId, SaveManager.Instance.currentStageId));
			output += ThroughCheckpoint(s);
			Assert.Equal("Cave0", Where);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	static string Die(Session s)
	{
		GameManager.Instance.player.HP = 1;
		GameManager.Instance.player.ReceiveAttack(Vector2.right);
		return s.Run("wait 3");
	}

	[Fact]
	public void ReviveByVideoOnceThenGemsPricedBySequenceAndDeclineCostsEnergy()
	{
		Session s = AtStage(0, 3, 0);
		try
		{
			string output = Die(s);
			ScreenRevive revive = ScreenManager.Instance.screenRevive;
			Assert.True(revive.gameObject.activeSelf && revive.buttonReviveWithVideo.activeSelf);
			Assert.Equal("3", revive.textDiamond.text);
			output += s.Run("call ScreenRevive ButtonReviveWithDiamond\nwait 1");
			Assert.Equal(Localization.Get("NotEnoughMoney"), ScreenPopup.Instance.textMessage.text);
			Assert.True(GameManager.Instance.player.dead);
			output += s.Run("call ScreenPopup ButtonNo\nwait 0.5\ncall ScreenRevive ButtonReviveWithVideo\nwait 5");
			Assert.False(GameManager.Instance.player.dead);
			Assert.Equal(1, GameManager.Instance.qtyRevivesInSequence);
			output += Die(s);
			Assert.True(revive.gameObject.activeSelf && !revive.buttonReviveWithVideo.activeSelf);
			Assert.Equal("15", revive.textDiamond.text);
			SaveManager.Instance.Gems = 20;
			output += s.Run("call ScreenRevive ButtonReviveWithDiamond\nwait 5");
			Assert.Equal((5, false, 2), (SaveManager.Instance.Gems, GameManager.Instance.player.dead, GameManager.Instance.qtyRevivesInSequence));
			output += Die(s);
			Assert.Equal("40", revive.textDiamond.text);
			output += s.Run("press Escape\nwait 3");   // the back key declines, as the skip button does
			Assert.Equal(("Checkpoint", 4, 5), (Where, SaveManager.Instance.Energy, SaveManager.Instance.Gems));
			int[] cell = PlayerCell;
			output += s.Run(Presses("Right"));
			Assert.Equal(cell[0] + 1, PlayerCell[0]);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// World 0 stage 1 (the second tutorial stage): a death restarts it at once, with no revive screen and no energy spent.
	[Fact]
	public void DeathInTheSecondTutorialStageRestartsItFree()
	{
		Session s = new Session();
		try
		{
			string output = s.Run(FirstLaunch) + ClearAndExit(s);
			Assert.Equal("Forest1", Where);
			Door entrance = LocationManager.Instance.currentStage.doors.First(d => d.stageOrder == Door.StageOrder.Previous);
			output += s.Run(Presses("Right")) + Die(s);
			Assert.Equal(("Forest1", 5, false), (Where, SaveManager.Instance.Energy, GameManager.Instance.player.dead));
			Assert.Equal(new[] { entrance.currentPosIndex[0] + 1, entrance.currentPosIndex[1] }, PlayerCell);
			Assert.False(ScreenManager.Instance.screenRevive.gameObject.activeSelf);
			// and the hero walks on in it
			output += s.Run(Presses("Right"));
			Assert.Equal(new[] { entrance.currentPosIndex[0] + 2, entrance.currentPosIndex[1] }, PlayerCell);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The second tutorial stage left, its quest list closes as the first's does: on the next stage Escape opens the options.
	[Fact]
	public void SecondTutorialScreenClosesWhenItsStageIsLeft()
	{
		Session s = new Session();
		try
		{
			string output = s.Run(FirstLaunch) + ClearAndExit(s) + ClearAndExit(s);
			Assert.Equal("Forest2", Where);
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenSecondTutorial));
			output += s.Run("press Escape\nwait 1");
			Assert.Equal(ScreenManager.Instance.screenOptions, ScreenManager.Instance.currentScreen);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The dungeon's revive screen: gems, then the run's end with restart for a ticket (refused without one) or back to town.
	[Fact]
	public void DungeonDeathRevivesForGemsThenRestartsForATicketOrGoesToTown()
	{
		Session s = InTown(1, 0);
		try
		{
			string output = s.Run("wait 1\ncall ScreenDailyReward ButtonClose\nwait 1\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ScreenWorldSelection ButtonDungeonTab\ncall ScreenWorldSelection ButtonPlayDungeon\nwait 3");
			Assert.Equal(("DungeonFirst", 1), (Where, SaveManager.Instance.DungeonTickets));
			SaveManager.Instance.Gems = 5;
			output += Die(s);
			ScreenReviveDungeon revive = ScreenManager.Instance.screenReviveDungeon;
			Assert.Equal("3", revive.textDiamond.text);
			output += s.Run("call ScreenReviveDungeon ButtonReviveWithDiamond\nwait 5");
			Assert.Equal((2, false), (SaveManager.Instance.Gems, GameManager.Instance.player.dead));
			output += Die(s) + s.Run("call ScreenReviveDungeon ButtonSkip\nwait 1\ncall ScreenReviveDungeon ButtonRestart\nwait 3");
			Assert.Equal(("DungeonFirst", 0, false), (Where, SaveManager.Instance.DungeonTickets, GameManager.Instance.player.dead));
			output += Die(s) + s.Run("call ScreenReviveDungeon ButtonSkip\nwait 1\ncall ScreenReviveDungeon ButtonRestart\nwait 3");
			Assert.True(GameManager.Instance.player.dead && revive.gameObject.activeSelf);
			output += s.Run("call ScreenReviveDungeon ButtonMenu\nwait 3");
			Assert.Equal(("Town", false, true), (Where, GameManager.Instance.player.dead, GameManager.Instance.canReviveWithVideo));
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// A community stage (a red slime on 3x3) played from the workshop's newest list: gems at the workshop's prices, then restart or back.
	[Fact]
	public void WorkshopDeathRevivesAtWorkshopPricesThenRestartsOrLeaves()
	{
		Session s = InTown(1, 0);
		GameServer.Instance.SaveStage(new GameServerStage { userId = 999, username = "Ana", world = 2, stringStage = "2|3,3|_0,0,2,0,//_1,1,2,0,//////", width = 3, height = 3, qtyEnemies = 1 });
		try
		{
			string output = s.Run("call ScreenDailyReward ButtonClose\nwait 1\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonWorkshop\nwait 2\npress UpArrow\nwait 2\n"
				+ "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 2");
			Assert.Equal(Location.Type.WorkshopStage, LocationManager.Instance.currentLocation.type);
			int tickets = SaveManager.Instance.WorkshopTickets;
			SaveManager.Instance.Gems = 5;
			output += Die(s);
			ScreenReviveWorkshop revive = ScreenManager.Instance.screenReviveWorkshop;
			Assert.Equal(("2", true), (revive.textDiamond.text, revive.buttonReviveWithVideo.activeSelf));
			output += s.Run("call ScreenReviveWorkshop ButtonReviveWithDiamond\nwait 5");
			Assert.Equal((3, false), (SaveManager.Instance.Gems, GameManager.Instance.player.dead));
			output += Die(s);
			Assert.Equal(("4", false), (revive.textDiamond.text, revive.buttonReviveWithVideo.activeSelf));
			output += s.Run("call ScreenReviveWorkshop ButtonSkip\nwait 1\ncall ScreenReviveWorkshop ButtonRestart\nwait 3");
			Assert.Equal((Location.Type.WorkshopStage, false, tickets), (LocationManager.Instance.currentLocation.type, GameManager.Instance.player.dead, SaveManager.Instance.WorkshopTickets));
			output += Die(s) + s.Run("call ScreenReviveWorkshop ButtonSkip\nwait 1\ncall ScreenReviveWorkshop ButtonMenu\nwait 3");
			Assert.Equal(ScreenManager.Instance.screenWorkshop, ScreenManager.Instance.currentScreen);
			output += s.Run("call ScreenWorkshop ButtonClose\nwait 2");
			Assert.Equal(("Town", false, true), (Where, GameManager.Instance.player.dead, GameManager.Instance.canReviveWithVideo));
			int[] cell = PlayerCell;
			output += s.Run("call ScreenDailyReward ButtonClose\nwait 1\n" + Presses("Down"));
			Assert.Equal(cell[1] + 1, PlayerCell[1]);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}
}
