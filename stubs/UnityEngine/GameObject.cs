// Stand-in for UnityEngine.GameObject (Unity engine): components, active state with OnEnable/OnDisable, tag and layer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		public int layer;
		/// <summary>
		/// Any string is taken here; Unity's tag setter throws for a tag not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.objects.Add(this);
			Add(typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			// A call on a destroyed object does nothing here; Unity throws a
			// MissingReferenceException instead.
			if (active == value || destroyed) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }
		public void SendMessage(string methodName) { foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) Messages.Run(b, methodName, null); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(components[0] is RectTransform)) return ReplaceTransform();
			Component c = Add(type);
			Placeholders.Fill(c);
			if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
			return c;
		}

		RectTransform ReplaceTransform()
		{
			Transform old = transform;
			RectTransform rt = new RectTransform { gameObject = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
			components[0] = rt;
			Transform parent = old.parent;
			int index = parent == null ? -1 : parent.children.IndexOf(old);
			if (parent != null) parent.children[index] = rt;
			rt.parentTransform = parent;
			foreach (Transform child in old.children.ToArray()) child.Attach(rt);
			old.destroyed = true;
			return rt;
		}

		internal Component Add(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents<T>());
			foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !c.Equals(null)) return c;
			}
			return default(T);
		}
	}
}
