// Stand-in for UnityEngine.Canvas (Unity engine): sorting order as set (nothing is drawn).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
