using UnityEngine;

/// <summary>
/// The cart of the minecart minigame: it rolls one tile at a time in direction, turns with the
/// input, picks up what lies on its tile and loses a heart on each crash; at zero the minigame
/// ends.
/// </summary>
public class Minecart : MonoBehaviour
{
    public Extensions.Direction direction;
    public int HP;
    public int maxHp = 3;
    public Transform cachedTransform;
    public Transform oresParent;
    public float moveTime = 0.25f;
    [HideInInspector] public int[] currentPosIndex;

    private float timer;

    private static Minecart instance;
    public static Minecart Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<Minecart>();
            return instance;
        }
    }

    private void Awake()
    {
        instance = this;
        cachedTransform = transform;
    }

    // A swipe (or an arrow key) turns the cart, as it moves the hero.
    private void OnEnable()
    {
        EventManager.StartListening("Swipe", OnSwipe);
    }

    private void OnDisable()
    {
        EventManager.StopListening("Swipe", OnSwipe);
    }

    private void OnSwipe()
    {
        if (InputManager.Instance.direction != Extensions.Direction.None)
            direction = InputManager.Instance.direction;
    }

    public void Set(Vector3 localPosition, int[] posIndex)
    {
        cachedTransform.localPosition = localPosition;
        currentPosIndex = posIndex;
        timer = 0;
    }

    private void Update()
    {
        if (HP <= 0 || currentPosIndex == null)
            return;
        timer += Time.deltaTime;
        if (timer < moveTime)
            return;
        timer = 0;

        Vector2 step = direction.ToVector2();
        int[] target = new int[] { currentPosIndex[0] + (int)step.x, currentPosIndex[1] - (int)step.y };
        if (!LocationManager.Instance.AboveFloorIsTotallyEmpty(target))
        {
            HP--;
            CameraController.Shake(0.08f, 2.5f);
            direction = direction.OpositeDirection();
            if (HP <= 0)
                LocationManager.Instance.currentLocation.GetComponent<Minigame>().EndMinigame();
            return;
        }
        currentPosIndex = target;
        cachedTransform.localPosition = new Vector3(target[0] + 0.5f, -target[1] + 0.5f);
        TileInfo.Data collectible = LocationManager.Instance.GetCollectibleTileData(target);
        if (collectible.transform != null)
            collectible.transform.GetComponent<ItemDrop>().Collect();
    }
}
