/*
 * Opens a chest once: it plays particles if they are set, fires Open, pops the content up, fades
 * it after 1.7 s and adds one gem to the save.
 */
using UnityEngine;
using DG.Tweening;

public class Treasure : MonoBehaviour {

	public SpriteRenderer spriteRenderer;
	public SpriteRenderer spriteContent;
	public Transform contentParent;
	public ParticleSystem particleOpening;
	private bool opened;


	public Animator animator;

	public void SetDepth(int indexY) {
		// The sorting depth follows the row index.
		spriteRenderer.UpdateSpriteDepth(indexY, 0);
	}


	public void OpenChest() {
		if (!opened) {
			opened = true;

			if (particleOpening != null) {
				particleOpening.Play();
			}

			animator.SetTrigger("Open");

			contentParent.DOScale(1, 0.6f);
			contentParent.DOLocalMoveY(0.43f, 0.8f, false).SetEase(Ease.InOutBack);
			spriteContent.DOFade(0, 0.3f).SetDelay(1.7f);

			SaveManager.Instance.Gems += 1;
		}
	}

}
