// Replacement for CreativeSpore.SuperTilemapEditor.TileData (Super Tilemap Editor): a tile data word split into its parts (tile id in the low 16 bits).
namespace CreativeSpore.SuperTilemapEditor
{
	public enum eTileFlags : uint { None = 0, Rot90 = 1u << 29, FlipV = 1u << 31 }

	public struct TileData
	{
		public int tileId;

		public TileData(uint tileData)
		{
			tileId = (int)(tileData & 0xFFFF);
		}
	}
}
