// Replacement for NesScripts.Controls.PathFind.Point (NesScripts 2D A* pathfinding): a grid cell (x, y).
namespace NesScripts.Controls.PathFind
{
	public struct Point
	{
		public int x, y;

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
