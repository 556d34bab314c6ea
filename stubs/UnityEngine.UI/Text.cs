// Stand-in for UnityEngine.UI.Text (Unity UI): the string kept as state; draws nothing.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
	}
}
