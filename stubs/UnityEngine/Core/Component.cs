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

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { gameObject.GetComponents(results); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObject.GetComponentsInChildren(includeInactive, results); }
		public Component[] GetComponentsInChildren(Type type) { return gameObject.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type type) { return gameObject.GetComponentInParent(type); }
		public T[] GetComponentsInParent<T>() { return gameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return gameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, parameter, options); }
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
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		/// <summary>Calls the method of that name with at most one argument; it can be stopped by name.</summary>
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			object result = EngineLoop.Invoke(this, methodName, value);
			return EngineLoop.StartCoroutine(this, (IEnumerator)result, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.stopped = true;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines)
			{
				if (c.routine == routine) c.stopped = true;
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines)
			{
				if (c.methodName == methodName) c.stopped = true;
			}
		}

		public void Invoke(string methodName, float time)
		{
			invocations.Add(new EngineLoop.Invocation { methodName = methodName, due = Time.time + time, repeatRate = -1f });
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invocations.Add(new EngineLoop.Invocation { methodName = methodName, due = Time.time + time, repeatRate = repeatRate });
		}

		public void CancelInvoke()
		{
			invocations.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			invocations.RemoveAll(i => i.methodName == methodName);
		}

		public bool IsInvoking()
		{
			return invocations.Count > 0;
		}

		public bool IsInvoking(string methodName)
		{
			return invocations.Exists(i => i.methodName == methodName);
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
