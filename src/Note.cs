using UnityEngine;

/// <summary>
/// A falling note of the dog-hero minigame: one row down per fallTime until it lands on the dog
/// (caught) or on a wall; either way it leaves the grid and goes back to the pool.
/// </summary>
public class Note : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public float fallTime = 0.3f;
    [HideInInspector] public int[] currentPosIndex;

    public void Set()
    {
        spriteRenderer.UpdateSpriteDepth(currentPosIndex[1], 2);
        InvokeRepeating("Fall", fallTime, fallTime);
    }

    void Fall()
    {
        int[] target = new int[] { currentPosIndex[0], currentPosIndex[1] + 1 };
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, MinigameDogHero.NOTE);
        PlayerDogHero dog = LocationManager.Instance.currentLocation.GetComponent<MinigameDogHero>().player;
        if (!LocationManager.Instance.AboveFloorIsTotallyEmpty(target) || (dog.currentPosIndex != null && dog.currentPosIndex[0] == target[0] && dog.currentPosIndex[1] == target[1]))
        {
            CancelInvoke("Fall");
            transform.Recycle();
            return;
        }
        currentPosIndex = target;
        transform.localPosition = new Vector3(target[0] + 0.5f, -target[1] + 0.5f);
        spriteRenderer.UpdateSpriteDepth(target[1], 2);
        LocationManager.Instance.PutObjectOnPosition(target, MinigameDogHero.NOTE, transform);
    }
}
