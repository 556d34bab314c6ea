// The workshop part of scene 1: the workshop stage with the tilemaps WorkshopStage reads, its play tiles and the catalogue's object prefabs.
using System.Linq;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public static class SceneWorkshop
{
	/// <summary>
	/// Tilemap names under the stage's group, in this order; both names starting with "Objects" get
	/// the play tileset and "Collider Tiles" the collider tileset (see Stage), so "Workshop
	/// Objects" and the rest get none.
	/// </summary>
	static readonly string[] tilemaps = { "Floor", "Floor Detail", "Props", "Walls", "Walls Top", "Shadows Wall", "Walls Info", "Grid Floor", "Grid Wall",
		"Blocked Area", "Collider Tiles", "Workshop Objects", "Objects Floor", "Objects" };

	// The "Objects" tileset: tile id = WorkshopObject.tileOrBrushId.
	static readonly string[] playTiles = { "PlayerStart", "EnemyRedSlime", "EnemyShooter", "EnemyBlueSlime", "EnemyToyRobot", "EnemyToyCar",
		"Stone", "PuzzleFloor", "Totem", "SpriteDepthTree", "DestructiblePropBush", "SpriteDepthToyBlocks" };

	public static void Build(WorkshopManager workshop, LocationManager locationManager, ScreenManager screens, Transform parent)
	{
		// The stage lists as the scene names them (ButtonRefresh goes by these names); the top list's world dropdown.
		ScreenWorkshop hub = screens.screenWorkshop;
		hub.contentMyStages.name = "My Stages";
		hub.contentNewestStages.name = "Newest Stages";
		hub.contentRecentPlayedStages.name = "Recent Played Stages";
		hub.contentTopStages.name = "Top Stages";
		// The selected index v is dropped; the handler is called with no argument on every change.
		hub.dropdownTopStagesWorlds.onValueChanged.AddListener(v => hub.DropdownTopStagesChanged());
		ScreenWorkshopCreateMode createMode = screens.screenWorkshopCreateMode;
		// The object buttons sit in the scroll lists they pass their drags to.
		createMode.tabsContentParent.SetParent(createMode.scrollRectObjects.transform, false);
		createMode.contentObjectsTerrain.SetParent(createMode.scrollRectObjectsTerrain.transform, false);
		// The holder starts inactive, so the template stage, the tile collider and every "WP-"
		// object under it stay out of play while remaining instantiable.
		Transform prefabs = new GameObject("Workshop prefabs").transform;
		prefabs.gameObject.SetActive(false);
		Tileset objects = new Tileset { Tiles = playTiles.Select(p => new Tile { prefabData = new TilePrefabData { prefab = Prefabs.Get(p) } }).ToList() };
		// Blank tiles make index 56 valid; only tile 56 carries a prefab, the collider object.
		Tileset colliders = new Tileset { Tiles = Enumerable.Range(0, 57).Select(i => new Tile()).ToList() };
		colliders.Tiles[56].prefabData.prefab = Child("Tile Collider", prefabs).AddComponent<WorkshopTileCollider>().gameObject;

		WorkshopStage stage = Stage("WorkshopStage Prefab", prefabs, objects, colliders);
		workshop.workshopStagePrefab = stage;
		// The played location is a separate copy under parent, while WorkshopManager keeps the
		// template; the copy stays hidden until LocationManager switches it on.
		locationManager.workshopStage = Object.Instantiate(stage, parent);
		locationManager.workshopStage.name = "WorkshopStage";
		locationManager.workshopStage.gameObject.SetActive(false);
		workshop.workshopStageParent = locationManager.workshopStage.transform;

		// Each catalogue entry's prefab in create mode, "WP-<name>".
		foreach (WorkshopObject o in workshop.workshopObjectLists.Append(workshop.terrainObjects).SelectMany(l => l.objectList).Append(workshop.playerWorkshopObject))
			o.prefab = Child("WP-" + o.iconSprite.name.Replace("Workshop", ""), prefabs).AddComponent<WorkshopObjectPrefab>();
	}

	static WorkshopStage Stage(string name, Transform parent, Tileset objects, Tileset colliders)
	{
		GameObject go = Child(name, parent);
		// WorkshopStage is added while the object is off, so its Awake waits; even switched back
		// on, the object stays inactive in the hierarchy under the inactive holder.
		go.SetActive(false);
		WorkshopStage stage = go.AddComponent<WorkshopStage>();
		stage.type = Location.Type.WorkshopStageCreate;
		stage.tilemapGroup = Child("Tilemaps", go.transform).AddComponent<TilemapGroup>();
		// Each name becomes a child with an STETilemap; its tileset follows the prefix test, then
		// the exact collider name, otherwise null.
		foreach (string t in tilemaps)
			Child(t, stage.tilemapGroup.transform).AddComponent<STETilemap>().Tileset = t.StartsWith("Objects") ? objects : t == "Collider Tiles" ? colliders : null;
		go.SetActive(true);
		return stage;
	}

	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// With worldPositionStays false, the new object keeps an identity local transform under
		// parent.
		go.transform.SetParent(parent, false);
		return go;
	}
}
