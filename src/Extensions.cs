/*
 * Shared helpers for the grid. They convert between int[2] cell indices and the serializable
 * Vector2Int, map vectors onto the four grid directions and turn a row into a sprite sorting
 * order. The rest are small transform, alpha and RectTransform tween shortcuts. Each row gets a
 * block of layersDistance orders, so an offset inside a row stays below the next row only while it
 * is under 20.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grid directions and small helpers shared by every script. Rows grow downward on the grid while
/// world y grows upward, so Up is (0, 1) as a vector and row - 1 as an index.
/// </summary>
public static class Extensions
{
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down,
        None
    }

    /// <summary>
    /// Sorting-order offsets inside one row.
    /// </summary>
    public enum Depth
    {
        Floor = 2,
        Character = 3
    }

    /// <summary>
    /// Sorting orders reserved for one row: a sprite on row y sorts at y * layersDistance + offset.
    /// </summary>
    public const int layersDistance = 20;

    /// <summary>
    /// A class, not Unity's struct, so it is passed by reference and holders sharing one instance
    /// see each other's changes; the empty constructor gives (0, 0).
    /// </summary>
    [System.Serializable]
    public class Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int()
        {
        }

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Reads only the first two entries, so posIndex needs at least two.
    /// </summary>
    public static Vector2Int ToVector2Int(this int[] posIndex)
    {
        return new Vector2Int(posIndex[0], posIndex[1]);
    }

    public static int[] ToIntArray(this Vector2Int posIndex)
    {
        return new int[] { posIndex.x, posIndex.y };
    }

    #region Directions
    public static Vector2 ToVector2(this Direction direction)
    {
        switch (direction)
        {
            case Direction.Left: return Vector2.left;
            case Direction.Right: return Vector2.right;
            case Direction.Up: return Vector2.up;
            case Direction.Down: return Vector2.down;
        }
        // None, or any other value, has no vector and gives zero.
        return Vector2.zero;
    }

    /// <summary>
    /// delta is {dx, dy} with dy growing upward.
    /// </summary>
    public static Direction ToDirection(this int[] delta)
    {
        return ToDirection(new Vector2(delta[0], delta[1]));
    }

    public static Direction ToDirection(this Vector3 vector)
    {
        return ToDirection((Vector2)vector);
    }

    public static Direction ToDirection(this Vector2 vector)
    {
        // A zero vector has no direction.
        if (vector == Vector2.zero)
            return Direction.None;
        // Ties go to the horizontal axis: (1, 1) is Right and (-2, 2) is Left.
        if (Mathf.Abs(vector.x) >= Mathf.Abs(vector.y))
            return vector.x > 0 ? Direction.Right : Direction.Left;
        return vector.y > 0 ? Direction.Up : Direction.Down;
    }

    public static Direction OpositeDirection(this Direction direction)
    {
        switch (direction)
        {
            case Direction.Left: return Direction.Right;
            case Direction.Right: return Direction.Left;
            case Direction.Up: return Direction.Down;
            case Direction.Down: return Direction.Up;
        }
        // None has no opposite and stays None.
        return Direction.None;
    }

    /// <summary>
    /// 1 when turning from one direction to the other is counter-clockwise, -1 when clockwise.
    /// </summary>
    public static int RotationDirection(this Direction from, Direction to)
    {
        Vector2 a = from.ToVector2();
        Vector2 b = to.ToVector2();
        // Sign of the 2D cross product: Right (1, 0) to Up (0, 1) gives 1, Up to Right gives -1.
        // Equal or opposite directions, or None, give 0 and count as 1.
        return a.x * b.y - a.y * b.x >= 0 ? 1 : -1;
    }

    public static bool IsHorizontal(this Direction direction)
    {
        return direction == Direction.Left || direction == Direction.Right;
    }

    public static bool IsVertical(this Direction direction)
    {
        return direction == Direction.Up || direction == Direction.Down;
    }

    /// <summary>
    /// Angle in degrees from +x, counter-clockwise, in [0, 360).
    /// </summary>
    public static float VectorToAngle(this Vector2 vector)
    {
        // Atan2 returns -180 to 180, and negative angles are shifted up; (0, -1) gives -90, then
        // 270.
        float angle = System.MathF.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
        return angle < 0 ? angle + 360 : angle;
    }

    public static Vector3 Vector2ToRotation(this Vector2 vector)
    {
        // As a z rotation, this turns an object's +x axis to point along the vector.
        return new Vector3(0, 0, vector.VectorToAngle());
    }
    #endregion

    #region Depth
    public static int GetSortingOrder(this int row)
    {
        // Row 3 starts at order 60.
        return row * layersDistance;
    }

    public static void UpdateSpriteDepth(this SpriteRenderer spriteRenderer, int row, int offset = 0)
    {
        // Row 3 with offset 2 sorts at 62, above offset 0 on the same row and below row 4.
        spriteRenderer.sortingOrder = row.GetSortingOrder() + offset;
    }

    public static void UpdateSpriteDepth(this SpriteRenderer spriteRenderer, int row, Depth depth)
    {
        spriteRenderer.UpdateSpriteDepth(row, (int)depth);
    }

    public static void UpdateParticleDepth(this ParticleSystem particle, int row, int offset = 0)
    {
        // A particle system without a Renderer is left as it is.
        Renderer renderer = particle.GetComponent<Renderer>();
        if (renderer != null)
            renderer.sortingOrder = row.GetSortingOrder() + offset;
    }

    public static void UpdateParticleAndChildrenDepth(this ParticleSystem particle, int row, int offset = 0)
    {
        // GetComponentsInChildren includes the root and, with true, inactive children, so the
        // whole effect sorts on one row.
        foreach (ParticleSystem child in particle.GetComponentsInChildren<ParticleSystem>(true))
            child.UpdateParticleDepth(row, offset);
    }
    #endregion

    #region Transforms
    public static void SetScale(this Transform transform, float scale = 1)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    public static void SetPositionX(this Transform transform, float x)
    {
        // position returns a copy of a struct, so the change is made on the copy and written back.
        Vector3 position = transform.position;
        position.x = x;
        transform.position = position;
    }

    public static void SetLocalPositionY(this Transform transform, float y)
    {
        Vector3 position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    public static void SetLocalPositionZ(this Transform transform, float z)
    {
        Vector3 position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }

    public static void SetAnchoredPositionX(this RectTransform transform, float x)
    {
        transform.anchoredPosition = new Vector2(x, transform.anchoredPosition.y);
    }

    public static void SetAnchoredPositionY(this RectTransform transform, float y)
    {
        transform.anchoredPosition = new Vector2(transform.anchoredPosition.x, y);
    }

    public static Vector3 GetPositionCustomX(this Transform transform, float x = 1)
    {
        return transform.position + new Vector3(x, 0);
    }

    public static Vector3 GetPositionCustomY(this Transform transform, float y)
    {
        return transform.position + new Vector3(0, y);
    }

    public static Vector3 GetPositionCustomXY(this Transform transform, float x, float y)
    {
        return transform.position + new Vector3(x, y);
    }

    public static Vector3 GetLocalPositionCustomX(this Transform transform, float x = 1)
    {
        return transform.localPosition + new Vector3(x, 0);
    }

    public static Vector3 GetLocalPositionCustomY(this Transform transform, float y = 1)
    {
        return transform.localPosition + new Vector3(0, y);
    }

    /// <summary>
    /// Local position moved by (offsetX, x): callers name the second (vertical) offset "x".
    /// </summary>
    public static Vector3 GetLocalPositionCustomXY(this Transform transform, float offsetX = 1, float x = 0)
    {
        return transform.localPosition + new Vector3(offsetX, x);
    }
    #endregion

    #region Alpha
    public static void SetAlpha(this SpriteRenderer spriteRenderer, float alpha)
    {
        // Only alpha changes; the copied colour keeps its RGB.
        Color color = spriteRenderer.color;
        color.a = alpha;
        spriteRenderer.color = color;
    }

    public static void SetAlpha(this Image image, float alpha)
    {
        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }
    #endregion

    #region RectTransform tweens
    public static Tweener DOScaleWidth(this RectTransform transform, float width, float duration)
    {
        // Reads the current height on every step, so a height tween can run alongside.
        return DOTween.To(() => transform.sizeDelta.x, value => transform.sizeDelta = new Vector2(value, transform.sizeDelta.y), width, duration);
    }

    public static Tweener DOScaleHeight(this RectTransform transform, float height, float duration)
    {
        return DOTween.To(() => transform.sizeDelta.y, value => transform.sizeDelta = new Vector2(transform.sizeDelta.x, value), height, duration);
    }

    public static Tweener DOScaleSize(this RectTransform transform, Vector2 size, float duration)
    {
        // The start size is captured on the first update rather than on creation, so a delayed
        // tween starts from the size at that moment.
        Vector2? from = null;
        return DOTween.To(() => 0f, value =>
        {
            if (from == null)
                from = transform.sizeDelta;
            // The tweened value runs from 0 to 1 as the lerp factor; LerpUnclamped lets
            // overshooting eases pass the target size.
            transform.sizeDelta = Vector2.LerpUnclamped(from.Value, size, value);
        }, 1f, duration);
    }
    #endregion

    public static void Shuffle<T>(this List<T> list)
    {
        // Fisher–Yates shuffle: each slot from the end swaps with a random slot from 0 to i,
        // itself included. Lists of zero or one element are left unchanged.
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Random.Range with ints excludes its upper bound, hence i + 1.
            int j = Random.Range(0, i + 1);
            T aux = list[i];
            list[i] = list[j];
            list[j] = aux;
        }
    }
}
