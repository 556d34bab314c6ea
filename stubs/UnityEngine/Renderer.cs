// Stand-in for UnityEngine.Renderer (Unity engine): enabled flag, sorting order and material (.material gives the renderer its own copy, as Unity).
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material material
        {
            get
            {
                if (shared == null || shared.owner != this) shared = new Material(shared) { owner = this };
                return shared;
            }
            set { shared = value; }
        }
    }
}
