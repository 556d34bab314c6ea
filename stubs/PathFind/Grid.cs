// Replacement for NesScripts.Controls.PathFind.Grid (NesScripts 2D A* pathfinding): step costs indexed [x, y]; a cost of 0 or less is a wall.
namespace NesScripts.Controls.PathFind
{
	public class Grid
	{
		internal readonly float[,] costs;

		public Grid(float[,] tilesCosts)
		{
			costs = (float[,])tilesCosts.Clone();
		}

		internal int Width { get { return costs.GetLength(0); } }
		internal int Height { get { return costs.GetLength(1); } }

		internal bool Walkable(int x, int y)
		{
			return x >= 0 && y >= 0 && x < Width && y < Height && costs[x, y] > 0f;
		}
	}
}
