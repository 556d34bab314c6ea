/*
 * Runs a workshop item button inside a horizontal scroll list. A drag that stays flat is forwarded
 * to the parent ScrollRect. A drag that rises more than 55 pixels either spawns a copy of the item
 * that follows the finger over the stage, or, for non-draggable buttons, selects the button. While
 * the item is dragged, OnDrag checks the hovered tile, tints the copy and moves the placement
 * cursor. OnEndDrag restores the icon, then places the copy or destroys it. Most of the state
 * lives on WorkshopManager: the stage-move flag, the current prefab, the finger offset and the
 * hover-tile flag that OnDrag consumes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ButtonWorkshopObject : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerExitHandler
{
    [HideInInspector]
    public WorkshopObject workshopObject;
    public Image imageIcon;
    public Image imageSelected;
    public GameObject lockedObjects;
    [HideInInspector]
    public WorkshopObjectPrefab objectPrefab;
    public RectTransform contentTransform;

    /// <summary>
    /// The three saved positions are taken again at every drag start, and OnEndDrag restores the
    /// anchored one.
    /// </summary>
    private Vector2 originalAnchoredPosition;

    private Vector2 originalLocalPosition;
    private Vector2 originalPosition;
    private RectTransform rectTransform;
    private Vector2 dragStartPos;
    private bool dragStarted;

    public bool draggable;
    /// <summary>
    /// The upward distance, in screen pixels, that turns a press into an item drag.
    /// </summary>
    private float distanceToStartDrag = 55;

    private ScrollRect parentScrollRect;

    /// <summary>
    /// Counts presses without a drag. The second counted press shows a hint to drag instead.
    /// BeginDrag sets it to -1, and the end of a drag or leaving the button sets it to 0.
    /// </summary>
    private int qtyClicks;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        parentScrollRect = GetComponentInParent<ScrollRect>();

        if (draggable)
        {
            originalLocalPosition = rectTransform.localPosition;
            originalPosition = rectTransform.position;
            originalAnchoredPosition = rectTransform.anchoredPosition;
        }
    }
    public void Set(WorkshopObject workshopObject)
    {
        this.workshopObject = workshopObject;
        // Buttons filled by Set are always draggable. Only buttons never set keep the inspector
        // value.
        draggable = true;
        imageIcon.sprite = workshopObject.iconSprite;
    }

    #region Drag Methods
    public void OnBeginDrag(PointerEventData eventData)
    {
        // The scroll rect is told about every drag start, so it can take over if the drag turns
        // out to be horizontal.
        parentScrollRect.OnBeginDrag(eventData);

        originalPosition = rectTransform.position;
        originalLocalPosition = rectTransform.localPosition;
        originalAnchoredPosition = rectTransform.anchoredPosition;

        dragStartPos = eventData.position;
    }
    void BeginDrag()
    {
        // For a locked item no prefab is made, dragStarted stays false and the stage keeps moving.
        // Every further upward drag event calls this again.
        if (!workshopObject.IsUnlocked())
        {
            return;
        }

        // Stage panning is switched off until OnEndDrag turns it back on, so the camera does not
        // move under the dragged item.
        WorkshopManager.Instance.stageMoveEnabled = false;

        qtyClicks = -1;

        WorkshopManager.Instance.TryResetSelectedItem();
        // Any item being placed or selected is cleared first, so there is only one pending
        // placement at a time.
        WorkshopManager.Instance.CancelPutNewItem();

        WorkshopManager.Instance.puttingNewItem = true;
        WorkshopManager.Instance.RemoveSelection();

        // Input detection stays off while dragging.
        InputManager.Instance.detectionEnabled = false;

        objectPrefab = Instantiate(workshopObject.prefab);
        objectPrefab.Set(workshopObject);
        objectPrefab.transform.SetScale(1);
        // A depth of 100 keeps the new copy above the stage items until a valid tile gives it a
        // real row depth.
        objectPrefab.SetDepth(100);

        objectPrefab.ChangeToTopLayer();

        // Set Cursor Area
        WorkshopManager.Instance.cursorWorkshopObjectArea.Set(objectPrefab);

        imageIcon.enabled = false;
        WorkshopManager.Instance.currentWorkshopObjectPrefab = objectPrefab;
        // The copy is drawn at a set offset from the finger so the finger does not cover it.
        WorkshopManager.Instance.currentDistanceFromFinger = WorkshopManager.Instance.distanceFromFingerSelectingItem;

        WorkshopManager.Instance.workshopStage.SetBlockedAreaState(true, objectPrefab.workshopObject);

        dragStarted = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragStarted)
        {
            // Only upward motion counts, measured from where the drag began. For example, starting
            // at y = 200, the drag begins once y passes 255. Downward motion never starts it.
            if (eventData.position.y - dragStartPos.y > distanceToStartDrag)
            {
                if (draggable)
                {
                    BeginDrag();
                }
                else
                {
                    ButtonObject();
                }
            }

            // Horizontal motion past 15 pixels is forwarded in the same event, so a diagonal drag
            // can both start the item drag and scroll the list. After the item drag starts, the
            // list no longer scrolls.
            if (Mathf.Abs(eventData.position.x - dragStartPos.x) > 15)
            {
                parentScrollRect.OnDrag(eventData);
            }
        }

        if (!draggable) return;

        if (!dragStarted)
        {
            return;
        }

        // The tile check runs only when the hovered tile has changed since the last drag event.
        // This method clears the flag at the end.
        if (WorkshopManager.Instance.hoverTileChanged)
        {
            if (WorkshopManager.Instance.currentHoverTile != null)
            {
                // With no hovered tile, the last result of canPutObjectInCurrentTile is kept.
                WorkshopManager.Instance.canPutObjectInCurrentTile = WorkshopManager.Instance.CanDropObject(objectPrefab, WorkshopManager.Instance.currentHoverTile.posIndex.ToVector2Int());
            }

            // Set color
            if (!WorkshopManager.Instance.canPutObjectInCurrentTile)
            {
                // On a blocked tile the copy goes back to the top depth and the area cursor is
                // hidden.
                objectPrefab.SetDepth(100);
                WorkshopManager.Instance.cursorWorkshopObjectArea.Disable();
            }

            objectPrefab.ChangeColor(WorkshopManager.Instance.canPutObjectInCurrentTile);
        }


        if (objectPrefab != null)
        {
            Vector3 dragPosition = Input.mousePosition + (Vector3)WorkshopManager.Instance.currentDistanceFromFinger;
            // The z value is the distance from the camera to the button's plane, which
            // ScreenToWorldPoint needs. The result is then flattened to z = 0.
            dragPosition.z = transform.position.z - CameraController.Instance.cameraTransform.position.z;
            dragPosition = CameraController.Instance._camera.ScreenToWorldPoint(dragPosition);
            objectPrefab.transform.position = new Vector3(dragPosition.x, dragPosition.y, 0);

            if (WorkshopManager.Instance.currentHoverTile != null && WorkshopManager.Instance.canPutObjectInCurrentTile)
            {
                if (WorkshopManager.Instance.hoverTileChanged)
                {
                    WorkshopManager.Instance.cursorWorkshopObjectArea.UpdateCursor(objectPrefab, WorkshopManager.Instance.currentHoverTile.transform.localPosition);
                    // The copy's depth follows the row of the hovered tile, posIndex[1], so it
                    // sorts among the stage items.
                    objectPrefab.SetDepth(WorkshopManager.Instance.currentHoverTile.posIndex[1]);
                }
            }
        }

        if (WorkshopManager.Instance.hoverTileChanged)
        {
            WorkshopManager.Instance.hoverTileChanged = false;
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        // Any drag, even one that only scrolled, resets the press count so the next press starts
        // from zero.
        qtyClicks = 0;
        parentScrollRect.OnEndDrag(eventData);

        // Drags that never spawned a copy stop here, after the scroll rect has been told the drag
        // ended.
        if (!draggable || !dragStarted) return;
        dragStarted = false;
        WorkshopManager.Instance.stageMoveEnabled = true;

        contentTransform.localPosition = Vector2.zero;
        rectTransform.anchoredPosition = originalAnchoredPosition;
        contentTransform.SetScale(1);
        imageIcon.enabled = true;

        WorkshopManager.Instance.isDragging = false;

        // The copy goes back to the normal layer before the drop, so a placed item renders like
        // the others.
        objectPrefab.ChangeToNormalLayer();

        // Trying to drop
        if (WorkshopManager.Instance.TryDropObject(objectPrefab))
        {
            // Only a successful drop adds the copy to the stage and confirms it as the selected
            // item. Otherwise the copy is destroyed.
            WorkshopManager.Instance.AddObjectToStage(objectPrefab);
            WorkshopManager.Instance.PutSelectedItem();
        }
        // Not dropped, destroy it
        else
        {
            Destroy(objectPrefab.gameObject);
        }

        WorkshopManager.Instance.cursorWorkshopObjectArea.Disable();
        WorkshopManager.Instance.currentWorkshopObjectPrefab = null;
        WorkshopManager.Instance.currentDistanceFromFinger = Vector2.zero;

        // Shared drag state is cleared in every case, so the next drag, from any button, starts
        // clean.
        WorkshopManager.Instance.workshopStage.SetBlockedAreaState(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        qtyClicks = 0;
    }
    #endregion

    public void OnPointerDown(PointerEventData eventData)
    {
        if(draggable)
        {
            if (!workshopObject.IsUnlocked())
            {
                // The world name key uses the same offset of two on the world enum, while the
                // stage number comes from the theme at index world - 1.
                string worldName = Localization.Get("WorldName" + ((int)workshopObject.world - 2).ToString(), true);

                ScreenManager.Instance.screenNotifications.ShowBalloonNotificationWithParameters("LockedByStage", 
                                                      new object[] { WorkshopManager.Instance.themes[(int)workshopObject.world - 1].minimumStageToUnlock , worldName}, transform.GetPositionCustomY(14));
                return;
            }

            qtyClicks ++;

            // Two presses without a drag or exit in between show the drag hint. For example, press
            // (1), release, press (2) shows the hint and resets the count to 0.
            if(qtyClicks == 2)
            {
                qtyClicks = 0;
                 ScreenManager.Instance.screenNotifications.ShowBalloontNotification("AlertDragHouseItem", transform.GetPositionCustomY(14));
            }
        }
    }
    public void ButtonObject()
    {
        // Only non-draggable buttons select, and only when the list is scrolling slower than 10
        // horizontally, so a tap during a fling is ignored.
        if (draggable || Mathf.Abs(parentScrollRect.velocity.x) >= 10)
        {
            return;
        }

        WorkshopManager.Instance.TryResetSelectedItem();
        Select();
    }
    public void Select()
    {
        imageSelected.enabled = true;
    }
    public void Deselect()
    {
        imageSelected.enabled = false;
    }

    public void SetLockedState()
    {
        if (workshopObject.IsUnlocked())
        {
            imageIcon.SetAlpha(1);
            lockedObjects.SetActive(false);
        }
        else
        {
            // Locked items show the icon at 70% alpha with the lock overlay. Unlocked items show
            // full alpha.
            imageIcon.SetAlpha(0.70f);
            lockedObjects.SetActive(true);
        }
    }
}
