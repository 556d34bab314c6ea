using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Moving between locations: the hero's mark, the bottom bar, the checkpoint, time attack, the town tutorial on foot.
/// </summary>
public class MovingTests
{
	public MovingTests() { Session.NewWorld(); }

	static string Where => LocationManager.Instance.currentLocation.name;
	static int[] PlayerCell => (int[])GameManager.Instance.player.currentPosIndex.Clone();
	static ScreenIngame Ingame => ScreenManager.Instance.screenIngame;

	static string Presses(string keys) => string.Join("\n", keys.Split(' ').Select(k => "press " + k + "Arrow\nwait 0.5")) + "\nwait 2";

	// Warp menu > Portal > world 1's first stage: the checkpoint, at its portal.
	const string ToCheckpoint = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ButtonPortalWorldSelection(Clone)[0] ButtonPortal\nwait 3";
	const string MapToTown = "call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 0.5";

	// The checkpoint reached from the portal: its map leads back to town. Then town, stage, town, stage …: the checkpoint's
	// right door passed three times, the map in the stages and the warp in town.
	[Fact]
	public void CheckpointDoorIsPassedAgainAndEachPlaceShowsItsWayBack()
	{
		Session s = Session.Returning(1);
		try
		{
			string output = s.Run(ToCheckpoint + "\n" + MapToTown + "\nwait 2");
			Assert.Equal("Town", Where);
			Assert.Equal(4, SaveManager.Instance.Energy);
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenMap));
			for (int pass = 1; pass <= 3; pass++)
			{
				Assert.Equal("Town", Where);
				Assert.True(Ingame.buttonTown.activeSelf);
				Assert.False(Ingame.buttonMap.activeSelf);
				output += s.Run(ToCheckpoint + "\n" + Presses("Down Right Right Right"));
				Assert.Equal("Toy0", Where);
				Assert.True(Ingame.buttonMap.activeSelf);
				Assert.False(Ingame.buttonTown.activeSelf);
				output += s.Run(MapToTown + "\ncall ScreenPopup ButtonYes\nwait 2");
			}
			Assert.Equal(1, SaveManager.Instance.Energy);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// After a time-attack run, back in town: Escape closes the daily reward, then opens the options; the hero stays where he stands.
	[Fact]
	public void AfterATimeAttackRunEscapeInTownLeavesTheHeroWhereHeStands()
	{
		Session s = Session.Returning(1);
		try
		{
			string output = s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonTimeAttack\nwait 2\npress UpArrow\nwait 3\ncall ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 1");
			ScreenManager.Instance.screenCreateUsername.inputUsername.text = "Tester";
			output += s.Run("call ScreenCreateUsername CheckInputUsername\ncall ScreenCreateUsername ButtonConfirm\nwait 1\ncall ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 2"
				+ string.Concat(Enumerable.Repeat("\npress RightArrow\nwait 0.6", 20)) + "\nwait 2\ncall ScreenTimeAttack ButtonBackToTown\nwait 3");
			Assert.Equal("Town", Where);
			int[] cell = PlayerCell;
			output += s.Run("press Escape\nwait 1\npress Escape\nwait 2");
			Assert.Equal("Town", Where);
			Assert.Equal(cell, PlayerCell);
			Assert.Equal(ScreenManager.Instance.screenOptions, ScreenManager.Instance.currentScreen);
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenTimeAttack));
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The town tutorial from a fresh save, by arrows and taps: in by the clothes store's door, the pants, the bag, the shoes
	// bought from the seller, out by the store's exit (the tutorial goes on), in by the accessories store's door, the
	// accessory, out again; then in and out of the house by its door.
	[Fact]
	public void TownTutorialGoesToItsEndThroughTheStoresDoorsOnFoot()
	{
		Session s = Session.Returning(1, 0, false);
		try
		{
			SaveManager.Instance.Coins = 500;
			TutorialManager tutorial = TutorialManager.Instance;
			string dialogue = string.Concat(Enumerable.Repeat("call ScreenDialogue ButtonDialogueBox\nwait 0.3\n", 7)) + "wait 2";
			string highlights = string.Concat(Enumerable.Repeat("\ncall ScreenTutorialHighlight ButtonHighlight\nwait 2", 3));
			string output = s.Run(dialogue + "\nwait 5\n" + Presses("Left Left Left Left Up Up Up Up"));
			Assert.Equal("StoreClothes", Where);
			output += s.Run(Presses("Right Right") + "\ncall ScreenItemEarned ButtonSkip\nwait 2" + highlights + "\ncall ScreenInventory ButtonClose\nwait 2\n" + dialogue);
			// Up into the seller: his shop opens on the highlighted shoes.
			output += s.Run(Presses("Left Left Up Up") + highlights + "\ncall ScreenPopup ButtonOk\nwait 1\ncall ScreenClothesShop ButtonClose\nwait 2\n" + dialogue);
			Assert.Equal(400, SaveManager.Instance.Coins);
			output += s.Run(Presses("Down Down"));
			Assert.Equal("Town", Where);
			Assert.Equal(new[] { 1, 1 }, PlayerCell);
			Assert.Equal(TutorialManager.TutorialName.VisitAccessories, tutorial.activeTutorial);
			Assert.Equal(2, PlayerEquipmentManager.Instance.equipedPants.id);
			output += s.Run(Presses("Down Right Right Right Up"));
			Assert.Equal("StoreAccessories", Where);
			output += s.Run(Presses("Left") + "\ncall ScreenItemEarned ButtonSkip\nwait 2" + highlights + "\ncall ScreenInventory ButtonClose\nwait 2\n" + dialogue + "\n" + Presses("Right Down"));
			Assert.Equal("Town", Where);
			Assert.Equal(new[] { 4, 1 }, PlayerCell);
			Assert.Equal(TutorialManager.TutorialName.None, tutorial.activeTutorial);
			Assert.False(SaveManager.Instance.StartedTownTutorialAndHaventCompleted);
			Assert.Contains(PlayerEquipmentManager.Instance.equippedAccessories, a => a != null && a.id == ((ItemDropTutorialAccessory)tutorial.itemAccessoryStore).itemId);
			// The day's reward waits in town; closed, the house's door is next.
			output += s.Run("call ScreenDailyReward ButtonClose\nwait 1\n" + Presses("Down Right Right Right Up"));
			Assert.Equal(Location.Type.PlayerHouse, LocationManager.Instance.currentLocation.type);
			// Its first visit shows its buttons for a moment, then the hero walks out.
			output += s.Run("wait 4\n" + Presses("Down"));
			Assert.Equal("Town", Where);
			Assert.Equal(new[] { 7, 1 }, PlayerCell);
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}

	// The town tutorial's accessory, the clothes store's steps done on the way: the bag highlight opens one bag, and closing it
	// takes it off the screen stack.
	[Fact]
	public void TownTutorialOpensTheBagOnceForTheAccessory()
	{
		Session s = Session.Returning(1, 0, false);
		try
		{
			SaveManager.Instance.Coins = 500;
			string dialogue = string.Concat(Enumerable.Repeat("call ScreenDialogue ButtonDialogueBox\nwait 0.3\n", 7)) + "wait 2";
			string highlights = string.Concat(Enumerable.Repeat("\ncall ScreenTutorialHighlight ButtonHighlight\nwait 2", 3));
			string output = s.Run(dialogue + "\nwait 5\n" + Presses("Left Left Left Left Up Up Up Up") + "\n" + Presses("Right Right") + "\ncall ScreenItemEarned ButtonSkip\nwait 2" + highlights
				+ "\ncall ScreenInventory ButtonClose\nwait 2\n" + dialogue + "\n" + Presses("Left Left Up Up") + highlights + "\ncall ScreenPopup ButtonOk\nwait 1\ncall ScreenClothesShop ButtonClose\nwait 2\n" + dialogue);
			output += s.Run(Presses("Down Down") + "\n" + Presses("Down Right Right Right Up") + "\n" + Presses("Left") + "\ncall ScreenItemEarned ButtonSkip\nwait 2\ncall ScreenTutorialHighlight ButtonHighlight\nwait 2");
			Assert.Equal(TutorialManager.TutorialName.BagAccessoryStep1, TutorialManager.Instance.activeTutorial);
			Assert.Single(ScreenManager.Instance.openScreens, x => x == (IScreen)ScreenManager.Instance.screenInventory);
			output += s.Run("call ScreenTutorialHighlight ButtonHighlight\nwait 2\ncall ScreenTutorialHighlight ButtonHighlight\nwait 2\ncall ScreenInventory ButtonClose\nwait 2");
			Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenInventory));
			Assert.DoesNotContain("Exception", output);
		}
		finally { s.Dispose(); }
	}
}
