/*
 * Interacting turns canInteract off; 0.2 s later it opens the clothes shop unless the
 * clothes-store visit tutorial is active, then turns interaction back on.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class NpcClothesStore : Npc
{
    public override void Interact()
    {
        canInteract = false;
        Invoke("OpenScreen", 0.2f);
    }

    void OpenScreen()
    {
        if (TutorialManager.Instance.activeTutorial != TutorialManager.TutorialName.VisitClothesStore)
        {
            ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenClothesShop);
        }
        canInteract = true;
    }
}
