using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// One prefs file (name.txt) in Application.persistentDataPath: typed values by key, kept in memory until
/// Save. The file is plain text, one value a line: its type letter (b bool, i int, f float,
/// d double, s string), its key and its value, split by tabs; a backslash escapes a tab, a line
/// break or itself. So each value is read back with the type it was written with.
/// </summary>
[Serializable]
public class GhettoPrefsInstance
{
	private string name = string.Empty;
	private string path;
	private Dictionary<string, object> dict = new Dictionary<string, object>();

	public GhettoPrefsInstance()
	{
	}

	/// <summary>
	/// The prefs file of that name, loaded if it exists.
	/// </summary>
	public GhettoPrefsInstance(string prefsFilename)
	{
		name = prefsFilename;
		path = PathForName(prefsFilename);
		Load();
	}

	/// <summary>
	/// The file of a prefs name: name.txt in the data folder. Its snapshots add a suffix to this
	/// path (name.txt.1), so they never meet the slot files (name.N.txt).
	/// </summary>
	public static string PathForName(string filename)
	{
		return Path.Combine(Application.persistentDataPath, filename + ".txt");
	}

	/// <summary>
	/// Keeps count numbered copies of the file at path: path.1 is the newest, and the oldest
	/// (path.count) is overwritten.
	/// </summary>
	public static void RotateFile(string path, int count)
	{
		if (!File.Exists(path))
			return;
		for (int i = count - 1; i >= 1; i--)
			if (File.Exists(path + "." + i))
				File.Copy(path + "." + i, path + "." + (i + 1), true);
		File.Copy(path, path + ".1", true);
	}

	/// <summary>
	/// Snapshots the saved file as path.1, keeping the eight the Manage Saves screen lists.
	/// </summary>
	public virtual void CreateBackup()
	{
		RotateFile(path, 8);
	}

	public virtual string Name()
	{
		return name;
	}

	public virtual string Filename()
	{
		return path;
	}

	/// <summary>
	/// Points this instance at another file (a full path) without loading it.
	/// </summary>
	public virtual void Filename(string path)
	{
		this.path = path;
		name = Path.GetFileName(path);
	}

	/// <summary>
	/// The live table of values: changes to it are changes to these prefs.
	/// </summary>
	public virtual Dictionary<string, object> Dict()
	{
		return dict;
	}

	public virtual bool HasKey(string key)
	{
		return dict.ContainsKey(key);
	}

	public virtual void DeleteKey(string key)
	{
		dict.Remove(key);
	}

	public virtual void DeleteAll()
	{
		dict.Clear();
	}

	public virtual void SetBool(string key, bool value) { dict[key] = value; }
	public virtual void SetInt(string key, int value) { dict[key] = value; }
	public virtual void SetFloat(string key, float value) { dict[key] = value; }
	public virtual void SetDouble(string key, double value) { dict[key] = value; }
	public virtual void SetString(string key, string value) { dict[key] = value ?? string.Empty; }

	/// <summary>
	/// False when the key is missing.
	/// </summary>
	public virtual bool GetBool(string key)
	{
		object v;
		return dict.TryGetValue(key, out v) && Convert.ToBoolean(v, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// 0 when the key is missing.
	/// </summary>
	public virtual int GetInt(string key)
	{
		object v;
		return dict.TryGetValue(key, out v) ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
	}

	/// <summary>
	/// Throws KeyNotFoundException when the key is missing (SaveGame relies on it).
	/// </summary>
	public virtual float GetFloat(string key)
	{
		return Convert.ToSingle(dict[key], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// 0 when the key is missing.
	/// </summary>
	public virtual double GetDouble(string key)
	{
		object v;
		return dict.TryGetValue(key, out v) ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
	}

	/// <summary>
	/// An empty string when the key is missing.
	/// </summary>
	public virtual string GetString(string key)
	{
		object v;
		return dict.TryGetValue(key, out v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : string.Empty;
	}

	/// <summary>
	/// Replaces every value with a copy of dictionary's.
	/// </summary>
	public virtual void LoadFromDict(Dictionary<string, object> dictionary)
	{
		if (dictionary == dict)
			return;
		dict.Clear();
		foreach (var pair in dictionary)
			dict[pair.Key] = pair.Value;
	}

	/// <summary>
	/// Replaces every value with the saved file's, or with none when there is no file.
	/// </summary>
	public virtual void Load()
	{
		dict.Clear();
		if (path != null && File.Exists(path))
			LoadFromString(File.ReadAllText(path));
	}

	/// <summary>
	/// Replaces every value with those of the file at path; this instance still saves to its own
	/// file.
	/// </summary>
	public virtual void Load(string path)
	{
		dict.Clear();
		LoadFromString(File.ReadAllText(path));
	}

	/// <summary>
	/// Adds the values written in data, in the file's format, over the present ones.
	/// </summary>
	public virtual void LoadFromString(string data)
	{
		foreach (string line in (data ?? string.Empty).Split('\n'))
		{
			string[] f = line.TrimEnd('\r').Split('\t');
			if (f.Length != 3)
				continue;
			string key = Unescape(f[1]), text = Unescape(f[2]);
			CultureInfo c = CultureInfo.InvariantCulture;
			switch (f[0])
			{
				case "b": dict[key] = bool.Parse(text); break;
				case "i": dict[key] = int.Parse(text, c); break;
				case "f": dict[key] = float.Parse(text, c); break;
				case "d": dict[key] = double.Parse(text, c); break;
				default: dict[key] = text; break;
			}
		}
	}

	/// <summary>
	/// Writes every value to the file, keys in order.
	/// </summary>
	public virtual void Save()
	{
		var sb = new StringBuilder();
		var keys = new List<string>(dict.Keys);
		keys.Sort(StringComparer.Ordinal);
		foreach (string key in keys)
		{
			object v = dict[key];
			string type = v is bool ? "b" : v is int ? "i" : v is float ? "f" : v is double ? "d" : "s";
			string text = v is float ? ((float)v).ToString("R", CultureInfo.InvariantCulture)
				: v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture)
				: Convert.ToString(v, CultureInfo.InvariantCulture);
			sb.Append(type).Append('\t').Append(Escape(key)).Append('\t').Append(Escape(text)).Append('\n');
		}
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, sb.ToString());
	}

	static string Escape(string s)
	{
		return (s ?? string.Empty).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
	}

	static string Unescape(string s)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < s.Length; i++)
		{
			char ch = s[i];
			if (ch == '\\' && i + 1 < s.Length)
			{
				ch = s[++i];
				ch = ch == 't' ? '\t' : ch == 'n' ? '\n' : ch == 'r' ? '\r' : ch;
			}
			sb.Append(ch);
		}
		return sb.ToString();
	}
}
