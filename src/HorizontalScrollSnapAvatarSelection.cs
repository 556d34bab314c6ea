using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// Avatar carousel of ScreenBuyAvatar: a HorizontalScrollSnap whose cards shrink and fade with
/// their distance, in pages, from the current page.
/// </summary>
public class HorizontalScrollSnapAvatarSelection : HorizontalScrollSnap
{
	private void LateUpdate()
	{
		foreach (ButtonPlayerAvatar button in GetComponentsInChildren<ButtonPlayerAvatar>())
		{
			button.UpdateBasedOnDistance(Mathf.Abs(button.scrollListIndex - CurrentPage));
		}
	}
}
