using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World selection opened from the town portal: one world page at a time with a portal button per
/// stage (enabled from the saved progress, hard mode once the world is finished) and a dungeon
/// tab that spends a dungeon ticket to enter.
/// </summary>
public class ScreenWorldSelection : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public Transform contentScreenWorlds;
	public Transform contentScreenDungeon;
	public Transform contentStages;
	public ButtonPortalWorldSelection prefabButtonStage;
	public TextMeshProUGUI textWorldName;
	public GameObject buttonHardMode;
	public GameObject buttonNormalMode;
	public Image imageBadge;
	public Sprite[] spritesBadgeUnlocked;
	public Sprite[] spritesBadgeLocked;
	public TextMeshProUGUI textQtyTickets;
	public TextMeshProUGUI textTimeToNextDungeonRefill;

	private readonly List<ButtonPortalWorldSelection> buttonsStage = new List<ButtonPortalWorldSelection>();
	private int worldId;
	private bool hard;

	public void Show(float delay = 0f)
	{
		InputManager.Instance.detectionEnabled = false;
		worldId = Mathf.Clamp(SaveManager.Instance.currentWorldId, 0, LocationManager.Instance.worldStages.Count - 1);
		hard = false;
		ShowWorlds(true);
		if (delay > 0f)
		{
			Invoke("AnimateOpen", delay);
		}
		else
		{
			AnimateOpen();
		}
	}

	public void Hide()
	{
		InputManager.Instance.detectionEnabled = true;
		DungeonTicketSystem.Instance.StopCountdown();
		ScreenManager.Instance.Animating = true;
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	public void Confirm()
	{
	}

	public void Back()
	{
		ButtonClose();
	}

	private void AnimateOpen()
	{
		gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		ScreenManager.Instance.Animating = true;
		contentScreen.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	private void EndShow()
	{
		ScreenManager.Instance.Animating = false;
	}

	private void EndHide()
	{
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive(false);
	}

	public void ButtonClose()
	{
		if (!ScreenManager.Instance.Animating)
		{
			ScreenManager.Instance.Hide(this);
		}
	}

	/// <summary>
	/// Fills the page of the current world: World 0 starts at stage 3 on normal mode, since its
	/// first three stages are the tutorial.
	/// </summary>
	private void RefreshStages()
	{
		Stage[] stages = hard ? LocationManager.Instance.worldStagesHard[worldId] : LocationManager.Instance.worldStages[worldId];
		int firstStage = worldId == 0 && !hard ? 3 : 0;
		textWorldName.text = Localization.Get("WorldName" + worldId);
		// Finishing a world's normal stages opens its hard mode.
		bool hardUnlocked = SaveManager.Instance.currentWorldId > worldId;
		buttonHardMode.SetActive(!hard && hardUnlocked);
		buttonNormalMode.SetActive(hard);
		// The shared badge is placed again by the button of the stage that unlocks a theme.
		imageBadge.gameObject.SetActive(false);
		imageBadge.rectTransform.SetParent(contentScreenWorlds);

		int qty = stages.Length - firstStage;
		for (int i = 0; i < qty; i++)
		{
			if (i >= buttonsStage.Count)
			{
				buttonsStage.Add(Instantiate(prefabButtonStage, contentStages));
			}
			buttonsStage[i].hardStage = hard;
			buttonsStage[i].Set(firstStage + i, worldId, stages[firstStage + i].bossStage);
		}
		for (int i = qty; i < buttonsStage.Count; i++)
		{
			buttonsStage[i].gameObject.SetActive(false);
		}
	}

	public void ButtonNextWorld()
	{
		ChangeWorld(1);
	}

	public void ButtonPreviousWorld()
	{
		ChangeWorld(-1);
	}

	private void ChangeWorld(int increment)
	{
		int next = worldId + increment;
		if (next >= 0 && next < LocationManager.Instance.worldStages.Count)
		{
			worldId = next;
			hard = false;
			RefreshStages();
		}
	}

	public void ButtonHardMode()
	{
		if (SaveManager.Instance.currentWorldId > worldId)
		{
			hard = true;
			RefreshStages();
		}
	}

	public void ButtonNormalMode()
	{
		hard = false;
		RefreshStages();
	}

	public void ButtonWorldsTab()
	{
		ShowWorlds(true);
	}

	public void ButtonDungeonTab()
	{
		ShowWorlds(false);
	}

	private void ShowWorlds(bool worlds)
	{
		contentScreenWorlds.gameObject.SetActive(worlds);
		contentScreenDungeon.gameObject.SetActive(!worlds);
		if (worlds)
		{
			DungeonTicketSystem.Instance.StopCountdown();
			RefreshStages();
		}
		else
		{
			// The refill countdown runs only while the dungeon tab is up.
			DungeonTicketSystem.Instance.StartCountdown();
		}
	}

	/// <summary>
	/// Entering the dungeon costs one ticket.
	/// </summary>
	public void ButtonPlayDungeon()
	{
		if (ScreenManager.Instance.Animating)
		{
			return;
		}
		if (DungeonTicketSystem.Instance.TrySpendTicket())
		{
			ScreenManager.Instance.Hide(this);
			GameManager.Instance.player.PlayTeleportAnimation();
			DungeonManager.Instance.InitDungeon();
			LocationManager.Instance.StartCoroutine(LocationManager.Instance.MoveToFirstDungeonRoom());
		}
		else
		{
			ScreenPopup.Instance.ShowPopupOk("Message", "NoDungeonTickets");
		}
	}

	public void UpdateTimeToNextDungeonRefill(string value)
	{
		textTimeToNextDungeonRefill.text = value;
	}

	public void UpdateQtyTicket(string qtyFormated)
	{
		textQtyTickets.text = qtyFormated;
	}
}
