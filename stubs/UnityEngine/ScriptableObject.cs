// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets (Resources.Load fills them from JSON).
namespace UnityEngine
{
	public class ScriptableObject : Object { }
}
