using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests
{
	public CombatTests() { Session.NewWorld(); }

	// A fresh save: pick the first character, the first stage (Forest0) loads.
	const string Start = "wait 3\ncall ScreenCharacterSelect SelectCharacter 0\ncall ScreenCharacterSelect ButtonConfirm\nwait 3";

	// The world-selection portal's way into a stage (ButtonPortalWorldSelection.ButtonPortal), then through the checkpoint's right door.
	internal static void Enter(Session s, int world, int stage, bool hard = false)
	{
		LocationManager lm = LocationManager.Instance;
		lm.currentPlayingWorldId = world;
		lm.currentPlayingStageId = lm.stageIdWhenReachCheckpoint = stage;
		lm.StartCoroutine(lm.MoveToCheckpoint(true));
		lm.playingHardStage = hard;
		s.Run("wait 1\npress DownArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 1.5");
	}

	// An accessory of the catalogue, its stat raised to 100 %, equipped in slot 0 as the inventory does.
	internal static void Equip(int id, System.Action<PlayerEquipment> stat, int slot = 0)
	{
		PlayerEquipment accessory = PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, id);
		stat(accessory);
		PlayerEquipmentManager.Instance.EquipEquipment(accessory, slot);
	}

	static Player Hero => GameManager.Instance.player;
	static int FullHearts => ScreenManager.Instance.screenIngame.hearts.Count(h => h.enabled && h.sprite == SpritesLibrary.Instance.spriteHeartFull);

	static readonly (int dx, int dy, string key)[] Steps = { (1, 0, "RightArrow"), (-1, 0, "LeftArrow"), (0, -1, "UpArrow"), (0, 1, "DownArrow") };

	// The key toward the nearest target over free cells (breadth first), or the attack when one is next to the hero.
	internal static string KeyToward(IList<int[]> targets)
	{
		LocationManager lm = LocationManager.Instance;
		int[] from = Hero.currentPosIndex;
		var first = new Dictionary<(int, int), string> { [(from[0], from[1])] = null };
		var queue = new Queue<(int x, int y)>(new[] { (from[0], from[1]) });
		while (queue.Count > 0)
		{
			var c = queue.Dequeue();
			foreach (var (dx, dy, key) in Steps)
			{
				(int x, int y) n = (c.x + dx, c.y + dy);
				if (targets.Any(t => t[0] == n.x && t[1] == n.y)) return first[c] ?? key;
				int[] p = { n.x, n.y };
				if (first.ContainsKey(n) || lm.GetAboveFloorId(p) != "F" || lm.GetFloorId(p) == "DO") continue;
				first[n] = first[c] ?? key;
				queue.Enqueue(n);
			}
		}
		return null;
	}

	// Walks to the living enemies and attacks them until none is left (or the presses run out); the number left.
	// A hidden one (ghost, mole) shows itself when the hero steps next to it: he steps aside and comes again.
	internal static int Hunt(Session s, int presses = 400)
	{
		for (int i = 0; i < presses; i++)
		{
			var alive = LocationManager.Instance.currentStage.enemies.Where(e => e != null && !e.dead).ToList();
			if (alive.Count == 0) return 0;
			string key = KeyToward(alive.Select(e => e.currentPosIndex).ToList());
			var step = Steps.FirstOrDefault(x => x.key == key);
			int[] from = Hero.currentPosIndex;
			if (alive.Any(e => e.isHidden && e.currentPosIndex[0] == from[0] + step.dx && e.currentPosIndex[1] == from[1] + step.dy))
				key = Steps.FirstOrDefault(x => LocationManager.Instance.GetAboveFloorId(new[] { from[0] + x.dx, from[1] + x.dy }) == "F").key;
			s.Run(key == null ? "wait 0.3" : "press " + key + "\nwait 0.3");
		}
		return LocationManager.Instance.currentStage.enemies.Count(e => e != null && !e.dead);
	}

	// The cells of the location holding that id above the floor.
	static List<int[]> Cells(string id)
	{
		Location location = LocationManager.Instance.currentLocation;
		var cells = new List<int[]>();
		for (int y = 0; y < location.Height; y++)
			for (int x = 0; x < location.Width; x++)
				if (location.tilesInfo[y, x].aboveFloorTile.id == id) cells.Add(new[] { x, y });
		return cells;
	}

	// Walks to that cell.
	static void GoTo(Session s, int x, int y)
	{
		for (int i = 0; i < 40 && !Hero.currentPosIndex.SequenceEqual(new[] { x, y }); i++) s.Run("press " + KeyToward(new[] { new[] { x, y } }) + "\nwait 0.3");
	}

	// Walks below the room's chest and opens it (a chest opens pushed from below).
	internal static void OpenChest(Session s)
	{
		int[] chest = LocationManager.Instance.currentStage.GetComponentInChildren<TreasureChest>().currentPosIndex;
		GoTo(s, chest[0], chest[1] + 1);
		s.Run("press UpArrow\nwait 3");
	}

	// Steps onto every item lying in the location.
	internal static void CollectAll(Session s, int presses = 60)
	{
		for (int i = 0; i < presses; i++)
		{
			Location location = LocationManager.Instance.currentLocation;
			var items = new List<int[]>();
			for (int y = 0; y < location.Height; y++)
				for (int x = 0; x < location.Width; x++)
					if (location.tilesInfo[y, x].collectible.id == "IT") items.Add(new[] { x, y });
			string key = items.Count == 0 ? null : KeyToward(items);
			if (key == null) break;
			s.Run("press " + key + "\nwait 0.4");
		}
		s.Run("wait 3");
	}

	[Fact]
	public void Fight_KillingAnEnemyDropsCoinsDoubledWhenLucky()
	{
		using var s = new Session();
		s.Run(Start);
		Equip(1, a => a.lucky = 100);
		Assert.Equal(100, Hero.luckyProbability);
		Assert.Equal(2, FullHearts);
		// Along the row to the slime: one hit kills it; then he picks up the coins.
		// (The first stage's tutorial holds him for a while on his 7th step and next to the slime.)
		GoTo(s, 11, 3);
		Enemy slime = LocationManager.Instance.currentStage.enemies[0];
		for (int i = 0; i < 30 && !slime.dead; i++) s.Run("press RightArrow\nwait 0.3");
		Assert.True(slime.dead);
		CollectAll(s);
		Assert.True(LocationManager.Instance.currentStage.completed);
		Assert.Equal(2, SaveManager.Instance.Coins);
		Assert.DoesNotContain("Exception", s.Output);
	}

	[Fact]
	public void Fight_HitKnocksBackAndCostsAHeart_EvasionAndCriticalFromAccessories()
	{
		using var s = new Session();
		s.Run(Start);
		LocationManager.Instance.LoadSpecificLevel(3);
		s.Run("wait 2");
		// Forest3: the seed shooter above column 5 fires down at the hero who steps under it.
		s.Run("press RightArrow\nwait 0.3\npress RightArrow\nwait 0.3\npress RightArrow\nwait 0.3\npress RightArrow\nwait 5");
		Assert.Equal(1, Hero.HP);
		Assert.Equal(1, FullHearts);
		Assert.Equal(new[] { 5, 4 }, Hero.currentPosIndex);

		LocationManager.Instance.LoadSpecificLevel(3);
		s.Run("wait 2");
		Hero.RecoverHP();
		Equip(3, a => a.evasion = 100);
		Assert.Equal(100, Hero.evasionProbability);
		GoTo(s, 5, 3);
		s.Run("wait 5");
		Assert.Equal(2, Hero.HP);
		Assert.True(Hero.evadedLastAttack);

		// A critical hit does double damage: the sleepy mushroom next to him loses 2 of its 3 hit points.
		Equip(2, a => a.critical = 100, 1);
		Enemy mushroom = LocationManager.Instance.currentStage.enemies.OfType<EnemySleepyMushroom>().Single();
		// (Its landings put the hero to sleep for a while: he tries again until the hit lands.)
		for (int i = 0; i < 20 && mushroom.hp == 3; i++) s.Run("press RightArrow\nwait 0.2");
		Assert.Equal(1, mushroom.hp);
		Assert.DoesNotContain("Exception", s.Output);
	}

	[Theory]
	[InlineData(0, 3)] [InlineData(1, 0)] [InlineData(2, 0)]
	public void Enemies_EveryKindCanBeKilled(int world, int stage)
	{
		using var s = new Session();
		s.Run(Start);
		Hero.ToggleInvencible();
		Enter(s, world, stage);
		int left = Hunt(s);
		Assert.True(left == 0, string.Join(",", LocationManager.Instance.currentStage.enemies.Where(e => e != null && !e.dead).Select(e => e.name + " " + string.Join(":", e.currentPosIndex))));
		Assert.True(LocationManager.Instance.currentStage.completed);
		Assert.DoesNotContain("Exception", s.Output);
	}

	[Theory]
	[InlineData(0, 4, false, 1)] [InlineData(0, 1, true, 2)] [InlineData(1, 1, false, 3)] [InlineData(1, 0, true, 4)]
	public void Bosses_FallOnlyToHitsInTheirOpenings_AndLeaveTheirTrophy(int world, int stage, bool hard, int trophy)
	{
		using var s = new Session();
		s.Run(Start);
		Hero.ToggleInvencible();
		Enter(s, world, stage, hard);
		Boss boss = LocationManager.Instance.currentStage.enemies.OfType<Boss>().Single();
		Assert.True(ScreenManager.Instance.screenIngame.bossHealthBar.gameObject.activeSelf);
		int[] p = boss.currentPosIndex;
		// The forest bosses are hit on their weak spot, the toy bosses anywhere.
		var targets = world == 0 ? new List<int[]> { new[] { p[0] + 1, p[1] } } : new List<int[]> { p, new[] { p[0] + 1, p[1] }, new[] { p[0], p[1] - 1 }, new[] { p[0] + 1, p[1] - 1 } };
		int hitsBeforeOpening = 0;
		int[] struckFrom = null;
		for (int i = 0; i < 1500 && !boss.dead; i++)
		{
			struckFrom = (int[])Hero.currentPosIndex.Clone();
			// (Shut in by the boss's summons, he fights his way out.)
			s.Run("press " + (KeyToward(targets) ?? KeyToward(Cells("E")) ?? "UpArrow") + "\nwait 0.2");
			if (i < 8 && boss.hp < boss.maxHp) hitsBeforeOpening++;
			// (The forest bosses' summons are not in the stage's count: the stage ends only with the boss.)
			Assert.False(LocationManager.Instance.currentStage.completed && !boss.dead, "ended by itself after " + i + " presses");
		}
		Assert.Equal(0, hitsBeforeOpening);
		Assert.True(boss.dead);
		// The killing blow leaves the hero where he struck from (the forest bosses then put him two rows below their weak spot).
		Assert.Equal(world == 0 ? new[] { p[0] + 1, p[1] + 2 } : struckFrom, Hero.currentPosIndex);
		s.Run("wait 10");
		Assert.False(ScreenManager.Instance.screenIngame.bossHealthBar.bar.activeSelf);
		CollectAll(s);
		Assert.Same(ScreenManager.Instance.screenItemEarned, ScreenManager.Instance.currentScreen);
		Assert.Equal(new[] { trophy }, HouseEditorManager.Instance.itemsInInventory.Where(i => i.category == DecorationItem.Category.Trophy).Select(i => i.id));
		Assert.True(LocationManager.Instance.currentStage.completed);
		Assert.DoesNotContain("Exception", s.Output);
	}

	// The hero standing by, the hard forest boss's summons fill every cell he throws at; he goes on throwing.
	[Fact]
	public void BossForestHard_ThrowsOnWhenHisSummonsFillTheLandingArea()
	{
		using var s = new Session();
		s.Run(Start);
		Hero.ToggleInvencible();
		Enter(s, 0, 1, true);
		s.Run("wait 480");
		Assert.Empty(Cells("F").Where(c => c[0] >= 1 && c[0] <= 9 && c[1] >= 6 && c[1] <= 11));
		Assert.False(LocationManager.Instance.currentStage.completed);
		Assert.DoesNotContain("Exception", s.Output);
	}

	[Fact]
	public void Pickups_CurrencyCreditedAfterTheCountUpAndSaved()
	{
		using var s = new Session();
		s.Run(Start);
		Hero.ToggleInvencible();
		LocationManager.Instance.LoadSpecificLevel(3);
		s.Run("wait 2");
		// Forest3: the enemies, then the pot, then every coin and the gem lying about; the basic chest is opened from below.
		Assert.Equal(0, Hunt(s));
		for (int i = 0; i < 30 && Cells("DP").Count > 0; i++) s.Run("press " + KeyToward(Cells("DP")) + "\nwait 0.3");
		CollectAll(s);
		GoTo(s, 4, 5);
		s.Run("press UpArrow\nwait 3");
		int coins = SaveManager.Instance.Coins;
		Assert.Equal(5 + 1, SaveManager.Instance.Gems);
		Assert.True(coins >= 1 + 2 + 1 + 2, "coins " + coins);
		Assert.DoesNotContain("Exception", s.Output);
		using var again = s.Restart();
		again.Run("wait 3");
		Assert.Equal(6, SaveManager.Instance.Gems);
		Assert.Equal(coins, SaveManager.Instance.Coins);
	}

	[Fact]
	public void Props_StonesOnBothPlatesSolveThePuzzle()
	{
		using var s = new Session();
		s.Run(Start);
		Hero.ToggleInvencible();
		Enter(s, 0, 0, true);
		Stage stage = LocationManager.Instance.currentStage;
		// ForestHard0: the stone is pushed twice onto the upper plate: one plate pressed is not enough.
		GoTo(s, 5, 2);
		s.Run("press LeftArrow\nwait 0.5\npress LeftArrow\nwait 0.5");
		Assert.Equal("SP1", LocationManager.Instance.GetAboveFloorId(new[] { 2, 2 }));
		Assert.False(stage.alreadySolvedPuzzle);
		// The sliding stone, pushed once, slides until the wall stops it on the lower plate.
		GoTo(s, 5, 4);
		s.Run("press LeftArrow\nwait 2");
		Assert.True(stage.alreadySolvedPuzzle);
		Assert.Equal(0, Hunt(s));
		Assert.True(stage.completed);
		Assert.DoesNotContain("Exception", s.Output);
	}

	[Fact]
	public void TreasureRoom_ChestSpillsTheWorldsTreasureOnce_VasesBreakIntoCoins()
	{
		using var s = new Session();
		s.Run(Start);
		// The treasure room after the toy world's boss.
		LocationManager lm = LocationManager.Instance;
		lm.currentPlayingWorldId = 1;
		lm.StartCoroutine(lm.MoveToTreasureRoom());
		s.Run("wait 6");
		GoTo(s, 3, 3);
		s.Run("press UpArrow\nwait 1");
		CollectAll(s, 100);
		int coins = SaveManager.Instance.Coins, gems = SaveManager.Instance.Gems;
		// World 1: 8 gold, 2 rainbow and 3 silver coins, 3 gems.
		Assert.Equal((8 * 25 + 2 * 500 + 3 * 5, 3 * 5), (coins, gems));
		// Opened, it gives nothing more.
		GoTo(s, 3, 3);
		s.Run("press UpArrow\nwait 1");
		Assert.Equal(0, Cells("IT").Count + LocationManager.Instance.currentLocation.GetComponentsInChildren<ItemDrop>().Count(x => !x.collected && x.gameObject.activeInHierarchy));
		// The two vases: 2 bronze, 2 silver and 1 gold coin each (what finds room to land).
		for (int i = 0; i < 30 && Cells("DP").Count > 0; i++) s.Run("press " + KeyToward(Cells("DP")) + "\nwait 0.3");
		CollectAll(s, 100);
		Assert.Equal(gems, SaveManager.Instance.Gems);
		Assert.InRange(SaveManager.Instance.Coins - coins, 2, 2 * 37);
		Assert.DoesNotContain("Exception", s.Output);
	}

	// The room's exit door of the dungeon, as walking through it leads, until a chest room comes.
	static void ToChestRoom(Session s)
	{
		LocationManager lm = LocationManager.Instance;
		do
		{
			lm.StartCoroutine(lm.MoveToStage(lm.currentStage.doors.First(d => d.stageOrder == Door.StageOrder.Next)));
			s.Run("wait 1");
		} while (!lm.currentLocation.name.StartsWith("DungeonChest"));
	}

	[Fact]
	public void Pickups_HeartHealsToFull_KeyOpensTheRoom_DungeonChestGrantsItsReward()
	{
		using var s = new Session();
		s.Run(Start);
		LocationManager.Instance.LoadSpecificLevel(3);
		s.Run("wait 2");
		// Forest3: hit once by the seed shooter, then the heart at (9, 1): +5, but no more than the full life.
		s.Run("press RightArrow\nwait 0.3\npress RightArrow\nwait 0.3\npress RightArrow\nwait 0.3\npress RightArrow\nwait 5");
		Hero.ToggleInvencible();
		Assert.Equal(1, Hero.HP);
		GoTo(s, 9, 1);
		s.Run("wait 1");
		Assert.Equal(Hero.maxHp, Hero.HP);
		Assert.Equal(Hero.maxHp, FullHearts);

		// Back to town (1 energy), the portal's dungeon tab (a ticket), its first room, then a room with a slime and a key at (5, 1).
		s.Run("call ScreenIngame ButtonMap\nwait 1\ncall ScreenMap ButtonBackToTown\nwait 0.5\ncall ScreenPopup ButtonYes\nwait 3\ncall ScreenIngame ButtonTown\nwait 1\n" +
			"call ScreenWarp ButtonPortal\nwait 4\ncall ScreenWorldSelection ButtonDungeonTab\ncall ScreenWorldSelection ButtonPlayDungeon\nwait 3\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 2");
		LocationManager lm = LocationManager.Instance;
		Stage room = lm.currentStage;
		Assert.Equal(("DungeonLeft", 1), (room.name, room.qtyKeys));
		// The slime dead, the key still lying there: the exit stays shut.
		Assert.Equal(0, Hunt(s));
		GoTo(s, 5, 2);
		s.Run("press RightArrow\nwait 1");
		Assert.Equal(new[] { 5, 2 }, Hero.currentPosIndex);
		Assert.False(room.completed);
		Assert.DoesNotContain(room.doors, d => d.stageOrder == Door.StageOrder.Next && d.open);
		GoTo(s, 5, 1);
		s.Run("wait 1");
		Assert.Equal(0, room.qtyKeys);
		Assert.True(room.completed);
		Assert.All(room.doors.Where(d => d.stageOrder == Door.StageOrder.Next), d => Assert.True(d.open));

		// A chest room (tier 1): its draw is the shirt 28, granted and saved; the same draw again, owned, turns into its coins.
		ToChestRoom(s);
		Assert.Equal(1, DungeonManager.Instance.currentChestRewardLevel);
		DungeonManager.Instance.currentChestReward = DungeonManager.chestRewardsLv1[0];
		OpenChest(s);
		s.Run("call ScreenItemEarned ButtonSkip\nwait 1");
		Assert.True(PlayerEquipmentManager.Instance.IsEquipmentOwned(PlayerEquipment.Category.Shirt, 28));
		Assert.True(lm.currentStage.completed);
		ToChestRoom(s);
		DungeonManager.Instance.currentChestReward = DungeonManager.chestRewardsLv1[0];
		OpenChest(s);
		CollectAll(s);
		// 2 gold and 10 silver coins.
		Assert.Equal((2 * 25 + 10 * 5, 0), (SaveManager.Instance.Coins, SaveManager.Instance.Gems));
		Assert.DoesNotContain("Exception", s.Output);
		using var again = s.Restart();
		again.Run("wait 3");
		Assert.True(PlayerEquipmentManager.Instance.IsEquipmentOwned(PlayerEquipment.Category.Shirt, 28));
		Assert.Equal(100, SaveManager.Instance.Coins);
	}

	[Fact]
	public void Props_PortalsLightUpNearTheHero_TheRedPortalThrowsHimBack()
	{
		using var s = new Session();
		s.Run(Start);
		Hero.ToggleInvencible();
		LocationManager lm = LocationManager.Instance;
		lm.currentPlayingWorldId = 0;
		lm.currentPlayingStageId = lm.stageIdWhenReachCheckpoint = 0;
		lm.StartCoroutine(lm.MoveToCheckpoint(true));
		s.Run("wait 1");
		// Arrived by the checkpoint's portal: it is lit.
		Assert.True(lm.checkpoint.townPortal.currentState);
		lm.playingHardStage = true;
		s.Run("press DownArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 0.4\npress RightArrow\nwait 1.5");
		// ForestHard0: walking into the red portal at (7, 2) he is thrown back and can walk on afterwards.
		Assert.Equal("ForestHard0", lm.currentLocation.name);
		GoTo(s, 6, 2);
		s.Run("press RightArrow\nwait 1.5");
		Assert.Equal(new[] { 6, 2 }, Hero.currentPosIndex);
		Assert.Equal("RP", lm.GetAboveFloorId(new[] { 7, 2 }));
		s.Run("press LeftArrow\nwait 0.5");
		Assert.Equal(new[] { 5, 2 }, Hero.currentPosIndex);
		Assert.DoesNotContain("Exception", s.Output);
	}
}
