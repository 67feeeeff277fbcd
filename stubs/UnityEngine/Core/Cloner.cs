// Stand-in for the Unity engine's Instantiate: copies a game object with its children and components.
// As in the engine, a script's serialized fields (public, or marked SerializeField) are copied, its other
// fields keep what its constructor gave them, and references into the copied hierarchy are pointed at
// the copies. The engine's own components (the stand-ins) copy all their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				// Every field of such an object is copied here, serialized or not; Unity copies
				// only its serialized data.
				CopyFields(original, copy, null, true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go != null ? go : comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CreateTree(source, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, false);
			}
			Transform t = clone.transform;
			Transform s = source.transform;
			if (parent != null) t.SetParent(parent, false);
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent != null && worldSpace)
			{
				t.position = s.position;
				t.rotation = s.rotation;
			}
			if (clone.activeInHierarchy) EngineLoop.ActiveChanged(clone, true);
			return go != null ? (Object)clone : map[comp];
		}

		static GameObject CreateTree(GameObject source, Dictionary<Object, Object> map)
		{
			Transform st = source.transform;
			Transform tt = (Transform)Activator.CreateInstance(st.GetType(), true);
			CopyFields(st, tt, null, true);
			GameObject copy = new GameObject(source.name, tt);
			copy.activeSelfValue = source.activeSelfValue;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			map[st] = tt;
			tt.localPosition = st.localPosition;
			tt.localRotation = st.localRotation;
			tt.localScale = st.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObjectValue = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.children)
			{
				GameObject cg = CreateTree(child.gameObject, map);
				cg.transform.parentValue = tt;
				tt.children.Add(cg.transform);
			}
			return copy;
		}

		static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Cloner).Assembly;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool all)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
				bool engine = all || IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !engine) continue;
					if (!engine && !IsSerialized(f)) continue;
					f.SetValue(to, engine ? Remap(f.GetValue(from), map) : CopyValue(f.GetValue(from), map));
				}
			}
			Behaviour b = from as Behaviour;
			if (b != null) ((Behaviour)to).enabledValue = b.enabledValue;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return false;
			return IsSerializable(f.FieldType);
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngineType(t)
				|| (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
		}

		/// <summary>An engine field: objects in the copied hierarchy point at the copies; an event starts
		/// with no listeners, as listeners added at run time are not copied.</summary>
		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
			Object o = value as Object;
			Object mapped;
			if (!ReferenceEquals(o, null) && map != null && map.TryGetValue(o, out mapped)) return mapped;
			return value;
		}

		/// <summary>A serialized value: engine objects by reference (remapped), lists, arrays and
		/// serializable classes copied.</summary>
		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			if (value is Object) return Remap(value, map);
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array a = (Array)value;
				if (a.Rank != 1) return value;
				Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (type.IsValueType && IsEngineType(type)) return value;
			if (!IsEngineType(type))
			{
				object copy = type.IsValueType ? value : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
				}
				return copy;
			}
			return value;
		}
	}
}
