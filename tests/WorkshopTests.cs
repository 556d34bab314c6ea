using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorkshopTests
{
	public WorkshopTests() { Session.NewWorld(); }

	// A 3x3 Forest stage: the player at (1, 1), a red slime at (3, 1).
	const string SlimeStage = "2|3,3|_0,0,2,0,//_1,1,2,0,//////";

	// A 3x3 Forest stage: the player in the middle, four blue slimes around walking into it.
	const string DeathStage = "2|3,3|/_1,3,1,0,3//_1,3,1,0,1/_0,0,1,0,/_1,3,1,0,0//_1,3,1,0,2/";

	const string ToWorkshop = "wait 5\ncall ScreenDailyReward ButtonClose\nwait 1\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonWorkshop\nwait 2\npress UpArrow\nwait 2\n";
	static readonly string KillSlime = "wait 1.5\n" + string.Concat(Enumerable.Repeat("press RightArrow\nwait 0.5\n", 6)) + "wait 2\n";

	// A player who reached the Toy world (the workshop opens after the Forest's stage).
	static Session Start(params string[] otherPlayersStages) => Start(1, otherPlayersStages);

	static Session Start(int worldId, params string[] otherPlayersStages)
	{
		foreach (string stage in otherPlayersStages)
			Seed(stage);
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), "{\"CurrentWorldId\":" + worldId + ",\"CurrentStageId\":3,\"VisitedTown\":1}");
		return new Session(folder);
	}

	// A 3x3 stage of that world (Forest 2, Toy 3, Cave 4) by that user, straight onto the server; its id.
	static int Seed(string stage, int world = 2, int userId = 999) => GameServer.Instance.SaveStage(new GameServerStage { userId = userId, username = "Ana",
		world = world, contentLevel = world - 2, stringStage = world + stage.Substring(1), width = 3, height = 3, qtyEnemies = 1 });

	// The play button of the stage list's row showing the stage of that id.
	static string PlayRow(string list, int stageId)
	{
		var rows = Engine.Objects.Where(g => g.name == "ContainerWorkshopStageInfo(Clone)" && g.transform.parent.name == list).ToList();
		return list + "/ContainerWorkshopStageInfo(Clone)[" + rows.FindIndex(g => g.GetComponent<ContainerWorkshopStageInfo>().workshopStageData.stageID == stageId) + "] ButtonPlayStage";
	}

	static bool IsOpen(IScreen screen) => ScreenManager.Instance.IsScreenOpen(screen);

	// Where the ticket counter above the screens stands (-17 on screen, 20 hidden) and whether it shows.
	static (float, bool) TicketCounter => (ScreenManager.Instance.screenInfoAboveUI.transformWorkshopTickets.anchoredPosition.y, ScreenManager.Instance.screenInfoAboveUI.transformWorkshopTickets.gameObject.activeSelf);

	// The screen point of cell (x, y) of the workshop stage.
	static Vector3 OnScreen(int x, int y) => CameraController.Instance._camera.WorldToScreenPoint(WorkshopManager.Instance.workshopStage.tilemapWorkshopObjects.transform.position + new Vector3(x + 0.5f, -y + 0.5f));

	// A tap on cell (x, y) of the stage in create mode.
	static string Tap(int x, int y)
	{
		Vector3 p = OnScreen(x, y);
		return $"pointer press {(int)p.x} {(int)p.y}\nwait 0.1\npointer release {(int)p.x} {(int)p.y}\nwait 0.3\n";
	}

	static string Get(string obj, string member) => Convert.ToString(GameHost.Get(GameHost.Find(obj), member));

	// Drags the i-th object button of a create-mode tab up out of the list and onto cell (x, y) of the stage.
	static string Drop(string tab, int x, int y, int i = 0)
	{
		Vector3 p = OnScreen(x, y) - (Vector3)WorkshopManager.Instance.distanceFromFingerSelectingItem;
		string button = tab + "/ButtonWorkshopObject(Clone)[" + i + "]", to = (int)p.x + " " + (int)p.y + " " + button;
		return $"pointer press 500 200 {button}\npointer move 500 210 {button}\npointer move 500 300 {button}\npointer move {to}\npointer move {to}\npointer release {to}\nwait 0.5\n";
	}

	[Fact]
	public void CreateTestSaveThenAnotherPlayerFindsPlaysAndLikesIt()
	{
		Session s = Start();
		s.Run(ToWorkshop + "call ScreenWorkshop ButtonCreateStage\nwait 2\ncall ScreenWorkshopCreateMode ButtonGoToWorldSelection\nwait 1\n"
			+ "call ScreenWorkshopCreateMode ButtonConfirmPlace\nwait 1\ncall ScreenWorkshopCreateMode ButtonObjects\nwait 1");
		s.Run(Drop("Villains", 3, 1) + "call ScreenWorkshopCreateMode ButtonConfirmEditObject\ncall ScreenWorkshopCreateMode ButtonTab 2");
		s.Run(Drop("Decorations", 5, 3) + "call ScreenWorkshopCreateMode ButtonConfirmEditObject\ncall ScreenWorkshopCreateMode ButtonIncreaseWidth\nwait 0.5");
		Assert.Equal(3, WorkshopManager.Instance.workshopStage.addedItems.Count);
		Assert.Equal(8, WorkshopManager.Instance.workshopStage.currentSize.x);

		// Not tested yet: no save.
		s.Run("call ScreenWorkshopCreateMode ButtonSaveStage\nwait 0.5");
		Assert.Equal(Localization.Get("CompleteBeforeSave"), Get("ScreenPopup", "textMessage.text"));
		s.Run("call ScreenPopup ButtonOk\nwait 0.5\ncall ScreenWorkshopCreateMode ButtonSaveStage\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 0.5");
		Assert.Null(GameServer.Instance.GetStage(1));

		s.Run("call ScreenWorkshopCreateMode ButtonStartTest\n" + KillSlime + "call ScreenWorkshopCreateMode ButtonStopTest\nwait 0.5\n"
			+ "call ScreenWorkshopCreateMode ButtonSaveStage\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 1");
		Assert.Equal("1", Get("ScreenWorkshopCreateMode", "textStageId.text"));
		Assert.StartsWith("2|8,7|_0,0,", GameServer.Instance.GetStage(1).stringStage);

		s.Run("call ScreenWorkshopCreateMode ButtonExitStageCreated\nwait 2");
		s.Dispose();

		// Player B (another user, a device of its own, a new run of the server on its file) finds it by its id, free
		// to play, clears it and likes it; it is in Newest and comes at Random.
		Environment.SetEnvironmentVariable("GAME_SERVICES_USER", "player-b");
		GameServer.Instance = GameServer.Open();
		using (Session b = Start())
		{
			b.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\n"
				+ "call ScreenWorkshop ButtonOpenSearchStage\ncall ScreenWorkshop/inputStageId set_text 1\ncall ScreenWorkshop ButtonSearch\nwait 2");
			Assert.Equal(LocationManager.Instance.workshopStage, LocationManager.Instance.currentLocation);
			Assert.Equal(WorkshopStageData.StageType.Search, WorkshopManager.Instance.loadedStageData.stageType);
			Assert.Equal(1, LocationManager.Instance.workshopStage.currentQtyEnemies);
			Assert.Equal(10, SaveManager.Instance.WorkshopTickets);
			b.Run(KillSlime + "wait 3\ncall ScreenWorkshopStageCompleted ButtonVote 3\ncall ScreenWorkshopStageCompleted ButtonLike\nwait 1\n"
				+ "call ScreenWorkshopStageCompleted ButtonClose\nwait 2\ncall ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2");
			Assert.Equal(new[] { 1 }, WorkshopManager.Instance.newestStages.Select(x => x.stageID));
			b.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonRandomStages\nwait 2");
			Assert.Equal((1, WorkshopStageData.StageType.Random), (WorkshopManager.Instance.loadedStageData.stageID, WorkshopManager.Instance.loadedStageData.stageType));
		}

		// Player A's next run (no daily reward the same day): the like shows in Top.
		Environment.SetEnvironmentVariable("GAME_SERVICES_USER", null);
		GameServer.Instance = GameServer.Open();
		using Session again = new Session(s.folder);
		again.Run("wait 5\n" + ToWorkshop.Substring(ToWorkshop.IndexOf("call ScreenIngame")) + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonTopStages\nwait 2");
		Assert.Equal((1, 1), (WorkshopManager.Instance.currentStageList.Single().stageID, WorkshopManager.Instance.currentStageList.Single().qtyLikes));
	}

	[Fact]
	public void PlayNewestStageWithTicketRateAndNext()
	{
		using Session s = Start(SlimeStage, SlimeStage);
		s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2");
		Assert.Equal(2, WorkshopManager.Instance.newestStages.Count);
		int coins = SaveManager.Instance.Coins;

		s.Run("call ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 2\n" + KillSlime + "wait 3");
		WorkshopStageData played = WorkshopManager.Instance.loadedStageData;
		Assert.Equal(9, SaveManager.Instance.WorkshopTickets);
		Assert.True(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshopStageCompleted));
		Assert.Equal(coins + WorkshopManager.rewards[(int)WorkshopStageData.StageType.Newest].qtyCoins, SaveManager.Instance.Coins);

		// Vote "fun", like, then the next stage of the list (a ticket): the server counts the play, the clear, the like and the vote.
		s.Run("call ScreenWorkshopStageCompleted ButtonVote 3\ncall ScreenWorkshopStageCompleted ButtonLike\nwait 1\n"
			+ "call containerNextStage ButtonPlayStage\nwait 2");
		GameServerStage onServer = GameServer.Instance.GetStage(played.stageID);
		Assert.Equal((1, 1, 1, 1), (onServer.qtyPlays, onServer.qtyCompleted, onServer.qtyLikes, onServer.qtyVotes[3]));
		Assert.NotEqual(played.stageID, WorkshopManager.Instance.loadedStageData.stageID);
		Assert.Equal(8, SaveManager.Instance.WorkshopTickets);
		// The ticket counter, sliding back in on the results as the next play spends a ticket, still comes on screen.
		Assert.Equal((-17f, true), TicketCounter);

		// Cleared again after a restart from the results (a ticket, the counter on screen again): no more coins.
		s.Run(KillSlime + "wait 3\ncall ScreenWorkshopStageCompleted ButtonSkipVote\ncall ScreenWorkshopStageCompleted ButtonRestart\nwait 2");
		Assert.Equal((-17f, true), TicketCounter);
		coins = SaveManager.Instance.Coins;
		s.Run(KillSlime + "wait 3");
		Assert.Equal(7, SaveManager.Instance.WorkshopTickets);
		Assert.True(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshopStageCompleted));
		Assert.Equal(coins, SaveManager.Instance.Coins);
	}

	[Fact]
	public void TicketsRefusedBoughtWatchedAndRefilled()
	{
		using Session s = Start(SlimeStage);
		s.Run("wait 1");
		SaveManager.Instance.WorkshopTickets = 0;
		s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 2");
		// No ticket: no play, the tickets screen opens instead.
		Assert.Equal(Location.Type.Town, LocationManager.Instance.currentLocation.type);
		Assert.True(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenBuyWorkshopTicket));

		// No gems for the refill: refused; a video gives 3.
		s.Run("call ScreenBuyWorkshopTicket ButtonBuyFullTickets\nwait 1");
		Assert.Equal(Localization.Get("NotEnoughMoney"), Get("ScreenPopup", "textMessage.text"));
		Assert.Equal(0, SaveManager.Instance.WorkshopTickets);
		s.Run("call ScreenPopup ButtonNo\nwait 1\ncall ScreenBuyWorkshopTicket ButtonWatchVideoForTicket\nwait 2\ncall ScreenPopup ButtonOk\nwait 1");
		Assert.Equal(3, SaveManager.Instance.WorkshopTickets);

		// 5 gems fill up to 10, no further; a video at 10 gives nothing.
		SaveManager.Instance.Gems = 7;
		s.Run("call ScreenInfoAboveUI ButtonTickets\nwait 1\ncall ScreenBuyWorkshopTicket ButtonBuyFullTickets\nwait 1\ncall ScreenPopup ButtonOk\nwait 1\n"
			+ "call ScreenInfoAboveUI ButtonTickets\nwait 1\ncall ScreenBuyWorkshopTicket ButtonWatchVideoForTicket\nwait 2");
		Assert.Equal((10, 2), (SaveManager.Instance.WorkshopTickets, SaveManager.Instance.Gems));

		// A day later (server time) the tickets are full again.
		SaveManager.Instance.WorkshopTickets = 4;
		GameServer.Instance.clockOffset = TimeSpan.FromHours(25);
		using Session next = s.Restart();
		next.Run("wait 5");
		Assert.Equal(10, SaveManager.Instance.WorkshopTickets);
	}

	[Fact]
	public void WorkshopLockedBeforeTheForestStage()
	{
		using Session s = Start(0, SlimeStage);
		s.Run(ToWorkshop);
		Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshop));
		Assert.True(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenDialogue));
		Assert.Equal(10, SaveManager.Instance.WorkshopTickets);
	}

	[Fact]
	public void BrowseListsLockedStageRefusedRandomAndRecent()
	{
		using Session s = Start(SlimeStage);
		int toy = Seed(SlimeStage, 3), cave = Seed(SlimeStage, 4);
		s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonRecentPlayedStages\nwait 1");
		Assert.Equal(Localization.Get("NoRecentPlayedStages"), Get("ScreenPopup", "textMessage.text"));
		int mine = Seed(SlimeStage, 2, AccountManager.Instance.UserId);

		// My stages, then a refresh too soon: refused.
		s.Run("call ScreenPopup ButtonOk\nwait 1\ncall ScreenWorkshop ButtonMyStages\nwait 2\ncall ScreenWorkshop ButtonRefresh\nwait 1");
		Assert.Equal(new[] { mine }, WorkshopManager.Instance.currentStageList.Select(x => x.stageID));
		Assert.Equal(Localization.Get("RefreshLevelWait"), Get("ScreenPopup", "textMessage.text"));
		Assert.Single(WorkshopManager.Instance.myStages);
		int mine2 = Seed(SlimeStage, 2, AccountManager.Instance.UserId);
		s.Run("call ScreenPopup ButtonOk\nwait 5\ncall ScreenWorkshop ButtonRefresh\nwait 2");
		Assert.Equal(new[] { mine, mine2 }, WorkshopManager.Instance.currentStageList.Select(x => x.stageID).OrderBy(x => x));

		// A Cave stage (the player is in the Toy world): the badge popup, no ticket, no play.
		s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2");
		s.Run("call " + PlayRow("parentNewestStagesItems", cave) + "\nwait 1");
		Assert.StartsWith("You need the Cave badge", Get("ScreenPopup", "textMessage.text"));
		Assert.Equal((10, Location.Type.Town), (SaveManager.Instance.WorkshopTickets, LocationManager.Instance.currentLocation.type));

		// Top stages of the Forest, then of the Toy world (dropdown); Discover in the Toy world.
		s.Run("call ScreenPopup ButtonNo\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonTopStages\nwait 2");
		Assert.Equal(new[] { 1, mine, mine2 }, WorkshopManager.Instance.currentStageList.Select(x => x.stageID).OrderBy(x => x));
		s.Run("call ScreenWorkshop/dropdownTopStagesWorlds set_value 1\nwait 2");
		Assert.Equal(new[] { toy }, WorkshopManager.Instance.currentStageList.Select(x => x.stageID));
		s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonDiscoverStages\nwait 1\ncall ScreenWorkshop ButtonChangePlace 1\ncall ScreenWorkshop ButtonChangePlace 1\n"
			+ "call ScreenWorkshop ButtonChangePlace 1\ncall ScreenWorkshop ButtonConfirmFilterStage\nwait 2");
		Assert.Equal(new[] { toy }, WorkshopManager.Instance.currentStageList.Select(x => x.stageID));

		// Random: another player's stage the player may play (never the Cave one), for a ticket; cleared, it is the recent one.
		s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonRandomStages\nwait 2");
		int played = WorkshopManager.Instance.loadedStageData.stageID;
		Assert.Contains(played, new[] { 1, toy });
		Assert.DoesNotContain(WorkshopManager.Instance.randomStages, x => x.stageID == cave || x.stageID == played);
		Assert.Equal(9, SaveManager.Instance.WorkshopTickets);
		s.Run(KillSlime + "wait 3\ncall ScreenWorkshopStageCompleted ButtonSkipVote\ncall ScreenWorkshopStageCompleted ButtonClose\nwait 2\n"
			+ "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonRecentPlayedStages\nwait 2");
		Assert.Equal(new[] { played }, WorkshopManager.Instance.currentStageList.Select(x => x.stageID));
		Assert.Equal(WorkshopStageData.StageType.RecentPlayed, WorkshopManager.Instance.currentStageList[0].stageType);
	}

	[Fact]
	public void ReviveRefusedWithoutGemsThenNextPlayStartsUpAndVideoRevives()
	{
		using Session s = Start(DeathStage);
		s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 8");
		Assert.True(IsOpen(ScreenManager.Instance.screenReviveWorkshop));

		// No gems for the 2-gem revive: refused, still dead.
		s.Run("call ScreenReviveWorkshop ButtonReviveWithDiamond\nwait 1");
		Assert.Equal(Localization.Get("NotEnoughMoney"), Get("ScreenPopup", "textMessage.text"));
		Assert.True(GameManager.Instance.player.dead);

		// Back to the menu and played again (a ticket): the player starts up; dead again, a video revives for free.
		s.Run("call ScreenPopup ButtonNo\nwait 1\ncall ScreenReviveWorkshop ButtonMenu\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 1.5");
		Assert.Equal((false, 8), (GameManager.Instance.player.dead, SaveManager.Instance.WorkshopTickets));
		s.Run("wait 7");
		Assert.Equal(("2", "True"), (Get("ScreenReviveWorkshop", "textDiamond.text"), Get("ScreenReviveWorkshop", "buttonReviveWithVideo.activeSelf")));
		s.Run("call ScreenReviveWorkshop ButtonReviveWithVideo\nwait 3");
		Assert.Equal((false, 0, 1), (GameManager.Instance.player.dead, SaveManager.Instance.Gems, GameManager.Instance.qtyRevivesInSequence));
	}

	[Fact]
	public void CreateWithPathStartTimeRotationDeleteAndTerrain()
	{
		using Session s = Start();
		s.Run(ToWorkshop + "call ScreenWorkshop ButtonCreateStage\nwait 2\ncall ScreenWorkshopCreateMode ButtonGoToWorldSelection\nwait 1\n"
			+ "call ScreenWorkshopCreateMode ButtonConfirmPlace\nwait 1\ncall ScreenWorkshopCreateMode ButtonObjects\nwait 1");
		ScreenWorkshopCreateMode screen = ScreenManager.Instance.screenWorkshopCreateMode;
		WorkshopStage stage = WorkshopManager.Instance.workshopStage;

		// A Toy villain, locked for a player still in the Forest, dragged up out of the list: nothing is placed, and a
		// drag on the stage still pans it.
		(SaveManager.Instance.currentWorldId, SaveManager.Instance.currentStageId) = (0, 5);
		Vector3 camera = CameraController.Instance.cameraTransform.position;
		s.Run(Drop("Villains", 3, 1, 3) + "pointer press 300 1200\nwait 0.1\npointer move 400 1300\nwait 0.1\npointer release 400 1300\nwait 0.5");
		Assert.Single(stage.addedItems);
		Assert.NotEqual(camera, CameraController.Instance.cameraTransform.position);
		(SaveManager.Instance.currentWorldId, SaveManager.Instance.currentStageId) = (1, 3);

		// A blue slime walking two cells down, 0.2 s late; a shooter turned to face down (it has no path: its path buttons are off).
		s.Run(Drop("Villains", 3, 1, 2) + "call ScreenWorkshopCreateMode ButtonAddPathDown\ncall ScreenWorkshopCreateMode ButtonAddPathDown\n"
			+ "call ScreenWorkshopCreateMode ButtonIncreaseStartTime\ncall ScreenWorkshopCreateMode ButtonIncreaseStartTime");
		Assert.Equal("200ms", screen.textStartTime.text);
		s.Run("call ScreenWorkshopCreateMode ButtonConfirmEditObject\n" + Drop("Villains", 5, 5, 1) + "call ScreenWorkshopCreateMode ButtonRotateRight");
		Assert.False(screen.buttonsPath[0].interactable);
		s.Run("call ScreenWorkshopCreateMode ButtonConfirmEditObject\ncall ScreenWorkshopCreateMode ButtonTab 2");

		// A tree dropped, tapped and deleted; the player can't be deleted.
		s.Run(Drop("Decorations", 6, 2) + "call ScreenWorkshopCreateMode ButtonConfirmEditObject\n" + Tap(6, 2) + "call ScreenWorkshopCreateMode ButtonDeleteObject\n"
			+ Tap(1, 1) + "call ScreenWorkshopCreateMode ButtonDeleteObject\ncall ScreenWorkshopCreateMode ButtonCancelEdit");
		Assert.False(screen.buttonDeleteObject.activeSelf);
		Assert.Equal(3, stage.addedItems.Count);

		// Walls painted down a drag over three cells, the middle one erased by a tap; no enemy on a wall.
		Vector3 a = OnScreen(4, 4), b = OnScreen(4, 5), c = OnScreen(4, 6);
		s.Run("call ScreenWorkshopCreateMode ButtonTerrain\nwait 0.5\ncall ButtonWorkshopObjectTerrain(Clone) ButtonObject\n"
			+ $"pointer press {a.x} {a.y}\nwait 0.1\npointer move {b.x} {b.y}\nwait 0.1\npointer move {c.x} {c.y}\nwait 0.1\npointer release {c.x} {c.y}\nwait 0.2\n"
			+ Tap(4, 5) + "call ScreenWorkshopCreateMode ButtonObjects\nwait 0.5\ncall ScreenWorkshopCreateMode ButtonTab 0\n" + Drop("Villains", 4, 4));
		Assert.Equal((false, true, false), (stage.PropIsEmpty(new[] { 4, 4 }), stage.PropIsEmpty(new[] { 4, 5 }), stage.PropIsEmpty(new[] { 4, 6 })));
		Assert.Equal(3, stage.addedItems.Count);
		Assert.Contains("_1,3,1,0.2,33/", stage.GetStageString());
		Assert.Contains("_1,2,3,0,/", stage.GetStageString());

		// In the test the slime walks its path down and back.
		s.Run("call ScreenWorkshopCreateMode ButtonStartTest\nwait 1.2");
		Enemy slime = stage.GetComponentsInChildren<EnemyBlueSlime>()[0];
		string walked = "3,1";
		for (int i = 0; i < 24; i++)
		{
			s.Run("wait 0.25");
			string cell = string.Join(",", slime.currentPosIndex);
			if (!walked.EndsWith(cell))
				walked += " " + cell;
		}
		Assert.StartsWith("3,1 3,2 3,3 3,2 3,1", walked);
	}
	[Fact]
	public void ShareStage_FromListAndResults_PictureSheetLogged()
	{
		using Session s = Start(SlimeStage);
		int sheets = VoxelBusters.NativePlugins.NPBinding.Sharing.SharedSheets.Count;
		string o = s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonShare\nwait 2");
		// The stage drawn in the picture (a copy in front of the share camera), its id on it; the copy is gone once shown.
		Assert.True(IsOpen(ScreenManager.Instance.screenSharer));
		Assert.NotNull(ScreenManager.Instance.screenSharer.imageShare.texture);
		Assert.Equal(Base36.Encode(1), Sharer.Instance.textStageId.text);
		Assert.Null(Sharer.Instance.shareCameraGame.GetComponentInChildren<WorkshopStage>(true));
		o += s.Run("call ScreenSharer ButtonShare\nwait 0.5\ncall ScreenSharer ButtonClose\nwait 1\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 2\n" + KillSlime
			+ "wait 3\ncall ScreenWorkshopStageCompleted ButtonShareStage\nwait 2\ncall ScreenSharer ButtonShare\nwait 0.5\ncall ScreenSharer ButtonClose\nwait 1");
		Assert.Equal(sheets + 2, VoxelBusters.NativePlugins.NPBinding.Sharing.SharedSheets.Count);
		Assert.Equal(new object[] { "CommunityStage", "MyStage" }, UnityEngine.Analytics.Analytics.Events.Where(e => e.name == "share_content").Select(e => e.data["type"]).TakeLast(2));
		Assert.True(IsOpen(ScreenManager.Instance.screenWorkshopStageCompleted));
		Assert.DoesNotContain("Exception", o);
	}
}
