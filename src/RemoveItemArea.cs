/*
 * Shows a drop zone for removing items that pops in and shrinks away through SetEnable, and tracks
 * whether the pointer is over it in isHover.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class RemoveItemArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public CanvasGroup canvasGroup;
    public bool isHover;
    public bool isEnabled;

    public void SetEnable(bool state)
    {

        isEnabled = state;

        if (state)
        {
            // Killing running tweens first keeps an unfinished shrink from deactivating the object
            // after it is shown again.
            canvasGroup.DOKill();
            transform.DOKill();
            canvasGroup.alpha = 0f;
            transform.SetScale(0f);
            canvasGroup.DOFade(1f, 0.2f);
            transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack);
            gameObject.SetActive(true);
        }
        else
        {

            isHover = false;
            canvasGroup.DOFade(0f, 0.2f);
            transform.DOScale(0f, 0.2f).OnComplete(()=>{
                gameObject.SetActive(false);
            });
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        canvasGroup.transform.DOScale(1.1f, 0.2f);
        isHover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        // Exits while not hovering or after SetEnable(false) are ignored.
        if (isHover && isEnabled)
        {
            canvasGroup.transform.DOScale(1f, 0.100f);
            StartCoroutine(ExitDelay());
        }
    }

    IEnumerator ExitDelay()
    {
        // isHover stays true until the end of the current frame, so anything reading it later in
        // this frame still sees the hover.
        yield return new WaitForEndOfFrame();
        isHover = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}
