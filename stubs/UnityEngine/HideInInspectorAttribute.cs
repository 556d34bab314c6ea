// Stand-in for UnityEngine.HideInInspector (Unity engine): a field the inspector (and so a scene) leaves alone.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}
