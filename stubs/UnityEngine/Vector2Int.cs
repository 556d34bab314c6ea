// Stand-in for UnityEngine.Vector2Int (Unity engine): a 2D int vector.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x}, {y})";
    }
}
