// Stand-in for UnityEngine.UI.Image (Unity UI): sprite and fill amount kept as state; draws nothing.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// Sizes the rect to the sprite's pixels; the art is blank, so the size stays as set.
		public void SetNativeSize() { }
	}
}
