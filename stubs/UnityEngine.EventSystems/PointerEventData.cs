// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI): the pointer event the host hands to handlers.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position { get; set; }

		public PointerEventData(EventSystem eventSystem) { }
	}
}
