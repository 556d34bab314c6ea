// Replacement for NesScripts.Controls.PathFind.Pathfinding (NesScripts 2D A* pathfinding): A* over a Grid; the path leaves out the start and ends on the target, empty when there is none.
using System;
using System.Collections.Generic;

namespace NesScripts.Controls.PathFind
{
	public class Pathfinding
	{
		public enum DistanceType { Manhattan }

		// Manhattan walks in four directions. A step costs its distance (10) times 10 x the entered cell's cost, unless ignorePrices.
		public static List<Point> FindPath(Grid grid, Point startPos, Point targetPos, DistanceType distance, bool ignorePrices)
		{
			List<Point> path = new List<Point>();
			if (!grid.Walkable(targetPos.x, targetPos.y) || startPos.x < 0 || startPos.y < 0 || startPos.x >= grid.Width || startPos.y >= grid.Height)
				return path;
			int w = grid.Width, h = grid.Height;
			int[,] g = new int[w, h];
			Point?[,] parent = new Point?[w, h];
			bool[,] open = new bool[w, h], closed = new bool[w, h];
			List<Point> openList = new List<Point> { startPos };
			open[startPos.x, startPos.y] = true;
			while (openList.Count > 0)
			{
				Point cur = openList[0];
				foreach (Point p in openList)
				{
					int f = g[p.x, p.y] + Distance(p, targetPos), fc = g[cur.x, cur.y] + Distance(cur, targetPos);
					if (f < fc || f == fc && Distance(p, targetPos) < Distance(cur, targetPos)) cur = p;
				}
				openList.Remove(cur);
				open[cur.x, cur.y] = false;
				closed[cur.x, cur.y] = true;
				if (cur.x == targetPos.x && cur.y == targetPos.y)
				{
					for (Point p = cur; p.x != startPos.x || p.y != startPos.y; p = parent[p.x, p.y].Value) path.Add(p);
					path.Reverse();
					return path;
				}
				for (int dx = -1; dx <= 1; dx++)
					for (int dy = -1; dy <= 1; dy++)
					{
						if (Math.Abs(dx) + Math.Abs(dy) != 1) continue;
						Point n = new Point(cur.x + dx, cur.y + dy);
						if (!grid.Walkable(n.x, n.y) || closed[n.x, n.y]) continue;
						int cost = g[cur.x, cur.y] + Distance(cur, n) * (ignorePrices ? 1 : (int)(10f * grid.costs[n.x, n.y]));
						if (open[n.x, n.y] && cost >= g[n.x, n.y]) continue;
						g[n.x, n.y] = cost;
						parent[n.x, n.y] = cur;
						if (!open[n.x, n.y]) { open[n.x, n.y] = true; openList.Add(n); }
					}
			}
			return path;
		}

		static int Distance(Point a, Point b) { return 10 * (Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y)); }
	}
}
