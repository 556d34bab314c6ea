// Stand-in for Unity's player loop (Unity engine): the host-facing frame loop, scenes, destruction and the object registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		class Invocation { public MonoBehaviour target; public string name; public double at; public float rate; public bool cancelled; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static int pendingScene = -1, pendingFrame;
		static AsyncOperation pendingOperation;
		internal static double time, unscaledTime;
		const double Epsilon = 1e-5;

		public static event Action Updated, FrameEnded, Resetting;

		/// <summary>Set by Application.Quit; the host ends the run when it sees it.</summary>
		public static bool QuitRequested;

		/// <summary>Every live object, inactive ones too, for the host's look-ups by name.</summary>
		public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed); } }

		public static void RegisterScene(int buildIndex, string name, Action build) { scenes[buildIndex] = build; }

		public static void Tick(float deltaTime)
		{
			Time.frameCount++;
			unscaledTime += deltaTime;
			time += deltaTime * Time.timeScale;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			// Advances only by the ticks the host passes in, not by wall-clock time as in Unity.
			Time.realtimeSinceStartup = (float)unscaledTime;
			Time.time = (float)time;
			LoadPendingScene();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.enabledState && !mb.started && !mb.destroyed) { mb.started = true; Messages.Run(mb, "Start", null); }
			// No FixedUpdate pass runs in this stub, unlike Unity's loop, which calls FixedUpdate
			// before Update.
			Each("Update");
			StepCoroutines(false);
			RunInvokes();
			Updated?.Invoke();
			Each("LateUpdate");
			StepCoroutines(true);
			while (destroyQueue.Count > 0)
			{
				Object[] queued = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in queued) DestroyNow(o);
			}
			FrameEnded?.Invoke();
		}

		/// <summary>Destroys every object and forgets coroutines, invokes, loaded assets and time; keeps the scene registrations.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			pendingScene = -1; pendingOperation = null; QuitRequested = false;
			time = unscaledTime = 0;
			Time.time = Time.realtimeSinceStartup = Time.deltaTime = Time.unscaledDeltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Resources.loaded.Clear();
			Input.Clear();
			Random.Reset();
			Resetting?.Invoke();
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.enabledState && mb.started && !mb.destroyed) Messages.Run(mb, message, null);
		}

		// Scenes
		internal static AsyncOperation RequestScene(int index, bool async)
		{
			pendingScene = index;
			// A plain load lands on the next tick and an async one on the tick after; Unity's
			// async loads take as many frames as the loading needs.
			pendingFrame = Time.frameCount + (async ? 2 : 1);
			return pendingOperation = new AsyncOperation();
		}

		static void LoadPendingScene()
		{
			if (pendingScene < 0) return;
			if (Time.frameCount < pendingFrame) { pendingOperation.progress = 0.9f; return; }
			int index = pendingScene;
			AsyncOperation op = pendingOperation;
			pendingScene = -1;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
			if (scenes.TryGetValue(index, out Action build)) build(); else Debug.LogError("Scene with build index " + index + " couldn't be loaded (not registered)");
			op.progress = 1f;
			op.isDone = true;
		}

		// Activation and destruction
		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) { if (nowActive) mb.Activate(); else mb.Deactivate(); }
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.active) ActiveChanged(child.gameObject, nowActive);
		}

		internal static void QueueDestroy(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }

		internal static void DestroyNow(Object obj)
		{
			// Destroying a Transform is skipped without a word here; Unity refuses it too but logs
			// an error.
			if (!Object.IsAlive(obj) || obj is Transform) return;
			if (obj is Component c)
			{
				if (c is MonoBehaviour mb) { mb.Deactivate(); if (mb.awoken) Messages.Run(mb, "OnDestroy", null); }
				Forget(c);
				c.gameObject.components.Remove(c);
				return;
			}
			if (!(obj is GameObject go)) { obj.destroyed = true; return; }
			List<GameObject> tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
			foreach (GameObject g in tree)
				foreach (Component comp in g.components.ToArray()) if (comp is MonoBehaviour mb) mb.Deactivate();
			foreach (GameObject g in tree)
				foreach (Component comp in g.components.ToArray()) if (comp is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Run(mb, "OnDestroy", null);
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			foreach (GameObject g in tree)
			{
				foreach (Component comp in g.components) Forget(comp);
				g.destroyed = true;
				objects.Remove(g);
			}
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour mb) behaviours.Remove(mb);
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in objects)
			{
				if (type.IsInstanceOfType(go) && !go.destroyed && go.activeInHierarchy) yield return go;
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed && go.activeInHierarchy) yield return c;
			}
		}

		// Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c, false);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && match(c)) c.done = true;
		}

		static void Step(Coroutine c, bool endOfFrame)
		{
			c.waitFor = null;
			while (!c.done && c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more = false;
				try { more = top.MoveNext(); }
				catch (Exception e) { Messages.LogException(e); c.stack.Clear(); }
				if (c.done) return;
				if (!more) { if (c.stack.Count > 0) c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.waitFor = y;
				c.readyFrame = Time.frameCount + (y is WaitForEndOfFrame && !endOfFrame ? 0 : 1);
				if (y is WaitForSeconds w) c.resumeAt = time + w.seconds;
				else if (y is WaitForSecondsRealtime r) c.resumeAt = unscaledTime + r.seconds;
				return;
			}
			c.done = true;
			foreach (Coroutine waiting in coroutines.ToArray())
				if (waiting.waitFor == c && !waiting.done) Step(waiting, endOfFrame);
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && (c.waitFor is WaitForEndOfFrame) == endOfFrame && Ready(c)) Step(c, endOfFrame);
			coroutines.RemoveAll(c => c.done);
		}

		static bool Ready(Coroutine c)
		{
			if (c.readyFrame > Time.frameCount) return false;
			switch (c.waitFor)
			{
				case WaitForSeconds _: return time + Epsilon >= c.resumeAt;
				case WaitForSecondsRealtime _: return unscaledTime + Epsilon >= c.resumeAt;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		// Invoke
		internal static void AddInvoke(MonoBehaviour target, string name, float delay, float rate)
		{
			invokes.Add(new Invocation { target = target, name = name, at = time + delay, rate = rate });
		}

		internal static void CancelInvoke(MonoBehaviour target, string name)
		{
			foreach (Invocation i in invokes) if (i.target == (object)target && i.name == name) i.cancelled = true;
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || i.target.destroyed) { i.cancelled = true; continue; }
				if (time + Epsilon < i.at) continue;
				if (i.rate < 0f) i.cancelled = true; else i.at += Math.Max(i.rate, 0.0001f);
				Messages.Run(i.target, i.name, null);
			}
			invokes.RemoveAll(i => i.cancelled);
		}
	}
}
