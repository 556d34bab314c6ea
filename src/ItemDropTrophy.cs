/*
 * Trophy pickup that is collectible at once. Collecting stops its shine, plays a sound, shows the
 * item-earned screen for trophyId and saves that trophy into the decoration inventory.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropTrophy : ItemDrop
{
	public ParticleSystem particleShine;
	public int trophyId;

	/// <summary>
	/// Does not call base.Set, so the sprite's position, scale, colour and active state stay as
	/// they are; only the flags, posY, index and sorting are reset.
	/// </summary>
	public override void Set(int[] indexPosition)
	{
		canCollect = true;
		collected = false;
		
		posY = sprite.transform.localPosition.y;
		this.indexPosition = indexPosition;

		//Set sorting order
		sprite.UpdateSpriteDepth(indexPosition[1], Extensions.layersDistance - 1);
		particleShine.UpdateParticleDepth(indexPosition[1], Extensions.layersDistance);
	}
	
	public override void AnimateCollect()
	{
		base.AnimateCollect();
	}

	public override void OnCollect()
	{
		particleShine.Stop();
		MasterAudio.PlaySound3DAtVector3AndForget("misc_item_get", transform.position);
		ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenItemEarned);
		ScreenManager.Instance.screenItemEarned.Set(HouseEditorManager.Instance.GetItemById(DecorationItem.Category.Trophy, trophyId));
		HouseEditorManager.Instance.AddDecorationToInventory(DecorationItem.Category.Trophy, trophyId, true);
		HouseEditorManager.Instance.SaveInventory();
	}
}
