// Replacement for UnityEngine.UI.Extensions.HorizontalScrollSnap (Unity UI Extensions): pages are the children of the ScrollRect's content (or of this object); GoToScreen or a sideways swipe changes the page and fires OnSelectionPageChangedEvent.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
	{
		[Serializable]
		public class SelectionPageChangedEvent : UnityEvent<int> { }

		public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();
		int currentPage;
		Vector2 dragStart;

		public int CurrentPage { get { return currentPage; } }

		Transform ScreensContainer
		{
			get
			{
				ScrollRect scroll = GetComponent<ScrollRect>();
				return scroll != null && scroll.content != null ? scroll.content : transform;
			}
		}

		public Transform CurrentPageObject()
		{
			Transform container = ScreensContainer;
			return CurrentPage < container.childCount ? container.GetChild(CurrentPage) : null;
		}

		public void GoToScreen(int screenIndex)
		{
			if (screenIndex < 0 || screenIndex >= ScreensContainer.childCount) return;
			currentPage = screenIndex;
			OnSelectionPageChangedEvent.Invoke(currentPage);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			dragStart = eventData.position;
		}

		// A swipe of more than 50 pixels to the left shows the next page, to the right the previous one.
		public void OnEndDrag(PointerEventData eventData)
		{
			float dx = eventData.position.x - dragStart.x;
			if (Mathf.Abs(dx) > 50f) GoToScreen(CurrentPage + (dx < 0f ? 1 : -1));
		}
	}
}
