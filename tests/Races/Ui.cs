using System;
using System.Reflection;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Races
{
	/// <summary>
	/// UI prefabs the races load (Prefabs/UI/&lt;name&gt;), built as the engine builds them: each
	/// field of a script that names a UI element points at a child object holding it.
	/// </summary>
	public static class Ui
	{
		static Component Child(Transform parent, string name, Type type)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
			if (typeof(Selectable).IsAssignableFrom(type)) go.AddComponent<Image>();
			return go.AddComponent(type);
		}

		/// <summary>Every unset element field of the script gets its child (arrays three), every
		/// sprite field a sprite of its name.</summary>
		public static T Wire<T>(T script) where T : Component
		{
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type t = f.FieldType;
				if (f.GetValue(script) != null) continue;
				if (t.IsArray && typeof(Component).IsAssignableFrom(t.GetElementType()))
				{
					Array a = Array.CreateInstance(t.GetElementType(), 3);
					for (int i = 0; i < 3; i++) a.SetValue(Child(script.transform, f.Name + i, t.GetElementType()), i);
					f.SetValue(script, a);
				}
				else if (typeof(Component).IsAssignableFrom(t))
				{
					f.SetValue(script, Child(script.transform, f.Name, t));
				}
				else if (t == typeof(Sprite))
				{
					Sprite sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
					sprite.name = f.Name;
					f.SetValue(script, sprite);
				}
			}
			return script;
		}

		static GameObject Template(Transform parent, string name, params Type[] types)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			foreach (Type t in types) go.AddComponent(t);
			go.SetActive(false);
			return go;
		}

		/// <summary>The lobby window with its card, navbar icon and button templates, and the
		/// header of the track.</summary>
		public static void AddLobby(string track)
		{
			Track.Prefab("Prefabs/UI/RaceLobby", go =>
			{
				go.AddComponent<Canvas>();
				RaceLobby lobby = go.AddComponent<RaceLobby>();
				lobby.cardTemplate = Template(go.transform, "Card", typeof(EventCard));
				Wire(lobby.cardTemplate.GetComponent<EventCard>());
				lobby.navbarIconTemplate = Template(go.transform, "NavbarIcon", typeof(Image));
				lobby.navbarButtonTemplate = Template(go.transform, "NavbarButton", typeof(Image), typeof(Button), typeof(ButtonHelper));
				Wire(lobby);
			});
			Track.Prefab("Prefabs/UI/Racemode_header/" + track, go =>
			{
				foreach (string name in new[] { "Data_Length", "Data_Type", "Data_Revhead", "Data_Info" })
				{
					Child(go.transform, name, typeof(Text));
				}
			});
		}
	}
}
