using UnityEngine;

/// <summary>
/// Shared sprite materials: lit (diffuse) and unlit (default).
/// </summary>
public class MaterialsLibrary : MonoBehaviour
{
    public Material materialSpriteDiffuse;
    public Material materialSpriteDefault;

    private static MaterialsLibrary instance;
    public static MaterialsLibrary Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<MaterialsLibrary>();
            return instance;
        }
    }
}
