// Stand-in for the Unity engine's Application, Debug and Resources. The resource folder is
// Resources/ beside the program (src/Resources/, copied there by the build): Resources.Load finds a
// text file by its path without extension and returns it as a TextAsset; a prefab, sprite, sound or
// font is not there and loads as null, as in the engine when a resource is missing.
// persistentDataPath is the folder named by the environment variable UNITY_PERSISTENT_DATA_PATH, else
// PersistentData/ beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }

		/// <summary>Set by Quit; EngineLoop.Run stops at the end of that frame.</summary>
		public static bool quitRequested { get; private set; }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "PersistentData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit()
		{
			quitRequested = true;
		}
	}

	/// <summary>Writes to the standard error stream, one line a message, after its kind.</summary>
	public static class Debug
	{
		static void Write(string kind, object message)
		{
			Console.Error.WriteLine(kind + ": " + message);
		}

		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public string text { get { return new StreamReader(new MemoryStream(data), true).ReadToEnd(); } }

		public byte[] bytes { get { return data; } }

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static Dictionary<string, string> files;

		/// <summary>The resource folder's files by path without extension; names match without
		/// regard to case, as the engine's resource names do.</summary>
		static Dictionary<string, string> Files
		{
			get
			{
				if (files != null) return files;
				files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string root = Path.Combine(AppContext.BaseDirectory, "Resources");
				if (Directory.Exists(root))
				{
					foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
					{
						string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
						string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
						if (!files.ContainsKey(key)) files[key] = file;
					}
				}
				return files;
			}
		}

		/// <summary>Stand-in only: the host supplies an asset of the resource folder that is not a
		/// file here, such as a prefab built in code. A game object given here leaves the scene, as a
		/// prefab asset is not in it (its scripts get no more messages); Instantiate copies it into the
		/// scene. Null takes the asset away again.</summary>
		public static void AddAsset(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy) EngineLoop.ActiveChanged(go, false);
				go.isAsset = true;
				EngineLoop.Unregister(go);
			}
			if (asset == null) assets.Remove(path);
			else assets[path] = asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (assets.TryGetValue(path, out asset))
			{
				if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
				GameObject go = asset as GameObject;
				return go != null && typeof(Component).IsAssignableFrom(systemTypeInstance) ? go.GetComponent(systemTypeInstance) : null;
			}
			string file;
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Files.TryGetValue(path, out file)) return null;
			asset = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
			assets[path] = asset;
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			string prefix = path.TrimEnd('/') + "/";
			foreach (string key in new List<string>(Files.Keys))
			{
				if (!string.Equals(key, path, StringComparison.OrdinalIgnoreCase) && !key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
				T asset = Load<T>(key);
				if (asset != null) list.Add(asset);
			}
			foreach (KeyValuePair<string, Object> pair in assets)
			{
				if ((string.Equals(pair.Key, path, StringComparison.OrdinalIgnoreCase) || pair.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) && pair.Value is T && !list.Contains((T)pair.Value)) list.Add((T)pair.Value);
			}
			return list.ToArray();
		}

		/// <summary>The loaded objects of a type, those on inactive game objects too.</summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (go is T) list.Add(go as T);
				foreach (Component c in go.components)
				{
					if (c is T) list.Add(c as T);
				}
			}
			return list.ToArray();
		}
	}
}
