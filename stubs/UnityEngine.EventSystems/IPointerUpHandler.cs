// Stand-in for UnityEngine.EventSystems.IPointerUpHandler (Unity UI): called by the host's pointer delivery.
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
