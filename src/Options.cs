/*
 * Game settings live as static fields with defaults, and the Game Options screen edits them. Init
 * opens the prefs file and runs Settings in its Load pass. Each OnGUI frame runs the Draw pass,
 * and if a control changed a value, Commit runs the Save pass and writes the file. Settings names
 * each setting with its label and key only once, and the pass field chooses what each helper
 * (Toggle, Number, Choice) does with it. Init must run first, because Commit uses prefs without
 * checking it.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// The game settings, kept in their own prefs file (prefs) under their keys, and the Game Options
/// screen, drawn while drawGUI is true. The component sits beside the MasterMenu that holds it.
/// </summary>
[Serializable]
public class Options : MonoBehaviour
{
	/// <summary>
	/// The name of the file that Init opens.
	/// </summary>
	public static string prefsFilename = "Options-BBQ";
	public static string oldPrefsFilename = "Options";

	/// <summary>
	/// These keys are the names values are stored under. The Load pass only takes keys that are
	/// present, so after a key is renamed, the value saved under the old name is ignored and the
	/// setting keeps its default.
	/// </summary>
	public static string difficultyKey = "difficulty";
	public static string sensitivityKey = "sensitivity";
	public static string keyboardSensitivityKey = "keyboardSensitivity";
	public static string invertYKey = "invertY";
	public static string invertYMouseKey = "invertYMouse";
	public static string trackHorizonKey = "trackHorizon";
	public static string masterVolumeKey = "masterVolume";
	public static string ambientVolumeKey = "ambientVolume";
	public static string musicVolumeKey = "musicVolume";
	public static string announceMusicTracksKey = "announceMusicTracks";
	public static string qualityLevelKey = "qualityLevel";
	public static string fovKey = "fov";
	public static string exposureKey = "exposure";
	public static string timeStepKey = "timeStep";
	public static string targetFrameRateKey = "targetFrameRate";
	public static string effectDetailsKey = "effectDetails";
	public static string fullScreenFlashKey = "fullscreenFlash";
	public static string explosionBloomKey = "explosionBloom";
	public static string pauseOnMissionAddKey = "pauseOnMissionAdd";
	public static string showDronesKey = "showDrones";
	public static string showHeadingKey = "showHeading";
	public static string showMOTDKey = "showMOTD";
	public static string showXPWithStatsKey = "showXPWithStats";
	public static string showStatsWithXHairsKey = "showStatsWithXHairs";
	public static string showPlayerPortraitKey = "showPlayerPortrait";
	public static string showTargetPortraitKey = "showTargetPortrait";
	public static string autoHideToolbarKey = "autoHideToolbar";
	public static string xHairsKey = "xHairs";

	/// <summary>
	/// Set by Init.
	/// </summary>
	public static Options current;
	/// <summary>
	/// Null until Init runs. While it is null, OnGUI draws nothing and OnDestroy skips its commit.
	/// </summary>
	public static GhettoPrefsInstance prefs;
	/// <summary>
	/// True while the options screen is open.
	/// </summary>
	public static bool drawGUI;
	public static bool cloudEnabledForAccount;
	public static bool cloudEnabledForApplication;
	/// <summary>
	/// The display mode in use; Zigfrak sets it and keeps it under Zigfrak.fullscreenModeKey.
	/// </summary>
	public static bool fullscreenMode;
	public static int maxDifficulty = 2;

	/// <summary>
	/// These initial values are the defaults, and a setting keeps its default when its key is
	/// missing from prefs.
	/// </summary>
	public static int difficulty = 1;
	public static bool pauseOnMissionAdd = true;
	public static int skirmishFactions = 3;
	/// <summary>
	/// Kept as the int value of an ItemQuality (Budget is 1). Settings converts it to the enum for
	/// the Choice control and back again.
	/// </summary>
	public static int autosellThreshold = (int)ItemQuality.Budget;
	public static bool virtualJoystick = false;
	public static float sensitivity = 100;
	public static bool trackHorizon = true;
	public static bool thrustEngagesCruise = true;
	public static bool aimAssist = true;
	public static bool requireTargetLock = false;
	public static bool autotarget = true;
	public static bool targetableMissiles = true;
	public static bool shootFiresDisruptor = false;
	public static bool shootLaunchesDrones = true;
	public static bool shootLaunchesGrenade = false;
	public static bool autoEquipWeapon = true;
	public static bool autoEquipEngine = true;
	public static bool autoEquipShield = true;
	public static ItemSearchOrder replaceWeaponOrder = ItemSearchOrder.Best;
	public static ItemSearchOrder replaceEngineOrder = ItemSearchOrder.Best;
	public static ItemSearchOrder replaceShieldOrder = ItemSearchOrder.Best;
	public static bool sameWeaponAmmoType = false;
	public static bool sameWeaponDamageType = false;
	public static bool sameShieldDamageType = false;
	public static float fov = 60;
	/// <summary>
	/// An index into the six quality names in Settings, so the default 5 shows as "Fantastic".
	/// </summary>
	public static int qualityLevel = 5;
	public static bool fullScreenFlash = true;
	public static bool explosionBloom = true;
	public static bool showDrones = true;
	public static bool showHeading = true;
	public static bool showStatsWithXHairs = true;
	public static bool showXPWithStats = true;
	public static bool autoHideXHairs = false;
	public static bool showMOTD = true;
	public static float masterVolume = 100;
	public static float ambientVolume = 100;
	public static float uiVolume = 100;
	public static bool savePlayerInCloud = true;
	public static bool saveOptionsInCloud = true;
	public static bool saveKeybindsInCloud = true;

	/// <summary>
	/// Which job Settings does with each setting: read it from prefs, write it to prefs, or draw
	/// its control.
	/// </summary>
	private enum Pass { Load, Save, Draw }
	/// <summary>
	/// Set by Settings before any helper runs, and read by Toggle, Number and Choice.
	/// </summary>
	[NonSerialized]
	private Pass pass;
	/// <summary>
	/// Reset at the start of each OnGUI frame and set by Set when a control changes a value. A true
	/// value makes OnGUI commit in that same frame.
	/// </summary>
	[NonSerialized]
	private bool changed;
	/// <summary>
	/// A pending rebind. While this is non-null, KeyBindings waits for a key press instead of
	/// drawing the binding buttons.
	/// </summary>
	[NonSerialized]
	private Action<KeyCode> bind;
	[NonSerialized]
	private string bindLabel;

	/// <summary>
	/// Opens the options file and takes every setting it holds; the rest keep their defaults.
	/// </summary>
	public virtual void Init()
	{
		current = this;
		drawGUI = false;
		prefs = new GhettoPrefsInstance(prefsFilename);
		// The && skips the SteamRemoteStorage call when SteamManager did not initialize, and the
		// flag is then false.
		cloudEnabledForAccount = SteamManager.Initialized && SteamRemoteStorage.IsCloudEnabledForAccount();
		cloudEnabledForApplication = SteamManager.Initialized && SteamRemoteStorage.IsCloudEnabledForApp();
		// Loading comes before the resolution reads so that prefs already holds the file's values.
		Settings(Pass.Load);
		// Only the resolution values are read here. Their keys belong to Zigfrak, and the Settings
		// list does not write them.
		Zigfrak.fullscreenRes = Size(Zigfrak.fullscreenWidthKey, Zigfrak.fullscreenHeightKey);
		Zigfrak.windowedRes = Size(Zigfrak.windowedWidthKey, Zigfrak.windowedHeightKey);
		// Runs after both resolutions are set.
		Zigfrak.UpdateScaledScreenSize();
	}

	/// <summary>
	/// The screen size kept under the two keys, or the current one where a key is missing.
	/// </summary>
	private Resolution Size(string widthKey, string heightKey)
	{
		// Each side falls back on its own. For example, with the width key holding 1920 and the
		// height key missing, the result is 1920 by Screen.height.
		return new Resolution { width = prefs.HasKey(widthKey) ? prefs.GetInt(widthKey) : Screen.width, height = prefs.HasKey(heightKey) ? prefs.GetInt(heightKey) : Screen.height };
	}

	/// <summary>
	/// Writes every setting to prefs under its key and saves the file.
	/// </summary>
	public virtual void Commit()
	{
		// Every setting is written, changed or not, before the file is saved.
		Settings(Pass.Save);
		prefs.Save();
	}

	/// <summary>
	/// The options screen: one control a setting, each change committed at once; Done (or the
	/// Cancel command) closes it.
	/// </summary>
	public virtual void OnGUI()
	{
		// The prefs check covers frames drawn before Init.
		if (!drawGUI || prefs == null)
			return;
		Zigfrak.UpdateGUIMatrix();
		// The area spans the middle half of the GUI width and the full height.
		GUILayout.BeginArea(new Rect(Zigfrak.guiWidth * 0.25f, 0, Zigfrak.guiWidth * 0.5f, Zigfrak.guiHeight));
		GUILayout.Label("Game Options");
		// Cleared so that only this frame's edits lead to a commit.
		changed = false;
		Settings(Pass.Draw);
		// Because of this, each click that changes a value rewrites the file at once.
		if (changed)
			Commit();
		// Key bindings are saved to their own prefs, not through Commit.
		KeyBindings();
		if (GUILayout.Button("Done"))
			drawGUI = false;
		GUILayout.EndArea();
	}

	/// <summary>
	/// Keeps the settings changed off this screen (the new pilot's difficulty) when the menu goes.
	/// </summary>
	public virtual void OnDestroy()
	{
		// Skipped when Init never ran.
		if (prefs != null)
			Commit();
	}

	/// <summary>
	/// The key bindings, once InputManager has loaded them: a button each shows its key; after a
	/// click the next key pressed takes its place, and the bindings are saved to their prefs file.
	/// </summary>
	private void KeyBindings()
	{
		// Nothing is drawn until InputManager has loaded its bindings.
		if (InputManager.prefs == null)
			return;
		if (bind != null) {
			GUILayout.Label("Press a key for " + bindLabel);
			// Every KeyCode is polled each frame. If several keys go down together, the first one
			// in enum order wins.
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				if (k != KeyCode.None && Input.GetKeyDown(k)) {
					bind(k);
					bind = null;
					// The bindings are written into their prefs and then saved to file.
					InputManager.SaveKeys();
					InputManager.prefs.Save();
					break;
				}
			// The other binding buttons stay hidden until a key is pressed.
			return;
		}
		foreach (var pair in InputManager.positiveLabels) Bind(pair.Value, InputManager.keys, pair.Key);
		foreach (var pair in InputManager.negativeLabels) Bind(pair.Value, InputManager.negKeys, pair.Key);
		// Command bindings use the command name both as the label and as the table key.
		foreach (string command in new List<string>(InputManager.commandKeys.Keys)) Bind(command, InputManager.commandKeys, command);
	}

	private void Bind<T>(string label, Dictionary<T, KeyCode> table, T name)
	{
		// If the name is missing from the table, key stays at KeyCode.None, and the button shows
		// None.
		KeyCode key;
		table.TryGetValue(name, out key);
		if (GUILayout.Button(label + ": " + key)) {
			bindLabel = label;
			// The lambda captures the table and the name. The assignment happens on a later frame,
			// when a key is pressed, and it adds the entry if it is missing.
			bind = k => table[name] = k;
		}
	}

	/// <summary>
	/// Each setting once, with its label and key, loaded, saved or drawn by the pass.
	/// </summary>
	private void Settings(Pass p)
	{
		// Set first, so every helper below acts on the same pass. The order of the calls below is
		// the order of the controls on screen.
		pass = p;
		Choice("Difficulty", difficultyKey, ref difficulty, "Easy", "Normal", "Brutal");
		Toggle("Pause when a mission is added", pauseOnMissionAddKey, ref pauseOnMissionAdd);
		Number("Skirmish factions", "skirmishFactions", ref skirmishFactions, 1, 8, 1);
		// A round trip through the enum type. For example, a stored 1 becomes Budget, and the enum
		// is turned back into an int afterward.
		ItemQuality autosell = (ItemQuality)autosellThreshold;
		Choice("Auto-sell up to", "autosellThreshold", ref autosell);
		autosellThreshold = (int)autosell;
		Toggle("Virtual joystick", "virtualJoystick", ref virtualJoystick);
		Number("Mouse sensitivity", sensitivityKey, ref sensitivity, 10, 300, 10);
		// This value and the next live on ControlTarget and CameraController, and they are loaded
		// and saved through the ref arguments.
		Toggle("Invert Y (stick)", invertYKey, ref ControlTarget.invertY);
		Toggle("Invert Y (mouse)", invertYMouseKey, ref CameraController.invertY);
		Toggle("Track horizon", trackHorizonKey, ref trackHorizon);
		Toggle("Double-tap thrust engages cruise", "thrustEngagesCruise", ref thrustEngagesCruise);
		Toggle("Aim assist", "aimAssist", ref aimAssist);
		Toggle("Require target lock", "requireTargetLock", ref requireTargetLock);
		Toggle("Auto-target", "autotarget", ref autotarget);
		Toggle("Targetable missiles", "targetableMissiles", ref targetableMissiles);
		Toggle("Fire also fires disruptor", "shootFiresDisruptor", ref shootFiresDisruptor);
		Toggle("Fire also launches drones", "shootLaunchesDrones", ref shootLaunchesDrones);
		Toggle("Fire also launches grenades", "shootLaunchesGrenade", ref shootLaunchesGrenade);
		Toggle("Auto-equip weapons", "autoEquipWeapon", ref autoEquipWeapon);
		Toggle("Auto-equip engines", "autoEquipEngine", ref autoEquipEngine);
		Toggle("Auto-equip shields", "autoEquipShield", ref autoEquipShield);
		Choice("Replace weapons with", "replaceWeaponOrder", ref replaceWeaponOrder);
		Choice("Replace engines with", "replaceEngineOrder", ref replaceEngineOrder);
		Choice("Replace shields with", "replaceShieldOrder", ref replaceShieldOrder);
		Toggle("Same weapon ammo type", "sameWeaponAmmoType", ref sameWeaponAmmoType);
		Toggle("Same weapon damage type", "sameWeaponDamageType", ref sameWeaponDamageType);
		Toggle("Same shield damage type", "sameShieldDamageType", ref sameShieldDamageType);
		Number("Field of view", fovKey, ref fov, 30, 120, 5);
		Choice("Quality", qualityLevelKey, ref qualityLevel, "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic");
		Toggle("Full-screen flash", fullScreenFlashKey, ref fullScreenFlash);
		Toggle("Explosion bloom", explosionBloomKey, ref explosionBloom);
		Toggle("Show drones", showDronesKey, ref showDrones);
		Toggle("Show heading", showHeadingKey, ref showHeading);
		Toggle("Show stats with crosshairs", showStatsWithXHairsKey, ref showStatsWithXHairs);
		Toggle("Show XP with stats", showXPWithStatsKey, ref showXPWithStats);
		Toggle("Auto-hide crosshairs", "autoHideXHairs", ref autoHideXHairs);
		Toggle("Show MOTD at startup", showMOTDKey, ref showMOTD);
		Number("Master volume", masterVolumeKey, ref masterVolume, 0, 100, 10);
		Number("Ambient volume", ambientVolumeKey, ref ambientVolume, 0, 100, 10);
		Number("Interface volume", "uiVolume", ref uiVolume, 0, 100, 10);
		Toggle("Save player in cloud", "savePlayerInCloud", ref savePlayerInCloud);
		Toggle("Save options in cloud", "saveOptionsInCloud", ref saveOptionsInCloud);
		Toggle("Save keybinds in cloud", "saveKeybindsInCloud", ref saveKeybindsInCloud);
	}

	private void Toggle(string label, string key, ref bool value)
	{
		// During Load, a missing key leaves the current value as it is.
		if (pass == Pass.Load) { if (prefs.HasKey(key)) value = prefs.GetBool(key); }
		else if (pass == Pass.Save) prefs.SetBool(key, value);
		else Set(ref value, GUILayout.Toggle(value, label));
	}

	private void Number(string label, string key, ref float value, float min, float max, float step)
	{
		if (pass == Pass.Load) { if (prefs.HasKey(key)) value = prefs.GetFloat(key); }
		else if (pass == Pass.Save) prefs.SetFloat(key, value);
		else Set(ref value, Mathf.Clamp(value + Steps(label, value) * step, min, max));
	}

	private void Number(string label, string key, ref int value, int min, int max, int step)
	{
		// Same as the float version, using the int overload of Mathf.Clamp.
		if (pass == Pass.Load) { if (prefs.HasKey(key)) value = prefs.GetInt(key); }
		else if (pass == Pass.Save) prefs.SetInt(key, value);
		else Set(ref value, Mathf.Clamp(value + Steps(label, value) * step, min, max));
	}

	/// <summary>
	/// The value's label with a "-" and a "+" button: -1, 1, or 0 when neither is pressed.
	/// </summary>
	private int Steps(string label, object value)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(label + ": " + value);
		// When both buttons report a click, "+" overrides "-".
		int steps = GUILayout.Button(label + " -") ? -1 : 0;
		if (GUILayout.Button(label + " +"))
			steps = 1;
		GUILayout.EndHorizontal();
		return steps;
	}

	/// <summary>
	/// An int setting shown by name; its button steps to the next name.
	/// </summary>
	private void Choice(string label, string key, ref int value, params string[] names)
	{
		// Stored values outside the range of names are clamped for both the label and the step.
		// With difficulty 2 and three names, a click gives (2+1)%3 = 0, which is "Easy". A stored
		// 7 shows "Brutal" and steps to 0.
		if (pass == Pass.Load) { if (prefs.HasKey(key)) value = prefs.GetInt(key); }
		else if (pass == Pass.Save) prefs.SetInt(key, value);
		else if (GUILayout.Button(label + ": " + names[Mathf.Clamp(value, 0, names.Length - 1)]))
			Set(ref value, (Mathf.Clamp(value, 0, names.Length - 1) + 1) % names.Length);
	}

	/// <summary>
	/// An enum setting, kept as its number; its button steps to the next member.
	/// </summary>
	private void Choice<T>(string label, string key, ref T value) where T : struct, Enum
	{
		// Enum.ToObject accepts numbers that name no member. Array.IndexOf then returns -1, and
		// the next click steps to all[0]. Stepping from the last member wraps around to the first.
		if (pass == Pass.Load) { if (prefs.HasKey(key)) value = (T)Enum.ToObject(typeof(T), prefs.GetInt(key)); }
		else if (pass == Pass.Save) prefs.SetInt(key, Convert.ToInt32(value));
		else if (GUILayout.Button(label + ": " + value))
		{
			T[] all = (T[])Enum.GetValues(typeof(T));
			Set(ref value, all[(Array.IndexOf(all, value) + 1) % all.Length]);
		}
	}

	private void Set<T>(ref T value, T now)
	{
		// Equals boxes both values. Only a real difference sets changed, but the value is assigned
		// either way.
		if (!Equals(value, now))
			changed = true;
		value = now;
	}
}
