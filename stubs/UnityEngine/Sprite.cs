// Stand-in for UnityEngine.Sprite (Unity engine): a named sprite asset (art is blank).
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
