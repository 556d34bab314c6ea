using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Tutorial overlay over the UI (not on the screen stack): a highlight that moves to the next
/// button to press and blocks the rest. Tapping it runs that step's action once; TutorialManager
/// moves it on with Set or removes it with Disable.
/// </summary>
public class ScreenTutorialHighlight : MonoBehaviour
{
	public Transform highlight;

	private Action onClick;

	public void Set(Vector3 position, Action onClick)
	{
		this.onClick = onClick;
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			highlight.position = position;
			highlight.SetScale(0f);
			highlight.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetUpdate(true);
		}
		else
		{
			highlight.DOMove(position, 0.4f).SetEase(Ease.InOutQuad).SetUpdate(true);
		}
	}

	public void Disable()
	{
		onClick = null;
		highlight.DOKill();
		gameObject.SetActive(false);
	}

	public void ButtonHighlight()
	{
		Action action = onClick;
		onClick = null;
		if (action == null)
			return;
		// In the accessories step AdvanceTutorial opens the bag itself: the bag highlight's action would open a second.
		if (TutorialManager.Instance.activeTutorial != TutorialManager.TutorialName.VisitAccessories)
			action();
		// Each highlighted press moves the town tutorial on to its next step.
		TutorialManager.Instance.AdvanceTutorial();
	}
}
