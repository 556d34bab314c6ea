using UnityEngine;

/// <summary>
/// The dog of the dog-hero minigame: steps left or right along its row with the input, catching
/// the notes that fall onto it.
/// </summary>
public class PlayerDogHero : MonoBehaviour
{
    public Transform cachedTransform;
    [HideInInspector] public int[] currentPosIndex;

    private void Awake()
    {
        cachedTransform = transform;
    }

    public void Set(Vector3 localPosition, int[] posIndex)
    {
        cachedTransform.localPosition = localPosition;
        currentPosIndex = posIndex;
    }

    private void Update()
    {
        if (currentPosIndex == null)
            return;
        Extensions.Direction direction = InputManager.Instance.direction;
        if (!direction.IsHorizontal())
            return;
        InputManager.Instance.direction = Extensions.Direction.None;
        int[] target = new int[] { currentPosIndex[0] + (int)direction.ToVector2().x, currentPosIndex[1] };
        if (LocationManager.Instance.GetAboveFloorId(target) == "W")
            return;
        currentPosIndex = target;
        cachedTransform.localPosition = new Vector3(target[0] + 0.5f, -target[1] + 0.5f);
    }
}
