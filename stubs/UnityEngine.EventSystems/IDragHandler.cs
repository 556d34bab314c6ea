// Stand-in for UnityEngine.EventSystems.IDragHandler (Unity UI): called by the host's pointer delivery.
namespace UnityEngine.EventSystems
{
	public interface IDragHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
