/*
 * Egg pickup with the base drop and collect behaviour and no effect when collected.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropEgg : ItemDrop
{
	public override void Set(int[] indexPosition)
	{
		base.Set(indexPosition);
	}

	public override void AnimateCollect()
	{
		base.AnimateCollect();
	}

	public override void OnCollect()
	{
		
	}
}
