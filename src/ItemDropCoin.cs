/*
 * Coin pickup that plays a drop sound and runs its animators while on the ground, then on collect
 * freezes them, swaps to a still coin sprite and credits coins.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class ItemDropCoin : ItemDrop
{
	public ItemManager.CoinType coinType;
	public Sprite spriteCoin;
	public Animator animator;
	public Animator animatorShadow;

	public override void Set(int[] indexPosition)
	{
		base.Set(indexPosition);
		animator.enabled = true;
		animatorShadow.enabled = true;
		MasterAudio.PlaySound3DAtVector3AndForget("misc_coin_drop", transform.position);
	}

	public override void AnimateCollect()
	{
		base.AnimateCollect();
		animator.enabled = false;
		animatorShadow.enabled = false;
		sprite.sprite = spriteCoin;
	}

	public override void OnCollect()
	{
		// The integer value of coinType indexes Prices.coinsDropValue.
		ScreenManager.Instance.screenIngame.AnimateEarnCoins(Prices.coinsDropValue[(int)coinType]);
		MasterAudio.PlaySound3DAtVector3AndForget("misc_coin_get", transform.position);
	}
}
