// Stand-in for InControl (gamepad input library): InputManager.ActiveDevice, InputDevice.GetControl, InputControl
// readings and the used InputControlType names. No controller is ever attached, so every control reads 0 / not pressed.
using System.Collections.Generic;

namespace InControl
{
	public enum InputControlType { None, LeftStickUp, LeftStickRight, LeftStickButton, RightStickUp, RightStickRight, LeftTrigger, RightTrigger, Action1, Action2, Action11, System }

	/// <summary>One button or axis of a device: this frame's and last frame's reading.</summary>
	public class InputControl
	{
		internal float value, lastValue;

		public float Value => value;
		public bool IsPressed => value != 0f;
		public bool WasPressed => value != 0f && lastValue == 0f;
		public bool HasChanged => value != lastValue;
	}

	/// <summary>A gamepad: its controls by type.</summary>
	public class InputDevice
	{
		readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

		public InputControl GetControl(InputControlType controlType)
		{
			if (!controls.TryGetValue(controlType, out var control)) controls[controlType] = control = new InputControl();
			return control;
		}
	}

	public static class InputManager
	{
		/// <summary>The device in use; with no controller attached, one whose controls never move.</summary>
		public static InputDevice ActiveDevice { get; } = new InputDevice();
	}
}
