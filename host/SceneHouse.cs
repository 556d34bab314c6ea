// The house part of scene 1: the house building of the town, the four house sizes (rooms with the tilemaps PlayerHouseRoom reads) and the decorations' prefabs.
using System.Linq;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public static class SceneHouse
{
	// Layers: item sprites on the default layer (13 while dragged), the house's tiles, the area that pans the house.
	const int layerHouseTile = 8, layerMoveHouse = 9;

	static readonly string[] tilemaps = { "Blocked Area", "Grid Floor", "Grid Wall", "Floor", "Walls", "Walls Top", "House Tiles" };

	public static void Build(HouseEditorManager editor, Town town, ScreenHouse screen, Transform parent)
	{
		Transform prefabs = Child("House prefabs", parent).transform;
		prefabs.gameObject.SetActive(false);

		// The town's house, behind its entrance at (7, 1): the holder the editor puts the loaded house in (its room becomes the current location).
		GameObject holder = Child("House", parent);
		holder.SetActive(false);
		Stage house = holder.AddComponent<Stage>();
		house.type = Location.Type.PlayerHouse;
		house.alreadyLoaded = true;
		town.buildingEntranceHouse = house;
		town.tilemapGroup.FindTilemapByName("Objects Floor").transform.Find("BE-BuildingEntrance-7x1").GetComponent<BuildingEntrance>().building = house;
		editor.houseParent = holder.transform;
		BoxCollider pan = Child("Move House", holder.transform).AddComponent<BoxCollider>();
		pan.gameObject.layer = layerMoveHouse;
		pan.size = new Vector3(100f, 100f, 0.1f);
		pan.center = new Vector3(0f, 0f, 1f);
		editor.layerMaskMoveItem = new LayerMask { value = 1 };
		editor.layerMaskHouseTile = new LayerMask { value = 1 << layerHouseTile };
		editor.layerMaskMoveHouse = new LayerMask { value = 1 << layerMoveHouse };
		editor.cursorSelectedItem._transform = editor.cursorSelectedItem.transform;

		// The house tiles: floor cells, and wall cells facing into the room.
		Tileset tiles = new Tileset();
		foreach (Extensions.Direction d in new[] { Extensions.Direction.None, Extensions.Direction.Down, Extensions.Direction.Right, Extensions.Direction.Left })
		{
			GameObject tile = Child("HouseTile" + d, prefabs);
			tile.layer = layerHouseTile;
			tile.AddComponent<BoxCollider>();
			tile.AddComponent<HouseTileCollider>().direction = d;
			tiles.Tiles.Add(new Tile { prefabData = new TilePrefabData { prefab = tile } });
		}
		editor.prefabHouses = Enumerable.Range(0, 4).Select(size => House(size, tiles, prefabs)).ToArray();
		PlayerHouseRoom largest = editor.prefabHouses[3].rooms[0];
		house.minCameraPosition = largest.minCameraPosition;
		house.maxCameraPosition = largest.maxCameraPosition;

		// Each decoration's prefab, named "<cell id>-<name>" as its list names it.
		foreach (DecorationItem item in editor.itemLists.SelectMany(l => l.itemList).Where(i => i.type < DecorationItem.Type.Floor))
			item.prefab = Decoration(item, prefabs);

		// The item lists scroll; the test-walk toggle; the visit and upgrade panels each on their own backdrop.
		screen.tabsContentParent.SetParent(screen.scrollRectItems.transform, false);
		screen.subTabsContentParent.SetParent(screen.scrollRectSubItems.transform, false);
		screen.toggleMovePlayer.onValueChanged.AddListener(v => screen.ToggleMovePlayer());
		Transform visit = SceneGame.New("Visit Friends", screen.transform, typeof(RectTransform)).transform;
		screen.contentVisitFriends.SetParent(visit, false);
		screen.contentSearchFriend.SetParent(visit, false);
		screen.contentUpgradeHouse.SetParent(SceneGame.New("Upgrade House", screen.transform, typeof(RectTransform)).transform, false);
	}

	// A house of that size: one room from Resources/Locations/House<size>, with its house tiles.
	static PlayerHouse House(int size, Tileset tiles, Transform prefabs)
	{
		GameObject go = Child("PlayerHouse" + size, prefabs);
		PlayerHouseRoom room = SceneLocations.Make<PlayerHouseRoom>("House" + size, go.transform);
		Transform group = room.tilemapGroup.transform;
		int width = (int)room.tilemapGroup.FindTilemapByName("Objects").MapBounds.size.x;
		foreach (string name in tilemaps)
			Child(name, group).AddComponent<STETilemap>().SetMapBounds(0, -7, width - 1, 0);
		STETilemap houseTiles = room.tilemapGroup.FindTilemapByName("House Tiles");
		houseTiles.Tileset = tiles;
		STETilemap.EditorPlacement = true;
		for (int x = 1; x <= width - 2; x++)
			for (int y = 1; y <= 6; y++)
			{
				bool side = x == 1 || x == width - 2;
				if (y == 1 && side) continue;
				houseTiles.SetTile(x, -y, y == 1 ? 1 : x == 1 ? 2 : x == width - 2 ? 3 : 0);
			}
		STETilemap.EditorPlacement = false;
		room.blockedAreaStartTile = new Vector2Int(1, 1);
		room.blockedAreaEndTile = new Vector2Int(width - 2, 6);
		room.gameObject.SetActive(true);
		PlayerHouse house = go.AddComponent<PlayerHouse>();
		house.rooms = new[] { room };
		return house;
	}

	static DecorationItemPrefab Decoration(DecorationItem item, Transform prefabs)
	{
		string id = item.type == DecorationItem.Type.FurnitureWall ? "WD" : item.type == DecorationItem.Type.Carpet ? "C" : item.category == DecorationItem.Category.Seat ? "PIH" : "HIA";
		GameObject go = Child(id + "-" + item.referemceName, prefabs);
		DecorationItemPrefab prefab = go.AddComponent<DecorationItemPrefab>();
		GameObject sprite = Child("Sprite", go.transform);
		prefab.spritesParent = sprite.transform;
		prefab.spritesRenderer = new[] { sprite.AddComponent<SpriteRenderer>() };
		// The table and the big rug take two cells (facing Left or Right: two wide; the rug two by two).
		if (item.referemceName == "Table" || item.referemceName == "BigRug")
		{
			prefab.moreThanOneTile = true;
			prefab.size = item.referemceName == "Table" ? new Vector2(2, 1) : new Vector2(2, 2);
		}
		// Touched to be moved where its art stands: the upper half of its first row.
		BoxCollider touch = sprite.AddComponent<BoxCollider>();
		touch.size = new Vector3(prefab.size.x, 0.5f, 1f);
		touch.center = new Vector3((prefab.size.x - 1f) / 2f, 0.25f, 0f);
		if (id == "PIH")
		{
			PlatformItemHouse seat = go.AddComponent<PlatformItemHouse>();
			seat.itemPrefab = prefab;
			seat.playerBodyPositionsBasedOnRotation = new[] { new Vector2(-4, 6), new Vector2(4, 6), new Vector2(0, 8), new Vector2(0, 4) };
		}
		return prefab;
	}

	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}
}
