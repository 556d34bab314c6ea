// Stand-in for UnityEngine.WaitForEndOfFrame (Unity engine): resumes after LateUpdate of the frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
