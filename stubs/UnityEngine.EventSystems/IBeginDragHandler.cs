// Stand-in for UnityEngine.EventSystems.IBeginDragHandler (Unity UI): called by the host's pointer delivery.
namespace UnityEngine.EventSystems
{
	public interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}
}
