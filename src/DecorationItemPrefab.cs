using UnityEngine;

/// <summary>
/// A decoration placed in a house room: its cell, facing, footprint and sprites. The prefab name
/// before the first '-' is the id its cells get ("PIH" seats, "HIA" furniture, "WD" wall items,
/// carpets on the floor layer). WorkshopObjectPrefab builds on it.
/// </summary>
public class DecorationItemPrefab : MonoBehaviour
{
	public DecorationItem decorationItem;
	public Extensions.Vector2Int currentPosIndex = new Extensions.Vector2Int();
	public Extensions.Direction currentRotation = Extensions.Direction.Right;

	public bool moreThanOneTile;
	[Tooltip("Footprint in tiles facing Left or Right, from the placed cell to the right and up. Up and Down swap the sides.")]
	public Vector2 size = Vector2.one;

	public Transform spritesParent;
	public SpriteRenderer[] spritesRenderer;

	public Vector2 CustomSize
	{
		get { return currentRotation == Extensions.Direction.Up || currentRotation == Extensions.Direction.Down ? new Vector2(size.y, size.x) : size; }
	}

	public virtual void Set(DecorationItem decorationItem)
	{
		this.decorationItem = decorationItem;
		if (decorationItem.customColor)
		{
			foreach (SpriteRenderer spriteRenderer in spritesRenderer)
				ColorSwapTool.Instance.ChangeToTargetColors(spriteRenderer, decorationItem.listColorSwap);
		}
		SetCurrentRotation(currentRotation);
	}

	public virtual void Set(Extensions.Vector2Int posIndex, DecorationItem decorationItem)
	{
		Set(decorationItem);
		currentPosIndex = posIndex;
		SetDepth(posIndex.y);
	}

	/// <summary>
	/// Sprites face right by default and are mirrored for Left.
	/// </summary>
	public virtual void SetCurrentRotation(Extensions.Direction direction)
	{
		currentRotation = direction;
		foreach (SpriteRenderer spriteRenderer in spritesRenderer)
			spriteRenderer.flipX = direction == Extensions.Direction.Left;
	}

	/// <summary>
	/// Turns a quarter clockwise: Up, Right, Down, Left.
	/// </summary>
	public virtual void Rotate()
	{
		switch (currentRotation)
		{
			case Extensions.Direction.Up: SetCurrentRotation(Extensions.Direction.Right); break;
			case Extensions.Direction.Right: SetCurrentRotation(Extensions.Direction.Down); break;
			case Extensions.Direction.Down: SetCurrentRotation(Extensions.Direction.Left); break;
			default: SetCurrentRotation(Extensions.Direction.Up); break;
		}
	}

	public virtual Extensions.Direction FacingDirection()
	{
		return currentRotation;
	}

	/// <summary>
	/// Sorts the sprites on the given row (the footprint's front row); 100 lifts a dragged item
	/// above the room.
	/// </summary>
	public virtual void SetDepth(int row)
	{
		for (int i = 0; i < spritesRenderer.Length; i++)
			spritesRenderer[i].UpdateSpriteDepth(row, i);
	}

	/// <summary>
	/// Normal colours where the item can be dropped, a faded red where it can't.
	/// </summary>
	public virtual void ChangeColor(bool canPut)
	{
		foreach (SpriteRenderer spriteRenderer in spritesRenderer)
			spriteRenderer.color = canPut ? Color.white : new Color(1f, 0.3f, 0.3f, 0.5f);
	}
}
