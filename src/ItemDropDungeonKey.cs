/*
 * Key pickup that appears at full scale and is collectible at once. Placing it raises the stage's
 * key count; picking it up plays a sound and calls CollectKey.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropDungeonKey : ItemDrop
{
	public Animator animator;
	public Animator animatorShadow;

	public override void Set(int[] indexPosition)
	{
		base.Set(indexPosition);

		sprite.transform.SetScale(1);
		canCollect = true;

		LocationManager.Instance.currentStage.qtyKeys++;
	}

	public override void AnimateCollect()
	{
		base.AnimateCollect();
	}

	public override void OnCollect()
	{
		MasterAudio.PlaySound3DAtVector3AndForget("misc_key_get", transform.position);

		LocationManager.Instance.currentStage.CollectKey();
	}
}
