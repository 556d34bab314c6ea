/*
 * A collection tab button sitting in a scrollable list. A tap or an upward swipe opens its tab
 * content and tells the house screen, while horizontal drags are passed to the enclosing
 * ScrollRect so the list still scrolls. The openedByDrag flag links the drag handlers to the
 * button handler, so a swipe-open is not undone by the button call that comes after it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonCollectionItem : MonoBehaviour, IPointerDownHandler, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    [HideInInspector] public DecorationItem decorationItem;
    public Image imageIcon;

    public Image imageBg;
    public Image imageArrow;
    public Sprite spriteArrowSelected;
    public Sprite spriteArrowNormal;
    [HideInInspector] public GameObject collectionTabContent;
    [HideInInspector] public DecorationItemPrefab itemPrefab;
    public RectTransform contentTransform;

    public GameObject backgroundSelected;

    /// <summary>
    /// Upward travel in screen pixels from the pointer-down point that opens the tab; a drag from y
    /// 100 to y 160 opens it because 60 &gt; 55.
    /// </summary>
    float distanceToStartDrag = 55f;

    Vector2 dragStartPos;

    bool open;

    UnityEngine.UI.ScrollRect parentScrollRect = null;

    bool openedByDrag;

    void Start()
    {
        parentScrollRect = gameObject.GetComponentInParent<ScrollRect>();
    }

    public void Set(DecorationItem decorationItem, GameObject collectionTabContent)
    {
        this.decorationItem = decorationItem;
        this.collectionTabContent = collectionTabContent;
        imageIcon.sprite = decorationItem.iconSprite;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        parentScrollRect.OnBeginDrag(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        dragStartPos = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        parentScrollRect.OnEndDrag(eventData);
        openedByDrag = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.position.y - dragStartPos.y > distanceToStartDrag)
        {
            if (!open)
            {
                Select();

                openedByDrag = true;
            }
        }

        // Only horizontal travel beyond 15 pixels is forwarded, so a mostly vertical swipe opens
        // the tab without scrolling the list.
        if (Mathf.Abs(eventData.position.x - dragStartPos.x) > 15f)
        {
            parentScrollRect.OnDrag(eventData);

        }
    }

    public void ButtonDecoration()
    {
        // If a drag has just opened the tab, this call only clears the flag instead of toggling,
        // so it does not close the tab again; OnEndDrag also clears the flag.
        if (openedByDrag)
        {
            openedByDrag = false;
            return;
        }

        if (!open)
        {
            Select();
        }
        else
        {
            ScreenManager.Instance.screenHouse.CloseCollection();
        }
    }

    public void Select()
    {
        open = true;
        imageArrow.sprite = spriteArrowSelected;
        contentTransform.SetLocalPositionY(-6f);
        backgroundSelected.SetActive(true);
        collectionTabContent.SetActive(true);

        ScreenManager.Instance.screenHouse.OpenCollection(this);
    }

    public void Deselect()
    {
        open = false;
        collectionTabContent.SetActive(false);
        imageArrow.sprite = spriteArrowNormal;
        contentTransform.SetLocalPositionY(0f);
        backgroundSelected.SetActive(false);
    }
}
