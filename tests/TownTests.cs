using System.Linq;
using UnityEngine;
using Xunit;

public class TownTests
{
	public TownTests() { Session.NewWorld(); }

	// A returning player's save (world reached, town tutorial done or not), started again: the game opens in town.
	static Session InTown(int world = 1, bool tutorialDone = true) => Session.Returning(world, 0, tutorialDone);

	static string Where => LocationManager.Instance.currentLocation.name;
	static ButtonPortalWorldSelection[] StageButtons => ScreenManager.Instance.screenWorldSelection.contentStages.GetComponentsInChildren<ButtonPortalWorldSelection>();

	// Warp menu > Portal > the stage's button on the world selection (world 1 opens first) > through the checkpoint's right door.
	const string ToToy0 = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ButtonPortalWorldSelection(Clone)[0] ButtonPortal\nwait 3\npress DownArrow\nwait 0.5\npress RightArrow\nwait 0.5\npress RightArrow\nwait 0.5\npress RightArrow\nwait 2";

	[Fact]
	public void WarpMenuTravelsAndThePortalLeadsToTheChosenStage()
	{
		Session s = InTown();
		try
		{
			Assert.Equal("Town", Where);
			s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonClothes\nwait 2");
			Assert.Equal("StoreClothes", Where);
			s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonWorkshop\nwait 2");
			int[] npc = LocationManager.Instance.town.npcWorkshop.currentPosIndex;
			Assert.Equal(new[] { npc[0], npc[1] + 1 }, GameManager.Instance.player.currentPosIndex);
			string output = s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4");
			Assert.Equal(ScreenManager.Instance.screenWorldSelection, ScreenManager.Instance.currentScreen);
			// World 1 reached at its stage 0: that stage open, its boss locked, no hard mode yet.
			Assert.Equal(new[] { true, false }, StageButtons.Select(b => b.button.interactable));
			Assert.False(ScreenManager.Instance.screenWorldSelection.buttonHardMode.activeSelf);
			s.Run("call ButtonPortalWorldSelection(Clone)[1] ButtonPortal\nwait 1"); // the locked boss: nothing happens
			Assert.Equal(ScreenManager.Instance.screenWorldSelection, ScreenManager.Instance.currentScreen);
			s.Run("call ScreenWorldSelection ButtonPreviousWorld\ncall ScreenWorldSelection ButtonHardMode");
			Assert.True(StageButtons[0].button.interactable && !StageButtons[1].button.interactable);
			output += s.Run("call ScreenWorldSelection ButtonNextWorld\ncall ButtonPortalWorldSelection(Clone)[0] ButtonPortal\nwait 3\npress DownArrow\nwait 0.5\npress RightArrow\nwait 0.5\npress RightArrow\nwait 0.5\npress RightArrow\nwait 2");
			Assert.Equal("Toy0", Where);
			Assert.Equal(1, LocationManager.Instance.currentPlayingWorldId);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The day's reward, closed unclaimed: the portal's warp within the town leaves it closed; arriving from a store it opens
	// under the world selection, and stays behind when a stage is picked.
	[Fact]
	public void DailyRewardOpensOnArrivalInTownOnlyAndStaysThere()
	{
		Session s = InTown();
		try
		{
			const string Portal = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4";
			string output = s.Run("call ScreenDailyReward ButtonClose\nwait 1\n" + Portal);
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDailyReward));
			output += s.Run("call ScreenWorldSelection ButtonClose\nwait 1\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonClothes\nwait 2\n" + Portal);
			Assert.True(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDailyReward));
			output += s.Run("call ButtonPortalWorldSelection(Clone)[0] ButtonPortal\nwait 3");
			Assert.Equal(("Checkpoint", 1), (Where, ScreenManager.Instance.openScreens.Count));
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	[Fact]
	public void PauseMapShowsProgressAndBackToTownCostsOneEnergy()
	{
		Session s = InTown();
		try
		{
			string output = s.Run(ToToy0 + "\ncall ScreenIngame ButtonMap\nwait 1");
			Assert.Equal("Toy0", Where);
			Assert.Equal("Toy Land", ScreenManager.Instance.screenMap.textCurrentWorld.text);
			Assert.Equal("1/2", ScreenManager.Instance.screenMap.textCurrentStage.text);
			Assert.Equal(0f, Time.timeScale);
			// Asked first: "no" keeps the stage and the energy.
			output += s.Run("call ScreenMap ButtonBackToTown\nwait 0.5\ncall ScreenPopup ButtonNo\nwait 0.5\ncall ScreenMap ButtonClose\nwait 1");
			Assert.Equal("Toy0", Where);
			Assert.Equal(5, SaveManager.Instance.Energy);
			Assert.Equal(1f, Time.timeScale);
			output += s.Run("call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 2");
			Assert.Equal("Town", Where);
			Assert.Equal(4, SaveManager.Instance.Energy);
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenMap));
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The dungeon tab of the world selection: one ticket a run, rooms one after another, a chest room every 4th, the end room at 16.
	[Fact]
	public void DungeonRunSpendsATicketAndLeadsThroughChestRoomsToTheEnd()
	{
		Session s = InTown();
		try
		{
			const string Portal = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ScreenWorldSelection ButtonDungeonTab\n";
			s.Run(Portal + "call ScreenWorldSelection ButtonPlayDungeon\nwait 3");
			Assert.Equal("DungeonFirst", Where);
			Assert.Equal(1, SaveManager.Instance.DungeonTickets);
			s.Run("press RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 2");
			Assert.Equal("DungeonLeft", Where);
			LocationManager lm = LocationManager.Instance;
			GameManager.Instance.player.invencible = true;
			// On foot: each room's enemies fought, its key picked up, its chest opened, then out by an open exit door.
			string rooms = "", tiers = "";
			for (Stage room = lm.currentStage; room.doors.Any(d => d.stageOrder == Door.StageOrder.Next) && rooms.Length < 30; room = lm.currentStage)
			{
				rooms += Where.StartsWith("DungeonChest") ? "C" : "P";
				CombatTests.Hunt(s);
				CombatTests.CollectAll(s);
				if (Where.StartsWith("DungeonChest"))
				{
					tiers += DungeonManager.Instance.currentChestRewardLevel;
					CombatTests.OpenChest(s);
					s.Run(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenItemEarned) ? "call ScreenItemEarned ButtonSkip\nwait 1" : "wait 1");
				}
				// Up and right by turns, so chest rooms are entered from below and from the left.
				Door[] exits = room.doors.Where(d => d.stageOrder == Door.StageOrder.Next && d.open).ToArray();
				int[] exit = exits[rooms.Length % exits.Length].currentPosIndex;
				for (int i = 0; i < 30 && lm.currentStage == room; i++) s.Run("press " + CombatTests.KeyToward(new[] { exit }) + "\nwait 0.3");
				s.Run("wait 1");
			}
			rooms += Where.StartsWith("DungeonEnd") ? "E" : "P";
			// From the room after the entrance: 3 rooms then a chest (count 4); the room after a chest keeps its count, so 4 rooms a chest; the end room at 16.
			Assert.Equal("PPPCPPPPCPPPPCPPPPE", rooms);
			Assert.Equal("112", tiers);
			Assert.Equal(3, DungeonManager.Instance.currentChestRewardLevel);
			Assert.DoesNotContain("Exception", s.Output);
		}
		finally { s.Dispose(); }
	}

	[Fact]
	public void DungeonWithoutATicketIsRefusedUntilTheServerDayTurns()
	{
		Session s = InTown();
		try
		{
			SaveManager.Instance.DungeonTickets = 0;
			s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ScreenWorldSelection ButtonDungeonTab\ncall ScreenWorldSelection ButtonPlayDungeon\nwait 3");
			Assert.Equal(Localization.Get("NoDungeonTickets"), ScreenPopup.Instance.textMessage.text);
			Assert.Equal("Town", Where);
			Assert.Equal(0, SaveManager.Instance.DungeonTickets);
			// The refill comes by the server's clock: a day later, two tickets again.
			GameServer.Instance.clockOffset = System.TimeSpan.FromHours(25);
			s = s.Restart();
			s.Run("wait 6");
			Assert.Equal(2, SaveManager.Instance.DungeonTickets);
		}
		finally { GameServer.Instance.clockOffset = System.TimeSpan.Zero; s.Dispose(); }
	}

	// The time-attack NPC (warp menu, then Up into it): the event and its ranking from the server.
	const string ToTimeAttack = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonTimeAttack\nwait 2\npress UpArrow\nwait 3";

	[Fact]
	public void TimeAttackRunSendsTheRecordAndItsPrizeIsClaimedOnce()
	{
		Session s = InTown();
		GameServer server = GameServer.Instance;
		try
		{
			string output = s.Run(ToTimeAttack + "\ncall ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 1");
			Assert.Equal(ScreenManager.Instance.screenRankingTimeAttack, ScreenManager.Instance.openScreens[ScreenManager.Instance.openScreens.Count - 2]);
			// No username yet: asked for one first (too short is refused), nothing started.
			Assert.Equal(ScreenManager.Instance.screenCreateUsername, ScreenManager.Instance.currentScreen);
			ScreenManager.Instance.screenCreateUsername.inputUsername.text = "H";
			s.Run("call ScreenCreateUsername CheckInputUsername");
			Assert.False(ScreenManager.Instance.screenCreateUsername.buttonConfirm.interactable);
			ScreenManager.Instance.screenCreateUsername.inputUsername.text = "Tester";
			output += s.Run("call ScreenCreateUsername CheckInputUsername\ncall ScreenCreateUsername ButtonConfirm\nwait 1\ncall ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 2");
			Assert.Equal("TimeAttack0", Where);
			// Both stages: the slime, the door, the red slime; the clock stops on the last one.
			output += s.Run(string.Concat(Enumerable.Repeat("press RightArrow\nwait 0.6\n", 20)) + "wait 2");
			Assert.Equal("TimeAttack1", Where);
			Assert.True(ScreenManager.Instance.screenTimeAttack.showingLevelComplete);
			int best = (int)TimeAttackManager.Instance.bestTime.TotalMilliseconds;
			Assert.InRange(best, 1000, 20000);
			Assert.Equal(ScreenManager.Instance.screenTimeAttack.textTimeElapsed.text, TimeAttackManager.Instance.FormatTime(TimeAttackManager.Instance.bestTime));
			Assert.Contains("," + best, server.GetTimeAttackInfo(AccountManager.Instance.UserId)[6]);

			// Back at the NPC, the ranking lists the player first, with the medal.
			output += s.Run("call ScreenTimeAttack ButtonBackToTown\nwait 3\n" + ToTimeAttack);
			TimeAttackRankingItem row = ScreenManager.Instance.screenRankingTimeAttack.contentRanking.GetComponentInChildren<TimeAttackRankingItem>();
			Assert.Equal(("Tester", true), (row.textName.text, row.imageMedal.enabled));

			// The event ends (a week on the server's clock, the server started again on its file): back at the NPC the prize waits; claimed once.
			GameServer.Instance = server = GameServer.Open();
			server.clockOffset = System.TimeSpan.FromHours(169);
			int coins = SaveManager.Instance.Coins;
			output += s.Run("call ScreenEnterTimeAttack ButtonBack\nwait 2\n" + ToTimeAttack + "\ncall ScreenEnterTimeAttack ButtonGetReward\nwait 5");
			Assert.Equal(coins + 1000, SaveManager.Instance.Coins);
			Assert.False(TimeAttackManager.Instance.HaveReward);
			output += s.Run("call ScreenEnterTimeAttack ButtonGetReward\nwait 5");
			Assert.Equal(coins + 1000, SaveManager.Instance.Coins);
			Assert.DoesNotContain("Exception", output);
		}
		finally { server.clockOffset = System.TimeSpan.Zero; s.Dispose(); }
	}

	// First stage: after 7 steps the quest list and the "keep pressing" hint; a held swipe walks on (quest 0),
	// the slime's death (quest 1) clears the list, and the open exit leads to the second stage, where a swipe from the top walks.
	[Fact]
	public void FirstTutorialQuestsCompleteByWalkingAndDefeatingTheSlime()
	{
		Session s = new Session();
		try
		{
			string output = s.Run("wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3\n" + string.Concat(Enumerable.Repeat("press RightArrow\nwait 0.4\n", 7)) + "wait 4");
			TutorialQuestSystem quests = ScreenManager.Instance.screenFirstTutorial.tutorialFirstLevel;
			Assert.True(quests.gameObject.activeSelf);
			Assert.Equal(Localization.Get("TutorialFirstStage1"), ScreenManager.Instance.screenFirstTutorial.textTutorialGif.text);
			// A tap closes the hint; then a swipe held to the right keeps walking.
			output += s.Run("pointer press 100 100\npointer release 100 100\nwait 0.5\npointer press 100 100\nwait 0.1\npointer move 900 100\nwait 2\npointer release 900 100\nwait 1");
			Assert.True(quests.checkMarksQuests[0].activeSelf);
			Assert.False(quests.checkMarksQuests[1].activeSelf);
			output += s.Run(string.Concat(Enumerable.Repeat("press RightArrow\nwait 0.6\n", 8)) + "wait 3");
			Assert.True(quests.checkMarksQuests[1].activeSelf);
			Assert.False(quests.gameObject.activeSelf);
			Assert.Equal("Forest1", Where);
			Assert.Equal(1, SaveManager.Instance.currentStageId);
			// The first stage left, its tutorial is over: after the second stage's intro, a swipe from the top of the screen walks too.
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenFirstTutorial));
			output += s.Run("wait 8");
			int x = GameManager.Instance.player.currentPosIndex[0];
			output += s.Run("pointer press 100 1800\nwait 0.1\npointer move 900 1800\nwait 0.1\npointer release 900 1800\nwait 1");
			Assert.True(GameManager.Instance.player.currentPosIndex[0] > x);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The town tutorial from its first visit: the seller's welcome, the pants waiting in the clothes store,
	// then the highlighted presses (bag, pants tab, the pants) equip them and the seller speaks again.
	[Fact]
	public void TownTutorialLeadsFromTheWelcomeToThePantsInTheBag()
	{
		Session s = InTown(tutorialDone: false);
		try
		{
			TutorialManager tutorial = TutorialManager.Instance;
			Assert.Equal(TutorialManager.TutorialName.TownEntrance, tutorial.activeTutorial);
			Assert.Equal(ScreenManager.Instance.screenDialogue, ScreenManager.Instance.currentScreen);
			string output = s.Run(string.Concat(Enumerable.Repeat("call ScreenDialogue ButtonDialogueBox\nwait 0.3\n", 5)) + "wait 7");
			Assert.Equal(TutorialManager.TutorialName.VisitClothesStore, tutorial.activeTutorial);
			Assert.True(tutorial.arrowClothesStore.activeSelf);
			// The seller's desk keeps its shop shut until the pants are found.
			output += s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonClothes\nwait 3\npress UpArrow\nwait 0.5\npress UpArrow\nwait 0.5\npress UpArrow\nwait 0.5\npress UpArrow\nwait 0.5\npress UpArrow\nwait 1");
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenClothesShop));
			output += s.Run("press DownArrow\nwait 0.5\npress RightArrow\nwait 0.5\npress RightArrow\nwait 3");
			Assert.Equal(ScreenManager.Instance.screenItemEarned, ScreenManager.Instance.currentScreen);
			Assert.True(PlayerEquipmentManager.Instance.IsEquipmentOwned(PlayerEquipment.Category.Pants, 2));
			output += s.Run("call ScreenItemEarned ButtonSkip\nwait 2" + string.Concat(Enumerable.Repeat("\ncall ScreenTutorialHighlight ButtonHighlight\nwait 2", 3)));
			Assert.Equal(2, PlayerEquipmentManager.Instance.equipedPants.id);
			Assert.Equal(TutorialManager.TutorialName.BagPantsStep2, tutorial.activeTutorial);
			output += s.Run("call ScreenInventory ButtonClose\nwait 2");
			Assert.Equal(TutorialManager.TutorialName.BuyShoesStep1, tutorial.activeTutorial);
			Assert.Equal(ScreenManager.Instance.screenDialogue, ScreenManager.Instance.currentScreen);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The second stage's intro: walking right, the red portal sends slimes out and the villain leaves; then the
	// second tutorial's quest list opens; the dead tree walked into falls on the portal (its quest).
	[Fact]
	public void IntroCutsceneOpensTheSecondTutorialAndTheDeadTreeDestroysThePortal()
	{
		Session s = new Session();
		try
		{
			s.Run("wait 3");
			SaveManager.Instance.currentStageId = 1;
			SaveManager.Instance.SaveProgress();
			s = s.Restart();
			string output = s.Run("wait 5\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3");
			Assert.Equal("Forest1", Where);
			IntroCutscene intro = LocationManager.Instance.currentStage.GetComponentInChildren<IntroCutscene>();
			Assert.False(ScreenManager.Instance.screenSecondTutorial.gameObject.activeSelf);
			output += s.Run("press RightArrow\nwait 0.4\npress RightArrow\nwait 8");
			Assert.Equal(1, intro.currentAnimationStep);
			Assert.Equal(3, intro.GetComponentsInChildren<EnemyBlueSlime>().Count(e => !e.dead) + intro.GetComponentsInChildren<EnemyRedSlime>().Count(e => !e.dead));
			output += s.Run("press RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 5");
			Assert.Equal(2, intro.currentAnimationStep);
			Assert.Equal(ScreenManager.Instance.screenSecondTutorial, ScreenManager.Instance.currentScreen);
			TutorialQuestSystem quests = ScreenManager.Instance.screenSecondTutorial.tutorialSecondLevel;
			Assert.True(quests.gameObject.activeSelf);
			// Down beside the tree, then into it.
			output += s.Run("press LeftArrow\nwait 0.5\npress DownArrow\nwait 0.5\npress DownArrow\nwait 0.5\npress LeftArrow\nwait 3");
			Assert.True(intro.redPortal.destroyed);
			Assert.True(quests.checkMarksQuests[1].activeSelf);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// Before the forest's workshop badge (world 0, stage 3), the time-attack NPC only tells when it opens; no event is asked for.
	[Fact]
	public void TimeAttackIsLockedBeforeTheForestBadge()
	{
		Session s = new Session();
		try
		{
			s.Run("wait 3");
			SaveManager.Instance.currentStageId = 3;
			SaveManager.Instance.SaveProgress();
			SaveManager.Instance.VisitedTown = true;
			s = s.Restart();
			s.Run("wait 6\n" + ToTimeAttack);
			Assert.Equal("Town", Where);
			Assert.Equal(ScreenManager.Instance.screenDialogue, ScreenManager.Instance.currentScreen);
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenEnterTimeAttack));
			Assert.Contains(Localization.Get("WorldName0"), ScreenManager.Instance.screenDialogue.textDialogue.text);
		}
		finally { s.Dispose(); }
	}
}
