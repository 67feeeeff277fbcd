using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tests.Profiles
{
	/// <summary>Builds what the engine would build from a UI prefab.</summary>
	static class Ui
	{
		/// <summary>A prefab asset under Prefabs/UI/, built by build while it is out of the scene.</summary>
		public static GameObject Prefab(string name, Action<GameObject> build)
		{
			GameObject root = new GameObject(name, typeof(RectTransform));
			root.SetActive(false);
			build(root);
			Resources.AddAsset("Prefabs/UI/" + name, root);
			root.SetActive(true);
			return root;
		}

		public static T Child<T>(GameObject parent, string name) where T : Component
		{
			return (T)Child(parent, name, typeof(T));
		}

		public static Component Child(GameObject parent, string name, Type type)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent(type) ?? go.AddComponent(type);
		}

		/// <summary>The "Popup" prefab GM.ShowPopup instantiates.</summary>
		public static void Popup()
		{
			Prefab("Popup", root =>
			{
				JALVIVIK.DirtyRace.Popup p = root.AddComponent<JALVIVIK.DirtyRace.Popup>();
				p.title = Child<UnityEngine.UI.Text>(root, "Title");
				p.text = Child<UnityEngine.UI.Text>(root, "Text");
				p.answer1 = Child<UnityEngine.UI.Text>(root, "Answer1");
				p.answer2 = Child<UnityEngine.UI.Text>(root, "Answer2");
			});
		}

		public static void EventSystem()
		{
			new GameObject("EventSystem").AddComponent<EventSystem>();
		}
	}
}
