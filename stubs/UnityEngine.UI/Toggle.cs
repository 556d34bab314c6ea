// Stand-in for UnityEngine.UI.Toggle (Unity UI): isOn, with onValueChanged fired when it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Toggle : Selectable
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;

		public ToggleEvent onValueChanged { get; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
