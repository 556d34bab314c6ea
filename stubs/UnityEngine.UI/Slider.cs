// Stand-in for UnityEngine.UI.Slider (Unity UI): value clamped to minValue..maxValue, with onValueChanged fired when it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float> { }

		float m_Value;

		public float minValue = 0f;

		public float maxValue = 1f;

		public SliderEvent onValueChanged { get; } = new SliderEvent();

		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
