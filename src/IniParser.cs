/*
 * Reads a Resources text asset in INI form into a dictionary, returning false only when the asset
 * is missing.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public static class IniParser  {
	public static bool Parse(ref Dictionary<string, string> dict, string filename, string prefix)
	{
		var asset = Resources.Load<TextAsset>(filename);
		if (asset == null)	return false;
		StringReader reader = new StringReader(asset.text);
		string line;
		string group = null;
		while ((line = reader.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0)	continue;
			if (line.StartsWith(";"))	continue;

			if (line.Length > 2 && line.StartsWith("[") && line.EndsWith("]"))
			{
				group = line.Substring(1, line.Length - 2);
			}
			else
			{
				var terms = line.Split('=');
				if (terms.Length != 2)	continue;
				
				// Only quoted values with content are kept. Spaces around = leave the value
				// starting with a space, so such lines are skipped. Keys become prefix.group.name,
				// or prefix.name before any header.
				if (terms[1].Length > 2 && terms[1].StartsWith("\"") && terms[1].EndsWith("\""))
				{
					string key;
					if (group != null)
					{
						key = string.Format("{0}.{1}.{2}", prefix, group, terms[0]);
					}
					else
					{
						key = string.Format("{0}.{1}", prefix, terms[0]);
					}
					string val = terms[1].Substring(1, terms[1].Length - 2);
					val = val.Replace("\\n", "\n");
					// A literal \t becomes four spaces.
					dict[key] = val.Replace("\\t", "    ");
				}
			}
		}

		return true;
	}
}
