// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour and ScriptableObject.
// The engine calls a script's Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable and
// OnDestroy by name (EngineLoop); coroutines and Invoke run on the same loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject { get { return gameObjectValue; } }

		public Transform transform { get { return gameObjectValue == null ? null : gameObjectValue.transform; } }

		public override string name
		{
			get { return gameObjectValue == null ? base.name : gameObjectValue.name; }
			set { if (gameObjectValue == null) base.name = value; else gameObjectValue.name = value; }
		}

		/// <summary>
		/// This is read only in this stub; Unity's Component.tag also has a setter, which sets the
		/// game object's tag.
		/// </summary>
		public string tag
		{
			get { return gameObject.tag; }
		}

		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (value == enabledValue) return;
				enabledValue = value;
				EngineLoop.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<EngineLoop.Invocation> invocations = new List<EngineLoop.Invocation>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine);
		}

		/// <summary>Calls the method of that name with at most one argument.</summary>
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			object result = EngineLoop.Invoke(this, methodName, value);
			return EngineLoop.StartCoroutine(this, (IEnumerator)result);
		}

		public void Invoke(string methodName, float time)
		{
			invocations.Add(new EngineLoop.Invocation { methodName = methodName, due = Time.time + time, repeatRate = -1f });
		}

		/// <summary>
		/// A repeat rate of zero or less is accepted here and gives a single call; Unity throws
		/// when the rate is that small.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invocations.Add(new EngineLoop.Invocation { methodName = methodName, due = Time.time + time, repeatRate = repeatRate });
		}

		public void CancelInvoke()
		{
			invocations.Clear();
		}

	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.Call(so, "Awake", null);
			EngineLoop.Call(so, "OnEnable", null);
			return so;
		}
	}
}
