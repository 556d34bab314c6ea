// Stand-in for UnityEngine.SerializeField (Unity engine): a private field a scene fills.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }
}
