/*
 * Squashes the target transform to targetScale while it is pressed and eases it back to one on
 * release. If no target is assigned, Awake uses this object's own transform.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ButtonScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Transform targetTransform;
    public Vector2 targetScale = new Vector2(1.1f, 0.9f);
    public float time = 0.1f;

    void Awake()
    {
        if(targetTransform == null)
        {
            targetTransform = transform;
        }
    }
    
    public void OnPointerDown(PointerEventData data)
    {
        targetTransform.DOScale(targetScale, time).SetEase(Ease.OutBack);
    }
	
	public void OnPointerUp(PointerEventData data)
	{
        targetTransform.DOScale(Vector2.one, time).SetEase(Ease.OutBack);
	}
}
