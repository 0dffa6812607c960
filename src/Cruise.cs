/*
 * Toggles a statically shared cruise flag. While cruising, a zero-duration effect on the player
 * inventory shows the mode and names the bound keys for disengaging; disengaging removes and
 * recycles it. Update watches the forward-thrust key: releasing it while cruising disengages, and
 * with the thrustEngagesCruise option two quick taps while not cruising engage cruise.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Cruise : MonoBehaviour {
	Item item;
	float lastPressTime;
	ControlTarget ctrl;
	Item effect;
	float holdTimer;
	public float holdTime;
	
	public Cruise () {
		holdTime = 0.25f;
	}
	
	[System.NonSerialized]
	public static bool cruising = true;
	[System.NonSerialized]
	private static string effectName = "Thruster Cruise Mode";
	
	public virtual void Awake () {
		item = GetComponent<Item>();
		// Setting the flag true first makes the following OnKeypress disengage, so each instance
		// starts with cruise off.
		cruising = true;
		OnKeypress();
	}

	int successiveTouches;
	float touchTime;
	
	public virtual void OnKeypress () {
		// Stops a second toggle in the same frame when more than one caller fires.
		if (Time.time == lastPressTime) return;
	
		if (cruising) {
			Disengage();
		}
		else {
			item.description = "Engage Cruise Mode.\n\nCruise mode is currently off.";
			cruising = true;
			// A new effect is made only if the cached one is missing, inactive, or no longer
			// carries the cruise effect name.
			if (Zigfrak.game && Zigfrak.playerInventory) if (!effect || !effect.gameObject.activeInHierarchy || effect.name != Cruise.effectName) {
				List<string> commands = new List<string>();
				string description = null;
				if (InputManager.commandKeys.ContainsKey(name) && InputManager.commandKeys[name] != KeyCode.None) commands.Add("«" + InputManager.commandKeys[name].ToString() + "»");
				if (InputManager.altCommandKeys.ContainsKey(name) && InputManager.altCommandKeys[name] != KeyCode.None) commands.Add("«" + InputManager.altCommandKeys[name].ToString() + "»");
				if (commands.Count > 0) description = "Press " + string.Join(" or ", commands.ToArray()) + " or thrust manually to disengage.";
				effect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, 0, Cruise.effectName);
				if (effect != null) {
					effect.isDebuff = false;
					effect.image = item.image;
					effect.description = description;
				}
			}
		}
		
		lastPressTime = Time.time;
	}
	
	public virtual void Disengage () {
		item.description = "Disengage Cruise Mode.\n\nCruise mode is currently on.";
		cruising = false;
		if (effect) {
			if (Zigfrak.playerInventory) Zigfrak.playerInventory.effects.Remove(effect);
			effect.Recycle();
			effect = null;
		}	
	}
	
	public virtual void Update () {
		KeyCode key = KeyCode.None;
		
		if (InputManager.keys.ContainsKey(Axis.ForwardVector)) key = InputManager.keys[Axis.ForwardVector];
		
		if (Options.thrustEngagesCruise) {
			// A release counts as a tap only if the key was held under holdTime (0.25 s by
			// default); taps reset once 0.5 s pass after the last hold, so two quick taps engage
			// cruise.
			if (!cruising && holdTimer < holdTime && Input.GetKeyUp(key)) {
				holdTimer = 0;
				successiveTouches++;
				
				if (successiveTouches == 2) {
					OnKeypress();
					successiveTouches = 0;
				}
				
				return;
			}
			
			if (Input.GetKey(key)) {
				holdTimer += Time.deltaTime;
				touchTime = Time.time + 0.5f;
			}
			else holdTimer = 0;
			
			if (Time.time > touchTime) successiveTouches = 0;
		}

		// The else binds to the inner if, so the reverse key is checked only while cruising and
		// the forward key was not released this frame.
		if (cruising) if (Input.GetKeyUp(key)) OnKeypress();
		else if (InputManager.negKeys.ContainsKey(Axis.ForwardVector)) {
			key = InputManager.negKeys[Axis.ForwardVector];
			if (Input.GetKeyDown(key)) OnKeypress();
		}
	}
}
