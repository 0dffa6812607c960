using System;

/// <summary>
/// The current pilot's prefs file: each call goes to current.
/// </summary>
[Serializable]
public class GhettoPrefs
{
	public static GhettoPrefsInstance current;

	/// <summary>
	/// Opens the pilot file prefsFilename as current. The files already live in the game's own
	/// folder (Application.persistentDataPath), so appName adds nothing to the path.
	/// </summary>
	public static void Initialize(string appName, string prefsFilename)
	{
		current = new GhettoPrefsInstance(prefsFilename);
	}

	public static string Filename() { return current.Filename(); }
	public static void Save() { current.Save(); }
	public static bool HasKey(string key) { return current.HasKey(key); }
	public static void DeleteKey(string key) { current.DeleteKey(key); }
	public static void DeleteAll() { current.DeleteAll(); }
	public static int GetInt(string key) { return current.GetInt(key); }
	public static float GetFloat(string key) { return current.GetFloat(key); }
	public static double GetDouble(string key) { return current.GetDouble(key); }
	public static string GetString(string key) { return current.GetString(key); }
	public static void SetBool(string key, bool value) { current.SetBool(key, value); }
	public static void SetInt(string key, int value) { current.SetInt(key, value); }
	public static void SetFloat(string key, float value) { current.SetFloat(key, value); }
	public static void SetDouble(string key, double value) { current.SetDouble(key, value); }
	public static void SetString(string key, string value) { current.SetString(key, value); }
}
