// Stand-in for UnityEngine.UI.VertexHelper (Unity UI): the mesh builder handed to OnPopulateMesh; holds no geometry.
namespace UnityEngine.UI
{
	public class VertexHelper
	{
		public void Clear() { }
	}
}
