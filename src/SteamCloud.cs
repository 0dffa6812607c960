using System;
using System.IO;
using System.Text;
using Steamworks;
using UnityEngine;

/// <summary>
/// Copies prefs files to and from Steam Cloud, under each file's prefs name. Without a running
/// Steam it writes and reads nothing, and the local files stay as they are.
/// </summary>
[Serializable]
public class SteamCloud
{
	/// <summary>
	/// Uploads the saved file of prefs; false when Steam is not running or nothing was written.
	/// </summary>
	public static bool SavePrefs(GhettoPrefsInstance prefs)
	{
		if (!SteamManager.Initialized || prefs == null || !File.Exists(prefs.Filename()))
			return false;
		byte[] data = File.ReadAllBytes(prefs.Filename());
		return SteamRemoteStorage.FileWrite(prefs.Name(), data, data.Length);
	}

	/// <summary>
	/// The text of the cloud file; empty when Steam is not running or there is no such file.
	/// </summary>
	public static string ReadFile(string filename)
	{
		if (!SteamManager.Initialized || !SteamRemoteStorage.FileExists(filename))
			return string.Empty;
		byte[] data = new byte[SteamRemoteStorage.GetFileSize(filename)];
		int read = SteamRemoteStorage.FileRead(filename, data, data.Length);
		return Encoding.UTF8.GetString(data, 0, Math.Max(read, 0));
	}
}
