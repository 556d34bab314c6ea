/*
 * Time pickup that uses the base animations; when collected it calls CollectTime on the current
 * location's MinigameMinecart.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class ItemDropTimeExtend : ItemDrop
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
		LocationManager.Instance.currentLocation.GetComponent<MinigameMinecart>().CollectTime();
	}
}
