// The locations of scene 1, as the scene holds them: each one built from its layout in Resources/Locations (format: SceneLocations.Make) into the tilemaps Stage.Load reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

/// <summary>
/// Build fills the location manager by calling Make once per location. Templates and Group turn
/// several layouts into stage lists or holders. Particle and Child add bare objects. Make reads
/// each layout text and uses Prefabs.Get for the objects placed on the grid.
/// </summary>
public static class SceneLocations
{
	// Stage templates per world (index = world id), normal and hard.
	static readonly string[][] worlds = { new[] { "Forest0", "Forest1", "Forest2", "Forest3", "ForestBoss" }, new[] { "Toy0", "ToyBoss" }, new[] { "Cave0" } };
	/// <summary>
	/// Each row's index is the world id, as in worlds. Templates turns index w into
	/// (LocationManager.World)(w + 2), so the Toy row, index 1, becomes World 3. "Cave0" is listed
	/// in both tables, so it is built twice, once as a normal template and once as a hard one.
	/// </summary>
	static readonly string[][] worldsHard = { new[] { "ForestHard0", "ForestBossHard" }, new[] { "ToyBossHard" }, new[] { "Cave0" } };
	/// <summary>
	/// These are tile ids, the part of a prefab's name before the first '-'. Prefabs with these ids
	/// go on the "Objects Floor" tilemap and all others on "Objects". For example,
	/// "DO-DoorRightNextOpen" goes on the floor.
	/// </summary>
	static readonly string[] floorIds = { "DO", "FT", "PZF", "BE", "BEX" };

	public static void Build(LocationManager locationManager, Transform parent)
	{
		// The holder is inactive, so the templates under it stay out of the running scene even
		// when they are themselves active.
		Transform templates = new GameObject("Stage templates").transform;
		templates.SetParent(parent, false);
		templates.gameObject.SetActive(false);
		locationManager.stagesParent = new GameObject("Stages").transform;
		locationManager.stagesParent.SetParent(parent, false);

		// Make returns the location inactive, and nothing here activates these.
		locationManager.checkpoint = Make<Checkpoint>("Checkpoint", parent);
		locationManager.treasureRoom = Make<TreasureRoom>("TreasureRoom", parent);
		Town town = locationManager.town = Make<Town>("Town", parent);
		town.buildingEntranceClothesStore = Make<Store>("StoreClothes", parent);
		town.buildingEntranceAccessories = Make<Store>("StoreAccessories", parent);
		town.npcTimeAttack = town.GetComponentInChildren<NpcTimeAttack>(true);
		town.npcWorkshop = town.GetComponentInChildren<NpcWorkshop>(true);
		// This takes the first object whose name starts with "BE-" among the town tilemaps'
		// descendants, in hierarchy order.
		town.clothesStore = town.tilemapGroup.GetComponentsInChildren<Transform>(true).First(t => t.name.StartsWith("BE-"));
		// The minecart minigame; its cart, and the ores and time pickups it drops.
		MinigameMinecart minecart = Make<MinigameMinecart>("MinigameMinecart", parent);
		// The layout's "Objects" tilemap is created by Make, so this lookup always finds it.
		minecart.tilemapObjectsFloor = minecart.tilemapGroup.FindTilemapByName("Objects");
		Child<Minecart>("Minecart", minecart.transform);
		(minecart.oreBronze, minecart.oreSilver, minecart.oreGold, minecart.oreCrystal) = (Prefabs.Get("ItemDropOreBronze").transform, Prefabs.Get("ItemDropOreSilver").transform, Prefabs.Get("ItemDropOreGold").transform, Prefabs.Get("ItemDropOreCrystal").transform);
		minecart.timeExtend = Prefabs.Get("ItemDropTimeExtend").transform;
		// The town's entrances, left to right: the clothes store, the accessories store, the house (SceneHouse), the minecart minigame.
		Transform entrances = town.tilemapGroup.FindTilemapByName("Objects Floor").transform;
		// These names must match building entrances in the Town layout at those cells. If one is
		// missing, Find returns null and GetComponent throws.
		entrances.Find("BE-BuildingEntrance-1x1").GetComponent<BuildingEntrance>().building = town.buildingEntranceClothesStore;
		entrances.Find("BE-BuildingEntrance-4x1").GetComponent<BuildingEntrance>().building = town.buildingEntranceAccessories;
		entrances.Find("BE-BuildingEntrance-9x1").GetComponent<BuildingEntrance>().building = minecart;

		// The result is one array per world, in the order of the worlds table, with each stage's
		// id equal to its place in the array.
		locationManager.worldStages = worlds.Select((names, w) => Templates(names, w, templates)).ToList();
		locationManager.worldStagesHard = worldsHard.Select((names, w) => Templates(names, w, templates)).ToList();

		// The intro cutscene of world 0's second stage, on that stage's red portal and dead tree (its triggers fit the stage's width).
		Stage intro = locationManager.worldStages[0][1];
		// The cutscene is parented to worldStages[0][1], the "Forest1" template. It takes the red
		// portal and dead tree from that stage, including inactive ones.
		IntroCutscene cutscene = Child<IntroCutscene>("IntroCutscene", intro.transform);
		cutscene.redPortal = intro.GetComponentInChildren<RedPortal>(true);
		cutscene.deadTree = intro.GetComponentInChildren<DeadTree>(true);
		cutscene.deadTree.introCutscene = cutscene;
		cutscene.prefabBlueSlime = Prefabs.Get("EnemyBlueSlime");
		cutscene.prefabRedSlime = Prefabs.Get("EnemyRedSlime");
		cutscene.positionXToTriggerAnimation1 = 3;
		cutscene.positionXToTriggerAnimation2 = 6;
		Extensions.Direction L = Extensions.Direction.Left, R = Extensions.Direction.Right, D = Extensions.Direction.Down;
		(cutscene.pathEnemy1, cutscene.pathEnemy2, cutscene.pathEnemy3) = (new[] { L, L }, new[] { D, D }, new[] { R, R });
		(cutscene.secondPathEnemy1, cutscene.secondPathEnemy2, cutscene.secondPathEnemy3) = (new[] { L, R }, new[] { R, L }, new[] { R, L });

		// The dungeon's rooms (first rooms, one difficulty group; chest rooms Down, Down, Left, Left; end rooms Down, Left) and the time attack's stages.
		DungeonManager dungeon = DungeonManager.Instance;
		dungeon.parentsStages = new[] { Group("Dungeon first rooms", templates, "DungeonFirst"), Group("Dungeon rooms", templates, "DungeonLeft", "DungeonDown") };
		Stage chestDown = Make<Stage>("DungeonChestDown", templates), chestLeft = Make<Stage>("DungeonChestLeft", templates);
		// The same two stage objects are each referenced twice in this array.
		dungeon.chestRooms = new[] { chestDown, chestDown, chestLeft, chestLeft };
		dungeon.endDungeonRooms = new[] { Make<Stage>("DungeonEndDown", templates), Make<Stage>("DungeonEndLeft", templates) };
		// Make leaves these inactive. Templates and Group activate their own stages, but these
		// rooms are activated here by hand.
		foreach (Stage room in dungeon.chestRooms.Concat(dungeon.endDungeonRooms)) room.gameObject.SetActive(true);
		TimeAttackManager.Instance.timeAttackStagesSequences = new[] { Group("Time attack 1", templates, "TimeAttack0", "TimeAttack1") };

		locationManager.spawnPrefab = Prefabs.Get("Spawn").transform;
		locationManager.projectileShooter = Prefabs.Get("Projectile").transform;
		locationManager.particleWall = Particle("ParticleWall", parent);
		locationManager.particleCut = Particle("ParticleCut", parent);
		locationManager.particleAttack = Particle("ParticleAttack", parent);
		// Camera backgrounds of the Forest, Toy and Cave worlds, and of the workshop's test room.
		locationManager.colorsWorldsBackground = new[] { new Color(0.36f, 0.6f, 0.3f), new Color(0.55f, 0.45f, 0.7f), new Color(0.25f, 0.22f, 0.3f) };
		locationManager.colorBackgroundTestRoom = new Color(0.3f, 0.3f, 0.35f);
	}

	static Stage[] Templates(string[] names, int world, Transform templates)
	{
		return names.Select((name, i) =>
		{
			Stage stage = Make<Stage>(name, templates);
			stage.id = i;
			// The world is offset by 2 from the table index, as shown above worldsHard.
			stage.world = (LocationManager.World)(world + 2);
			stage.gameObject.SetActive(true);
			return stage;
		}).ToArray();
	}

	// A holder of stage templates (active, under the inactive templates holder).
	static Transform Group(string name, Transform templates, params string[] layouts)
	{
		// The group itself stays active. Its parent, the inactive templates holder, keeps it out
		// of the scene.
		Transform group = new GameObject(name).transform;
		group.SetParent(templates, false);
		foreach (string layout in layouts) Make<Stage>(layout, group).gameObject.SetActive(true);
		return group;
	}

	static ParticleSystem Particle(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<ParticleSystem>();
	}

	/// <summary>
	/// An inactive location of that class from Resources/Locations/&lt;layout&gt;: "@ field=value" lines set its fields,
	/// "key = Prefab [field=value …]" lines name the prefabs of the grid's keys (with the fields a scene sets on them, arrays comma-separated), every other line is a row of the grid.
	/// </summary>
	public static T Make<T>(string layout, Transform parent) where T : Location
	{
		// The object is deactivated before the component is added. This delays Unity's Awake and
		// OnEnable on the location until the caller activates it, by which time its fields and
		// tilemaps are filled.
		GameObject go = new GameObject(layout);
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		T location = go.AddComponent<T>();
		// "P" means PlayerStart unless a key line in the layout redefines it.
		Dictionary<string, string> keys = new Dictionary<string, string> { { "P", "PlayerStart" } };
		List<string[]> rows = new List<string[]>();
		foreach (string line in Resources.Load<TextAsset>("Locations/" + layout).text.Split('\n'))
		{
			// '\r' is a separator so that layouts with CRLF line endings don't leave it on the
			// last word. Lines starting with '#' are comments.
			string[] w = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			// A key line needs at least three words, so "E = EnemyBlueSlime startDelay=1" maps E
			// to "EnemyBlueSlime startDelay=1", which Prefabs.Get builds as a variant.
			if (w[0] == "@") foreach (string setting in w.Skip(1)) Set(location, setting.Split('='));
			else if (w.Length >= 3 && w[1] == "=") keys[w[0]] = string.Join(" ", w.Skip(2));
			else rows.Add(w);
		}

		// A TilemapGroup is created only when the component doesn't already hold one.
		if (location.tilemapGroup == null) location.tilemapGroup = Child<TilemapGroup>("Tilemaps", go.transform);
		STETilemap above = Child<STETilemap>("Objects", location.tilemapGroup.transform);
		STETilemap floor = Child<STETilemap>("Objects Floor", location.tilemapGroup.transform);
		STETilemap walls = Child<STETilemap>("Walls Info", location.tilemapGroup.transform);
		// Both object tilemaps share one Tileset, so a tile id found or added below means the same
		// prefab on either map.
		above.Tileset = floor.Tileset = new Tileset();
		walls.Tileset = null;

		// The width is the longest row, so rows may be ragged. A layout with no grid rows makes
		// Max throw.
		int height = rows.Count, width = rows.Max(r => r.Length);
		STETilemap.EditorPlacement = true;
		for (int y = 0; y < height; y++)
			for (int x = 0; x < rows[y].Length; x++)
				foreach (string part in rows[y][x].Split('+'))
				{
					// Walls Info gets tile id 13 for "W" and 14 for "IW". Grid row y goes to tile
					// row -y, so the grid grows downward from 0.
					if (part == "W" || part == "IW") walls.SetTile(x, -y, part == "W" ? 13 : 14);
					if (part == "." || part == "W" || part == "IW") continue;
					// A part that is not a key is used directly as a prefab name.
					GameObject prefab = Prefabs.Get(keys.TryGetValue(part, out string name) ? name : part);
					List<Tile> tiles = above.Tileset.Tiles;
					// Tiles are shared per prefab. The first "E" cell adds a tile with id Count-1,
					// for example 0, and later "E" cells find and reuse 0.
					int tileId = tiles.FindIndex(t => t.prefabData.prefab == prefab);
					if (tileId < 0) tiles.Add(new Tile { prefabData = new TilePrefabData { prefab = prefab } });
					(floorIds.Contains(prefab.name.Split('-')[0]) ? floor : above).SetTile(x, -y, tileId < 0 ? tiles.Count - 1 : tileId);
				}
		STETilemap.EditorPlacement = false;
		// For a layout 10 wide and 8 tall, the bounds run from (0, -7) to (9, 0).
		foreach (STETilemap tilemap in new[] { above, floor, walls }) tilemap.SetMapBounds(0, 1 - height, width - 1, 0);
		// With that same 10 by 8 layout, the camera range is (0.5, -6.5) to (9.5, -0.5), which is
		// half a cell in from each edge.
		location.minCameraPosition = new Vector2(0.5f, 1.5f - height);
		location.maxCameraPosition = new Vector2(width - 0.5f, -0.5f);
		return location;
	}

	static T Child<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	public static void Set(object target, string[] setting)
	{
		// Only public instance fields are found. An unknown name leaves f null, and the next line
		// throws.
		FieldInfo f = target.GetType().GetField(setting[0]);
		f.SetValue(target, Parse(f.FieldType, setting[1]));
	}

	static object Parse(Type t, string value)
	{
		// Scalars are parsed as case-sensitive enum names or with invariant-culture conversion.
		// Arrays split on commas and parse each item, so "path=Right,Left" gives a two-element
		// array.
		if (!t.IsArray) return t.IsEnum ? Enum.Parse(t, value) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		string[] items = value.Split(',');
		Array a = Array.CreateInstance(t.GetElementType(), items.Length);
		for (int i = 0; i < items.Length; i++) a.SetValue(Parse(t.GetElementType(), items[i]), i);
		return a;
	}
}
