/*
 * Mount shown with the player. Show pops it in from zero scale at the player's position, Hide
 * shrinks it and then destroys the object, and the flash methods tween the material's _FlashAmount
 * up to 1 or back to 0.
 */
using UnityEngine;
using DG.Tweening;

public class Mount : MonoBehaviour
{
	public int id;
	public Type type;
	public enum Type
	{
		Platform,
		Vehicle
	}

	public PlayerEquipment playerEquipment;
	public SpriteRenderer spriteRenderer;

	public void UpdateSpriteDepth(int indexY)
	{
		spriteRenderer.UpdateSpriteDepth(indexY, 2);
	}

	public void AnimateFlashOut()
	{
		// Reading spriteRenderer.material gives this renderer its own material instance in Unity,
		// so the flash affects only this mount.
		DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 0, .35f).SetDelay(.25f);
	}

	public void AnimateFlashIn()
	{
		DOTween.To(() => spriteRenderer.material.GetFloat("_FlashAmount"), x => spriteRenderer.material.SetFloat("_FlashAmount", x), 1, .3f).SetDelay(.1f);
	}

	public void Show (Vector2 playerPos)
	{
		transform.localPosition = playerPos;
		transform.SetScale(0);
		gameObject.SetActive(true);
		transform.DOScale(1, 0.1f).SetEase(Ease.OutBack);
	}

	public void Hide()
	{
		transform.DOScale(0, 0.2f).SetEase(Ease.InOutQuad).OnComplete(() =>
			{
				Destroy(gameObject);
			});
	}
}
