// Replacement for NesScripts.Controls.PathFind.Pathfinding (NesScripts 2D A* pathfinding): A* over a Grid; the path leaves out the start and ends on the target, empty when there is none.
using System;
using System.Collections.Generic;

namespace NesScripts.Controls.PathFind
{
	public class Pathfinding
	{
		public enum DistanceType { Euclidean, Manhattan }

		// Manhattan walks in four directions, Euclidean in eight. A step costs its distance (10 straight, 14 diagonal)
		// times 10 x the entered cell's cost, unless ignorePrices.
		public static List<Point> FindPath(Grid grid, Point startPos, Point targetPos, DistanceType distance = DistanceType.Euclidean, bool ignorePrices = false)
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
					int f = g[p.x, p.y] + Distance(p, targetPos, distance), fc = g[cur.x, cur.y] + Distance(cur, targetPos, distance);
					if (f < fc || f == fc && Distance(p, targetPos, distance) < Distance(cur, targetPos, distance)) cur = p;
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
						if (dx == 0 && dy == 0 || distance == DistanceType.Manhattan && dx != 0 && dy != 0) continue;
						Point n = new Point(cur.x + dx, cur.y + dy);
						if (!grid.Walkable(n.x, n.y) || closed[n.x, n.y]) continue;
						int cost = g[cur.x, cur.y] + Distance(cur, n, distance) * (ignorePrices ? 1 : (int)(10f * grid.costs[n.x, n.y]));
						if (open[n.x, n.y] && cost >= g[n.x, n.y]) continue;
						g[n.x, n.y] = cost;
						parent[n.x, n.y] = cur;
						if (!open[n.x, n.y]) { open[n.x, n.y] = true; openList.Add(n); }
					}
			}
			return path;
		}

		static int Distance(Point a, Point b, DistanceType distance)
		{
			int dx = Math.Abs(a.x - b.x), dy = Math.Abs(a.y - b.y);
			if (distance == DistanceType.Manhattan) return 10 * (dx + dy);
			return 14 * Math.Min(dx, dy) + 10 * Math.Abs(dx - dy);
		}
	}
}
