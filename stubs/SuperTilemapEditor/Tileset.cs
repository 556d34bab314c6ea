// Replacement for CreativeSpore.SuperTilemapEditor.Tileset (Super Tilemap Editor): the list of tiles a tile id indexes (host/data fill it).
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
	public class Tileset : ScriptableObject
	{
		public List<Tile> Tiles = new List<Tile>();
	}
}
