// Stand-in for UnityEngine.CanvasGroup (Unity engine): alpha and raycast/interaction flags as set.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
