/*
 * Shows one badge slot with the unlocked or locked sprite for its id and, while the slot is
 * pressed, asks the workshop screen's badge-info container to show that badge at the slot's
 * position. Pointer handlers do nothing on press or hover until Set has run; releasing always
 * hides the container.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonBadgeInfo : MonoBehaviour
{
    public int badgeId;
    public Sprite[] spritesBadgesUnlocked;
    public Sprite[] spritesBadgesLocked;

    public Image imageBadge;

    bool pressing = false;
    bool checkPress = false;

    /// <summary>
    /// The id indexes both sprite arrays, so it must be in range for whichever array is used.
    /// </summary>
    public void Set(int id, bool unlocked)
    {
        badgeId = id;
        checkPress = true;
        imageBadge.sprite = unlocked ? spritesBadgesUnlocked[id] : spritesBadgesLocked[id];
    }

    public void PointerDown()
    {
        if (checkPress == false)
            return;
        pressing = true;
        StartCoroutine(TryShowEquipmentInfo());
    }

    IEnumerator TryShowEquipmentInfo()
    {
        if (pressing)
        {
            // Runs on the coroutine's first step, because pressing was just set; the following
            // wait delays nothing.
            ScreenManager.Instance.screenWorkshop.containerBadgeInfo.Show(badgeId, transform.position);
        }
        yield return new WaitForSecondsRealtime(0.1f);
    }

    public void PointerUp()
    {
        pressing = false;
        ScreenManager.Instance.screenWorkshop.containerBadgeInfo.Hide();
    }

    public void PointerClick()
    {
    }

    public void PointerEnter()
    {
        if (checkPress == false)
            return;
        // While info is already showing, hovering another slot moves the display there.
        if (ScreenManager.Instance.screenWorkshop.containerBadgeInfo.showing)
        {
            ScreenManager.Instance.screenWorkshop.containerBadgeInfo.Show(badgeId, transform.position);
        }
    }

    public void PointerExit()
    {
        pressing = false;
    }  
}
