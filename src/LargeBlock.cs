/*
 * Multi-sprite block whose Set sorts every renderer by the given row, using each renderer's array
 * index as its depth offset within that row.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class LargeBlock : MonoBehaviour 
{
	public SpriteRenderer[] spritesRenderer;
	public Vector2 size = new Vector2(2,1);

	public virtual void Set(int indexY)
	{
		for (int i = 0; i < spritesRenderer.Length; i++)
		{
			spritesRenderer[i].UpdateSpriteDepth(indexY, i);
		}
	}

}
