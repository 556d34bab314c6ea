/*
 * Runs one inventory slot button. Set fills it from a piece of equipment, Select and Deselect swap
 * the background and tween the content size, and pointer events send taps and long presses to the
 * inventory screen. Long-press info is armed only for accessories. Holding for 0.2 s of real time
 * shows the shared info container at this button, and releasing hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ButtonPlayerEquipmentInventory : MonoBehaviour
{
    [Header("Objects")]
    public RectTransform content;
    [HideInInspector]
    public PlayerEquipment playerEquipment;
    public Image imageBg;
    public Image imageIcon;
    public Image imageSelected;
    public GameObject contentNew;

    [Header("Sprites")]
    public Sprite spriteBgNormal;
    public Sprite spriteBgSelected;
    public Sprite spriteBgNew;

    [HideInInspector]
    public int slot;

    private bool pressing;
    /// <summary>
    /// Set makes this true only for accessories, and nothing here sets it back to false. It gates
    /// both the long-press info and the hover updates.
    /// </summary>
    private bool checkPress;

    public void Set(PlayerEquipment playerEquipment)
    {
        this.playerEquipment = playerEquipment;
        imageIcon.sprite = playerEquipment.iconSprite;

        if (playerEquipment.category == PlayerEquipment.Category.Accessory)
        {
            checkPress = true;
        }

        if (playerEquipment.customColor)
        {
            ColorSwapTool.Instance.ChangeToTargetColors(imageIcon, playerEquipment.listColorSwap);
        }
    }
    public void Select()
    {
        imageSelected.enabled = true;
        imageBg.sprite = spriteBgSelected;
        // SetUpdate(true) runs the tween on unscaled time, so it still animates while
        // Time.timeScale is zero.
        content.DOScaleSize(new Vector2(46, 48), 0.15f).SetUpdate(true).SetEase(Ease.OutBack);
    }
    public void Deselect()
    {
        imageSelected.enabled = false;
        imageBg.sprite = spriteBgNormal;
        content.DOScaleSize(new Vector2(42, 42), 0.1f).SetUpdate(true).SetEase(Ease.OutBack);
    }

    public void ButtonEquipment()
    {
        ScreenManager.Instance.screenInventory.TrySelectEquipment(this);
    }
    public void PointerDown()
    {
        if (!checkPress) return;

        pressing = true;
        StartCoroutine(TryShowEquipmentInfo());
    }
    IEnumerator TryShowEquipmentInfo()
    {
        // The wait uses real time, like the tweens. A release or exit within 0.2 s clears
        // pressing, so nothing is shown.
        yield return new WaitForSecondsRealtime(0.2f);

        if (pressing)
        {
            ScreenManager.Instance.screenInventory.containerEquipmentInfo.Show(playerEquipment, transform.position);
        }
    }
    public void PointerUp()
    {
        pressing = false;
        ScreenManager.Instance.screenInventory.containerEquipmentInfo.Hide();
    }
    public void PointerClick()
    {
        // A tap selects only while no info panel is visible, so a tap on a button does not select
        // while the info panel is up.
        if (!ScreenManager.Instance.screenInventory.containerEquipmentInfo.isVisible)
        {
            ButtonEquipment();
        }
    }
    public void PointerEnter()
    {
        if (!checkPress) return;

        // While the info container is already open, moving onto another accessory moves the panel
        // here without a new long press.
        if (ScreenManager.Instance.screenInventory.containerEquipmentInfo.showing)
        {
            ScreenManager.Instance.screenInventory.containerEquipmentInfo.Show(playerEquipment, transform.position);
        }
    }
    public void PointerExit()
    {
        // This only cancels a pending long press. A panel that is already showing stays until
        // PointerUp.
        pressing = false;
    }
}
