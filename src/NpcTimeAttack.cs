/*
 * Time-attack NPC whose pointer starts spinning one second after the object is enabled and is
 * reset when it is disabled. Interacting hides the balloon and blocks further interaction. After
 * 0.2 s it either asks the server for time-attack info, once the Forest workshop world is
 * unlocked, or starts a locked-world dialogue.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections.Generic;

public class NpcTimeAttack : Npc
{
    public GameObject balloon;
    public Canvas canvasTitle;
    public DOTweenAnimation pointerAnimation;
    public Transform pointer;

    void OnEnable()
    {
        Invoke("PlayAnimation", 1f);
    }

    void OnDisable()
    {
        pointer.DOKill();
        pointer.localEulerAngles = new Vector3(0, 0, 0);
    }

    void PlayAnimation()
    {
        // Incremental loops add another -180 degrees every 30 s, so the pointer keeps turning at
        // one full turn per minute.
        pointer.DOLocalRotate(new Vector3(0, 0, -180), 30f).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
    }

    public override void Set(int[] posIndex)
    {
        canInteract = true;
        currentPosIndex = posIndex;
        for (int i = 0; i < spritesRenderer.Length; i++)
        {
            // Renderers are spaced two depth offsets apart (0, 2, 4 and so on), and the title
            // canvas sits 3 above the row's sorting order.
            spritesRenderer[i].UpdateSpriteDepth(posIndex[1], i * 2);
        }
        canvasTitle.sortingOrder = posIndex[1].GetSortingOrder() + 3;
    }

    public override void Interact()
	{
        balloon.SetActive(false);
        canInteract = false;
        Invoke("TryOpenScreen", 0.2f);

    }

    void TryOpenScreen()
    {
        if (WorkshopManager.Instance.IsWorkshopWorldUnlocked(LocationManager.World.Forest))
		{
			InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetTimeAttackInfo", true);

		}
		else
		{
			string lockedText = Localization.Get("WorldName0");
			var nodes = new List<object[]>()
            {
                new object[] { lockedText, 0 },
                new object[] { lockedText, 0, WorkshopManager.Instance.themes[1].minimumStageToUnlock, lockedText }
            };

			ScreenManager.Instance.screenDialogue.StartDialogue(ScreenDialogue.NpcName.TimeAttack, "DialogueTimeAttackLocked", null, false, nodes);
		} 
        canInteract = true;
	}
}
