/*
 * Tints a dungeon treasure chest by reward level and, when it is opened, pays out the reward
 * DungeonManager currently holds. Set runs the base setup and then applies the tint for the
 * current reward level. OnOpen reads the current reward and treats an already-owned equipment
 * reward as CoinsAndGems. Currency rewards start a coroutine that drops coins and gems one at a
 * time. Item rewards instead show the item's icon with a shine animation, open the item-earned
 * screen, add the item to inventory and save. Whatever the type, it then asks LocationManager to
 * run EndStage one second later.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TreasureChestDungeon : TreasureChest
{
    public SpriteRenderer spriteContent;
    public Transform contentParent;
    public SpriteRenderer spriteShine;

    /// <summary>
    /// Swap palettes that SetLevel applies to the chest sprite: bronze for level 1, silver for the
    /// other levels below 3.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<ColorSwapColors> colorBronze;
    [SerializeField] private System.Collections.Generic.List<ColorSwapColors> colorSilver;

    public override void Set(int[] posIndex)
    {
        base.Set(posIndex);
        SetLevel(DungeonManager.Instance.currentChestRewardLevel);
    }

    /// <summary>
    /// Exactly 1 gets bronze, and any other value below 3 (2, 0 or negatives) gets silver. Level 3
    /// and above resets the material to the default sprite material, so the sprite shows its own
    /// colors.
    /// </summary>
    public void SetLevel(int level)
    {
        if (level < 3)
        {
            if (level == 1)
            {
                ColorSwapTool.Instance.ChangeToTargetColors(spriteRenderer, colorBronze);
            }
            else
            {
                ColorSwapTool.Instance.ChangeToTargetColors(spriteRenderer, colorSilver);
            }
        }
        else
        {
            spriteRenderer.material = MaterialsLibrary.Instance.materialSpriteDefault;
        }
    }

    public override void OnOpen()
    {
        DungeonManager.ChestReward reward = DungeonManager.Instance.currentChestReward;

        // The ownership check runs before the switch, so a duplicate item is never shown or added
        // again and the reward goes to the coin and gem drop instead.
        if (reward.type == DungeonManager.RewardType.Equipment && PlayerEquipmentManager.Instance.IsEquipmentOwned(reward.equipmentCategory, reward.equipmentId))
        {
            reward.type = DungeonManager.RewardType.CoinsAndGems;
            print("Equipamento repetido. Da moedas.");
        }

        print("Drop: " + reward.type);

        switch (reward.type)
        {
            // All three currency types share one coroutine, which drops whatever coin packs and
            // gems the reward carries, whatever its type.
            case DungeonManager.RewardType.Coins:
                StartCoroutine(DropDelay(reward));
                break;
            case DungeonManager.RewardType.Gems:
                StartCoroutine(DropDelay(reward));
                break;
            case DungeonManager.RewardType.CoinsAndGems:
                StartCoroutine(DropDelay(reward));
                break;
            case DungeonManager.RewardType.Equipment:

                // The category enum is cast to an index into equipmentLists, and the item is then
                // matched by id.
                var equipment = PlayerEquipmentManager.Instance.equipmentLists[(int)reward.equipmentCategory].equipmentList.Find(x => x.id == reward.equipmentId);

                spriteContent.sprite = equipment.iconSprite;

                if (equipment.customColor)
                {
                    ColorSwapTool.Instance.ChangeToTargetColors(spriteContent, equipment.listColorSwap);
                }
                AnimateContentAppearing();
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenItemEarned, 1.2f, true);
                ScreenManager.Instance.screenItemEarned.Set(equipment);
                PlayerEquipmentManager.Instance.AddEquipmentToInventory(equipment);
                PlayerEquipmentManager.Instance.SaveEquipments();

                break;
            case DungeonManager.RewardType.HouseDecoration:

                var decoration = HouseEditorManager.Instance.itemLists[(int)reward.houseDecorationCategory].itemList.Find(x => x.id == reward.houseDecorationId);
                spriteContent.sprite = decoration.iconSprite;
                if (decoration.customColor)
                {
                    ColorSwapTool.Instance.ChangeToTargetColors(spriteContent, decoration.listColorSwap);
                }
                AnimateContentAppearing();
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenItemEarned, 1.2f, true);
                ScreenManager.Instance.screenItemEarned.Set(decoration);
                HouseEditorManager.Instance.AddDecorationToInventory(decoration, 1);
                HouseEditorManager.Instance.SaveInventory();

                break;
        }

        // EndStage is invoked by name. The one-second delay does not wait for DropDelay, and about
        // 60 drops at roughly 0.019 s each already take longer than that.
        LocationManager.Instance.Invoke("EndStage", 1f);
    }

    void AnimateContentAppearing()
    {
        // Rotation tweens are killed first so repeated calls don't stack spins. The shine then
        // turns -180° every 0.6 s with incremental loops that never end on their own. The content
        // scales to 1 and rises to local y 0.43 with an overshoot ease.
        spriteShine.SetAlpha(0f);
        spriteShine.DOFade(0.65f, 0.6f);
        spriteShine.transform.DOKill();
        spriteShine.transform.localEulerAngles = Vector3.zero;
        spriteShine.transform.DOLocalRotate(new Vector3(0f, 0f, -180f), 0.6f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        contentParent.DOScale(1f, 0.6f);
        contentParent.DOLocalMoveY(0.43f, 0.8f).SetEase(Ease.OutBack);

        spriteContent.DOFade(0f, 0.3f).SetDelay(1.7f);

        // This fade completes at 2.0 s (a 1.7 s delay plus 0.3 s), and only then is the endless
        // spin stopped.
        spriteShine.DOFade(0f, 0.3f).SetDelay(1.7f).OnComplete(() =>
        {
            spriteShine.transform.DOKill();

        });
    }

    /// <summary>
    /// Each pack drops one coin per unit of qty, and qtyGems gems follow, with a random 0.013–0.025
    /// s pause after every drop so they spill out in sequence. With a null coinPacks only gems
    /// drop. For example, packs of 3 and 2 coins plus 4 gems make 9 drops over about 0.12–0.23 s.
    /// </summary>
    IEnumerator DropDelay(DungeonManager.ChestReward reward)
    {
        int qtyGem = reward.qtyGems;

        if (reward.coinPacks != null)
        {
            for (int i = 0; i < reward.coinPacks.Count; i++)
            {
                for (int coin = 0; coin < reward.coinPacks[i].qty; coin++)
                {
                    ItemManager.Instance.DropCoins(reward.coinPacks[i].coinType, transform.localPosition, currentPosIndex, 1, 2, true);
                    yield return new WaitForSeconds(Random.Range(0.013f, 0.025f));
                }
            }
        }
        for (int i = 0; i < qtyGem; i++)
        {
            ItemManager.Instance.DropItemRandomPosition(ItemManager.ItemType.Gem, transform.localPosition, currentPosIndex, 1, 2, true);
            yield return new WaitForSeconds(Random.Range(0.013f, 0.025f));
        }

        yield return null;
    }
}
