/*
 * Holds the next workshop stage's data and, when its play button is pressed, hands starting that
 * stage to the workshop manager.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;


public class ContainerWorkshopNextStageInfo : MonoBehaviour
{
    [HideInInspector]
    public WorkshopStageData workshopStageData;
    public Text textStageId;
    public RawImage imageThumbnail;

    public void Set(WorkshopStageData workshopStageData, int index)
    {
        this.workshopStageData = workshopStageData;
    }

    public void ButtonPlayStage()
    {
        WorkshopManager.Instance.PlayNextStage();
    }

}
