/*
 * Keeps the full and empty heart sprites; Instance finds a SpritesLibrary in the scene on first
 * access and reuses it until it is destroyed.
 */
using UnityEngine;

/// <summary>
/// Shared sprites picked at run time.
/// </summary>
public class SpritesLibrary : MonoBehaviour
{
    public Sprite spriteHeartFull;
    public Sprite spriteHeartEmpty;

    private static SpritesLibrary instance;
    public static SpritesLibrary Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<SpritesLibrary>();
            return instance;
        }
    }
}
