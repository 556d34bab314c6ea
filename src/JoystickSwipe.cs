using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swipe stick: a touch sets its origin (kept fixed while lockJoystick is on), and the finger's
/// offset from it, over radius of the screen height and clamped to 1, is joyStickPosX/Y, which
/// InputManager reads. Released, both are 0.
/// </summary>
public class JoystickSwipe : MonoBehaviour
{
    public float joyStickPosX, joyStickPosY;
    public bool lockJoystick;
    public Image spriteBackground, spriteCenter;
    public float radius = 0.1f;

    private Vector2 origin;

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && !lockJoystick)
        {
            origin = Input.mousePosition;
            spriteBackground.transform.position = origin;
        }
        Vector2 offset = Vector2.zero;
        if (Input.GetMouseButton(0))
            offset = ((Vector2)Input.mousePosition - origin) / (Screen.height * radius);
        if (offset.magnitude > 1)
            offset /= offset.magnitude;
        joyStickPosX = offset.x;
        joyStickPosY = offset.y;
        spriteCenter.transform.position = origin + offset * Screen.height * radius;
    }
}
