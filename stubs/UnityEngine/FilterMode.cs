// Stand-in for UnityEngine.FilterMode (Unity engine): texture filtering.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
}
