using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message popup stacked over any screen: OK, Yes/No or a loading message without buttons. Title
/// and message are localization keys; the message is formatted with the extra arguments. The
/// answer calls a method by name on the target object (SendMessage, so private methods count).
/// The popup object stays active; only its content and mask are turned on and off.
/// </summary>
public class ScreenPopup : MonoBehaviour, IScreen
{
	public Transform contentScreen;
	public Image imageBlackMask;
	public TextMeshProUGUI textTitle;
	public TextMeshProUGUI textMessage;
	public GameObject buttonOk;
	public GameObject buttonYes;
	public GameObject buttonNo;
	public GameObject imageLoading;

	private GameObject target;
	private string yesMethod;
	private string noMethod;
	private bool open;
	private bool inputWasEnabled;

	private static ScreenPopup instance;

	public static ScreenPopup Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<ScreenPopup>();
			}
			return instance;
		}
	}

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		if (!open)
		{
			contentScreen.gameObject.SetActive(false);
			imageBlackMask.gameObject.SetActive(false);
		}
	}

	public void ShowPopupOk(string title, string message, params string[] args)
	{
		ShowPopupOk(null, title, message, null, args);
	}

	public void ShowPopupOk(GameObject target, string title, string message, string okMethod = null, params string[] args)
	{
		Open(target, title, message, okMethod, null, args, buttonOk);
	}

	public void ShowPopupYesNo(GameObject target, string title, string message, string yesMethod, string noMethod = null)
	{
		Open(target, title, message, yesMethod, noMethod, null, buttonYes);
	}

	public void ShowPopupYesNo(GameObject target, string title, string message, string yesMethod, string[] args)
	{
		Open(target, title, message, yesMethod, null, args, buttonYes);
	}

	public void ShowPopupLoading(string title, string message)
	{
		Open(null, title, message, null, null, null, imageLoading);
	}

	/// <summary>
	/// Fills the popup and pushes it on the screen stack, or refills it if it is already open
	/// (a loading popup turning into an error message).
	/// </summary>
	private void Open(GameObject target, string title, string message, string yesMethod, string noMethod, string[] args, GameObject shown)
	{
		this.target = target;
		this.yesMethod = yesMethod;
		this.noMethod = noMethod;
		textTitle.text = Localization.Get(title);
		textMessage.text = args != null && args.Length > 0 ? string.Format(Localization.Get(message), (object[])args) : Localization.Get(message);
		buttonOk.SetActive(shown == buttonOk);
		buttonYes.SetActive(shown == buttonYes);
		buttonNo.SetActive(shown == buttonYes);
		imageLoading.SetActive(shown == imageLoading);
		if (!open)
		{
			ScreenManager.Instance.ShowUpon(this, 0f, false);
		}
	}

	public void Show(float delay = 0f)
	{
		open = true;
		inputWasEnabled = InputManager.Instance.detectionEnabled;
		InputManager.Instance.detectionEnabled = false;
		contentScreen.DOKill();
		imageBlackMask.DOKill();
		contentScreen.gameObject.SetActive(true);
		imageBlackMask.gameObject.SetActive(true);
		imageBlackMask.SetAlpha(0f);
		contentScreen.SetScale(0f);
		contentScreen.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetUpdate(true);
		imageBlackMask.DOFade(1f, 0.2f).SetUpdate(true);
	}

	/// <summary>
	/// Closes the popup without an answer. Does nothing when it is not open.
	/// </summary>
	public void Hide()
	{
		if (!open)
		{
			return;
		}
		open = false;
		InputManager.Instance.detectionEnabled = inputWasEnabled;
		ScreenManager.Instance.HidePopup(this);
		imageBlackMask.DOFade(0f, 0.2f).SetUpdate(true);
		contentScreen.DOScale(0f, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(EndHide);
	}

	private void EndHide()
	{
		// A popup opened again by the answer's method keeps its content on.
		if (!open)
		{
			contentScreen.gameObject.SetActive(false);
			imageBlackMask.gameObject.SetActive(false);
		}
	}

	public void Confirm()
	{
		if (buttonOk.activeSelf || buttonYes.activeSelf)
		{
			ButtonOk();
		}
	}

	public void Back()
	{
		if (buttonYes.activeSelf)
		{
			ButtonNo();
		}
		else if (buttonOk.activeSelf)
		{
			ButtonOk();
		}
	}

	/// <summary>
	/// OK and Yes both answer with the first method.
	/// </summary>
	public void ButtonOk()
	{
		Answer(yesMethod);
	}

	public void ButtonYes()
	{
		Answer(yesMethod);
	}

	public void ButtonNo()
	{
		Answer(noMethod);
	}

	private void Answer(string method)
	{
		GameObject answerTarget = target;
		Hide();
		if (answerTarget != null && !string.IsNullOrEmpty(method))
		{
			answerTarget.SendMessage(method);
		}
	}
}
