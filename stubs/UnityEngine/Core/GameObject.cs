// Stand-in for the Unity engine's GameObject: a named node of the scene hierarchy holding its
// components; the first is always its Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool keepOnLoad;
		internal bool isAsset;
		internal Transform transformValue;

		/// <summary>
		/// Any int is accepted here; Unity reports an error for a layer outside 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted here; Unity rejects a tag that is not defined in the project's
		/// tag list.
		/// </summary>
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
			// The strings are compared as they stand; Unity reports an error when the tag is not
			// defined.
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>The types whose required components are being added: two scripts that require
		/// each other (Body and BodyPaint) are each added once, as in the engine.</summary>
		static readonly List<Type> requiring = new List<Type>();

		/// <summary>
		/// DisallowMultipleComponent is not checked here, so a second copy of such a script is
		/// added; Unity refuses it and returns null.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			requiring.Add(componentType);
			try
			{
				foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				{
					Type t = rc.m_Type0;
					if (t != null && !requiring.Contains(t) && GetComponent(t) == null) AddComponent(t);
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

		/// <summary>This object first, then up to the root; inactive objects are skipped.</summary>
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformValue; t != null; t = t.parentValue)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components)
				{
					if (type.IsInstanceOfType(c)) return c;
				}
			}
			return null;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		/// <summary>A receiver is required: without one the error is logged.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour) received |= EngineLoop.Call(c, methodName, value);
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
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
	}
}
