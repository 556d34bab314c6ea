// Stand-in for UnityEngine.RequireComponent (Unity engine): editor-time requirement, no effect here (the host adds components itself).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}
}
