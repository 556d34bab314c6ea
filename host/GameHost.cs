// Does Unity's part: registers the build's two scenes, loads scene 0, runs frames and delivers input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class GameHost
{
	public const float FrameTime = 1f / 60f;
	static bool dragging;
	static GameObject hovered;

	public static void Start()
	{
		Engine.Reset();
		PlayerPrefs.Reload();
		Engine.RegisterScene(0, "Loading", SceneLoading.Build);
		Engine.RegisterScene(1, "Game", SceneGame.Build);
		SceneManager.LoadScene(0);
		Engine.Tick(FrameTime);
	}

	public static void Wait(float seconds)
	{
		for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0 && !Engine.QuitRequested; i--) Engine.Tick(FrameTime);
	}

	/// <summary>Runs one typed command; false on quit.</summary>
	public static bool Run(string line)
	{
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		try {
			switch (w[0]) {
				case "quit": return false;
				case "wait": Wait(Float(w[1])); break;
				case "press": Input.SetKey(Key(w[1]), true); Engine.Tick(FrameTime); Input.SetKey(Key(w[1]), false); Engine.Tick(FrameTime); break;
				case "hold": Input.SetKey(Key(w[1]), true); break;
				case "release": Input.SetKey(Key(w[1]), false); break;
				case "pointer": Pointer(w[1], new Vector3(Float(w[2]), Float(w[3]), 0f), w.Length > 4 ? Find(w[4]) : null); break;
				case "call": Call(Find(w[1]), w[2], w.Skip(3).ToArray()); break;
				case "get": Console.WriteLine(w[1] + "." + w[2] + " = " + Show(Get(Find(w[1]), w[2]))); break;
				default: Console.WriteLine("unknown command: " + w[0]); break;
			}
		} catch (Exception e) when (!(e is OutOfMemoryException)) {
			Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
		}
		return !Engine.QuitRequested;
	}

	/// <summary>The object of that name, inactive ones too; "Parent/Child" narrows it down; "Name[i]" is the i-th such (from 0), e.g. of a list's clones.</summary>
	public static GameObject Find(string path)
	{
		int index = 0;
		if (path.EndsWith("]")) {
			int open = path.LastIndexOf('[');
			index = int.Parse(path.Substring(open + 1, path.Length - open - 2));
			path = path.Substring(0, open);
		}
		string[] names = path.Split('/');
		foreach (GameObject go in Engine.Objects.Where(o => o.name == names[names.Length - 1])) {
			Transform t = go.transform;
			bool match = true;
			for (int i = names.Length - 2; i >= 0 && match; i--) {
				t = t.parent;
				match = t != null && t.name == names[i];
			}
			if (match && index-- == 0) return go;
		}
		throw new ArgumentException("no object named " + path);
	}

	/// <summary>
	/// A button's click: the public method a scene would have wired, on the first component of the shown object that has it.
	/// Refused: a hidden object, one not under the Canvas (a click lands only on UI), a button its component holds (as
	/// "button", by the method's name: ButtonBuy, buttonBuy, or as Held names) that is hidden, a button or toggle that is not
	/// interactable (the object's own or that held one), and a setter other than what a player types, slides or ticks.
	/// </summary>
	public static object Call(GameObject go, string method, params string[] args)
	{
		if (!go.activeInHierarchy) return Refuse(go.name + " is not shown");
		if (go.GetComponentInParent<Canvas>() == null) return Refuse(go.name + " is not UI");
		foreach (Component c in go.GetComponents<Component>()) {
			MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.FirstOrDefault(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length);
			if (m == null) continue;
			if (m.IsSpecialName && !Typed.Contains(c.GetType().Name + "." + method)) return Refuse(method + " is not a player's input");
			string other = Held.FirstOrDefault(h => h.type == c.GetType().Name && h.methods.Split(' ').Contains(method)).field;
			object[] held = new[] { "button", char.ToLower(method[0]) + method.Substring(1), other }.Select(n => n == null ? null : c.GetType().GetField(n)?.GetValue(c))
				.Select(h => h is Array a ? a.GetValue(int.Parse(args[0])) : h).ToArray();
			GameObject hidden = held.Select(h => (h as Component)?.gameObject ?? h as GameObject).FirstOrDefault(h => h != null && !h.activeInHierarchy);
			if (hidden != null) return Refuse(hidden.name + " is not shown");
			Selectable button = go.GetComponents<Selectable>().Concat(held).OfType<Selectable>().FirstOrDefault(s => s is Button || s is Toggle);
			if (button != null && !button.interactable) return Refuse(button.name + " is not interactable");
			EventSystem.current?.SetSelectedGameObject(go);
			ParameterInfo[] ps = m.GetParameters();
			object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			return m.Invoke(c, values);
		}
		throw new ArgumentException(go.name + " has no method " + method);
	}

	// Buttons held under another name: the dev panel's, the free gems', the offer by its index, the created stage's share.
	static readonly (string type, string methods, string field)[] Held = {
		("ScreenOptions", "ButtonMoneyHack ButtonReset ButtonCompleteStage ButtonResetProgress ButtonMakePlayerInvencible ButtonBoss ButtonJumpToLevel ButtonCloseJumpToLevel " +
			"ButtonConfirmJumpToLevel ButtonNextLevel ButtonPreviousLevel ButtonCloseDevMode ButtonTest ButtonTest2 ButtonTestAds", "devButtons"),
		("ScreenShop", "ButtonFreeGems", "buttonFreeGem"), ("ScreenShop", "ButtonBuyOffer", "offers"), ("ScreenWorkshopCreateMode", "ButtonShareStage", "contentStageCreated"),
	};

	// The setters a player reaches: typing, sliding, ticking, picking.
	static readonly string[] Typed = { "TMP_InputField.set_text", "Slider.set_value", "Toggle.set_isOn", "TMP_Dropdown.set_value" };

	static object Refuse(string why)
	{
		Console.WriteLine("refused: " + why);
		return null;
	}

	/// <summary>A field or property of the first component that has it, as the inspector shows it; "a.b" reads through.</summary>
	public static object Get(GameObject go, string member)
	{
		string[] path = member.Split('.');
		object value = go.GetComponents<Component>().FirstOrDefault(c => Member(c, path[0]) != null) ?? (object)go;
		foreach (string name in path) value = Read(value, name);
		return value;
	}

	static MemberInfo Member(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType) {
			MemberInfo m = t.GetMember(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(x => x is FieldInfo || x is PropertyInfo);
			if (m != null) return m;
		}
		return null;
	}

	static object Read(object o, string name)
	{
		MemberInfo m = Member(o, name) ?? throw new ArgumentException(o.GetType().Name + " has no member " + name);
		return m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);
	}

	static string Show(object value)
	{
		if (value is string s) return s;
		if (value is System.Collections.IEnumerable list) return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
		if (value is Object o && o == null) return "null";
		return value == null ? "null" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	static object Convert(string text, Type type)
	{
		if (type.IsEnum) return Enum.Parse(type, text, true);
		if (type == typeof(GameObject)) return Find(text);
		if (typeof(Component).IsAssignableFrom(type)) return Find(text).GetComponent(type);
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static float Float(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

	/// <summary>Touch at screen coordinates: to Input, and to the pointer and drag handlers of the named UI object.</summary>
	static void Pointer(string action, Vector3 position, GameObject target)
	{
		Input.SetMousePosition(position);
		PointerEventData data = new PointerEventData(EventSystem.current) { position = position };
		Component[] handlers = target == null ? new Component[0] : target.GetComponents<Component>();
		// The pointer leaves the object it was over and enters the named one.
		if (target != hovered) {
			if (hovered != null) foreach (IPointerExitHandler h in hovered.GetComponents<Component>().OfType<IPointerExitHandler>()) h.OnPointerExit(data);
			foreach (IPointerEnterHandler h in handlers.OfType<IPointerEnterHandler>()) h.OnPointerEnter(data);
			hovered = target;
		}
		switch (action) {
			case "press":
				Input.SetMouseButton(0, true);
				dragging = false;
				foreach (IPointerDownHandler h in handlers.OfType<IPointerDownHandler>()) h.OnPointerDown(data);
				break;
			case "move":
				if (!dragging) foreach (IBeginDragHandler h in handlers.OfType<IBeginDragHandler>()) h.OnBeginDrag(data);
				dragging = true;
				foreach (IDragHandler h in handlers.OfType<IDragHandler>()) h.OnDrag(data);
				break;
			case "release":
				Input.SetMouseButton(0, false);
				foreach (IPointerUpHandler h in handlers.OfType<IPointerUpHandler>()) h.OnPointerUp(data);
				if (dragging) foreach (IEndDragHandler h in handlers.OfType<IEndDragHandler>()) h.OnEndDrag(data);
				else foreach (IPointerClickHandler h in handlers.OfType<IPointerClickHandler>()) h.OnPointerClick(data);
				dragging = false;
				break;
			default: throw new ArgumentException("pointer press|move|release X Y [OBJECT]");
		}
		Engine.Tick(FrameTime);
	}
}
