// Stand-in for UnityEngine.Light (Unity engine): intensity as set (nothing is lit).
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }
}
