/*
 * Gem pickup that animates on the ground. On collect it stops its animators, shows a still diamond
 * sprite, adds Prices.gemDropValue gems on the in-game screen and plays the coin pickup sound.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropGem : ItemDrop
{
	public Sprite spriteDiamond;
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
		sprite.sprite = spriteDiamond;
	}

	public override void OnCollect()
	{
		ScreenManager.Instance.screenIngame.AnimateEarnGems(Prices.gemDropValue);
		MasterAudio.PlaySound3DAtVector3AndForget("misc_coin_get", transform.position);
	}
}
