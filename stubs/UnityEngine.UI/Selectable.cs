// Stand-in for UnityEngine.UI.Selectable (Unity UI): the interactable flag of buttons, toggles and sliders.
namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}
}
