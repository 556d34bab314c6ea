/*
 * OnOpen grows and lifts the content, fades it after 1.7 s and adds one gem; the base Open makes
 * sure this runs only once.
 */
using UnityEngine;
using DG.Tweening;

public class TreasureChestBasic : TreasureChest {


	public SpriteRenderer spriteContent;
	public Transform contentParent;


	public override void OnOpen() {

			contentParent.DOScale(1, 0.6f);
			contentParent.DOLocalMoveY(0.43f, 0.8f, false).SetEase(Ease.InOutBack);
			spriteContent.DOFade(0, 0.3f).SetDelay(1.7f);

			SaveManager.Instance.Gems += 1;
	}
}
