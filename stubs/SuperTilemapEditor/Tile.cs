// Replacement for CreativeSpore.SuperTilemapEditor.Tile (Super Tilemap Editor): a tileset entry and the prefab placed with it.
using System;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
	[Serializable]
	public class Tile
	{
		public TilePrefabData prefabData;
	}

	[Serializable]
	public struct TilePrefabData
	{
		public GameObject prefab;
	}
}
