/*
 * Runs a two-character selection screen. Each SelectCharacter call highlights one head/body pair,
 * dims the other, moves the marker under it and sets the avatar whose id is the index plus one.
 * ButtonConfirm saves that avatar and fades to white, and its callback LoadCurrentLevel gives the
 * avatar to the player, hides this screen and loads the stage. Back navigation is ignored while
 * ScreenManager's Animating flag is set.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class ScreenCharacterSelect : MonoBehaviour, IScreen
{
	public Transform buttonConfirm;

	public CanvasGroup chooseYourCharacter;

	public Image imageSelection;
	public Animator[] headAnimators;
	public Animator[] bodyAnimators;
	public Image[] headImages;
	public Image[] bodyImages;

		/// <summary>
		/// -1 means nothing is chosen yet; otherwise it is 0 or 1 and indexes the animator and
		/// image arrays.
		/// </summary>
		int indexSelectedCharacter = -1;

	private void Awake()
	{
		buttonConfirm.gameObject.SetActive (false);

		imageSelection.SetAlpha (0);
	}

	private void Start()
	{
		MasterAudio.FadePlaylistToVolume (0.3f, 0.1f);
		MasterAudio.TriggerPlaylistClip ("world_forest_level_intro");
	}

	public void Show( float delay = 0 )
	{
		if (delay > 0) {
			Invoke ("AnimateOpen", delay);
		} else {
			AnimateOpen ();
		}
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}

	public void Confirm()
	{

	}

	public void Back()
	{
		if ( !ScreenManager.Instance.Animating ) {
			ButtonBack ();
		}
	}

	void EndShow()
	{
		ScreenManager.Instance.Animating = false;
	}

	void EndHide()
	{
		ScreenManager.Instance.Animating = false;
		gameObject.SetActive (false);
	}

		void AnimateOpen()
		{
		gameObject.SetActive (true);
		}

		void AnimateHide()
		{
		ScreenManager.Instance.Animating = true;
		}

		public void ButtonBack()
		{
		if (!ScreenManager.Instance.Animating) {
			ScreenManager.Instance.Hide (this , true);
		}
		}


	public void SelectCharacter( int index )
	{
		// On the first pick the stored index is set to the other character, so the dimming branch
		// below runs: picking 0 stores 1, then dims 1 and whitens 0.
		if ( indexSelectedCharacter == -1 ) {
			indexSelectedCharacter = index == 0 ? 1 : 0;
		}

		// Only the first selection reveals the button and fades out the prompt.
		if ( !buttonConfirm.gameObject.activeSelf ) {

			buttonConfirm.gameObject.SetActive (true);

			chooseYourCharacter.DOFade (0, 0.15f);

			buttonConfirm.DOScale (1, 0.4f).SetEase (Ease.OutBack);
		}


		// Killing the button's tweens and resetting its scale restarts the pulse from 1 on every
		// click, and the two yoyo loops grow it to 1.18 and back.
		buttonConfirm.transform.DOKill ();
		buttonConfirm.transform.SetScale (1);
		buttonConfirm.transform.DOScale (1.18f, 0.15f).SetEase (Ease.InOutQuad).SetLoops (2, LoopType.Yoyo);


		if ( index != indexSelectedCharacter ) {
			headImages [indexSelectedCharacter].DOColor (new Color(0.65f,0.65f,0.65f), 0.2f);
			bodyImages [indexSelectedCharacter].DOColor (new Color(0.65f,0.65f,0.65f), 0.2f);

			headImages [index].DOColor (Color.white, 0.1f);
			bodyImages [index].DOColor (Color.white, 0.1f);
		}

		indexSelectedCharacter = index;

		headAnimators [index].SetTrigger ("Move");
		bodyAnimators [index].SetTrigger ("Move");

		// The marker starts transparent from Awake, so it fades in only on the first selection.
		if ( imageSelection.color.a <= 0.05f ) {
			imageSelection.DOFade (1, 0.2f);
		}

		imageSelection.transform.SetPositionX (headAnimators [index].transform.position.x);



		// Avatar ids are one-based, so index 0 maps to id 1.
		PlayerAvatarManager.Instance.SetAvatar ( PlayerAvatarManager.Instance.playerAvatarList.avatarList.Find ( x => x.id == indexSelectedCharacter+1 ) );
	}

	public void ButtonConfirm()
	{
		PlayerAvatarManager.Instance.AddAvatar (PlayerAvatarManager.Instance.playerAvatarList.avatarList.Find ( x => x.id == indexSelectedCharacter+1 ));
		PlayerAvatarManager.Instance.SaveAvatars ();

		// LoadCurrentLevel runs as the callback once the 1.1-second fade ends.
		ScreenManager.Instance.FadeInScreenToWhite ( 1.1f, 0, LoadCurrentLevel );
	}

	void LoadCurrentLevel()
	{
		MasterAudio.FadePlaylistToVolume (1, 1.2f);

		GameManager.Instance.player.SetAvatar ( PlayerAvatarManager.Instance.playerAvatarList.avatarList.Find ( x => x.id == indexSelectedCharacter+1 ) );

		ScreenManager.Instance.Hide (this , true);

		LocationManager.Instance.LoadCurrentStage();
	}
}
