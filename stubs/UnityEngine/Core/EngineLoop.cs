// Stand-in for the Unity engine's player loop. The host (the example, or a test) creates its objects
// and calls Step or Run; each frame runs the pending Start calls, the fixed steps due
// (FixedUpdate), Update, the due Invoke calls and coroutines, LateUpdate, then the destroys and the
// scene load asked for during the frame. A script's messages are found by name, public or not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal class Invocation
		{
			public string methodName;
			public float due;
			public float repeatRate;
		}

		class PendingDestroy
		{
			public Object target;
			public float due;
		}

		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static float fixedAccumulator;
		internal static string pendingScene;
		internal static AsyncOperation pendingSceneOperation;

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			gameObjects.Remove(go);
			foreach (Transform child in go.transform.children) Unregister(child.gameObject);
		}

		internal static GameObject[] AllGameObjects()
		{
			return gameObjects.ToArray();
		}

		/// <summary>Runs frames of frameTime seconds (scaled by Time.timeScale) until that much time has passed.</summary>
		public static void Run(float seconds, float frameTime = 1f / 60f)
		{
			int frames = Mathf.CeilToInt(seconds / frameTime - 1e-4f);
			for (int i = 0; i < frames; i++) Step(frameTime);
		}

		/// <summary>One frame of deltaTime seconds of real time.</summary>
		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			Time.realtimeSinceStartup += deltaTime;
			Time.unscaledTime += deltaTime;
			float dt = Mathf.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
			float frameStart = Time.time;

			RunStarts();

			fixedAccumulator += dt;
			while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Time.fixedTime += Time.fixedDeltaTime;
				ForEachBehaviour("FixedUpdate");
				Time.inFixedStep = false;
			}

			Time.time = frameStart + dt;
			Time.deltaTime = dt;
			ForEachBehaviour("Update");
			RunInvocations();
			RunCoroutines();
			ForEachBehaviour("LateUpdate");
			EndOfFrame();
		}

		/// <summary>Destroys every object, sets the clock back to zero and restarts the random sequence
		/// (a fresh start for a test).</summary>
		public static void Reset()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (go.transform.parentValue == null) DestroyNow(go);
			}
			gameObjects.Clear();
			pendingDestroys.Clear();
			pendingScene = null;
			pendingSceneOperation = null;
			fixedAccumulator = 0f;
			Time.ResetClock();
			Random.Reseed(0);
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour m = c as MonoBehaviour;
					if (m != null && !m.destroyed && m.enabledValue && m.awoken) list.Add(m);
				}
			}
			return list;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour m in LiveBehaviours())
			{
				if (m.started) continue;
				m.started = true;
				// A script without Start is skipped; what Start throws is logged, as for the other messages.
				MethodInfo mi = Find(m.GetType(), "Start", null);
				if (mi == null) continue;
				object r = null;
				try
				{
					r = mi.Invoke(m, null);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
				if (r is IEnumerator) StartCoroutine(m, (IEnumerator)r);
			}
		}

		static void ForEachBehaviour(string message)
		{
			foreach (MonoBehaviour m in LiveBehaviours())
			{
				if (m.started && m.isActiveAndEnabled && !m.destroyed) Call(m, message, null);
			}
		}

		static void RunInvocations()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour m = c as MonoBehaviour;
					if (m == null || m.invocations.Count == 0) continue;
					foreach (Invocation i in m.invocations.ToArray())
					{
						if (i.due > Time.time || m.destroyed) continue;
						if (i.repeatRate > 0f) i.due += i.repeatRate;
						else m.invocations.Remove(i);
						Call(m, i.methodName, null);
					}
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			owner.coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void RunCoroutines()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				foreach (Component comp in go.components.ToArray())
				{
					MonoBehaviour m = comp as MonoBehaviour;
					if (m == null || m.coroutines.Count == 0) continue;
					foreach (Coroutine c in m.coroutines.ToArray())
					{
						if (!c.done && Ready(c.waitingFor)) Advance(c);
					}
					m.coroutines.RemoveAll(c => c.done);
				}
			}
		}

		static bool Ready(object wait)
		{
			if (wait == null) return true;
			if (wait is WaitForSeconds) return Time.time >= ((WaitForSeconds)wait).until;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			if (wait is Coroutine) return ((Coroutine)wait).done;
			if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
			return true;
		}

		/// <summary>Runs the routine to its next yield; a nested IEnumerator runs as its own coroutine.</summary>
		static void Advance(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				c.done = true;
				return;
			}
			object y = c.routine.Current;
			if (y is WaitForSeconds) ((WaitForSeconds)y).until = Time.time + ((WaitForSeconds)y).seconds;
			if (y is IEnumerator) y = StartCoroutine(c.owner, (IEnumerator)y);
			c.waitingFor = y;
		}

		static void EndOfFrame()
		{
			foreach (PendingDestroy p in pendingDestroys.ToArray())
			{
				if (p.due <= Time.time)
				{
					pendingDestroys.Remove(p);
					DestroyNow(p.target);
				}
			}
			if (pendingScene != null) SceneManager.Switch();
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			pendingDestroys.Add(new PendingDestroy { target = obj, due = Time.time + t });
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy)
				{
					// Its scripts, and its children's, get OnDisable as the object goes.
					go.activeSelfValue = false;
					ActiveChanged(go, false);
				}
				DestroyTree(go);
				if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
				return;
			}
			Component c = obj as Component;
			if (c is Transform)
			{
				DestroyNow(c.gameObject);
				return;
			}
			if (c != null)
			{
				MonoBehaviour m = c as MonoBehaviour;
				Behaviour b = c as Behaviour;
				if (b != null && b.enabledValue && c.gameObject.activeInHierarchy && (m == null || m.awoken)) Call(c, "OnDisable", null);
				if (m == null || m.awoken) Call(c, "OnDestroy", null);
				c.gameObject.components.Remove(c);
				if (m != null) m.coroutines.Clear();
			}
			obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour m = c as MonoBehaviour;
				if (m != null)
				{
					if (m.awoken) Call(m, "OnDestroy", null);
					m.coroutines.Clear();
					m.invocations.Clear();
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			gameObjects.Remove(go);
		}

		/// <summary>Awake (once) then OnEnable, for a component added to an active object.</summary>
		internal static void Awaken(Component c)
		{
			MonoBehaviour m = c as MonoBehaviour;
			if (m != null && !m.awoken)
			{
				m.awoken = true;
				Call(m, "Awake", null);
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabledValue && !c.destroyed && c.gameObject.activeInHierarchy) Call(b, "OnEnable", null);
		}

		/// <summary>The object and its children went active or inactive in the hierarchy.</summary>
		internal static void ActiveChanged(GameObject go, bool active)
		{
			// A destroyed object is still active while it is told; stop only if a message changed it.
			bool state = go.activeInHierarchy;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed) continue;
				if (active) Awaken(c);
				else
				{
					Behaviour b = c as Behaviour;
					MonoBehaviour m = c as MonoBehaviour;
					if (b != null && b.enabledValue && (m == null || m.awoken)) Call(b, "OnDisable", null);
					if (m != null) m.coroutines.Clear();
				}
				if (go.activeInHierarchy != state) return;
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelfValue) ActiveChanged(child.gameObject, active);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.gameObject == null || !b.gameObject.activeInHierarchy) return;
			MonoBehaviour m = b as MonoBehaviour;
			if (m != null && !m.awoken) return;
			Call(b, b.enabledValue ? "OnEnable" : "OnDisable", null);
		}

		/// <summary>Calls the message if the object has it, logging what it throws as the engine does.</summary>
		internal static bool Call(object target, string name, object arg)
		{
			MethodInfo mi = Find(target.GetType(), name, arg);
			if (mi == null) return false;
			try
			{
				mi.Invoke(target, mi.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>Calls the method of that name and returns its result; it throws what the method throws.</summary>
		internal static object Invoke(object target, string name, object arg)
		{
			MethodInfo mi = Find(target.GetType(), name, arg);
			if (mi == null) throw new MissingMethodException(target.GetType().Name, name);
			try
			{
				return mi.Invoke(target, mi.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		static MethodInfo Find(Type type, string name, object arg)
		{
			string key = type.FullName + ":" + name + ":" + (arg == null ? "" : arg.GetType().FullName);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = mi.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))))
					{
						if (found == null || ps.Length == (arg == null ? 0 : 1)) found = mi;
					}
				}
			}
			methods[key] = found;
			return found;
		}
	}
}
