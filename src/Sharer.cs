/*
 * Builds a 768 by 1024 share image of the house, the avatar, the best time-attack result or a
 * workshop stage, then offers it through the native share sheet. Each public Share method records
 * the share type and the content object to show, fills its label text, and starts the
 * GenerateShareImage coroutine. That coroutine freezes time and swaps the normal cameras and
 * canvases for dedicated share cameras. It renders those cameras into a texture, plays a flash,
 * restores the normal view and opens the sharer screen. ShareScreenshot later sends
 * lastGeneratedScreenshot, and FinishedSharing logs whatever currentShareType still holds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

public class Sharer : MonoBehaviour
{
	public GameObject canvas;

	public GameObject canvasAboveUI;

	public GameObject canvasSharer;

	public Transform objectsParent;

	public Camera originalCameraUI;

	public Camera originalCameraGame;

	public Camera shareCameraUI;

	public Camera shareCameraGame;

	/// <summary>
	/// Stage being shared. It is set only by the two stage Share methods and read by
	/// GenerateShareImage for the background colour, layout and content.
	/// </summary>
	private WorkshopStageData workshopStageToShare;

	[Header("Stage")]
	public GameObject contentShareStage;

	public TextMeshPro textStageId;

	[Header("Avatar")]
	public GameObject contentShareAvatar;

	[Header("Time Attack")]
	public GameObject contentShareTimeAttack;

	public TextMeshPro textTimeAttackTime;

	public Animator[] avatarAnimatorsShareTimeAttack;

	[Header("House")]
	public GameObject contentShareHouse;

	public TextMeshPro textMyId;

	public Animator[] avatarAnimatorsShareAvatar;

	public RectTransform rectTransformShare;

	/// <summary>
	/// Cameras rendered into the capture, in order. The array is rebuilt on each capture with the
	/// game camera first and the UI camera second.
	/// </summary>
	private Camera[] shareCameras;

	/// <summary>
	/// Texture from the most recent capture. A new capture destroys the previous one before
	/// replacing it, and ShareScreenshot attaches this texture to the share sheet.
	/// </summary>
	public Texture2D lastGeneratedScreenshot;

	public SpriteRenderer spriteFlashEffect;

	/// <summary>
	/// Selects the setup branch in GenerateShareImage and the label logged by FinishedSharing. It
	/// holds the value from whichever Share method ran last.
	/// </summary>
	public Sharer.ShareType currentShareType;

	private static Sharer instance;

	public GameObject currentContent;

	/// <summary>
	/// Time.timeScale as it was just before a capture set it to 0. GenerateShareImage never writes
	/// the saved value back itself.
	/// </summary>
	public float timeScaleWhenShare;

	/// <summary>
	/// Returns the instance stored by Awake, and falls back to a scene search when read before
	/// Awake has run.
	/// </summary>
	public static Sharer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<Sharer>();
			}
			return instance;
		}
	}

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Keeps the share-only cameras, canvas, objects and flash hidden until a capture turns them
	/// on.
	/// </summary>
	private void Start()
	{
		this.spriteFlashEffect.enabled = false;
		this.canvasSharer.SetActive(false);
		this.objectsParent.gameObject.SetActive(false);
		this.shareCameraGame.gameObject.SetActive(false);
		this.shareCameraUI.gameObject.SetActive(false);
	}

	public void ShareHouse()
	{
		this.currentShareType = Sharer.ShareType.House;
		this.currentContent = this.contentShareHouse;
		// The house image shows the player's account id in its base-36 form.
		this.textMyId.text = AccountManager.Instance.UserIdBase36;
		base.StartCoroutine(this.GenerateShareImage());
	}

	public void ShareMyStage(WorkshopStageData workshopStageData)
	{
		this.workshopStageToShare = workshopStageData;
		this.currentShareType = Sharer.ShareType.MyStage;
		this.currentContent = this.contentShareStage;
		// Stage shares print the stage's base-36 id. ShareCommunityStage differs only in the share
		// type it records.
		this.textStageId.text = this.workshopStageToShare.StageIDBase36;
		base.StartCoroutine(this.GenerateShareImage());
	}

	public void ShareCommunityStage(WorkshopStageData workshopStageData)
	{
		this.workshopStageToShare = workshopStageData;
		this.currentShareType = Sharer.ShareType.CommunityStage;
		this.currentContent = this.contentShareStage;
		this.textStageId.text = this.workshopStageToShare.StageIDBase36;
		base.StartCoroutine(this.GenerateShareImage());
	}

	public void ShareAvatar()
	{
		this.currentShareType = Sharer.ShareType.Avatar;
		this.currentContent = this.contentShareAvatar;
		base.StartCoroutine(this.GenerateShareImage());
	}

	public void ShareTimeAttack()
	{
		this.currentShareType = Sharer.ShareType.TimeAttack;
		this.currentContent = this.contentShareTimeAttack;
		// Shows the stored best time, formatted by the time-attack manager.
		this.textTimeAttackTime.text = TimeAttackManager.Instance.FormatTime(TimeAttackManager.Instance.bestTime);
		base.StartCoroutine(this.GenerateShareImage());
	}

	/// <summary>
	/// Runs over several frames with time frozen at 0, so every wait uses real time and the tweens
	/// are set to ignore the time scale.
	/// </summary>
	public IEnumerator GenerateShareImage()
	{
		this.timeScaleWhenShare = Time.timeScale;
		Time.timeScale = 0f;
		WorkshopStage instantiatedWorkshopStage = null;
		this.canvas.SetActive(false);
		this.canvasAboveUI.SetActive(false);
		this.originalCameraUI.gameObject.SetActive(false);
		this.originalCameraGame.gameObject.SetActive(false);
		// Prepares the game-side view for each share type. House and stage shares use the share
		// game camera, while avatar and time-attack shares only dress the avatar figures.
		switch (this.currentShareType)
		{
			case Sharer.ShareType.House:
				this.shareCameraGame.backgroundColor = CameraController.Instance._camera.backgroundColor;
				// Frames the house by moving the camera to (5, -5) while keeping its depth.
				this.shareCameraGame.transform.position = new Vector3(5f, -5f, this.shareCameraGame.transform.position.z);
				this.shareCameraGame.gameObject.SetActive(true);
				break;

			case Sharer.ShareType.MyStage:
				// Test-room stages use their own background colour. Other stages index the world
				// colour list by WorldId.
				if (this.workshopStageToShare.world == LocationManager.World.TestRoom)
				{
					this.shareCameraGame.backgroundColor = LocationManager.Instance.colorBackgroundTestRoom;
				}
				else
				{
					this.shareCameraGame.backgroundColor = LocationManager.Instance.colorsWorldsBackground[this.workshopStageToShare.WorldId];
				}
				// The stage copy is parented to this camera after it moves to (1000, 1000), so the
				// local position set below is measured from the camera.
				this.shareCameraGame.transform.position = new Vector3(1000f, 1000f, this.shareCameraGame.transform.position.z);
				instantiatedWorkshopStage = Instantiate(WorkshopManager.Instance.workshopStagePrefab, this.shareCameraGame.transform);
				instantiatedWorkshopStage.LoadSavedStage(this.workshopStageToShare, false);
				// Centres the stage horizontally and raises it for tall stages. A stage 10 wide
				// and 8 high lands at (-6, 4.5, 10) relative to the camera, while any height up to
				// 6 keeps y at 3.5.
				instantiatedWorkshopStage.transform.localPosition = new Vector3(-1f - this.workshopStageToShare.width / 2f, 3.5f + ((this.workshopStageToShare.height > 6) ? ((this.workshopStageToShare.height - 6) / 2f) : 0f), 10f);
				instantiatedWorkshopStage.gameObject.SetActive(true);
				this.shareCameraGame.gameObject.SetActive(true);
				break;

			// Same setup as MyStage; only the recorded share type differs.
			case Sharer.ShareType.CommunityStage:
				if (this.workshopStageToShare.world == LocationManager.World.TestRoom)
				{
					this.shareCameraGame.backgroundColor = LocationManager.Instance.colorBackgroundTestRoom;
				}
				else
				{
					this.shareCameraGame.backgroundColor = LocationManager.Instance.colorsWorldsBackground[this.workshopStageToShare.WorldId];
				}
				this.shareCameraGame.transform.position = new Vector3(1000f, 1000f, this.shareCameraGame.transform.position.z);
				instantiatedWorkshopStage = Instantiate(WorkshopManager.Instance.workshopStagePrefab, this.shareCameraGame.transform);
				instantiatedWorkshopStage.LoadSavedStage(this.workshopStageToShare, false);
				instantiatedWorkshopStage.transform.localPosition = new Vector3(-1f - this.workshopStageToShare.width / 2f, 3.5f + ((this.workshopStageToShare.height > 6) ? ((this.workshopStageToShare.height - 6) / 2f) : 0f), 10f);
				instantiatedWorkshopStage.gameObject.SetActive(true);
				this.shareCameraGame.gameObject.SetActive(true);
				break;

			case Sharer.ShareType.Avatar:
				this.SetAvatar(this.avatarAnimatorsShareAvatar);
				break;

			case Sharer.ShareType.TimeAttack:
				this.SetAvatar(this.avatarAnimatorsShareTimeAttack);
				break;
		}
		this.shareCameraUI.gameObject.SetActive(true);
		this.currentContent.SetActive(true);
		// Waits for the end of the frame so the objects just switched on are in place before the
		// manual renders.
		yield return new WaitForEndOfFrame();
		// The capture size is fixed at 768 by 1024 whatever the screen size. The render texture
		// matches it and adds a 24-bit depth buffer.
		Texture2D screenShot = new Texture2D(768, 1024, TextureFormat.RGB24, false);
		RenderTexture renderTexture = new RenderTexture(screenShot.width, screenShot.height, 24);
		this.shareCameras = new Camera[] { this.shareCameraGame, this.shareCameraUI };
		// Saves each camera's own target texture, points the camera at the shared render texture
		// for one Render call, then restores it. The UI camera renders second.
		for (int i = 0; i < this.shareCameras.Length; i++)
		{
			RenderTexture targetTexture = this.shareCameras[i].targetTexture;
			this.shareCameras[i].targetTexture = renderTexture;
			this.shareCameras[i].Render();
			this.shareCameras[i].targetTexture = targetTexture;
		}
		// ReadPixels copies from the active render texture, so active must be set first. Apply
		// uploads the copied pixels. Active is cleared before the render texture is destroyed.
		RenderTexture.active = renderTexture;
		screenShot.ReadPixels(new Rect(0f, 0f, screenShot.width, screenShot.height), 0, 0);
		screenShot.Apply();
		RenderTexture.active = null;
		Destroy(renderTexture);
		// Frees the previous capture before keeping the new one, so this field holds one
		// screenshot texture at a time.
		this.DestroyScreenshot();
		this.lastGeneratedScreenshot = screenShot;
		ScreenManager.Instance.screenSharer.imageShare.texture = screenShot;
		yield return new WaitForEndOfFrame();
		// Flash timeline from here: a 0.2 s pause, a fade in that reaches full at about 0.37 s,
		// and a fade out from 0.7 s to 0.85 s. The view swap below happens at 0.7 s while the
		// flash is still full.
		this.spriteFlashEffect.SetAlpha(0f);
		yield return new WaitForSecondsRealtime(0.2f);
		this.spriteFlashEffect.enabled = true;
		this.spriteFlashEffect.DOFade(1f, 0.17f).SetEase(Ease.InQuad).SetUpdate(true);
		this.spriteFlashEffect.DOFade(0f, 0.15f).SetEase(Ease.InQuad).SetUpdate(true).SetDelay(0.5f);
		yield return new WaitForSecondsRealtime(0.5f);
		// Restores the normal cameras and canvases and opens the sharer screen while the flash
		// covers the switch.
		this.shareCameraGame.gameObject.SetActive(false);
		this.shareCameraUI.gameObject.SetActive(false);
		this.originalCameraUI.gameObject.SetActive(true);
		this.originalCameraGame.gameObject.SetActive(true);
		this.currentContent.SetActive(false);
		this.canvas.SetActive(true);
		this.canvasAboveUI.SetActive(true);
		ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenSharer, 0f, true);
		// Waits until after the fade-out ends before hiding the flash sprite.
		yield return new WaitForSecondsRealtime(0.5f);
		this.spriteFlashEffect.enabled = false;
		// Only the stage types created a stage copy. The other types leave it null and must not
		// reach Destroy.
		switch (this.currentShareType)
		{
			case Sharer.ShareType.MyStage:
				Destroy(instantiatedWorkshopStage.gameObject);
				break;

			case Sharer.ShareType.CommunityStage:
				Destroy(instantiatedWorkshopStage.gameObject);
				break;
		}
	}

	/// <summary>
	/// Dresses one avatar figure like the current player. Index 0 is the body, 1 the head, 2 shoes,
	/// 3 pants and 4 the shirt, so the array needs at least five animators.
	/// </summary>
	private void SetAvatar(Animator[] playerAnimators)
	{
		PlayerAvatar currentAvatar = PlayerAvatarManager.Instance.currentAvatar;
		playerAnimators[0].runtimeAnimatorController = currentAvatar.animatorControllerBody;
		playerAnimators[1].runtimeAnimatorController = currentAvatar.animatorControllerHead;
		// Custom-coloured avatars get their colour swaps applied; the others get the default flash
		// material.
		if (currentAvatar.customColor)
		{
			ColorSwapTool.Instance.ChangeToTargetColors(playerAnimators[0].GetComponent<SpriteRenderer>(), currentAvatar.listColorSwap);
			ColorSwapTool.Instance.ChangeToTargetColors(playerAnimators[1].GetComponent<SpriteRenderer>(), currentAvatar.listColorSwap);
		}
		else
		{
			playerAnimators[0].GetComponent<SpriteRenderer>().material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
			playerAnimators[1].GetComponent<SpriteRenderer>().material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
		}
		// An item that is missing or has an id of 0 or less hides its layer. Otherwise its
		// animator and colouring are applied the same way as the body's.
		if (PlayerEquipmentManager.Instance.equipedShoes != null)
		{
			if (PlayerEquipmentManager.Instance.equipedShoes.id > 0)
			{
				playerAnimators[2].runtimeAnimatorController = PlayerEquipmentManager.Instance.equipedShoes.animatorController;
				playerAnimators[2].gameObject.SetActive(true);
				if (PlayerEquipmentManager.Instance.equipedShoes.customColor)
				{
					ColorSwapTool.Instance.ChangeToTargetColors(playerAnimators[2].GetComponent<SpriteRenderer>(), PlayerEquipmentManager.Instance.equipedShoes.listColorSwap);
				}
				else
				{
					playerAnimators[2].GetComponent<SpriteRenderer>().material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
				}
			}
			else
			{
				playerAnimators[2].gameObject.SetActive(false);
			}
		}
		else
		{
			playerAnimators[2].gameObject.SetActive(false);
		}
		if (PlayerEquipmentManager.Instance.equipedPants != null)
		{
			if (PlayerEquipmentManager.Instance.equipedPants.id > 0)
			{
				playerAnimators[3].runtimeAnimatorController = PlayerEquipmentManager.Instance.equipedPants.animatorController;
				playerAnimators[3].gameObject.SetActive(true);
				if (PlayerEquipmentManager.Instance.equipedPants.customColor)
				{
					ColorSwapTool.Instance.ChangeToTargetColors(playerAnimators[3].GetComponent<SpriteRenderer>(), PlayerEquipmentManager.Instance.equipedPants.listColorSwap);
				}
				else
				{
					playerAnimators[3].GetComponent<SpriteRenderer>().material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
				}
			}
			else
			{
				playerAnimators[3].gameObject.SetActive(false);
			}
		}
		else
		{
			playerAnimators[3].gameObject.SetActive(false);
		}
		if (PlayerEquipmentManager.Instance.equipedShirt != null)
		{
			if (PlayerEquipmentManager.Instance.equipedShirt.id > 0)
			{
				playerAnimators[4].runtimeAnimatorController = PlayerEquipmentManager.Instance.equipedShirt.animatorController;
				playerAnimators[4].gameObject.SetActive(true);
				if (PlayerEquipmentManager.Instance.equipedShirt.customColor)
				{
					ColorSwapTool.Instance.ChangeToTargetColors(playerAnimators[4].GetComponent<SpriteRenderer>(), PlayerEquipmentManager.Instance.equipedShirt.listColorSwap);
				}
				else
				{
					playerAnimators[4].GetComponent<SpriteRenderer>().material = ColorSwapTool.Instance.materialSpriteDefaultFlash;
				}
			}
			else
			{
				playerAnimators[4].gameObject.SetActive(false);
			}
		}
		else
		{
			playerAnimators[4].gameObject.SetActive(false);
		}
		// Restarts Idle from time 0 on every visible layer (layer -1 means any layer), so the
		// layers start in step for the still image.
		for (int i = 0; i < playerAnimators.Length; i++)
		{
			if (playerAnimators[i].gameObject.activeSelf)
			{
				playerAnimators[i].Play("Idle", -1, 0f);
			}
		}
	}

	/// <summary>
	/// Shares the last capture through the native share sheet with a fixed caption. The sheet's
	/// popover anchors at the last touch position.
	/// </summary>
	public void ShareScreenshot()
	{
		string text = string.Empty;
		Sharer.ShareType shareType = this.currentShareType;
		if (shareType == Sharer.ShareType.House)
		{
			text = "https://share.example/game #HoppiaTale";
		}
		else
		{
			text = "https://share.example/game #HoppiaTale";
		}
		ShareSheet shareSheet = new ShareSheet();
		shareSheet.Text = text;
		shareSheet.AttachImage(this.lastGeneratedScreenshot);
		NPBinding.UI.SetPopoverPointAtLastTouchPosition();
		NPBinding.Sharing.ShowView(shareSheet, new Sharing.SharingCompletion(this.FinishedSharing));
	}

	/// <summary>
	/// Logs the share type to both analytics services whatever the result, because the result
	/// argument is not read.
	/// </summary>
	private void FinishedSharing(eShareResult _result)
	{
		AnalyticsManager.LogEventFirebase("share_content", new Firebase.Analytics.Parameter[]
		{
			new Firebase.Analytics.Parameter("type", Sharer.Instance.currentShareType.ToString())
		});
		AnalyticsManager.LogEventUnity("share_content", new Dictionary<string, object>
		{
			{
				"type",
				Sharer.Instance.currentShareType.ToString()
			}
		});
	}

	public void DestroyScreenshot()
	{
		if (this.lastGeneratedScreenshot != null)
		{
			Destroy(this.lastGeneratedScreenshot);
		}
		this.lastGeneratedScreenshot = null;
	}

	public enum ShareType
	{
		House,
		Avatar,
		MyStage,
		CommunityStage,
		TimeAttack
	}
}
