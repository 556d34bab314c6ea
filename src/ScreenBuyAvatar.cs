/*
 * Shows a popup where the player browses avatars grouped by collection and previews their skins.
 * From there the player either equips an owned avatar or buys it with coins and gems. On the first
 * show, UpdateAvatarList builds one scroll-snap button and one hidden skin tab per collection, in
 * the same order, so one index addresses both; later shows only refresh the existing buttons.
 * Paging the scroll snap focuses a collection, and OnChangeAvatarCollection swaps the visible tab
 * and selects its default skin. That selection feeds UpdateButtons, which stores the prices
 * ButtonBuyAvatar later charges. Equipping or buying sets a flag that makes EndHide request a
 * server save after the close animation.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ScreenBuyAvatar : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public ButtonPlayerAvatar prefabButtonPlayerAvatar;
	public HorizontalScrollSnapAvatarSelection scrollSnapAvatars;
	public CanvasGroup canvasScrollSnap;
	public Button buttonSelectAvatar;
	public Transform parentAvatars;
	public GameObject buttonSelect;
	public GameObject buttonBuyWithGems;
	public GameObject buttonBuyWithCoins;
	public GameObject contentSelect;
	public GameObject contentBuy;
	public GameObject contentPriceCoins;
	public GameObject contentPriceGems;
	public TextMeshProUGUI textPriceCoins;
	public TextMeshProUGUI textPriceGems;
	public ButtonPlayerAvatar selectedButtonAvatar;
	public ButtonPlayerAvatarSkin prefabButtonAvatarSkin;
	public List<ButtonPlayerAvatarSkin> allButtonsPlayerAvatarSkin = new List<ButtonPlayerAvatarSkin>();
	public List<GameObject> allCollectionTabs;
	public Transform tabsContentParent;
	public Transform subTabsContentParent;
	public GameObject tabsContentPrefab;
	/// <summary>
	/// One button per collection, kept in the same order as allCollectionTabs, so a scroll index is
	/// also a tab index.
	/// </summary>
	private List<ButtonPlayerAvatar> buttonsPlayerAvatar = new List<ButtonPlayerAvatar>();
	/// <summary>
	/// Reset on each Show, set by an equip or a purchase, and read by EndHide to decide whether to
	/// request a server save.
	/// </summary>
	private bool changedSomethingToSave;
	/// <summary>
	/// Captured at Show so Hide can make the clothes shop visible again when it opened this screen,
	/// and the inventory otherwise.
	/// </summary>
	private IScreen lastScreen;
	public ButtonPlayerAvatarSkin selectedButtonAvatarSkin;
	public bool avatarListCreated;
	public ScrollRect scrollRectAvatarSkins;
	private int currentTabIndex;
	private int lastSelectedAvatar;
	public ButtonPlayerAvatar lastButtonPlayerAvatar;
	/// <summary>
	/// Together with priceGems, this is the total UpdateButtons computed for the current selection,
	/// and ButtonBuyAvatar charges exactly these amounts.
	/// </summary>
	private int priceCoins;
	private int priceGems;

	private void Awake()
	{
		// The scroll snap stays disabled and transparent until FocusOnCurrentAvatar has jumped to
		// the remembered page and faded it in.
		scrollSnapAvatars.enabled = false;
		canvasScrollSnap.alpha = 0f;
	}

	public void Show(float delay = 0f)
	{
		lastScreen = ScreenManager.Instance.lastScreen;
		changedSomethingToSave = false;
		gameObject.SetActive(true);
		Initialize();
		AnimateOpen();
	}

	public void Hide()
	{
		AnimateHide();

		// This mirrors EndShow, which shows the money bar only when the inventory was the previous
		// screen.
		if (ScreenManager.Instance.lastScreen == ScreenManager.Instance.screenInventory)
		{
			ScreenManager.Instance.screenInfoAboveUI.HideMoney();
		}

		if (lastScreen == ScreenManager.Instance.screenClothesShop)
		{
			ScreenManager.Instance.screenClothesShop.SetVisible(true);
		}
		else
		{
			ScreenManager.Instance.screenInventory.SetVisible(true);
		}
	}

	public void Confirm()
	{
		ButtonClose();
	}

	public void Back()
	{
		ButtonClose();
	}

	private void EndShow()
	{
		ScreenManager.Instance.Animating = false;

		if (ScreenManager.Instance.lastScreen == ScreenManager.Instance.screenInventory)
		{
			ScreenManager.Instance.screenInfoAboveUI.ShowMoney();
		}
	}

	private void EndHide()
	{
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive(false);
		GameManager.Instance.player.ResetAnimators();

		// A server save is requested only if something was equipped or bought during this visit.
		if (changedSomethingToSave)
		{
			AccountManager.Instance.TrySaveGameOnServer();
		}
	}

	private void AnimateOpen()
	{
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		ScreenManager.Instance.Animating = true;
		// SetUpdate(true) runs the tween on unscaled time, so it plays even with Time.timeScale at
		// 0. Animating stays true until EndShow, and ButtonClose ignores clicks while it is set.
		contentScreen.DOScale(1f, 0.35f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(EndShow);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	private void AnimateHide()
	{
		ScreenManager.Instance.Animating = true;
		// The scroll snap is faded out here so that the fade-in in FocusOnCurrentAvatar plays
		// again on the next show.
		canvasScrollSnap.DOFade(0f, 0.1f).SetUpdate(true);
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	private void Initialize()
	{
		contentScreen.SetScale(1f);
		UpdateAvatarList(PlayerAvatarManager.Instance.playerAvatarList.avatarList, parentAvatars);
	}

	private void UpdateAvatarList(List<PlayerAvatar> playerAvatarList, Transform parent)
	{
		// The list is built only once, which avoids duplicating tabs and buttons; repeat shows
		// just refresh the buttons and refocus.
		if (avatarListCreated)
		{
			foreach (ButtonPlayerAvatar buttonPlayerAvatar in buttonsPlayerAvatar)
			{
				buttonPlayerAvatar.RefreshInfo();
			}
			StartCoroutine(FocusOnCurrentAvatar());
			return;
		}
		avatarListCreated = true;
		List<PlayerAvatar> sortedAvatars = new List<PlayerAvatar>();
		List<PlayerAvatar> collectionAvatars = (from x in playerAvatarList.FindAll((PlayerAvatar x) => x.isCollection == true)
		orderby x.collectionId
		select x).ToList();
		int collectionCount = ((collectionAvatars.Count > 0) ? collectionAvatars.Max((PlayerAvatar x) => x.collectionId) : 0);
		List<PlayerAvatar>[] avatarsByCollection = new List<PlayerAvatar>[collectionCount];
		for (int i = 0; i < collectionCount; i++)
		{
			avatarsByCollection[i] = collectionAvatars.FindAll((PlayerAvatar x) => x.collectionId == i + 1);
			List<PlayerAvatar> collectionList = avatarsByCollection[i];
			// The first avatar found for a collection stays in front as its base avatar, and the
			// rest are sorted by OrderValue behind it. For example, [A, C(9), B(2)] becomes A, B,
			// C.
			PlayerAvatar firstAvatar = collectionList[0];
			collectionList.RemoveAt(0);
			collectionList = (from x in collectionList
			orderby x.OrderValue
			select x).ToList();
			collectionList.Insert(0, firstAvatar);
			avatarsByCollection[i] = collectionList;
		}
		// Collections are ordered by their base avatar's OrderValue, and this order fixes every
		// scroll index and tab index.
		avatarsByCollection = (from x in avatarsByCollection
		orderby x[0].OrderValue
		select x).ToArray();
		for (int j = 0; j < collectionCount; j++)
		{
			sortedAvatars.AddRange(avatarsByCollection[j]);
		}
		int lastCollectionId = -1;
		Transform tabContent = null;
		int scrollListIndex = 0;
		ButtonPlayerAvatar currentButtonAvatar = null;
		// A change of collectionId starts a new collection: a hidden tab, a ButtonPlayerAvatar for
		// the base avatar at the next scroll index, and a default skin button. Later avatars in
		// the same collection become non-default skin buttons in that tab.
		foreach (PlayerAvatar avatar in sortedAvatars)
		{
			if (avatar.collectionId != lastCollectionId)
			{
				lastCollectionId = avatar.collectionId;
				GameObject tab = Object.Instantiate(tabsContentPrefab, subTabsContentParent);
				tab.name = $"Tab Content Collection {avatar.collectionId}";
				tab.gameObject.SetActive(false);
				allCollectionTabs.Add(tab);
				tabContent = tab.transform;
				ButtonPlayerAvatar buttonAvatar = Object.Instantiate(prefabButtonPlayerAvatar, parent);
				buttonAvatar.Set(avatar, scrollListIndex);
				buttonAvatar.gameObject.SetActive(true);
				currentButtonAvatar = buttonAvatar;
				buttonsPlayerAvatar.Add(buttonAvatar);
				// The collection holding the equipped avatar is selected, and its index is stored
				// after SelectAvatar, which sets lastSelectedAvatar from the scroll snap's current
				// page.
				if (buttonAvatar.playerAvatar.collectionId == PlayerAvatarManager.Instance.currentAvatar.collectionId)
				{
					SelectAvatar(buttonAvatar);
					lastSelectedAvatar = scrollListIndex;
				}
				ButtonPlayerAvatarSkin defaultSkinButton = Object.Instantiate(prefabButtonAvatarSkin, tabContent);
				defaultSkinButton.Set(avatar, currentButtonAvatar, isDefaultAvatar: true);
				defaultSkinButton.gameObject.SetActive(true);
				allButtonsPlayerAvatarSkin.Add(defaultSkinButton);
				scrollListIndex++;
				continue;
			}
			ButtonPlayerAvatarSkin skinButton = Object.Instantiate(prefabButtonAvatarSkin, tabContent);
			skinButton.Set(avatar, currentButtonAvatar, isDefaultAvatar: false);
			skinButton.gameObject.SetActive(true);
			allButtonsPlayerAvatarSkin.Add(skinButton);
		}
		StartCoroutine(FocusOnCurrentAvatar());
	}

	/// <summary>
	/// Previews the skin on its collection button and moves the highlight. It passes the
	/// collection's base avatar to UpdateButtons so that a locked base avatar's price is added for
	/// a non-default skin.
	/// </summary>
	public void TrySelectAvatarSkin(ButtonPlayerAvatarSkin btnPlayerAvatarSkin)
	{
		btnPlayerAvatarSkin.parentButtonPlayerAvatar.ChangeAvatar(btnPlayerAvatarSkin.playerAvatar);
		if (selectedButtonAvatarSkin != null)
		{
			selectedButtonAvatarSkin.Deselect();
		}
		selectedButtonAvatarSkin = btnPlayerAvatarSkin;
		btnPlayerAvatarSkin.Select();
		UpdateButtons(btnPlayerAvatarSkin.playerAvatar, btnPlayerAvatarSkin.parentButtonPlayerAvatar.playerAvatar, btnPlayerAvatarSkin.isDefaultAvatar);
	}

	public void ButtonClose()
	{
		if (!ScreenManager.Instance.Animating)
		{
			ScreenManager.Instance.Hide(this);
		}
	}

	private IEnumerator FocusOnCurrentAvatar()
	{
		scrollSnapAvatars.enabled = true;
		// Gives the just-enabled scroll snap a frame before jumping to the remembered page.
		yield return new WaitForEndOfFrame();
		scrollSnapAvatars.GoToScreen(lastSelectedAvatar);
		// Opening the tab also selects its default skin, element 0, which updates the price and
		// buttons.
		OnChangeAvatarCollection(lastSelectedAvatar);
		canvasScrollSnap.DOFade(1f, 0.3f).SetUpdate(true).SetDelay(0.3f);
	}

	public void OnChangeAvatarCollection(int tabId)
	{
		// tabId is a scroll index, which is valid for both lists because they share their order.
		// On the first call currentTabIndex is 0, so tab 0 is hidden before the target tab is
		// shown.
		allCollectionTabs[currentTabIndex].SetActive(false);
		int previousTabIndex = currentTabIndex;
		currentTabIndex = tabId;
		allCollectionTabs[tabId].SetActive(true);
		scrollRectAvatarSkins.content = allCollectionTabs[tabId].GetComponent<RectTransform>();
		scrollRectAvatarSkins.horizontalNormalizedPosition = 0f;
		// The collection being left drops any previewed skin and shows its base avatar again.
		buttonsPlayerAvatar[previousTabIndex].ResetToDefaultAvatar();
		TrySelectAvatarSkin(buttonsPlayerAvatar[tabId].childButtonsAvatarSkin[0]);
	}

	public void SelectAvatar(ButtonPlayerAvatar button)
	{
		if (selectedButtonAvatar != null)
		{
			selectedButtonAvatar.Deselect();
		}
		selectedButtonAvatar = button;
		selectedButtonAvatar.Select();
		// The index comes from the scroll snap's current page, not from the button argument.
		lastSelectedAvatar = scrollSnapAvatars.CurrentPageObject().GetComponent<ButtonPlayerAvatar>().scrollListIndex;
	}

	public void ButtonSelectAvatar()
	{
		// Equips the previewed skin and refreshes whichever of the inventory or the clothes shop
		// shows the avatar. It then saves locally and closes the screen.
		PlayerAvatarManager.Instance.SetAvatar(selectedButtonAvatarSkin.playerAvatar);
		SelectAvatar(selectedButtonAvatarSkin.parentButtonPlayerAvatar);
		if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenInventory))
		{
			ScreenManager.Instance.screenInventory.UpdateAvatarAnimator();
		}
		else
		{
			ScreenManager.Instance.screenClothesShop.UpdateAvatarAnimator();
		}
		PlayerAvatarManager.Instance.SaveAvatars();
		changedSomethingToSave = true;
		ScreenManager.Instance.Hide(this);
	}

	public void ButtonBuyAvatar()
	{
		bool purchased = false;
		// The combined total is checked before anything is spent, and each currency is then spent
		// only when its amount is above zero.
		if (SaveManager.Instance.CanSpendCoinsAndGems(priceCoins, priceGems))
		{
			if (priceCoins > 0)
			{
				SaveManager.Instance.TrySpendCoins(priceCoins);
			}
			if (priceGems > 0)
			{
				SaveManager.Instance.TrySpendGems(priceGems);
			}
			purchased = true;
			// Analytics records each avatar's own price in its own currency, not the combined
			// total.
			AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Characters, selectedButtonAvatarSkin.playerAvatar.referemceName, (selectedButtonAvatarSkin.playerAvatar.priceCurrency != Prices.PriceCurrency.Gem) ? AnalyticsManager.CurrencyName.Coins : AnalyticsManager.CurrencyName.Gems, selectedButtonAvatarSkin.playerAvatar.Price);
			PlayerAvatarManager.Instance.AddAvatar(selectedButtonAvatarSkin.playerAvatar);
			// Buying a non-default skin of a locked collection also grants the base avatar,
			// matching the price UpdateButtons added. For example, a 100-coin skin on a 50-gem
			// base gives priceCoins 100 and priceGems 50; both are charged and both avatars are
			// added.
			if (selectedButtonAvatarSkin.parentButtonPlayerAvatar.playerAvatar.id != selectedButtonAvatarSkin.playerAvatar.id && !selectedButtonAvatarSkin.parentButtonPlayerAvatar.playerAvatar.Owned())
			{
				AnalyticsManager.LogSpendVirtualCurrency(AnalyticsManager.SpendCurrencyCategory.Characters, selectedButtonAvatarSkin.parentButtonPlayerAvatar.playerAvatar.referemceName, (selectedButtonAvatarSkin.parentButtonPlayerAvatar.playerAvatar.priceCurrency != Prices.PriceCurrency.Gem) ? AnalyticsManager.CurrencyName.Coins : AnalyticsManager.CurrencyName.Gems, selectedButtonAvatarSkin.parentButtonPlayerAvatar.playerAvatar.Price);
				PlayerAvatarManager.Instance.AddAvatar(selectedButtonAvatarSkin.parentButtonPlayerAvatar.playerAvatar);
			}
		}
		if (purchased)
		{
			MasterAudio.PlaySoundAndForget("ui_spendMoney");
			ScreenPopup.Instance.ShowPopupOk("Message", "PurchaseSuccessful");
			selectedButtonAvatarSkin.SetOwned();
			selectedButtonAvatarSkin.parentButtonPlayerAvatar.SetOwned();
			PlayerAvatarManager.Instance.SetAvatar(selectedButtonAvatarSkin.playerAvatar);
			// lastButtonPlayerAvatar is the button of the page currently in focus.
			SelectAvatar(lastButtonPlayerAvatar);
			TrySelectAvatarSkin(selectedButtonAvatarSkin);
			if (ScreenManager.Instance.IsScreenOpen(ScreenManager.Instance.screenInventory))
			{
				ScreenManager.Instance.screenInventory.UpdateAvatarAnimator();
			}
			else
			{
				ScreenManager.Instance.screenClothesShop.UpdateAvatarAnimator();
			}
			PlayerAvatarManager.Instance.SaveAvatars();
			changedSomethingToSave = true;
			// Shows the buttons for the focused collection's base avatar, which AddAvatar has just
			// granted if it was still locked.
			UpdateButtons(lastButtonPlayerAvatar.playerAvatar);
		}
	}

	public void OnSelectionPageChangeAvatarScroll(int intParam)
	{
		// Called when the scroll snap changes page. It moves the focus and shows the base avatar's
		// buttons, with no parent price.
		if (lastButtonPlayerAvatar != null)
		{
			lastButtonPlayerAvatar.OnUnfocus();
		}
		lastButtonPlayerAvatar = scrollSnapAvatars.CurrentPageObject().GetComponent<ButtonPlayerAvatar>();
		lastButtonPlayerAvatar.OnFocus();
		UpdateButtons(lastButtonPlayerAvatar.playerAvatar);
	}

	private void UpdateButtons(PlayerAvatar playerAvatar, PlayerAvatar parentPlayerAvatar = null, bool isDefaultAvatar = false)
	{
		// Both prices are reset first, so an owned avatar leaves zero to charge. An unowned one
		// puts its price in its own currency, plus the parent's price when the skin is not a
		// default one and the parent is unowned. Each price line is shown only when its total is
		// above zero.
		priceCoins = 0;
		priceGems = 0;
		if (playerAvatar.Owned())
		{
			contentBuy.SetActive(value: false);
			contentSelect.SetActive(value: true);
		}
		else
		{
			if (playerAvatar.priceCurrency == Prices.PriceCurrency.Gem)
			{
				priceGems = playerAvatar.Price;
			}
			else
			{
				priceCoins = playerAvatar.Price;
			}
			if (!isDefaultAvatar && parentPlayerAvatar != null && !parentPlayerAvatar.Owned())
			{
				if (parentPlayerAvatar.priceCurrency == Prices.PriceCurrency.Gem)
				{
					priceGems += parentPlayerAvatar.Price;
				}
				else
				{
					priceCoins += parentPlayerAvatar.Price;
				}
			}
			if (priceGems > 0)
			{
				textPriceGems.text = priceGems.ToString();
				contentPriceGems.SetActive(value: true);
			}
			else
			{
				contentPriceGems.SetActive(value: false);
			}
			if (priceCoins > 0)
			{
				textPriceCoins.text = priceCoins.ToString();
				contentPriceCoins.SetActive(value: true);
			}
			else
			{
				contentPriceCoins.SetActive(value: false);
			}
			contentBuy.SetActive(value: true);
			contentSelect.SetActive(value: false);
		}
	}
}
