/*
 * Minecart visual that swaps between horizontal and vertical sprite sets by direction and mirrors
 * its sprites when the horizontal direction reverses. Enter only records the horizontal direction
 * the cart arrived with. A later ChangeDirection toward the opposite horizontal direction then
 * flips the sprites parent.
 */
using UnityEngine;
using DG.Tweening;

public class MinecartObject : MonoBehaviour
{
    public Extensions.Direction startDirection;
    public SpriteRenderer[] spritesRenderer;
    public Sprite[] spritesH;
    public Sprite[] spritesV;
    public Transform lamp;
    public Transform spritesParent;

    Extensions.Direction lastHorizontalDirection;

    void Awake()
    {
        UpdateSprites(startDirection);
    }

    public void Enter(Extensions.Direction direction)
    {
        if (direction.IsHorizontal())
        {
            lastHorizontalDirection = direction;
        }
    }

    public void ChangeDirection(Extensions.Direction dir)
    {
        UpdateSprites(dir);
    }

    public void UpdateSprites(Extensions.Direction dir)
    {
        if (dir.IsVertical())
        {
            ChangeToVertical();
        }
        else if (dir.IsHorizontal())
        {
            ChangeToHorizontal();
            if (lastHorizontalDirection != dir)
            {
                lastHorizontalDirection = dir;
                // Negating x toggles the mirror, and vertical moves leave lastHorizontalDirection
                // unchanged: after Left, turning Up and then Left again flips nothing, while
                // turning Right flips once.
                spritesParent.localScale = new Vector3(-1 * spritesParent.localScale.x, 1, 1);
            }
        }
    }

    public void ChangeToHorizontal()
    {
        // spritesH and spritesV are indexed in step with spritesRenderer, so each needs at least
        // as many entries.
        for (int i = 0; i < spritesRenderer.Length; i++)
        {
            spritesRenderer[i].sprite = spritesH[i];
        }
    }

    public void ChangeToVertical()
    {
        for (int i = 0; i < spritesRenderer.Length; i++)
        {
            spritesRenderer[i].sprite = spritesV[i];
        }
    }

    public void UpdateDepth(int depthY)
    {
        spritesRenderer[0].UpdateSpriteDepth(depthY, 3);
        spritesRenderer[1].UpdateSpriteDepth(depthY, 9);
    }
}
