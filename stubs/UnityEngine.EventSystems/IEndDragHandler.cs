// Stand-in for UnityEngine.EventSystems.IEndDragHandler (Unity UI): called by the host's pointer delivery.
namespace UnityEngine.EventSystems
{
	public interface IEndDragHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
