/*
 * When the chest opens, it plays a sound and starts a coroutine that drops a fixed list of coins
 * and then a number of gems, one at a time. The stage's hard flag and the current world choose the
 * list and the count. SetStateOpen shows the opened look without any drops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class TreasureChestOfTreasureRoom : TreasureChest {

	/// <summary>
	/// One coin list per world, indexed by world id minus one: 13 coins for world 1 and 12 for
	/// world 2.
	/// </summary>
	private List<ItemManager.CoinType>[] coinsToDrop = new List<ItemManager.CoinType>[]{
		new List<ItemManager.CoinType>() {ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Silver, ItemManager.CoinType.Silver, ItemManager.CoinType.Silver},
		new List<ItemManager.CoinType>() {ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Blue, ItemManager.CoinType.Blue, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Silver, ItemManager.CoinType.Silver},
	};

	/// <summary>
	/// Lists for hard stages: 12 coins for world 1 and 9 for world 2.
	/// </summary>
	private List<ItemManager.CoinType>[] coinsToDropHard = new List<ItemManager.CoinType>[]{
		new List<ItemManager.CoinType>() {ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Blue, ItemManager.CoinType.Blue},
		new List<ItemManager.CoinType>() {ItemManager.CoinType.Gold, ItemManager.CoinType.Gold, ItemManager.CoinType.Blue, ItemManager.CoinType.Blue, ItemManager.CoinType.Blue, ItemManager.CoinType.Blue, ItemManager.CoinType.Blue, ItemManager.CoinType.Rainbow, ItemManager.CoinType.Rainbow},
	};

	/// <summary>
	/// Gem counts per world, indexed the same way as the coin lists.
	/// </summary>
	private int[] qtyGemToDrop = new int[]{3, 4};
	private int[] qtyGemToDropHardMode = new int[]{4, 5};

	public override void OnOpen() {	

		StartCoroutine(DropDelay());
		MasterAudio.PlaySound3DAtVector3AndForget("misc_treasureChest_open", transform.position);
	}

	IEnumerator DropDelay() {
		//Drop coins

		int qtyGem = LocationManager.Instance.playingHardStage ? qtyGemToDropHardMode[LocationManager.Instance.currentPlayingWorldId - 1] : qtyGemToDrop[LocationManager.Instance.currentPlayingWorldId - 1];
		// Each table has two entries, so only world ids 1 and 2 fall in range; a hard stage in
		// world 2 gives 9 coins and then 5 gems.
		List<ItemManager.CoinType> coins = LocationManager.Instance.playingHardStage ? coinsToDropHard[LocationManager.Instance.currentPlayingWorldId - 1] : coinsToDrop[LocationManager.Instance.currentPlayingWorldId - 1];
		for (int i = 0; i < coins.Count; i++) {
			ItemManager.Instance.DropCoins(coins[i], transform.localPosition, currentPosIndex, 1, 2, false);
			// A pause of 0.013 to 0.025 s between drops spreads them out, so 14 drops take roughly
			// 0.18 to 0.35 s.
			yield return new WaitForSeconds(Random.Range(0.013f, 0.025f));
		}

		for (int i = 0; i < qtyGem; i++) {
			ItemManager.Instance.DropItemRandomPosition(ItemManager.ItemType.Gem, transform.localPosition, currentPosIndex, 1, 2, false);
			yield return new WaitForSeconds(Random.Range(0.013f, 0.025f));
		}

		yield return null;
	}


	public void SetStateOpen() {
		// Plays Opened at normalized time 1 so the chest shows fully open at once; setting opened
		// turns later Open calls into no-ops, so they bring no drops or sound.
		animator.Play("Opened", -1, 1f);
		opened = true;
	}

}
