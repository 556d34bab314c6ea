// Stand-in for UnityEngine.Rect (Unity engine): a 2D rectangle (nothing reads its values here).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }
}
