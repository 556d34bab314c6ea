// Stand-in for UnityEngine.UI.Graphic (Unity UI): colour, material and raycast target kept as state; draws nothing.
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		static Material defaultGraphicMaterial;

		Material m_Material;

		public virtual Color color { get; set; } = Color.white;

		public virtual bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform => transform as RectTransform;

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultGraphicMaterial ??= new Material((Material)null); }
			set { m_Material = value; }
		}

		public virtual Material materialForRendering => material;

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}
}
