/*
 * A boss enemy that can cover several grid cells, so its death clears its whole footprint rather
 * than a single position.
 */
using UnityEngine;
using DG.Tweening;

public class Boss : Enemy
{
    [HideInInspector]
    public bool attacking;
    public int[] size;

    public Vector2 bodyStartPosition;

    public override void Awake()
    {
    }

    public override void PrepareToSpawn(float delayToAnimate)
    { }

    public virtual void OnReceiveDamage()
    {
    }
    public override void Die()
    {
        // The dead flag makes repeat calls do nothing, so cells and the enemy count are released
        // once. Columns run rightward and rows downward from currentPosIndex; size {2,2} at {3,5}
        // clears {3,5}, {3,4}, {4,5} and {4,4}.
        if (!dead)
        {
            for (int i = 0; i < size[0]; i++)
            {
                for (int j = 0; j < size[1]; j++)
                {
                    LocationManager.Instance.RemoveObjectFromPosition(new int[] { currentPosIndex[0]+i, currentPosIndex[1] - j}, "BO");
                }
            }

            dead = true;
            OnDie();
            LocationManager.Instance.RemoveEnemy();
            balloonExclamation.SetTrigger("Hide");

        }
    }
}
