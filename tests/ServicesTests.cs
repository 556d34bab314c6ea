/*
 * Drives the game through its shop, store, ads, options, cloud save, username, share, notification
 * and analytics flows, and checks the saved state, screens and logged events after each. Each test
 * builds a Session, either directly or through Progressed, which writes progress and restarts on
 * it. It then feeds the Session scripted steps ("call", "press", "wait") and inspects SaveManager,
 * ScreenManager and the service doubles. Several tests reopen GameServer from its file or call
 * Restart to test what survives a new run. The class constructor and Dispose both reset the world,
 * so no state carries from one test to the next.
 */
using System;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

/// <summary>Premium shop, purchases, ads, options, cloud save, username, share, notifications and analytics.</summary>
public class ServicesTests : IDisposable
{
	// Each test starts with a clean server, an unpaid store and analytics unblocked (they live for the whole test run).
	public ServicesTests() { Dispose(); }

	/// <summary>
	/// xUnit calls Dispose after each test, and the constructor calls it too, so Session.NewWorld
	/// runs both before and after every test.
	/// </summary>
	public void Dispose() { Session.NewWorld(); }

	// A save past the tutorial stages (the shop is closed before world 0 stage 3) and the town tutorial, started again on it.
	static Session Progressed(int gems = 0, int world = 0, int stage = 3, bool visitedTown = true)
	{
		// A first run on a fresh save; the wait lets it finish starting before its progress is
		// rewritten.
		Session s = new Session();
		s.Run("wait 3");
		SaveManager save = SaveManager.Instance;
		save.currentWorldId = world;
		save.currentStageId = stage;
		// SaveProgress stores the world and stage. Gems and VisitedTown are set afterwards through
		// their own properties, and tests such as the premium shop one read them back after the
		// restart.
		save.SaveProgress();
		save.Gems = gems;
		save.VisitedTown = visitedTown;
		// The restart loads the edited save, so the returned Session plays a player who already
		// has that progress. The caller owns and disposes it.
		s = s.Restart();
		s.Run("wait 4");
		return s;
	}

	/// <summary>
	/// Reads the popup's current message; callers check it right after the step that should raise
	/// the popup.
	/// </summary>
	static string Popup() { return ScreenPopup.Instance.textMessage.text; }

	// In the workshop (world 1 reached), create mode's world choice on the locked Cave, and its "unlock now": the workshop's store screen.
	const string ToUnlockWorkshop = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonWorkshop\nwait 2\npress UpArrow\nwait 2\ncall ScreenWorkshop ButtonCreateStage\nwait 2\n" +
		"call ScreenWorkshopCreateMode ButtonGoToWorldSelection\nwait 1\ncall ScreenWorkshopCreateMode ButtonChangePlace 1\nwait 1\ncall ScreenWorkshopCreateMode ButtonChangePlace 1\nwait 1\n" +
		"call ScreenWorkshopCreateMode ButtonUnlockWorkshop\nwait 1\n";

	// From town, the warp to the time-attack lobby's keeper, and a talk to him.
	const string ToTimeAttack = "call ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonTimeAttack\nwait 2\npress UpArrow\nwait 3\n";

	[Fact]
	public void PremiumShop_CoinPackForGems_FreeGemsByVideo_StarterOffer()
	{
		using Session s = Progressed(gems: 100);
		// Coin pack 0 costs 20 gems, and free gems by video pay 2. With 100 gems this gives 100 -
		// 20 + 2 = 82 gems and 500 coins.
		string o = s.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyCoins 0\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenShop ButtonFreeGems\nwait 5");
		Assert.DoesNotContain("Exception", o);
		Assert.Equal(100 - 20 + 2, SaveManager.Instance.Gems);
		Assert.Equal(500, SaveManager.Instance.Coins);
		Assert.Equal("You earned 2 gems!", Popup());
		// The first day is the welcome pack's: the starter pack is the offer shown, with its timer.
		Assert.True(ScreenManager.Instance.screenShop.offers[0].gameObject.activeSelf);
		Assert.False(ScreenManager.Instance.screenShop.offers[1].gameObject.activeSelf);
		// The starter offer's timer starts at the welcome pack's start, so on the first day it
		// still shows 23-something hours.
		Assert.StartsWith("23h", ScreenManager.Instance.screenShop.textsTimeRemaining[0].text);
		// The next free gems come 3 h later: the button stays disabled, after a restart too.
		Assert.False(ScreenManager.Instance.screenShop.buttonFreeGem.interactable);
		s.Run("call ScreenPopup ButtonOk\ncall ScreenShop ButtonClose\nwait 1");
		using Session r = s.Restart();
		r.Run("wait 4\ncall ScreenIngame ButtonShop\nwait 2");
		Assert.False(ScreenManager.Instance.screenShop.buttonFreeGem.interactable);
		// The 3 h free-gem cooldown is saved with its start, so after a restart about a minute of
		// it has gone and it reads 02h 59m.
		Assert.StartsWith("02h 59m", ScreenManager.Instance.screenShop.textTimeRemainingFreeGem.text);
	}

	[Fact]
	public void PremiumShop_DailyOffer_FromServerRotation_AfterWelcomePack()
	{
		using Session s = Progressed();
		// Backdating the welcome pack by 24.1 hours puts it past its first day, so the shop falls
		// back to the server's daily rotation.
		SaveManager.Instance.WelcomePackStartTime = DateTime.Now.AddHours(-24.1).ToString();
		string o = s.Run("call ScreenIngame ButtonShop\nwait 2");
		// The server's cycle starts today with special offer 1, until the server's midnight.
		Assert.Equal(1, ShopOffersSystem.Instance.GetCurrentOffer());
		Assert.True(ScreenManager.Instance.screenShop.offers[1].gameObject.activeSelf);
		Assert.False(ScreenManager.Instance.screenShop.offers[0].gameObject.activeSelf);
		TimeSpan left = GameServer.Instance.Now.Date.AddDays(1) - GameServer.Instance.Now;
		// Hours left until the server's next midnight, formatted with two digits: for 7 h 30 m
		// left, 7.5 - 0.001 truncates to 7, giving "07h".
		Assert.StartsWith(string.Format("{0:D2}h", (int)(left.TotalHours - 0.001)), ScreenManager.Instance.screenShop.textsTimeRemaining[1].text);

		// A run a day later: the server starts again on its file as that run left it (its rotation's start a day back), the cycle's next offer.
		o += s.Run("call ScreenShop ButtonClose\nwait 1");
		// The server's state lives in the JSON file named by GAME_SERVER_FILE. Moving offersStart
		// one day back and reopening GameServer on that file makes the rotation one day further
		// on, so offer 2 follows offer 1.
		string file = Environment.GetEnvironmentVariable("GAME_SERVER_FILE");
		System.Text.Json.Nodes.JsonNode state = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(file));
		state["offersStart"] = state["offersStart"].GetValue<DateTime>().AddDays(-1);
		System.IO.File.WriteAllText(file, state.ToJsonString());
		GameServer.Instance = GameServer.Open();
		using Session r = s.Restart();
		o += r.Run("wait 4\ncall ScreenIngame ButtonShop\nwait 2");
		Assert.Equal(2, ShopOffersSystem.Instance.GetCurrentOffer());
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void PremiumShop_Refusals_NotEnoughGems_UnpaidGemPack()
	{
		using Session s = Progressed(gems: 19);
		// 19 gems is one short of the 20 that coin pack 0 costs, so the game offers the shop
		// instead.
		s.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyCoins 0\nwait 5");
		Assert.Equal("Not enough money. Go to the shop?", Popup());
		// Billing is not told to answer paid here, so the gem pack fails and grants nothing.
		s.Run("call ScreenPopup ButtonNo\nwait 1\ncall ScreenShop ButtonBuyGems 5\nwait 5");
		Assert.Equal("The purchase could not be completed.", Popup());
		// A refused purchase changes neither balance, does not mark the player as paying and
		// leaves ads on.
		Assert.Equal((19, 0), (SaveManager.Instance.Gems, SaveManager.Instance.Coins));
		Assert.False(SaveManager.Instance.PayingUser);
		Assert.False(AdsManager.Instance.adsDisabled);
	}

	[Fact]
	public void Purchases_GrantOnlyWhenPaid_RestoreFindsOwnedUnlock()
	{
		using Session s = Progressed(gems: 10, world: 1);
		// From here the store answers purchases as paid, so each buy below grants its goods.
		Billing.TestAnswersPaid = true;
		string o = s.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyGems 1\nwait 5");
		Assert.Equal("200 gems added!", Popup());
		s.Run("call ScreenPopup ButtonOk\ncall ScreenShop ButtonBuyOffer 0\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenShop ButtonClose\nwait 1\ncall ScreenIngame ButtonShop\nwait 2\n" +
			"call ScreenShop ButtonBuyOffer 1\nwait 5\ncall ScreenPopup ButtonOk"); // the day's offer shows on the shop's next opening
		o += s.Run("call ScreenShop ButtonClose\nwait 1\n" + ToUnlockWorkshop + "call ScreenUnlockWorkshop ButtonBuy\nwait 1");
		Assert.DoesNotContain("Exception", o);
		SaveManager save = SaveManager.Instance;
		// 10 starting gems, plus 200 from gem pack 1, plus 150 and 2100 from the two offers; the
		// 3500 coins come from the offers as well.
		Assert.Equal((10 + 200 + 150 + 2100, 3500), (save.Gems, save.Coins));
		Assert.True(PlayerAvatarManager.Instance.IsAvatarOwned(3));
		Assert.False(save.WelcomePackAvailable());
		Assert.False(ScreenManager.Instance.screenShop.offers[0].gameObject.activeSelf);
		Assert.True(save.WorkshopUnlocked && save.PayingUser && AdsManager.Instance.adsDisabled);
		// The product id is read by reflection from InAppPurchaseManager's prefix field. Gem
		// button 1 maps to the product ending in "gempack2".
		Assert.Contains(UnityEngine.Analytics.Analytics.Events, e => e.name == "transaction" && (string)e.data["productId"] == GameHost.Get(GameHost.Find("InAppPurchaseManager"), "productIdentifiedPrefix") + "gempack2");

		// Another device: restore brings back the workshop unlock only.
		Billing.TestAnswersPaid = false;
		using Session other = Progressed(world: 1);
		other.Run("call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonRestorePurchases\nwait 1");
		Assert.Equal("Purchases restored!", Popup());
		Assert.True(SaveManager.Instance.WorkshopUnlocked);
		Assert.Equal(0, SaveManager.Instance.Gems);
	}

	[Fact]
	public void Purchases_Unpaid_NothingGranted_RestoreFindsNothing()
	{
		using Session s = Progressed(world: 1);
		// Without a paid answer the offer buys nothing, so restore finds nothing and the workshop
		// purchase fails too.
		s.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyOffer 0\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenShop ButtonClose\nwait 1");
		s.Run("call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonRestorePurchases\nwait 1");
		Assert.Equal("No purchases to restore.", Popup());
		s.Run("call ScreenPopup ButtonOk\nwait 0.5\ncall ScreenOptions ButtonClose\nwait 1\n" + ToUnlockWorkshop + "call ScreenUnlockWorkshop ButtonBuy\nwait 2\ncall ScreenPopup ButtonOk\n" +
			"call SaveManager set_WorkshopUnlocked true\ncall SaveManager set_Gems 99999"); // no way around the store
		SaveManager save = SaveManager.Instance;
		Assert.Equal((0, 0), (save.Gems, save.Coins));
		Assert.True(save.WelcomePackAvailable());
		Assert.False(save.WorkshopUnlocked || save.PayingUser);
	}

	// Clicks no player can make are refused and change nothing: a shop never opened, the hero and the world (not UI), the
	// hidden dev panel, free gems already taken, a hidden offer, the town button in the house (its bar is hidden there).
	[Fact]
	public void Call_ClicksNoPlayerCanMake_Refused()
	{
		using Session s = Progressed(gems: 35, world: 1);
		// Each scripted click here should be refused with a "refused: " line, except the first
		// free-gems claim and the popup and close steps.
		string o = s.Run("call ScreenShop ButtonBuyCoins 0\ncall Player ToggleInvencible\ncall LocationManager LoadSpecificLevel 3\n" +
			"call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonMoneyHack\ncall ScreenOptions ButtonClose\nwait 1\n" +
			"call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonFreeGems\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenShop ButtonFreeGems\ncall ScreenShop ButtonBuyOffer 1\n" +
			"call ScreenShop ButtonClose\nwait 1\ncall ScreenIngame ButtonTown\nwait 1\ncall ScreenWarp ButtonHouse\nwait 4\ncall ScreenIngame ButtonTown\nwait 1");
		// Substring(9) strips "refused: ", which is 9 characters, so the list compares only the
		// reasons, in the order the clicks were made.
		Assert.Equal(new[] { "ScreenShop is not shown", "Player is not UI", "LocationManager is not UI", "devButtons is not shown", "buttonFreeGem is not interactable",
			"offers1 is not shown", "buttonTown is not shown" }, o.Split('\n').Where(l => l.StartsWith("refused: ")).Select(l => l.Substring(9)));
		// Only the one allowed free-gem claim changes anything, adding 2 to the 35 gems; the
		// invincibility toggle had no effect.
		Assert.Equal((35 + 2, 0, false), (SaveManager.Instance.Gems, SaveManager.Instance.Coins, GameManager.Instance.player.invencible));
		Assert.Equal(Location.Type.PlayerHouse, LocationManager.Instance.currentLocation.type);
		Assert.False(ScreenManager.Instance.screenWarp.gameObject.activeSelf);
	}

	[Fact]
	public void Ads_Interstitial_EverySecondTry_120sApart_OffAfterPurchase()
	{
		using Session s = Progressed();
		// Reads AdsManager's private show timestamp by reflection; it changes only when an
		// interstitial is actually shown.
		float Shown() { return (float)GameHost.Get(GameHost.Find("AdsManager"), "timeShowedAd"); }
		// The game's own call (no button: opening the workshop, a time-attack death, a workshop stage's end)
		void Try() { AdsManager.Instance.ShowInterstitial(); s.Run("wait 0.1"); }
		// Trace: the first try shows an ad. The try at once after it does not, nor does the one 60
		// s later. At 121 s the first try is still skipped and the second shows, so a show needs
		// both 120 s since the last one and a second try.
		Try();
		float first = Shown();
		Assert.True(first > 0f);
		Try();
		s.Run("wait 60");
		Try();
		Assert.Equal(first, Shown());
		s.Run("wait 61");
		Try();
		Assert.Equal(first, Shown());
		Try();
		Assert.True(Shown() > first + 120f);
		// The ad leaves the game's audio unmuted.
		Assert.False(DarkTonic.MasterAudio.MasterAudio.EverythingMuted);

		// A verified purchase turns interstitials off.
		Billing.TestAnswersPaid = true;
		// A paid gem pack, then 125 s so the 120 s gap is over. The two tries that follow must
		// still show nothing because the purchase has turned ads off.
		s.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyGems 0\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenShop ButtonClose\nwait 125");
		float last = Shown();
		Try();
		Try();
		Assert.Equal(last, Shown());
		using Session r = s.Restart();
		r.Run("wait 4");
		Try();
		// After a restart the timestamp stays at -999 through a try, so the ads-off state outlives
		// the run.
		Assert.Equal(-999f, Shown());
	}

	[Fact]
	public void Ads_RewardedVideo_GivesTheRewardAskedFor_Once()
	{
		using Session s = Progressed();
		// Counts rewarded videos shown so far, so the check below is relative.
		int videos = GoogleMobileAds.Api.RewardBasedVideoAd.Instance.TimesShown;
		s.Run("call ScreenIngame ButtonTimedChest\nwait 1\ncall ScreenTimedChest ButtonOpen\nwait 5");
		(int gems, int coins) = (SaveManager.Instance.Gems, SaveManager.Instance.Coins);
		Assert.True(gems + coins > 0);
		// Two "open another" taps show only one video: the second tap gets nothing once a reward
		// has been given.
		string o = s.Run("call ScreenTimedChest ButtonOpenAnother\nwait 5\ncall ScreenTimedChest ButtonOpenAnother\nwait 5");
		Assert.DoesNotContain("Exception", o);
		Assert.Equal(videos + 1, GoogleMobileAds.Api.RewardBasedVideoAd.Instance.TimesShown);
		// A second chest's coins or gems, not the free-gem reward (whose cooldown stays unset).
		Assert.True(SaveManager.Instance.Gems + SaveManager.Instance.Coins > gems + coins);
		// The video's reward went to the chest, so the free-gem cooldown was not started.
		Assert.True(ShopOffersSystem.Instance.CanGetFreeGems());
	}

	[Fact]
	public void Options_LanguageVolumesControls_SavedAndInForceAfterRestart()
	{
		using Session s = Progressed();
		string o = s.Run("call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonLanguage\nwait 1\ncall ScreenOptions ButtonSetLanguage Portuguese\nwait 1" +
			"\ncall ScreenOptions/sliderMusic set_value 0.3\ncall ScreenOptions/sliderSound set_value 0.6\ncall ScreenOptions ButtonControls\nwait 1" +
			"\ncall ScreenControls ButtonDpadPosition 2\ncall ScreenControls ButtonControlDpad\nwait 1\ncall ScreenOptions ButtonRestorePurchases\nwait 1");
		// The restore message is already in Portuguese, so the language change takes effect at
		// once.
		Assert.Equal("Nenhuma compra para restaurar.", Popup());
		s.Run("call ScreenPopup ButtonOk\ncall ScreenOptions ButtonClose\nwait 1");
		// Closing the options leaves the game running at normal speed.
		Assert.Equal(1f, Time.timeScale);

		using Session r = s.Restart();
		o += r.Run("wait 4");
		Assert.DoesNotContain("Exception", o);
		Assert.Equal("Portuguese", Localization.language);
		Assert.Equal((0.3f, 0.6f), (DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume, DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel));
		InputManager input = InputManager.Instance;
		// The d-pad control mode is restored after the restart, showing the d-pad and hiding the
		// arrows.
		Assert.True(input.alternativeControlMode && input.joystickDpad.gameObject.activeSelf && !input.joystickArrows.gameObject.activeSelf);
		// D-pad position 2 anchors it at the bottom right of the screen.
		Assert.Equal(new Vector2(1, 0), input.joystickDpad.GetComponent<RectTransform>().anchorMin);
		r.Run("call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonControls\nwait 1");
		// The button of the position in use cannot be picked again.
		Assert.False(ScreenManager.Instance.screenControls.selectButtons[2].interactable);
	}

	[Fact]
	public void Options_Account_PromoCode_Credits_Support()
	{
		// The server's operator adds a code to the server's file; the server starts on it.
		System.IO.File.WriteAllText(Environment.GetEnvironmentVariable("GAME_SERVER_FILE"), "{ \"promocodes\": { \"GIFT\": \"100,5\" } }");
		GameServer.Instance = GameServer.Open();
		using Session s = Progressed();
		string o = s.Run("call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonGameData\nwait 1\ncall ScreenOptions ButtonPlayServicesDisconnect\nwait 1");
		Assert.Equal("Account disconnected.", Popup());
		Assert.False(SaveManager.Instance.GameServicesSignedIn);
		Assert.True(ScreenManager.Instance.screenOptions.buttonPlayServicesConnect.activeSelf);
		s.Run("call ScreenPopup ButtonOk\nwait 0.5\ncall ScreenOptions ButtonPlayServicesConnect\nwait 1");
		Assert.True(SaveManager.Instance.GameServicesSignedIn && ScreenManager.Instance.screenOptions.buttonPlayServicesDisconnect.activeSelf);

		// A code works once per account; an empty one is not sent.
		o += s.Run("call ScreenOptions ButtonPromocode\nwait 1\ncall ScreenOptions ButtonConfirmSearchPromocode\nwait 1");
		// With an empty code no request is made and no popup content appears.
		Assert.False(ScreenPopup.Instance.contentScreen.gameObject.activeSelf);
		// The lowercase "gift" matches the stored "GIFT". Sending it a second time on the same
		// account is refused.
		s.Run("call ScreenOptions/inputPromocodeId set_text gift\ncall ScreenOptions ButtonConfirmSearchPromocode\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenOptions ButtonConfirmSearchPromocode\nwait 5");
		Assert.Equal("Invalid promo code.", Popup());
		Assert.Equal((100, 5), (SaveManager.Instance.Coins, SaveManager.Instance.Gems));

		o += s.Run("call ScreenPopup ButtonOk\ncall ScreenOptions ButtonCloseUponScreen\ncall ScreenOptions ButtonCloseUponScreen\nwait 1\ncall ScreenOptions ButtonCredits\nwait 1\ncall ScreenOptions ButtonSupport");
		Assert.True(ScreenManager.Instance.screenOptions.contentCredits.gameObject.activeSelf);
		// Support opens a mail link, which shows up as an OpenURL line in the run's output.
		Assert.Contains("OpenURL: mailto:", o);
		Assert.DoesNotContain("Exception", o);
	}

	// Progress made on one device and saved to its account; then a new device (its own folder, a new run of the server
	// on its file) signs in with the same game-services user.
	static Session NewDeviceAfterProgress()
	{
		// The first device reaches stage 3 with 40 gems and 700 coins under the default
		// game-services user, then the session is disposed.
		using (Session first = Progressed(gems: 40))
		{
			SaveManager.Instance.Coins = 700;
			first.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonClose\nwait 1");
		}
		// Reopening the server on its file stands for a new server run. The new Session starts on
		// a fresh local save, so its local progress differs from the cloud.
		GameServer.Instance = GameServer.Open();
		Session s = new Session();
		s.Run("wait 4");
		return s;
	}

	[Fact]
	public void CloudSave_Conflict_KeepCloud_LoadsIt()
	{
		using Session s = NewDeviceAfterProgress();
		// The conflict screen opens before any location loads, showing cloud stage 3 against local
		// stage 0.
		Assert.Equal(ScreenManager.Instance.screenSaveOverrideChecker, ScreenManager.Instance.currentScreen);
		Assert.Equal(("3", "0"), (ScreenManager.Instance.screenSaveOverrideChecker.textCurrentStageCloud.text, ScreenManager.Instance.screenSaveOverrideChecker.textCurrentStageLocal.text));
		Assert.Null(LocationManager.Instance.currentLocation);
		// Keeping the cloud save loads all of it: progress, balances and the used-up welcome pack.
		// The game then goes on to town.
		string o = s.Run("call ScreenSaveOverrideChecker ButtonKeepCloud\nwait 4");
		Assert.DoesNotContain("Exception", o);
		SaveManager save = SaveManager.Instance;
		Assert.Equal((0, 3, 40, 700), (save.currentWorldId, save.currentStageId, save.Gems, save.Coins));
		Assert.False(save.WelcomePackAvailable());
		Assert.Equal(LocationManager.Instance.town, LocationManager.Instance.currentLocation);
	}

	[Fact]
	public void CloudSave_Conflict_KeepLocal_UploadsIt()
	{
		using Session s = NewDeviceAfterProgress();
		// Keeping the local save leaves stage 0 with no gems or coins, so the game goes on to
		// character selection.
		s.Run("call ScreenSaveOverrideChecker ButtonKeepLocal\nwait 4");
		SaveManager save = SaveManager.Instance;
		Assert.Equal((0, 0, 0), (save.currentStageId, save.Gems, save.Coins));
		Assert.Equal(ScreenManager.Instance.screenCharacterSelect, ScreenManager.Instance.currentScreen);
		// Element 2 of SyncAccount's answer is the cloud save text, one key=value per line, which
		// now holds the local values.
		string cloud = GameServer.Instance.SyncAccount("local-player", 0, "")[2];
		Assert.Contains("stageId=0\n", cloud);
		Assert.Contains("gems=0\n", cloud);
	}

	// Started offline (not signed in), behind this game-services user's cloud save: Connect is refused outside the town;
	// in town the conflict screen opens over the options, and keeping the cloud save loads it for good.
	[Fact]
	public void CloudSave_FromOptionsConnect_RefusedOutsideTown_KeepCloudLoadsIt()
	{
		using (Session first = Progressed(gems: 40))
		{
			SaveManager.Instance.Coins = 700;
			first.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonClose\nwait 1");
		}
		// Offline only while the second session starts, so it starts without signing in.
		Application.internetReachability = NetworkReachability.NotReachable;
		using Session s = Progressed(gems: 5, stage: 2);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		const string connect = "call ScreenIngame ButtonOptions\nwait 1\ncall ScreenOptions ButtonGameData\nwait 1\ncall ScreenOptions ButtonPlayServicesConnect\nwait 1";
		string o = s.Run(connect);
		// Progressed with stage 2 starts outside town, where Connect is refused.
		Assert.Equal("Available only in town.", Popup());
		Assert.False(SaveManager.Instance.GameServicesSignedIn);

		o += s.Run("call ScreenPopup ButtonOk\nwait 1\ncall ScreenOptions ButtonCloseUponScreen\nwait 1\ncall ScreenOptions ButtonClose\nwait 1\n"
			+ "call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 1\ncall ScreenPopup ButtonYes\nwait 3\n" + connect);
		ScreenSaveOverrideChecker checker = ScreenManager.Instance.screenSaveOverrideChecker;
		Assert.Equal(checker, ScreenManager.Instance.currentScreen);
		// Cloud stage 3 against local stage 2, the two saves made above.
		Assert.Equal(("3", "2"), (checker.textCurrentStageCloud.text, checker.textCurrentStageLocal.text));
		o += s.Run("call ScreenSaveOverrideChecker ButtonKeepCloud\nwait 2");
		Assert.Equal("Account connected!", Popup());
		SaveManager save = SaveManager.Instance;
		Assert.Equal((0, 3, 40, 700), (save.currentWorldId, save.currentStageId, save.Gems, save.Coins));
		// The coin label is refreshed along with the loaded save.
		Assert.Equal("700", ScreenManager.Instance.screenInfoAboveUI.textCoins.text);

		// The next start signs in without a conflict: the cloud save stays.
		using Session r = s.Restart();
		o += r.Run("wait 4");
		// Once the cloud save is kept, the next start signs in with matching saves and no conflict
		// screen.
		Assert.False(ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenSaveOverrideChecker));
		Assert.Equal((3, 40, 700), (SaveManager.Instance.currentStageId, SaveManager.Instance.Gems, SaveManager.Instance.Coins));
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void Username_TimeAttackLobby_2To14Characters_RenamesAccountOnServer()
	{
		using Session s = Progressed(world: 1, stage: 0);
		string o = s.Run("call ScreenDailyReward ButtonClose\nwait 1\n" + ToTimeAttack + "call ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 1");
		ScreenCreateUsername screen = ScreenManager.Instance.screenCreateUsername;
		Assert.Equal(screen, ScreenManager.Instance.currentScreen);
		// A refused name is sent neither by the greyed button nor by Return.
		foreach (string refused in new[] { "", "a", "abcdefghijklmno" }) {
			s.Run("call ScreenCreateUsername/inputUsername set_text " + refused + "\npress Return\nwait 1");
			Assert.False(screen.buttonConfirm.interactable);
			Assert.True(screen.textUsernameLimit.enabled);
			Assert.False(AccountManager.Instance.UsernameAlreadySet);
			// Element 1 of SyncAccount's answer is the account's name on the server, still empty.
			Assert.Equal("", GameServer.Instance.SyncAccount("local-player", 0, "")[1]);
		}
		// 2 and 14 characters are the bounds that are accepted.
		s.Run("call ScreenCreateUsername/inputUsername set_text ab");
		Assert.True(screen.buttonConfirm.interactable);
		s.Run("call ScreenCreateUsername/inputUsername set_text abcdefghijklmn");
		Assert.True(screen.buttonConfirm.interactable && !screen.textUsernameLimit.enabled);
		Assert.False(AccountManager.Instance.UsernameAlreadySet);

		// Confirming sets the name locally and on the server, closes the screen and lets time
		// attack start.
		o += s.Run("call ScreenCreateUsername ButtonConfirm\nwait 1");
		Assert.Equal("abcdefghijklmn", AccountManager.Instance.Username);
		Assert.True(AccountManager.Instance.UsernameAlreadySet);
		Assert.Equal("abcdefghijklmn", GameServer.Instance.SyncAccount("local-player", 0, "")[1]);
		Assert.False(screen.gameObject.activeSelf);
		o += s.Run("call ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 3");
		Assert.Equal(Location.Type.TimeAttackStage, LocationManager.Instance.currentLocation.type);
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void Share_Avatar_PictureMade_SheetShown_Logged()
	{
		using Session s = Progressed();
		// Counts the sheets shared so far, so the check below is relative.
		int sheets = NPBinding.Sharing.SharedSheets.Count;
		string o = s.Run("call ScreenIngame ButtonInventory\nwait 1\ncall ScreenInventory ButtonShare\nwait 2");
		Assert.Equal(ScreenManager.Instance.screenSharer, ScreenManager.Instance.currentScreen);
		Assert.NotNull(ScreenManager.Instance.screenSharer.imageShare.texture);
		// The sharer pauses the game while it is open.
		Assert.Equal(0f, Time.timeScale);
		o += s.Run("call ScreenSharer ButtonShare\nwait 0.5\ncall ScreenSharer ButtonClose\nwait 1");
		Assert.Equal(sheets + 1, NPBinding.Sharing.SharedSheets.Count);
		Assert.Contains("https://share.example/game", NPBinding.Sharing.SharedSheets.Last().Text);
		Assert.NotNull(NPBinding.Sharing.SharedSheets.Last().Image);
		Assert.Contains(UnityEngine.Analytics.Analytics.Events, e => e.name == "share_content" && (string)e.data["type"] == "Avatar");
		Assert.False(ScreenManager.Instance.screenSharer.gameObject.activeSelf);
		// Still 0 after the sharer closes, because the inventory under it keeps the pause.
		Assert.Equal(0f, Time.timeScale); // back to the paused inventory under it
		Assert.DoesNotContain("Exception", o);
	}

	/// <summary>
	/// Returns the scheduled notification whose id is the one saved for this type, or null. The id
	/// != "" test keeps an empty saved id from matching anything.
	/// </summary>
	static CrossPlatformNotification Scheduled(NotificationManager.NotificationType type)
	{
		string id = NotificationManager.Instance.GetSavedNotificationId(type);
		return NPBinding.NotificationService.ScheduledNotifications.FirstOrDefault(n => id != "" && n.GetNotificationID() == id);
	}

	[Fact]
	public void Notifications_ScheduledWithTexts_CancelledWhenNoLongerDue()
	{
		using Session s = new Session();
		s.Run("wait 3");
		SaveManager save = SaveManager.Instance;
		// Stage 3 and a visit to town are written straight into the save, as Progressed does, but
		// by hand so that energy, tickets and the ticket refill time can be set as well.
		save.currentStageId = 3;
		save.SaveProgress();
		save.VisitedTown = true;
		(save.Gems, save.Energy, save.DungeonTickets) = (100, 1, 0);
		// A ticket refill two days back means the next start refills them and schedules the next
		// reminder 24 h away.
		save.ServerTimeRefilledDungeonTicket = DateTime.Now.AddDays(-2).ToString();
		using Session r = s.Restart();
		// At start: energy 1 of 5 (full in four refills of 30 min at most), dungeon tickets refilled (next in 24 h).
		string o = r.Run("wait 4");
		CrossPlatformNotification energy = Scheduled(NotificationManager.NotificationType.Energy);
		Assert.Equal(("Energy full", "Your energy is full. Time to play!"), (energy.AndroidProperties.ContentTitle, energy.AlertBody));
		// From 1 of 5, four refills of at most 30 min each make up to 2 h. The lower bound allows
		// for a refill already under way.
		Assert.InRange((energy.FireDate - DateTime.Now).TotalHours, 1.4, 2.01);
		CrossPlatformNotification tickets = Scheduled(NotificationManager.NotificationType.DungeonTicket);
		Assert.Equal("Dungeon tickets", tickets.AndroidProperties.ContentTitle);
		Assert.InRange((tickets.FireDate - DateTime.Now).TotalHours, 23.9, 24.01);

		o += r.Run("call ScreenDailyReward ButtonClaim\nwait 5\ncall ScreenDailyReward ButtonClose\nwait 1\ncall ScreenIngame ButtonTimedChest\nwait 1\ncall ScreenTimedChest ButtonOpen\nwait 5\ncall ScreenTimedChest ButtonClose\nwait 1");
		Assert.Equal("Daily reward", Scheduled(NotificationManager.NotificationType.DailyReward).AndroidProperties.ContentTitle);
		// The next daily reward reminder is set for noon tomorrow.
		Assert.Equal(DateTime.Today.AddDays(1).AddHours(12), Scheduled(NotificationManager.NotificationType.DailyReward).FireDate);
		CrossPlatformNotification chest = Scheduled(NotificationManager.NotificationType.TimedChest);
		Assert.Equal("Your chest is ready to open.", chest.AlertBody);
		// The opened chest's reminder comes 3 h later.
		Assert.InRange((chest.FireDate - DateTime.Now).TotalHours, 2.9, 3.01);

		// Energy bought full: its reminder is no longer due.
		o += r.Run("call ScreenIngame ButtonBuyEnergy\nwait 1\ncall ScreenBuyEnergy ButtonBuyFullEnergy\nwait 2");
		Assert.Equal(5, SaveManager.Instance.Energy);
		// Filling energy cancels its reminder and removes it from the scheduled list.
		Assert.Null(Scheduled(NotificationManager.NotificationType.Energy));
		Assert.DoesNotContain(NPBinding.NotificationService.ScheduledNotifications, n => n.GetNotificationID() == energy.GetNotificationID());
		Assert.DoesNotContain("Exception", o);
	}

	[Fact]
	public void Notifications_ADayLater_ClaimCancelsOnlyTheDailyRewardReminder()
	{
		using Session s = Progressed();
		s.Run("call ScreenDailyReward ButtonClaim\nwait 6\ncall ScreenDailyReward ButtonClose\nwait 1");
		// A day later, the tickets used meanwhile: they refill at the start (their reminder scheduled), then the next reward is claimed.
		SaveManager save = SaveManager.Instance;
		// Moving both reward times and the ticket refill back makes the restart a day later for
		// these features.
		save.DungeonTickets = 0;
		save.ServerTimeRefilledDungeonTicket = DateTime.Now.AddDays(-2).ToString();
		save.LocalTimeGotDailyReward = DateTime.Parse(save.LocalTimeGotDailyReward).AddDays(-1).ToString();
		save.ServerTimeGotDailyReward = DateTime.Parse(save.ServerTimeGotDailyReward).AddDays(-1).ToString();
		using Session r = s.Restart();
		string o = r.Run("wait 4\ncall ScreenDailyReward ButtonClaim\nwait 6");
		// Claiming cancels the daily reward reminder by its text, while the ticket reminder
		// scheduled at start stays.
		Assert.Contains("cancelled: Your daily reward is waiting.", o);
		Assert.NotNull(Scheduled(NotificationManager.NotificationType.DungeonTicket));
	}

	/// <summary>
	/// Counts spend events for the item in both analytics services, so one logged spend adds 2.
	/// </summary>
	static int Spends(string item)
	{
		return UnityEngine.Analytics.Analytics.Events.Count(e => e.name == "spend_virtual_currency" && (string)e.data["item_name"] == item)
			+ Firebase.Analytics.FirebaseAnalytics.LoggedEvents.Count(e => e.name == "spend_virtual_currency" && e.parameters.Any(p => p.Value?.ToString() == item));
	}

	[Fact]
	public void Analytics_EventsRecorded_BlockedForAbsurdBalances()
	{
		using Session s = Progressed(gems: 9998);
		int before = Spends("Coins");
		s.Run("call ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyCoins 0\nwait 5\ncall ScreenPopup ButtonOk\ncall ScreenShop ButtonClose\nwait 1");
		// One coin-pack purchase: one event in each service.
		Assert.Equal(before + 2, Spends("Coins"));
		Assert.Contains(UnityEngine.Analytics.Analytics.Events, e => e.name == "screen_visit" && (string)e.data["screen_name"] == "ScreenShop");
		Assert.False(SaveManager.Instance.AnalyticsBlocked);

		// 9999 gems (or 999999 coins) at start: blocked for good, even once the balance is lower.
		SaveManager.Instance.Gems = 9999;
		using Session r = s.Restart();
		r.Run("wait 4");
		Assert.True(SaveManager.Instance.AnalyticsBlocked);
		SaveManager.Instance.Gems = 100;
		// blockLogAnalytics is static and survives restarts in this process, so it is reset to
		// make the next start decide from the save alone.
		AnalyticsManager.blockLogAnalytics = false; // a new run of the program
		using Session t = r.Restart();
		string o = t.Run("wait 4\ncall ScreenIngame ButtonShop\nwait 2\ncall ScreenShop ButtonBuyCoins 0\nwait 5");
		Assert.Contains("Block Analytics", o);
		// The purchase still works, giving 500 + 500 coins, but the spend count does not move
		// while analytics is blocked.
		Assert.Equal(500 + 500, SaveManager.Instance.Coins);
		Assert.Equal(before + 2, Spends("Coins"));
	}

	[Fact]
	public void Username_NoAccountYet_CreatesOneWithTheName()
	{
		// Offline for the start only, so no account is created then.
		Application.internetReachability = NetworkReachability.NotReachable;
		using Session s = Progressed(world: 1, stage: 0);
		Assert.False(AccountManager.Instance.AlreadySignup); // started offline: no account yet
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		string o = s.Run("call ScreenDailyReward ButtonClose\nwait 1\n" + ToTimeAttack + "call ScreenEnterTimeAttack ButtonPlayTimeAttack\nwait 1" +
			"\ncall ScreenCreateUsername/inputUsername set_text Tester\ncall ScreenCreateUsername ButtonConfirm\nwait 1");
		Assert.True(AccountManager.Instance.AlreadySignup);
		// Another device reading this user id gets element 0 "1" and the name "Tester", so
		// confirming the name created the account on the server.
		Assert.Equal(new[] { "1", "Tester" }, GameServer.Instance.SyncAccount("another-device", AccountManager.Instance.UserId, "").Take(2));
		Assert.True(AccountManager.Instance.UsernameAlreadySet);
		Assert.DoesNotContain("Exception", o);
	}
}
