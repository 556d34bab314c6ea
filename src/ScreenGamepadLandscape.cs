/*
 * Runs the landscape gamepad HUD. It redraws the heart row from hit points, switches between
 * analog and directional controls, and passes button presses on to ScreenManager or the in-game
 * screen. The map, shop, inventory and options buttons act only while the current screen is the
 * in-game screen or the first tutorial. OK, cancel and restart are passed on without that check.
 * The two test buttons reset or recolour every Demo under the parent of the assigned demo.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ScreenGamepadLandscape : MonoBehaviour
{ 
    public Text textCoins;
    public Text textDiamonds;
    public Text textCurrentLocation;
    public Image[] hearts;
    public Transform heartsParent;
    public Toggle toggleAnalog;
    public GameObject directional;
    public GameObject analog;
    public Demo demo; // just a test for color switching

    /// <summary>
    /// Hearts past maxHp are hidden, and within maxHp the first hp hearts are full. For example, hp
    /// 2 and maxHp 3 with five images gives full, full, empty, hidden, hidden.
    /// </summary>
    public void UpdateHp(int hp, int maxHp)
    {
        for (int i = 0; i < hearts.Length; i++)
        {
            hearts[i].enabled = maxHp > i;
            if (hp > i)
                hearts[i].sprite = SpritesLibrary.Instance.spriteHeartFull;
            else
                hearts[i].sprite = SpritesLibrary.Instance.spriteHeartEmpty;
        }
        // The running pulse is killed and the scale reset to 1 first, so rapid hits start from
        // normal size instead of stacking. Two yoyo loops then grow it to 1.4 and back.
        heartsParent.DOKill();
        heartsParent.SetScale(1);
        heartsParent.DOScale(1.4f, .13f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
    }

    public void ToggleAnalog()
    {
        // Exactly one control scheme is active, and it follows the toggle state.
        analog.SetActive(toggleAnalog.isOn);
        directional.SetActive(!toggleAnalog.isOn);
    }

    public void ButtonOk()
    {
        ScreenManager.Instance.PressConfirm();
    }

    public void ButtonCancel()
    {
        ScreenManager.Instance.PressCancel();
    }

    public void ButtonMap()
    {
        if (ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenIngame || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenFirstTutorial)
            ScreenManager.Instance.screenIngame.ButtonMap();
    }

    public void ButtonShop()
    {
        if (ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenIngame || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenFirstTutorial)
            ScreenManager.Instance.screenIngame.ButtonShop();
    }

    public void ButtonInventory()
    {
        print(ScreenManager.Instance.currentScreen);
        if (ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenIngame || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenFirstTutorial)
            ScreenManager.Instance.screenIngame.ButtonInventory();
    }

    public void ButtonOptions()
    {
        if (ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenIngame || ScreenManager.Instance.currentScreen == ScreenManager.Instance.screenFirstTutorial)
            ScreenManager.Instance.screenIngame.ButtonOptions();
    }

    public void ButtonRestart()
    {
        ScreenManager.Instance.screenIngame.ButtonRestart();
    }

    public void ButtonTest1()
    {
        // The loop variable hides the demo field, and the field is only used to find the parent
        // whose Demo children are all visited.
        foreach (Demo demo in demo.transform.parent.GetComponentsInChildren<Demo>())
        {
            demo.ResetToDefault();
        }
    }

    public void ButtonTest2()
    {
        foreach (Demo demo in demo.transform.parent.GetComponentsInChildren<Demo>())
        {
            demo.ChangeToTargetColors();
        }
    }
}
