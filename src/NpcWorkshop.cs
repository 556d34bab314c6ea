/*
 * Workshop NPC. Interacting hides its speech balloon and, after 0.2 seconds, either opens the
 * workshop screen or plays a locked-workshop dialogue. The screen needs the Forest workshop world
 * unlocked and a received server time. Without that time, the open is routed through the internet
 * check, which is handed this GameObject and the name "OpenWorkshopScreen" to call back.
 * canInteract is cleared on interaction and set again when the attempt ends.
 */
using System.Collections.Generic;

public class NpcWorkshop : Npc
{
    public UnityEngine.GameObject balloon;
    public UnityEngine.Canvas canvasTitle;

    public override void Set(int[] posIndex)
    {
        base.Set(posIndex);
        // Draws the title canvas two sorting steps above the order derived from the NPC's row,
        // posIndex[1].
        canvasTitle.sortingOrder = posIndex[1].GetSortingOrder() + 2;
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
			if (ServerManager.Instance.receivedServerTime)
			{
                OpenWorkshopScreen();
			}
			else
			{
                InternetChecker.Instance.CheckInternetAndExecuteOnServer("GetServerTimeAndCallMethod", new object[] { gameObject, "OpenWorkshopScreen" }, true);                
			}
        }
        else
        {
            string worldName = Localization.Get("WorldName0");//Forest World Name
            // Each object[] is an argument set for the dialogue. The second one carries the
            // minimum stage of themes[1].
            List<object[]> treasureLockedMessage = new List<object[]>()
            {
                new object[] { worldName, 0 },
                new object[] { worldName, 0, WorkshopManager.Instance.themes[1].minimumStageToUnlock, worldName }, //min stage for next world
            };

            ScreenManager.Instance.screenDialogue.StartDialogue(ScreenDialogue.NpcName.Workshop, "DialogueWorkshopLocked", null, false, treasureLockedMessage);
        }

        // Reached on both branches, including when the open waits on the server request.
        canInteract = true;
    }

    public void OpenWorkshopScreen()
    {
        WorkshopTicketSystem.Instance.CheckTickets();

        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenWorkshop, 0F, true);
        AdsManager.Instance.ShowInterstitial();
        canInteract = true;
    }
}
