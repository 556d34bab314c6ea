// Stand-in for UnityEngine.EventSystems.IPointerExitHandler (Unity UI): called by the host's pointer delivery.
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
