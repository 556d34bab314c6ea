using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorkshopTests
{
	// A 3x3 Forest stage: the player at (1, 1), a red slime at (3, 1).
	const string SlimeStage = "2|3,3|_0,0,2,0,//_1,1,2,0,//////";

	const string ToWorkshop = "wait 5\ncall ScreenDailyReward ButtonClose\nwait 1\ncall ScreenWarp ButtonWorkshop\nwait 2\npress UpArrow\nwait 2\n";
	static readonly string KillSlime = "wait 1.5\n" + string.Concat(System.Linq.Enumerable.Repeat("press RightArrow\nwait 0.5\n", 6)) + "wait 2\n";

	// A player who reached the Toy world (the workshop opens after the Forest's stage), on a server of its own.
	static Session Start(params string[] otherPlayersStages) => Start(1, otherPlayersStages);

	static Session Start(int worldId, params string[] otherPlayersStages)
	{
		GameServer.Instance = new GameServer();
		foreach (string stage in otherPlayersStages)
			GameServer.Instance.SaveStage(new GameServerStage { userId = 999, username = "Ana", world = 2, stringStage = stage, width = 3, height = 3, qtyEnemies = 1 });
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), "{\"CurrentWorldId\":" + worldId + ",\"CurrentStageId\":3,\"VisitedTown\":1}");
		return new Session(folder);
	}

	static string Get(string obj, string member) => Convert.ToString(GameHost.Get(GameHost.Find(obj), member));

	// Drags the first object button of a create-mode tab up out of the list and onto cell (x, y) of the stage.
	static string Drop(string tab, int x, int y)
	{
		Vector3 world = WorkshopManager.Instance.workshopStage.tilemapWorkshopObjects.transform.position + new Vector3(x + 0.5f, -y + 0.5f);
		Vector3 p = CameraController.Instance._camera.WorldToScreenPoint(world) - (Vector3)WorkshopManager.Instance.distanceFromFingerSelectingItem;
		string button = tab + "/ButtonWorkshopObject(Clone)", to = (int)p.x + " " + (int)p.y + " " + button;
		return $"pointer press 500 200 {button}\npointer move 500 210 {button}\npointer move 500 300 {button}\npointer move {to}\npointer move {to}\npointer release {to}\nwait 0.5\n";
	}

	[Fact]
	public void CreateTestSaveAndFindBySearch()
	{
		using Session s = Start();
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

		// Back in town, the stage is found by its id, free to play.
		s.Run("call ScreenWorkshopCreateMode ButtonExitStageCreated\nwait 2\n" + ToWorkshop.Substring(ToWorkshop.IndexOf("call ScreenWarp")) + "call ScreenWorkshop ButtonStagesList\nwait 1\n"
			+ "call ScreenWorkshop ButtonOpenSearchStage\ncall ScreenWorkshop/inputStageId set_text 1\ncall ScreenWorkshop ButtonSearch\nwait 2");
		Assert.Equal(LocationManager.Instance.workshopStage, LocationManager.Instance.currentLocation);
		Assert.Equal(WorkshopStageData.StageType.Search, WorkshopManager.Instance.loadedStageData.stageType);
		Assert.Equal(1, LocationManager.Instance.workshopStage.currentQtyEnemies);
		Assert.Equal(10, SaveManager.Instance.WorkshopTickets);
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

		// Cleared again after a restart from the results (a ticket): no more coins.
		s.Run(KillSlime + "wait 3\ncall ScreenWorkshopStageCompleted ButtonSkipVote\ncall ScreenWorkshopStageCompleted ButtonRestart\nwait 2");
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
	public void Scratch1()
	{
		using Session s = Start(SlimeStage, SlimeStage);
		string o = s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonMyStages\nwait 2");
		o += "\n--my: " + WorkshopManager.Instance.myStages.Count + " cur=" + Get("ScreenWorkshop", "currentScreen.name") + " nostage=" + Get("ScreenWorkshop", "contentNoStagesCreated.activeSelf");
		o += s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonRecentPlayedStages\nwait 1");
		o += "\n--recent: popup=" + Get("ScreenPopup", "textMessage.text");
		o += s.Run("call ScreenPopup ButtonOk\nwait 1\ncall ScreenWorkshop ButtonTopStages\nwait 2");
		o += "\n--top: " + WorkshopManager.Instance.allTopStages[0]?.Count + " cur=" + Get("ScreenWorkshop", "currentScreen.name");
		o += s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonDiscoverStages\nwait 1\ncall ScreenWorkshop ButtonConfirmFilterStage\nwait 2");
		o += "\n--disc: " + WorkshopManager.Instance.filteredStages.Count + " cur=" + Get("ScreenWorkshop", "currentScreen.name");
		o += s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonRandomStages\nwait 2");
		o += "\n--random: " + WorkshopManager.Instance.randomStages.Count + " loc=" + LocationManager.Instance.currentLocation.name + " tickets=" + SaveManager.Instance.WorkshopTickets;
		o += s.Run(KillSlime + "wait 3");
		o += "\n--done: completed=" + ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshopStageCompleted) + " recent=" + string.Join(",", SaveManager.Instance.recentPlayedStagesIds);
		o += s.Run("call ScreenWorkshopStageCompleted ButtonSkipVote\ncall ScreenWorkshopStageCompleted ButtonClose\nwait 2\ncall ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonRecentPlayedStages\nwait 2");
		o += "\n--recent2: " + WorkshopManager.Instance.recentPlayedStages.Count + " cur=" + Get("ScreenWorkshop", "currentScreen.name");
		File.WriteAllText("/tmp/workshop2-out.txt", o);
	}
	static string Cell(int x, int y)
	{
		Vector3 world = WorkshopManager.Instance.workshopStage.tilemapWorkshopObjects.transform.position + new Vector3(x + 0.5f, -y + 0.5f);
		Vector3 p = CameraController.Instance._camera.WorldToScreenPoint(world);
		return (int)p.x + " " + (int)p.y;
	}

	static string DropAt(string tab, int i, int x, int y)
	{
		Vector3 world = WorkshopManager.Instance.workshopStage.tilemapWorkshopObjects.transform.position + new Vector3(x + 0.5f, -y + 0.5f);
		Vector3 p = CameraController.Instance._camera.WorldToScreenPoint(world) - (Vector3)WorkshopManager.Instance.distanceFromFingerSelectingItem;
		string button = tab + "/ButtonWorkshopObject(Clone)[" + i + "]", to = (int)p.x + " " + (int)p.y + " " + button;
		return $"pointer press 500 200 {button}\npointer move 500 210 {button}\npointer move 500 300 {button}\npointer move {to}\npointer move {to}\npointer release {to}\nwait 0.5\n";
	}

	[Fact]
	public void Scratch2()
	{
		using Session s = Start();
		string o = s.Run(ToWorkshop + "call ScreenWorkshop ButtonCreateStage\nwait 2\ncall ScreenWorkshopCreateMode ButtonGoToWorldSelection\nwait 1\n"
			+ "call ScreenWorkshopCreateMode ButtonConfirmPlace\nwait 1\ncall ScreenWorkshopCreateMode ButtonObjects\nwait 1");
		o += s.Run(DropAt("Villains", 2, 3, 1) + "call ScreenWorkshopCreateMode ButtonAddPathDown\ncall ScreenWorkshopCreateMode ButtonAddPathDown\ncall ScreenWorkshopCreateMode ButtonIncreaseStartTime\ncall ScreenWorkshopCreateMode ButtonIncreaseStartTime\nwait 0.2");
		WorkshopObjectPrefab slime = WorkshopManager.Instance.selectedWorkshopObject;
		o += "\n--slime: " + slime?.name + " path=" + string.Join(",", slime.path) + " t=" + slime.startTime + " text=" + Get("ScreenWorkshopCreateMode", "textStartTime.text")
			+ " pathbtn=" + ScreenManager.Instance.screenWorkshopCreateMode.buttonsPath[0].interactable + " rot=" + ScreenManager.Instance.screenWorkshopCreateMode.buttonsRotate[0].interactable;
		o += s.Run("call ScreenWorkshopCreateMode ButtonConfirmEditObject\nwait 0.5\n" + DropAt("Villains", 1, 5, 5) + "call ScreenWorkshopCreateMode ButtonRotateRight\nwait 0.2");
		WorkshopObjectPrefab shooter = WorkshopManager.Instance.selectedWorkshopObject;
		o += "\n--shooter: " + shooter?.name + " rot=" + shooter.currentRotation + " pathbtn=" + ScreenManager.Instance.screenWorkshopCreateMode.buttonsPath[0].interactable;
		o += s.Run("call ScreenWorkshopCreateMode ButtonConfirmEditObject\nwait 0.5\ncall ScreenWorkshopCreateMode ButtonTab 2\nwait 0.5\n" + DropAt("Decorations", 0, 6, 2) + "call ScreenWorkshopCreateMode ButtonConfirmEditObject\nwait 0.5");
		o += "\n--items: " + WorkshopManager.Instance.workshopStage.addedItems.Count + " sel=" + WorkshopManager.Instance.selectedWorkshopObject;
		o += s.Run("pointer press " + Cell(6, 2) + "\nwait 0.1\npointer release " + Cell(6, 2) + "\nwait 0.5");
		o += "\n--tapped: sel=" + WorkshopManager.Instance.selectedWorkshopObject?.name + " delbtn=" + Get("ScreenWorkshopCreateMode", "buttonDeleteObject.activeSelf");
		o += s.Run("call ScreenWorkshopCreateMode ButtonDeleteObject\nwait 0.5");
		o += "\n--deleted: items=" + WorkshopManager.Instance.workshopStage.addedItems.Count;
		o += s.Run("call ScreenWorkshopCreateMode ButtonTerrain\nwait 0.5\ncall ButtonWorkshopObjectTerrain(Clone) ButtonObject\nwait 0.2\npointer press " + Cell(4, 4) + "\nwait 0.1\npointer move " + Cell(4, 5) + "\nwait 0.1\npointer move " + Cell(4, 6) + "\nwait 0.1\npointer release " + Cell(4, 6) + "\nwait 0.2");
		WorkshopStage st = WorkshopManager.Instance.workshopStage;
		o += "\n--terrain: " + !st.PropIsEmpty(new[] { 4, 4 }) + !st.PropIsEmpty(new[] { 4, 5 }) + !st.PropIsEmpty(new[] { 4, 6 }) + " str=" + st.GetStageString();
		o += s.Run("call ScreenWorkshopCreateMode ButtonStartTest\nwait 1.5");
		Enemy e = st.GetComponentsInChildren<EnemyBlueSlime>()[0];
		o += "\n--test: slime at " + e.transform.position + " idx=" + string.Join(",", e.currentPosIndex);
		for (int k = 0; k < 16; k++) { s.Run("wait 0.5"); o += "\n--t" + k + ": " + string.Join(",", e.currentPosIndex) + " " + LocationManager.Instance.GetAboveFloorTileData(new[] { 3, 3 }).id; }
		File.WriteAllText("/tmp/workshop2-out2.txt", o);
	}
	const string DeathStage = "2|3,3|/_1,3,1,0,3//_1,3,1,0,1/_0,0,1,0,/_1,3,1,0,0//_1,3,1,0,2/";

	[Fact]
	public void Scratch3()
	{
		using Session s = Start(DeathStage);
		string o = s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 2");
		for (int k = 0; k < 12; k++) { s.Run("wait 1"); o += "\n--t" + k + ": dead=" + GameManager.Instance.player.dead + " hp=" + GameHost.Get(GameManager.Instance.player.gameObject, "hp") + " revive=" + ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenReviveWorkshop); }
		o += "\n--price " + Get("ScreenReviveWorkshop", "textDiamond.text") + " video=" + Get("ScreenReviveWorkshop", "buttonReviveWithVideo.activeSelf") + " gems=" + SaveManager.Instance.Gems;
		o += s.Run("call ScreenReviveWorkshop ButtonReviveWithDiamond\nwait 1");
		o += "\n--nogems popup=" + Get("ScreenPopup", "textMessage.text") + " dead=" + GameManager.Instance.player.dead;
		File.WriteAllText("/tmp/workshop2-out3.txt", o);
	}
	[Fact]
	public void Scratch4()
	{
		using Session s = Start(DeathStage);
		string o = s.Run(ToWorkshop + "call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2\ncall ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 6");
		o += "\n--price " + Get("ScreenReviveWorkshop", "textDiamond.text") + " video=" + Get("ScreenReviveWorkshop", "buttonReviveWithVideo.activeSelf") + " gems=" + SaveManager.Instance.Gems + " tickets=" + SaveManager.Instance.WorkshopTickets;
		o += s.Run("call ScreenReviveWorkshop ButtonReviveWithDiamond\nwait 1");
		o += "\n--nogems popup=" + Get("ScreenPopup", "textMessage.text") + " dead=" + GameManager.Instance.player.dead;
		SaveManager.Instance.Gems = 5;
		o += s.Run("call ScreenPopup ButtonNo\nwait 1\ncall ScreenReviveWorkshop ButtonReviveWithDiamond\nwait 1");
		o += "\n--revived dead=" + GameManager.Instance.player.dead + " gems=" + SaveManager.Instance.Gems + " seq=" + GameManager.Instance.qtyRevivesInSequence + " open=" + ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenReviveWorkshop);
		for (int k = 0; k < 8; k++) { s.Run("wait 1"); o += "\n--t" + k + ": dead=" + GameManager.Instance.player.dead + " revive=" + ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenReviveWorkshop); }
		o += "\n--price2 " + Get("ScreenReviveWorkshop", "textDiamond.text") + " video=" + Get("ScreenReviveWorkshop", "buttonReviveWithVideo.activeSelf");
		o += s.Run("call ScreenReviveWorkshop ButtonSkip\nwait 1\ncall ScreenReviveWorkshop ButtonRestart\nwait 2");
		o += "\n--restart dead=" + GameManager.Instance.player.dead + " tickets=" + SaveManager.Instance.WorkshopTickets + " seq=" + GameManager.Instance.qtyRevivesInSequence + " loc=" + LocationManager.Instance.currentLocation.name + " open=" + ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenReviveWorkshop);
		o += s.Run("wait 6");
		o += "\n--dead3 =" + GameManager.Instance.player.dead + " video=" + Get("ScreenReviveWorkshop", "buttonReviveWithVideo.activeSelf") + " price=" + Get("ScreenReviveWorkshop", "textDiamond.text");
		o += s.Run("wait 5\ncall ScreenReviveWorkshop ButtonMenu\nwait 2");
		o += "\n--menu workshop=" + ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenWorkshop) + " loc=" + LocationManager.Instance.currentLocation.name + " video=" + GameManager.Instance.canReviveWithVideo;
		o += s.Run("call ContainerWorkshopStageInfo(Clone) ButtonPlayStage\nwait 6");
		o += "\n--dead4 =" + GameManager.Instance.player.dead + " video=" + Get("ScreenReviveWorkshop", "buttonReviveWithVideo.activeSelf") + " tickets=" + SaveManager.Instance.WorkshopTickets;
		o += s.Run("call ScreenReviveWorkshop ButtonReviveWithVideo\nwait 3");
		o += "\n--video dead=" + GameManager.Instance.player.dead + " seq=" + GameManager.Instance.qtyRevivesInSequence + " withvideo=" + ScreenManager.Instance.screenReviveWorkshop.revivedWithVideo;
		File.WriteAllText("/tmp/workshop2-out3.txt", o);
	}
	[Fact]
	public void Scratch5()
	{
		using Session s = Start(SlimeStage);
		GameServer.Instance.SaveStage(new GameServerStage { userId = 998, username = "Bo", world = 3, stringStage = SlimeStage.Replace("2|", "3|"), width = 3, height = 3, qtyEnemies = 1, contentLevel = 1 });
		GameServer.Instance.SaveStage(new GameServerStage { userId = 998, username = "Bo", world = 4, stringStage = SlimeStage.Replace("2|", "4|"), width = 3, height = 3, qtyEnemies = 1, contentLevel = 2 });
		string o = s.Run(ToWorkshop);
		GameServer.Instance.SaveStage(new GameServerStage { userId = AccountManager.Instance.UserId, world = 2, stringStage = SlimeStage, width = 3, height = 3, qtyEnemies = 1 });
		o += s.Run("call ScreenWorkshop ButtonStagesList\nwait 1\ncall ScreenWorkshop ButtonMyStages\nwait 2");
		o += "\n--my: " + WorkshopManager.Instance.myStages.Count + " " + WorkshopManager.Instance.myStages[0].username + " cur=" + Get("ScreenWorkshop", "currentScreen.name");
		o += s.Run("call ScreenWorkshop ButtonRefresh\nwait 1");
		o += "\n--refresh popup=" + Get("ScreenPopup", "textMessage.text");
		o += s.Run("call ScreenPopup ButtonOk\nwait 5\ncall ScreenWorkshop ButtonRefresh\nwait 2");
		o += "\n--refresh2 my=" + WorkshopManager.Instance.myStages.Count;
		o += s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonNewestStages\nwait 2");
		o += "\n--newest: " + string.Join(",", WorkshopManager.Instance.newestStages.Select(x => x.stageID + ":" + x.world));
		o += s.Run("call ContainerWorkshopStageInfo(Clone)[0] ButtonPlayStage\nwait 1");
		o += "\n--cave popup=" + Get("ScreenPopup", "textMessage.text") + " tickets=" + SaveManager.Instance.WorkshopTickets + " loc=" + LocationManager.Instance.currentLocation.name;
		o += s.Run("call ScreenPopup ButtonNo\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonTopStages\nwait 2");
		o += "\n--top0: " + string.Join(",", WorkshopManager.Instance.currentStageList.Select(x => x.stageID + ":" + x.world));
		o += s.Run("call ScreenWorkshop/dropdownTopStagesWorlds set_value 1\nwait 2");
		o += "\n--top1: " + string.Join(",", WorkshopManager.Instance.currentStageList.Select(x => x.stageID + ":" + x.world)) + " rows=" + Engine.Objects.Count(g => g.name == "ContainerWorkshopStageInfo(Clone)" && g.activeInHierarchy);
		o += s.Run("call ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonDiscoverStages\nwait 1\ncall ScreenWorkshop ButtonChangePlace 1\ncall ScreenWorkshop ButtonChangePlace 1\ncall ScreenWorkshop ButtonChangePlace 1\ncall ScreenWorkshop ButtonConfirmFilterStage\nwait 2");
		o += "\n--disc: place=" + Get("ScreenWorkshop", "textPlace.text") + " " + string.Join(",", WorkshopManager.Instance.filteredStages.Select(x => x.stageID + ":" + x.world)) + " cur=" + Get("ScreenWorkshop", "currentScreen.name");
		o += s.Run("call ScreenWorkshop ButtonChangePlace 1\ncall ScreenWorkshop ButtonConfirmFilterStage\nwait 2");
		o += "\n--disc2: place=" + Get("ScreenWorkshop", "textPlace.text") + " popup=" + Get("ScreenPopup", "textMessage.text") + " " + string.Join(",", WorkshopManager.Instance.filteredStages.Select(x => x.stageID + ":" + x.world));
		o += s.Run("call ScreenPopup ButtonOk\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonBack\nwait 1\ncall ScreenWorkshop ButtonRandomStages\nwait 2");
		o += "\n--random: " + string.Join(",", WorkshopManager.Instance.randomStages.Select(x => x.stageID + ":" + x.world)) + " loaded=" + WorkshopManager.Instance.loadedStageData?.stageID + " tickets=" + SaveManager.Instance.WorkshopTickets + " loc=" + LocationManager.Instance.currentLocation.name;
		File.WriteAllText("/tmp/workshop2-out5.txt", o);
	}
}
