/*
 * Manages one room of the player's house as a grid of TileInfo cells built from named tilemap
 * layers, and lets house editing check, place and remove decoration items on that grid. Load must
 * run first: it looks up the tilemaps, builds tilesInfo and houseTilesCollider indexed [row,
 * column], and wires up the spawn point, exit, triggers and room changers it finds in the object
 * layers. Placement code passes posIndex arrays as [column, row], swaps them when indexing the
 * grid, and maps them to tilemap cells at (column, -row). PositionAddItemConflicts, AddItem and
 * RemoveItem walk the same footprint, so every cell of an item points at its transform until it is
 * removed, and UpdateBlockedArea paints an overlay from those same ids. ChangeFloor and ChangeWall
 * restyle the room's tilemaps and record the chosen items.
 */
using UnityEngine;

using System.Collections.Generic;
using CreativeSpore.SuperTilemapEditor;
using DG.Tweening;
public class PlayerHouseRoom : Location
{	
	/// <summary>
	/// Set by Load from the BEX object in the floor-objects layer; if a room held more than one,
	/// the last one scanned would win.
	/// </summary>
	public BuildingExit buildingExit;
	
	/// <summary>
	/// These tilemaps are looked up by name in Load; the blocked-area map is painted by
	/// UpdateBlockedArea and shown or hidden through its tint by SetBlockedAreaState.
	/// </summary>
	private STETilemap tilemapBlockedArea;
	private STETilemap tilemapGridFloor;
	private STETilemap tilemapGridWall;

	private STETilemap tilemapFloor;
	private STETilemap tilemapWalls;
	private STETilemap tilemapWallsTop;

	/// <summary>
	/// Faded by SetActiveEditRoom: held at 0.7 alpha while the room is not being edited, and
	/// disabled once it has faded out.
	/// </summary>
	public SpriteRenderer spriteRoomInactive;

	public STETilemap tileMapHouseTiles;

	/// <summary>
	/// Rebuilt on every Load from the HRC objects and searched by FindTargetHouseRoomChanger.
	/// </summary>
	public List<HouseRoomChanger> houseRoomChangers;

	/// <summary>
	/// Last items passed to ChangeWall and ChangeFloor; a null argument leaves them unchanged.
	/// </summary>
	public DecorationItem currentWall;
	public DecorationItem currentFloor;

	/// <summary>
	/// Cleared at the start of Load and sampled by GetRandomEmptyFloor.
	/// </summary>
	public List<int[]> emptyFloors = new List<int[]>();
	
	[HideInInspector]
	public HouseTileCollider[,] houseTilesCollider;

	/// <summary>
	/// Inclusive corners, as (column, row), of the rectangle UpdateBlockedArea repaints; if start
	/// exceeds end on either axis, nothing is painted.
	/// </summary>
	public Vector2Int blockedAreaStartTile;
	public Vector2Int blockedAreaEndTile;
	/// <summary>
	/// True while the overlay is visible; it stops SetBlockedAreaState from recomputing the overlay
	/// on repeated calls.
	/// </summary>
	bool blockedAreaEnabled;

	public List<DecorationItemPrefab> addedItems;

	public override void Load()
	{
		houseRoomChangers = new List<HouseRoomChanger>();

		emptyFloors.Clear();

		tilemapObjectsAbove = tilemapGroup.FindTilemapByName("Objects");
		tilemapObjectsFloor = tilemapGroup.FindTilemapByName("Objects Floor");

		tilemapBlockedArea = tilemapGroup.FindTilemapByName("Blocked Area");

		tilemapGridFloor = tilemapGroup.FindTilemapByName("Grid Floor");
		tilemapGridWall = tilemapGroup.FindTilemapByName("Grid Wall");

		tilemapFloor = tilemapGroup.FindTilemapByName("Floor");
		tilemapWalls = tilemapGroup.FindTilemapByName("Walls");
		tilemapWallsTop = tilemapGroup.FindTilemapByName("Walls Top");

		tileMapHouseTiles = tilemapGroup.FindTilemapByName("House Tiles");

		STETilemap tilemapInfo = tilemapGroup.FindTilemapByName("Walls Info");

		// Both grids are sized from the Objects layer's bounds, so every other layer is read over
		// the same row and column range.
		tilesInfo = new TileInfo[(int)tilemapObjectsAbove.MapBounds.size.y, (int)tilemapObjectsAbove.MapBounds.size.x];
		houseTilesCollider = new HouseTileCollider[(int)tilemapObjectsAbove.MapBounds.size.y, (int)tilemapObjectsAbove.MapBounds.size.x];

		for (int i = 0; i < (int)tilemapObjectsAbove.MapBounds.size.y; i++)
		{
			for (int j = 0; j < (int)tilemapObjectsAbove.MapBounds.size.x; j++)
			{
				// Row i is read at tilemap y = -i, so rows run downward from the top of the map.
				Tile tileAbove = tilemapObjectsAbove.GetTile(j, -i);
				Tile tileObjectsFloor = tilemapObjectsFloor.GetTile(j, -i);

				Tile tileTiles = tileMapHouseTiles.GetTile(j, -i);

				// Cells start as plain floor; the null check keeps data that a BE object in the
				// left neighbour has already written into this cell.
				if (tilesInfo[i, j] == null)
				{
					tilesInfo[i, j] = new TileInfo("F");
				}

				// uint.MaxValue means Walls Info has no tile here. Tile 14 turns the cell into IW
				// and tile 13 into W; any other id leaves it as floor.
				if (tilemapInfo.GetTileData(j, -i) != uint.MaxValue)
				{
					uint info = tilemapInfo.GetTileData(j, -i);

					TileData td = new TileData(info);

					switch (td.tileId)
					{
						case 14:
							tilesInfo[i, j].aboveFloorTile = new TileInfo.Data("IW");
							break;
						case 13:
							tilesInfo[i, j].aboveFloorTile = new TileInfo.Data("W");
							break;
					}
				}

				if (tileTiles != null)
				{
					// House tile instances are named prefab-columnxrow; the collider is taken from
					// that child and given its [column, row].
					houseTilesCollider[i, j] = tileMapHouseTiles.transform.Find(string.Format("{0}-{1}x{2}", tileTiles.prefabData.prefab.name, j, i)).GetComponent<HouseTileCollider>();
					houseTilesCollider[i, j].posIndex = new int[] { j, i };
				}

				if (tileAbove != null)
				{
					// The object kind is the prefab name up to the first dash.
					string type = tileAbove.prefabData.prefab.name.Split('-')[0];

					switch (type)
					{
						// P marks the player's start: the marker is hidden and the player is
						// placed at its local position and cell.
						case "P":
							Transform propToDestroy = tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", tileAbove.prefabData.prefab.name, j, i));
							propToDestroy.gameObject.SetActive(false);
							GameManager.Instance.player.SetPosition(propToDestroy.localPosition, new int[] { j, i });
							break;
						case "B":
							SetAboveTile(type, tileAbove, j, i);
							tilesInfo[i, j].aboveFloorTile.transform.GetComponent<SpriteDepth>().SetDepth(i, 0);
							break;
						case "AB":
							SetAboveTile(type, tileAbove, j, i);
							AnimatedBlock ab = tilesInfo[i, j].aboveFloorTile.transform.GetComponent<AnimatedBlock>();
							ab.indexPosition = new int[] { j, i };
							break;
						case "AP":
							SetAnimatedProp(type, tileAbove, j, i);
							AnimatedProp ap = tilesInfo[i, j].animatedProps.transform.GetComponent<AnimatedProp>();
							ap.Set(new int[] { j, i });
							break;
						case "DP":
							SetAboveTile(type, tileAbove, j, i);

							DestructibleProp destroytlbePropController = tilesInfo[i, j].aboveFloorTile.transform.GetComponent<DestructibleProp>();
							destroytlbePropController.currentPosIndex = new int[] { j, i };

							break;
					}
				}

				if (tileObjectsFloor != null)
				{
					string type = tileObjectsFloor.prefabData.prefab.name.Split('-')[0];

					switch (type)
					{
						// BE spans two columns. The cell to the right becomes floor with id BE,
						// replacing anything already there, and j + 1 must exist, so BE cannot sit
						// in the last column.
						case "BE":
							SetTile(type, tileObjectsFloor, j, i);
							tilesInfo[i, j + 1] = new TileInfo("F");
							tilesInfo[i, j + 1].floorTile.id = type;

							tilesInfo[i, j].floorTile.transform.GetComponent<SpriteDepth>().SetDepth(i, 0);
							break;

						// Exits, floor triggers and room changers are given their cell and then
						// hidden.
						case "BEX":
							SetTile(type, tileObjectsFloor, j, i);
							buildingExit = tilesInfo[i, j].floorTile.transform.GetComponent<BuildingExit>();
							buildingExit.currentPosIndex = new int[] { j, i };
							tilesInfo[i, j].floorTile.transform.gameObject.SetActive(false);
							break;

						case "FTR":
							SetTile(type, tileObjectsFloor, j, i);
							FloorTrigger floorTriggerController = tilesInfo[i, j].floorTile.transform.GetComponent<FloorTrigger>();
							floorTriggerController.currentPosIndex = new int[] { j, i };
							tilesInfo[i, j].floorTile.transform.gameObject.SetActive(false);
							break;
						case "HRC":
							SetTile(type, tileObjectsFloor, j, i);
							HouseRoomChanger houseRoomChanger = tilesInfo[i, j].floorTile.transform.GetComponent<HouseRoomChanger>();
							houseRoomChanger.currentPosIndex = new int[] { j, i };
							tilesInfo[i, j].floorTile.transform.gameObject.SetActive(false);
							houseRoomChangers.Add(houseRoomChanger);
							break;
					}
				}
			}
		}

		// Walls Info only feeds the scan above, so it is hidden once it has been read.
		tilemapGroup.FindTilemapByName("Walls Info").gameObject.SetActive(false);

		alreadyLoaded = true;
	}

	#region  Block Area
	public void UpdateBlockedArea(DecorationItem.Type itemType)
	{
		for (int i = blockedAreaStartTile.y; i <= blockedAreaEndTile.y; i++)
		{
			for (int j = blockedAreaStartTile.x; j <= blockedAreaEndTile.x; j++)
			{
				if (itemType == DecorationItem.Type.FurnitureFloor)
				{
					// For floor furniture a cell counts as occupied when an object or the player
					// stands on it; WD objects are the exception and leave the cell free.
					if (tilesInfo[i, j].aboveFloorTile.transform != null || LocationManager.Instance.IsPlayer(new int[] { j, i }))
					{
						if (tilesInfo[i, j].aboveFloorTile.id != "WD")
						{
							// Every cell in the rectangle is rewritten on each call, so no marks
							// from a previous item type survive.
							tilemapBlockedArea.SetTile(j, -i, 0, 1);
						}
						else
						{
							tilemapBlockedArea.SetTile(j, -i, 8);
						}
					}
					else
					{
						tilemapBlockedArea.SetTile(j, -i, 8);
					}
				}
				else if (itemType == DecorationItem.Type.Carpet)
				{
					// Carpets are blocked only by another floor object; furniture standing above
					// does not matter.
					if (tilesInfo[i, j].floorTile.transform != null)
					{
						tilemapBlockedArea.SetTile(j, -i, 0, 1);
					}	
					else
					{
						tilemapBlockedArea.SetTile(j, -i, 8);
					}
				}
				else if (itemType == DecorationItem.Type.FurnitureWall)
				{
					// Wall furniture is free only on plain W cells, so floor cells and IW cells
					// are both blocked.
					if (tilesInfo[i, j].aboveFloorTile.id != "W")
					{
						tilemapBlockedArea.SetTile(j, -i, 0, 1);
					}	
					else
					{
						tilemapBlockedArea.SetTile(j, -i, 8);
					}
						
				}
			}
		}

		// The tilemap is rebuilt so the newly painted tiles show.
		tilemapBlockedArea.UpdateMesh();
		tilemapBlockedArea.Refresh();
	}

	public void SetBlockedAreaState(bool state, DecorationItem.Type type = DecorationItem.Type.FurnitureFloor)
	{
		// Wall items show the wall grid and every other type shows the floor grid; with state
		// false, both grids are hidden.
		tilemapGridFloor.gameObject.SetActive(type == DecorationItem.Type.FurnitureWall ? false : state);
		tilemapGridWall.gameObject.SetActive(type == DecorationItem.Type.FurnitureWall ? state : false);

		// The overlay is computed only when it switches on; a second call with true, even with
		// another type, keeps the existing paint.
		if (state && !blockedAreaEnabled)
		{
			UpdateBlockedArea(type);
			tilemapBlockedArea.TintColor = Color.white;
			blockedAreaEnabled = true;
		}
		else if (!state && blockedAreaEnabled)
		{
			// The overlay is hidden with a zero-alpha tint, which leaves its tiles in place.
			tilemapBlockedArea.TintColor = new Color(1, 1, 1, 0);
			blockedAreaEnabled = false;
		}
	}

	#endregion

	#region  Item Adding
	/// <summary>
	/// posIndex is [column, row]. A single-tile item needs its layer's id to be W for wall
	/// furniture, or F otherwise; any other item type leaves the id empty and so always conflicts.
	/// </summary>
	public bool PositionAddItemConflicts(int[] posIndex, DecorationItemPrefab itemPrefab)
	{
		bool conflicts = false;

		if (!itemPrefab.moreThanOneTile)
		{
			string idToCheck = string.Empty;

			if (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor
				|| itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
			{
				idToCheck = tilesInfo[posIndex[1], posIndex[0]].aboveFloorTile.id;
			}
			else if (itemPrefab.decorationItem.type == DecorationItem.Type.Carpet)
			{
				idToCheck = tilesInfo[posIndex[1], posIndex[0]].floorTile.id;
			}

			if (idToCheck != (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall ? "W" : "F"))
			{
				conflicts = true;
			}
		}
		else
		{
			// A multi-tile footprint runs right from posIndex[0] for |CustomSize.x| columns and up
			// from posIndex[1] for |CustomSize.y| rows. For posIndex [3, 5] and size 2x2 it checks
			// cells (3,5), (3,4), (4,5) and (4,4). Every footprint cell must lie inside the grid.
			for (int i = 0; i < Mathf.Abs(itemPrefab.CustomSize.x); i++)
			{
				for (int j = 0; j < Mathf.Abs(itemPrefab.CustomSize.y); j++)
				{
					int qtyX = i;
					int qtyY = j;

					string idToCheck = string.Empty;

					if (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor
						|| itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
					{
						idToCheck = tilesInfo[posIndex[1] - qtyY, posIndex[0] + qtyX].aboveFloorTile.id;
					}
					else if (itemPrefab.decorationItem.type == DecorationItem.Type.Carpet)
					{
						idToCheck = tilesInfo[posIndex[1] - qtyY, posIndex[0] + qtyX].floorTile.id;
					}

					if (idToCheck != (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall ? "W" : "F"))
					{
						conflicts = true;
						// The break leaves only the inner loop; later columns are still checked,
						// but the result stays true.
						break;
					}
				}
			}
		}

		return conflicts;
	}

	/// <summary>
	/// Does no conflict check of its own: each footprint cell, the same footprint
	/// PositionAddItemConflicts walks, is overwritten with the item's type id and transform.
	/// </summary>
	public void AddItem(int[] posIndex, DecorationItemPrefab itemPrefab, Vector3 dropPosition)
	{
		// The item becomes a child of the Objects layer and slides to dropPosition over 0.1 s;
		// RemoveItem later finds its footprint from the item's currentPosIndex.
		itemPrefab.transform.parent = tilemapObjectsAbove.transform;
		itemPrefab.transform.DOLocalMove(dropPosition, 0.1f);
		itemPrefab.Set(posIndex.ToVector2Int(), itemPrefab.decorationItem);

		itemPrefab.transform.SetScale(1);

		// The id stored in the cells is the prefab name up to the first dash, the same rule Load
		// uses.
		string[] splitName = itemPrefab.decorationItem.prefab.name.Split('-');
		string newType = splitName[0];

		if (!itemPrefab.moreThanOneTile)
		{
			if (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor || itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
			{
				tilesInfo[posIndex[1], posIndex[0]].aboveFloorTile = new TileInfo.Data(newType, itemPrefab.transform);
			}
			else if (itemPrefab.decorationItem.type == DecorationItem.Type.Carpet)
			{
				tilesInfo[posIndex[1], posIndex[0]].floorTile = new TileInfo.Data(newType, itemPrefab.transform);
			}
		}
		else
		{
			// Each footprint cell gets its own Data pointing at the same transform, which lets
			// RemoveItem tell this item's cells apart from others.
			for (int i = 0; i < Mathf.Abs(itemPrefab.CustomSize.x); i++)
			{
				for (int j = 0; j < Mathf.Abs(itemPrefab.CustomSize.y); j++)
				{
					int qtyX = i;
					int qtyY = j;
					if (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor || itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
					{
						tilesInfo[posIndex[1] - qtyY, posIndex[0] + qtyX].aboveFloorTile = new TileInfo.Data(newType, itemPrefab.transform);
					}
					else if (itemPrefab.decorationItem.type == DecorationItem.Type.Carpet)
					{
						tilesInfo[posIndex[1] - qtyY, posIndex[0] + qtyX].floorTile = new TileInfo.Data(newType, itemPrefab.transform);
					}
				}
			}
		}

		addedItems.Add(itemPrefab);
	}
	#endregion

	#region  Item Removing
	/// <summary>
	/// Picks the item at posIndex, preferring the above-floor object over the floor one unless
	/// explicitItemToRemove is given. It then destroys the item through LocationManager, unless
	/// dontDestroyItem is set, and frees its cells. Cells are freed around the item's own
	/// currentPosIndex rather than posIndex, so naming any cell of a large item clears all of it.
	/// </summary>
	public void RemoveItem(int[] posIndex, bool dontDestroyItem = false, DecorationItemPrefab explicitItemToRemove = null)
	{
		// Returns early when both layers at posIndex are empty, even if an explicit item was
		// passed.
		if (LocationManager.Instance.AboveFloorIsEmpty(posIndex) && LocationManager.Instance.FloorIsEmpty(posIndex))
			return;

		DecorationItemPrefab itemToDestroy;

		if (explicitItemToRemove != null)
		{
			itemToDestroy = explicitItemToRemove;
		}
		else
		{
			if (!LocationManager.Instance.AboveFloorIsEmpty(posIndex))
			{
				itemToDestroy = LocationManager.Instance.GetAboveFloorTransform(posIndex).GetComponent<DecorationItemPrefab>();
			}
			else
			{
				itemToDestroy = LocationManager.Instance.GetFloorTransform(posIndex).GetComponent<DecorationItemPrefab>();
			}
		}

		// With dontDestroyItem the object survives, while its cells are still freed and it is
		// still removed from addedItems.
		if (!dontDestroyItem)
		{
			HouseEditorManager.Instance.RemoveSelection();

			if (itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureFloor || itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureWall)
			{
				LocationManager.Instance.DestroyAboveFloorObject(itemToDestroy.currentPosIndex.ToIntArray());
			}
			else if (itemToDestroy.decorationItem.type == DecorationItem.Type.Carpet)
			{
				LocationManager.Instance.DestroyFloorObject(itemToDestroy.currentPosIndex.ToIntArray());
			}
		}

		// Single-tile wall furniture restores W; the other types restore F.
		if (!itemToDestroy.moreThanOneTile)
		{
			if (itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureFloor)
			{
				tilesInfo[itemToDestroy.currentPosIndex.y, itemToDestroy.currentPosIndex.x].aboveFloorTile = new TileInfo.Data("F");
			}
			else if (itemToDestroy.decorationItem.type == DecorationItem.Type.Carpet)
			{
				tilesInfo[itemToDestroy.currentPosIndex.y, itemToDestroy.currentPosIndex.x].floorTile = new TileInfo.Data("F");
			}
			else if (itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureWall)
			{
				tilesInfo[itemToDestroy.currentPosIndex.y, itemToDestroy.currentPosIndex.x].aboveFloorTile = new TileInfo.Data("W");
			}
		}
		else
		{
			for (int i = 0; i < Mathf.Abs(itemToDestroy.CustomSize.x); i++)
			{
				for (int j = 0; j < Mathf.Abs(itemToDestroy.CustomSize.y); j++)
				{
					int qtyX = i;
					int qtyY = j;
					if (itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureFloor || itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureWall)
					{
						// Without an explicit item every footprint cell is reset. With one, only
						// cells still pointing at its transform are reset, so a cell that another
						// item has since taken keeps that item.
						if (explicitItemToRemove == null)
						{
							tilesInfo[itemToDestroy.currentPosIndex.y - qtyY, itemToDestroy.currentPosIndex.x + qtyX].aboveFloorTile = new TileInfo.Data(itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureWall ? "W" : "F");
						}	
						else if (tilesInfo[itemToDestroy.currentPosIndex.y - qtyY, itemToDestroy.currentPosIndex.x + qtyX].aboveFloorTile.transform == explicitItemToRemove.transform)
						{
							tilesInfo[itemToDestroy.currentPosIndex.y - qtyY, itemToDestroy.currentPosIndex.x + qtyX].aboveFloorTile = new TileInfo.Data(itemToDestroy.decorationItem.type == DecorationItem.Type.FurnitureWall ? "W" : "F");
						}
					}
					else if (itemToDestroy.decorationItem.type == DecorationItem.Type.Carpet)
					{
						if (explicitItemToRemove == null)
						{
							tilesInfo[itemToDestroy.currentPosIndex.y - qtyY, itemToDestroy.currentPosIndex.x + qtyX].floorTile = new TileInfo.Data("F");
						}
						else if (tilesInfo[itemToDestroy.currentPosIndex.y - qtyY, itemToDestroy.currentPosIndex.x + qtyX].floorTile.transform == explicitItemToRemove.transform)
						{
							tilesInfo[itemToDestroy.currentPosIndex.y - qtyY, itemToDestroy.currentPosIndex.x + qtyX].floorTile = new TileInfo.Data("F");
						}
					}
				}
			}
		}

		addedItems.Remove(itemToDestroy);
	}

	#endregion

	/// <summary>
	/// posIndex is [column, row]; returns null for cells where Load found no house tile.
	/// </summary>
	public HouseTileCollider GetHouseTileCollider(int[] posIndex)
	{
		return houseTilesCollider[posIndex[1], posIndex[0]];
	}


	public void ChangeFloor(DecorationItem decorationItem)
	{
		if (decorationItem == null)
			return;

		int t = 0;

		for (int i = 0; i < (int)tilemapFloor.MapBounds.size.y; i++)
		{
			for (int j = 0; j < (int)tilemapFloor.MapBounds.size.x; j++)
			{
				// The tile id is startTileId, plus qtyTiles/2 on alternate cells, plus a random 0
				// or 1 when qtyTiles > 2. t counts cells across rows and odd rows flip its parity;
				// with width 4, startTileId 10 and qtyTiles 4, row 0 gets 10|11, 12|13, 10|11,
				// 12|13 and row 1 starts with 12|13.
				tilemapFloor.SetTile(j, -i, decorationItem.startTileId
				+ (i % 2 == 0 ? t % 2 : (t % 2 == 1 ? 0 : 1))
				* (decorationItem.qtyTiles / 2)
				+ (decorationItem.qtyTiles > 2 ? Random.Range(0, 2) : 0), 0);

				t++;
			}
		}

		// Custom colours are swapped onto the floor; otherwise the default sprite material is
		// restored so an earlier swap does not linger.
		if (decorationItem.customColor)
			ColorSwapTool.Instance.ChangeToTargetColors(tilemapFloor, decorationItem.listColorSwap);
		else
			tilemapFloor.Material = ColorSwapTool.Instance.materialSpriteDefault;

		tilemapFloor.UpdateMesh();
		tilemapFloor.Refresh();

		currentFloor = decorationItem;
	}

	/// <summary>
	/// Both wall layers switch to the item's tileset; the tile ids already placed are kept and
	/// drawn from the new tileset.
	/// </summary>
	public void ChangeWall(DecorationItem decorationItem)
	{
		if (decorationItem == null)
			return;

		tilemapWalls.Tileset = decorationItem.tileset;
		tilemapWallsTop.Tileset = decorationItem.tileset;


		if (decorationItem.customColor)
		{
			ColorSwapTool.Instance.ChangeToTargetColors(tilemapWalls, decorationItem.listColorSwap);
			ColorSwapTool.Instance.ChangeToTargetColors(tilemapWallsTop, decorationItem.listColorSwap);
		}
		else
		{
			tilemapWalls.Material = ColorSwapTool.Instance.materialSpriteDefault;
			tilemapWallsTop.Material = ColorSwapTool.Instance.materialSpriteDefault;
		}
		currentWall = decorationItem;
	}

	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so any stored entry can be
	/// returned.
	/// </summary>
	public int[] GetRandomEmptyFloor()
	{
		return emptyFloors[Random.Range(0, emptyFloors.Count)];
	}

	/// <summary>
	/// List.Find returns the first changer in this room facing opposite to source, or null when
	/// none does.
	/// </summary>
	public HouseRoomChanger FindTargetHouseRoomChanger(HouseRoomChanger source)
	{
		return houseRoomChangers.Find(x => x.direction == source.direction.OpositeDirection());
	}

	/// <summary>
	/// When activating, the overlay is disabled only after the 0.5 s fade-out completes. When
	/// deactivating, it is re-enabled first so the fade up to 0.7 alpha is visible.
	/// </summary>
	public void SetActiveEditRoom(bool isActive)
	{
		if (isActive)
		{
			spriteRoomInactive.DOFade(0, 0.5f).OnComplete(() => { spriteRoomInactive.enabled = false; });
		}
		else
		{
			spriteRoomInactive.enabled = true;
			spriteRoomInactive.DOFade(0.7f, 0.5f);
		}
	}
}
