// Stand-in for a scene's wiring (Unity engine): a new component's null serialized fields get what a scene with blank art gives (never the game's own objects).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Placeholders
	{
		static int depth;

		internal static void Fill(Component c)
		{
			if (depth >= 2 || c is Transform) return;
			depth++;
			try
			{
				for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || f.GetValue(c) != null) continue;
						object value = Make(f.FieldType, f.Name, c.transform, f.IsDefined(typeof(HideInInspector)));
						if (value != null) f.SetValue(c, value);
					}
			}
			finally { depth--; }
		}

		static bool Blank(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly && !t.IsAbstract && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null;
		}

		// As a scene loads it: strings empty, lists and arrays empty, [Serializable] classes new, blank engine objects unless hidden.
		static object Make(Type t, string name, Transform parent, bool hidden)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray && t.GetArrayRank() == 1) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (!typeof(Object).IsAssignableFrom(t))
				return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
					&& !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
			// Unity leaves an unassigned object reference null. Here, unless the field is
			// HideInInspector, a blank engine object of the field's type is made and named after
			// the field, and a GameObject or component is placed under the filled component's
			// transform.
			if (hidden || !Blank(t)) return null;
			if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
			{
				Object asset = (Object)Activator.CreateInstance(t, true);
				asset.name = name;
				return asset;
			}
			GameObject go = new GameObject(name);
			if (parent is RectTransform) go.AddComponent<RectTransform>();
			go.transform.Attach(parent);
			if (t == typeof(GameObject)) return go;
			if (t == typeof(Transform) || t == typeof(RectTransform)) return t == typeof(RectTransform) ? go.AddComponent<RectTransform>() : go.transform;
			return go.AddComponent(t);
		}
	}
}
