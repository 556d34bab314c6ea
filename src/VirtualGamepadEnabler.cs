using UnityEngine;

/// <summary>
/// Turns the screen to the chosen orientation; in landscape the gamepad overlay is shown and
/// InputManager knows it.
/// </summary>
public class VirtualGamepadEnabler : MonoBehaviour
{
    public void ChangeOrientation(ScreenOrientation orientation)
    {
        Screen.orientation = orientation;
        bool landscape = orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
        InputManager.Instance.landscapeMode = landscape;
        ScreenManager.Instance.screenGamepadLandscape.gameObject.SetActive(landscape);
        if (landscape)
            ScreenManager.Instance.screenGamepadLandscape.UpdateHp(GameManager.Instance.player.HP, GameManager.Instance.player.maxHp);
    }
}
