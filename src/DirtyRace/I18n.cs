/*
 * Looks up localized text by dotted key, with string extensions that fall back to the key itself
 * when no entry exists. The single I18n instance loads shared data files from Localization/Common
 * and then the current language's files through IniParser. Each resource's keys are prefixed with
 * its name, and a later file overwrites an equal key. Resources can be added at runtime and are
 * re-read on the next language change.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public static class I18nExtension
	{
		public static string i18n(this string str)
		{
			return I18n.Instance.Get(str);
		}

		public static string i18n<T>(this string str, T value)
		{
			return string.Format(I18n.Instance.Get(str), value);
		}

		public static T ToEnum<T>(this string value)
		{
			// Case-insensitive; a name with no match makes Enum.Parse throw.
			return (T) System.Enum.Parse(typeof(T), value, true);
		} 

		public static string escape(this string str)
		{
			return str.Replace(",", "%2c");
		}

		public static string unescape(this string str)
		{
			return str.Replace("%2c", ",");
		}
	}

	public class I18n {
		static readonly I18n instance = new I18n(Language.ENG);
		
		Dictionary<string, string> dict;
		List<string> resources;
		List<string> common_resources;

		Language currentLang;

		private I18n(Language lang = Language.ENG) {
			// NONE differs from ENG, so the SetLang(ENG) call below loads the files.
			this.currentLang = Language.NONE;
			this.dict = new Dictionary<string, string>();
			this.resources = new List<string>() {
				"common", "garage", "message", "dialog", 
				"job", "drivers", "vcomp", "race", "options",
				"notepad", "events", "mission"
			};
			this.common_resources = new List<string>()
			{
				"common", "dialog", "job", "sfx", "music", "drivers", "events", "products", "car", "mission"
			};
			this.SetLang(lang);      
			
		}
		
		
		
		public static I18n Instance {
			get {
				return instance;
			}
		}

		public string[] allKeys
		{
			get {
				List<string> keys = new List<string>();
				foreach (var kvp in dict)
				{
					keys.Add(kvp.Key);
				}
				return keys.ToArray();
			}
		}
		public void SetLang(Language lang) {
			if (this.currentLang != lang) {
				this.currentLang = lang;
				this.Load();
			}
		}
		private void Load() {
			dict.Clear();
			
			// Common files load first, so a language file such as its own "common" overrides
			// shared entries with the same key.
			foreach (var resource in common_resources)
			{
				string filename = string.Format("Localization/Common/data_{0}", resource);
				IniParser.Parse(ref dict, filename, resource);
			}

			foreach (var resource in resources) 
			{
				string filename = string.Format("Localization/{0}/{1}", currentLang.ToString(), resource);
				IniParser.Parse(ref dict, filename, resource);
			}
		}
		public string Get(string id) {
			if (dict.ContainsKey(id))
				return dict[id];
			return id;
		}

		public void Set(string id, string text) {
			if (dict.ContainsKey(id))
				dict.Remove(id);
			dict[id] = text;
		}

		public bool ContainsKey(string id)
		{
			return dict.ContainsKey(id);
		}

		public string[] Keys(string configfile = "") 
		{
			List<string> list = new List<string>();
			foreach (var kvp in dict)
			{
				// Only three-part keys (file.group.item) count; a key with a dot in its item name
				// splits into more parts and is skipped.
				var terms = kvp.Key.Split('.');
				if (terms.Length == 3
				&& ( configfile.Length == 0 || terms[0] == configfile ))
				{
					// The Contains check keeps each group name once.
					if (list.Count == 0 || !list.Contains(terms[1]))	list.Add(terms[1]);
				}
			}
			return list.ToArray();
		}

		public string[] Keys(string configfile, string groupname)
		{
			List<string> list = new List<string>();
			foreach (var kvp in dict)
			{
				var terms = kvp.Key.Split('.');
				if (terms.Length == 3 
				&& terms[0] == configfile
				&& terms[1] == groupname)
				{
					if (list.Count == 0 || !list.Contains(terms[2]))	list.Add(terms[2]);
				}
			}
			return list.ToArray();
		}

		public bool AddResource(string filename)
		{
			if (filename == null || filename.Length == 0 || (resources.Contains(filename)))	return false;
			resources.Add(filename);
			string f = string.Format("Localization/{0}/{1}", currentLang.ToString(), filename);
			// The file is parsed at once for the current language; the result is false when it is
			// not found, but the name stays in the list.
			return IniParser.Parse(ref dict, f, filename);
		}

		public bool RemoveResource( string filename)
		{
			if (filename == null || filename.Length == 0 || !(resources.Contains(filename)))	return false;
			// Keys already loaded stay in the dictionary until the next Load.
			resources.Remove(filename);
			return true;
		}

		public bool HasResource(string filename)
		{
			if (filename == null || filename.Length == 0 || !(resources.Contains(filename)))	return false;
			return true;
		}

		public static string Currency(float value, bool withDecimals=true) {
			// Formats with the en-AU culture whatever the current language, for example 1234.56
			// becomes $1,234.56.
			if (withDecimals) return value.ToString("C2", System.Globalization.CultureInfo.CreateSpecificCulture("en-AU"));
			return value.ToString("C0", System.Globalization.CultureInfo.CreateSpecificCulture("en-AU"));
		}
		public static string Number(float value, bool withDecimals=true) {
			if (withDecimals) return value.ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("en-AU"));
			return value.ToString("N0", System.Globalization.CultureInfo.CreateSpecificCulture("en-AU"));
		}
	}
}
