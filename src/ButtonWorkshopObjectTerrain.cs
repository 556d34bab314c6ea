/*
 * Runs a terrain button in a scroll list. Flat drags go to the parent ScrollRect, and a drag that
 * rises more than 55 pixels calls ButtonObject, which selects the button only when it is not
 * draggable and the list is not flinging. Selection is exclusive across terrain buttons: the
 * create-mode screen holds the current one, and Select deselects it before taking its place. The
 * selected button shows its marker and pulses a second copy of the icon.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ButtonWorkshopObjectTerrain : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    [HideInInspector]
    public WorkshopObject workshopObject;
    public Image imageIcon;
    public Image imageSelected;
    public Image imageIconAdditive;
    [HideInInspector]
    public WorkshopObjectPrefab objectPrefab;
    public RectTransform contentTransform;

    private RectTransform rectTransform;
    private Vector2 dragStartPos;
    private bool dragStarted;

    public bool draggable;
    /// <summary>
    /// The upward distance, in screen pixels, from the drag start that triggers ButtonObject.
    /// </summary>
    private float distanceToStartDrag = 55;

    private ScrollRect parentScrollRect;

    private int qtyClicks;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        parentScrollRect = GetComponentInParent<ScrollRect>();
    }
    public void Set(WorkshopObject workshopObject)
    {
        this.workshopObject = workshopObject;
        imageIcon.sprite = workshopObject.iconSprite;
        imageIconAdditive.sprite = workshopObject.iconSprite;
        imageSelected.enabled = false;
    }

    #region Drag Methods
    public void OnBeginDrag(PointerEventData eventData)
    {
        parentScrollRect.OnBeginDrag(eventData);

        dragStartPos = eventData.position;
    }
    void BeginDrag()
    {
        dragStarted = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragStarted)
        {
            // Each drag event past the threshold calls ButtonObject again, since dragStarted stays
            // false. Repeated calls only reselect the same button.
            if (eventData.position.y - dragStartPos.y > distanceToStartDrag)
            {
                ButtonObject();
            }

            // Horizontal motion past 15 pixels goes to the list, so a diagonal drag can scroll and
            // select in the same event.
            if(Mathf.Abs(eventData.position.x - dragStartPos.x) > 15)
            {
                parentScrollRect.OnDrag(eventData);
            }
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        parentScrollRect.OnEndDrag(eventData);
    }
    #endregion

    public void OnPointerDown(PointerEventData eventData)
    {
        if(draggable)
        {
            qtyClicks ++;

            // Two presses in a row on a draggable button show the drag hint, and the count goes
            // back to 0.
            if(qtyClicks == 2)
            {
                qtyClicks = 0;
                 ScreenManager.Instance.screenNotifications.ShowBalloontNotification("AlertDragHouseItem", transform.GetPositionCustomY(14));
            }
        }
    }
    public void ButtonObject()
    {
        // Draggable buttons, or any button while the list moves at 10 or more horizontally, are
        // never selected here.
        if (draggable || Mathf.Abs(parentScrollRect.velocity.x) >= 10)
        {
            return;
        }

        WorkshopManager.Instance.TryResetSelectedItem();
        Select();
    }
    public void Select()
    {
        // If this button is already the current one, it deselects itself first, which stops and
        // restarts its pulse.
        if(ScreenManager.Instance.screenWorkshopCreateMode.currentButtonWorkshopTerrainSelected != null)
        {
            ScreenManager.Instance.screenWorkshopCreateMode.currentButtonWorkshopTerrainSelected.Deselect();
        }

        ScreenManager.Instance.screenWorkshopCreateMode.currentButtonWorkshopTerrainSelected = this;
        imageSelected.enabled = true;

        imageIconAdditive.enabled = true;
        // After a deselect the alpha is 0, so the additive icon fades 0 → 0.5 over 0.35 s and
        // back, repeating 999 times.
        imageIconAdditive.DOFade(0.5f, 0.35f).SetLoops(999, LoopType.Yoyo).SetEase(Ease.InOutQuad);
    }
    public void Deselect()
    {
        imageSelected.enabled = false;

        // The fade is killed before the alpha is reset. Otherwise the running tween would write
        // its alpha over the reset.
        imageIconAdditive.DOKill();
        imageIconAdditive.SetAlpha(0);

        imageIconAdditive.enabled = false;
    }
}
