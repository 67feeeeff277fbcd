// Stand-in for the PreviewLabs PlayerPrefs asset: a key-value save store kept in memory and written
// to one file, "PreviewLabs.PlayerPrefs.dat" under Application.persistentDataPath, by Flush. The file
// is read on first use, and again whenever persistentDataPath has changed since it was read.
// EnableEncryption does nothing: values are stored plainly.
// File format (BinaryWriter): int32 count, then per key: string key, byte BinaryTypes tag, value
// (int32, float, string, or int32 length and the bytes).
using System.Collections.Generic;
using System.IO;
using JALVIVIK.Vehicle;

namespace PreviewLabs
{
	/// <summary>
	/// Every member goes through Values, so the first call of any of them reads the file, and the
	/// set and delete calls change only memory until Flush or Backup writes the whole store. A
	/// getter returns its default when the key is missing or holds a value of another type.
	/// </summary>
	public static class PlayerPrefs
	{
		private const string FileName = "PreviewLabs.PlayerPrefs.dat";

		private static Dictionary<string, object> values;
		private static string loadedPath;

		private static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, FileName); }
		}

		private static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || path != loadedPath)
				{
					values = Read(path);
					loadedPath = path;
				}
				return values;
			}
		}

		private static Dictionary<string, object> Read(string path)
		{
			var result = new Dictionary<string, object>();
			if (!File.Exists(path))
			{
				return result;
			}

			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string key = reader.ReadString();
					switch ((BinaryTypes)reader.ReadByte())
					{
					case BinaryTypes.Int:
						result[key] = reader.ReadInt32();
						break;
					case BinaryTypes.Float:
						result[key] = reader.ReadSingle();
						break;
					case BinaryTypes.String:
						result[key] = reader.ReadString();
						break;
					case BinaryTypes.ByteArray:
						result[key] = reader.ReadBytes(reader.ReadInt32());
						break;
					default:
						throw new InvalidDataException("Unknown value type in " + path);
					}
				}
			}
			return result;
		}

		private static void Write(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(Values.Count);
				foreach (KeyValuePair<string, object> pair in Values)
				{
					writer.Write(pair.Key);
					writer.Write((byte)TypeOf(pair.Value));
					switch (pair.Value)
					{
					case int i:
						writer.Write(i);
						break;
					case float f:
						writer.Write(f);
						break;
					case string s:
						writer.Write(s);
						break;
					case byte[] bytes:
						writer.Write(bytes.Length);
						writer.Write(bytes);
						break;
					}
				}
			}
		}

		private static BinaryTypes TypeOf(object value)
		{
			if (value is int) return BinaryTypes.Int;
			if (value is float) return BinaryTypes.Float;
			if (value is string) return BinaryTypes.String;
			if (value is byte[]) return BinaryTypes.ByteArray;
			return BinaryTypes.Invalid;
		}

		private static T Get<T>(string key, T defaultValue)
		{
			object value;
			if (Values.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return defaultValue;
		}

		public static void EnableEncryption(bool enabled)
		{
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Get(key, defaultValue);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			return Get(key, defaultValue);
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, defaultValue);
		}

		public static byte[] GetByteArray(string key, byte[] defaultValue)
		{
			return Get(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? string.Empty;
		}

		public static void SetByteArray(string key, byte[] value)
		{
			Values[key] = value;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static BinaryTypes GetTypeOfKey(string key)
		{
			object value;
			return Values.TryGetValue(key, out value) ? TypeOf(value) : BinaryTypes.Invalid;
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void DeleteAllWithPrefix(string prefix)
		{
			foreach (string key in new List<string>(Values.Keys))
			{
				if (key.StartsWith(prefix, System.StringComparison.Ordinal))
				{
					Values.Remove(key);
				}
			}
		}

		public static void Flush()
		{
			Write(FilePath);
		}

		/// <summary>
		/// Writes the store as it is now to the save file's name with the extension appended.
		/// </summary>
		public static void Backup(string extension, int from)
		{
			Write(FilePath + extension);
		}
	}
}
