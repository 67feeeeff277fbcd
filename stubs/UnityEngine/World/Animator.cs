// Stand-in for the Unity engine's Animator. Its controller (an editor asset) is not read: parameters
// live in a table keyed by name hash, so a value set is read back, and the state machine has no
// states, so the state info names none. Damped SetFloat moves the value toward its target by
// deltaTime / dampTime of the way per call.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class AnimatorControllerParameter
	{
		public string name;
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; }

		public bool IsName(string name)
		{
			return Animator.StringToHash(name) == fullPathHash;
		}
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();

		ImmutableDictionary<int, object> values = ImmutableDictionary<int, object>.Empty;

		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;

		/// <summary>The FNV-1a hash of the name (never 0, the hash of no state).</summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name)
			{
				h ^= c;
				h *= 16777619;
			}
			int hash = h == 0 ? 1 : (int)h;
			names[hash] = name;
			return hash;
		}

		/// <summary>The parameters that have been given a value.</summary>
		public AnimatorControllerParameter[] parameters
		{
			get
			{
				List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
				foreach (int id in values.Keys)
				{
					string n;
					list.Add(new AnimatorControllerParameter { name = names.TryGetValue(id, out n) ? n : id.ToString() });
				}
				return list.ToArray();
			}
		}

		T Get<T>(int id)
		{
			object v;
			return values.TryGetValue(id, out v) && v is T ? (T)v : default(T);
		}

		void Set(int id, object value)
		{
			values = values.SetItem(id, value);
		}

		public void SetFloat(string name, float value)
		{
			Set(StringToHash(name), value);
		}

		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(name);
			float t = dampTime > 0f ? Mathf.Clamp01(deltaTime / dampTime) : 1f;
			SetFloat(name, current + (value - current) * t);
		}

		public float GetFloat(string name)
		{
			return Get<float>(StringToHash(name));
		}

		public void SetBool(string name, bool value)
		{
			Set(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			Set(id, value);
		}

		public bool GetBool(string name)
		{
			return Get<bool>(StringToHash(name));
		}

		public bool GetBool(int id)
		{
			return Get<bool>(id);
		}

		public void SetInteger(string name, int value)
		{
			Set(StringToHash(name), value);
		}

		public int GetInteger(string name)
		{
			return Get<int>(StringToHash(name));
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}
	}
}
