using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Ranking of the current time-attack event, shown over ScreenEnterTimeAttack: one row a ranked
/// player, the player's own row, the prize tiers by position band and the countdown to the
/// event's end. Leaving or playing goes through ScreenEnterTimeAttack, which hides both.
/// </summary>
public class ScreenRankingTimeAttack : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Transform contentRanking;
	public TimeAttackRankingItem prefabRankingItem;
	public TimeAttackRankingItem playerRankingItem;
	public Transform contentRewards;
	public ContainerTimeAttackReward prefabReward;
	public TextMeshProUGUI textTimeToNextTimeAttack;
	public Sprite[] spritesMedal;

	public void Show(float delay = 0f)
	{
		gameObject.SetActive(true);
		contentScreen.SetScale(0f);
		contentScreen.DOScale(1f, 0.25f).SetEase(Ease.OutBack).SetUpdate(true);
		TimeAttackManager.Instance.RefreshTimeAttack();
		UpdateTimeToNextTimeAttack(TimeAttackManager.Instance.remainingSecondsToNextTimeAttack);
		TimeAttackManager.Instance.StartCountdown();
	}

	public void Hide()
	{
		TimeAttackManager.Instance.StopCountdown();
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() => gameObject.SetActive(false));
	}

	public void Confirm()
	{
		ScreenManager.Instance.screenEnterTimeAttack.ButtonPlayTimeAttack();
	}

	public void Back()
	{
		ScreenManager.Instance.screenEnterTimeAttack.ButtonBack();
	}

	/// <summary>
	/// Rebuilds the rows from TimeAttackManager's ranking and prize tiers, one row a frame.
	/// </summary>
	public IEnumerator CreateRanking()
	{
		for (int i = contentRanking.childCount - 1; i >= 0; i--)
		{
			Destroy(contentRanking.GetChild(i).gameObject);
		}
		for (int i = contentRewards.childCount - 1; i >= 0; i--)
		{
			Destroy(contentRewards.GetChild(i).gameObject);
		}

		// Tier i covers the positions after the previous tier's maximum up to its own.
		int firstPosition = 1;
		foreach (TimeAttackManager.TimeAttackReward reward in TimeAttackManager.Instance.timeAttackRewards)
		{
			Instantiate(prefabReward, contentRewards).Set(reward, new int[] { firstPosition, reward.maxPosition });
			firstPosition = reward.maxPosition + 1;
		}

		TimeAttackManager.TARankingPosition player = TimeAttackManager.Instance.playerPosition;
		playerRankingItem.gameObject.SetActive(false);
		if (player.userId > 0)
		{
			playerRankingItem.Set(player);
		}

		foreach (TimeAttackManager.TARankingPosition rankingPosition in TimeAttackManager.Instance.ranking)
		{
			Instantiate(prefabRankingItem, contentRanking).Set(rankingPosition);
			yield return null;
		}
	}

	/// <summary>
	/// Seconds left in the event; at zero or below the event reads as ended.
	/// </summary>
	public void UpdateTimeToNextTimeAttack(int seconds)
	{
		if (seconds > 0)
		{
			TimeSpan t = TimeSpan.FromSeconds(seconds);
			textTimeToNextTimeAttack.text = string.Format("{0:D2}h {1:D2}m {2:D2}s", (int)t.TotalHours, t.Minutes, t.Seconds);
		}
		else
		{
			textTimeToNextTimeAttack.text = Localization.Get("TimeAttackEnded");
		}
	}
}
