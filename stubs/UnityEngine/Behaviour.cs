// Stand-in for UnityEngine.Behaviour (Unity engine): the enabled switch.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { if (isEnabled == value) return; isEnabled = value; EnabledChanged(); }
		}

		internal virtual void EnabledChanged() { }
	}
}
