// Replacement for CreativeSpore.SuperTilemapEditor.STETilemap (Super Tilemap Editor): a grid of tile data keyed by (x, y) that places tile prefabs as children named "<prefab>-<x>x<-y>"; draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
	public class STETilemap : MonoBehaviour
	{
		// Host-facing: while true, tile objects are named as prefab instances placed in the editor are ("<prefab>-XxY");
		// otherwise as instances made at run time ("<prefab>(Clone)-XxY").
		public static bool EditorPlacement;

		[Serializable]
		class Cell { public int x, y; public uint data; public GameObject obj; }

		public Tileset Tileset;
		public Material Material;
		public Color TintColor = Color.white;
		List<Cell> cells = new List<Cell>();
		int minGridX, minGridY, maxGridX, maxGridY;

		public Bounds MapBounds
		{
			get
			{
				Vector3 min = new Vector3(minGridX, minGridY), max = new Vector3(maxGridX + 1, maxGridY + 1);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public void SetMapBounds(int minGridX, int minGridY, int maxGridX, int maxGridY)
		{
			this.minGridX = minGridX;
			this.minGridY = minGridY;
			this.maxGridX = maxGridX;
			this.maxGridY = maxGridY;
		}

		public uint GetTileData(int gridX, int gridY)
		{
			Cell c = Find(gridX, gridY);
			return c != null ? c.data : uint.MaxValue;
		}

		public Tile GetTile(int gridX, int gridY)
		{
			uint data = GetTileData(gridX, gridY);
			int id = new TileData(data).tileId;
			return data == uint.MaxValue || Tileset == null || id >= Tileset.Tiles.Count ? null : Tileset.Tiles[id];
		}

		// A tile whose Tile has a prefab gets its object at once, at the cell's centre.
		public void SetTile(int gridX, int gridY, int tileId, int brushId = 0, eTileFlags flags = eTileFlags.None)
		{
			uint data = (uint)flags | (uint)brushId << 16 | (uint)tileId & 0xFFFF;
			if (GetTileData(gridX, gridY) == data) return;
			Erase(gridX, gridY);
			Cell c = new Cell { x = gridX, y = gridY, data = data };
			cells.Add(c);
			PlaceObject(c);
		}

		public void Erase(int gridX, int gridY)
		{
			Cell c = Find(gridX, gridY);
			if (c == null) return;
			if (c.obj != null)
			{
				c.obj.transform.SetParent(null);
				Destroy(c.obj);
			}
			cells.Remove(c);
		}

		public void ClearMap(bool resetBounds)
		{
			foreach (Cell c in cells.ToArray()) Erase(c.x, c.y);
			if (resetBounds) SetMapBounds(0, 0, 0, 0);
		}

		// The map bounds grow to hold every tile set so far.
		public void UpdateMesh()
		{
			foreach (Cell c in cells)
			{
				minGridX = Math.Min(minGridX, c.x);
				minGridY = Math.Min(minGridY, c.y);
				maxGridX = Math.Max(maxGridX, c.x);
				maxGridY = Math.Max(maxGridY, c.y);
			}
		}

		public void Refresh(bool refreshMesh = true, bool refreshMeshCollider = true, bool refreshTileObjects = false, bool invalidateBrushes = false)
		{
			UpdateMesh();
			if (refreshTileObjects)
				foreach (Cell c in cells)
					if (c.obj == null) PlaceObject(c);
		}

		Cell Find(int x, int y)
		{
			return cells.Find(c => c.x == x && c.y == y);
		}

		void PlaceObject(Cell c)
		{
			Tile tile = GetTile(c.x, c.y);
			GameObject prefab = tile?.prefabData.prefab;
			if (prefab == null) return;
			c.obj = Instantiate(prefab, transform);
			c.obj.name = prefab.name + (EditorPlacement ? "" : "(Clone)") + "-" + c.x + "x" + -c.y;
			c.obj.transform.localPosition = new Vector3(c.x + 0.5f, c.y + 0.5f);
		}
	}
}
