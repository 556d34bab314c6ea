using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On-screen arrows or D-pad: while pressed, posX/posY point from the pad's centre to the finger;
/// InputManager turns them into a direction and zeroes them on release.
/// </summary>
public class JoystickArrows : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float posX, posY;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 offset = eventData.position - (Vector2)transform.position;
        posX = offset.x;
        posY = offset.y;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        posX = posY = 0;
    }
}
