/*
 * Shows a badge panel above a given point with its localized name and lock status, scaling it up;
 * Hide shrinks it back. Showing turns false as soon as Hide starts, while isVisible stays true
 * until the shrink ends.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ContainerBadgeInfo : MonoBehaviour
{
    public TextMeshProUGUI textName;
    public TextMeshProUGUI textDescription;
    public bool showing;
    public bool isVisible;

    public void Show(int badgeId, Vector3 position)
    {
        isVisible = true;
        showing = true;
        transform.position = new Vector3(position.x, position.y + 30, position.z);
        textName.text = string.Format(Localization.Get("BadgeName"), Localization.Get("WorldName" + badgeId));
        // badgeId is offset by 2 to pick the world and by 1 to index themes; badgeId 0, for
        // example, checks world value 2 and reads themes[1].
        if(WorkshopManager.Instance.IsWorkshopWorldUnlocked((LocationManager.World)(badgeId + 2)))
        {
            textDescription.text = string.Format(Localization.Get("UnlockedInStage"),
                WorkshopManager.Instance.themes[badgeId + 1].minimumStageToUnlock,
                Localization.Get("WorldName" + badgeId));
        }
        else
        {
            textDescription.text = string.Format(Localization.Get("LockedByStage"),
                WorkshopManager.Instance.themes[badgeId + 1].minimumStageToUnlock,
                Localization.Get("WorldName" + badgeId));
        }
        // SetUpdate(true) runs the tween on unscaled time, so it still plays while the time scale
        // is zero.
        transform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetUpdate(true);
    }

    public void Hide()
    {
        if(showing)
        {
            showing = false;
            transform.DOKill();
            transform.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() => { isVisible = false; });
        }
    }
}
