// Stand-in for UnityEngine.UI.Button (Unity UI): its onClick event, invoked by whoever clicks it.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Button : Selectable
	{
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}
}
