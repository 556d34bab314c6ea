using DG.Tweening;
using UnityEngine;

/// <summary>
/// Quest list of a tutorial stage (first stage: move, defeat the slimes; second stage: defeat
/// three enemies, destroy the portal). StartTutorial slides the list in; each completed quest gets
/// its check mark, and the list leaves once every quest is done. Reset clears the marks when the
/// stage restarts.
/// </summary>
public class TutorialQuestSystem : MonoBehaviour
{
	public Transform contentQuests;
	public GameObject[] checkMarksQuests;

	private bool[] questsCompleted;

	public void StartTutorial()
	{
		if (questsCompleted == null)
		{
			Reset();
		}
		gameObject.SetActive(true);
		contentQuests.SetScale(0f);
		contentQuests.DOScale(1f, 0.35f).SetEase(Ease.OutBack);
	}

	public void SetQuestCompleted(int questIndex)
	{
		if (questsCompleted == null)
		{
			Reset();
		}
		if (questsCompleted[questIndex])
		{
			return;
		}
		questsCompleted[questIndex] = true;
		checkMarksQuests[questIndex].SetActive(true);
		checkMarksQuests[questIndex].transform.SetScale(0f);
		checkMarksQuests[questIndex].transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);

		if (System.Array.TrueForAll(questsCompleted, completed => completed))
		{
			contentQuests.DOScale(0f, 0.25f).SetEase(Ease.InBack).SetDelay(1.5f).OnComplete(() => gameObject.SetActive(false));
		}
	}

	public void Reset()
	{
		questsCompleted = new bool[checkMarksQuests.Length];
		foreach (GameObject checkMark in checkMarksQuests)
		{
			checkMark.SetActive(false);
		}
	}
}
