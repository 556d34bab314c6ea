// Stand-in for UnityEngine.UI.RawImage (Unity UI): the texture kept as state; draws nothing.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}
