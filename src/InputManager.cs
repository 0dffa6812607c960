/*
 * Keeps static keyboard, mouse and InControl gamepad bindings for movement axes, toolbar slots and
 * console commands, and answers per-frame input queries against them. Load builds the label
 * tables, fills in the defaults, lays any bindings saved in a GhettoPrefsInstance over them, and
 * then rebuilds the toolbar key captions, so it must run before the queries are relied on.
 * GetAxis, GetCommandKey and GetCommandKeyDown check the bound devices in a fixed order, and on
 * the first hit they record in inputSource whether keyboard/mouse or gamepad was used. SaveKeys
 * writes the keyboard bindings back under the same key names that LoadKeys reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using InControl;

[Serializable]
public class InputManager : MonoBehaviour {

	// Keybind info
	[NonSerialized]
	public static InputManager current;
	
	/// <summary>
	/// Primary positive-direction key per axis, for which GetAxis reports 1 while the key is held.
	/// An axis missing from any of these tables has no binding of that kind, since every lookup is
	/// guarded by ContainsKey.
	/// </summary>
	[NonSerialized]
	public static Dictionary<Axis, KeyCode> keys = new Dictionary<Axis, KeyCode>();
	
	/// <summary>
	/// Second positive key per axis, checked after keys; the defaults cover only forward, turn and
	/// boost.
	/// </summary>
	[NonSerialized]
	public static Dictionary<Axis, KeyCode> altKeys = new Dictionary<Axis, KeyCode>();
	
	/// <summary>
	/// Gamepad control per axis, checked before any keyboard binding; its analog value is returned
	/// rather than a fixed 1.
	/// </summary>
	[NonSerialized]
	public static Dictionary<Axis, InputControlType> padKeys = new Dictionary<Axis, InputControlType>();
	
	[NonSerialized]
	public static Dictionary<Axis, string> positiveLabels = new Dictionary<Axis, string>();
	
	/// <summary>
	/// Keys that give -1 for an axis. They are checked only after both positive tables, so holding
	/// W and S together yields 1.
	/// </summary>
	[NonSerialized]
	public static Dictionary<Axis, KeyCode> negKeys = new Dictionary<Axis, KeyCode>();
	
	[NonSerialized]
	public static Dictionary<Axis, KeyCode> negAltKeys = new Dictionary<Axis, KeyCode>();
	
	[NonSerialized]
	public static Dictionary<Axis, string> negativeLabels = new Dictionary<Axis, string>();

	/// <summary>
	/// One key per toolbar slot, indexed by slot number. SetDefaultKeys fills 36 entries, and every
	/// loop here reads up to CommandToolbar.slotCount, which must not exceed that count.
	/// </summary>
	[NonSerialized]
	public static List<KeyCode> toolbarKeys = new List<KeyCode>();
	
	[NonSerialized]
	public static List<InputControlType> toolbarPadKeys = new List<InputControlType>();

	/// <summary>
	/// Captions parallel to toolbarKeys, rebuilt by StringifyToolbarKeys; an unbound slot gets an
	/// empty string so the indices stay aligned.
	/// </summary>
	[NonSerialized]
	public static List<string> toolbarKeysAsStrings = new List<string>();
	
	/// <summary>
	/// Maps a command name to a key. Its set of names comes from
	/// CommandConsole.PopulateCommandKeys, and LoadKeys only overwrites names already present.
	/// </summary>
	[NonSerialized]
	public static Dictionary<string, KeyCode> commandKeys = new Dictionary<string, KeyCode>();
	
	[NonSerialized]
	public static Dictionary<string, InputControlType> commandPadKeys = new Dictionary<string, InputControlType>();
	
	[NonSerialized]
	public static Dictionary<string, KeyCode> altCommandKeys = new Dictionary<string, KeyCode>();
	
	[NonSerialized]
	public static List<KeyCode> modifierKeys = new List<KeyCode>();
	
	/// <summary>
	/// Mouse buttons from Mouse1 upward; Mouse0 is not in the list.
	/// </summary>
	[NonSerialized]
	public static List<KeyCode> mouseKeys = new List<KeyCode>();
	
	[NonSerialized]
	public static DefinedKeys pendingKeys = DefinedKeys.None;
	
	[NonSerialized]
	public static string pendingKeysLabel;
	
	[NonSerialized]
	public static int pendingToolbarIndex;
	
	[NonSerialized]
	public static Axis pendingAxis = Axis.None;
	
	[NonSerialized]
	public static AltAxisLabel pendingAxisLabel = AltAxisLabel.None;

	[NonSerialized]
	public static string pendingCommandName;
	
	[NonSerialized]
	public static DefinedKeys undefineKeys = DefinedKeys.None;
	
	[NonSerialized]
	public static Axis undefineAxis = Axis.None;
	
	[NonSerialized]
	public static AltAxisLabel undefineAxisLabel = AltAxisLabel.None;
	
	[NonSerialized]
	public static int undefineToolbarIndex;
	
	[NonSerialized]
	public static string undefineKeysLabel;
	
	[NonSerialized]
	public static string undefineCommandName;
	
	[NonSerialized]
	public static string oldPrefsFilename = "Keybinds";
	
	[NonSerialized]
	public static string prefsFilename = "Keybinds-BBQ";
	
	[NonSerialized]
	public static GhettoPrefsInstance prefs;
	
	/// <summary>
	/// The device that last produced input, overwritten as a side effect by every successful query
	/// below.
	/// </summary>
	[NonSerialized]
	public static InputSource inputSource;

	#region Awake
	/// <summary>
	/// Keeps the first instance as current and marks it to survive scene loads; any later
	/// InputManager, such as one in a reloaded scene, destroys its whole GameObject.
	/// </summary>
	public void Awake () {
		
		if (current)
			Destroy(gameObject);
		else {
			current = this;
			DontDestroyOnLoad(gameObject);
			DontDestroyOnLoad(this);
		}
	}
	#endregion
	
	#region Load
	public void Load () {
		
		// Created here because LoadKeys and SaveKeys both read or write through prefs.
		prefs = new GhettoPrefsInstance(prefsFilename);
		
		// Positive Input Names
		positiveLabels.Clear();
		positiveLabels[Axis.ForwardVector] = "Forward Thrust";
		positiveLabels[Axis.SideVector] = "Strafe Left";
		positiveLabels[Axis.TwistAxis] = "Roll Left";
		positiveLabels[Axis.HorizontalAxis] = "Turn Left";
		positiveLabels[Axis.VerticalAxis] = "Pitch Up";
		positiveLabels[Axis.Shift] = "Boost";
		
		// Negative Input Names
		negativeLabels.Clear();
		negativeLabels[Axis.ForwardVector] = "Reverse Thrust";
		negativeLabels[Axis.SideVector] = "Strafe Right";
		negativeLabels[Axis.TwistAxis] = "Roll Right";
		negativeLabels[Axis.HorizontalAxis] = "Turn Right";
		negativeLabels[Axis.VerticalAxis] = "Pitch Down";
		
		// Command names must exist before LoadKeys runs, because it restores entries only for
		// names already in commandKeys.
		CommandConsole.current.PopulateCommandKeys();
		// Defaults go in first and saved values go on top, so any binding absent from the save
		// keeps its default.
		SetDefaultKeys();
		LoadKeys();
		// Captions are built last so that they reflect the loaded toolbar keys.
		StringifyToolbarKeys();
	}
	#endregion
	
	#region SetDefaultKeys
	public static void SetDefaultKeys () {
		
		keys.Clear();
		keys[Axis.ForwardVector] = KeyCode.W;
		keys[Axis.SideVector] = KeyCode.A;
		keys[Axis.TwistAxis] = KeyCode.Z;
		keys[Axis.HorizontalAxis] = KeyCode.Q;
		keys[Axis.VerticalAxis] = KeyCode.UpArrow;
		keys[Axis.Shift] = KeyCode.LeftShift;
		
		altKeys.Clear();
		altKeys[Axis.ForwardVector] = KeyCode.Mouse1;
		altKeys[Axis.HorizontalAxis] = KeyCode.LeftArrow;
		altKeys[Axis.Shift] = KeyCode.RightShift;
		
		padKeys.Clear();
		padKeys[Axis.ForwardVector] = InputControlType.LeftStickUp;
		padKeys[Axis.SideVector] = InputControlType.LeftStickRight;
		padKeys[Axis.Shift] = InputControlType.LeftStickButton;
		padKeys[Axis.HorizontalAxis] = InputControlType.RightStickRight;
		padKeys[Axis.VerticalAxis] = InputControlType.RightStickUp;
		
		negKeys.Clear();
		negKeys[Axis.ForwardVector] = KeyCode.S;
		negKeys[Axis.SideVector] = KeyCode.D;
		negKeys[Axis.TwistAxis] = KeyCode.X;
		negKeys[Axis.HorizontalAxis] = KeyCode.E;
		negKeys[Axis.VerticalAxis] = KeyCode.DownArrow;
		
		negAltKeys.Clear();
		negAltKeys[Axis.HorizontalAxis] = KeyCode.RightArrow;
		
		toolbarKeys.Clear();
		toolbarKeys.Add(KeyCode.F1);
		toolbarKeys.Add(KeyCode.F2);
		toolbarKeys.Add(KeyCode.F3);
		toolbarKeys.Add(KeyCode.F4);
		toolbarKeys.Add(KeyCode.F5);
		toolbarKeys.Add(KeyCode.F6);
		toolbarKeys.Add(KeyCode.F7);
		toolbarKeys.Add(KeyCode.F8);
		toolbarKeys.Add(KeyCode.F9);
		toolbarKeys.Add(KeyCode.F10);
		toolbarKeys.Add(KeyCode.F11);
		toolbarKeys.Add(KeyCode.F12);
		toolbarKeys.Add(KeyCode.Alpha1);
		toolbarKeys.Add(KeyCode.Alpha2);
		toolbarKeys.Add(KeyCode.Alpha3);
		toolbarKeys.Add(KeyCode.Alpha4);
		toolbarKeys.Add(KeyCode.Alpha5);
		toolbarKeys.Add(KeyCode.Alpha6);
		toolbarKeys.Add(KeyCode.Alpha7);
		toolbarKeys.Add(KeyCode.Alpha8);
		toolbarKeys.Add(KeyCode.Alpha9);
		toolbarKeys.Add(KeyCode.Alpha0);
		toolbarKeys.Add(KeyCode.Minus);
		toolbarKeys.Add(KeyCode.Equals);
		
		// Twelve unbound slots, which StringifyToolbarKeys shows as empty captions.
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		toolbarKeys.Add(KeyCode.None);
		
		modifierKeys.Clear();
		modifierKeys.Add(KeyCode.LeftShift);
		modifierKeys.Add(KeyCode.RightShift);
		modifierKeys.Add(KeyCode.LeftControl);
		modifierKeys.Add(KeyCode.RightControl);
		modifierKeys.Add(KeyCode.LeftAlt);
		modifierKeys.Add(KeyCode.RightAlt);
		modifierKeys.Add(KeyCode.LeftApple);
		modifierKeys.Add(KeyCode.LeftWindows);
		modifierKeys.Add(KeyCode.RightApple);
		modifierKeys.Add(KeyCode.RightWindows);
		
		mouseKeys.Clear();
		mouseKeys.Add(KeyCode.Mouse1);
		mouseKeys.Add(KeyCode.Mouse2);
		mouseKeys.Add(KeyCode.Mouse3);
		mouseKeys.Add(KeyCode.Mouse4);
		mouseKeys.Add(KeyCode.Mouse5);
		mouseKeys.Add(KeyCode.Mouse6);
		
		// Command bindings are refreshed here as well, so resetting the defaults on its own also
		// covers them; Load therefore triggers this call twice.
		CommandConsole.current.PopulateCommandKeys();
	}
	#endregion
	
	#region GetCommandKey
	/// <summary>
	/// True while the command is held. It tries the primary key, then the alt key, then the active
	/// InControl device's control; the first hit sets inputSource, and the later checks are
	/// skipped.
	/// </summary>
	public static bool GetCommandKey (string command) {
		
		if (commandKeys.ContainsKey(command) && Input.GetKey(commandKeys[command])) {
			SetUsingKeyboard();
			return true;
		}
		else if (altCommandKeys.ContainsKey(command) && Input.GetKey(altCommandKeys[command])) {
			SetUsingKeyboard();
			return true;
		}
		else if (commandPadKeys.ContainsKey(command) && InControl.InputManager.ActiveDevice.GetControl(commandPadKeys[command]).IsPressed) {
			SetUsingGamepad();
			return true;
		}
		return false;
	}
	#endregion
	
	#region GetCommandKeyDown
	/// <summary>
	/// Variant for a press this frame: the keyboard uses Input.GetKeyDown, while the pad control
	/// counts only if it is both pressed and changed in this update.
	/// </summary>
	public static bool GetCommandKeyDown (string command) {
		
		if (commandKeys.ContainsKey(command) && Input.GetKeyDown(commandKeys[command])) {
			SetUsingKeyboard();
			return true;
		}
		else if (altCommandKeys.ContainsKey(command) && Input.GetKeyDown(altCommandKeys[command])) {
			SetUsingKeyboard();
			return true;
		}
		else if (commandPadKeys.ContainsKey(command)) {
			InputControl ic = InControl.InputManager.ActiveDevice.GetControl(commandPadKeys[command]);
			if (ic.IsPressed && ic.HasChanged) {
				SetUsingGamepad();
				return true;
			}
		}
		return false;
	}
	#endregion
	
	#region GetAxis
	/// <summary>
	/// Resolves one axis by precedence: the gamepad control if it is pressed, then Unity's named
	/// mouse axes, then the four key tables, and otherwise 0.
	/// </summary>
	public static float GetAxis (Axis axis) {
		
		KeyCode key;
		InputDevice inputDevice = InControl.InputManager.ActiveDevice;
		InputControl control = null;
		
		if (padKeys.ContainsKey(axis)) {
			control = inputDevice.GetControl(padKeys[axis]);
			if (control.IsPressed) {
				SetUsingGamepad();
				// Horizontal and side are negated because their positive labels are Turn Left and
				// Strafe Left, while the pad binds the stick's right direction; a right-stick push
				// of 0.6 returns -0.6.
				if (axis == Axis.HorizontalAxis || axis == Axis.SideVector)
					return control.Value * -1;
				return control.Value;
			}
		}
		
		float value;
		
		// Mouse axes return at once, even when 0, so the key tables are never consulted for them;
		// only non-zero movement marks the keyboard as active.
		if (axis == Axis.LeftMouseClick) {
			value = Input.GetAxis(CameraController.fireAxis);
			if (value != 0)
				SetUsingKeyboard();
			return value;
		}
		else if (axis == Axis.MouseHorizontal) {
			value = Input.GetAxis(CameraController.mouseXAxis);
			if (value != 0)
				SetUsingKeyboard();
			return value;
		}
		else if (axis == Axis.MouseVertical) {
			value = Input.GetAxis(CameraController.mouseYAxis);
			if (value != 0)
				SetUsingKeyboard();
			return value;
		}
		else if (axis == Axis.MouseScrollwheel) {
			value = Input.GetAxis(CameraController.mouseScrollAxis);
			if (value != 0)
				SetUsingKeyboard();
			return value;
		}
		
		// Positive tables are tested before negative ones, so opposing keys held together resolve
		// to 1.
		if (keys.ContainsKey(axis)) {
			key = keys[axis];

			if (Input.GetKey(key)) {	
				SetUsingKeyboard();
				return 1;
			}
		}
		
		if (altKeys.ContainsKey(axis)) {
			key = altKeys[axis];

			if (Input.GetKey(key)) {	
				SetUsingKeyboard();
				return 1;
			}
		}
		
		if (negKeys.ContainsKey(axis)) {
			key = negKeys[axis];
			
			if (Input.GetKey(key)) {	
				SetUsingKeyboard();
				return -1;
			}
		}
		
		if (negAltKeys.ContainsKey(axis)) {
			key = negAltKeys[axis];
			
			if (Input.GetKey(key)) {	
				SetUsingKeyboard();
				return -1;
			}
		}
		
		return 0;
	}
	#endregion
	
	#region LoadKeys
	public static void LoadKeys () {
		
		// ForwardVector's primary key serves as the marker that a save exists; without it nothing
		// is loaded and the defaults stay.
		if (!prefs.HasKey("keybind.keys.ForwardVector"))
			return;
		
		string tempString = null;
		
		// Every Axis value is tried, including those with no defaults. Only entries found in prefs
		// overwrite, so no binding is removed here.
		foreach (Axis axis in Enum.GetValues(typeof(Axis))) {
			tempString = "keybind.keys." + axis;
			if (prefs.HasKey(tempString))
				keys[axis] = (KeyCode)prefs.GetInt(tempString);
			
			tempString = "keybind.altKeys." + axis;
			if (prefs.HasKey(tempString))
				altKeys[axis] = (KeyCode)prefs.GetInt(tempString);
			
			tempString = "keybind.negKeys." + axis;
			if (prefs.HasKey(tempString))
				negKeys[axis] = (KeyCode)prefs.GetInt(tempString);
			
			tempString = "keybind.negAltKeys." + axis;
			if (prefs.HasKey(tempString))
				negAltKeys[axis] = (KeyCode)prefs.GetInt(tempString);
		}
		
		for (int i = 0; i < CommandToolbar.slotCount; i++) {
			tempString = "keybind.toolbar." + i;
			if (prefs.HasKey(tempString))
				toolbarKeys[i] = (KeyCode)prefs.GetInt(tempString);
		}
		
		// Iterates a copy of the names because the loop writes back into commandKeys.
		foreach (string str in new List<string>(commandKeys.Keys)) {
			tempString = "keybind.commandKeys." + str;
			if (prefs.HasKey(tempString))
				commandKeys[str] = (KeyCode)prefs.GetInt(tempString);
			
			tempString = "keybind.altCommandKeys." + str;
			if (prefs.HasKey(tempString))
				altCommandKeys[str] = (KeyCode)prefs.GetInt(tempString);
		}
	}
	#endregion
	
	#region SaveKeys
	public static void SaveKeys () {
		
		string tempString = null;
		
		// Each binding is stored as keybind.<table>.<axis> with the KeyCode's integer value,
		// matching what LoadKeys reads; padKeys and commandPadKeys are not written.
		foreach (Axis axis in keys.Keys) {
			tempString = "keybind.keys." + axis;
			prefs.SetInt(tempString, (int)keys[axis]);
		}
		
		foreach (Axis axis in altKeys.Keys) {
			tempString = "keybind.altKeys." + axis;
			prefs.SetInt(tempString, (int)altKeys[axis]);
		}
		
		foreach (Axis axis in negKeys.Keys) {
			tempString = "keybind.negKeys." + axis;
			prefs.SetInt(tempString, (int)negKeys[axis]);
		}
		
		foreach (Axis axis in negAltKeys.Keys) {
			tempString = "keybind.negAltKeys." + axis;
			prefs.SetInt(tempString, (int)negAltKeys[axis]);
		}
		
		// Writes every slot, including unbound ones, which are stored as the value of
		// KeyCode.None.
		for (int i = 0; i < CommandToolbar.slotCount; i++) {
			tempString = "keybind.toolbar." + i;
			prefs.SetInt(tempString, (int)toolbarKeys[i]);
		}
		
		foreach (string str in commandKeys.Keys) {
			tempString = "keybind.commandKeys." + str;
			prefs.SetInt(tempString, (int)commandKeys[str]);
		}
		
		foreach (string str in altCommandKeys.Keys) {
			tempString = "keybind.altCommandKeys." + str;
			prefs.SetInt(tempString, (int)altCommandKeys[str]);
		}
	}
	#endregion
	
	#region StringifyToolbarKeys
	/// <summary>
	/// Builds readable captions for each toolbar slot: LeftShift becomes "Left Shift", Alpha3
	/// becomes "3", and Mouse1 becomes "Right Click".
	/// </summary>
	public static void StringifyToolbarKeys () {
		
		toolbarKeysAsStrings.Clear();
		
		for (int i = 0; i < CommandToolbar.slotCount; i++) {
			KeyCode key = toolbarKeys[i];
			
			if (key == KeyCode.None)
				{ toolbarKeysAsStrings.Add(string.Empty); continue; }
			
			// Inserts a space before each capital that does not start a word, so UpArrow becomes
			// "Up Arrow", while F5 and Alpha1 have no inner capital and stay whole.
			string str = Regex.Replace(key.ToString(), @"(\B[A-Z])", " $1");
			
			// Clean up some names
			if (str == "Mouse1")
				str = "Right Click";
			else if (str == "Mouse2")
				str = "Middle Click";
			else if (str == "Minus")
				str = "-";
			else if (str == "Equals")
				str = "=";
			else if (str.Length > 5 && str.Substring(0, 5) == "Alpha")
				str = str.Substring(5, str.Length - 5);
			
			toolbarKeysAsStrings.Add(str);
		}
	}
	#endregion
	
	#region IO
	/// <summary>
	/// The query methods call these setters; UsingKeyboard and UsingGamepad report whichever one
	/// was set last.
	/// </summary>
	public static void SetUsingKeyboard () {
		inputSource = InputSource.KeyboardAndMouse;
	}
	
	public static void SetUsingGamepad () {
		inputSource = InputSource.Gamepad;
	}
	
	public static bool UsingKeyboard () {
		return inputSource == InputSource.KeyboardAndMouse;
	}
	
	public static bool UsingGamepad () {
		return inputSource == InputSource.Gamepad;
	}
	#endregion
	
}
