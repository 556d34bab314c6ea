// Scene 1 of the build, as Unity would load it: the managers, the canvas with every screen, the player, the camera and the locations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using VoxelBusters.NativePlugins;
using Object = UnityEngine.Object;

/// <summary>
/// Builds scene 1 from code, in two phases. Build first creates every object inactive through New
/// and fills the fields that scripts read. It then turns the objects on in a fixed order, so that
/// in Unity terms a component wakes only after its references are in place.
/// </summary>
public static class SceneGame
{
	/// <summary>An inactive object with those components under parent (UI objects pass RectTransform first).</summary>
	public static GameObject New(string name, Transform parent, params Type[] components)
	{
		// The object is made inactive before any component is added, so an added component does
		// not wake at once. It waits for the SetActive(true) that Build issues at the end.
		GameObject go = new GameObject(name);
		go.SetActive(false);
		// Passing false for worldPositionStays keeps the local transform as created. A null parent
		// leaves the object at the root.
		if (parent != null) go.transform.SetParent(parent, false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static T Add<T>(string name, Transform parent, params Type[] more) where T : Component
	{
		// T is appended after the extra types, so a RectTransform in more is added before T. The
		// GetComponent<T> call returns that component.
		return New(name, parent, more.Append(typeof(T)).ToArray()).GetComponent<T>();
	}

	// Blank art children: n objects with those components, under parent, active.
	static T[] Blanks<T>(Transform parent, string name, int n, params Type[] more) where T : Component
	{
		// Unlike New, each child is activated at once, because its parent's own active state
		// decides whether it shows. Names carry the index: "Head0", "Head1".
		return Enumerable.Range(0, n).Select(i => { GameObject go = New(name + i, parent, more.Append(typeof(T)).ToArray()); go.SetActive(true); return go.GetComponent<T>(); }).ToArray();
	}

	// The managers the code reaches through Instance, each on its own object named like its class, in waking order.
	static readonly Type[] Managers = {
		typeof(EventManager), typeof(Curves), typeof(SaveManager), typeof(ServerManager), typeof(InternetChecker), typeof(AccountManager),
		typeof(AnalyticsManager), typeof(AdsManager), typeof(AudioManager), typeof(MasterAudio), typeof(ColorSwapTool), typeof(MaterialsLibrary),
		typeof(SpritesLibrary), typeof(NotificationManager), typeof(InAppPurchaseManager), typeof(Sharer), typeof(ShopOffersSystem),
		typeof(TimeAttackManager), typeof(TimedChestManager), typeof(DailyRewardManager), typeof(EnergySystem), typeof(WorkshopTicketSystem),
		typeof(DungeonTicketSystem), typeof(DungeonManager), typeof(ItemManager), typeof(PlayerAvatarManager), typeof(PlayerEquipmentManager),
		typeof(TutorialManager), typeof(WorkshopManager), typeof(HouseEditorManager), typeof(CharacterManager), typeof(LocationManager),
		typeof(CameraController), typeof(GameManager), typeof(InputManager),
	};

	// The scene's own objects of the game's components that the code reaches through a field: a child of its owner, or for "prefab*" fields a prefab.
	static readonly (Type owner, string field)[] Parts = {
		(typeof(GameManager), "ingameUI"), (typeof(InputManager), "joystickSwipe"), (typeof(InputManager), "joystickArrows"), (typeof(InputManager), "joystickDpad"),
		(typeof(HouseEditorManager), "cursorSelectedItem"), (typeof(HouseEditorManager), "cursorItemArea"),
		(typeof(WorkshopManager), "cursorSelectedItem"), (typeof(WorkshopManager), "cursorWorkshopObjectArea"),
		(typeof(ScreenIngame), "bossHealthBar"), (typeof(ScreenOptions), "virtualGamepadEnabler"), (typeof(ScreenFirstTutorial), "tutorialFirstLevel"),
		(typeof(ScreenSecondTutorial), "tutorialSecondLevel"), (typeof(ScreenInventory), "containerEquipmentInfo"), (typeof(ScreenBuyAvatar), "scrollSnapAvatars"),
		(typeof(ScreenHouse), "removeItemArea"), (typeof(ScreenRankingTimeAttack), "playerRankingItem"), (typeof(ScreenWorkshop), "containerBadgeInfo"),
		(typeof(ScreenWorkshopCreateMode), "removeItemArea"), (typeof(ScreenWorkshopCreateMode), "imageBlockInteraction"), (typeof(ScreenWorkshopStageCompleted), "containerNextStage"),
		(typeof(ScreenInventory), "prefabButtonPlayerEquipmentInventory"), (typeof(ScreenClothesShop), "prefabButtonPlayerEquipmentShop"),
		(typeof(ScreenAccessoriesShop), "prefabButtonPlayerEquipmentAccessory"), (typeof(ScreenBuyAvatar), "prefabButtonPlayerAvatar"), (typeof(ScreenBuyAvatar), "prefabButtonAvatarSkin"),
		(typeof(ScreenHouse), "prefabButtonHouseItem"), (typeof(ScreenHouse), "prefabButtonCollectionItem"), (typeof(ScreenRankingTimeAttack), "prefabRankingItem"),
		(typeof(ScreenRankingTimeAttack), "prefabReward"), (typeof(ScreenWorkshop), "prefabContainerWorkshopStageInfo"), (typeof(ScreenWorkshopCreateMode), "prefabButtonWorkshopObject"),
		(typeof(ScreenWorkshopCreateMode), "prefabButtonWorkshopObjectTerrain"), (typeof(ScreenWorldSelection), "prefabButtonStage"),
	};

	// What the scene gives fields of engine types beyond a blank: an array's elements, a parent's children (count, each with
	// the element's type and the extra component), or with count 0 the extra component on the object(s) already there.
	static readonly (Type owner, string field, int count, Type extra)[] Content = {
		(typeof(ScreenIngame), "bottomBars", 7, typeof(CanvasGroup)), (typeof(ScreenIngame), "hearts", 6, null), (typeof(ScreenInventory), "hearts", 6, null),
		(typeof(ScreenGamepadLandscape), "hearts", 6, null), (typeof(ScreenInventory), "slotsAccessories", 3, null), (typeof(ScreenInventory), "iconsSlotsAccessories", 3, null),
		(typeof(CharacterManager), "animators", 5, null), (typeof(ScreenOptions), "buttonsLanguage", 3, null), (typeof(ScreenControls), "transformPositions", 3, null),
		(typeof(ScreenControls), "imagesPosition", 3, null), (typeof(ScreenControls), "spritesPositionDefault", 3, null), (typeof(ScreenControls), "spritesPositionSelected", 3, null),
		(typeof(ScreenControls), "selectButtons", 3, null), (typeof(ScreenControls), "textsButtons", 3, null), (typeof(ScreenRevive), "imagesStageFilled", 3, null),
		(typeof(ScreenRevive), "emptyOblects", 3, null), (typeof(ScreenRevive), "filledObjects", 3, null), (typeof(ScreenReviveDungeon), "imagesStageFilled", 4, null),
		(typeof(ScreenReviveDungeon), "emptyOblects", 4, null), (typeof(ScreenDialogue), "npcs", 4, null), (typeof(ScreenDialogue), "colorsBackground", 4, null),
		(typeof(ScreenMap), "spritesWorlds", 3, null), (typeof(ScreenWorldSelection), "spritesBadgeUnlocked", 3, null), (typeof(ScreenWorldSelection), "spritesBadgeLocked", 3, null),
		(typeof(ScreenWorkshop), "buttonsBadges", 3, null), (typeof(Sharer), "avatarAnimatorsShareAvatar", 5, typeof(SpriteRenderer)),
		(typeof(Sharer), "avatarAnimatorsShareTimeAttack", 5, typeof(SpriteRenderer)), (typeof(ScreenHouse), "parentTabs", 8, typeof(Image)),
		(typeof(ScreenWorkshopCreateMode), "parentTabs", 3, typeof(Image)), (typeof(ScreenDailyReward), "rewardsLine1", 4, typeof(ContainerDailyReward)),
		(typeof(ScreenDailyReward), "rewardsLine2", 3, typeof(ContainerDailyReward)),
		(typeof(ScreenInventory), "shirtAnimator", 0, typeof(Image)), (typeof(ScreenInventory), "pantsAnimator", 0, typeof(Image)),
		(typeof(ScreenInventory), "shoesAnimator", 0, typeof(Image)), (typeof(ScreenInventory), "mountAnimator", 0, typeof(Image)),
		(typeof(ScreenClothesShop), "shirtAnimator", 0, typeof(Image)), (typeof(ScreenClothesShop), "pantsAnimator", 0, typeof(Image)),
		(typeof(ScreenClothesShop), "shoesAnimator", 0, typeof(Image)), (typeof(ButtonBadgeInfo), "spritesBadgesUnlocked", 3, null),
		(typeof(ButtonBadgeInfo), "spritesBadgesLocked", 3, null), (typeof(ContainerWorkshopStageInfo), "spritesBadges", 4, null),
		(typeof(TimeAttackRewardTier), "spritesIconDecoration", 3, null), (typeof(TutorialQuestSystem), "checkMarksQuests", 2, null),
		(typeof(ScreenWorkshopCreateMode), "spritesWorld", 3, null), (typeof(ScreenWorkshopCreateMode), "buttonsPath", 4, null),
		(typeof(ScreenWorkshopCreateMode), "iconsButtonsPath", 4, null), (typeof(ScreenWorkshopCreateMode), "buttonsRotate", 2, null),
		(typeof(ScreenWorkshopCreateMode), "iconsButtonsRotate", 2, null), (typeof(ScreenWorkshopCreateMode), "buttonsStartTime", 2, null),
		(typeof(ScreenWorkshopCreateMode), "iconsButtonsStartTime", 2, null), (typeof(ScreenWorkshopStageCompleted), "containersLabelVote", 4, null),
		// The shop: six gem packs, three coin packs, the starter pack and seven special offers (each with its timer)
		(typeof(ScreenShop), "textsGemPackPrice", 6, null), (typeof(ScreenShop), "textsGemPackQty", 6, null), (typeof(ScreenShop), "textsCoinPackPrice", 3, null),
		(typeof(ScreenShop), "textsCoinPackQty", 3, null), (typeof(ScreenShop), "textsSpecialOfferPrice", 7, null), (typeof(ScreenShop), "offers", 8, null),
		(typeof(ScreenShop), "textsTimeRemaining", 8, null),
		// The minecart's ore counters: bronze, silver, gold, crystal
		(typeof(ScreenMinigameMinecart), "textsOres", 4, null), (typeof(ScreenMinigameMinecart), "textsBackOres", 4, null),
		// The time-attack ranking's medals of positions 1 to 3
		(typeof(ScreenRankingTimeAttack), "spritesMedal", 3, null),
	};

	static readonly string[] Products = { "gempack1", "gempack2", "gempack3", "gempack4", "gempack5", "gempack6", "starterpack",
		"specialoffer1", "specialoffer2", "specialoffer3", "specialoffer4", "specialoffer5", "specialoffer6", "specialoffer7", "workshop" };

	public static void Build()
	{
		// Each manager gets its own inactive root object named after its class. ToDictionary would
		// throw if a type appeared twice in Managers.
		Dictionary<Type, GameObject> m = Managers.ToDictionary(t => t, t => New(t.Name, null, t));
		// The local Get looks up by exact type key, so asking for a type that is not in Managers
		// throws KeyNotFoundException.
		T Get<T>() where T : Component { return m[typeof(T)].GetComponent<T>(); }

		// Camera
		GameObject camera = New("Main Camera", null, typeof(Camera), typeof(AudioListener));
		// Unity's Camera.main finds the camera through this tag.
		camera.tag = "MainCamera";
		CameraController cameraController = Get<CameraController>();
		cameraController.cameraTransform = camera.transform;
		cameraController._camera = camera.GetComponent<Camera>();
		Get<GameManager>().cameraTransform = camera.transform;
		Get<GameManager>().swipeTutorial = true;

		// Canvas, event system, ScreenManager and every screen it holds (a screen that Show activates starts inactive)
		GameObject canvas = New("Canvas", null, typeof(RectTransform), typeof(Canvas));
		GameObject eventSystem = New("EventSystem", null, typeof(EventSystem));
		ScreenManager screenManager = Add<ScreenManager>("ScreenManager", canvas.transform, typeof(RectTransform));
		screenManager.canvas = canvas;
		List<GameObject> screens = new List<GameObject>();
		// Every public ScreenManager field whose type is a component named Screen… gets its own
		// object under the canvas, named after that type. AddParts relies on this naming when it
		// looks screens up with canvas.transform.Find(t.Name).
		foreach (FieldInfo f in typeof(ScreenManager).GetFields().Where(f => f.FieldType.Name.StartsWith("Screen") && typeof(Component).IsAssignableFrom(f.FieldType))) {
			GameObject go = New(f.FieldType.Name, canvas.transform, typeof(RectTransform), f.FieldType);
			f.SetValue(screenManager, go.GetComponent(f.FieldType));
			screens.Add(go);
		}
		ScreenPopup popup = Add<ScreenPopup>("ScreenPopup", canvas.transform, typeof(RectTransform));
		screens.Add(popup.gameObject);
		// The popup's buttons are in its content, which shows only while it is open
		foreach (GameObject button in new[] { popup.buttonOk, popup.buttonYes, popup.buttonNo }) button.transform.SetParent(popup.contentScreen, false);
		// UiPrefabs is never activated, so the templates placed under it never wake. The active
		// flag that AddParts sets on them is still copied by Instantiate into each clone.
		GameObject uiPrefabs = New("UiPrefabs", null);
		// An owner type found in Managers uses that manager's object. Any other owner type is
		// taken to be a screen found directly under the canvas; if neither exists, Find returns
		// null and the call throws.
		foreach (Type t in Parts.Select(p => p.owner).Distinct())
			AddParts((m.TryGetValue(t, out GameObject go) ? go : canvas.transform.Find(t.Name).gameObject).GetComponent(t), uiPrefabs.transform);
		// This must follow AddParts, since some owners, such as part prefabs, only exist from then
		// on. ToArray takes a snapshot, so the objects that AddContent creates are not enumerated.
		foreach (Type t in Content.Select(p => p.owner).Distinct())
			foreach (Component c in Engine.Objects.Select(o => o.GetComponent(t)).Where(c => c != null).ToArray()) AddContent(c);
		// WireScreens reads arrays that AddContent filled, such as bottomBars, rewardsLine1 and
		// rewardsLine2, so it has to come after it.
		WireScreens(screenManager);

		// Player
		Player player = Add<Player>("Player", null);
		// WirePlayer takes a PlayerFriend and is given a Player here, so Player must derive from
		// PlayerFriend.
		WirePlayer(player);
		Get<GameManager>().player = player;
		PlayerFriend friend = Add<PlayerFriend>("PlayerFriend", null);
		WirePlayer(friend);
		Get<HouseEditorManager>().playerFriend = friend;

		cameraController.targetTransform = player.transform;

		// Catalogues, prefabs and plug-in content
		PlayerAvatarManager avatars = Get<PlayerAvatarManager>();
		avatars.playerAvatarList = Resources.Load<PlayerAvatarList>("PlayerAvatarList");
		Get<PlayerEquipmentManager>().equipmentLists = Enum.GetNames(typeof(PlayerEquipment.Category)).Select(c => Resources.Load<PlayerEquipmentList>("PlayerEquipment/" + c)).ToArray();
		// Each mount's prefab, which the player rides (Player.EnterMount instantiates it)
		foreach (PlayerEquipment mount in Get<PlayerEquipmentManager>().equipmentLists[(int)PlayerEquipment.Category.Mount].equipmentList) mount.prefab = Prefabs.Get("Mount id=" + mount.id);
		Get<HouseEditorManager>().itemLists = Enum.GetNames(typeof(DecorationItem.Category)).Select(c => Resources.Load<DecorationItemList>("Decorations/" + c)).ToArray();
		WorkshopManager workshop = Get<WorkshopManager>();
		workshop.themes = new[] { "TestRoom", "Forest", "Toy", "Cave" }.Select(w => Resources.Load<WorkshopTheme>("Workshop/Themes/" + w)).ToList();
		workshop.workshopObjectLists = new[] { "Villains", "Puzzles", "Decorations" }.Select(c => Resources.Load<WorkshopObjectList>("Workshop/Objects/" + c)).ToArray();
		workshop.playerWorkshopObject = Resources.Load<WorkshopObjectList>("Workshop/Objects/Player").objectList[0];
		workshop.terrainObjects = Resources.Load<WorkshopObjectList>("Workshop/Objects/Terrain");
		ItemManager items = Get<ItemManager>();
		// There is one coin prefab per CoinType name. Prefabs sets the enum field whose value
		// matches the suffix, for example Silver in "ItemDropCoinSilver". The plain and diffuse
		// fields share one array instance.
		items.coinsPrefabs = items.coinsPrefabsDiffuse = Enum.GetNames(typeof(ItemManager.CoinType)).Select(n => Prefabs.Get<ItemDropCoin>("ItemDropCoin" + n)).ToArray();
		items.gemPrefab = items.gemPrefabDiffuse = Prefabs.Get<ItemDropGem>("ItemDropGem");
		items.heartPrefab = Prefabs.Get<ItemDropHeart>("ItemDropHeart");
		Get<TutorialManager>().pantsClothesStore = Prefabs.Get<ItemDrop>("ItemDropTutorialPants");
		Get<TutorialManager>().itemAccessoryStore = Prefabs.Get<ItemDrop>("ItemDropTutorialAccessory");
		// The tutorial's gifts: the pants and the accessory its first step takes away.
		Prefabs.Get<ItemDropTutorialPants>("ItemDropTutorialPants").itemId = 2;
		Prefabs.Get<ItemDropTutorialAccessory>("ItemDropTutorialAccessory").itemId = 4;
		MasterAudio audio = Get<MasterAudio>();
		// Enumerable.Range(1, 9) yields 1 to 9, giving dungeon_1 to dungeon_9. The random list
		// holds dungeon_random_1 to dungeon_random_3.
		audio.musicPlaylists.Add(new Playlist { playlistName = "Dungeon", MusicSettings = Enumerable.Range(1, 9).Select(i => new MusicSetting { songName = "dungeon_" + i }).ToList() });
		audio.musicPlaylists.Add(new Playlist { playlistName = "DungeonRandom", MusicSettings = Enumerable.Range(1, 3).Select(i => new MusicSetting { songName = "dungeon_random_" + i }).ToList() });
		// Each id is the InAppPurchaseManager's productIdentifiedPrefix, read by reflection
		// whatever its access, followed by the suffix from Products.
		NPSettings.Billing.Products = Products.Select((p, i) => new BillingProduct { ProductIdentifier = GameHost.Get(m[typeof(InAppPurchaseManager)], "productIdentifiedPrefix") + p, Price = 0.99f + i, IsConsumable = p != "workshop" }).ToArray();

		// Waking order: the camera, the managers, the world, the canvas with its screens, the player, then LoadingManager (reads the save and the screens)
		camera.SetActive(true);
		// Managers wake in table order, so each one finds every earlier manager already awake.
		foreach (Type t in Managers) m[t].SetActive(true);

		// Locations: the town, checkpoint, stages and rooms, with their prefabs (the managers are awake and found through Instance)
		GameObject world = New("World", null);
		// The world is built only after the managers are awake. The workshop and house builds come
		// after the locations, and the house build reads the LocationManager's town.
		SceneLocations.Build(Get<LocationManager>(), world.transform);
		SceneWorkshop.Build(workshop, Get<LocationManager>(), screenManager, world.transform);
		SceneHouse.Build(Get<HouseEditorManager>(), Get<LocationManager>().town, screenManager.screenHouse, world.transform);
		world.SetActive(true);
		eventSystem.SetActive(true);
		// A screen whose Show activates it is left inactive; every other screen, the popup
		// included, is marked active. None of them wakes yet, because the canvas is still off.
		foreach (GameObject go in screens) go.SetActive(!ActivatedByShow(go));
		screenManager.gameObject.SetActive(true);
		// Activating the canvas wakes the ScreenManager and every screen marked active, all at
		// once.
		canvas.SetActive(true);
		player.gameObject.SetActive(true);
		// LoadingManager is created last, so it finds the save managers and the screens already
		// set up.
		New("LoadingManager", null, typeof(LoadingManager)).SetActive(true);
	}

	// A screen whose Show turns its object on sits inactive in the scene until shown.
	static bool ActivatedByShow(GameObject screen)
	{
		// GetComponent<MonoBehaviour> returns the first MonoBehaviour on the object. On a screen
		// made by Build, the only other component is a RectTransform, so this is the screen
		// component itself.
		Component c = screen.GetComponent<MonoBehaviour>();
		return c is IScreen && !(c is ScreenPopup);
	}

	static void AddParts(Component owner, Transform uiPrefabs)
	{
		Type type = owner.GetType();
		// Entries are matched on the exact owner type, so a subclass of a listed owner gets no
		// parts.
		foreach ((Type _, string name) in Parts.Where(p => p.owner == type)) {
			FieldInfo f = type.GetField(name);
			bool prefab = name.StartsWith("prefab");
			// A "prefab…" field gets an object named after its field type under the inactive
			// UiPrefabs root; for example, prefabButtonStage gets an object named after its type.
			// Any other field gets a child of its owner named after the field, for example
			// "bossHealthBar" under ScreenIngame.
			GameObject go = New(prefab ? f.FieldType.Name : name, prefab ? uiPrefabs : owner.transform, typeof(RectTransform), f.FieldType);
			// Only a ButtonPortalWorldSelection part also gets an active "Content" child.
			if (f.FieldType == typeof(ButtonPortalWorldSelection)) New("Content", go.transform, typeof(RectTransform)).SetActive(true);
			go.SetActive(true);
			f.SetValue(owner, go.GetComponent(f.FieldType));
		}
	}

	static void AddContent(Component owner)
	{
		Type type = owner.GetType();
		// The rows are matched on the exact owner type. A field missing from that type makes f
		// null, and the next line throws.
		foreach ((Type _, string name, int count, Type extra) in Content.Where(p => p.owner == type)) {
			FieldInfo f = type.GetField(name);
			object value = f.GetValue(owner);
			// An array field produces elements of its own element type. A non-array field instead
			// gets plain child objects under the object it already holds.
			Type e = f.FieldType.IsArray ? f.FieldType.GetElementType() : typeof(GameObject);
			// For a non-array field the current value must already be a GameObject or component; a
			// null value fails the cast.
			Transform parent = f.FieldType.IsArray ? owner.transform : value is GameObject g ? g.transform : ((Component)value).transform;
			Array a = Array.CreateInstance(e, count);
			for (int i = 0; i < count; i++) {
				// An element type that is a GameObject or component becomes a new active child
				// with a RectTransform, the element's component and the extra one, skipping any
				// already present. For example, an Animator element with extra SpriteRenderer ends
				// up with all three. Any other type is created directly, with non-public
				// constructors allowed for Unity objects.
				if (e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e)) {
					GameObject go = New(name + i, parent, typeof(RectTransform));
					foreach (Type c in new[] { e, extra }) if (c != null && c != typeof(GameObject) && go.GetComponent(c) == null) go.AddComponent(c);
					go.SetActive(true);
					a.SetValue(e == typeof(GameObject) ? go : (object)go.GetComponent(e), i);
				} else a.SetValue(typeof(Object).IsAssignableFrom(e) ? Activator.CreateInstance(e, true) : Activator.CreateInstance(e), i);
			}
			// Only array fields are assigned. A non-array field keeps its object, which has now
			// gained count children.
			if (f.FieldType.IsArray) f.SetValue(owner, a);
			// Every count-0 row in Content names an extra, such as Image, and that component goes
			// on the existing object.
			if (count == 0) ((Component)value).gameObject.AddComponent(extra);
		}
	}

	static void WireScreens(ScreenManager s)
	{
		// Two characters to pick from
		ScreenCharacterSelect select = s.screenCharacterSelect;
		// Two heads and two bodies are made, each an active object with a RectTransform and an
		// Animator.
		select.headAnimators = Blanks<Animator>(select.transform, "Head", 2, typeof(RectTransform));
		select.bodyAnimators = Blanks<Animator>(select.transform, "Body", 2, typeof(RectTransform));
		// Each Image is added on its animator's own object, so headImages[i] and headAnimators[i]
		// share one object.
		select.headImages = select.headAnimators.Select(a => a.gameObject.AddComponent<Image>()).ToArray();
		select.bodyImages = select.bodyAnimators.Select(a => a.gameObject.AddComponent<Image>()).ToArray();
		// Tab buttons found by name: "Tab (i)" with its "Bg", "Icon", "Text" and "Text New"; the first one is firstTab and currentTab
		foreach ((Component screen, Transform tabs, int n) in new (Component, Transform, int)[] { (s.screenInventory, s.screenInventory.tabsParent, 5),
			(s.screenClothesShop, s.screenClothesShop.tabsParent, 3), (s.screenAccessoriesShop, s.screenAccessoriesShop.tabsParent, 4), (s.screenShop, s.screenShop.tabsParent, 3) }) {
			for (int i = 0; i < n; i++) {
				// The tab counts are inventory 5, clothes shop 3, accessories shop 4 and shop 3.
				// Each tab holds the five named children.
				Transform tab = New("Tab (" + i + ")", tabs, typeof(RectTransform)).transform;
				foreach ((string name, Type t) in new[] { ("Bg", typeof(Image)), ("Icon", typeof(Image)), ("Text", typeof(TextMeshProUGUI)), ("Text New", typeof(RectTransform)), ("Button", typeof(Button)) })
					New(name, tab, typeof(RectTransform), t).SetActive(true);
				tab.gameObject.SetActive(true);
			}
			// These fields are set by name through reflection, so both must be public fields on
			// the screen's class.
			foreach (string field in new[] { "firstTab", "currentTab" }) screen.GetType().GetField(field).SetValue(screen, tabs.GetChild(0));
		}
		// The town and map buttons sit in the bottom bars that show them (CompleteWithTown, CompleteWithMap)
		s.screenIngame.buttonTown.transform.SetParent(s.screenIngame.bottomBars[(int)ScreenIngame.BottomBarTypes.CompleteWithTown].transform, false);
		// Like the town button above, this indexes the seven bottomBars made by AddContent with
		// the enum's number.
		s.screenIngame.buttonMap.transform.SetParent(s.screenIngame.bottomBars[(int)ScreenIngame.BottomBarTypes.CompleteWithMap].transform, false);
		ScreenDailyReward daily = s.screenDailyReward;
		// The four containers of the first line come before the three of the second, giving seven
		// in order. Inactive ones are included.
		daily.containersDailyReward = daily.rewardsLine1.GetComponentsInChildren<ContainerDailyReward>(true).Concat(daily.rewardsLine2.GetComponentsInChildren<ContainerDailyReward>(true)).ToList();
		New("Locked", s.screenInventory.transform, typeof(RectTransform)).SetActive(true);
		// The revive screens' video popups are unused in the scene (inactive; Back reads them)
		s.screenRevive.popupVideo.gameObject.SetActive(false);
		s.screenReviveWorkshop.popupVideo.gameObject.SetActive(false);
		// The avatar carousel: the cards are the snap's pages; a page change focuses that collection
		ScreenBuyAvatar buyAvatar = s.screenBuyAvatar;
		// Using the snap's own transform as the avatar parent makes the cards its pages.
		buyAvatar.parentAvatars = buyAvatar.scrollSnapAvatars.transform;
		buyAvatar.scrollSnapAvatars.OnSelectionPageChangedEvent.AddListener(buyAvatar.OnSelectionPageChangeAvatarScroll);
		// What the options and username screens wire through onValueChanged
		ScreenOptions options = s.screenOptions;
		// The listeners ignore the new value. GameHost.Call lets Slider.set_value, Toggle.set_isOn
		// and TMP_InputField.set_text through, so a typed or slid value reaches these handlers by
		// way of onValueChanged.
		options.sliderSound.onValueChanged.AddListener(v => options.OnSliderSoundChange());
		options.sliderMusic.onValueChanged.AddListener(v => options.OnSliderMusicChange());
		options.toggleVirtualGamepad.onValueChanged.AddListener(v => options.ToggleVirtualGamepad());
		options.inputPasswordDevMode.onValueChanged.AddListener(v => options.OnValueChangeInputDevMode());
		s.screenCreateUsername.inputUsername.onValueChanged.AddListener(v => s.screenCreateUsername.CheckInputUsername());
	}

	static void WirePlayer(PlayerFriend player)
	{
		// spritesParent, mount, spriteReviveBack, spriteReviveFront, animatorTeleportTimeAttack
		// and spriteShadowMount must already be set on the component; any null one makes this
		// method throw.
		Transform parts = player.spritesParent;
		player.cachedTransform = player.transform;
		// Five body parts are made, each carrying a SpriteRenderer and an Animator. sprites[i] is
		// the renderer on the object of animators[i].
		player.animators = Blanks<Animator>(parts, "Part", 5, typeof(SpriteRenderer));
		player.sprites = player.animators.Select(a => a.GetComponent<SpriteRenderer>()).ToArray();
		// The mount's three renderers are active children of the mount object.
		player.spritesMount = Blanks<SpriteRenderer>(player.mount.transform, "MountPart", 3);
		// These lines add the component that each existing art object lacks, on the object itself
		// rather than on a new child.
		player.spriteReviveBack.gameObject.AddComponent<Animator>();
		player.spriteReviveFront.gameObject.AddComponent<Animator>();
		player.animatorTeleportTimeAttack.gameObject.AddComponent<SpriteRenderer>();
		player.spriteShadowMount.gameObject.AddComponent<SpriteRenderer>();
	}
}
