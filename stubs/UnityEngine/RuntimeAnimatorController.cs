// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): a named controller asset (no state graph).
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }
}
