using UnityEngine;

/// <summary>
/// Something on the above layer ("DP") that breaks when hit, a bush by default: the tile is freed
/// and, with GameManager.dropRateBush percent, a coin drops.
/// </summary>
public class DestructibleProp : MonoBehaviour
{
    public int[] currentPosIndex;
    public bool destroyed;
    public SpriteRenderer sprite;
    public ParticleSystem particle;

    public virtual void Hit(bool isPlayer = true, float delay = 0)
    {
        if (destroyed)
            return;
        destroyed = true;
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "DP");
        sprite.gameObject.SetActive(false);
        particle.UpdateParticleDepth(currentPosIndex[1]);
        particle.Play();
        if (Random.Range(0f, 100f) < GameManager.dropRateBush)
            ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, 1);
    }
}
