/*
 * Apple pickup using the base drop and collect animation plus a log message; its OnCollect grants
 * nothing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropApple : ItemDrop
{
	public override void Set(int[] indexPosition)
	{
		base.Set(indexPosition);
	}

	public override void AnimateCollect()
	{
		base.AnimateCollect();
		print("ANIM COLLECT APPLE");
	}

	public override void OnCollect()
	{
	}
}
