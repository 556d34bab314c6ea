// Stand-in for UnityEngine.KeyCode (Unity engine): key codes with Unity's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }
}
