/*
 * A button for one decoration item in a scrolling house-editor list. Set and RefreshInfo decide
 * whether it shows a price, an owned quantity or a lock, using the inventory and the room's
 * current wall and floor. For draggable furniture, an upward drag past a threshold runs BeginDrag,
 * which spawns a copy of the item's prefab. OnDrag moves that copy under the finger and tints it
 * by whether the hovered tile can take it, and OnEndDrag drops it into the house or destroys it.
 * Floors and walls are not draggable; ButtonDecoration and Select apply them and keep one selected
 * button per type on the house screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonHouseItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    [HideInInspector] public DecorationItem decorationItem;
    public Image imageIcon;
    public Image imageSelected;
    public GameObject priceObjects;
    public GameObject ownedObjects;
    public GameObject lockedObjects;
    public TextMeshProUGUI textQty;
    public TextMeshProUGUI textPrice;
    public TextMeshProUGUI textMinimumStage;
    public Sprite spriteGem;
    public Image imageIconCurrency;
    [HideInInspector] public DecorationItemPrefab itemPrefab;
    public RectTransform contentTransform;

    Vector2 originalAnchoredPosition;

    RectTransform rectTransform;

    float distanceToStartDrag = 55f;

    Vector2 dragStartPos;


    /// <summary>
    /// True from a completed BeginDrag until OnEndDrag; OnDrag moves the prefab only while this is
    /// set.
    /// </summary>
    bool dragStarted;
    public bool draggable;

    UnityEngine.UI.ScrollRect parentScrollRect = null;

    InventoryItemHouse inventoryItem = null;

    /// <summary>
    /// Set on the first drag attempt of a gesture. This makes the purchase check and its
    /// notification, or the floor/wall ButtonDecoration call, run at most once per drag; OnEndDrag
    /// clears it.
    /// </summary>
    bool tryDragStarted;

    /// <summary>
    /// Counts pointer-downs on a draggable button; starting a drag resets it to -1.
    /// </summary>
    int qtyClicks;

    public bool selected;

    void Start()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
        parentScrollRect = gameObject.GetComponentInParent<ScrollRect>();
    }

    public void Set(DecorationItem decorationItem)
    {
        this.decorationItem = decorationItem;
        selected = false;
        // Floors and walls replace the room's surface by a tap instead of being placed by
        // dragging.
        draggable = decorationItem.type != DecorationItem.Type.Floor && decorationItem.type != DecorationItem.Type.Wall;
        imageIcon.sprite = decorationItem.iconSprite;
        textPrice.text = decorationItem.Price.ToString();

        if (decorationItem.priceCurrency == Prices.PriceCurrency.Gem)
        {
            imageIconCurrency.sprite = spriteGem;
            imageIconCurrency.SetNativeSize();
        }

        if (decorationItem.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, decorationItem.listColorSwap);
        }

        RefreshInfo();
    }

    public void RefreshInfo()
    {
        // A wall counts as owned if it is the room's current wall or has stock. A floor counts as
        // owned only if it is the current floor, so a floor held in inventory but not applied
        // shows its price. Items missing from inventory show locked, owned with 0 when they can't
        // be bought, or price.
        var inventoryItem = HouseEditorManager.Instance.FindItemInInventory(decorationItem);

        if (inventoryItem != null)
        {
            if (decorationItem.category == DecorationItem.Category.Wall)
            {
                if (HouseEditorManager.Instance.currentHouse.CurrentRoom.currentWall.id == decorationItem.id || inventoryItem.qty > 0)
                {
                    ShowOwned(inventoryItem.qty);
                }
                else
                {
                    ShowPrice();
                }
            }
            else if (decorationItem.category == DecorationItem.Category.Floor)
            {
                if (HouseEditorManager.Instance.currentHouse.CurrentRoom.currentFloor.id == decorationItem.id)
                {
                    ShowOwned(inventoryItem.qty);
                }
                else
                {
                    ShowPrice();
                }
            }
            else
            {
                ShowOwned(inventoryItem.qty);
            }
        }
        else
        {
            if (!decorationItem.IsUnlocked())
            {
                ShowLocked();
            }
            else
            {

                if (decorationItem.cantBuy)
                {
                    ShowOwned(0);
                }
                else
                {
                    ShowPrice();
                }
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        parentScrollRect.OnBeginDrag(eventData);
        // Stored so OnEndDrag can put the button back where it started.
        originalAnchoredPosition = rectTransform.anchoredPosition;
        dragStartPos = eventData.position;
    }

    /// <summary>
    /// Runs once the upward threshold is passed. The purchase check is made only on the first
    /// attempt; if it fails, tryDragStarted stays set, so OnDrag does not call here again during
    /// this gesture. The existing selection and any pending new item are cleared before the new
    /// copy becomes currentItemPrefab.
    /// </summary>
    void BeginDrag()
    {
        inventoryItem = HouseEditorManager.Instance.FindItemInInventory(decorationItem);

        if (!tryDragStarted)
        {
            tryDragStarted = true;
            if (!IsPurchasable()) return;
        }

        // House panning stops while the item follows the finger; OnEndDrag turns it back on.
        HouseEditorManager.Instance.houseMoveEnabled = false;

        qtyClicks = -1;
        ScreenManager.Instance.screenHouse.HideCollection();
        HouseEditorManager.Instance.TryResetSelectedItem();

        HouseEditorManager.Instance.CancelPutNewItem();

        HouseEditorManager.Instance.puttingNewItem = true;

        HouseEditorManager.Instance.RemoveSelection();

        InputManager.Instance.detectionEnabled = false;

        // The copy is created at scale 1 and depth 100, and its first sprite is moved to layer 13;
        // OnEndDrag sets that layer back to 0.
        itemPrefab = Instantiate(decorationItem.prefab);
        itemPrefab.Set(decorationItem);

        itemPrefab.transform.SetScale(1f);
        itemPrefab.SetDepth(100);

        itemPrefab.spritesRenderer[0].gameObject.layer = 13;

        HouseEditorManager.Instance.cursorItemArea.Set(itemPrefab);

        // When the inventory holds exactly one, the button switches to price, or to owned 0 for
        // items that can't be bought, while the item is held. OnEndDrag shows the quantity again
        // only if some remain.
        if (inventoryItem != null)
        {
            if (inventoryItem.qty == 1)
            {
                if (decorationItem.cantBuy)
                {
                    ShowOwned(0);
                }
                else
                {
                    ShowPrice();
                }
            }
        }

        imageIcon.enabled = false;
        HouseEditorManager.Instance.currentItemPrefab = itemPrefab;
        HouseEditorManager.Instance.currentDistanceFromFinger = HouseEditorManager.Instance.distanceFromFingerSelectingItem;

        // Marks blocked areas for this item's type during the drag; OnEndDrag clears them, passing
        // FurnitureFloor.
        HouseEditorManager.Instance.currentHouse.CurrentRoom.SetBlockedAreaState(true, itemPrefab.decorationItem.type);

        dragStarted = true;
    }

    /// <summary>
    /// Returns false and shows a balloon above the button in four cases: the item is locked by
    /// stage or by world (normal or hard), it is locked by time attack with no inventory entry, or
    /// it can't be bought and has no inventory entry. A time-attack lock with the item in inventory
    /// goes on to the cantBuy check. It reads the inventoryItem field rather than looking the item
    /// up.
    /// </summary>
    bool IsPurchasable()
    {
        if (!decorationItem.IsUnlocked())
        {

            switch (decorationItem.lockInfo)
            {
                case DecorationItem.LockInfo.Stage:

                    ScreenManager.Instance.screenNotifications.ShowBalloonNotificationWithParameters("LockedByStage", new object[] { decorationItem.minimumStage, Localization.Get("WorldName" + (((int)decorationItem.minimumWorld) - 2), true) }, transform.GetPositionCustomY(14f));
                    return false;

                case DecorationItem.LockInfo.World:

                    ScreenManager.Instance.screenNotifications.ShowBalloonNotificationWithParameters("LockedByWorld", new object[] { Localization.Get("WorldName" + (((int)decorationItem.minimumWorld) - 3), true) }, transform.GetPositionCustomY(14f));
                    return false;

                case DecorationItem.LockInfo.WorldHard:

                    ScreenManager.Instance.screenNotifications.ShowBalloonNotificationWithParameters("LockedByWorldHard", new object[] { Localization.Get("WorldName" + (((int)decorationItem.minimumWorld) - 3), true) }, transform.GetPositionCustomY(14f));
                    return false;

                case DecorationItem.LockInfo.TimeAttack:

                    if (inventoryItem == null)
                    {
                        ScreenManager.Instance.screenNotifications.ShowBalloontNotification("DecorationLockedTimeAttack", transform.GetPositionCustomY(14f));
                        return false;
                    }
                    break;
            }
        }

        if (decorationItem.cantBuy)
        {
            if (inventoryItem == null)
            {
                ScreenManager.Instance.screenNotifications.ShowBalloontNotification("CantBuyThisDecoration", transform.GetPositionCustomY(14f));
                return false;
            }
        }

        return true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Until a drag has started, OnDrag only watches for the upward threshold. Draggable items
        // then begin a drag, and floors and walls are applied once through ButtonDecoration.
        // Horizontal movement over 15 pixels still scrolls the list during this phase.
        if (!dragStarted && !tryDragStarted)
        {
            if (eventData.position.y - dragStartPos.y > distanceToStartDrag)
            {
                if (draggable)
                {
                    BeginDrag();
                }
                else
                {
                    if (!tryDragStarted)
                    {
                        tryDragStarted = true;
                        ButtonDecoration();
                    }
                }
            }

            if (Mathf.Abs(eventData.position.x - dragStartPos.x) > 15f)
            {
                parentScrollRect.OnDrag(eventData);
            }
        }

        if (!draggable) return;

        if (!dragStarted) return;

        // Placement validity is recomputed only when the hovered tile has changed; otherwise the
        // last value in canPutObjectInCurrentTile is reused. When placement is invalid, the cursor
        // area is hidden and the item is tinted.
        if (HouseEditorManager.Instance.hoverTileChanged)
        {
            if (HouseEditorManager.Instance.currentHoverTile != null)
            {
                HouseEditorManager.Instance.canPutObjectInCurrentTile = HouseEditorManager.Instance.CanDropObject(itemPrefab, HouseEditorManager.Instance.currentHoverTile.posIndex.ToVector2Int());
            }

            if (!HouseEditorManager.Instance.canPutObjectInCurrentTile)
            {
                itemPrefab.SetDepth(100); // elevate the item so will not hide behind the floor or wall

                HouseEditorManager.Instance.cursorItemArea.Disable();
            }

            itemPrefab.ChangeColor(HouseEditorManager.Instance.canPutObjectInCurrentTile);
        }

        if (itemPrefab != null)
        {
            // The item follows the pointer, offset by currentDistanceFromFinger. z is set to the
            // camera's distance to this button's plane so that ScreenToWorldPoint lands on that
            // plane.
            var mousePos = Input.mousePosition + new Vector3(HouseEditorManager.Instance.currentDistanceFromFinger.x, HouseEditorManager.Instance.currentDistanceFromFinger.y, 0f);
            mousePos.z = transform.position.z - CameraController.Instance.cameraTransform.position.z;

            itemPrefab.transform.position = CameraController.Instance._camera.ScreenToWorldPoint(mousePos);

            if (HouseEditorManager.Instance.currentHoverTile != null && HouseEditorManager.Instance.canPutObjectInCurrentTile)
            {
                if (HouseEditorManager.Instance.hoverTileChanged)
                {
                    HouseEditorManager.Instance.cursorItemArea.UpdateCursor(itemPrefab, HouseEditorManager.Instance.currentHoverTile.transform.localPosition);
                    // On a valid new tile, the cursor snaps to it and the depth follows the tile's
                    // second index; wall furniture also takes the tile's direction.
                    itemPrefab.SetDepth(HouseEditorManager.Instance.currentHoverTile.posIndex[1]);

                    if (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
                    {
                        itemPrefab.SetCurrentRotation(HouseEditorManager.Instance.currentHoverTile.direction);
                    }
                }
            }
        }

        if (HouseEditorManager.Instance.hoverTileChanged)
        {
            // Cleared after this call so the tile checks above run once per change.
            HouseEditorManager.Instance.hoverTileChanged = false;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        parentScrollRect.OnEndDrag(eventData);
        // These resets run even when no drag started, so a failed purchase check or a floor tap
        // does not block the next gesture.
        qtyClicks = -1;
        tryDragStarted = false;

        if (!draggable || !dragStarted) return;
        // Collection items keep the collection open while others close it; the collection hidden
        // in BeginDrag is then shown again.
        if (!decorationItem.isCollection)
        {
            ScreenManager.Instance.screenHouse.CloseCollection();
        }
        ScreenManager.Instance.screenHouse.ShowCollection();
        dragStarted = false;

        HouseEditorManager.Instance.houseMoveEnabled = true;

        contentTransform.localPosition = Vector2.zero;
        rectTransform.anchoredPosition = originalAnchoredPosition;

        contentTransform.SetScale(1f);

        imageIcon.enabled = true;
        HouseEditorManager.Instance.isDragging = false;

        itemPrefab.spritesRenderer[0].gameObject.layer = 0;

        // A successful drop selects the copy, adds it to the house and places it; otherwise the
        // copy is destroyed.
        if (HouseEditorManager.Instance.TryDropObject(itemPrefab))
        {
            HouseEditorManager.Instance.SetSelectedItem(itemPrefab);

            HouseEditorManager.Instance.AddItemToHouse(itemPrefab);

            HouseEditorManager.Instance.PutSelectedItem();
        }
        else
        {
            Destroy(itemPrefab.gameObject);
        }

        HouseEditorManager.Instance.cursorItemArea.Disable();

        HouseEditorManager.Instance.currentItemPrefab = null;

        HouseEditorManager.Instance.currentDistanceFromFinger = Vector2.zero;

        HouseEditorManager.Instance.currentHouse.CurrentRoom.SetBlockedAreaState(false, DecorationItem.Type.FurnitureFloor);

        if (inventoryItem != null)
        {
            if (inventoryItem.qty > 0)
            {
                ShowOwned(inventoryItem.qty);
            }
            inventoryItem = null;
        }
    }

    /// <summary>
    /// Only draggable items are counted. From 0, the second press shows a hint to drag rather than
    /// tap, and the counter restarts at 0. After a drag sets it to -1, three presses are needed.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (draggable)
        {
            qtyClicks++;
            if (qtyClicks == 2)
            {
                qtyClicks = 0;

                if (decorationItem.IsUnlocked())
                {
                    ScreenManager.Instance.screenNotifications.ShowBalloontNotification("AlertDragHouseItem", transform.GetPositionCustomY(14f));
                }
            }
        }
    }

    public void ButtonDecoration()
    {
        if (!IsPurchasable()) return;

        // Draggable items are placed by dragging, not tapping. A tap while the list still moves at
        // a horizontal speed of 10 or more is ignored.
        if (draggable || Mathf.Abs(parentScrollRect.velocity.x) >= 10f) return;

        HouseEditorManager.Instance.TryResetSelectedItem();
        HouseEditorManager.Instance.ChangeDecoration(decorationItem, this);
        Select();
    }

    /// <summary>
    /// For a wall or floor that is not yet selected, one inventory unit is used when any remain,
    /// unless dontRemoveItem is set; with none left, the price is shown. Reselecting a selected
    /// button uses no unit. The previously selected floor or wall button is then deselected, and
    /// this one takes its place on the house screen.
    /// </summary>
    public void Select(bool dontRemoveItem = false)
    {
        var inventoryItem = HouseEditorManager.Instance.GetInventoryItemById(decorationItem.category, decorationItem.id);
        if (inventoryItem != null)
        {
            if (decorationItem.category == DecorationItem.Category.Wall || decorationItem.category == DecorationItem.Category.Floor)
            {

                if (!selected)
                {
                    if (inventoryItem.qty > 0)
                    {
                        if (!dontRemoveItem)
                        {
                            inventoryItem.qty--;
                        }

                        ShowOwned(inventoryItem.qty);
                    }
                    else
                    {
                        ShowPrice();
                    }
                }
            }
        }

        if (decorationItem.type == DecorationItem.Type.Floor)
        {
            ScreenManager.Instance.screenHouse.currentButtonFloorSelected.Deselect();
            ScreenManager.Instance.screenHouse.currentButtonFloorSelected = this;
        }
        else if (decorationItem.type == DecorationItem.Type.Wall)
        {
            ScreenManager.Instance.screenHouse.currentButtonWallSelected.Deselect();
            ScreenManager.Instance.screenHouse.currentButtonWallSelected = this;
        }

        imageSelected.enabled = true;

        if (!decorationItem.isCollection)
        {
            ScreenManager.Instance.screenHouse.CloseCollection();
        }

        selected = true;
    }

    public void Deselect()
    {
        imageSelected.enabled = false;

        selected = false;
    }

    public void ShowPrice()
    {
        imageIcon.SetAlpha(1f);

        ownedObjects.SetActive(false);
        priceObjects.SetActive(true);
        lockedObjects.SetActive(false);
    }

    public void ShowOwned(int qty)
    {
        imageIcon.SetAlpha(1f);

        textQty.text = qty.ToString();

        priceObjects.SetActive(false);
        ownedObjects.SetActive(true);
        lockedObjects.SetActive(false);
    }

    public void ShowLocked()
    {
        imageIcon.SetAlpha(0.7f);

        if (decorationItem.lockInfo == DecorationItem.LockInfo.Stage)
        {
            // The world number is minimumWorld's enum value minus one, so a value of 3 with stage
            // 5 shows "2-5"; other lock kinds show no text.
            textMinimumStage.text = string.Format("{0}-{1}", ((int)decorationItem.minimumWorld - 1), decorationItem.minimumStage);
        }
        else
        {
            textMinimumStage.text = string.Empty;
        }

        priceObjects.SetActive(false);
        ownedObjects.SetActive(false);
        lockedObjects.SetActive(true);
    }
}
