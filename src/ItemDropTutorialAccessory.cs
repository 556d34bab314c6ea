/*
 * Tutorial pickup that grants one accessory. Set looks up the accessory by itemId and places the
 * sprite and shine in depth by row. OnCollect then shows the item-earned screen, adds the
 * accessory to the inventory and saves it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using DarkTonic.MasterAudio;

public class ItemDropTutorialAccessory : ItemDrop
{
    public ParticleSystem particleShine;

    private PlayerEquipment playerEquipment;

    public int itemId;

    public override void Set(int[] indexPosition)
    {
        canCollect = true;
        collected = false;

        // The result is kept for OnCollect, so Set must run before the item is collected.
        playerEquipment = PlayerEquipmentManager.Instance.GetEquipmentById(PlayerEquipment.Category.Accessory, itemId);

        posY = sprite.transform.localPosition.y;

        this.indexPosition = indexPosition;
        // The sprite and the shine share the row indexPosition[1], but their depth arguments are
        // one apart.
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

        ScreenManager.Instance.screenItemEarned.Set(playerEquipment);

        // Saving right after adding stores the earned accessory at once.
        PlayerEquipmentManager.Instance.AddEquipmentToInventory(playerEquipment);
        PlayerEquipmentManager.Instance.SaveEquipments();
    }
}
