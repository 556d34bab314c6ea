/*
 * Provides fixed axis and diagonal 2D direction vectors as static read-only values.
 */
using UnityEngine;

internal class CardinalDirection
{
	public static readonly Vector2 Up = new Vector2(0f, 1f);

	public static readonly Vector2 Down = new Vector2(0f, -1f);

	public static readonly Vector2 Right = new Vector2(1f, 0f);

	public static readonly Vector2 Left = new Vector2(-1f, 0f);

	/// <summary>
	/// Diagonals are not normalized and have length about 1.41, so normalize them where unit length
	/// matters.
	/// </summary>
	public static readonly Vector2 UpRight = new Vector2(1f, 1f);

	public static readonly Vector2 UpLeft = new Vector2(-1f, 1f);

	public static readonly Vector2 DownRight = new Vector2(1f, -1f);

	public static readonly Vector2 DownLeft = new Vector2(-1f, -1f);
}
