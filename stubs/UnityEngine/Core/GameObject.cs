// Stand-in for the Unity engine's GameObject: a named node of the scene hierarchy holding its
// components; the first is always its Transform.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool keepOnLoad;
		internal bool isAsset;
		internal Transform transformValue;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			transformValue = rect ? new RectTransform() : new Transform();
			transformValue.gameObjectValue = this;
			this.components.Add(transformValue);
			EngineLoop.Register(this);
			foreach (Type t in components)
			{
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
			}
		}

		internal GameObject(string name, Transform transform)
		{
			this.name = name;
			transformValue = transform;
			transformValue.gameObjectValue = this;
			components.Add(transformValue);
			EngineLoop.Register(this);
		}

		public Transform transform { get { return transformValue; } }

		public GameObject gameObject { get { return this; } }

		public Scene scene { get { return SceneManager.GetActiveScene(); } }

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfValue || isAsset) return false;
				Transform p = transformValue.parentValue;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (destroyed || value == activeSelfValue) return;
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive) EngineLoop.ActiveChanged(this, isActive);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>The types whose required components are being added: two scripts that require
		/// each other (Body and BodyPaint) are each added once, as in the engine.</summary>
		static readonly List<Type> requiring = new List<Type>();

		public Component AddComponent(Type componentType)
		{
			requiring.Add(componentType);
			try
			{
				foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				{
					foreach (Type t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					{
						if (t != null && !requiring.Contains(t) && GetComponent(t) == null) AddComponent(t);
					}
				}
			}
			finally
			{
				requiring.RemoveAt(requiring.Count - 1);
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(transformValue)) return null;
				RectTransform rt = new RectTransform();
				transformValue.MoveTo(rt);
				return rt;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObjectValue = this;
			components.Add(c);
			if (activeInHierarchy) EngineLoop.Awaken(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		/// <summary>By the type's name, with or without its namespace.</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					if (t.FullName == type || t.Name == type) return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			GetComponents(list);
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in components)
			{
				if (c is T) results.Add((T)(object)c);
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInChildren(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}

		/// <summary>Depth first, this object first; inactive children only when asked (this object is
		/// searched whether active or not).</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list, bool first = false)
		{
			if (!includeInactive && !first && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c)) list.Add(c);
			}
			foreach (Transform child in transformValue.children.ToArray())
			{
				child.gameObject.CollectInChildren(type, includeInactive, list);
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			Component[] all = GetComponentsInParent(type, false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInParent(typeof(T), includeInactive), c => (T)(object)c);
		}

		/// <summary>This object first, then up to the root.</summary>
		public Component[] GetComponentsInParent(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			for (Transform t = transformValue; t != null; t = t.parentValue)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components)
				{
					if (type.IsInstanceOfType(c)) list.Add(c);
				}
			}
			return list.ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour) received |= EngineLoop.Call(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (MonoBehaviour m in GetComponentsInChildren<MonoBehaviour>())
			{
				EngineLoop.Call(m, methodName, parameter);
			}
		}

		/// <summary>The first active object of that name; a path with '/' is followed from a root.</summary>
		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (slash < 0)
				{
					if (go.name == path) return go;
				}
				else if (go.transform.parentValue == null && go.name == path.Substring(0, slash))
				{
					Transform t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go.activeInHierarchy && go.tag == tag) list.Add(go);
			}
			return list.ToArray();
		}
	}
}
