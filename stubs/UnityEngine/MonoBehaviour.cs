// Stand-in for UnityEngine.MonoBehaviour (Unity engine): lifecycle messages, coroutines and Invoke by method name.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, enabledState, started;

		internal void Activate()
		{
			if (!awoken) { awoken = true; Messages.Run(this, "Awake", null); }
			if (isEnabled && !enabledState && !destroyed && gameObject.activeInHierarchy) { enabledState = true; Messages.Run(this, "OnEnable", null); }
		}

		internal void Deactivate()
		{
			if (enabledState) { enabledState = false; Messages.Run(this, "OnDisable", null); }
			StopAllCoroutines();
		}

		internal override void EnabledChanged()
		{
			if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
			if (isEnabled) Activate();
			else if (enabledState) { enabledState = false; Messages.Run(this, "OnDisable", null); }
		}

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Messages.Run(this, methodName, value) as IEnumerator;
			if (routine == null) return null;
			Coroutine c = StartCoroutine(routine);
			if (c != null) c.methodName = methodName;
			return c;
		}

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine == routine); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.methodName == methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
	}
}
