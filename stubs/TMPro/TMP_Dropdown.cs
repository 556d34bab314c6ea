// Stand-in for TMPro.TMP_Dropdown (TextMeshPro): the option list and the chosen index, with onValueChanged fired when it changes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData { }

		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		int m_Value;

		public List<OptionData> options { get; set; } = new List<OptionData>();

		public DropdownEvent onValueChanged { get; } = new DropdownEvent();

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Mathf.Clamp(value, 0, options.Count - 1);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public void AddOptions(List<string> optionList)
		{
			// The strings are dropped, as OptionData here has no text; TextMeshPro keeps each as a
			// caption.
			foreach (string s in optionList) options.Add(new OptionData());
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
		}
	}
}
