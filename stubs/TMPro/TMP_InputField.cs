// Stand-in for TMPro.TMP_InputField (TextMeshPro): the typed text, with onValueChanged fired when it changes.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[System.Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = "";

		public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				value ??= "";
				if (m_Text == value) return;
				m_Text = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
