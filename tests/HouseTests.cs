using System.Linq;
using UnityEngine;
using Xunit;

public class HouseTests
{
	public HouseTests() { Session.NewWorld(); }

	// A returning player in town with coins and gems, then the warp menu's house.
	static Session InHouse(int coins = 500, int gems = 0)
	{
		Session s = Session.Returning(1);
		SaveManager.Instance.Coins = coins;
		SaveManager.Instance.Gems = gems;
		s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonHouse\nwait 8");
		return s;
	}

	static HouseEditorManager Editor => HouseEditorManager.Instance;
	static PlayerHouseRoom Room => (PlayerHouseRoom)LocationManager.Instance.currentLocation;

	// Where the house tile (x, y) shows on the screen (dy: that much of a tile higher, where an item's art stands);
	// dragged: where a finger drags a new item so that it floats over the tile.
	static string At(int x, int y, float dy = 0f, bool dragged = false)
	{
		Vector3 p = CameraController.Instance._camera.WorldToScreenPoint(Room.GetHouseTileCollider(new[] { x, y }).transform.position + new Vector3(0f, dy));
		if (dragged) p -= new Vector3(Editor.distanceFromFingerSelectingItem.x, Editor.distanceFromFingerSelectingItem.y);
		return p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	// The list button of a decoration.
	static string Button(DecorationItem.Category category, int id)
	{
		int i = ScreenManager.Instance.screenHouse.allButtonHouseItems.FindIndex(b => b.decorationItem.category == category && b.decorationItem.id == id);
		return "ButtonHouseItem(Clone)[" + i + "]";
	}

	// Drags a decoration out of its list button onto the house tile (x, y).
	static string DragIn(DecorationItem.Category category, int id, int x, int y)
	{
		string button = Button(category, id);
		return "call ScreenHouse ButtonTab " + (int)category + "\nwait 0.1\npointer press 540 100 " + button + "\npointer move 540 110 " + button + "\npointer move " + At(x, y, 0f, true) + " " + button + "\npointer move " + At(x, y, 0f, true) + " " + button + "\npointer release " + At(x, y, 0f, true) + " " + button;
	}

	// A tap on the list button of a floor.
	static string Floor(int id) => "call ScreenHouse ButtonTab " + (int)DecorationItem.Category.Floor + "\nwait 0.1\ncall " + Button(DecorationItem.Category.Floor, id) + " ButtonDecoration\nwait 0.5";

	static string Popup => ScreenPopup.Instance.textMessage.text;
	static string Items => string.Join(" ", Room.addedItems.Select(i => i.name.Replace("(Clone)", "") + "@" + i.currentPosIndex.x + "," + i.currentPosIndex.y + ":" + i.currentRotation));

	[Fact]
	public void DecorateMoveRotateRemoveBuyAndSave()
	{
		Session s = InHouse(coins: 500);
		try
		{
			// The default house: two chairs at the table, a rug.
			Assert.Equal("PIH-Chair@6,3:Up HIA-Table@5,2:Right C-Rug@3,2:Right PIH-Chair@5,3:Up", Items);
			// Edit: a plant from the list to (3,5); the chair at (5,3) held and dragged to (2,6); the rug tapped (turns);
			// the chair at (6,3) dragged onto the remove area (back to the inventory).
			string output = s.Run("call ScreenHouse ButtonEdit\nwait 1\n" + DragIn(DecorationItem.Category.Decorative, 3, 3, 5) + "\nwait 1"
				+ "\npointer press " + At(5, 3, 0.3f) + "\nwait 0.4\npointer move " + At(2, 6) + "\nwait 0.2\npointer release " + At(2, 6) + "\nwait 0.5"
				+ "\npointer press " + At(3, 2, 0.3f) + "\npointer release " + At(3, 2, 0.3f) + "\nwait 0.5"
				+ "\npointer press " + At(6, 3, 0.3f) + "\nwait 0.4\npointer move 540 100 ScreenHouse/removeItemArea\nwait 0.2\npointer release 540 100\nwait 0.5");
			Assert.Equal("HIA-Table@5,2:Right HIA-Plant@3,5:Right PIH-Chair@2,6:Up C-Rug@3,2:Down", Items);
			Assert.Equal(50, Editor.totalPriceInCoins);
			Assert.True(ScreenManager.Instance.screenHouse.buttonBuy.activeSelf);
			output += s.Run("call ScreenHouse ButtonBuyAll\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 1");
			Assert.Equal(450, SaveManager.Instance.Coins);
			Assert.Equal("0-0|1;1;1,1,5,2,1/2,3,3,5,1/0,1,2,6,2/3,1,3,2,3/&", SaveManager.Instance.HousePlacedItems);
			// The floor and the wall in use (none left over), the removed chair.
			Assert.Equal("6,1,0|7,1,0|0,1,1|", SaveManager.Instance.HouseInventory);
			Assert.DoesNotContain("Exception", output);
			// Started again, the house is as bought.
			s = s.Restart();
			s.Run("wait 6\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonHouse\nwait 2");
			Assert.Equal("HIA-Table@5,2:Right HIA-Plant@3,5:Right PIH-Chair@2,6:Up C-Rug@3,2:Down", Items);
		}
		finally { s.Dispose(); }
	}

	[Fact]
	public void BuyingShortOfCoinsIsRefusedAndUnbuyableDecorationsStayInTheList()
	{
		using Session s = InHouse(coins: 40);
		string saved = SaveManager.Instance.HousePlacedItems;
		// The throne can't be bought, the armchair waits for the forest's stage 5: a balloon each, nothing placed.
		string output = s.Run("call ScreenHouse ButtonEdit\nwait 1\n" + DragIn(DecorationItem.Category.Seat, 41, 3, 5) + "\nwait 0.5");
		Assert.Equal("This decoration can't be bought", ScreenManager.Instance.screenNotifications.textNotificationBalloon.text);
		Assert.Equal(4, Room.addedItems.Count);
		// The armchair, for a player not yet at stage 5 of the Forest: a balloon names that stage's world.
		(SaveManager.Instance.currentWorldId, SaveManager.Instance.currentStageId) = (0, 2);
		output += s.Run(DragIn(DecorationItem.Category.Seat, 3, 3, 5) + "\nwait 0.5");
		Assert.Equal("Reach stage 5 of Forest to unlock", ScreenManager.Instance.screenNotifications.textNotificationBalloon.text);
		Assert.Equal(4, Room.addedItems.Count);
		// A plant (50 coins) with 40: the game offers the shop; declined, nothing is spent or saved and editing goes on.
		output += s.Run(DragIn(DecorationItem.Category.Decorative, 3, 3, 5) + "\nwait 0.5\ncall ScreenHouse ButtonBuyAll\nwait 0.5");
		Assert.Equal("Not enough money. Go to the shop?", Popup);
		output += s.Run("call ScreenPopup ButtonNo\nwait 0.5");
		Assert.Equal(40, SaveManager.Instance.Coins);
		Assert.Equal(saved, SaveManager.Instance.HousePlacedItems);
		Assert.True(Editor.houseEditEnabled);
		Assert.Equal(50, Editor.totalPriceInCoins);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void TestWalkLetsThePlayerWalkThenEditingResumes()
	{
		using Session s = InHouse();
		s.Run("call ScreenHouse ButtonEdit\nwait 1\ncall ScreenHouse/toggleMovePlayer set_isOn true\nwait 0.5\npress UpArrow\nwait 0.5");
		Assert.Equal(new[] { 5, 5 }, GameManager.Instance.player.currentPosIndex);
		Assert.False(Editor.houseEditEnabled);
		s.Run("call ScreenHouse/toggleMovePlayer set_isOn false\nwait 0.5\npress UpArrow\nwait 0.5");
		Assert.Equal(new[] { 5, 5 }, GameManager.Instance.player.currentPosIndex);
		Assert.True(Editor.houseEditEnabled);
	}

	[Fact]
	public void OwnedFloorsSwappedBackAndForthAreCountedOnce()
	{
		using Session s = InHouse();
		// The tiled floor bought: it is laid, the wooden one is left over.
		string output = s.Run("call ScreenHouse ButtonEdit\nwait 1\n" + Floor(2) + "\ncall ScreenHouse ButtonBuyAll\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 1\ncall ScreenPopup ButtonOk\nwait 1");
		Assert.Equal("6,1,1|7,1,0|6,2,0|", SaveManager.Instance.HouseInventory);
		// The wooden floor picked, then a test walk out of the door: back in, the house is as saved, the tiled floor laid.
		output += s.Run("call ScreenHouse ButtonEdit\nwait 1\n" + Floor(1) + "\ncall ScreenHouse/toggleMovePlayer set_isOn true\nwait 0.5\npress DownArrow\nwait 3"
			+ "\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonHouse\nwait 8");
		Assert.Equal(2, Room.currentFloor.id);
		// The wooden floor picked again and kept: it is laid, the tiled one left over, no floor more than the two bought.
		output += s.Run("call ScreenHouse ButtonEdit\nwait 1\n" + Floor(1) + "\ncall ScreenHouse ButtonCancel\nwait 1");
		Assert.StartsWith("0-0|1;1;", SaveManager.Instance.HousePlacedItems);
		Assert.Equal("6,1,0|7,1,0|6,2,1|", SaveManager.Instance.HouseInventory);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void UpgradeCostsGemsGrowsTheHouseAndStopsAtTheLargest()
	{
		using Session s = InHouse(gems: 40);
		s.Run("call ScreenHouse ButtonUpdagreHouse\nwait 0.5\ncall ScreenHouse ButtonConfirmUpgradeHouse\nwait 0.5");
		Assert.Equal("Not enough money. Go to the shop?", Popup);
		Assert.Equal(40, SaveManager.Instance.Gems);
		Assert.Equal(0, Editor.currentHouseSize);
		SaveManager.Instance.Gems = 300;
		string output = s.Run("call ScreenPopup ButtonNo\nwait 0.5\ncall ScreenHouse ButtonCloseUpdagreHouse\nwait 0.5");
		for (int i = 0; i < 3; i++)
			output += s.Run("call ScreenHouse ButtonUpdagreHouse\nwait 0.5\ncall ScreenHouse ButtonConfirmUpgradeHouse\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 1");
		Assert.Equal(30, SaveManager.Instance.Gems);
		Assert.StartsWith("3-3|1;1;0,1,6,3,2/", SaveManager.Instance.HousePlacedItems);
		Assert.Equal(16, Room.Width);
		Assert.Equal(4, Room.addedItems.Count);
		s.Run("call ScreenHouse ButtonUpdagreHouse\nwait 0.5");
		Assert.Equal("Your house is at its largest size.", Popup);
		Assert.Equal(30, SaveManager.Instance.Gems);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void VisitFriendsHousesByIdAndAtRandom()
	{
		// Player A (the cat avatar) buys a plant and places it; started again, A's save goes up to the server.
		Session a = InHouse();
		SaveManager.Instance.CurrentAvatar = 2;
		a.Run("call ScreenHouse ButtonEdit\nwait 1\n" + DragIn(DecorationItem.Category.Decorative, 3, 3, 5) + "\nwait 1\ncall ScreenHouse ButtonBuyAll\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 1");
		int friend = AccountManager.Instance.UserId;
		using (Session again = a.Restart())
			again.Run("wait 6");

		// Player B: another user on a device of its own, a new run of the server on its file.
		System.Environment.SetEnvironmentVariable("GAME_SERVICES_USER", "player-b");
		GameServer.Instance = GameServer.Open();
		using Session s = InHouse();
		PlayerHouseRoom own = Room;
		const string House = "PIH-Chair@6,3:Up HIA-Table@5,2:Right C-Rug@3,2:Right PIH-Chair@5,3:Up HIA-Plant@3,5:Right";
		string output = s.Run("call ScreenHouse ButtonVisitFriends\nwait 0.5\ncall ScreenHouse ButtonSearchFriend\nwait 0.5");
		Assert.Equal(AccountManager.Instance.UserIdBase36, ScreenManager.Instance.screenHouse.textUserId.text);
		// An id nobody has: the game says so and the player stays home.
		ScreenManager.Instance.screenHouse.inputFriendId.text = "zzz";
		output += s.Run("call ScreenHouse ButtonConfirmSearchFriend\nwait 2");
		Assert.Equal("House not found.", Popup);
		Assert.Equal(own, Room);
		// The friend's id: the friend's house, the friend walking in it with the friend's avatar.
		ScreenManager.Instance.screenHouse.inputFriendId.text = Base36.Encode(friend);
		output += s.Run("call ScreenPopup ButtonOk\nwait 0.5\ncall ScreenHouse ButtonConfirmSearchFriend\nwait 2");
		Assert.Equal(Editor.loadedFriendHouse.CurrentRoom, Room);
		Assert.Equal(House, Items);
		Assert.Equal("Cat Body", Editor.playerFriend.animators[0].runtimeAnimatorController.name);
		Assert.True(ScreenManager.Instance.screenHouse.visitFriendsButtons.activeSelf);
		output += s.Run("call ScreenHouse ButtonExitFriendHouse\nwait 2");
		Assert.Equal(own, Room);
		// At random: the only other house there is.
		output += s.Run("call ScreenHouse ButtonRandomFriends\nwait 2");
		Assert.Equal(House, Items);
		output += s.Run("call ScreenHouse ButtonExitFriendHouse\nwait 2");
		Assert.Equal(own, Room);
		Assert.False(ScreenManager.Instance.screenHouse.visitFriendsButtons.activeSelf);
		Assert.DoesNotContain("Exception", output);
	}
}
