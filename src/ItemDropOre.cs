/*
 * Ore pickup tagged by Type. Its empty AnimateCollect skips the base rise, fade and Recycle, and
 * collecting passes the object to the current location's MinigameMinecart.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class ItemDropOre : ItemDrop
{
	public Type type;

	public enum Type
	{
		Bronze,
		Silver,
		Gold,
		Crystal
	}

	public override void Set(int[] indexPosition)
	{
		base.Set(indexPosition);
	}
	
	public override void AnimateCollect()
	{
		
	}

	public override void OnCollect()
	{
        LocationManager.Instance.currentLocation.GetComponent<MinigameMinecart>().CollectOreTest(this);
    }
}
