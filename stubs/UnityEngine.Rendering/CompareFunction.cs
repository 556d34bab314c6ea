// Stand-in for UnityEngine.Rendering.CompareFunction (Unity engine): the stencil comparison values src uses.
namespace UnityEngine.Rendering
{
	public enum CompareFunction
	{
		NotEqual = 6,
		Always = 8
	}
}
