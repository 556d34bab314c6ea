// Stand-in for UnityEngine.UI.Button (Unity UI): a selectable; its clicks are the host's calls.
namespace UnityEngine.UI
{
	public class Button : Selectable { }
}
