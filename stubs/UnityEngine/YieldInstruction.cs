// Stand-in for UnityEngine.YieldInstruction (Unity engine): base of the engine's yield values.
namespace UnityEngine
{
	public class YieldInstruction { }
}
