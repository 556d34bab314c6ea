using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine.Rendering;
using Firebase;
using Firebase.Analytics;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class HouseEditorManager : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler
{
    public bool logEnabled;

    public bool houseEditEnabled;
    public bool houseMoveEnabled;
    public bool testingHouse;
    public DecorationItemList[] itemLists; // category -> decoration list
    public Transform houseParent;
    public PlayerHouse[] prefabHouses;
    public PlayerHouse currentHouse;
    public int currentHouseSize;
    public int currentHouseUpgraded;
    public CursorSelectedItem cursorSelectedItem;
    public CursorItemArea cursorItemArea;
    private Transform currentHoverTileTransform;
    public bool puttingNewItem;
    public bool hoverTileChanged;
    public bool canPutObjectInCurrentTile;
    public DecorationItemPrefab currentItemPrefab;
    public DecorationItemPrefab selectedItem;
    public HouseTileCollider currentHoverTile;
    public LayerMask layerMaskHouseTile, layerMaskMoveItem, layerMaskMoveHouse;
    public DecorationItem lastOwnedWallSelected, lastOwnedFloorSelected;
    public ButtonHouseItem lastOwnedWallButtonSelected, lastOwnedFloorButtonSelected;
    DecorationItem wallInCart, floorInCart;
    public FriendHouseInfo searchedHouse;
    public int currentIndexLoadedFriendHouse, totalPriceInGems, totalPriceInCoins;
    public GameObject cameraDepth2;
    public bool haveMadeChanges;
    public readonly Vector2 distanceFromFingerSelectingItem = new Vector2(-32f, 64);
    public Vector2 currentDistanceFromFinger = Vector2.zero;

    private static HouseEditorManager instance;
    /* Static variable that needs to be assigned with our instance.*/

    public static int[] tierPricesInCoins = new int[] { 1, 20, 30, 40, 50, 50, 50, 50, 50 };
    public static int[] tierPricesInGems = new int[] { 0, 20, 30, 40, 50, 50, 50, 50, 50 };

    public static HouseEditorManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<HouseEditorManager>();
            }
            return instance;
        }
    }
    public DecorationItemPrefab currentDraggingItem;
    Vector2 startDragItemPosition, mousePosWhenClick;
    public bool isDragging;
    Vector3 lastDragPosition;
    float timeStartHold;
    bool dragHouseStarted;
    Vector2 itemPositionWhenStartRotate;
    Extensions.Vector2Int itemPosIndexWhenStartRotate;
    Extensions.Direction itemRotationWhenStartRotate;
    bool objectGotRotated;
    public bool canPutObjectAfterChanges;
    public Vector3 lastHouseParentPosition;

    public List<DecorationItemPrefab> itemsInCart = new List<DecorationItemPrefab>();
    public List<InventoryItemHouse> itemsInInventory = new List<InventoryItemHouse>();

    public bool isActive = true;

    public PlayerHouse loadedFriendHouse;
    public PlayerFriend playerFriend;
    Vector2 minHousePosition = new Vector2(-6f, -4f), maxHousePosition = new Vector2(5f, 4f);
    public List<FriendHouseInfo> randomHouses = new List<FriendHouseInfo>();
    string[] friendHousesToTest = new string[]
    {
        "0|3;4;4,2,5,1,3/2,1,4,6,3/0,7,2,2,2/0,9,7,3,2/0,4,6,2,2/2,2,2,3,1/0,7,3,2,2/0,5,4,2,3/&",
        "1|1;1;2,2,2,6,1/2,2,6,3,1/2,2,2,3,1/2,2,6,6,1/0,22,2,3,3/0,23,7,3,3/0,22,3,3,3/0,23,6,3,3/0,2,7,6,2/0,2,2,6,2/0,3,6,6,2/0,16,3,6,2/&",
        "0|9;5;0,32,2,3,2/3,1,4,2,1/1,1,6,2,1/0,1,7,3,2/0,1,6,3,2/2,1,4,5,1/4,2,8,3,0/3,10,5,2,3/&",
        "0|8;2;1,1,3,5,3/0,1,2,4,2/0,1,2,5,2/3,1,7,2,1/5,1,6,2,1/&",
        "0|7;2;5,1,2,2,1/0,13,3,2,3/0,13,2,3,1/1,11,3,3,1/0,13,3,4,2/0,13,4,3,0/1,1,6,2,0/0,1,5,2,1/0,1,6,3,2/0,1,7,3,2/&",
        "0|7;21;2,18,3,6,1/1,16,6,3,1/4,5,1,4,1/4,5,4,1,3/4,5,8,4,0/0,30,6,2,1/0,32,2,3,2/4,5,5,1,3/3,6,7,6,2/&"
    };

    public struct FriendHouseInfo
    {
        public int playerId;
        public string playerIdBase36;
        public string playerName;
        public string stringHouse;
        public int avatar;
        public string playerEquipedEquipments;

        public FriendHouseInfo(int playerId, string playerName, string stringHouse, int avatar, string playerEquipedEquipments)
        {
            this.playerId = playerId;
            StringBuilder sb = new StringBuilder(Base36.Encode(playerId));

            if (sb.Length == 2)
                sb.Insert(0, "00");
            else if (sb.Length == 3)
                sb.Insert(0, "0");

            this.playerIdBase36 = sb.ToString();
            this.playerName = playerName;
            this.stringHouse = stringHouse;
            this.avatar = Mathf.Clamp(avatar, 1, 999);
            this.playerEquipedEquipments = playerEquipedEquipments;
        }

        public int HouseSize
        {
            get { return int.Parse(stringHouse[0].ToString()); }
        }
    }

    public bool CartHaveItems()
    {
        return itemsInCart.Count > 0 || (floorInCart != null && floorInCart.id > 0) || (wallInCart != null && wallInCart.id > 0);
    }

    private void Awake()
    {
        instance = this;
        if (cameraDepth2 != null)
            cameraDepth2.SetActive(false);

        gameObject.SetActive(false);
        cursorSelectedItem.Disable();
    }

    // Update is called once per frame
    void Update()
    {
        if (!isActive)
            return;

        Vector2 touchPos = Vector2.zero;
        Ray ray = new Ray();

        if (Input.touchCount > 0)
        {
            ray = CameraController.Instance._camera.ScreenPointToRay(Input.GetTouch(0).position + currentDistanceFromFinger);
            touchPos = Input.GetTouch(0).position;
        }

        bool hasSelectedItem = false;
        RaycastHit hit;
        if (houseEditEnabled)
        {
            if (Physics.Raycast(ray, out hit, 999, layerMaskHouseTile))
            {
                if (currentHoverTile != null)
                    currentHoverTile.OnHover(false);

                if (currentHoverTileTransform != hit.transform || currentHoverTile == null)
                {
                    currentHoverTileTransform = hit.transform;
                    currentHoverTile = hit.transform.GetComponent<HouseTileCollider>();
                    currentHoverTile.OnHover(true);
                    hoverTileChanged = true;
                }
                if (Input.GetMouseButtonDown(0))
                {
                    // Cannot put object about anything but floor and carpet
                    if (LocationManager.Instance.GetAboveFloorTransform(currentHoverTile.posIndex) == null && LocationManager.Instance.FloorIsEmpty(currentHoverTile.posIndex))
                    {

                    }
                    else
                    {
                        DecorationItemPrefab prefab;

                        if (!LocationManager.Instance.AboveFloorIsEmpty(currentHoverTile.posIndex))
                            prefab = LocationManager.Instance.GetAboveFloorTransform(currentHoverTile.posIndex).GetComponent<DecorationItemPrefab>();
                        else
                            prefab = LocationManager.Instance.GetFloorTransform(currentHoverTile.posIndex).GetComponent<DecorationItemPrefab>();

                        currentDraggingItem = prefab;

                        if (prefab.decorationItem.type == DecorationItem.Type.Carpet && Physics.Raycast(ray, out hit, 99f, layerMaskMoveItem))
                        {
                            DecorationItemPrefab itemPrefab = hit.transform.parent.GetComponent<DecorationItemPrefab>();
                            if (itemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor)
                            {
                                currentDraggingItem = itemPrefab;
                            }
                        }

                        currentDraggingItem.spritesParent.DOKill();
                        currentDraggingItem.spritesParent.SetScale(1);
                        currentDraggingItem.spritesParent.DOScale(1.2f, 0.1f).SetEase(Ease.Linear);

                        if (puttingNewItem)
                        {
                            if (selectedItem != currentDraggingItem)
                            {
                                CancelPutNewItem();
                            }
                        }
                        else
                        {
                            TryResetSelectedItem();
                        }
                        SetSelectedItem(currentDraggingItem);
                    }
                }
            }
            else
            {
                if (currentHoverTile != null)
                {
                    currentHoverTile.OnHover(false);
                    currentHoverTile = null;
                    currentHoverTileTransform = null;
                    cursorItemArea.Disable();

                    if (isDragging && currentDraggingItem != null)
                        currentDraggingItem.ChangeColor(false);
                    else if (currentItemPrefab != null)
                        currentItemPrefab.ChangeColor(false);
                }
            }
        }

        // CLICK FURNITURE
        if (houseEditEnabled && Physics.Raycast(ray, out hit, 99f, layerMaskMoveItem))
        {
            if (currentHoverTile != null)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    timeStartHold = Time.time;
                    mousePosWhenClick = touchPos;
                    canPutObjectAfterChanges = true;

                    if (currentDraggingItem == null)
                    {
                        currentDraggingItem = selectedItem;
                    }

                    startDragItemPosition = currentDraggingItem.transform.localPosition;
                }
                if (Input.GetMouseButton(0) && !isDragging)
                {
                    if (Vector2.Distance(mousePosWhenClick, touchPos) > 15 || Time.time - timeStartHold > 0.25f)
                    {
                        if (!hasSelectedItem)
                        {
                            currentHouse.CurrentRoom.RemoveItem(currentHoverTile.posIndex, true, currentDraggingItem);
                        }
                        else
                        {
                            if (!objectGotRotated)
                            {
                                currentHouse.CurrentRoom.RemoveItem(currentHoverTile.posIndex, true, currentDraggingItem);
                            }
                        }

                        objectGotRotated = false;
                        cursorItemArea.Set(currentDraggingItem);
                        ScreenManager.Instance.screenHouse.CloseCollection();
                        // Set position dragged after select something
                        cursorSelectedItem.EnableSprites();
                        ScreenManager.Instance.screenHouse.removeItemArea.SetEnable(true);
                        isDragging = true;
                        if (currentDraggingItem.moreThanOneTile)
                        {
                            Vector3 viewSpace = touchPos;
                            viewSpace.z = transform.position.z - CameraController.Instance.cameraTransform.position.z;
                            currentDistanceFromFinger = (Vector2)(CameraController.Instance._camera.ScreenToWorldPoint(viewSpace) - currentDraggingItem.transform.position)
                                * (-32 * (int)(CameraController.Instance.currentViewportResoltuion.x / 320));
                        }
                        if (currentDraggingItem != null)
                        {
                            currentHouse.CurrentRoom.SetBlockedAreaState(true, currentDraggingItem.decorationItem.type);
                            currentDraggingItem.spritesRenderer[0].GetComponent<Transform>().gameObject.layer = 13;
                        }
                    }
                }
                if (Input.GetMouseButtonUp(0))
                {
                    currentDraggingItem.spritesParent.DOScale(1, 0.1f);

                    if (!isDragging)
                    {
                        if (selectedItem != null)
                        {
                            if (selectedItem.decorationItem.type != DecorationItem.Type.FurnitureWall)
                            {
                                TryRotateObject();
                            }
                            ConfirmChanges();
                            currentDraggingItem = null;
                        }
                    }
                }
            }
        }
        else if (!isDragging && houseMoveEnabled)
        {
            if (touchPos.y > Screen.height * (ScreenManager.Instance.screenHouse.collectionIsOpen ? 0.4f : 0.28f) && Physics.Raycast(ray, out hit, 99f, layerMaskMoveHouse))
            {
                Vector3 viewSpace = touchPos;
                if (Input.GetMouseButtonDown(0))
                {
                    lastDragPosition = CameraController.Instance._camera.ScreenToWorldPoint(viewSpace);
                    dragHouseStarted = true;
                }
                if (Input.GetMouseButton(0) && dragHouseStarted)
                {
                    houseParent.transform.position = houseParent.transform.position + (CameraController.Instance._camera.ScreenToWorldPoint(viewSpace) - lastDragPosition);
                    lastDragPosition = CameraController.Instance._camera.ScreenToWorldPoint(viewSpace);
                }
                if (Input.GetMouseButtonUp(0))
                {
                    DragHouseEnd();
                }
            }
            else
            {
                if (Input.GetMouseButtonUp(0))
                {
                    DragHouseEnd();
                }
            }
        }

        if (houseEditEnabled && hoverTileChanged && !isDragging && Input.GetMouseButtonUp(0) && currentDraggingItem != null)
        {
            currentDraggingItem.spritesParent.DOScale(1, 0.1f);
        }
        if (isDragging && houseEditEnabled)
        {
            if (currentDraggingItem != null)
            {
                if (Input.GetMouseButton(0))
                {
                    if (hoverTileChanged)
                    {
                        if (currentHoverTile != null)
                        {
                            canPutObjectInCurrentTile = CanDropObject(currentDraggingItem, currentHoverTile.posIndex.ToVector2Int());
                            currentDraggingItem.ChangeColor(canPutObjectInCurrentTile);
                            cursorItemArea.Disable();
                        }
                    }
                    Vector3 viewSpace = touchPos + (Vector2)currentDistanceFromFinger;
                    viewSpace.z = transform.position.z - CameraController.Instance.cameraTransform.position.z;
                    currentDraggingItem.transform.position = CameraController.Instance._camera.ScreenToWorldPoint(viewSpace);

                    if (currentHoverTile != null && canPutObjectInCurrentTile)
                    {
                        if (hoverTileChanged)
                        {
                            cursorItemArea.UpdateCursor(currentDraggingItem, currentHoverTile.transform.localPosition);
                            currentDraggingItem.SetDepth(currentHoverTile.posIndex[1]);
                            if (currentDraggingItem.decorationItem.type == DecorationItem.Type.FurnitureWall)
                            {
                                currentDraggingItem.SetCurrentRotation(currentHoverTile.direction);
                            }
                        }
                    }
                    if (hoverTileChanged)
                    {
                        hoverTileChanged = false;
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    currentDraggingItem.spritesParent.DOScale(1, 0.1f);

                    currentDistanceFromFinger = new Vector2(0, 0);
                    if (ScreenManager.Instance.screenHouse.removeItemArea.isHover)
                    {
                        MasterAudio.PlaySoundAndForget("misc_house_removeItem");
                        RemoveItemFromHouse(currentDraggingItem);
                        Destroy(currentDraggingItem.gameObject);
                    }
                    else
                    {
                        if (itemsInCart.Count == 0 && floorInCart.id < 0 && wallInCart.id < 0)
                            ScreenManager.Instance.screenHouse.DisableBuyButton();

                        if (!TryDropObject(currentDraggingItem))
                        {
                            ResetItemToLastDropPosition();
                        }
                    }
                    ScreenManager.Instance.screenHouse.removeItemArea.SetEnable(false);

                    currentHouse.CurrentRoom.SetBlockedAreaState(false, DecorationItem.Type.FurnitureFloor);
                    currentDraggingItem.spritesRenderer[0].GetComponent<Transform>().gameObject.layer = 0;
                    currentDraggingItem.ChangeColor(true);
                    currentDraggingItem = null;
                    isDragging = false;
                    RemoveSelection();
                    cursorItemArea.Disable();
                }
            }
        }
    }

    public void LoadEditMode()
    {
        floorInCart = new DecorationItem(-1);
        wallInCart = new DecorationItem(-1);
        lastOwnedFloorSelected = currentHouse.CurrentRoom.currentFloor;
        lastOwnedWallSelected = currentHouse.CurrentRoom.currentWall;
        lastOwnedFloorButtonSelected = ScreenManager.Instance.screenHouse.SelectButtonHouseItem(currentHouse.CurrentRoom.currentFloor, true);
        lastOwnedWallButtonSelected = ScreenManager.Instance.screenHouse.SelectButtonHouseItem(currentHouse.CurrentRoom.currentWall, true);
        InventoryItemHouse item = GetInventoryItemById(lastOwnedFloorButtonSelected.decorationItem.category, lastOwnedFloorButtonSelected.decorationItem.id);
        if (item != null)
        {
            lastOwnedFloorButtonSelected.ShowOwned(item.qty);
        }
        item = GetInventoryItemById(lastOwnedWallButtonSelected.decorationItem.category, lastOwnedWallButtonSelected.decorationItem.id);
        if (item != null)
        {
            lastOwnedWallButtonSelected.ShowOwned(item.qty);
        }
        currentHouse.SetEditMode(true);

        if (logEnabled)
            print("LOAD EDIT MODE");
    }

    private void DragHouseEnd()
    {
        dragHouseStarted = false;
        Vector2 returnPos = (Vector2)houseParent.localPosition;
        if (houseParent.localPosition.x > maxHousePosition.x)
        {
            returnPos.x = maxHousePosition.x;
        }
        else if (houseParent.localPosition.x < minHousePosition.x)
        {
            returnPos.x = minHousePosition.x;
        }
        if (houseParent.localPosition.y > maxHousePosition.y)
        {
            returnPos.y = maxHousePosition.y;
        }
        else if (houseParent.localPosition.y < minHousePosition.y)
        {
            returnPos.y = minHousePosition.y;
        }
        houseParent.DOLocalMove(returnPos, 0.2f);
    }

    public void TryResetSelectedItem()
    {
        if (objectGotRotated)
        {
            if (selectedItem != null && selectedItem != currentDraggingItem)
            {
                if (!CanDropObject(selectedItem, selectedItem.currentPosIndex))
                {
                    selectedItem.SetCurrentRotation(itemRotationWhenStartRotate);
                    selectedItem.currentPosIndex = itemPosIndexWhenStartRotate;
                    selectedItem.transform.localPosition = itemPositionWhenStartRotate;
                    selectedItem.ChangeColor(true);
                }
                currentHouse.CurrentRoom.AddItem(selectedItem.currentPosIndex.ToIntArray(), selectedItem, selectedItem.transform.localPosition);
                objectGotRotated = false;
            }
        }
    }

    public void ResetItemToLastDropPosition()
    {
        if (selectedItem != null)
        {
            if (!CanDropObject(selectedItem, selectedItem.currentPosIndex))
            {
                selectedItem.SetCurrentRotation(itemRotationWhenStartRotate);
                selectedItem.currentPosIndex = itemPosIndexWhenStartRotate;
                selectedItem.transform.localPosition = itemPositionWhenStartRotate;
                selectedItem.ChangeColor(true);
                currentHouse.CurrentRoom.AddItem(selectedItem.currentPosIndex.ToIntArray(), selectedItem, selectedItem.transform.localPosition);
            }
            else
            {
                currentHouse.CurrentRoom.AddItem(currentDraggingItem.currentPosIndex.ToIntArray(), currentDraggingItem, startDragItemPosition);
            }
        }
    }

    public bool TryDropObject(DecorationItemPrefab decorationItemPrefab)
    {

        if (currentHoverTile == null)
        {
            return false;
        }
        if (!CanDropObject(decorationItemPrefab, currentHoverTile.posIndex.ToVector2Int()))
        {
            MasterAudio.PlaySoundAndForget("misc_house_placeItemInvalidPosition");
            return false;
        }

        currentHouse.CurrentRoom.AddItem(currentHoverTile.posIndex, decorationItemPrefab, currentHoverTile.transform.localPosition);
        MasterAudio.PlaySoundAndForget("misc_house_placeItem");
        return true;
    }

    public bool CanDropObject(DecorationItemPrefab decorationItemPrefab, Extensions.Vector2Int posToDrop)
    {
        bool result = true;

        if (decorationItemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor
                || decorationItemPrefab.decorationItem.type == DecorationItem.Type.Carpet
                || decorationItemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
        {
            if (decorationItemPrefab.moreThanOneTile)
            {
                for (int x = 0; x < Mathf.Abs(decorationItemPrefab.CustomSize.x); x++)
                {
                    for (int y = 0; y < Mathf.Abs(decorationItemPrefab.CustomSize.y); y++)
                    {
                        if (decorationItemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor)
                        {
                            if (!LocationManager.Instance.AboveFloorIsTotallyEmpty(new int[] { posToDrop.x + x, posToDrop.y - y }))
                            {
                                result = false;
                                break;
                            }
                        }
                        if (decorationItemPrefab.decorationItem.type == DecorationItem.Type.Carpet)
                        {
                            if (!LocationManager.Instance.FloorIsEmpty(new int[] { posToDrop.x + x, posToDrop.y - y })
                                || LocationManager.Instance.GetAboveFloorId(new int[] { posToDrop.x + x, posToDrop.y - y }) == "W")
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (decorationItemPrefab.decorationItem.type == DecorationItem.Type.FurnitureFloor)
                {
                    if (!LocationManager.Instance.AboveFloorIsTotallyEmpty(posToDrop.ToIntArray()))
                    {
                        result = false;
                    }
                }
                else
                {
                    if (decorationItemPrefab.decorationItem.type == DecorationItem.Type.Carpet)
                    {
                        if (!LocationManager.Instance.FloorIsEmpty(posToDrop.ToIntArray())
                            || LocationManager.Instance.GetAboveFloorId(posToDrop.ToIntArray()) == "W")
                        {
                            result = false;
                        }
                    }

                    if (decorationItemPrefab.decorationItem.type == DecorationItem.Type.FurnitureWall)
                    {
                        if (LocationManager.Instance.GetAboveFloorId(posToDrop.ToIntArray()) != "W")
                        {
                            result = false;
                        }
                    }
                }
            }
        }

        return result;
    }

    public void ChangeDecoration(DecorationItem decorationItem, ButtonHouseItem buttonHouseItem)
    {
        if (decorationItem == wallInCart ||
            decorationItem == floorInCart ||
            decorationItem == currentHouse.CurrentRoom.currentFloor ||
            decorationItem == currentHouse.CurrentRoom.currentWall)
            return;

        if (decorationItem.type == DecorationItem.Type.Floor)
        {
            currentHouse.CurrentRoom.ChangeFloor(decorationItem);
        }
        else if (decorationItem.type == DecorationItem.Type.Wall)
        {
            currentHouse.CurrentRoom.ChangeWall(decorationItem);
        }

        InventoryItemHouse inventoryItem = itemsInInventory.Find(x => x.category == decorationItem.category && x.id == decorationItem.id);

        if (decorationItem.category == DecorationItem.Category.Wall && wallInCart.id != -1)
        {
            if (wallInCart.priceCurrency == Prices.PriceCurrency.Coin)
            {
                totalPriceInCoins -= wallInCart.Price;
            }
            else
            {
                totalPriceInGems -= wallInCart.Price;
            }
        }
        if (decorationItem.category == DecorationItem.Category.Floor && floorInCart.id != -1)
        {
            if (floorInCart.priceCurrency == Prices.PriceCurrency.Coin)
            {
                totalPriceInCoins -= floorInCart.Price;
            }
            else
            {
                totalPriceInGems -= floorInCart.Price;
            }
        }

        if (decorationItem.category == DecorationItem.Category.Wall)
        {
            if (lastOwnedWallButtonSelected != null)
            {
                if (logEnabled)
                    print("Last wall is: " + lastOwnedWallButtonSelected.decorationItem.id + "/Update button: " + lastOwnedWallButtonSelected.name);
                InventoryItemHouse item = itemsInInventory.Find(x => x.category == lastOwnedWallButtonSelected.decorationItem.category && x.id == lastOwnedWallButtonSelected.decorationItem.id);
                if (item != null)
                {
                    item.qty += 1;
                    if (logEnabled)
                        print("Add 1 of " + lastOwnedWallButtonSelected.decorationItem.referemceName + "/Qty: " + item.qty);
                    lastOwnedWallButtonSelected.ShowOwned(item.qty);
                }
                else
                {
                    AddDecorationToInventory(lastOwnedWallButtonSelected.decorationItem, 1);
                    lastOwnedWallButtonSelected.ShowOwned(1);
                }
                lastOwnedWallButtonSelected = null;
            }
        }

        if (decorationItem.category == DecorationItem.Category.Floor)
        {
            if (lastOwnedFloorButtonSelected != null)
            {
                if (logEnabled)
                    print("Last Floor is: " + lastOwnedFloorButtonSelected.decorationItem.id + "/Update button: " + lastOwnedFloorButtonSelected.name);
                InventoryItemHouse item = itemsInInventory.Find(x => x.category == lastOwnedFloorButtonSelected.decorationItem.category && x.id == lastOwnedFloorButtonSelected.decorationItem.id);
                if (item != null)
                {
                    item.qty += 1;
                    if (logEnabled)
                        print("Add 1 of " + lastOwnedFloorButtonSelected.decorationItem.referemceName + "/Qty: " + item.qty);
                    lastOwnedFloorButtonSelected.ShowOwned(item.qty);
                }
                else
                {
                    AddDecorationToInventory(lastOwnedFloorButtonSelected.decorationItem, 1);
                    lastOwnedFloorButtonSelected.ShowOwned(1);
                }
                lastOwnedFloorButtonSelected = null;
            }
        }

        if (inventoryItem != null && inventoryItem.qty > 0)
        {
            haveMadeChanges = true;
            if (decorationItem.type == DecorationItem.Type.Wall)
            {
                wallInCart = new DecorationItem(-1);
                lastOwnedWallSelected = decorationItem;
                lastOwnedWallButtonSelected = buttonHouseItem;
            }
            else
            {
                floorInCart = new DecorationItem(-1);
                lastOwnedFloorSelected = decorationItem;
                lastOwnedFloorButtonSelected = buttonHouseItem;
            }
        }
        else
        {
            if (decorationItem.type == DecorationItem.Type.Wall)
                wallInCart = decorationItem;
            else
                floorInCart = decorationItem;

            if (decorationItem.priceCurrency == Prices.PriceCurrency.Coin)
                totalPriceInCoins += decorationItem.Price;
            else
                totalPriceInGems += decorationItem.Price;
            ScreenManager.Instance.screenHouse.EnableBuyButton();
        }

        if (itemsInCart.Count == 0 && floorInCart.id < 0 && wallInCart.id < 0)
            ScreenManager.Instance.screenHouse.DisableBuyButton();

        ScreenManager.Instance.screenHouse.UpdateTotalPrice(totalPriceInCoins, totalPriceInGems);
    }
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (currentItemPrefab != null)
            TryDropObject(currentItemPrefab);
        currentItemPrefab = null;
        currentDistanceFromFinger = Vector2.zero;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void TryRotateObject()
    {
        Extensions.Direction currentDirection = Extensions.Direction.Right;
        Extensions.Vector2Int currentPositionIndex = new Extensions.Vector2Int();
        Vector2 currentPosition = Vector2.zero;

        if (!objectGotRotated)
        {
            if (itemsInCart.Count == 0 && floorInCart.id < 0 && wallInCart.id < 0)
                ScreenManager.Instance.screenHouse.DisableBuyButton();

            currentDirection = selectedItem.currentRotation;
            currentPositionIndex = selectedItem.currentPosIndex;
            currentPosition = selectedItem.transform.localPosition;
            itemRotationWhenStartRotate = currentDirection;
            itemPosIndexWhenStartRotate = currentPositionIndex;
            itemPositionWhenStartRotate = currentPosition;
            objectGotRotated = true;
            currentHouse.CurrentRoom.RemoveItem(selectedItem.currentPosIndex.ToIntArray(), true, selectedItem);
        }
        selectedItem.Rotate();

        if (CanDropObject(selectedItem, selectedItem.currentPosIndex))
        {
            selectedItem.spritesRenderer[0].color = Color.white;
            canPutObjectAfterChanges = true;
        }
        else
        {
            selectedItem.spritesRenderer[0].color = new Color(1f, 0.3f, 0.3f, 0.5f);
            canPutObjectAfterChanges = false;
        }
        cursorSelectedItem.SetSpritesPosition(selectedItem);
        cursorSelectedItem.UpdateColliderPosition(selectedItem);
        haveMadeChanges = true;
    }

    public void PutSelectedItem()
    {
        if (objectGotRotated)
        {
            if (!canPutObjectAfterChanges)
            {
                if (logEnabled)
                    Debug.Log("YOU CANT PUT THIS OBJECT HERE!!");
            }
            else
            {
                currentHouse.CurrentRoom.AddItem(selectedItem.currentPosIndex.ToIntArray(), selectedItem, selectedItem.transform.localPosition);
                RemoveSelection();
                puttingNewItem = false;
            }
        }
        else
        {
            RemoveSelection();
            puttingNewItem = false;
        }
    }

    public void AddItemToHouse(DecorationItemPrefab itemPrefab)
    {
        InventoryItemHouse inventoryItemHouse = itemsInInventory.Find(x => x.category == itemPrefab.decorationItem.category && x.id == itemPrefab.decorationItem.id);

        if (inventoryItemHouse != null)
        {
            inventoryItemHouse.qty--;
            if (inventoryItemHouse.qty == 0)
            {
                itemsInInventory.Remove(inventoryItemHouse);
            }
            if (itemsInCart.Count == 0 && floorInCart.id < 0 && wallInCart.id < 0)
                ScreenManager.Instance.screenHouse.DisableBuyButton();

            haveMadeChanges = true;
        }
        else
        {
            itemsInCart.Add(itemPrefab);

            if (itemPrefab.decorationItem.priceCurrency == Prices.PriceCurrency.Coin)
            {
                totalPriceInCoins += itemPrefab.decorationItem.Price;
            }
            else
            {
                totalPriceInGems += itemPrefab.decorationItem.Price;
            }

            ScreenManager.Instance.screenHouse.UpdateTotalPrice(totalPriceInCoins, totalPriceInGems);

            ScreenManager.Instance.screenHouse.EnableBuyButton();
        }
    }

    public void RemoveItemFromHouse(DecorationItemPrefab itemPrefab)
    {
        bool itemRemoved = itemsInCart.Remove(itemPrefab);
        DecorationItem decorationItem = itemPrefab.decorationItem;
        InventoryItemHouse inventoryItemHouse = itemsInInventory.Find(x => x.category == decorationItem.category && x.id == decorationItem.id);


        if (logEnabled)
        {
            if (itemRemoved)
            {
                print("REMOVE ITEM FROM CART");
            }
        }

        if (!itemRemoved)
        {
            int indexTry = itemsInCart.FindIndex(x => x.decorationItem.category == itemPrefab.decorationItem.category && x.decorationItem.id == itemPrefab.decorationItem.id);
            if (indexTry >= 0)
            {
                itemsInCart.RemoveAt(indexTry);
                itemRemoved = true;
            }
        }

        if (!itemRemoved)
        {
            if (inventoryItemHouse != null)
            {
                inventoryItemHouse.qty++;
                if (logEnabled)
                {
                    print("ITEM IS IN INVENTORY. JUST ADD +1");
                }
            }
            else
            {
                itemsInInventory.Add(new InventoryItemHouse(decorationItem.category, decorationItem.id, 1));

                inventoryItemHouse = itemsInInventory[itemsInInventory.Count - 1];
            }

            haveMadeChanges = true;
            ScreenManager.Instance.screenHouse.UpdateButtonHouseItem(inventoryItemHouse);
        }
        else
        {
            if (decorationItem.priceCurrency == Prices.PriceCurrency.Coin)
            {
                totalPriceInCoins -= decorationItem.Price;
            }
            else
            {
                totalPriceInGems -= decorationItem.Price;
            }

        }

        if (itemsInCart.Count == 0 && floorInCart.id < 0 && wallInCart.id < 0)
            ScreenManager.Instance.screenHouse.DisableBuyButton();
        else
            ScreenManager.Instance.screenHouse.EnableBuyButton();

        ScreenManager.Instance.screenHouse.UpdateTotalPrice(totalPriceInCoins, totalPriceInGems);
    }

    public void ConfirmChanges()
    {
        if (objectGotRotated)
        {
            if (!canPutObjectAfterChanges)
            {
            }
            else
            {
                {
                    currentHouse.CurrentRoom.AddItem(selectedItem.currentPosIndex.ToIntArray(), selectedItem, selectedItem.transform.localPosition);
                    RemoveSelection();
                }
            }
        }
        else
        {
            RemoveSelection();
        }
    }

    public void RemoveSelectedItem()
    {
        DecorationItemPrefab decoItemPrefabRemoved = selectedItem;
        bool isNewItem = objectGotRotated;
        RemoveSelection();
        RemoveItemFromHouse(decoItemPrefabRemoved);
        if (isNewItem)
        {
            Destroy(decoItemPrefabRemoved.gameObject);
        }
        else
        {
            currentHouse.CurrentRoom.RemoveItem(decoItemPrefabRemoved.currentPosIndex.ToIntArray(), false, null);
        }
    }

    public void SetSelectedItem(DecorationItemPrefab item)
    {
        selectedItem = item;
        cursorSelectedItem.Set(selectedItem);
    }

    public void CancelPutNewItem()
    {
        if (!puttingNewItem)
            return;
        if (selectedItem != null)
        {
            RemoveSelectedItem();
        }
        puttingNewItem = false;
    }

    public void RemoveSelection()
    {
        canPutObjectAfterChanges = false;
        objectGotRotated = false;
        selectedItem = null;
        cursorSelectedItem.Disable();
    }

    public DecorationItem GetItemById(int category, int itemId)
    {
        return itemLists[category].itemList.Find(it => it.id == itemId);
    }

    public DecorationItem GetItemById(DecorationItem.Category category, int itemId)
    {
        return itemLists[(int)category].itemList.Find(it => it.id == itemId);
    }

    public InventoryItemHouse GetInventoryItemById(DecorationItem.Category category, int itemId)
    {
        return itemsInInventory.Find(x => x.category == category && x.id == itemId);
    }

    public void ResetHouseParentPosition()
    {
        lastHouseParentPosition = houseParent.localPosition;
        houseParent.DOLocalMove(Vector3.zero, 0.3f);
    }
    public void ResetHouseParentToLastPosition()
    {
        houseParent.DOLocalMove(lastHouseParentPosition, 0.3f);
    }

    public void ConfirmBuytems()
    {
        haveMadeChanges = true;

        if (wallInCart.id != -1)
        {
            InventoryItemHouse item = AddDecorationToInventory(wallInCart.category, wallInCart.id);
            item.qty--;
            if (logEnabled)
            {
                print("ADDED WALL: " + wallInCart.referemceName + "/Qty: " + item.qty);
            }
            lastOwnedWallSelected = wallInCart;
            AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Decoration, wallInCart.referemceName, wallInCart.priceCurrency == Prices.PriceCurrency.Gem ? AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins, wallInCart.Price);
        }
        if (floorInCart.id != -1)
        {
            InventoryItemHouse item = AddDecorationToInventory(floorInCart.category, floorInCart.id);
            item.qty--;
            if (logEnabled)
            {
                print("ADDED FLOOR: " + floorInCart.referemceName + "/Qty: " + item.qty);
            }
            lastOwnedFloorSelected = floorInCart;
            AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Decoration, floorInCart.referemceName, floorInCart.priceCurrency == Prices.PriceCurrency.Gem ? AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins, floorInCart.Price);
        }

        SaveManager.Instance.TrySpendCoins(totalPriceInCoins);
        SaveManager.Instance.TrySpendGems(totalPriceInGems);

        foreach (var item in itemsInCart)
        {
            AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Decoration, item.decorationItem.referemceName, item.decorationItem.priceCurrency == Prices.PriceCurrency.Gem ? AnalyticsManager.CurrencyName.Gems : AnalyticsManager.CurrencyName.Coins, item.decorationItem.Price);
        }

        itemsInCart.Clear();
        totalPriceInCoins = 0;
        totalPriceInGems = 0;
        MasterAudio.PlaySoundAndForget("ui_spendMoney");
        SaveEdit();
        currentHouse.SetEditMode(false);
    }

    public void CancelBuyItems()
    {
        totalPriceInCoins = 0;
        totalPriceInGems = 0;
        for (int i = 0; i < itemsInCart.Count; i++)
        {
            currentHouse.CurrentRoom.RemoveItem(itemsInCart[i].currentPosIndex.ToIntArray(), false, itemsInCart[i]);
        }

        ScreenManager.Instance.screenHouse.SelectButtonHouseItem(lastOwnedFloorSelected, false);
        ScreenManager.Instance.screenHouse.SelectButtonHouseItem(lastOwnedWallSelected, false);

        ScreenManager.Instance.screenHouse.currentButtonWallSelected.ShowPrice();
        ScreenManager.Instance.screenHouse.currentButtonFloorSelected.ShowPrice();

        currentHouse.CurrentRoom.ChangeFloor(lastOwnedFloorSelected);
        currentHouse.CurrentRoom.ChangeWall(lastOwnedWallSelected);
        itemsInCart.Clear();
        wallInCart = null;
        floorInCart = null;
        SaveEdit();
        currentHouse.SetEditMode(false);
    }

    public InventoryItemHouse FindItemInInventory(DecorationItem decorationItem)
    {
        return itemsInInventory.Find(x => x.category == decorationItem.category && x.id == decorationItem.id);
    }

    public void SetEnabledHouseMove(bool enabled)
    {
        houseMoveEnabled = enabled;
    }

    public void SetEnabledHouseEdit(bool enabled)
    {
        houseEditEnabled = enabled;
    }

    public void SaveEdit()
    {
        StringBuilder sb = new StringBuilder();

        // Save house size and upgrade as first 2 numbers
        sb.Append(currentHouseSize);
        sb.Append("-");
        sb.Append(currentHouseUpgraded);
        sb.Append("|");

        // Save furnitures, floor, walls, inventory
        for (int i = 0; i < currentHouse.rooms.Length; i++)
        {
            sb.Append((currentHouse.rooms[i].currentFloor == null) ? 1 : currentHouse.rooms[i].currentFloor.id);
            sb.Append(";");
            sb.Append((currentHouse.rooms[i].currentWall == null) ? 1 : currentHouse.rooms[i].currentWall.id);
            sb.Append(";");
            foreach (var item in currentHouse.rooms[i].addedItems)
            {
                sb.AppendFormat("{0},{1},{2},{3},{4}", (int)item.decorationItem.category, item.decorationItem.id, item.currentPosIndex.x, item.currentPosIndex.y, (int)item.currentRotation);
                sb.Append("/");
            }
            sb.Append("&");
        }

        SaveManager.Instance.HousePlacedItems = sb.ToString();
        if (logEnabled)
            print("SAVE HOUSE:\n" + sb.ToString());

        sb = new StringBuilder();
        foreach (var item in itemsInInventory)
        {
            sb.AppendFormat("{0},{1},{2}", (int)item.category, item.id, item.qty);
            sb.Append("|");
        }
        SaveManager.Instance.HouseInventory = sb.ToString();
        if (logEnabled)
            print("INVENTORY: " + sb.ToString());
    }

    public void AddDecorationToInventory(DecorationItem decorationItem, int qty = 1)
    {
        InventoryItemHouse inventoryItem = GetInventoryItemById(decorationItem.category, decorationItem.id);

        if (inventoryItem != null)
        {
            inventoryItem.qty += qty;
        }
        else
        {
            itemsInInventory.Add(new InventoryItemHouse(decorationItem, qty));
        }
    }

    public InventoryItemHouse AddDecorationToInventory(DecorationItem.Category category, int id, bool isLimitedToOne = false, int qty = 1)
    {
        DecorationItem decoItem = GetItemById(category, id);
        InventoryItemHouse invItem = GetInventoryItemById(category, id);

        if (invItem != null)
        {
            if (!isLimitedToOne)
                invItem.qty += qty;
            return invItem;
        }
        else
        {
            itemsInInventory.Add(new InventoryItemHouse(decoItem, qty));
            return itemsInInventory[itemsInInventory.Count - 1];
        }
    }

    public void SaveInventory()
    {
        StringBuilder sb = new StringBuilder();
        foreach (var item in itemsInInventory)
        {
            sb.AppendFormat("{0},{1},{2}", (int)item.category, item.id, item.qty);
            sb.Append("|");
        }
        SaveManager.Instance.HouseInventory = sb.ToString();
    }

    public void LoadHouse()
    {
        testingHouse = false;
        string placedItems = SaveManager.Instance.HousePlacedItems;
        itemsInInventory.Clear();

        string[] houseSplitted;

        if (string.IsNullOrEmpty(placedItems))
        {
            currentHouseSize = 0;
            currentHouseUpgraded = 0;
            currentHouse = Instantiate(prefabHouses[currentHouseSize]);

            currentHouse.LoadRooms();

            itemsInInventory.Add(new InventoryItemHouse(DecorationItem.Category.Floor, 1, 1));
            itemsInInventory.Add(new InventoryItemHouse(DecorationItem.Category.Wall, 1, 1));

            for (int i = 0; i < currentHouse.rooms.Length; i++)
            {
                currentHouse.rooms[i].ChangeFloor(GetItemById(6, 1));
                currentHouse.rooms[i].ChangeWall(GetItemById(7, 1));
            }

            SaveInventory();
            SaveManager.Instance.HousePlacedItems = "0-0|1;1;0,1,6,3,2/1,1,5,2,1/3,1,3,2,1/0,1,5,3,2/&";
            placedItems = SaveManager.Instance.HousePlacedItems;
            houseSplitted = placedItems.Split('|');
        }
        else
        {
            houseSplitted = placedItems.Split('|');
            string[] size_upgrade = houseSplitted[0].Split('-');

            currentHouseSize = int.Parse(size_upgrade[0]);
            currentHouseUpgraded = size_upgrade.Length > 1 ? int.Parse(size_upgrade[1]) : 0;

            currentHouse = Instantiate(prefabHouses[currentHouseSize]);
            currentHouse.LoadRooms();
        }

        currentHouse.SetCurrentRoom(0);


        if (logEnabled)
        {
            print("HOUSE PLACE ITEMS: " + placedItems);
        }
        string[] roomsData = houseSplitted[1].Split('&');
        for (int i = 0; i < roomsData.Length; i++)
        {
            if (roomsData[i].Length <= 1)
            {
                break;
            }
            string[] houseParts = roomsData[i].Split(';');

            currentHouse.rooms[i].ChangeFloor(GetItemById(DecorationItem.Category.Floor, int.Parse(houseParts[0])));
            currentHouse.rooms[i].ChangeWall(GetItemById(DecorationItem.Category.Wall, int.Parse(houseParts[1])));

            string[] furnitures = houseParts[2].Split('/');

            for (int j = 0; j < furnitures.Length; j++)
            {
                string[] furnitureItem = furnitures[j].Split(',');
                if (string.IsNullOrEmpty(furnitures[j]))
                {
                    break;
                }
                DecorationItem furniture = GetItemById(int.Parse(furnitureItem[0].ToString()), int.Parse(furnitureItem[1].ToString()));
                if (furniture != null)
                {
                    int[] posIndex = new int[] { int.Parse(furnitureItem[2].ToString()), int.Parse(furnitureItem[3].ToString()) };
                    DecorationItemPrefab newFurniture = Instantiate(furniture.prefab);
                    newFurniture.Set(furniture);
                    newFurniture.SetCurrentRotation((Extensions.Direction)int.Parse(furnitureItem[4].ToString()));
                    newFurniture.transform.SetScale(1);
                    if (currentHouse.rooms[i].PositionAddItemConflicts(posIndex, newFurniture))
                        Destroy(newFurniture.gameObject);
                    else
                        currentHouse.rooms[i].AddItem(posIndex, newFurniture, new Vector2(posIndex[0] + 0.5f, -posIndex[1] + 0.5f));
                }
            }

            currentHouse.rooms[i].SetBlockedAreaState(false, DecorationItem.Type.FurnitureFloor);
        }

        placedItems = SaveManager.Instance.HouseInventory;
        itemsInInventory.Clear(); // a new house has just saved its floor and wall here
        if (logEnabled)
        {
            print("HOUSE INVENTORY: " + placedItems);
        }
        string[] inventoryItems = placedItems.Split('|');
        for (int i = 0; i < inventoryItems.Length; i++)
        {
            string[] invItem = inventoryItems[i].Split(',');
            if (string.IsNullOrEmpty(inventoryItems[i]))
            {
                break;
            }
            itemsInInventory.Add(new InventoryItemHouse((DecorationItem.Category)int.Parse(invItem[0].ToString()), int.Parse(invItem[1].ToString()), int.Parse(invItem[2].ToString())));
        }
    }

    public void LoadHouseInventory()
    {
        string placedItems = SaveManager.Instance.HouseInventory;
        itemsInInventory.Clear();

        string[] inventoryItems = placedItems.Split('|');
        for (int i = 0; i < inventoryItems.Length; i++)
        {
            string[] invItem = inventoryItems[i].Split(',');
            if (string.IsNullOrEmpty(inventoryItems[i]))
            {
                break;
            }
            itemsInInventory.Add(new InventoryItemHouse((DecorationItem.Category)int.Parse(invItem[0].ToString()), int.Parse(invItem[1].ToString()), int.Parse(invItem[2].ToString())));
        }
    }

    public void LoadFriendHouse(FriendHouseInfo friendHouseInfo)
    {
        string placedItems = friendHouseInfo.stringHouse;

        string[] houseSplitted = placedItems.Split('|');

        string[] size_upgrade = houseSplitted[0].Split('-');

        int size;
        if (!int.TryParse(size_upgrade[0], out size))
            size = 0;
        size = Mathf.Clamp(size, 0, prefabHouses.Length - 1);

        loadedFriendHouse = Instantiate(prefabHouses[size]);
        LocationManager.Instance.currentLocation = loadedFriendHouse.CurrentRoom;
        loadedFriendHouse.LoadRooms();
        loadedFriendHouse.SetCurrentRoom(0);

        if (logEnabled)
        {
            print("HOUSE LOADED: " + placedItems);
        }
        string[] roomsData = houseSplitted.Length > 1 ? houseSplitted[1].Split('&') : new string[0];
        for (int i = 0; i < roomsData.Length && i < loadedFriendHouse.rooms.Length; i++)
        {
            if (roomsData[i].Length <= 1)
            {
                break;
            }
            string[] houseParts = roomsData[i].Split(';');

            int[] floorWall;
            if (houseParts.Length < 3 || !TryParseInts(houseParts, 2, out floorWall))
            {
                continue;
            }

            loadedFriendHouse.rooms[i].ChangeFloor(GetItemById(DecorationItem.Category.Floor, floorWall[0]));
            loadedFriendHouse.rooms[i].ChangeWall(GetItemById(DecorationItem.Category.Wall, floorWall[1]));


            string[] furnitures = houseParts[2].Split('/');

            for (int j = 0; j < furnitures.Length; j++)
            {
                string[] furnitureItem = furnitures[j].Split(',');

                if (string.IsNullOrEmpty(furnitures[j]))
                {
                    break;
                }
                int[] values;
                if (!TryParseInts(furnitureItem, 5, out values) || values[0] < 0 || values[0] >= itemLists.Length)
                {
                    continue;
                }
                DecorationItem furniture = GetItemById(values[0], values[1]);
                if (furniture != null)
                {
                    int[] posIndex = new int[] { values[2], values[3] };
                    DecorationItemPrefab newFurniture = Instantiate(furniture.prefab);
                    newFurniture.Set(furniture);
                    newFurniture.SetCurrentRotation((Extensions.Direction)values[4]);
                    newFurniture.transform.SetScale(1);
                    if (loadedFriendHouse.rooms[i].PositionAddItemConflicts(posIndex, newFurniture))
                        Destroy(newFurniture.gameObject);
                    else
                        loadedFriendHouse.rooms[i].AddItem(posIndex, newFurniture, new Vector2(posIndex[0] + 0.5f, -posIndex[1] + 0.5f));
                }
            }
        }

        for (int x = 2; x <= 7; x++)
        {
            for (int y = 2; y <= 6; y++)
            {
                int[] pos = new int[] { x, y };
                if (LocationManager.Instance.AboveFloorIsEmpty(pos))
                {
                    loadedFriendHouse.rooms[0].emptyFloors.Add(pos);
                }
            }
        }

        LoadFriendInfo(friendHouseInfo);
        loadedFriendHouse.CurrentRoom.SetBlockedAreaState(false, DecorationItem.Type.FurnitureFloor);
    }

    public static List<FriendHouseInfo> ParseFriendsHouses(string stringHouses)
    {
        List<FriendHouseInfo> houses = new List<FriendHouseInfo>();

        string[] friendsHouses = stringHouses.Split('@');
        foreach (var fh in friendsHouses)
        {
            string[] houses2 = fh.Split('$');
            int playerId, avatar;
            if (houses2.Length < 5 || !int.TryParse(houses2[0], out playerId) || !int.TryParse(houses2[3], out avatar))
                continue;
            houses.Add(new FriendHouseInfo(playerId, houses2[1], houses2[2], avatar, houses2[4]));
        }

        return houses;
    }

    private static bool TryParseInts(string[] parts, int count, out int[] values)
    {
        values = new int[count];
        if (parts.Length < count)
            return false;
        for (int k = 0; k < count; k++)
        {
            if (!int.TryParse(parts[k], out values[k]))
                return false;
        }
        return true;
    }

    private static int ParseEquipmentId(string[] parts, int index)
    {
        int id;
        if (index < parts.Length && int.TryParse(parts[index], out id))
            return id;
        return -1;
    }

    public void LoadFriendInfo(FriendHouseInfo friendHouseInfo)
    {
        PlayerEquipment shirt = new PlayerEquipment(-1);
        PlayerEquipment pants = new PlayerEquipment(-1);
        PlayerEquipment shoes = new PlayerEquipment(-1);

        playerFriend.SetAvatar(PlayerAvatarManager.Instance.GetAvatarById(friendHouseInfo.avatar));

        if (!string.IsNullOrEmpty(friendHouseInfo.playerEquipedEquipments))
        {
            string[] availableEquip = friendHouseInfo.playerEquipedEquipments.Split('|');

            int shirtId = ParseEquipmentId(availableEquip, 0);
            int pantsId = ParseEquipmentId(availableEquip, 1);
            int shoesId = ParseEquipmentId(availableEquip, 2);

            shirt = shirtId != -1 ? PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Shirt, shirtId) : null;
            pants = pantsId != -1 ? PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Pants, pantsId) : null;
            shoes = shoesId != -1 ? PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Shoes, shoesId) : null;

            if (shirt != null && shirt.id != -1)
            {
                playerFriend.SetShirt(shirt);
            }
            if (pants != null && pants.id != -1)
            {
                playerFriend.SetPants(pants);
            }
            if (shoes != null && shoes.id != -1)
            {
                playerFriend.SetShoes(shoes);
            }
        }
        else
        {
            playerFriend.RemoveShirt();
            playerFriend.RemovePants();
            playerFriend.RemoveShoes();
        }
        playerFriend.ResetAnimators();

        playerFriend.StopRandomMove();

        if (loadedFriendHouse.rooms[0].emptyFloors.Count > 0)
        {
            int[] pos = loadedFriendHouse.rooms[0].GetRandomEmptyFloor();
            playerFriend.SetPosition(new Vector2(pos[0] + 0.5f, -(pos[1] - 0.5f)), pos);
            playerFriend.gameObject.SetActive(true);
            playerFriend.cachedTransform.SetParent(loadedFriendHouse.rooms[0].transform);
            playerFriend.BeginRandomMove();
        }
        else
        {
            playerFriend.currentPosIndex = new int[] { 0, 0 };
        }
    }
    public void SetPlayerFriendPosition()
    {
        LocationManager.Instance.PutObjectOnPosition(playerFriend.currentPosIndex, "PF", playerFriend.cachedTransform);
    }
}
