/*
 * Store counter prop that opens a shop screen 0.25 s after being hit, choosing the screen from
 * storeType.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class StoreDesk : InteractableProp
{
    public Store.StoreType storeType;

    public override void Hit()
    {
        Invoke("ShowMessage", 0.25f);
    }

    void ShowMessage()
    {
        switch (storeType)
        {
            case Store.StoreType.Clothes:
                // While the VisitClothesStore tutorial is active, hitting the clothes desk opens
                // nothing.
                if (TutorialManager.Instance.activeTutorial != TutorialManager.TutorialName.VisitClothesStore)
                    ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenClothesShop, 0, true);
                break;

            case Store.StoreType.Accessories:
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenAccessoriesShop, 0, true);
                break;

            // Mounts opens the same accessories screen.
            case Store.StoreType.Mounts:
                ScreenManager.Instance.ShowUpon(ScreenManager.Instance.screenAccessoriesShop, 0, true);
                break;
        }
    }
}
