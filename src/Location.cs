/*
 * Holds a location's tile grid and lets subclasses fill it while loading. A subclass's Load sizes
 * tilesInfo and calls the Set methods to link each cell's floor, above-floor, collectible or
 * animated-prop slot to a tilemap child object. When perspective mode is on, those objects are
 * tilted to the camera's perspective angle. ChangeToCameraMode later re-tilts every linked object
 * when the camera switches modes. FindPath runs a grid search over the separate
 * tilesInfoPathFinding weights. Callers pass cells as x and y, but the arrays are indexed [y, x],
 * row first.
 */
using DG.Tweening;
using CreativeSpore.SuperTilemapEditor;
using System.Collections.Generic;
using UnityEngine;

public abstract class Location : MonoBehaviour
{

	public enum Type
	{
		Stage,
		Checkpoint,
		Town,
		Store,
		Minigame,
		TreasureRoom,
		PlayerHouse,
		WorkshopStage,
		WorkshopStageCreate,
		TimeAttackStage,
		Dungeon

	}

	public Type type;

	public int id;

	public TilemapGroup tilemapGroup;
	/// <summary>
	/// Indexed [y, x]: the first dimension is rows, which Height reads, and the second is columns,
	/// which Width reads.
	/// </summary>
	[HideInInspector]
	public TileInfo[,] tilesInfo;
	/// <summary>
	/// Weights handed to a new pathfinding Grid on each FindPath call.
	/// </summary>
	public float[,] tilesInfoPathFinding;

	public Transform collectiblesParent;

	[HideInInspector]
	public STETilemap tilemapObjectsAbove;
	[HideInInspector]
	public STETilemap tilemapObjectsFloor;

	public Vector2 minCameraPosition;
	public Vector2 maxCameraPosition;

	public Vector2 minCameraPositionFix;
	public Vector2 maxCameraPositionFix;

	public bool fixCameraOnTop;

	public Door lastDoor;

	/// <summary>
	/// The subclass Load methods set this to true once the grid is built.
	/// </summary>
	public bool alreadyLoaded;

	public abstract void Load();

	protected Location()
	{
	}

	/// <summary>
	/// Links the floor slot of cell (x, y) to the floor tilemap child named prefab-XxY; for
	/// example, prefab "B-1" at column 3, row 5 is found as "B-1-3x5". In perspective mode the
	/// object is rotated by minus the perspective angle around X.
	/// </summary>
	public void SetTile(string tileId, Tile currentTileObject, int x, int y)
	{
		tilesInfo[y, x].floorTile = new TileInfo.Data(tileId, tilemapObjectsFloor.transform.Find(string.Format("{0}-{1}x{2}", currentTileObject.prefabData.prefab.name, x, y)));
		if (CameraController.Instance.perspectiveCameraMode) tilesInfo[y, x].floorTile.transform.localEulerAngles = new Vector3(-CameraController.Instance.perspectiveAngle, 0, 0);
	}

	/// <summary>
	/// Same as the overload above, but takes the object directly instead of looking it up by name.
	/// </summary>
	public void SetTile(string tileId, Transform objectTransform, int x, int y)
	{
		tilesInfo[y, x].floorTile = new TileInfo.Data(tileId, objectTransform);
		if (CameraController.Instance.perspectiveCameraMode) tilesInfo[y, x].floorTile.transform.localEulerAngles = new Vector3(-CameraController.Instance.perspectiveAngle, 0, 0);
	}

	/// <summary>
	/// Like SetTile, but fills the above-floor slot and searches the objects-above tilemap.
	/// </summary>
	public void SetAboveTile(string tileId, Tile currentTileObject, int x, int y)
	{
		tilesInfo[y, x].aboveFloorTile = new TileInfo.Data(tileId, tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", currentTileObject.prefabData.prefab.name, x, y)));
		if (CameraController.Instance.perspectiveCameraMode) tilesInfo[y, x].aboveFloorTile.transform.localEulerAngles = new Vector3(-CameraController.Instance.perspectiveAngle, 0, 0);
	}

	public void SetAboveTile(string tileId, Transform objectTransform, int x, int y)
	{
		tilesInfo[y, x].aboveFloorTile = new TileInfo.Data(tileId, objectTransform);
		if (CameraController.Instance.perspectiveCameraMode) tilesInfo[y, x].aboveFloorTile.transform.localEulerAngles = new Vector3(-CameraController.Instance.perspectiveAngle, 0, 0);
	}


	/// <summary>
	/// Fills the collectible slot from the objects-above tilemap; unlike the other setters, it
	/// applies no perspective tilt.
	/// </summary>
	public void SetItem(string tileId, Tile currentTileObject, int x, int y)
	{
		tilesInfo[y, x].collectible = new TileInfo.Data(tileId, tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", currentTileObject.prefabData.prefab.name, x, y)));
	}

	public void SetAnimatedProp(string tileId, Tile currentTileObject, int x, int y)
	{
		tilesInfo[y, x].animatedProps = new TileInfo.Data(tileId, tilemapObjectsAbove.transform.Find(string.Format("{0}-{1}x{2}", currentTileObject.prefabData.prefab.name, x, y)));
		if (CameraController.Instance.perspectiveCameraMode) tilesInfo[y, x].animatedProps.transform.localEulerAngles = new Vector3(-CameraController.Instance.perspectiveAngle, 0, 0);
	}


	public int Width
	{
		get
		{
			return tilesInfo.GetLength(1);
		}
	}

	public int Height
	{
		get
		{
			return tilesInfo.GetLength(0);
		}
	}

	/// <summary>
	/// Walks every cell and sets the X rotation of its above-floor, floor and animated-prop objects
	/// to minus the perspective angle, or to zero when perspective is false. Slots without a
	/// transform are skipped, and collectibles are left as they are.
	/// </summary>
	public virtual void ChangeToCameraMode(bool perspective)
	{
		for (int y = 0; y < tilesInfo.GetLength(0); y++)
		{
			for (int x = 0; x < tilesInfo.GetLength(1); x++)
			{
				if (tilesInfo[y, x].aboveFloorTile.transform != null) tilesInfo[y, x].aboveFloorTile.transform.localEulerAngles = new Vector3(perspective ? -CameraController.Instance.perspectiveAngle : 0, 0, 0);
				if (tilesInfo[y, x].floorTile.transform != null) tilesInfo[y, x].floorTile.transform.localEulerAngles = new Vector3(perspective ? -CameraController.Instance.perspectiveAngle : 0, 0, 0);
				if (tilesInfo[y, x].animatedProps.transform != null) tilesInfo[y, x].animatedProps.transform.localEulerAngles = new Vector3(perspective ? -CameraController.Instance.perspectiveAngle : 0, 0, 0);
			}
		}
	}

	/// <summary>
	/// source and target are {x, y} pairs. A new Grid is built from tilesInfoPathFinding on each
	/// call, and the search uses Manhattan distance, so steps are counted along rows and columns.
	/// </summary>
	public List<NesScripts.Controls.PathFind.Point> FindPath(int[] source, int[] target)
	{
		NesScripts.Controls.PathFind.Grid grid = new NesScripts.Controls.PathFind.Grid(tilesInfoPathFinding);
		NesScripts.Controls.PathFind.Point sourcePoint = new NesScripts.Controls.PathFind.Point(source[0], source[1]);
		NesScripts.Controls.PathFind.Point targetPoint = new NesScripts.Controls.PathFind.Point(target[0], target[1]);

        List<NesScripts.Controls.PathFind.Point> path =
			NesScripts.Controls.PathFind.Pathfinding.FindPath(grid, sourcePoint, targetPoint, NesScripts.Controls.PathFind.Pathfinding.DistanceType.Manhattan, false);

		return path;
	}
}
