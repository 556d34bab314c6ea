// Stand-in for UnityEngine.Resources (Unity engine): loads text assets and JSON-filled ScriptableObjects from Resources/ beside the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object
		{
			if (loaded.TryGetValue((path, typeof(T)), out Object asset)) return (T)asset;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(T) == typeof(TextAsset))
				foreach (string ext in new[] { ".txt", ".csv", ".json", ".bytes" })
					if (File.Exists(file + ext)) asset = new TextAsset { data = File.ReadAllBytes(file + ext) };
			// Unity loads ScriptableObjects from its own asset data. Here a .json file is read
			// instead, and each property sets the field of the same name, searched from the type
			// up through its base classes.
			if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && File.Exists(file + ".json"))
				asset = (Object)Fill(Activator.CreateInstance(typeof(T), true), JsonDocument.Parse(File.ReadAllText(file + ".json")).RootElement);
			if (asset == null) return null;
			asset.name = Path.GetFileName(path);
			return (T)(loaded[(path, typeof(T))] = asset);
		}

		static object Read(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null) return null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt64());
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
				foreach (JsonElement x in e.EnumerateArray()) list.Add(Read(x, item));
				if (!t.IsArray) return list;
				Array a = Array.CreateInstance(item, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				// An asset reference by name: blank art (Sprite, Material ...) is made; scene objects and prefabs are the host's to wire.
				if (e.ValueKind != JsonValueKind.String || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return null;
				Object asset = (Object)Activator.CreateInstance(t, true);
				asset.name = e.GetString();
				return asset;
			}
			return Fill(t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t), e);
		}

		static object Fill(object o, JsonElement e)
		{
			foreach (JsonProperty p in e.EnumerateObject())
				for (Type d = o.GetType(); d != null; d = d.BaseType)
				{
					FieldInfo f = d.GetField(p.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f != null) { f.SetValue(o, Read(p.Value, f.FieldType)); break; }
				}
			return o;
		}
	}
}
