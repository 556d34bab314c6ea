// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): content and normalized positions kept as state; velocity stays zero and drags move nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public RectTransform content;

		public Vector2 velocity { get; }

		public float horizontalNormalizedPosition { get; set; }

		public float verticalNormalizedPosition { get; set; }

		public virtual void OnBeginDrag(PointerEventData eventData) { }

		public virtual void OnDrag(PointerEventData eventData) { }

		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
