// Replacement for NGUI's NGUITools: the helpers the game calls (active check, global sound volume, destroying children).
using UnityEngine;

public static class NGUITools
{
	public static float soundVolume = 1f;

	public static bool GetActive(Behaviour mb)
	{
		return mb && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static void DestroyChildren(Transform t)
	{
		while (t.childCount != 0)
		{
			Transform child = t.GetChild(0);
			child.SetParent(null);
			Object.Destroy(child.gameObject);
		}
	}
}
