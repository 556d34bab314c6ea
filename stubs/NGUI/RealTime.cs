// Replacement for NGUI's RealTime: time that ignores Time.timeScale.
using UnityEngine;

public class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
}
