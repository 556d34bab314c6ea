using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Time-attack HUD shown by LocationManager while a run is played: the elapsed time, give up,
/// restart (from the in-game restart button) and the level-complete card with the run's time,
/// the best time, a new-record badge and sharing.
/// </summary>
public class ScreenTimeAttack : MonoBehaviour, IScreen
{
	public TextMeshProUGUI textTimeElapsed;
	public Transform contentLevelComplete;
	public Image imageBlackMask;
	public TextMeshProUGUI textCurrentTime;
	public TextMeshProUGUI textBestTime;
	public GameObject imageNewRecord;

	public bool showingLevelComplete;

	public void Show(float delay = 0f)
	{
		gameObject.SetActive(true);
		showingLevelComplete = false;
		contentLevelComplete.gameObject.SetActive(false);
		imageBlackMask.gameObject.SetActive(false);
		UpdateLabelTimeElapsed(TimeAttackManager.Instance.FormatTime(TimeSpan.Zero));
	}

	public void Hide()
	{
		showingLevelComplete = false;
		gameObject.SetActive(false);
	}

	public void Confirm()
	{
		if (showingLevelComplete)
		{
			ButtonBackToTown();
		}
	}

	public void Back()
	{
		if (showingLevelComplete)
		{
			ButtonBackToTown();
		}
		else
		{
			ButtonGiveUp();
		}
	}

	public void UpdateLabelTimeElapsed(string value)
	{
		textTimeElapsed.text = value;
	}

	/// <summary>
	/// Started by TimeAttackManager.FinishTimeAttack once the last stage is cleared. Waits out the
	/// slow-motion of the last hit on unscaled time, then opens the result card.
	/// </summary>
	public IEnumerator FinishAnimation(TimeSpan current, TimeSpan best, bool newRecord)
	{
		showingLevelComplete = true;
		InputManager.Instance.detectionEnabled = false;
		yield return new WaitForSecondsRealtime(1.5f);
		textCurrentTime.text = TimeAttackManager.Instance.FormatTime(current);
		textBestTime.text = TimeAttackManager.Instance.FormatTime(best);
		imageNewRecord.SetActive(newRecord);
		imageBlackMask.gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
		contentLevelComplete.gameObject.SetActive(true);
		contentLevelComplete.SetScale(0f);
		contentLevelComplete.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true);
	}

	/// <summary>
	/// Restarts the run from its first stage, as a death in the time attack does.
	/// </summary>
	public void ButtonRestart()
	{
		if (showingLevelComplete)
		{
			return;
		}
		TimeAttackManager.Instance.Reset();
		LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTimeAttack(0.3f, true));
	}

	public void ButtonShare()
	{
		Sharer.Instance.ShareTimeAttack();
	}

	public void ButtonGiveUp()
	{
		LeaveToTown();
	}

	public void ButtonBackToTown()
	{
		LeaveToTown();
	}

	private void LeaveToTown()
	{
		TimeAttackManager.Instance.Reset();
		InputManager.Instance.detectionEnabled = true;
		ScreenManager.Instance.Hide(this);
		LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToTown());
	}
}
