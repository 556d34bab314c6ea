// Stand-in for UnityEngine.Rendering.CompareFunction (Unity engine): the stencil comparison value src uses.
namespace UnityEngine.Rendering
{
	public enum CompareFunction
	{
		Always = 8
	}
}
