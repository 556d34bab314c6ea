// The project's prefabs of grid objects, as the asset folder would hold them: one per game component, named "<tile id>-<name>" as Stage.Load reads them; blank art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Prefabs
{
	static Transform holder;
	static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

	// Tile id by component class, most derived first.
	static readonly (Type type, string id)[] ids = {
		(typeof(Boss), "BO"), (typeof(Enemy), "E"), (typeof(ItemDrop), "IT"), (typeof(Door), "DO"), (typeof(FloorTrap), "FT"),
		(typeof(PuzzleFloor), "PZF"), (typeof(BuildingExit), "BEX"), (typeof(BuildingEntrance), "BE"), (typeof(AnimatedProp), "AP"), (typeof(AnimatedBlock), "AB"),
		(typeof(DestructibleProp), "DP"), (typeof(TreasureChest), "TC"), (typeof(Npc), "NPC"), (typeof(Totem), "TO"),
		(typeof(Stone), "SP1"), (typeof(SlidingStonePuzzle), "SP2"), (typeof(TownPortal), "TP"), (typeof(RedPortal), "RP"),
		(typeof(LargeBlock), "LB"), (typeof(MinecartObject), "MI"), (typeof(InteractableProp), "IP"), (typeof(CheckpointFloor), "CH"),
		(typeof(SpriteDepth), "B") };

	// Prefabs without a game class of their own: name -> tile id (null: not a tile).
	static readonly Dictionary<string, string> blanks = new Dictionary<string, string> {
		{ "PlayerStart", "P" }, { "OreSpawn", "RA" }, { "Seed", null }, { "Spawn", null } };

	/// <summary>
	/// The prefab of that name: a game class ("EnemyBlueSlime"), optionally followed by values of its enum fields
	/// and names of its bool fields set true ("DoorRightNextOpen", "ItemDropCoinSilver", "StoreDeskAccessories"), "Block" (a "B" block), or a blank one (PlayerStart, OreSpawn, Seed, Spawn).
	/// </summary>
	public static GameObject Get(string name)
	{
		if (cache.TryGetValue(name, out GameObject cached) && cached != null) return cached;
		if (holder == null)
		{
			holder = new GameObject("Prefabs").transform;
			holder.gameObject.SetActive(false);
		}
		if (name.Contains(' '))
		{
			// A prefab with fields set as a scene sets them on one placed object ("EnemyBlueSlime path=Right,Left startDelay=1").
			string[] w = name.Split(' ');
			GameObject basic = Get(w[0]), variant = cache[name] = UnityEngine.Object.Instantiate(basic, holder);
			variant.name = basic.name;
			foreach (string[] setting in w.Skip(1).Select(x => x.Split('=')))
				SceneLocations.Set(variant.GetComponents<MonoBehaviour>().First(m => m.GetType().GetField(setting[0]) != null), setting);
			return variant;
		}
		string cls = name == "Block" ? "SpriteDepth" : name;
		while (!blanks.ContainsKey(cls) && Game(cls) == null)
		{
			int cut = Regex.Match(cls, "[A-Z][^A-Z]*$").Index;
			if (cut == 0) throw new ArgumentException("no prefab " + name);
			cls = cls.Substring(0, cut);
		}
		Type type = Game(cls);
		string id = type == null ? blanks[cls] : ids.FirstOrDefault(x => x.type.IsAssignableFrom(type)).id;
		GameObject go = new GameObject(id == null ? name : id + "-" + name);
		go.transform.SetParent(holder, false);
		cache[name] = go;
		if (type == null) return go;
		Component c = go.AddComponent(type);
		foreach (Match word in Regex.Matches(name.Substring(cls == "SpriteDepth" ? name.Length : cls.Length), "[A-Z][^A-Z]*"))
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.FieldType.IsEnum && Enum.IsDefined(f.FieldType, word.Value)) f.SetValue(c, Enum.Parse(f.FieldType, word.Value));
				else if (f.FieldType == typeof(bool) && string.Equals(f.Name, word.Value, StringComparison.OrdinalIgnoreCase)) f.SetValue(c, true);
		// Arrays of art a prefab's inspector holds (sprites, renderers, particles): four blanks each.
		foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
			if (f.GetValue(c) is Array a && a.Length == 0 && f.FieldType.GetElementType().Assembly == typeof(GameObject).Assembly)
			{
				Type t = f.FieldType.GetElementType();
				Array blank = Array.CreateInstance(t, 4);
				for (int i = 0; i < 4; i++)
				{
					GameObject child = new GameObject(f.Name + i);
					child.transform.SetParent(go.transform, false);
					blank.SetValue(t == typeof(Transform) ? child.transform : typeof(Component).IsAssignableFrom(t) ? child.AddComponent(t) : Activator.CreateInstance(t), i);
				}
				f.SetValue(c, blank);
			}
		Wire(c);
		return go;
	}

	public static T Get<T>(string name) where T : Component
	{
		return Get(name).GetComponent<T>();
	}

	static Type Game(string name)
	{
		Type t = typeof(Stage).Assembly.GetType(name);
		return t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract ? t : null;
	}

	// The prefab references a prefab's inspector holds.
	static void Wire(Component c)
	{
		if (c is Boss boss)
		{
			boss.size = new[] { 2, 2 };
			boss.isBoss = true;
			// One hit a step: the forest bosses' six-step tables, the toy bosses' five.
			boss.hp = c is BossForest || c is BossForestHard ? 6 : 5;
		}
		// Enemies' hit points: the kinds that show two hearts have 3, those that show one have 2.
		else if (c is EnemySleepyMushroom || c is EnemyToyMatryoshka || c is EnemyToyRobot) ((Enemy)c).hp = 3;
		else if (c is Enemy e && !(c is EnemyBlueSlime || c is EnemyMole || c is EnemyShooter)) e.hp = 2;
		switch (c)
		{
			case BossForest b:
				b.enemyToSpawn = Get("EnemyShooter").transform;
				b.seedToSpawn = Get("Seed").transform;
				b.floorSpike = Get("FloorSpikeBossForest").transform;
				b.prefabItemTrophy = Get<ItemDrop>("ItemDropTrophy trophyId=1");
				break;
			case BossForestHard b:
				b.enemyToSpawn = Get("EnemyShooter").transform;
				b.seedToSpawn = Get("Seed").transform;
				b.floorSpike = Get("FloorSpikeBossForest").transform;
				b.prefabItemTrophy = Get<ItemDrop>("ItemDropTrophy trophyId=2");
				break;
			case BossToy b:
				b.enemyToSpawn = Get<Enemy>("EnemyToyHopper");
				b.enemyToSpawn2 = Get<Enemy>("EnemyToyRobot");
				b.seedToSpawn = Get("Seed").transform;
				b.floorSpike = Get("FloorSpikeBossForest").transform;
				b.prefabItemTrophy = Get<ItemDrop>("ItemDropTrophy trophyId=3");
				b.projectile = Get<Projectile>("Projectile");
				break;
			case BossToyHard b:
				b.enemyToSpawn = Get<Enemy>("EnemyToyHopper");
				b.enemyToSpawn2 = Get<Enemy>("EnemyToyRobot");
				b.enemyToSpawn3 = Get<Enemy>("EnemyToyMatryoshka");
				b.seedToSpawn = Get("Seed").transform;
				b.floorSpike = Get("FloorSpikeBossForest").transform;
				b.prefabItemTrophy = Get<ItemDrop>("ItemDropTrophy trophyId=4");
				b.projectile = Get<Projectile>("Projectile");
				break;
			case RedPortal r:
				r.animatorBarrier.gameObject.AddComponent<SpriteRenderer>();
				break;
			case FloorSpikeBossForest f:
				// The spike's rise before it hurts, and how long it stays up.
				(f.timeToStartDealDamage, f.timeToStopDealDamage) = (0.3f, 0.3f);
				break;
			case EnemySkeletonShooter e:
				e.prefabProjectile = Get("Projectile").transform;
				break;
			case EnemyToyMatryoshka e:
				e.enemyToSummon = e.enemyToSummon2 = Get<Enemy>("EnemyToyMatryoshkaSmall");
				break;
			case EnemyToyShooter e:
				e.projectilesPrefab = new[] { Get<Projectile>("Projectile"), Get<Projectile>("Projectile") };
				break;
		}
	}
}
