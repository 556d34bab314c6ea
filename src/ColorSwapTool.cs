/*
 * Recolours sprites, tilemaps and UI images through a 256-pixel lookup texture bound to a
 * material's "_SwapTex". Each ChangeToTargetColors overload creates a fresh transparent texture,
 * writes each target colour at the index taken from the source colour's red channel, then uploads
 * the texture. Any object reaches the shared component through Instance.
 */
using UnityEngine;

using UnityEngine.UI;

using System;
using System.Collections.Generic;

/// <summary>
/// One recolour rule: the source colour's red value picks the lookup slot, and targetColor is
/// written there.
/// </summary>
[Serializable]
public class ColorSwapColors
{
    public Color sourceColor = Color.white;
    public Color targetColor = Color.white;
    public ColorSwapColors() { }
    public ColorSwapColors(Color sourceColor, Color targetColor)
    {
        this.sourceColor = sourceColor;
        this.targetColor = targetColor;
    }
}

public class ColorSwapTool : MonoBehaviour
{
    public bool updateNow;

    Color[] mSpriteColors;
    [SerializeField]
    public List<ColorSwapColors> listColorSwap;

    SpriteRenderer mSpriteRenderer;
    Image image;

    public Material materialSpriteColorSwap;
    public Material materialSpriteDefaultFlash;
    public Material materialUIColorSwap;
    public Material materialSpriteDefault;
    private bool initialized;

    /// <summary>
    /// Found lazily by scene search when Awake has not yet run; Awake then overwrites it with its
    /// own instance.
    /// </summary>
    private static ColorSwapTool instance;
    public static ColorSwapTool Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ColorSwapTool>();
            }

            return instance;

        }
    }
    void Awake()
    {
        instance = this;
    }

    public void ChangeToTargetColors(CreativeSpore.SuperTilemapEditor.STETilemap tilemap,
        List<ColorSwapColors> listColorSwap)
    {
        // The tilemap and UI overloads give each target its own material copy, so their lookup
        // textures stay separate; the Material overload writes into the material it is given.
        tilemap.Material = new Material(materialSpriteColorSwap);
        Texture2D colorSwapTex = InitColorSwapTex(tilemap.Material);

        for (int i = 0; i < listColorSwap.Count; i++)
        {
            // Only the red channel of sourceColor is used, so two sources with equal red share a
            // slot and the later entry wins.
            SwapColor(listColorSwap[i].sourceColor.r, listColorSwap[i].targetColor, colorSwapTex);
        }
        // Without this Apply, the SetPixel writes stay on the CPU copy and the material keeps the
        // blank texture.
        colorSwapTex.Apply();
    }

    public void ChangeToTargetColors(SpriteRenderer spriteRenderer, List<ColorSwapColors> listColorSwap)
    {
        spriteRenderer.material = materialSpriteColorSwap;
        Texture2D colorSwapTex = InitColorSwapTex(spriteRenderer.material);

        for (int i = 0; i < listColorSwap.Count; i++)
        {
            SwapColor(listColorSwap[i].sourceColor.r, listColorSwap[i].targetColor, colorSwapTex);
        }
        colorSwapTex.Apply();
    }

    public void ChangeToTargetColors(Material material, List<ColorSwapColors> listColorSwap)
    {
        Texture2D colorSwapTex = InitColorSwapTex(material);

        for (int i = 0; i < listColorSwap.Count; i++)
        {
            SwapColor(listColorSwap[i].sourceColor.r, listColorSwap[i].targetColor, colorSwapTex);
        }
        colorSwapTex.Apply();
    }


    public void ChangeToTargetColors(Image image, List<ColorSwapColors> listColorSwap)
    {
        image.material = new Material(materialUIColorSwap);
        Texture2D colorSwapTex = InitColorSwapTex(image.material);

        for (int i = 0; i < listColorSwap.Count; i++)
        {
            SwapColor(listColorSwap[i].sourceColor.r, listColorSwap[i].targetColor, colorSwapTex);
        }
        colorSwapTex.Apply();
    }

    public Texture2D InitColorSwapTex(Material material)
    {
        // 256 wide, one entry per 8-bit red value. Point filtering stops neighbouring entries from
        // blending when sampled.
        Texture2D colorSwapTex = new Texture2D(256, 1, TextureFormat.ARGB32, false, false);
        colorSwapTex.filterMode = FilterMode.Point;
        for (int i = 0; i < colorSwapTex.width; i++)
        {
            // Every slot starts as transparent black, so slots that no rule writes hold zero
            // alpha.
            colorSwapTex.SetPixel(i, 0, new Color(0, 0, 0, 0));
        }
        colorSwapTex.Apply();

        material.SetTexture("_SwapTex", colorSwapTex);

        return colorSwapTex;
    }

    public void SwapColor(float r, Color targetColor, Texture2D colorSwapTex)
    {
        // r = 0.2 gives index 51, and pixels 50, 51 and 52 receive the target colour. Writing the
        // neighbours covers red values that land one step away after rounding.
        int index = Mathf.RoundToInt(r * 255);
        colorSwapTex.SetPixel(index, 0, targetColor);
        // Clamping at the ends makes index 0 write pixels 0 and 1, and index 255 write 254 and
        // 255.
        colorSwapTex.SetPixel(Mathf.Clamp(index + 1, 0, 255), 0, targetColor);
        colorSwapTex.SetPixel(Mathf.Clamp(index - 1, 0, 255), 0, targetColor);
    }

    public void ClearColor(SwapIndex index)
    {
    }
    public void SwapAllSpritesColorsTemporarily(Color color)
    {
    }
    public void ResetAllSpritesColors()
    {
    }
    public void ClearAllSpritesColors()
    {
    }
}
