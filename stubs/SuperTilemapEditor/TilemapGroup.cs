// Replacement for CreativeSpore.SuperTilemapEditor.TilemapGroup (Super Tilemap Editor): the tilemaps below it, found by name.
using System;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
	public class TilemapGroup : MonoBehaviour
	{
		public STETilemap FindTilemapByName(string name)
		{
			return Array.Find(GetComponentsInChildren<STETilemap>(true), t => t.name == name);
		}
	}
}
