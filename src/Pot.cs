/*
 * Breakable pot. A hit frees its "DP" tile entry, marks it destroyed, plays the break sound and
 * drops 2 or 3 bronze coins, because Random.Range's int maximum is exclusive. The break animation
 * runs now or after the given delay, and one second after the particles start the object is
 * deactivated.
 */
using DarkTonic.MasterAudio;

public class Pot : DestructibleProp
{
    public override void Hit(bool isPlayer = true, float delay = 0)
    {
        LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "DP");
        destroyed = true;
        MasterAudio.PlaySound3DAtVector3AndForget("misc_vase_break", transform.position);

        if (delay == 0)
        {
            AnimateDestroy();
        }
        else
        {
            Invoke("AnimateDestroy", delay);
        }

        //Drop coins
        ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, UnityEngine.Random.Range(2, 4));
    }

    void AnimateDestroy()
    {
        particle.UpdateParticleDepth(currentPosIndex[1]);
        particle.Play();

        sprite.gameObject.SetActive(false);

        Invoke("Disable", 1f);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }
}
