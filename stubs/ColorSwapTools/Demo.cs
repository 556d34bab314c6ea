// Stand-in for the Color Swap Tools asset's Demo component (a colour-switching test object): its colour calls change nothing here; draws nothing.
using UnityEngine;

public class Demo : MonoBehaviour
{
	public void ResetToDefault() { }

	public void ChangeToTargetColors() { }
}
