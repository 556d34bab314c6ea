/*
 * Works like the badge panel for equipment: Show fills the name and short description above the
 * position and scales up. Hide shrinks it, clearing isVisible only when the shrink completes.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ContainerEquipmentInfo : MonoBehaviour
{
    public TextMeshProUGUI textName;
    public TextMeshProUGUI textDescription;
    public bool showing;
    public bool isVisible;

    public void Show(PlayerEquipment equipment, Vector3 position)
    {
        isVisible = true;
        showing = true;
        transform.position = new Vector3(position.x, position.y + 30, position.z);
        textName.text = equipment.Name;
        textDescription.text = equipment.ShortDescription("yellow");
        transform.DOScale(1, 0.4f).SetEase(Ease.OutBack).SetUpdate(true);
    }

    public void Hide()
    {
        if (showing)
        {
            showing = false;
            // Stops any grow tween still running so it cannot scale against the shrink.
            transform.DOKill();
            transform.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() => { isVisible = false; });
        }
    }
}
