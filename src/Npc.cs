using UnityEngine;
using DarkTonic.MasterAudio;

using DG.Tweening;

/// <summary>
/// Base for grid NPCs. Set stores the NPC's cell, re-enables interaction and sorts each sprite by
/// row with its array index as offset; subclasses define Interact.
/// </summary>
public abstract class Npc : MonoBehaviour
{
	public SpriteRenderer[] spritesRenderer;
	public int size = 1;

	[HideInInspector]
	public int[] currentPosIndex;
	[HideInInspector]
	public bool canInteract;

	public virtual void Set(int[] posIndex)
	{
		canInteract = true;
		currentPosIndex = posIndex;
		for (int i = 0; i < spritesRenderer.Length; i++)
		{
			spritesRenderer[i].UpdateSpriteDepth(posIndex[1], i);
		}
	}

	public abstract void Interact();
}
