/*
 * Base chest that records its grid position and sorting depth. Open runs only once: it plays
 * particles and the Open trigger, then calls the OnOpen hook that subclasses override.
 */
using UnityEngine;
using DG.Tweening;

public class TreasureChest : MonoBehaviour {


	[HideInInspector] public int[] currentPosIndex;

	public SpriteRenderer spriteRenderer;
	public ParticleSystem particleOpening;
	public bool opened;

	public Animator animator;

	public virtual void Set(int[] posIndex) {
		currentPosIndex = posIndex;
		spriteRenderer.UpdateSpriteDepth(posIndex[1], 0);	

	}

	public void Open() {
		if (!opened) {
			opened = true;
			
			if (particleOpening != null) {
				particleOpening.Play();
			}
			
			animator.SetTrigger("Open");

			OnOpen();
		}
	}

	public virtual void OnOpen() {}
}
