// Stand-in for Unity's message dispatch (Unity engine): finds Awake/Update/Invoke targets by name, private ones and base classes' too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static MethodInfo Find(Type type, string name, int parameters)
		{
			if (cache.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				found = t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters)
					?? t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
			return cache[(type, name, parameters)] = found;
		}

		/// <summary>Calls the named method (with value if it takes one); exceptions are logged, as Unity does.</summary>
		internal static object Run(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = Find(target.GetType(), name, value == null ? 0 : 1);
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
		}

		internal static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}
}
