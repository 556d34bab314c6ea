/*
 * Opens the accessories shop 0.2 seconds after interaction, blocking interaction until it opens.
 */
using UnityEngine;

public class NpcAccessoriesStore : Npc
{
    public override void Interact()
    {
        canInteract = false;

        Invoke("OpenScreen", 0.2f);
    }

    private void OpenScreen()
    {
        ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenAccessoriesShop);

        canInteract = true;
    }
}
