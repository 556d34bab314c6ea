/*
 * Publishes itself in Awake as a static holder for the InBack animation curve.
 */
using UnityEngine;

public class Curves : MonoBehaviour 
{
	public static Curves Instance;
	public AnimationCurve InBack;
	void Awake()
	{
		Instance = this;
	}

}
