/*
 * Runs the game through scripted sessions (waits, key presses and button calls given as text to
 * Session.Run) and checks the money and time systems through SaveManager and the screens: energy
 * bought with gems or refilled by a shifted server clock, the daily reward streak, the timed
 * chest, and the clothes, accessories, avatar and slot purchases. Most tests first play the Town
 * script, then use Hack to add money at chosen points, so each price can be traced from the coin
 * and gem totals. Restart relaunches the game, and the asserts after it check what was loaded from
 * the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>Energy, daily reward, timed chest, the clothes, accessories and avatar shops, the inventory.</summary>
public class MoneyTests
{
	/// <summary>
	/// xUnit creates a new instance for each test, so every test starts from the fresh world that
	/// NewWorld builds.
	/// </summary>
	public MoneyTests() { Session.NewWorld(); }

	// A fresh save, or a later start still at the first stage: pick a character, then the map's "back to town" (1 energy) from the first stage.
	const string Town = "wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3\n" +
		"call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 3";
	// Into a store through the warp menu and up to its seller.
	const string ToSeller = "wait 2\npress UpArrow\nwait 0.5\npress UpArrow\nwait 1";
	/// <summary>
	/// Each call adds 100 coins and 50 gems. Tests call it once, twice or three times to reach a
	/// price, for example 25 gems left plus two calls gives 125.
	/// </summary>
	static void Hack() { Save.Coins += 100; Save.Gems += 50; } // what the options' dev-mode money button gives

	static SaveManager Save => SaveManager.Instance;
	/// <summary>
	/// Typed as object so that Assert.Same compares the current screen with a screen instance by
	/// reference.
	/// </summary>
	static object Screen => ScreenManager.Instance.currentScreen;
	static string Popup => ScreenPopup.Instance.textMessage.text;

	// Moves a saved time stamp back, as if that much time had passed on both clocks.
	static string Back(string stamp, double hours) => DateTime.Parse(stamp).AddHours(-hours).ToString();

	[Fact]
	public void Energy_BuyWithGems_PortalRefusedAtZero()
	{
		using var s = new Session();
		s.Run(Town + "\ncall ScreenIngame ButtonBuyEnergy\nwait 1\ncall ScreenBuyEnergy ButtonBuy1Energy\nwait 0.5");
		// The Town trip leaves 4 energy and no gems, so buying one energy opens the shop prompt
		// instead.
		Assert.Equal((4, 0, "Not enough money. Go to the shop?"), (Save.Energy, Save.Gems, Popup));
		s.Run("call ScreenPopup ButtonNo\nwait 0.5");
		Hack();
		s.Run("call ScreenBuyEnergy ButtonBuy1Energy\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 1");
		// One energy costs 5 of the 50 gems from Hack: gems go 50 → 45 and energy 4 → 5.
		Assert.Equal((5, 45), (Save.Energy, Save.Gems));

		Save.Energy = 0;
		Save.currentStageId = 3; // past the tutorial's stages: the first stage button is open
		// With no energy, the portal opens the buy-energy screen and the player stays in town.
		s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ButtonPortalWorldSelection(Clone) ButtonPortal\nwait 1");
		Assert.Same(ScreenManager.Instance.screenBuyEnergy, Screen);
		Assert.Equal(Location.Type.Town, LocationManager.Instance.currentLocation.type);
		s.Run("call ScreenBuyEnergy ButtonBuyFullEnergy\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 1");
		// Filling from 0 to 5 costs 20 gems: 45 → 25.
		Assert.Equal((5, 25), (Save.Energy, Save.Gems));
		s.Run("call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonPortal\nwait 4\ncall ButtonPortalWorldSelection(Clone) ButtonPortal\nwait 3");
		Assert.Equal(Location.Type.Checkpoint, LocationManager.Instance.currentLocation.type);
		s.Run("call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 3\ncall ScreenIngame ButtonBuyEnergy\nwait 1");
		EnergySystem.Instance.remainingSecondsToNextRefill = 1; // the refill comes while the screen is open: full, nothing taken
		s.Run("wait 2\ncall ScreenBuyEnergy ButtonBuy1Energy\nwait 0.5");
		Assert.Equal((5, 25), (Save.Energy, Save.Gems));
	}

	[Fact]
	public void Energy_RefillsEvery30MinutesOfServerTime()
	{
		var s = new Session();
		s.Run(Town);
		Save.Energy = 1;
		GameServer.Instance.clockOffset = TimeSpan.FromMinutes(29);
		// Restart keeps the save, so Energy 1 and the clock offset set before it are what the new
		// run starts from.
		s = s.Restart();
		s.Run("wait 3");
		Assert.Equal(1, Save.Energy);
		Assert.Contains(NPBinding.NotificationService.ScheduledNotifications, n => Math.Abs((n.FireDate - DateTime.Now).TotalMinutes - 91) < 1); // full in 1 + 3 × 30 min
		// The offset is set, not added: 61 minutes is two 30-minute units plus one minute.
		GameServer.Instance.clockOffset = TimeSpan.FromMinutes(61);
		s = s.Restart();
		s.Run("wait 3");
		Assert.Equal(3, Save.Energy); // two units; the minute over counts toward the next
		// 30 minutes less the 1 minute over is 1740 s. The lower bound leaves room for the seconds
		// spent in the waits.
		Assert.InRange(EnergySystem.Instance.remainingSecondsToNextRefill, 1700, 1740);
		// Five hours would be ten units, but energy stops at 5.
		GameServer.Instance.clockOffset = TimeSpan.FromHours(5);
		s = s.Restart();
		s.Run("wait 3");
		Assert.Equal(5, Save.Energy);
		s.Dispose();
	}

	[Fact]
	public void DailyReward_OncePerDay_StreakResetsAfter48Hours()
	{
		using var s0 = new Session();
		s0.Run(Town + "\ncall ScreenIngame ButtonDailyReward\nwait 1\ncall ScreenDailyReward ButtonClaim\nwait 6");
		// The first claim pays day 1's 50 coins and moves the streak to day 2.
		Assert.Equal((50, 2), (Save.Coins, Save.CurrentDailyRewardDay));
		Assert.Contains(NPBinding.NotificationService.ScheduledNotifications, n => n.FireDate == DateTime.Today.AddHours(36));
		s0.Run("call ScreenDailyReward ButtonClaim\nwait 6\ncall ScreenDailyReward ButtonClose\nwait 1");
		Assert.Equal((50, 2), (Save.Coins, Save.CurrentDailyRewardDay)); // claimed today

		// Both stamps are moved back so that the local and server checks agree that a day has
		// passed.
		Save.LocalTimeGotDailyReward = Back(Save.LocalTimeGotDailyReward, 24);
		Save.ServerTimeGotDailyReward = Back(Save.ServerTimeGotDailyReward, 24);
		var s = s0.Restart();
		s.Run(Town + "\ncall ScreenIngame ButtonDailyReward\nwait 1\ncall ScreenDailyReward ButtonClaim\nwait 6");
		Assert.Equal((130, 3), (Save.Coins, Save.CurrentDailyRewardDay)); // day 2: 80 coins

		// 72 hours is past the 48-hour limit, so the streak resets: day 1 pays 50 coins (130 + 50
		// = 180) and the counter goes to 2.
		Save.LocalTimeGotDailyReward = Back(Save.LocalTimeGotDailyReward, 72);
		Save.ServerTimeGotDailyReward = Back(Save.ServerTimeGotDailyReward, 72);
		s = s.Restart();
		s.Run(Town + "\ncall ScreenIngame ButtonDailyReward\nwait 1\ncall ScreenDailyReward ButtonClaim\nwait 6");
		Assert.Equal((180, 2), (Save.Coins, Save.CurrentDailyRewardDay)); // back to day 1: 50 coins
		s.Dispose();
	}

	[Fact]
	public void TimedChest_EveryThreeHours_VideoOpensAnother()
	{
		using var s0 = new Session();
		s0.Run(Town + "\ncall ScreenIngame ButtonTimedChest\nwait 1\ncall ScreenTimedChest ButtonOpen\nwait 4");
		int first = int.Parse(ScreenManager.Instance.screenTimedChest.textQtyReward.text);
		// Coins and gems are both zero after Town, so their sum equals the reward whichever
		// currency it was paid in.
		Assert.Equal(first, Save.Coins + Save.Gems);
		s0.Run("call ScreenTimedChest ButtonOpenAnother\nwait 4");
		int second = int.Parse(ScreenManager.Instance.screenTimedChest.textQtyReward.text);
		Assert.Equal(first + second, Save.Coins + Save.Gems);
		s0.Run("call ScreenTimedChest ButtonOpenAnother\nwait 1\ncall ScreenTimedChest ButtonClose\nwait 1\ncall ScreenIngame ButtonTimedChest\nwait 1");
		Assert.Equal(first + second, Save.Coins + Save.Gems); // one video a chest; the next chest is 3 h away
		Assert.NotSame(ScreenManager.Instance.screenTimedChest, Screen);
		Assert.False(ScreenManager.Instance.screenIngame.notificationTimedChest.activeSelf);

		Save.LocalTimeGotTimedChest = Back(Save.LocalTimeGotTimedChest, 3);
		Save.ServerTimeGotTimedChest = Back(Save.ServerTimeGotTimedChest, 3);
		var s = s0.Restart();
		s.Run(Town + "\ncall ScreenIngame ButtonTimedChest\nwait 1\ncall ScreenTimedChest ButtonOpen\nwait 4");
		// Opening the chest clears its badge on the in-game screen.
		Assert.True(ScreenManager.Instance.screenIngame.notificationTimedChest.activeSelf == false);
		Assert.True(Save.Coins + Save.Gems > first + second);
		s.Dispose();
	}

	[Fact]
	public void ClothesShop_BuyWithCoinsAndGems_EquippedAndSaved()
	{
		using var s0 = new Session();
		// Shirt 0 (100 coins), the locked Shirt 1, Pants 2 (75 gems)
		s0.Run(Town + "\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonClothes\n" + ToSeller + "\ncall Shirt/ButtonPlayerEquipmentShop(Clone) ButtonEquipment\nwait 0.5\n" +
			"call Shirt/ButtonPlayerEquipmentShop(Clone)[1] ButtonEquipment\nwait 0.5\ncall ScreenClothesShop ButtonTab 1\nwait 0.5\ncall Pants/ButtonPlayerEquipmentShop(Clone)[2] ButtonEquipment\nwait 0.5");
		Assert.Same(ScreenManager.Instance.screenClothesShop, Screen);
		// The locked Shirt 1 only shows its unlock hint, and the shop stays open.
		Assert.Equal("Reach stage 4 of Forest to unlock", ScreenManager.Instance.screenNotifications.textNotificationBalloon.text);
		Hack();
		// The selection costs 100 coins and 75 gems. After one Hack the coins are enough but the
		// gems are not.
		s0.Run("call ScreenClothesShop ButtonBuy\nwait 0.5");
		Assert.Equal("Not enough money. Go to the shop?", Popup); // 100 coins but 50 of 75 gems
		Assert.Equal((100, 50, null), (Save.Coins, Save.Gems, PlayerEquipmentManager.Instance.equipedShirt));
		s0.Run("call ScreenPopup ButtonNo\nwait 0.5");
		Hack();
		// After a second Hack there are 200 coins and 100 gems; paying 100 coins and 75 gems
		// leaves 100 and 25.
		s0.Run("call ScreenClothesShop ButtonBuy\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 0.5\ncall ScreenClothesShop ButtonClose\nwait 2");
		Assert.Equal((100, 25), (Save.Coins, Save.Gems));
		Assert.Equal("0|2|||||", AccountManager.Instance.currentUserDataOnServer.equipmentsEquipped); // uploaded on close

		var s = s0.Restart();
		s.Run("wait 3");
		// The equipped shirt 0 and pants 2 come back from the save after the restart.
		Assert.Equal((0, 2), (PlayerEquipmentManager.Instance.equipedShirt.id, PlayerEquipmentManager.Instance.equipedPants.id));
		s.Dispose();
	}

	// The accessories store: Heart Ring (100 coins) is picked first, Sharp Sword (75 gems) is the first of the critical tab.
	static void Accessories(Session s)
	{
		// The first Buy comes with no money, so the popup is declined and nothing is bought.
		s.Run(Town + "\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonAccessories\n" + ToSeller + "\ncall ScreenAccessoriesShop ButtonBuy\nwait 0.5\ncall ScreenPopup ButtonNo\nwait 0.5");
		Hack();
		// The first Hack's 100 coins buy the ring: coins go back to 0.
		s.Run("call ScreenAccessoriesShop ButtonBuy\nwait 0.5\ncall ScreenPopup ButtonOk");
		// Coins 100 and gems 100 from here on. The refused second press leaves the 100 coins, as
		// the next assert shows.
		Hack();
		// A second press on Buy is refused: the bought ring is no longer picked. It is picked again for a copy.
		s.Run("call ScreenAccessoriesShop ButtonBuy\nwait 0.5");
		Assert.Equal(100, Save.Coins);
		// Reselecting the ring buys a copy for the 100 coins. Tab 1's Sharp Sword then costs 75 of
		// the 100 gems, leaving 0 coins and 25 gems.
		s.Run("call ButtonPlayerEquipmentAccessoriesShop(Clone)[0] ButtonEquipment\nwait 0.5\ncall ScreenAccessoriesShop ButtonBuy\nwait 0.5\ncall ScreenPopup ButtonOk\n" +
			"call ScreenAccessoriesShop ButtonTab 1\nwait 0.5\ncall ButtonPlayerEquipmentAccessoriesShop(Clone)[1] ButtonEquipment\nwait 0.5\ncall ScreenAccessoriesShop ButtonBuy\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 0.5");
	}

	[Fact]
	public void AccessoriesShop_BuysCopies_ShowsStats()
	{
		using var s = new Session();
		Accessories(s);
		Assert.Equal(("Sharp Sword", "<color=#00A273>10%</color> chance of a critical hit"), (ScreenManager.Instance.screenAccessoriesShop.textName.text, ScreenManager.Instance.screenAccessoriesShop.textDescription.text));
		Assert.Equal("3,4|3,4|3,2|", Save.EquipmentInventory); // two Heart Rings (one refused first), one Sharp Sword
		Assert.Equal((0, 25), (Save.Coins, Save.Gems));
		// The quantity label reads 2, one for each Heart Ring copy.
		Assert.Equal("2", GameHost.Find("ButtonPlayerEquipmentAccessoriesShop(Clone)").GetComponent<ButtonPlayerEquipmentAccessoriesShop>().textQty.text);
	}

	// Every accessory of the catalogue (the dungeon chests' too) has a name: picked in the shop's tabs, and held in the bag in Spanish.
	[Fact]
	public void AccessoriesShopAndBag_NameEveryItem()
	{
		using var s = new Session();
		s.Run(Town + "\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonAccessories\n" + ToSeller);
		var shop = new List<string>();
		// The index in each "[i]" call selector is the button's place in this list. The list is
		// built once and reused for every tab, and only buttons active in the current tab and
		// unlocked are clicked.
		var buttons = UnityEngine.Engine.Objects.Where(o => o.name == "ButtonPlayerEquipmentAccessoriesShop(Clone)").ToList();
		for (int tab = 0; tab < 4; tab++)
		{
			s.Run("call ScreenAccessoriesShop ButtonTab " + tab + "\nwait 0.5");
			for (int i = 0; i < buttons.Count; i++)
				if (buttons[i].activeInHierarchy && buttons[i].GetComponent<ButtonPlayerEquipmentAccessoriesShop>().playerEquipment.IsUnlocked())
				{
					s.Run("call ButtonPlayerEquipmentAccessoriesShop(Clone)[" + i + "] ButtonEquipment\nwait 0.5");
					shop.Add(ScreenManager.Instance.screenAccessoriesShop.textName.text);
				}
		}
		Assert.Equal("Heart Ring|Sharp Sword|Feather Boots|Dungeon Amulet|Dungeon Ring|Dungeon Crown|Dungeon Cape|Dungeon Medal|Coin Magnet", string.Join("|", shop));

		// Every accessory in the catalogue is put into the inventory, so the bag also lists items
		// the shop does not offer.
		foreach (PlayerEquipment accessory in PlayerEquipmentManager.Instance.equipmentLists[(int)PlayerEquipment.Category.Accessory].equipmentList)
			PlayerEquipmentManager.Instance.AddEquipmentToInventory(accessory);
		// The language is switched to Spanish before the bag's accessory tab is opened, so the
		// names read below are the translated ones.
		s.Run("call ScreenAccessoriesShop ButtonClose\nwait 1\ncall ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonLanguage\nwait 1\ncall ScreenOptions ButtonSetLanguage Spanish\nwait 1"
			+ "\ncall ScreenOptions ButtonClose\nwait 1\ncall ScreenIngame ButtonInventory\nwait 1\ncall ScreenInventory ButtonTab 3\nwait 0.5");
		var bag = new List<string>();
		buttons = UnityEngine.Engine.Objects.Where(o => o.name == "ButtonPlayerEquipmentInventory(Clone)").ToList();
		for (int i = 0; i < buttons.Count; i++)
			if (buttons[i].activeInHierarchy)
			{
				// PointerDown fills the info panel that the name is read from; PointerUp releases
				// the button before the next one is pressed.
				s.Run("call ButtonPlayerEquipmentInventory(Clone)[" + i + "] PointerDown\nwait 0.5");
				bag.Add(ScreenManager.Instance.screenInventory.containerEquipmentInfo.textName.text);
				s.Run("call ButtonPlayerEquipmentInventory(Clone)[" + i + "] PointerUp\nwait 0.5");
			}
		Assert.Equal("Anillo del Corazón|Trébol de la Suerte|Espada Afilada|Botas de Pluma|Imán de Monedas|Amuleto de la Mazmorra|Anillo de la Mazmorra|"
			+ "Corona de la Mazmorra|Capa de la Mazmorra|Medalla de la Mazmorra", string.Join("|", bag));
		Assert.DoesNotContain("key not found", s.Output);
	}

	[Fact]
	public void Inventory_AccessorySlots_BoughtWithGems_EquipSavedOnClose()
	{
		using var s0 = new Session();
		// Heart Ring in the free slot; Sharp Sword needs a slot: 1 for 100 or 2 for 150 gems (25 + 100 owned)
		Accessories(s0);
		// The ring goes into the free slot. Equipping the sword then needs a slot, which opens the
		// slot shop, where the one-slot offer is declined.
		s0.Run("call ScreenAccessoriesShop ButtonClose\nwait 1\ncall ScreenIngame ButtonInventory\nwait 1\n" +
			"call ScreenInventory ButtonTab 3\nwait 0.5\ncall ButtonPlayerEquipmentInventory(Clone)[0] ButtonEquipment\nwait 0.3\ncall ButtonPlayerEquipmentInventory(Clone)[2] ButtonEquipment\nwait 0.5\n" +
			"call ScreenBuyAccessorySlot ButtonBuy1Slot\nwait 0.5\ncall ScreenPopup ButtonNo\nwait 0.5");
		Assert.Same(ScreenManager.Instance.screenBuyAccessorySlot, Screen);
		Assert.Equal((0, 25), (Save.AccessorySlots, Save.Gems));
		Hack();
		Hack();
		// Two slots cost 150 gems and only 125 are held, so nothing is bought and the popup is
		// dismissed.
		s0.Run("call ScreenBuyAccessorySlot ButtonBuy2Slots\nwait 0.5\ncall ScreenPopup ButtonNo\nwait 0.5");
		Assert.Equal((0, 125), (Save.AccessorySlots, Save.Gems));
		// One slot costs 100 gems (125 → 25). After that, the sword can be equipped.
		s0.Run("call ScreenBuyAccessorySlot ButtonBuy1Slot\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 1\ncall ButtonPlayerEquipmentInventory(Clone)[2] ButtonEquipment\nwait 0.3");
		Assert.Equal((1, 25), (Save.AccessorySlots, Save.Gems));
		Assert.Equal(("10<size=5>%</size>", 3), (ScreenManager.Instance.screenInventory.textCritical.text, GameManager.Instance.player.maxHp));
		s0.Run("call ScreenInventory ButtonClose\nwait 1");
		// Ids 4 and 2 are the same ids as the inventory's "3,4" and "3,2" entries: the ring and
		// the sword.
		Assert.Equal("|||4|2||", Save.EquipmentsEquipped);

		var s = s0.Restart();
		s.Run("wait 3");
		// After the restart, the hearts and the 10% critical chance are rebuilt from the saved
		// equipment.
		Assert.Equal((3, 10), (GameManager.Instance.player.maxHp, GameManager.Instance.player.criticalProbability));
		s.Dispose();
	}

	[Fact]
	public void AvatarShop_SkinBuysItsBase_SelectedAndSaved()
	{
		using var s0 = new Session();
		// The second collection's page: Dog Blue (base, 100 gems) and its skin Dog Gold (250 coins)
		s0.Run(Town + "\ncall ScreenIngame ButtonInventory\nwait 1\ncall ScreenInventory ButtonAvatar\nwait 1\n" +
			"pointer press 300 400 scrollSnapAvatars\npointer move 200 400 scrollSnapAvatars\npointer release 100 400 scrollSnapAvatars\nwait 0.5\n" +
			"call ButtonPlayerAvatarSkin(Clone)[3] ButtonSelect\nwait 0.5\ncall ScreenBuyAvatar ButtonBuyAvatar\nwait 0.5");
		ScreenBuyAvatar buy = ScreenManager.Instance.screenBuyAvatar;
		Assert.Equal(("Dog Gold", "250", "100"), (buy.selectedButtonAvatarSkin.playerAvatar.referemceName, buy.textPriceCoins.text, buy.textPriceGems.text));
		Assert.Equal("Not enough money. Go to the shop?", Popup);
		// Only avatar 1 is owned before the purchase.
		Assert.Equal("1|", Save.AvatarInventory);
		s0.Run("call ScreenPopup ButtonNo\nwait 0.5");
		Hack();
		Hack();
		// Three calls give 300 coins and 150 gems.
		Hack();
		s0.Run("call ScreenBuyAvatar ButtonBuyAvatar\nwait 0.5\ncall ScreenPopup ButtonOk\nwait 0.5");
		// 300 − 250 = 50 coins and 150 − 100 = 50 gems. The skin (4) and its base (3) are both
		// added, and the skin becomes the current avatar.
		Assert.Equal((50, 50, "1|4|3|", 4), (Save.Coins, Save.Gems, Save.AvatarInventory, Save.CurrentAvatar));
		s0.Run("call ButtonPlayerAvatarSkin(Clone)[2] ButtonSelect\nwait 0.5\ncall ScreenBuyAvatar ButtonSelectAvatar\nwait 1");
		Assert.Equal(3, Save.CurrentAvatar); // the base, owned now, is free to select

		var s = s0.Restart();
		s.Run("wait 3");
		// The base selected last is the avatar that is loaded after the restart.
		Assert.Equal("Dog Blue", PlayerAvatarManager.Instance.currentAvatar.referemceName);
		s.Dispose();
	}
}
