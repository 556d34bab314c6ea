/*
 * Heart pickup that animates on the ground. Once collected it freezes on a still heart sprite, and
 * OnCollect adds 5 to the player's HP.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropHeart : ItemDrop
{
    public Sprite spriteHeart;
    public Animator animator;
    public Animator animatorShadow;

    public override void Set(int[] indexPosition)
    {
        base.Set(indexPosition);
        animator.enabled = true;
        animatorShadow.enabled = true;
    }

    public override void AnimateCollect()
    {
        base.AnimateCollect();
        animator.enabled = false;
        animatorShadow.enabled = false;
        sprite.sprite = spriteHeart;
    }

    public override void OnCollect()
    {
        GameManager.Instance.player.HP += 5;
    }
}
