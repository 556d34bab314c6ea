// Stand-in for Unity's Instantiate (Unity engine): deep copy of a hierarchy and its components' fields, references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		/// <summary>
		/// All declared fields are copied here, private and non-serialized ones included; Unity's
		/// Instantiate carries over only serialized fields and leaves the rest at their initial
		/// values.
		/// </summary>
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static Object Clone(Object original, Transform parent)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (!(original is GameObject) && !(original is Component))
			{
				Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, asset, map, 0);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			GameObject root = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = CopyTree(root, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
			copy.name = root.name + "(Clone)";
			copy.transform.Attach(parent);
			if (copy.activeInHierarchy) Engine.ActiveChanged(copy, true);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.active = source.active;
			go.tag = source.tag;
			go.layer = source.layer;
			if (source.transform is RectTransform) go.AddComponent<RectTransform>();
			Transform from = source.transform, to = go.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			CopyFields(from, to, map, 0);
			map[source] = go;
			map[from] = to;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)cc).isEnabled = b.isEnabled;
				go.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in from.children)
				if (!child.destroyed) CopyTree(child.gameObject, map).transform.Attach(to);
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			for (Type t = from.GetType(); !IsEngineBase(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
					f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
				|| t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			Type t = value.GetType();
			if (t.IsValueType || value is string || value is Delegate || depth > 8) return value;
			if (value is Array a)
			{
				if (a.Rank != 1) return a.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			// Instances of other classes, such as dictionaries, stay shared with the original in
			// this stub; Unity does not carry such fields over.
			if (!t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("System")) return value;
			if (map.TryGetValue(value, out object done)) return done;
			object copy = RuntimeHelpers.GetUninitializedObject(t);
			map[value] = copy;
			CopyFields(value, copy, map, depth + 1);
			return copy;
		}
	}
}
