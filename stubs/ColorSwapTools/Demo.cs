// Stand-in for the Color Swap Tools asset's Demo component (a colour-switching test object): remembers whether its target colours are applied; draws nothing.
using UnityEngine;

public class Demo : MonoBehaviour
{
	public bool targetColorsApplied;

	public void ResetToDefault() { targetColorsApplied = false; }

	public void ChangeToTargetColors() { targetColorsApplied = true; }
}
