/*
 * Turns player input into yaw, pitch and roll commands for whichever CombatUnit is under control,
 * and switches control between units. SetTarget hands the old unit back to its autopilot and
 * autofiring gunners and gives the new unit input control. Each LateUpdate first bails out for the
 * map, a missing controller or LocationText. It then feeds mouse deltas through a dead zone and
 * ramping into static mouseX/mouseY, which persist between frames like a virtual joystick.
 * Keyboard and gamepad axes are added on top, inversions are applied, and the guidance inputs are
 * eased toward the result. The static axis values can be read by other code.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class ControlTarget : MonoBehaviour
{
	public CombatUnit target;
	public bool applyThrust;
	[NonSerialized]
	public static float sensitivity = 1f;
	[NonSerialized]
	public static bool invertY;
	public bool hideMouse;
	private float speed;
	[NonSerialized]
	private static float deadZone = 0.001f;
	[NonSerialized]
	private static float mouseX;
	[NonSerialized]
	private static float mouseY;
	[NonSerialized]
	private static float mouseZ;
	[NonSerialized]
	public static float xAxisValue;
	[NonSerialized]
	public static float yAxisValue;
	[NonSerialized]
	public static float zAxisValue;
	[NonSerialized]
	public static float trickTimer;
	[NonSerialized]
	public static float nextTrick;
	[NonSerialized]
	public static Vector3 trickAxis;
	[NonSerialized]
	public static float trickInput;
	[NonSerialized]
	public static float maxInput;
	[NonSerialized]
	public static float maxRawInput;
	[NonSerialized]
	public static ControlTarget current;
	public ControlTarget()
	{
		// Rate per second at which guidance inputs approach their targets; at 10, a full swing
		// from -1 to 1 takes 0.2 s.
		speed = 10;
	}
	public virtual void Awake()
	{
		current = this;
	}
	public virtual void SetTarget(CombatUnit newTarget)
	{
		// Set even when newTarget is null.
		Zigfrak.playerDelegate = newTarget;
		Gunner gunner = null;
		IEnumerator enumerator;
		// The outgoing unit is handed back to AI control only if it is still active: guidance
		// ignores input, autopilot engages, and gunners autofire.
		if (target != null && target.gameObject.activeInHierarchy)
		{
			if (target.guidance != null)
			{
				target.guidance.useInput = false;
			}
			if (target.autopilot != null)
			{
				target.autopilot.engaged = true;
			}
			enumerator = target.GetComponentsInChildren<Gunner>(true).GetEnumerator();
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Gunner))
				{
					current = RuntimeServices.Coerce(current, typeof(Gunner));
				}
				gunner = (Gunner)current;
				gunner.autofire = true;
			}
		}
		target = newTarget;
		// The camera is retargeted before the null check, so it also receives a null unit.
		Zigfrak.game.cameraController.SetTargetUnit(target);
		if (target == null)
		{
			return;
		}
		if (target.guidance != null)
		{
			target.guidance.useInput = true;
		}
		if (target.autopilot != null)
		{
			target.autopilot.engaged = false;
		}
		IEnumerator enumerator2 = target.GetComponentsInChildren<Gunner>(true).GetEnumerator();
		while (enumerator2.MoveNext())
		{
			object current2 = enumerator2.Current;
			if (!(current2 is Gunner))
			{
				current2 = RuntimeServices.Coerce(current2, typeof(Gunner));
			}
			gunner = (Gunner)current2;
			gunner.autofire = false;
		}
		CameraModeToggler.current.SetToPlayer();
	}
	/// <summary>
	/// If delta opposes the current value, it is quadrupled, capped at magnitude 1, and limited so
	/// it lands exactly on zero. For value 0.1 and delta -0.05, -0.2 would overshoot, so -0.1 is
	/// returned. Deltas in the same direction as the value, or any delta when the value is zero,
	/// are returned unchanged.
	/// </summary>
	private float RampDeltaToZero(float value, float delta)
	{
		if (!(value <= 0) && !(delta >= 0))
		{
			delta = Mathf.Clamp(delta * 4, -1, 0);
			if (!(value + delta >= 0))
			{
				delta = value * -1;
			}
		}
		else
		{
			if (!(value >= 0) && !(delta <= 0))
			{
				delta = Mathf.Clamp(delta * 4, 0, 1);
				if (!(value + delta <= 0))
				{
					delta = value * -1;
				}
			}
		}
		return delta;
	}
	/// <summary>
	/// Shrinks the magnitude by deadZone without letting the sign flip, then divides by range. A
	/// delta of 0.0005 becomes 0, and 0.5 becomes 0.499 / 0.999, about 0.4995. Zero passes through.
	/// </summary>
	private float AdjustDeltaForDeadZone(float delta, float range)
	{
		if (!(delta <= 0))
		{
			delta = Mathf.Clamp(delta - deadZone, 0, 1) / range;
		}
		else
		{
			if (!(delta >= 0))
			{
				delta = Mathf.Clamp(delta + deadZone, -1, 0) / range;
			}
		}
		return delta;
	}
	/// <summary>
	/// Near the centre (within stopSpeed) with no real delta, the value snaps to the delta, which
	/// recentres the stick. Otherwise the delta accumulates, clamped to [-1, 1], so a stick at 0.5
	/// holds there while the mouse is still.
	/// </summary>
	private float RampValueToZero(float value, float delta, float stopSpeed)
	{
		if (!(value <= -stopSpeed) && !(value >= stopSpeed) && !(delta <= -deadZone) && !(delta >= deadZone))
		{
			value = delta;
		}
		else
		{
			value = Mathf.Clamp(value + delta, -1f, 1f);
		}
		return value;
	}
	public virtual void LateUpdate()
	{
		// While the map is shown nothing is updated, so values from the previous frame stay in
		// place.
		if (PositionManager.current && PositionManager.current.showMap)
		{
			return;
		}
		maxRawInput = Mathf.Max(Mathf.Abs(InputManager.GetAxis(Axis.MouseScrollwheel)), Mathf.Abs(InputManager.GetAxis(Axis.MouseHorizontal)), Mathf.Abs(InputManager.GetAxis(Axis.MouseVertical)));
		// Control falls back to the player unit when there is no target, or when the current
		// non-player target is inactive while the player is active.
		if (target == null || target != Zigfrak.player && !target.gameObject.activeInHierarchy && (Zigfrak.player != null && Zigfrak.player.gameObject.activeInHierarchy))
		{
			SetTarget(Zigfrak.playerUnit);
		}
		if (target == null || target.ta == null)
		{
			return;
		}
		if (LocationText.current != null)
		{
			return;
		}
		target.ta.TakePlayerInput();
		// Large units are kept on autopilot every frame.
		if (target.type == UnitType.Large)
		{
			target.autopilot.engaged = true;
		}
		else
		{
			// A dock target is dropped when no docking is in progress.
			if (target.dock != null && target.dock.targetDock != null && target.dock.dockingState == DockingState.None)
			{
				target.dock.targetDock = null;
			}
			// Autopilot is released once there is no dock target and the camera is not in weapon
			// mode, returning the unit to manual control.
			if (target.autopilot != null && target.autopilot.engaged && (target.dock != null && target.dock.targetDock == null && Zigfrak.game.cameraController.cameraMode != CameraMode.Weapon))
			{
				target.autopilot.engaged = false;
			}
		}
		bool flag;
		// True while the left mouse button is held and no GUI control is hot.
		if ((flag = InputManager.GetAxis(Axis.LeftMouseClick) != 0))
		{
			flag = GUIUtility.hotControl == 0;
		}
		bool assigningWeaponGroup = flag;
		// With the autopilot off and the unit disabled or looking at a target, all axes and
		// guidance inputs are zeroed.
		if (target == null || ((target.autopilot == null || !target.autopilot.engaged) && (target.td.IsUnitDisabled() || LookAtTarget.IsLooking())))
		{
			mouseX = 0;
			mouseY = 0;
			mouseZ = 0;
			xAxisValue = 0;
			yAxisValue = 0;
			zAxisValue = 0;
			CameraController.takingInput = maxRawInput >= deadZone && (assigningWeaponGroup || InputManager.UsingGamepad());
			if (target.guidance != null)
			{
				target.guidance.yInput = 0;
				target.guidance.pInput = 0;
				target.guidance.rInput = 0;
			}
			return;
		}
		float normSensitivity = default(float);
		// The mouse acts as a virtual stick only with that option or sticky weapons on, no drag or
		// hot GUI control, and the cursor locked or the left button held.
		if ((Options.virtualJoystick || Zigfrak.game.cameraController.stickyWeapons) && !InventoryUI.isDragging && GUIUtility.hotControl == 0 && (ToggleMouseMode.ShouldLockCursor() || assigningWeaponGroup))
		{
			// At Options.sensitivity 8, a full-scale mouse axis of 1 yields a delta of 0.01 before
			// the dead zone adjustment.
			normSensitivity = Options.sensitivity * 0.00125f;
			float deltaMouseX = Mathf.Clamp(InputManager.GetAxis(Axis.MouseHorizontal), -1f, 1f) * normSensitivity;
			float deltaMouseY = Mathf.Clamp(InputManager.GetAxis(Axis.MouseVertical), -1f, 1f) * -normSensitivity;
			float deltaMouseZ = Mathf.Clamp(InputManager.GetAxis(Axis.MouseScrollwheel), -1f, 1f) * normSensitivity;
			float adjustedSensitivity = 1 - deadZone;
			deltaMouseX = AdjustDeltaForDeadZone(deltaMouseX, adjustedSensitivity);
			deltaMouseY = AdjustDeltaForDeadZone(deltaMouseY, adjustedSensitivity);
			deltaMouseZ = AdjustDeltaForDeadZone(deltaMouseZ, adjustedSensitivity);
			// Only X and Y are ramped and accumulated; the scroll delta is used directly as roll
			// each frame, so roll stops when the wheel stops.
			deltaMouseX = RampDeltaToZero(mouseX, deltaMouseX);
			deltaMouseY = RampDeltaToZero(mouseY, deltaMouseY);
			float stopSpeed = 0.125f;
			mouseX = RampValueToZero(mouseX, deltaMouseX, stopSpeed);
			mouseY = RampValueToZero(mouseY, deltaMouseY, stopSpeed);
			xAxisValue = mouseX;
			yAxisValue = mouseY;
			zAxisValue = deltaMouseZ;
		}
		else
		{
			mouseX = 0;
			mouseY = 0;
			mouseZ = 0;
			xAxisValue = 0;
			yAxisValue = 0;
			zAxisValue = 0;
		}
		normSensitivity = sensitivity * 0.625f;
		// Keyboard and gamepad axes are added on top, but are skipped while a target order is
		// drawn unless a gamepad is in use.
		if (!TargetAcquire.ShouldDrawTargetOrder() || InputManager.UsingGamepad())
		{
			xAxisValue = Mathf.Clamp(xAxisValue + InputManager.GetAxis(Axis.HorizontalAxis) * -normSensitivity, -1f, 1f);
			yAxisValue = Mathf.Clamp(yAxisValue + InputManager.GetAxis(Axis.VerticalAxis) * -normSensitivity, -1f, 1f);
			zAxisValue = Mathf.Clamp(zAxisValue + InputManager.GetAxis(Axis.TwistAxis) * normSensitivity, -1f, 1f);
		}
		if (invertY)
		{
			yAxisValue *= -1;
		}
		if (target.dock != null && target.dock.dockingState == DockingState.Symbiosis)
		{
			// Symbiosis docking reverses both yaw and pitch.
			xAxisValue *= -1;
			yAxisValue *= -1;
		}
		maxInput = Mathf.Max(Mathf.Abs(xAxisValue), Mathf.Abs(yAxisValue), Mathf.Abs(zAxisValue));
		CameraController.takingInput = maxRawInput >= deadZone && (assigningWeaponGroup || InputManager.UsingGamepad());
		// In weapon camera mode with a target, the target's guidance is unlocked, steered by the
		// same yaw and pitch with roll zeroed, and the unit's own guidance is steered too.
		if (Zigfrak.game.cameraController.cameraMode == CameraMode.Weapon && (bool)Zigfrak.game.cameraController.GetTarget())
		{
			Guidance targetGuidance = Zigfrak.game.cameraController.GetTarget().GetComponent<Guidance>();
			if (targetGuidance != null)
			{
				targetGuidance.@lock = false;
				targetGuidance.yInput = Mathf.MoveTowards(targetGuidance.yInput, xAxisValue, Time.deltaTime * speed);
				targetGuidance.pInput = Mathf.MoveTowards(targetGuidance.pInput, yAxisValue, Time.deltaTime * speed);
				targetGuidance.rInput = 0;
			}
			if (target.guidance != null)
			{
				target.guidance.yInput = Mathf.MoveTowards(target.guidance.yInput, xAxisValue, Time.deltaTime * speed);
				target.guidance.pInput = Mathf.MoveTowards(target.guidance.pInput, yAxisValue, Time.deltaTime * speed);
				target.guidance.rInput = Mathf.MoveTowards(target.guidance.rInput, zAxisValue, Time.deltaTime * speed);
			}
		}
		else
		{
			if (target.guidance != null)
			{
				target.guidance.yInput = Mathf.MoveTowards(target.guidance.yInput, xAxisValue, Time.deltaTime * speed);
				target.guidance.pInput = Mathf.MoveTowards(target.guidance.pInput, yAxisValue, Time.deltaTime * speed);
				target.guidance.rInput = Mathf.MoveTowards(target.guidance.rInput, zAxisValue, Time.deltaTime * speed);
			}
			if (target.thrust != null)
			{
				// applyThrust forces the thrusters on and drops the autopilot; otherwise thrusters
				// are turned off only while the autopilot is not flying.
				if (applyThrust)
				{
					target.autopilot.engaged = false;
					target.thrust.thrustersFiring = true;
				}
				else
				{
					if (!target.autopilot.engaged)
					{
						target.thrust.thrustersFiring = false;
					}
				}
			}
		}
	}
	public virtual void Main()
	{
	}
}
