/*
 * Timed floor spike. Set shows and animates it, and after timeToStartDealDamage it damages
 * whatever is on its tile. After a further timeToStopDealDamage it hides, empties the tile and
 * recycles itself 0.5 seconds later.
 */
using UnityEngine;

public class FloorSpikeBossForest : FloorTrap
{
    public float timeToStartDealDamage;
    public float timeToStopDealDamage;

    public override void Set(int[] posIndex)
    {
        currentPosIndex = posIndex;
        Invoke("StartDealDamage", timeToStartDealDamage);

        spriteRenderer.enabled = true;
        animator.SetTrigger("Activate");
    }

    public override void StartDealDamage()
    {
        dealingDamage = true;

        Invoke("StopDealDamage", timeToStopDealDamage);

        // The tile is checked once, when damage starts. Id P hits the player for 1, DP hits the
        // destructible prop there, and any other id has no effect.
        switch (LocationManager.Instance.GetAboveFloorId(currentPosIndex))
        {
            case "P":
                GameManager.Instance.player.ReceiveAttack(Vector2.down, 1, "Spike Forest Boss");
                break;
            case "DP":
                LocationManager.Instance.GetAboveFloorTransform(currentPosIndex).GetComponent<DestructibleProp>().Hit(
                    false);
                break;
        }
    }

    public override void StopDealDamage()
    {
        dealingDamage = false;

        spriteRenderer.enabled = false;
        Invoke("Recycle", 0.5f);
		LocationManager.Instance.MakeFloorEmpty(currentPosIndex);
	}

    void Recycle()
    {
        transform.Recycle();
    }
}
