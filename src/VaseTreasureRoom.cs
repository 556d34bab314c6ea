/*
 * Breaking a vase frees its grid cell, plays a sound and drops bronze, silver and gold coins at
 * once. The break animation runs now, or after delay seconds.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class VaseTreasureRoom : DestructibleProp {


	public override void Hit(bool isPlayer = true, float delay = 0) {
		//Remove physical occupation
		LocationManager.Instance.RemoveObjectFromPosition(currentPosIndex, "DP");
		destroyed = true;

		MasterAudio.PlaySound3DAtVector3AndForget("misc_vase_break", transform.position);

		if (delay == 0) {
			AnimateDestroy();
		} else {
			Invoke("AnimateDestroy", delay);
		}

		//DropItems
		ItemManager.Instance.DropCoins(ItemManager.CoinType.Bronze, transform.localPosition, currentPosIndex, 2, 1, false);
		ItemManager.Instance.DropCoins(ItemManager.CoinType.Silver, transform.localPosition, currentPosIndex, 2, 1, false);
		ItemManager.Instance.DropCoins(ItemManager.CoinType.Gold, transform.localPosition, currentPosIndex, 1, 1, false);
	}

	void AnimateDestroy() {

		// The particles take their depth from the row index before they play, and the object stays
		// active for one second after the sprite is hidden so they can finish.
		particle.UpdateParticleDepth(currentPosIndex[1], 9);

		particle.Play();
		sprite.gameObject.SetActive(false);
		Invoke("Disable", 1f);
	
	}

	void Disable() {
		gameObject.SetActive(false);
	}
}
