/*
 * Pooled pickup that spawns on a grid cell, pops up with a tween, becomes collectible after a
 * short delay, then plays a collect animation that returns it to the pool through Recycle. Drop
 * and CollectNow both begin with Set, which resets the flags, sprite position, scale and colour.
 * Collect and CollectUsingMagnet share one guard, call the virtual animation and the OnCollect
 * hook, then remove the cell from LocationManager. Drop leaves canCollect false until EndDrop
 * runs.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

using DG.Tweening;

public class ItemDrop : MonoBehaviour
{
	public SpriteRenderer sprite;
	public int[] indexPosition;
	public float posY;
	public Transform shadowParent;

	/// <summary>
	/// Captured once, from the sprite's first local position, so every reuse from the pool restores
	/// the same resting offset.
	/// </summary>
	Vector2 spriteStartPos;
	public bool collected;
	public bool canCollect;
	public bool blockMagnet;

	bool spritePosSet;
	bool droping;
	float spriteScale = 1;

	/// <summary>
	/// Skips the drop animation: canCollect is forced true after Set, so the guard in Collect
	/// passes at once.
	/// </summary>
	public void CollectNow(int[] indexPosition)
	{
		Set(indexPosition);
		canCollect = true;
		Collect();
	}

	public void Drop(int[] indexPosition)
	{
		Set(indexPosition);		
		AnimateDrop();
	}

	public void Collect()
	{
		if (!collected && canCollect)
		{
			AnimateCollect();
			OnCollect();

			LocationManager.Instance.RemoveCollectible(indexPosition);
			collected = true;
		}
	}

	public void CollectUsingMagnet()
	{
		if (!collected && canCollect)
		{
			AnimateCollectMagnet();
			OnCollect();

			LocationManager.Instance.RemoveCollectible(indexPosition);
			collected = true;
		}
	}

	public virtual void Set(int[] indexPosition)
	{
		if (!spritePosSet)
		{
			spritePosSet = true;
			spriteStartPos = sprite.transform.localPosition;
		}
		
		canCollect = false;
		collected = false;

		sprite.transform.localPosition = spriteStartPos;
		posY = sprite.transform.localPosition.y;

		this.indexPosition = indexPosition;
		sprite.transform.SetScale(0);
        shadowParent.SetScale(1);
		sprite.color = Color.white;
		gameObject.SetActive(true);

		//Set sortingOrder
		sprite.UpdateSpriteDepth(indexPosition[1], 1);
	}

	/// <summary>
	/// A zero targetPosition means the pickup stays in place; any other value also slides the whole
	/// object there over 0.5 s.
	/// </summary>
	public void AnimateDrop(Vector2 targetPosition = new Vector2())
	{ 
		droping = true;
		sprite.transform.DOScale(spriteScale, 0.1f).SetEase(Ease.OutBack);
		sprite.transform.DOLocalMoveY(posY + 1f, 0.6f).SetEase(LocationManager.Instance.curveCoin);

		if (targetPosition != new Vector2())
		{
			transform.DOLocalMove(targetPosition, 0.5f);
		}

        shadowParent.DOScale(1.6f, 0.6f).SetEase(LocationManager.Instance.curveCoin);
        // After 0.35 s, partway through the 0.6 s rise, the pickup becomes collectible.
        Invoke("EndDrop", 0.35f);
	}

	void EndDrop()
	{
		droping = false;
		canCollect = true;

		// Cells whose GetAboveFloorId is "P" are collected automatically as soon as the drop ends.
		if (LocationManager.Instance.GetAboveFloorId(indexPosition) == "P")
		{
			Collect();
		}
	}

	public virtual void AnimateCollect()
	{
		sprite.UpdateSpriteDepth(indexPosition[1], 9);

		// Killing the running tweens first stops a drop or hit tween from fighting the collect
		// tweens.
		sprite.transform.DOKill();
		shadowParent.DOKill();

        sprite.transform.DOLocalMoveY(posY + 1f, 0.6f).SetEase(Ease.OutBack);
		sprite.transform.DOScale(spriteScale + 0.2f, 0.6f).SetEase(Ease.OutQuad);
		// The fade starts when the 0.6 s rise and grow end, so Recycle runs at about 0.75 s.
		sprite.DOFade(0, 0.15f).SetDelay(0.6f).OnComplete(() =>
		{
			transform.Recycle();
		});

        shadowParent.DOScale(0, 0.2f);
	}

	public virtual void AnimateCollectMagnet()
	{
		sprite.transform.DOKill();
		shadowParent.DOKill();

		transform.DOMove(GameManager.Instance.player.nextMoveTarget, 0.4f);
		sprite.transform.DOLocalMoveY(posY + 1f, 0.3f).SetEase(Ease.OutBack).SetDelay(0.3f);
        sprite.transform.DOScale(spriteScale + 0.2f, 0.3f).SetEase(Ease.OutQuad).SetDelay(0.3f);
        sprite.DOFade(0, 0.15f).SetDelay(0.6f).OnComplete(() =>
        {
            transform.Recycle();
        });
        shadowParent.DOScale(0, 0.2f);
	}

	public virtual void AnimateHit()
	{
		// The bounce is skipped while dropping, because DOKill would cut the drop tween short.
		if (!droping)
		{
			sprite.transform.DOKill();

			sprite.transform.DOLocalMoveY(posY + 0.6f, 0.2f).SetEase(Ease.OutQuad);
			sprite.transform.DOLocalMoveY(posY, 0.2f).SetEase(Ease.InQuad).SetDelay(0.22f);
		}
	}

	public virtual void OnCollect()
	{
		
	}


}
