/*
 * Draws the player's heads-up overlay: markers and nameplates over units, pickups and
 * interactables, curved stat bars, arrows toward off-screen objects, the interaction prompt, the
 * target list and the virtual joystick. Each LateUpdate follows the player delegate, updates the
 * mission-area marker, then ComputeOverlays clears the static overlayInfo dictionary and refills
 * it through ComputeOverlay, one entry per object. The same pass chooses lowestCenterTarget, the
 * object nearest the crosshair on screen, and rangefinderTarget, the tracked interactable to point
 * at, and publishes them and the crosshair position in public static fields. OnGUI runs after
 * LateUpdate in the frame and only reads that cache: DrawNameplates calls DrawOverlay per entry,
 * which uses DrawOffscreen, DrawStats and DrawCurvedBar. A coroutine rebuilds the target list and
 * its colour eight times a second for DrawTargetOrder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TargetAcquireUI : MonoBehaviour {
	/// <summary>
	/// The TargetAcquire whose view is drawn; Awake takes it from this GameObject, but LateUpdate
	/// replaces it each frame with the player delegate's, or null when there is none.
	/// </summary>
	private TargetAcquire ta;
	/// <summary>
	/// Damage component of the unit found in Awake; set only there and used for the crosshair
	/// stats, the disabled check and the in-combat test for resource arrows.
	/// </summary>
	private TakeDamage td;
	/// <summary>
	/// KillCount of the unit found in Awake; DrawStats reads experience and xpForLevel from it.
	/// </summary>
	private KillCount kc;
	
	/// <summary>
	/// These strings are labels and GUIStyle names; the style names are looked up in GUI.skin,
	/// which OnGUI sets to TargetAcquire.mySkin before drawing.
	/// </summary>
	static string healthLabel = "HP";
	static string shieldLabel = "SH";
	static string levelLabel = "L";
	static string targetString = "Target";
	static string barStyleName = "Pill";
	static string civilianStyleName = "Civilian";
	static string distanceStyleName = "Distance";
	static string scoreStyleName = "Score";
	static string markerStyleName = "Marker";
	static string lockStyleName = "Lock";
	static string timerStyleName = "Timer";
	static string disabledUnitLabel = "Disabled";
	static string dockedUnitLabel = "Docked";
	
	/// <summary>
	/// Static cache of per-object draw data keyed by transform, cleared and rebuilt in each
	/// LateUpdate and read during OnGUI. Entries are written back with the indexer after each
	/// change.
	/// </summary>
	static Dictionary<Transform, OverlayInfo> overlayInfo = new Dictionary<Transform, OverlayInfo> ();
	/// <summary>
	/// Transforms shown in the target list, rebuilt by _SlowUpdate; null until the coroutine first
	/// runs, which DrawTargetOrder checks.
	/// </summary>
	[System.NonSerialized]
	static List<Transform> targetOrder;
	/// <summary>
	/// Text colour for target list entries: green, or red when the first listed unit's faction is
	/// Hated by the player.
	/// </summary>
	[System.NonSerialized]
	static Color listColor;
	/// <summary>
	/// Last mouse position, compared each frame so keyboard navigation of the target list can
	/// ignore hover until the mouse actually moves.
	/// </summary>
	Vector3 prevMousePos;
	bool ignoreMouse;
	
	/// <summary>
	/// Copy of ta.targetIndex taken in DrawTargetOrder; the visible window of the list is centred
	/// on it.
	/// </summary>
	int index;
	
	/// <summary>
	/// Half-transparent black used for drop-shadow text passes and the background of curved bars.
	/// </summary>
	Color shadowColor = Color.black * 0.5f;
	/// <summary>
	/// Base alpha for stat bars drawn on nameplates.
	/// </summary>
	float defaultAlpha = 0.875f;
	
	/// <summary>
	/// Set by ComputeOverlays: false while the map is shown or time is paused (timeScale 0), which
	/// also skips nameplates and the target list in OnGUI.
	/// </summary>
	bool showPlates;
	
	/// <summary>
	/// Ring buffer of the last four crosshair points; LateUpdate writes one slot per frame and
	/// averages them to smooth screenCenter.
	/// </summary>
	static Vector2[] screenCenters = new Vector2[] {
		Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero
	};
	
 	/// <summary>
 	/// Crosshair centre in GUI coordinates with y growing downward. Perspective cameras use the
 	/// four-frame average; orthographic cameras use the mouse position with y flipped.
 	/// </summary>
 	[System.NonSerialized]
	public static Vector2 screenCenter;
 	/// <summary>
 	/// Point halfway between screenCenter and the middle of the GUI area, or the middle itself in
 	/// tactical mode or when the crosshair is behind the camera; off-screen arrows rotate around
 	/// it.
 	/// </summary>
 	[System.NonSerialized]
	public static Vector2 screenCenterish;
	/// <summary>
	/// True when the crosshair projects in front of the camera, or always for an orthographic
	/// camera; crosshair selection needs it.
	/// </summary>
	[System.NonSerialized]
	public static bool xhairsOnScreen = true;
	/// <summary>
	/// Smoothed world distance along the camera target's forward axis at which the crosshair point
	/// sits, eased toward lowestCenterWorldDist.
	/// </summary>
	[System.NonSerialized]
	public static float xhairDistance = 100000;
	
	/// <summary>
	/// Fades 0 to 1 at one unit per second once four seconds pass with no combat action, and back
	/// to 0 otherwise; 0 means in combat. Common pickups and non-combat-target plates are scaled by
	/// it.
	/// </summary>
	float combatAlpha;
	
	/// <summary>
	/// Screen radius in GUI units within which plates stay visible; _SlowUpdate resets it to 320 /
	/// guiScale.
	/// </summary>
	float centerRadius = 320;
	/// <summary>
	/// Screen distance in GUI units inside which an object can become the crosshair choice; the
	/// current choice gets 1.5 times this, so it is not lost to a slightly closer rival.
	/// </summary>
	[System.NonSerialized]
	public static float snapRadius = 200;
	[System.NonSerialized]
	public static float snapStrength = 4;
	
	/// <summary>
	/// Scratch values written by DrawOffscreen and read by DrawOverlay in the same call.
	/// edgeGradient -1 means the object is not near a screen edge; otherwise 0 at the edge rising
	/// to 1 at the edge margin.
	/// </summary>
	bool onEdge;
	float edgeGradient = -1;
	/// <summary>
	/// Consumed once by LateUpdate: it shows a warning when no drill item is equipped and clears
	/// the flag.
	/// </summary>
	[System.NonSerialized]
	public static bool clickedMiningTarget;
	
	/// <summary>
	/// Object names equal to the long form are shown with the short form in labels.
	/// </summary>
	[System.NonSerialized]
	public static string longObjectiveName = "Objective (Destroy on Handin)";
	[System.NonSerialized]
	public static string shortObjectiveName = "Objective";
	
	/// <summary>
	/// Tracked interactable the overlay points at: the nearest one found this frame, or the
	/// crosshair object when it is tracked. Reset to null at the start of each LateUpdate.
	/// </summary>
	[System.NonSerialized]
	public static Transform rangefinderTarget;
	[System.NonSerialized]
	public static OverlayInfo rangefinderInfo;
	/// <summary>
	/// World distance of rangefinderTarget, used to keep the nearest tracked object during
	/// ComputeOverlays.
	/// </summary>
	float rangefinderDist;
	/// <summary>
	/// Screen distance from the crosshair to lowestCenterTarget; -1 means nothing has been chosen
	/// this frame.
	/// </summary>
	[System.NonSerialized]
	public static float lowestCenterDist;
	/// <summary>
	/// World distance of the crosshair choice; starts each frame at 25000, so with nothing chosen
	/// the crosshair eases out to that distance.
	/// </summary>
	[System.NonSerialized]
	public static float lowestCenterWorldDist;
	[System.NonSerialized]
	public static Transform lowestCenterTarget;
	[System.NonSerialized]
	public static ObjectType lowestCenterKind;
	[System.NonSerialized]
	public static Interactable lowestCenterInteract;
	[System.NonSerialized]
	public static OverlayInfo lowestCenterInfo;
	/// <summary>
	/// World point of the crosshair: a mouse ray point for an orthographic camera, else
	/// xhairDistance along the camera target's forward axis.
	/// </summary>
	[System.NonSerialized]
	public static Vector3 xhairPosition;
	
	/// <summary>
	/// Changes only the alpha of GUI.color, so callers set a colour first and then scale it; many
	/// calls multiply the current alpha, so repeated calls compound.
	/// </summary>
	static void SetGUIAlpha (float alpha) {
		Color c = GUI.color;
		c.a = alpha;
		GUI.color = c;
	}
	
	/// <summary>
	/// Needs a TargetAcquire on the same GameObject whose GetCombatUnit returns a unit, or the td
	/// and kc lookups fail.
	/// </summary>
	public virtual void Awake () {
		ta = GetComponent<TargetAcquire> ();
		CombatUnit u = ta.GetCombatUnit ();
		td = u.td;
		kc = u.kc;
		// Placeholder centre until LateUpdate computes the real crosshair position.
		screenCenter = new Vector2 (Zigfrak.guiWidth * 0.5f, Zigfrak.guiHeight * 0.5f);
	}
	
	/// <summary>
	/// Each early return hides the whole overlay: map open, capture screen, not the player, GUI
	/// hidden, location text showing, or no skin loaded.
	/// </summary>
	public virtual void OnGUI () {
		if (PositionManager.current && PositionManager.current.showMap)
			return;
		if (InventoryUI.captureShip)
			return;
		if (ta == null || !ta.IsPlayer ())
			return;
		if (Zigfrak.hideGUI)
			return;
		if (LocationText.current)
			return;
		if (!TargetAcquire.mySkin)
			return;
		// All rectangles here are in Zigfrak.guiWidth by guiHeight units; screen-space values are
		// divided by Zigfrak.guiScale to match.
		Zigfrak.UpdateGUIMatrix ();
		GUI.skin = TargetAcquire.mySkin;
		
		// Overlays draw only on Repaint. The compass dictionaries are cleared first so
		// AddCompassMarker refills them from the markers drawn in this frame.
		if (Event.current.type == EventType.Repaint) {
			ZigCompass.colors.Clear ();
			ZigCompass.hPositions.Clear ();
			ZigCompass.vPositions.Clear ();
			if (showPlates)
				DrawNameplates ();
			GUI.contentColor = Color.white;
			
			if (!Zigfrak.game.mainCamera.orthographic)
				DrawPlayerWindow ();
			
			// The cockpit mask fades as fpsDistanceGradient rises and is skipped entirely at 1 or
			// when the player is disabled.
			if (CameraController.fpsDistanceGradient != 1 && !Zigfrak.playerDelegate.td.IsUnitDisabled ()) {
				if (Zigfrak.game.cameraController.cameraMode == CameraMode.Player || Zigfrak.game.cameraController.cameraMode == CameraMode.Weapon || Zigfrak.game.cameraController.cameraMode == CameraMode.Tactical) {
					int x = (int)screenCenter.x;
					int y = (int)screenCenter.y;
					if (Zigfrak.game.mainCamera.orthographic) {
						x = (int)(Zigfrak.guiWidth * 0.5f);
						y = (int)(Zigfrak.guiHeight * 0.5f);
					}
					// Example: gradient 0.5 gives SmoothStep 0.5, grow 0.25, a mask 1.583 times
					// the GUI size and alpha 0.5; at gradient 0 the mask is 1.333 times the GUI
					// size at full alpha.
					float grow = Mathf.SmoothStep (0, 1, CameraController.fpsDistanceGradient) * 0.5f;
					int maskWidth = (int)(Zigfrak.guiWidth * (1.333f + grow));
					int maskHeight = (int)(Zigfrak.guiHeight * (1.333f + grow));
					float gr = 1 - Mathf.SmoothStep (0, 1, CameraController.fpsDistanceGradient);
					SetGUIAlpha (gr);
					// One texture covers four corners: negative widths and heights mirror it
					// horizontally and vertically around the centre.
					GUI.DrawTexture (new Rect (x - maskWidth * 0.5f, y - maskHeight * 0.5f, maskWidth * 0.5f, maskHeight * 0.25f), Zigfrak.game.fpsMaskTexture);
					GUI.DrawTexture (new Rect (x + maskWidth * 0.5f, y - maskHeight * 0.5f, maskWidth * -0.5f, maskHeight * 0.25f), Zigfrak.game.fpsMaskTexture);
					GUI.DrawTexture (new Rect (x - maskWidth * 0.5f, y + maskHeight * 0.5f, maskWidth * 0.5f, maskHeight * -0.25f), Zigfrak.game.fpsMaskTexture);
					GUI.DrawTexture (new Rect (x + maskWidth * 0.5f, y + maskHeight * 0.5f, maskWidth * -0.5f, maskHeight * -0.25f), Zigfrak.game.fpsMaskTexture);
				}
			}
			
			// Side bars span 5% of the width and 62.5% of the height above and below the
			// crosshair's y, mirrored at both edges in the grid colour.
			int alertWidth = (int)(Zigfrak.guiWidth * 0.05f);
			int alertHeight = (int)(Zigfrak.guiHeight * 0.625f);
			GUI.color = PositionManager.gridColor;
			SetGUIAlpha (0.75f);
			GUI.DrawTexture (new Rect (0, screenCenter.y - alertHeight, alertWidth, alertHeight), Zigfrak.game.fpsAlertTexture);
			GUI.DrawTexture (new Rect (0, screenCenter.y + alertHeight, alertWidth, -alertHeight), Zigfrak.game.fpsAlertTexture);
			GUI.DrawTexture (new Rect (Zigfrak.guiWidth, screenCenter.y - alertHeight, -alertWidth, alertHeight), Zigfrak.game.fpsAlertTexture);
			GUI.DrawTexture (new Rect (Zigfrak.guiWidth, screenCenter.y + alertHeight, -alertWidth, -alertHeight), Zigfrak.game.fpsAlertTexture);
			GUI.color = Color.white;
		}
		// The target list and joystick run for every event type, not only Repaint; the list uses
		// buttons, which need input events to respond to clicks.
		if (showPlates)
			DrawTargetOrder ();
		if (Options.virtualJoystick || Zigfrak.game.cameraController.stickyWeapons)
			DrawJoystick ();
		DrawInteractPrompt ();
		GUI.depth = 100;
	}
	
	/// <summary>
	/// Items with no explicit action get a verb from their type (Read, Open or Use); otherwise the
	/// action's enum name is shown.
	/// </summary>
	static string UseVerb (Item useItem) {
		if (useItem.defaultUseAction == DefaultUseAction.None || useItem.defaultUseAction == DefaultUseAction.Ignore) {
			switch (useItem.type) {
			case ItemType.Document:
				return "Read";
			case ItemType.Container:
				return "Open";
			default:
				return "Use";
			}
		}
		return useItem.defaultUseAction.ToString ();
	}
	
	/// <summary>
	/// Draws the prompt twice with identical layout: a black shadow pass 1 unit right and down,
	/// then a coloured pass. Both passes must stay in step or the text will not line up.
	/// </summary>
	public virtual void DrawInteractPrompt () {
		Interact prompt = Interact.current;
		if (prompt == null || prompt.Alpha () == 0)
			return;
		// Nothing is drawn unless the prompt is visible, has a key, and the context has its
		// subject: an interactable, a target or a default use item.
		if (Interact.context == InteractContext.None || prompt.item.key == KeyCode.None)
			return;
		if (Interact.context == InteractContext.Interact && lowestCenterInteract == null)
			return;
		if (Interact.context == InteractContext.Target && lowestCenterTarget == null)
			return;
		Item useItem = InventoryUI.DefaultUseItem ();
		if (Interact.context == InteractContext.Use && useItem == null)
			return;
		
		GUILayout.BeginArea (new Rect (screenCenter.x - 299, screenCenter.y - 98, 600, 60));
		GUILayout.BeginHorizontal ();
		GUILayout.FlexibleSpace ();
		GUI.color = Color.black;
		SetGUIAlpha (prompt.Alpha ());
		string keyLabel;
		// Shows the gamepad key only when a gamepad is in use and the prompt item allows it, so
		// the label matches the active device.
		if (InputManager.UsingGamepad () && prompt.item.usePadKey)
			keyLabel = "«" + prompt.item.padKey + "» ";
		else
			keyLabel = "«" + prompt.item.key + "» ";
		GUILayout.Label (keyLabel);
		switch (Interact.context) {
		case InteractContext.Interact:
			if (lowestCenterInteract != null)
				GUILayout.Label (lowestCenterInteract.verb);
			else
				GUILayout.Label ("Interact");
			break;
		case InteractContext.Dock:
			GUILayout.Label (Interact.dockingAction.ToString ());
			if (Zigfrak.playerDelegate.ta.target != null && Interact.dockingAction != DockingAction.Undock) {
				GUILayout.Label ("with");
				GUILayout.Label (Zigfrak.playerDelegate.ta.target.name);
			}
			break;
		case InteractContext.Target:
			GUILayout.Label (Interact.context.ToString ());
			if (lowestCenterTarget != null)
				GUILayout.Label (lowestCenterTarget.name);
			break;
		case InteractContext.Use:
			GUILayout.Label (UseVerb (useItem));
			GUILayout.Label (useItem.name);
			break;
		default:
			GUILayout.Label (Interact.context.ToString ());
			break;
		}
		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal ();
		
		// Filled only for Accept with a cancel prompt present; the coloured pass below reuses it.
		string declineLabel = string.Empty;
		if (Interact.context == InteractContext.Accept && Cancel.current != null) {
			if (InputManager.UsingGamepad () && Cancel.current.item.usePadKey)
				declineLabel = "«" + Cancel.current.item.padKey + "» ";
			else
				declineLabel = "«" + Cancel.current.item.key + "» ";
			GUILayout.BeginHorizontal ();
			GUILayout.FlexibleSpace ();
			GUILayout.Label (declineLabel);
			GUILayout.Label ("Decline");
			GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
		}
		GUILayout.EndArea ();
		
		// Second, coloured pass at the base position; the shadow above was offset by one unit.
		GUILayout.BeginArea (new Rect (screenCenter.x - 300, screenCenter.y - 99, 600, 60));
		GUILayout.BeginHorizontal ();
		GUILayout.FlexibleSpace ();
		GUI.color = Color.white;
		SetGUIAlpha (prompt.Alpha ());
		GUILayout.Label (keyLabel);
		// Accept prompts use green for the action text; every other context uses yellow.
		GUI.color = Interact.context != InteractContext.Accept ? Zigfrak.game.yellow : Zigfrak.game.green;
		SetGUIAlpha (prompt.Alpha ());
		switch (Interact.context) {
		case InteractContext.Interact:
			if (lowestCenterInteract != null)
				GUILayout.Label (lowestCenterInteract.verb);
			else
				GUILayout.Label ("Interact");
			break;
		case InteractContext.Dock:
			GUILayout.Label (Interact.dockingAction.ToString ());
			// The docking partner's name is added unless undocking, which needs no partner.
			if (Zigfrak.playerDelegate.ta.target != null && Interact.dockingAction != DockingAction.Undock) {
				GUI.color = Color.white;
				SetGUIAlpha (prompt.Alpha ());
				GUILayout.Label ("with");
				GUI.color = Color.yellow;
				SetGUIAlpha (prompt.Alpha ());
				GUILayout.Label (Zigfrak.playerDelegate.ta.target.name);
			}
			break;
		case InteractContext.Target:
			GUILayout.Label (Interact.context.ToString ());
			if (lowestCenterTarget != null) {
				GUI.color = Color.white;
				SetGUIAlpha (prompt.Alpha ());
				GUILayout.Label (lowestCenterTarget.name);
			}
			break;
		case InteractContext.Use:
			GUILayout.Label (UseVerb (useItem));
			GUILayout.Label (useItem.name);
			break;
		default:
			GUILayout.Label (Interact.context.ToString ());
			break;
		}
		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal ();
		
		if (Interact.context == InteractContext.Accept && Cancel.current != null) {
			GUILayout.BeginHorizontal ();
			GUILayout.FlexibleSpace ();
			GUI.color = Color.white;
			SetGUIAlpha (prompt.Alpha ());
			GUILayout.Label (declineLabel);
			GUI.color = Zigfrak.game.red;
			SetGUIAlpha (prompt.Alpha ());
			GUILayout.Label ("Decline");
			GUI.color = Color.white;
			GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
		}
		GUILayout.EndArea ();
		GUI.color = Color.white;
	}
	
	/// <summary>
	/// Shows the player's own bars around the crosshair, 96 units tall, when plates are visible and
	/// both the option and ta.ShouldShowStats allow it.
	/// </summary>
	public virtual void DrawPlayerWindow () {
		if (showPlates) {
			if (Options.showStatsWithXHairs && ta.ShouldShowStats ()) {
				int x = (int)screenCenter.x;
				int y = (int)screenCenter.y;
				int length = 96;
				int halfLength = (int)(length * 0.5f);
				DrawStats (td, x, y, length, halfLength, TargetBox.alpha * ta.StatsAlpha ());
			}
		}
	}
	
	/// <summary>
	/// Stacks curved bars outward beside x: the player's own bars step left using left-facing
	/// textures, others' step right. Order is experience, health, armor, shield, overshield.
	/// Example for length 96: space is 14; a non-player health bar starts 21 right of x, armor at
	/// 35, shield at 49.
	/// </summary>
	public virtual void DrawStats (TakeDamage thisTD, int x, int y, int length, int halfLength, float alpha) {
		int space = (int)(length * 0.15f);
		// Pulse colours for low values: PingPong swings white to red and back every 2 seconds; the
		// shadow swings twice as fast.
		Color pulse = Color.Lerp (Color.white, Zigfrak.game.red, Mathf.PingPong (Time.time, 1));
		Color pulseShadow = Color.Lerp (shadowColor, Zigfrak.game.red * 0.75f, Mathf.PingPong (Time.time * 2, 1));
		bool isPlayer = thisTD == Zigfrak.playerTD;
		int xOffset = (int)(!isPlayer ? length * 0.225f : length * 0.725f);
		Texture2D[] healthTex = !isPlayer ? Zigfrak.game.rightHealthTexture : Zigfrak.game.leftHealthTexture;
		Texture2D[] shieldTex = !isPlayer ? Zigfrak.game.rightShieldTexture : Zigfrak.game.leftShieldTexture;
		int barPos;
		
		bool showXP = false;
		// The level comes from the player's KillCount regardless of which unit is drawn; it only
		// matters for the player's own bar.
		int level = Zigfrak.playerKC.GetMetric (Metric.Level);
		float xpTime = 0;
		if (isPlayer && level < KillCount.levelCap && Options.showXPWithStats) {
			xpTime = Zigfrak.playerKC.LastUpdate (Metric.Experience);
			// The experience bar shows for 8 seconds after the last experience change. Example:
			// change at t=100 gives xpAlpha 0.5 at t=107.5 and hides at t=108.
			if (xpTime != 0 && xpTime + 8 > Time.time)
				showXP = true;
		}
		Color prevColor = GUI.color;
		
		// When shown, the experience bar takes the innermost slot and pushes the other bars out by
		// space + 2.
		if (showXP) {
			float xpAlpha = Mathf.Clamp (xpTime + 8 - Time.time, 0, 1);
			int xp = kc.GetMetric (Metric.Experience);
			// Fraction of the level gained; the level and percentage text are drawn as a shadow 1
			// unit offset, then in white.
			float xpAmt = xp * 1.0f / kc.xpForLevel;
			DrawCurvedBar (xpAmt, shadowColor, (Zigfrak.game.magenta + Zigfrak.game.blue) * 0.5f, Zigfrak.game.indigo, (Zigfrak.game.magenta + Color.white) * 0.5f, x - xOffset, y - halfLength, halfLength, length, healthTex, alpha * xpAlpha);
			GUI.color = shadowColor;
			SetGUIAlpha (GUI.color.a * xpAlpha);
			GUI.Label (new Rect (x - 39, y - halfLength - 7, 80, 20), levelLabel + level, civilianStyleName);
			GUI.Label (new Rect (x - 39, y + halfLength - 5, 80, 20), Mathf.Floor (xpAmt * 100) + "%", civilianStyleName);
			GUI.color = Color.white;
			SetGUIAlpha (xpAlpha * 0.75f);
			GUI.Label (new Rect (x - 40, y - halfLength - 8, 80, 20), levelLabel + level, civilianStyleName);
			GUI.Label (new Rect (x - 40, y + halfLength - 6, 80, 20), Mathf.Floor (xpAmt * 100) + "%", civilianStyleName);
			GUI.color = prevColor;
			xOffset += (space + 2);
		}
		
		// Health below 25%, or a disabled unit, switches to the pulsing colours; otherwise the bar
		// blends red, yellow, green by amount.
		float health = thisTD.health / thisTD.maxHealth;
		barPos = !isPlayer ? x + xOffset : x - xOffset;
		if (thisTD.IsUnitDisabled () || health < 0.25f)
			DrawCurvedBar (health, pulseShadow, pulse, pulse, pulse, barPos, y - halfLength, halfLength, length, healthTex, alpha);
		else
			DrawCurvedBar (health, shadowColor, Zigfrak.game.red, Zigfrak.game.yellow, Zigfrak.game.green, barPos, y - halfLength, halfLength, length, healthTex, alpha);
		
		CombatUnit thisUnit = thisTD.GetCombatUnit ();
		Item armorItem = null;
		// An Armor item gets a bar between health and shield; an Overshield item is checked after
		// the shield so its bar sits outermost.
		if (thisUnit && thisUnit.armorPort && thisUnit.armorPort.item && thisUnit.armorPort.item.type == ItemType.Armor) {
			armorItem = thisUnit.armorPort.item;
			xOffset += space;
			barPos = !isPlayer ? x + xOffset : x - xOffset;
			DrawArmorBar (armorItem, barPos, y, length, halfLength, alpha, pulseShadow, pulse, healthTex);
		}
		
		// Units with zero max shield get no shield bar, which also avoids dividing by zero.
		if (thisTD.maxShield != 0) {
			xOffset += space;
			barPos = !isPlayer ? x + xOffset : x - xOffset;
			float shield = thisTD.shield / thisTD.maxShield;
			if (shield < 0.4f)
				DrawCurvedBar (shield, pulseShadow, pulse, pulse, pulse, barPos, y - halfLength, halfLength, length, shieldTex, alpha);
			else
				DrawCurvedBar (shield, shadowColor, Zigfrak.game.blue, (Zigfrak.game.blue + Zigfrak.game.cyan) * 0.5f, Zigfrak.game.cyan, barPos, y - halfLength, halfLength, length, shieldTex, alpha);
		}
		
		if (thisUnit && thisUnit.armorPort && thisUnit.armorPort.item && thisUnit.armorPort.item.type == ItemType.Overshield) {
			armorItem = thisUnit.armorPort.item;
			xOffset += space;
			barPos = !isPlayer ? x + xOffset : x - xOffset;
			DrawArmorBar (armorItem, barPos, y, length, halfLength, alpha, pulseShadow, pulse, shieldTex);
		}
	}
	
	/// <summary>
	/// The xOffset parameter is already the absolute bar x. The bar is tinted by the item's damage
	/// type, white when it has none, and pulses red below 25% durability.
	/// </summary>
	public virtual void DrawArmorBar (Item armorItem, int xOffset, int y, int length, int halfLength, float alpha, Color darkRed, Color brightRed, Texture2D[] barTex) {
		DamageType dmgType = armorItem.GetDamageType ();
		Color dmgColor;
		if (dmgType == DamageType.None)
			dmgColor = Color.white;
		else
			dmgColor = TakeDamage.DamageColor (dmgType);
		float durability = armorItem.durability / armorItem.maxDurability;
		if (durability < 0.25f)
			DrawCurvedBar (durability, darkRed, brightRed, brightRed, brightRed, xOffset, y - halfLength, halfLength, length, barTex, alpha);
		else
			DrawCurvedBar (durability, shadowColor, dmgColor, dmgColor, dmgColor, xOffset, y - halfLength, halfLength, length, barTex, alpha);
	}
	
	/// <summary>
	/// Starts the slow refresh loop; Unity stops coroutines when the object is disabled, so each
	/// enable starts one anew.
	/// </summary>
	public virtual void OnEnable () {
		StartCoroutine (SlowUpdate ());
	}
	
	/// <summary>
	/// Runs every 0.125 seconds of scaled time, so it pauses while timeScale is 0.
	/// </summary>
	IEnumerator SlowUpdate () {
		while (true) {
			yield return new WaitForSeconds (0.125f);
			_SlowUpdate ();
		}
	}
	
	/// <summary>
	/// Runs after all Update calls so positions are settled before the overlay cache is rebuilt for
	/// this frame's OnGUI.
	/// </summary>
	public virtual void LateUpdate () {
		if (Zigfrak.playerDelegate != null) {
			ta = Zigfrak.playerDelegate.ta;
		} else if (ta != null) {
			ta = null;
		}
		if (ta == null || !ta.IsPlayer ())
			return;
		
		// Cleared before ComputeOverlays so the nearest tracked interactable can be chosen fresh.
		rangefinderTarget = null;
		rangefinderDist = 0;
		
		// The mission-area marker is moved to the spawn origin every frame.
		Zigfrak.game.missionAreaInteract.transform.position = UniversalSpawnSettings.Origin ();
		
		// When a scenario exists, the player is outside its required area, and the origin lies
		// inside the required areas, the marker is shown and LeftMissionArea is thrown once on
		// activation.
		if (Mission.scenario != null && !Mission.scenario.InRequiredArea () && UniversalSpawnSettings.InRequiredArea (Mission.scenario.requireAreas)) {
			if (!Zigfrak.game.missionAreaInteract.gameObject.activeInHierarchy) {
				Zigfrak.Throw (ZigEvent.LeftMissionArea, Zigfrak.player.gameObject, null);
				Zigfrak.game.missionAreaInteract.gameObject.SetActive (true);
			}
		} else {
			if (Zigfrak.game.missionAreaInteract.gameObject.activeInHierarchy) {
				if (Mission.scenario) {
					Mission.scenario.IsComplete (Zigfrak.playerInventory);
				}
				// Checked again after IsComplete, so EnteredMissionArea fires only if the marker
				// is still active at that point.
				if (Zigfrak.game.missionAreaInteract.gameObject.activeInHierarchy) {
					Zigfrak.Throw (ZigEvent.EnteredMissionArea, Zigfrak.player.gameObject, null);
					Zigfrak.game.missionAreaInteract.gameObject.SetActive (false);
				}
			}
		}
		
		// If the crosshair is within 100 units of a tracked interactable that lost the rangefinder
		// to an out-of-range one, its entry is dropped and rebuilt; being lowestCenterTarget, it
		// can then claim the rangefinder and gets a fresh marker.
		ComputeOverlays ();
		if (rangefinderTarget != null && lowestCenterTarget != null && lowestCenterInteract != null) {
			if (rangefinderTarget != lowestCenterTarget && lowestCenterInteract.trackingDistance != 0 && lowestCenterDist < 100) {
				if (overlayInfo[rangefinderTarget].rangefinderBehavior == RangefinderBehavior.OutOfRange) {
					overlayInfo.Remove (lowestCenterTarget);
					ComputeOverlay (lowestCenterTarget, null, lowestCenterInteract, null);
				}
			}
		}
		
		// Exponential easing: at 60 fps the factor is about 0.1, so the crosshair closes a tenth
		// of the gap each frame.
		xhairDistance = Mathf.Lerp (xhairDistance, lowestCenterWorldDist, Time.deltaTime * 6);
		CameraController cc = Zigfrak.game.cameraController;
		// Orthographic cameras place the crosshair under the mouse; otherwise it sits ahead of the
		// camera's target, or the camera itself when there is no target.
		if (Zigfrak.game.mainCamera.orthographic) {
			xhairPosition = Zigfrak.game.mainCamera.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, Zigfrak.game.mainCamera.orthographicSize));
		} else {
			Transform xhairTarget = cc.GetTarget ();
			if (xhairTarget == null)
				xhairTarget = cc.transform;
			xhairPosition = xhairTarget.position + xhairTarget.forward * xhairDistance;
		}
		// Screen position in GUI units with y up; z is depth, negative when behind the camera.
		Vector3 xhairScreen = Zigfrak.game.mainCamera.WorldToScreenPoint (xhairPosition) / Zigfrak.guiScale;
		if (Zigfrak.game.mainCamera.orthographic) {
			screenCenter = new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		} else {
			Vector2 nextPoint = new Vector2 ();
			// The crosshair stays at the middle unless virtual joystick or sticky weapons are on
			// and the unit is working; then it follows the projected point with y flipped.
			if ((!Options.virtualJoystick && !Zigfrak.game.cameraController.stickyWeapons) || td.IsUnitDisabled ()) {
				nextPoint.x = Zigfrak.guiWidth * 0.5f;
				nextPoint.y = Zigfrak.guiHeight * 0.5f;
			} else {
				nextPoint.x = xhairScreen.x;
				nextPoint.y = Zigfrak.guiHeight - xhairScreen.y;
			}
			// Averaging four frames smooths movement. Example: a jump from x=500 to 600 reads 525,
			// 550, 575, then 600 over four frames.
			screenCenters[Time.frameCount % screenCenters.Length] = nextPoint;
			screenCenter = Vector2.zero;
			foreach (Vector2 v in screenCenters) {
				screenCenter += v;
			}
			screenCenter /= screenCenters.Length;
		}
		// Tactical mode or a crosshair behind the camera pins the arrow pivot to the middle of the
		// GUI area.
		if (Zigfrak.game.cameraController.cameraMode == CameraMode.Tactical || xhairScreen.z < 0) {
			screenCenterish = new Vector2 (Zigfrak.guiWidth * 0.5f, Zigfrak.guiHeight * 0.5f);
		} else {
			screenCenterish = (screenCenter + new Vector2 (Zigfrak.guiWidth * 0.5f, Zigfrak.guiHeight * 0.5f)) * 0.5f;
		}
		xhairsOnScreen = Zigfrak.game.mainCamera.orthographic || xhairScreen.z > 0;
		
		// Handled here so the warning sound and messages appear once per click.
		if (clickedMiningTarget) {
			if (Zigfrak.playerDelegate.drillPort.item == null) {
				Zigfrak.PlayClip (Zigfrak.game.errorSound);
				SubtitleConsole.Write ("Equip a mining laser first!", Zigfrak.game.yellow);
				StatusConsole.Write ("Equip a mining laser first!", Zigfrak.game.yellow);
			}
			clickedMiningTarget = false;
		}
		
		// Example: four seconds after the last combat action, combatAlpha climbs from 0 to 1 over
		// one second.
		if (Zigfrak.playerDelegate != null && (Time.time > Zigfrak.playerDelegate.td.LastCombatAction () + 4)) {
			if (combatAlpha != 1)
				combatAlpha = Mathf.Clamp01 (combatAlpha + Time.deltaTime);
		} else {
			if (combatAlpha != 0)
				combatAlpha = Mathf.Clamp01 (combatAlpha - Time.deltaTime);
		}
		
		// The remaining input handling applies only while the target list is shown.
		if (!TargetAcquire.ShouldDrawTargetOrder ())
			return;
		
		// Hover is ignored after keyboard navigation until the mouse moves.
		if (ignoreMouse && Input.mousePosition != prevMousePos)
			ignoreMouse = false;
		prevMousePos = Input.mousePosition;
		
		// Return closes the list by zeroing its timer; arrow keys cycle targets; Tab only suspends
		// hover.
		if (Input.GetKeyDown (KeyCode.Return)) {
			TargetAcquire.SetDrawTargetOrderTimer (0);
		} else if (Input.GetKeyDown (KeyCode.Tab)) {
			ignoreMouse = true;
		} else if (Input.GetKeyDown (KeyCode.DownArrow) || Input.GetKeyDown (KeyCode.RightArrow)) {
			ta.NextTarget ();
			ignoreMouse = true;
		} else if (Input.GetKeyDown (KeyCode.UpArrow) || Input.GetKeyDown (KeyCode.LeftArrow)) {
			ta.PrevTarget ();
			ignoreMouse = true;
		}
	}
	
	/// <summary>
	/// Rebuilds the cache in a fixed order. Unit lists skip transforms already present, so the
	/// first source wins; pickups and interactables merge into existing entries. The crosshair
	/// choice and rangefinder emerge as a side effect of the calls.
	/// </summary>
	public virtual void ComputeOverlays () {
		overlayInfo.Clear ();
		if (!Zigfrak.game)
			return;
		// With an orthographic camera the player's own unit gets an entry so its marker and stats
		// are drawn.
		if (Zigfrak.game.mainCamera.orthographic) {
			ComputeOverlay (Zigfrak.playerDelegate.transform, null, null, Zigfrak.playerDelegate.ta);
		}
		// The map and paused time both hide plates; returning below leaves the cache with at most
		// the player entry.
		if (Zigfrak.game.positionManager.showMap) {
			showPlates = false;
		} else if (Time.timeScale == 0) {
			showPlates = false;
		} else {
			showPlates = true;
		}
		// Crosshair choice is reset before any candidates are computed.
		lowestCenterDist = -1;
		lowestCenterWorldDist = 25000;
		lowestCenterTarget = null;
		lowestCenterKind = ObjectType.None;
		
		if (!showPlates)
			return;
		
		// Targets from the cycling order are added only when TargetAcquire says the order should
		// be updated.
		if (TargetAcquire.ShouldUpdateTargetOrder ()) {
			foreach (TargetInfo z in ta.targetOrder) {
				if (z.transform == null || !z.transform.gameObject.activeInHierarchy)
					continue;
				if (overlayInfo.ContainsKey (z.transform))
					continue;
				ComputeOverlay (z.transform, null, null, z.ta);
			}
		}
		// The current target is added even when no list contains it.
		if (ta.GetTargetTA () && ta.GetTargetTA ().gameObject.activeInHierarchy) {
			if (!overlayInfo.ContainsKey (ta.GetTargetTA ().transform))
				ComputeOverlay (ta.GetTargetTA ().transform, null, null, ta.GetTargetTA ());
		}
		
		foreach (Pickup z in TargetAcquire.pickups) {
			if (z == null || !z.gameObject.activeInHierarchy || z.item == null)
				continue;
			ComputeOverlay (z.transform, z, null, null);
		}
		
		foreach (Interactable z in TargetAcquire.interacts) {
			if (z == null || !z.gameObject.activeInHierarchy)
				continue;
			// Interactables already used get no overlay.
			if (z.wasUsed)
				continue;
			ComputeOverlay (z.transform, null, z, null);
		}
		
		// A null hate order is treated as empty.
		foreach (TargetInfo z in ta.hateOrder ?? new List<TargetInfo>()) {
			if (z.transform == null || !z.transform.gameObject.activeInHierarchy)
				continue;
			if (overlayInfo.ContainsKey (z.transform))
				continue;
			ComputeOverlay (z.transform, null, null, z.ta);
		}
		
		// Units in the target box are added unless untargetable or already the player's target or
		// combat target.
		if (TargetBox.current) {
			foreach (TakeDamage z in TargetBox.current.targets) {
				if (z == null || !z.gameObject.activeInHierarchy)
					continue;
				if (overlayInfo.ContainsKey (z.transform))
					continue;
				if (z.ta && !z.ta.targetable)
					continue;
				if (z.transform == Zigfrak.playerDelegate.ta.target || z.transform == Zigfrak.playerDelegate.ta.combatTarget)
					continue;
				ComputeOverlay (z.transform, null, null, z.ta);
			}
		}
	}
	
	/// <summary>
	/// Builds the target list from the target box when it has entries, else from ta.DisplayOrder,
	/// skipping missing units and those ShouldSkipTarget rejects. The list is built in a local and
	/// assigned at the end.
	/// </summary>
	void _SlowUpdate () {
		if (ta == null || !ta.IsPlayer ())
			return;
		if (!Zigfrak.game || !Zigfrak.playerDelegate)
			return;
		// Keeps the fade radius at 320 screen pixels whatever the GUI scale.
		centerRadius = 320 / Zigfrak.guiScale;
		List<Transform> tempOrder = new List<Transform> ();
		listColor = Zigfrak.game.green;
		// Only the first box entry decides the list colour; every reputation other than Hated
		// keeps green.
		if (TargetBox.current && TargetBox.current.targets != null && TargetBox.current.targets.Length > 0) {
			if (TargetBox.current.targets [0]) {
				TargetAcquire targetTA = TargetBox.current.targets [0].GetComponent<TargetAcquire> ();
				if (targetTA) {
					Reputation thisReputation = Zigfrak.playerTA.ReputationForFaction (targetTA.faction);
					switch (thisReputation) {
					case Reputation.Hated:
						listColor = Zigfrak.game.red;
						break;
					}
				}
			}
			foreach (TakeDamage targetTD in TargetBox.current.targets) {
				if (!targetTD) {
					continue;
				}
				if (Zigfrak.playerTA.ShouldSkipTarget (targetTD.ta)) {
					continue;
				}
				tempOrder.Add (targetTD.transform);
			}
		} else if (ta.DisplayOrder ().Count != 0) {
			// Same colour rule applied to the first unit of the display order.
			List<TargetInfo> hateOrder = ta.DisplayOrder ();
			TargetInfo firstTarget = hateOrder [0];
			if (firstTarget.ta) {
				Reputation thisReputation = Zigfrak.playerTA.ReputationForFaction (firstTarget.ta.faction);
				switch (thisReputation) {
				case Reputation.Hated:
					listColor = Zigfrak.game.red;
					break;
				}
			}
			foreach (TargetInfo z in hateOrder) {
				if (!z.transform) {
					continue;
				}
				if (Zigfrak.playerTA.ShouldSkipTarget (z.ta)) {
					continue;
				}
				tempOrder.Add (z.transform);
			}
		}
		targetOrder = tempOrder;
	}
	
	/// <summary>
	/// Draws one cached entry; the transform must be a key of overlayInfo, which DrawNameplates
	/// guarantees. Every exit resets GUI.color to white or a colour the next call overwrites.
	/// </summary>
	void DrawOverlay (Transform thisTransform) {
		if (!thisTransform || !thisTransform.gameObject.activeInHierarchy)
			return;
		
		OverlayInfo info = overlayInfo[thisTransform];
		TargetAcquire thisTA = info.ta;
		Pickup pickup =info.pickup;
		Interactable interact =info.interact;
		
		string label = info.label;
		Color color = info.color;
		
		GUI.color = color;
		if (thisTA)
			AddCompassMarker (thisTransform);
		
		Vector3 screenPos = info.screenPos;
		int x = info.x;
		int y = info.y;
		
		float distAmt = info.distAmt;
		
		// Cleared per object so a previous object's edge state cannot leak into this one.
		onEdge = false;
		edgeGradient = -1;
		
		// Pickups blink before despawn: hidden every other 0.125 s in the last 2 seconds, every
		// other 0.25 s between 4 and 2 seconds. Example: destroyTime 30, at t=28.2 the remainder
		// 0.2 exceeds 0.125, so it is hidden.
		if (pickup != null && pickup.destroyTime != 0) {
			if (Time.time > pickup.destroyTime - 2) {
				if (Time.time % 0.25f > 0.125f) {
					GUI.color = Color.white;
					return;
				}
			} else if (Time.time > pickup.destroyTime - 4) {
				if (Time.time % 0.5f > 0.25f) {
					GUI.color = Color.white;
					return;
				}
			}
		}
		
		// An interactable in range but not usable draws nothing.
		if (interact != null && info.rangefinderBehavior == RangefinderBehavior.InRange && !interact.isInteractable)
			GUI.color = Color.white;
		else {
			// DrawOffscreen returns false for objects well inside the screen. When it returns
			// true, the marker is also drawn only if the object is still on screen near an edge.
			bool returning = DrawOffscreen (thisTransform, screenPos, pickup, interact, thisTA, distAmt, info);
			if (returning && !onEdge) {
				GUI.color = Color.white;
			} else {
				// Tracking interactables, and out-of-range ones other than the rangefinder target,
				// get no on-screen marker.
				if (interact != null && (info.rangefinderBehavior == RangefinderBehavior.Tracking || info.rangefinderBehavior == RangefinderBehavior.OutOfRange)) {
					if (info.rangefinderBehavior == RangefinderBehavior.Tracking || thisTransform != rangefinderTarget) {
						GUI.color = Color.white;
						return;
					}
				}
				SetGUIAlpha (1);
#region matrix_variables
				bool drawDistance = info.drawDistance;
				int length = info.length;
				int halfLength = info.halfLength;
				Rect rect = info.rect;
				
				float distanceGradient;
				// Near an edge the marker fades: edgeGradient 0.2 gives 0.6; anything from about
				// 0.33 up gives full alpha.
				if (edgeGradient == -1) {
					distanceGradient = 1;
				} else {
					distanceGradient = Mathf.Clamp01 (edgeGradient * 3);
				}
				
				SetGUIAlpha (GUI.color.a * distanceGradient);
				
				// While the player has a combat target, other units' plates fade with combatAlpha.
				if (!Zigfrak.game.mainCamera.orthographic) {
					if (pickup == null && interact == null && Zigfrak.playerDelegate.ta.combatTarget != null) {
						if (thisTransform != Zigfrak.playerDelegate.ta.combatTarget) {
							SetGUIAlpha (GUI.color.a * combatAlpha);
						}
					}
				}
				
				Vector2 pivot = new Vector2 ();
				float time = 0;
				float speed = 0;
				Matrix4x4 backup = new Matrix4x4 ();
#endregion
				// The combat target's marker spins at 360 degrees per second while a lock is
				// acquiring and is static otherwise. The GUI matrix is saved and restored around
				// each rotation.
				if (thisTransform == Zigfrak.playerDelegate.ta.combatTarget) {
					LockStatus ls = Zigfrak.playerDelegate.ta.lockStatus;
					if (ls == LockStatus.None)
						GUI.Label (rect, info.marker);
					else if (ls == LockStatus.Acquiring) {
						pivot = new Vector2 (x, y);
						speed = 360;
						time = AngleAtTimeForSpeed (speed);
						backup = GUI.matrix;
						GUIUtility.RotateAroundPivot (time, pivot * Zigfrak.guiScale);
						GUI.Label (rect, info.marker);
						GUI.matrix = backup;
					}
					else if (ls == LockStatus.Acquired)
						GUI.Label (rect, info.marker);
					// A nonzero interceptPos comes from a gunner in weapon camera mode; two rings
					// are drawn 1.5 times marker size at its projection, rotating at different
					// speeds.
					if (info.interceptPos != Vector3.zero) {
						Vector3 interceptScreen = Zigfrak.game.mainCamera.WorldToScreenPoint (info.interceptPos) / Zigfrak.guiScale;
						if (interceptScreen.z > 0) {
							rect = new Rect (interceptScreen.x - halfLength * 1.5f, Zigfrak.guiHeight - (interceptScreen.y + halfLength * 1.5f), length * 1.5f, length * 1.5f);
							LockStatus ls2 = Zigfrak.playerDelegate.ta.lockStatus;
							if (ls2 == LockStatus.None)
								GUI.color = Color.Lerp (Zigfrak.game.blue, Zigfrak.game.cyan, 0.75f);
							else if (ls2 == LockStatus.Acquiring)
								GUI.color = Color.Lerp (Zigfrak.game.blue, Zigfrak.game.cyan, 0.75f);
							else if (ls2 == LockStatus.Acquired)
								GUI.color = Color.Lerp (Color.white, info.color, 0.25f);
							SetGUIAlpha (GUI.color.a * distanceGradient);
							pivot = new Vector2 (interceptScreen.x, Zigfrak.guiHeight - interceptScreen.y);
							speed = Zigfrak.playerDelegate.ta.lockStatus != LockStatus.Acquiring ? 90 : 360;
							time = AngleAtTimeForSpeed (speed);
							// Each rotation starts from the saved matrix so the two rings do not
							// accumulate each other's angles.
							backup = GUI.matrix;
							GUIUtility.RotateAroundPivot (time, pivot * Zigfrak.guiScale);
							GUI.Label (rect, Zigfrak.game.weaponTargetMarker);
							GUI.matrix = backup;
							LockStatus ls3 = Zigfrak.playerDelegate.ta.lockStatus;
							if (ls3 == LockStatus.None)
								GUI.color = Color.Lerp (Zigfrak.game.blue, Zigfrak.game.cyan, 0.25f);
							else if (ls3 == LockStatus.Acquiring)
								GUI.color = Color.Lerp (Zigfrak.game.blue, Zigfrak.game.cyan, 0.25f);
							else if (ls3 == LockStatus.Acquired)
								GUI.color = Color.Lerp (Color.white, info.color, 0.75f);
							SetGUIAlpha (GUI.color.a * distanceGradient);
							time = AngleAtTimeForSpeed (180);
							GUIUtility.RotateAroundPivot (time, pivot * Zigfrak.guiScale);
							GUI.Label (rect, Zigfrak.game.weaponInterceptMarker);
							GUI.matrix = backup;
						}
					}
				} else if (info.rangefinderBehavior == RangefinderBehavior.OutOfRange || thisTransform == Zigfrak.game.missionAreaInteract) {
					if (info.rangefinderBehavior == RangefinderBehavior.OutOfRange && thisTransform != rangefinderTarget) {
						GUI.color = Color.white;
						return;
					}
					GUI.color = info.color;
					SetGUIAlpha (0.35f);
					pivot = new Vector2 (info.screenPos.x, Zigfrak.guiHeight - info.screenPos.y);
					speed = -45;
					time = AngleAtTimeForSpeed (speed);
					backup = GUI.matrix;
					GUIUtility.RotateAroundPivot (time, pivot * Zigfrak.guiScale);
					GUI.Label (rect, Zigfrak.game.weaponTargetMarker);
					GUI.matrix = backup;
					GUI.color = (Color.white + info.color)*0.5f;
					SetGUIAlpha (0.5f);
					time = AngleAtTimeForSpeed (-22.5f);
					GUIUtility.RotateAroundPivot (time, pivot * Zigfrak.guiScale);
					GUI.Label (rect, Zigfrak.game.weaponInterceptMarker);
					GUI.matrix = backup;
				} else {
					// Among tracked interactables only the rangefinder target keeps its marker.
					if (info.rangefinderBehavior != RangefinderBehavior.None && thisTransform != rangefinderTarget) {
						GUI.color = Color.white;
						return;
					}
					GUI.Label (rect, info.marker);
				}
				// In perspective view, units other than the player, target and combat target stop
				// at the marker, with no text or bars.
				if (!Zigfrak.game.mainCamera.orthographic) {
					if (pickup == null && interact == null) {
						if (thisTransform != Zigfrak.playerDelegate.transform && thisTransform != Zigfrak.playerDelegate.ta.target && thisTransform != Zigfrak.playerDelegate.ta.combatTarget) {
							GUI.color = Color.white;
							return;
						}
					}
				}
				
				GUI.color = color;
				
				int space = info.space;
				float plateAlpha = info.plateAlpha;
				
				int distSpace = info.distSpace;
				float distAlpha = info.distAlpha;
				
				// Shadow pass: pickups use their item's shadow colour at half alpha, everything
				// else the standard shadow.
				if (pickup && pickup.item) {
					GUI.color = pickup.item.ShadowColor ();
					SetGUIAlpha (0.5f);
				} else
					GUI.color = shadowColor;
				SetGUIAlpha (GUI.color.a * (plateAlpha * distanceGradient));
				bool wasCommon = false;
				// Pickups that are not powerups or mission loot count as common and fade with
				// combatAlpha.
				if (pickup && pickup.item && !IsPowerupOrMissionLoot (pickup)) {
					wasCommon = true;
					SetGUIAlpha (GUI.color.a * combatAlpha);
				}
				if (pickup != null && pickup.item != null) {
					Color shadow = GUI.color;
					if (pickup.item.lootImage != null) {
						GUI.color = Color.white;
						if (wasCommon)
							SetGUIAlpha (distanceGradient * combatAlpha * plateAlpha);
						else
							SetGUIAlpha (distanceGradient);
						GUI.Label (rect, pickup.item.lootImage);
					}
					// With under 11 seconds left, whole remaining seconds are shown over a faint
					// string of 8s of the same length. Example: 7.6 seconds left shows 7 over 8.
					if (Time.time < pickup.destroyTime && distAlpha > 0) {
						float remaining = pickup.destroyTime - Time.time;
						if (remaining < 11) {
							string timer = Mathf.Floor (remaining).ToString ();
							string timerShadow = string.Empty;
							for (int i = 0; i < timer.Length; i++)
								timerShadow += "8";
							GUI.color = Color.black * 0.125f;
							SetGUIAlpha (GUI.color.a * (distAlpha * distanceGradient));
							GUI.Label (rect, timerShadow, timerStyleName);
							GUI.color = pickup.item.GUIColor ();
							SetGUIAlpha (GUI.color.a * (distAlpha * distanceGradient));
							GUI.Label (rect, timer, timerStyleName);
						}
					}
					GUI.color = shadow;
				}
#region information
				// Name text appears only for the player's target or the crosshair choice: here the
				// shadow pass 1 unit offset, the coloured pass below.
				if (thisTransform == Zigfrak.playerDelegate.ta.target || thisTransform == lowestCenterTarget) {
					GUI.Label (new Rect (x - 199, y + halfLength - 4, 400, 100), label, civilianStyleName);
				}
				
				// Distance, velocity and, when target lock is required outside tactical mode, lock
				// status are drawn right of the marker at info.distSpace.
				if (drawDistance && distAlpha > 0) {
					if (thisTransform == lowestCenterTarget || thisTransform == Zigfrak.playerDelegate.ta.target) {
						SetGUIAlpha (distAlpha * distanceGradient);
						if (wasCommon) {
							SetGUIAlpha (GUI.color.a * combatAlpha);
						}
						GUI.Label (new Rect (x + distSpace + 1, y + 1, 80, 24), info.distLabel, distanceStyleName);
						GUI.Label (new Rect (x + distSpace + 1, y + 13, 80, 24), info.velocityLabel, distanceStyleName);
						if (Options.requireTargetLock && Zigfrak.game.cameraController.cameraMode != CameraMode.Tactical && thisTransform == Zigfrak.playerDelegate.ta.combatTarget) {
							GUI.Label (new Rect (x + distSpace + 1, y + 25, 80, 24), "Lock: " + Zigfrak.playerDelegate.ta.lockStatus, lockStyleName);
						}
					}
				}
#endregion
				// Coloured pass of the same text, at the base position.
				GUI.color = color;
				SetGUIAlpha (GUI.color.a * distanceGradient);
				if (pickup && pickup.item) {
					if (wasCommon) {
						SetGUIAlpha (GUI.color.a * combatAlpha);
					}
				}
				if (thisTransform == Zigfrak.playerDelegate.ta.target || thisTransform == lowestCenterTarget) {
					GUI.Label (new Rect (x - 200, y + halfLength - 5, 400, 100), label, civilianStyleName);
				}
				
				if (drawDistance && distAlpha > 0) {
					if (thisTransform == lowestCenterTarget || thisTransform == Zigfrak.playerDelegate.ta.target) {
						GUI.color = info.distColor;
						SetGUIAlpha (GUI.color.a * distanceGradient);
						if (wasCommon) {
							SetGUIAlpha (GUI.color.a * combatAlpha);
						}
						GUI.Label (new Rect (x + distSpace, y, 80, 24), info.distLabel, distanceStyleName);
						GUI.color = info.velocityColor;
						SetGUIAlpha (GUI.color.a * distanceGradient);
						if (wasCommon) {
							SetGUIAlpha (GUI.color.a * combatAlpha);
						}
						GUI.Label (new Rect (x + distSpace, y + 12, 80, 24), info.velocityLabel, distanceStyleName);
						if (Options.requireTargetLock && Zigfrak.game.cameraController.cameraMode != CameraMode.Tactical && thisTransform == Zigfrak.playerDelegate.ta.combatTarget) {
							LockStatus thisLock = Zigfrak.playerDelegate.ta.lockStatus;
							if (thisLock == LockStatus.None)
								GUI.color = Zigfrak.game.red;
							else if (thisLock == LockStatus.Acquiring)
								GUI.color = Zigfrak.game.yellow;
							else if (thisLock == LockStatus.Acquired)
								GUI.color = Zigfrak.game.green;
							SetGUIAlpha (info.distColor.a * distanceGradient);
							GUI.Label (new Rect (x + distSpace, y + 24, 80, 24), "Lock: " + Zigfrak.playerDelegate.ta.lockStatus, lockStyleName);
						}
					}
				}
				GUI.color = Color.white;
				// For the player, target and combat target, stat bars and level are drawn, then
				// the method returns, skipping the interaction progress bar.
				if (thisTA) {
					if (thisTransform == Zigfrak.playerDelegate.transform || thisTransform == Zigfrak.playerDelegate.ta.combatTarget || thisTransform == Zigfrak.playerDelegate.ta.target) {
						TakeDamage thisTD = thisTA.GetTakeDamage ();
						if (thisTA.ShouldShowStats ())
							DrawStats (thisTD, x, y, length, halfLength, defaultAlpha * plateAlpha * thisTA.StatsAlpha () * distanceGradient);
						KillCount thisKC = thisTA.GetKillCount ();
						if (thisKC) {
							int playerLevel = Zigfrak.playerKC.GetMetric (Metric.Level);
							int thisLevel = thisKC.GetMetric (Metric.Level);
							// A combat target more than 20 levels above the player shows a skull
							// instead of its level.
							if (thisTransform == Zigfrak.playerDelegate.ta.combatTarget && thisLevel > playerLevel + 20) {
								GUI.color = color;
								SetGUIAlpha (GUI.color.a * 0.625f);
								SetGUIAlpha (GUI.color.a * distanceGradient);
								GUI.Label (new Rect (x - 8, y - halfLength - 10, 16, 16), Zigfrak.game.skullTexture, civilianStyleName);
							} else {
								GUI.color = shadowColor;
								SetGUIAlpha (GUI.color.a * distanceGradient);
								GUI.Label (new Rect (x - 39, y - halfLength - 10, 80, 20), levelLabel + thisLevel, civilianStyleName);
								GUI.color = color;
								SetGUIAlpha (GUI.color.a * distanceGradient);
								GUI.Label (new Rect (x - 40, y - halfLength - 11, 80, 20), levelLabel + thisLevel, civilianStyleName);
							}
							GUI.color = Color.white;
						}
						return;
					}
				}
				// Progress of a timed interaction. Example: interactTime 4 started one second ago
				// gives a quarter-full bar.
				if (interact) {
					if (interact.interacting) {
						if (interact.interactTime > 0) {
							float amt = (Time.time - interact.interactedTime) / interact.interactTime;
							DrawCurvedBar (amt, shadowColor, Zigfrak.game.orange, Zigfrak.game.yellow, Zigfrak.game.green, x + space, y - halfLength, halfLength, length, Zigfrak.game.rightHealthTexture, defaultAlpha * plateAlpha);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds or updates the cache entry for one object. Exactly one of pickup, interact and thisTA
	/// is normally given; an existing entry keeps its other component. It also competes for
	/// crosshair choice and rangefinder, so ComputeOverlays must reset those first.
	/// </summary>
	public virtual void ComputeOverlay (Transform thisTransform, Pickup pickup, Interactable interact, TargetAcquire thisTA) {
		float minArrowLength = 128;
		if (!thisTransform || !thisTransform.gameObject.activeInHierarchy)
			return;
		
		OverlayInfo info;
		// Merges the new component into an entry made by an earlier call this frame, such as a
		// unit also listed as an interactable.
		if (overlayInfo.ContainsKey (thisTransform)) {
			info = overlayInfo[thisTransform];
			if (pickup != null)
				info.pickup = pickup;
			else if (interact != null)
				info.interact = interact;
			else if (thisTA != null)
				info.ta = thisTA;
			overlayInfo[thisTransform] = info;
		}
		
		Color thisColor = Color.white;
		// Whole-unit world distance to the player delegate.
		float thisDist = Mathf.Floor (Vector3.Distance (thisTransform.position, Zigfrak.playerDelegate.transform.position));
		string label = thisTransform.name == longObjectiveName ? shortObjectiveName : thisTransform.name;
		Vector3 workingPos = new Vector3 ();
		// Out-of-range objects are drawn at a position snapped to a grid of trackingDistance.
		// Example: trackingDistance 1000 and x 2340 snap to x 2000, so only the rough location is
		// shown.
		RangefinderBehavior trackingType = DetermineRangefinderBehavior (interact, thisDist);
		if (trackingType == RangefinderBehavior.OutOfRange) {
			workingPos.x = Mathf.Round (thisTransform.position.x / interact.trackingDistance) * interact.trackingDistance;
			workingPos.y = Mathf.Round (thisTransform.position.y / interact.trackingDistance) * interact.trackingDistance;
			workingPos.z = Mathf.Round (thisTransform.position.z / interact.trackingDistance) * interact.trackingDistance;
		} else
			workingPos = thisTransform.position;
		if (trackingType != RangefinderBehavior.None) {
			// The nearest tracked object wins the rangefinder, but the crosshair choice always
			// takes it.
			if (rangefinderTarget == null || thisDist < rangefinderDist || thisTransform == lowestCenterTarget) {
				rangefinderTarget = thisTransform;
				rangefinderDist = thisDist;
			}
		}
		
		Vector3 workingScreen = Zigfrak.game.mainCamera.WorldToScreenPoint (workingPos) / Zigfrak.guiScale;
		// Projections too large for an int are skipped before the casts below.
		if (workingScreen.x >= int.MaxValue || workingScreen.x <= int.MinValue || workingScreen.y >= int.MaxValue || workingScreen.y <= int.MinValue) {
			return;
		}
		int x = (int)workingScreen.x;
		// Flips y to GUI coordinates, which grow downward.
		int y = (int)(Zigfrak.guiHeight - workingScreen.y);
		TakeDamage thisTD = null;
		if (thisTA) {
			// Reuses the entry if one exists, else creates one around this component.
			info = !overlayInfo.ContainsKey (thisTransform) ? new OverlayInfo (thisTA) : overlayInfo[thisTransform];
			thisTD = thisTA.GetTakeDamage ();
			// Mineable units are yellow; otherwise Hated is red, Friendly green, and any other
			// reputation white.
			if (thisTD.mineable)
				thisColor = Zigfrak.game.yellow;
			else {
				Reputation thisReputation = Zigfrak.playerTA.ReputationForFaction (thisTA.faction);
				switch (thisReputation) {
				case Reputation.Hated:
					thisColor = Zigfrak.game.red;
					break;
				case Reputation.Friendly:
					thisColor = Zigfrak.game.green;
					break;
				}
			}
		} else if (pickup && pickup.item) {
			info = !overlayInfo.ContainsKey (thisTransform) ? new OverlayInfo (pickup) : overlayInfo[thisTransform];
			thisColor = pickup.item.GUIColor ();
		} else if (interact) {
			// Prefixes a wake countdown, e.g. (5s) followed by the name.
			int autoWake = interact.TimeUntilAutoWake ();
			if (autoWake != 0) {
				label = "(" + autoWake + "s) " + label;
			}
			info = !overlayInfo.ContainsKey (thisTransform) ? new OverlayInfo (interact) : overlayInfo[thisTransform];
			float maxDistance = interact.maxDistance;
			bool tracked = false;
			switch (trackingType) {
			case RangefinderBehavior.None:
			case RangefinderBehavior.InRange:
				break;
			default:
				// A trackingDistance of 1 turns off the tracking colour and the approximate or
				// tracking tag.
				if (interact.trackingDistance != 1) {
					tracked = true;
					thisColor = interact.color;
					switch (trackingType) {
					case RangefinderBehavior.OutOfRange:
						label += "\n[Location approximate]";
						break;
					case RangefinderBehavior.Tracking:
						label += "\n[Tracking...]";
						break;
					}
				}
				break;
			}
			// Untracked status, first match wins: unavailable or missing its mission, interaction
			// in progress, out of range, or usable with a click hint.
			if (!tracked) {
				if (!interact.isInteractable || (interact.requireScenario && !Inventory.IsPlayerOnMission (interact.requireScenario))) {
					thisColor = interact.color;
				} else if (interact.interacting && interact.interactTime > 0) {
					thisColor = Zigfrak.game.cyan;
					if (interact.onUseString == string.Empty)
						label += "\n[Interacting...]";
					else
						label += "\n[" + interact.onUseString + "]";
				} else if (thisDist > maxDistance) {
					thisColor = interact.color;
					label += "\n[Out of range]";
				} else {
					thisColor = (Color.white + interact.color) * 0.5f;
					label += "\n[Click to " + interact.verb + "]";
				}
			}
		} else {
			// With no component given, nothing is stored.
			return;
		}
		// Far-distance factor: 0 near the player rising smoothly to 1 at 150000 units; it sizes
		// markers and is stored as distAmt for arrow placement.
		float log = Mathf.SmoothStep (0, 1, Mathf.Clamp01 (thisDist / 150000f));
		float thisAlpha = Mathf.Clamp (Mathf.Lerp (1.25f, 0, log), 0.25f, 1);
		bool drawDistance = false;
		// Screen distance from the marker to the crosshair in GUI units.
		int xhairXY = (int)Vector2.Distance (new Vector2 (x, y), screenCenter);
		// The current choice gets 1.5 times the snap radius, so small movements do not swap it
		// with a neighbour.
		float threat = lowestCenterTarget != thisTransform ? snapRadius : snapRadius * 1.5f;
		// Becomes the crosshair choice if the crosshair is on screen, this is closer than the best
		// so far and inside the snap radius, it is in front of the camera, and the player's own
		// target has not already been chosen this frame.
		if (xhairsOnScreen && (lowestCenterDist == -1 || xhairXY < lowestCenterDist) && xhairXY < threat && (Zigfrak.game.mainCamera.orthographic || workingScreen.z > 0) && (lowestCenterTarget == null || lowestCenterTarget != Zigfrak.playerDelegate.ta.target)) {
			lowestCenterWorldDist = thisDist;
			lowestCenterDist = xhairXY;
			lowestCenterTarget = thisTransform;
			if (pickup != null) {
				lowestCenterKind = ObjectType.Pickup;
				lowestCenterInteract = null;
			} else if (interact != null) {
				// An interactable still becomes lowestCenterTarget when unusable or busy, but kind
				// and interact are left as they were.
				if (interact.isInteractable && !interact.interacting) {
					lowestCenterKind = ObjectType.Interactable;
					lowestCenterInteract = interact;
				}
			} else {
				lowestCenterKind = ObjectType.Target;
				lowestCenterInteract = null;
			}
		}
		// Alpha stays 1 until the SmoothStep of distance over centerRadius passes 0.75, about two
		// thirds of the radius, then falls to 0 at the radius.
		float logLowestDist = Mathf.SmoothStep (0, 1, Mathf.Clamp01 (xhairXY / centerRadius));
		thisAlpha = Mathf.Clamp01 (Mathf.Lerp (4, 0, logLowestDist));
		thisColor.a = thisAlpha;
		float distAlpha = 0;
		// Distance labels need the object beyond 1250 units and inside the radius; their alpha
		// uses a steeper factor of 8 so they fade sooner.
		if (thisDist > 1250 && xhairXY < centerRadius) {
			drawDistance = true;
			distAlpha = Mathf.Clamp (Mathf.Lerp (8, 0, logLowestDist), 0, 1) * thisAlpha;
		}
		// Marker size: 96 near the player, clamped to 64, shrinking to 32 at 150000 units;
		// projectiles get half. maxLength is twice that, the start of grow-in animations.
		int minLength = (int)Mathf.Clamp (Mathf.Lerp (96, 32, log), 32, 64);
		if (thisTD && thisTD.isProjectile)
			minLength = (int)(minLength * 0.5f);
		int maxLength = minLength * 2;
		int length = minLength;
		int halfLength = (int)(length * 0.5f);
		Rect rect = new Rect (x - halfLength, y - halfLength, length, length);
		Texture2D marker = null;
		Vector3 interceptScreen = Vector3.zero;
		if (thisTA) {
			// The player, target and combat target are fully opaque with the target marker. In
			// weapon camera mode, the gunner's target also competes for the crosshair at its
			// intercept point.
			if (Zigfrak.IsPlayerDelegate (thisTransform) || thisTransform == ta.target || thisTransform == ta.combatTarget) {
				thisAlpha = 1;
				thisColor.a = thisAlpha;
				rect = new Rect (x - halfLength, y - halfLength, length, length);
				marker = Zigfrak.game.targetMarker;
				if (Zigfrak.game.cameraController.cameraMode == CameraMode.Weapon) {
					Transform gtarget = Zigfrak.game.cameraController.GetTarget ();
					Gunner g = null;
					if (gtarget != null)
						g = gtarget.GetComponent<Gunner> ();
					if (g != null) {
						if (thisTransform == g.target) {
							// Holds the gunner's intercept position in world space; DrawOverlay
							// projects it when drawing the rings.
							interceptScreen = g.calculator.interceptPosition;
							Vector3 interceptWorkingScreen = Zigfrak.game.mainCamera.WorldToScreenPoint (interceptScreen) / Zigfrak.guiScale;
							int interceptX = (int)interceptWorkingScreen.x;
							int interceptY = (int)(Zigfrak.guiHeight - interceptWorkingScreen.y);
							xhairXY = (int)Vector2.Distance (new Vector2 (interceptX, interceptY), screenCenter);
							if (xhairsOnScreen && (lowestCenterDist == -1 || xhairXY < lowestCenterDist) && xhairXY < threat && (Zigfrak.game.mainCamera.orthographic || interceptWorkingScreen.z > 0) && (lowestCenterTarget == null || lowestCenterTarget != Zigfrak.playerDelegate.ta.target)) {
								lowestCenterWorldDist = thisDist;
								lowestCenterDist = xhairXY;
								lowestCenterTarget = thisTransform;
								lowestCenterKind = ObjectType.Target;
							}
						}
					}
				}
			} else
				marker = Zigfrak.game.untargetedMarker;
			// For one second after a unit enters the hate list its marker shrinks from double size
			// and fades from yellow. Example: with minLength 64, after 0.5 s the length is 96.
			if (ta.hateList.ContainsKey (thisTransform)) {
				TargetInfo t = ta.hateList[thisTransform];
				float amt = Time.time - t.time;
				if (amt <= 1) {
					length = (int)Mathf.SmoothStep (maxLength, minLength, amt);
					halfLength = (int)(length * 0.5f);
					rect = new Rect (x - halfLength, y - halfLength, length, length);
					thisColor = Color.Lerp (Zigfrak.game.yellow, thisColor, amt);
					thisColor.a = thisAlpha;
				}
			}
		} else if (pickup) {
			marker = Zigfrak.game.pickupMarker;
			// Important pickups stay 50 in combat and otherwise pulse between 50 and 70 as
			// combatAlpha rises; common pickups shrink toward half size during combat.
			if (IsPowerupOrMissionLoot (pickup)) {
				if (combatAlpha == 0)
					length = 50;
				else
					length = (int)Mathf.Lerp (40, Mathf.Lerp (50, 70, PulseGradient (pickup)), combatAlpha);
				halfLength = (int)(length * 0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
			} else {
				if (combatAlpha != 1) {
					length = (int)Mathf.Lerp (length * 0.5f, length, combatAlpha);
					halfLength = (int)(length * 0.5f);
					rect = new Rect (x - halfLength, y - halfLength, length, length);
				}
			}
		} else if (interact) {
			switch (trackingType) {
			case RangefinderBehavior.None:
				break;
			case RangefinderBehavior.OutOfRange:
				break;
			default:
				// A tracked mission-area marker in range or tracking is 1.5 times larger.
				if (interact.transform == Zigfrak.game.missionAreaInteract) {
					minLength = (int)(minLength * 1.5f);
					length = (int)(length * 1.5f);
					halfLength = (int)(length * 0.5f);
					rect = new Rect (x - halfLength, y - halfLength, length, length);
				}
				break;
			}
			// Distance is measured from this component's transform. Example: trackingDistance 1000
			// at 2000 away gives distAway 1000, t 0.5, and length 192 between 256 and 128.
			if (trackingType == RangefinderBehavior.OutOfRange) {
				float distAway = Vector3.Distance (transform.position, interact.transform.position) - interact.trackingDistance;
				minLength = (int)minArrowLength;
				length = (int)Mathf.SmoothStep (256, minLength, distAway / (interact.trackingDistance * 2));
				halfLength = (int)(length * 0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
			} else if (Mission.scenario != null && interact.transform == Zigfrak.game.missionAreaInteract) {
				// The mission-area marker shrinks from 256 to 64 as the distance beyond the
				// scenario's range grows to three times that range.
				float distAway = Vector3.Distance (transform.position, interact.transform.position) - Mission.scenario.range;
				length = (int)Mathf.SmoothStep (256, 64, distAway / (Mission.scenario.range * 3));
				halfLength = (int)(length * 0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
			} else if (interact.interacting) {
				minLength = (int)(minLength * 1.5f);
				length = minLength;
				halfLength = (int)(length * 0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
				thisAlpha = 1;
				thisColor.a = thisAlpha;
			}
			// For half a second after an interaction, the marker shrinks from maxLength and fades
			// from green.
			float amt = Time.time - interact.interactedTime;
			if (amt <= 0.5f) {
				length = (int)Mathf.Lerp (maxLength, minLength, amt * 2);
				halfLength = (int)(length * 0.5f);
				rect = new Rect (x - halfLength, y - halfLength, length, length);
				thisColor = Color.Lerp (Zigfrak.game.green, thisColor, amt * 2);
				thisColor.a = thisAlpha;
			}
			if (interact.interacting) {
				marker = Zigfrak.game.targetMarker;
			} else {
				marker = Zigfrak.game.interactMarker;
			}
		}
#region distance
		// distSpace is 22.5% of the marker length; it is stored in info.space, while
		// info.distSpace receives the label offset computed below.
		int distSpace = (int)(length * 0.225f);
		int offset = (int)(length * 0.15f);
		
		string distLabel = ShortNumber (thisDist);
		
		Vector3 diffV;
		// Relative velocity: the player delegate must have a Rigidbody. diffR is the gap after one
		// second at that velocity; if it is not smaller, the speed is negated so positive means
		// closing.
		if (thisTransform.GetComponent<Rigidbody> ())
			diffV = Zigfrak.playerDelegate.GetComponent<Rigidbody> ().velocity - thisTransform.GetComponent<Rigidbody> ().velocity;
		else
			diffV = Zigfrak.playerDelegate.GetComponent<Rigidbody> ().velocity;
		Vector3 diffR = Zigfrak.playerDelegate.transform.position - thisTransform.position + diffV;
		float velocity = diffV.magnitude;
		
		// Speeds of 1.5 units per second or less show as 0.
		if (velocity > 1.5f) {
			if (diffR.magnitude >= thisDist)
				velocity *= -1;
		} else
			velocity = 0;
		string velocityLabel = ShortNumber (velocity) + "/s";
#endregion
		int level = Zigfrak.playerKC.GetMetric (Metric.Level);
		int researchPoints = Zigfrak.playerKC.GetMetric (Metric.XenoidResearch);
		CombatUnit thisUnit = null;
		if (thisTD) {
			thisUnit = thisTD.GetCombatUnit ();
			// An asterisk marks units the player can capture: capturable, level and research
			// requirements met, and the ship not yet in the shipyard.
			if (thisUnit && thisUnit.isCapturable && thisUnit.captureShip && thisUnit.requireLevel <= level && thisUnit.requireResearchPoints <= researchPoints && !CharacterMenu.shipyardMembers.ContainsKey (thisUnit.captureShip.name))
				label += "*";
			// Status suffix: mineable, or, for disabled units, docked, in symbiosis or disabled.
			if (thisTD.mineable)
				label += "\n[Mineable]";
			else if (thisTD.IsUnitDisabled ()) {
				if (thisUnit && thisUnit.dock && thisUnit.dock.dockingState == DockingState.Docked)
					label += "\n[" + dockedUnitLabel + "]";
				else if (thisUnit && thisUnit.dock && thisUnit.dock.dockingState == DockingState.Symbiosis)
					label += "\n(In Symbiosis)";
				else
					label += "\n[" + disabledUnitLabel + "]";
			}
		}
		// Offset right of the marker for distance text, grown to clear the stat bars: half the
		// marker plus one bar, half a bar more with shields, one more with an armor item.
		int space = 0;
		if (thisTD && thisTA.ShouldShowStats ()) {
			if (thisTD.maxShield == 0)
				space = halfLength + distSpace;
			else
				space = (int)(halfLength + distSpace + distSpace * 0.5f);
			if (thisUnit != null && thisUnit.armorPort != null && thisUnit.armorPort.item != null)
				space += distSpace;
		} else if (interact)
			if (interact.interacting)
				space = halfLength + distSpace;
			else
				space = halfLength;
		else
			space = halfLength;
		
		string distanceLabel = null;
		Color distanceColor = new Color ();
		
		string velocityLabelFinal = null;
		Color velocityColorFinal = new Color ();
		
		// Distance colour runs green to yellow up to 100000 units, then yellow to orange; velocity
		// runs white to blue when closing and white to red otherwise, saturating at 5000 per
		// second.
		if (drawDistance) {
			float farDistance = 100000;
			if (thisDist < farDistance)
				distanceColor = Color.Lerp (Zigfrak.game.green, Zigfrak.game.yellow, thisDist / farDistance);
			else
				distanceColor = Color.Lerp (Zigfrak.game.yellow, Zigfrak.game.orange, (thisDist - farDistance) / farDistance);
			distanceColor.a = distAlpha;
			distanceLabel = "d: " + distLabel;
			float closestDistance = 5000;
			if (velocity < 0)
				velocityColorFinal = Color.Lerp (Color.white, Zigfrak.game.red, (velocity * -1) / closestDistance);
			else
				velocityColorFinal = Color.Lerp (Color.white, Zigfrak.game.blue, velocity / closestDistance);
			velocityColorFinal.a = distAlpha;
			velocityLabelFinal = "v: " + velocityLabel;
		}
		
		// Only objects on screen and in front are tested for line of sight; a blocked one gets the
		// X marker and its label replaced, dropping any status text, unless it is an unusable
		// interactable.
		if (Zigfrak.game.mainCamera.orthographic || workingScreen.z > 0) {
			if (workingScreen.x > 0 && workingScreen.x < Zigfrak.guiWidth) {
				if (workingScreen.y > 0 && workingScreen.y < Zigfrak.guiHeight) {
					if (thisTD == null || !thisTD.skipLineOfSightCheck) {
						if (!Guidance.HaveLineOfSight (Zigfrak.playerDelegate.transform, thisTransform, null)) {
							if (interact == null || interact.isInteractable) {
								marker = Zigfrak.game.xMarker;
								label = thisTransform.name + "\n[No line of sight]";
							}
						}
					}
				}
			}
		}
		
		info.color = thisColor;
		// A unit prefix, when set, precedes the whole label.
		if (thisTA && thisTA.unitPrefix != string.Empty)
			info.label = thisTA.unitPrefix + " " + label;
		else
			info.label = label;
		info.screenPos = workingScreen;
		info.x = x;
		info.y = y;
		info.interceptPos = interceptScreen;
		info.length = length;
		info.halfLength = halfLength;
		info.minLength = minLength;
		info.maxLength = maxLength;
		info.rect = rect;
		// A marker already on the entry is kept, so within a frame the first computed marker wins
		// unless the entry is removed first, as LateUpdate does.
		if (info.marker == null) {
			info.marker = marker;
		}
		// The two spacing values are stored crosswise: info.space takes distSpace and
		// info.distSpace takes space, which DrawOverlay uses to position distance labels.
		info.space = distSpace;
		info.offset = offset;
		info.dist = thisDist;
		info.distLabel = distanceLabel;
		info.distColor = distanceColor;
		info.distSpace = space;
		info.distAmt = log;
		info.drawDistance = drawDistance;
		info.velocityLabel = velocityLabelFinal;
		info.velocityColor = velocityColorFinal;
		info.plateAlpha = thisAlpha;
		info.distAlpha = distAlpha;
		info.rangefinderBehavior = trackingType;
		
		overlayInfo[thisTransform] = info;
		// Publishes the entry through the static shortcuts when this object holds the crosshair
		// choice or the rangefinder.
		if (thisTransform == lowestCenterTarget)
			lowestCenterInfo = info;
		if (thisTransform == rangefinderTarget)
			rangefinderInfo = info;
	}
	
	/// <summary>
	/// Classifies an interactable by distance. Example: trackingDistance 500 and maxDistance 100
	/// give InRange at 50, Tracking at 300 and OutOfRange at 800.
	/// </summary>
	public virtual RangefinderBehavior DetermineRangefinderBehavior (Interactable interact, float dist) {
		RangefinderBehavior result = RangefinderBehavior.None;
		// None for no interactable, a required mission the player is not on, or a zero
		// trackingDistance.
		if (interact == null || (interact.requireScenario != null && !Inventory.IsPlayerOnMission (interact.requireScenario))) {} else if (interact.trackingDistance != 0 && dist > interact.trackingDistance && dist > interact.maxDistance) {
			result = RangefinderBehavior.OutOfRange;
		} else if (interact.trackingDistance != 0) {
			result = dist <= interact.maxDistance ? RangefinderBehavior.InRange : RangefinderBehavior.Tracking;
		}
		return result;
	}
	
	/// <summary>
	/// The last texture is drawn as the full-size background; the fill uses one texture per step.
	/// textures must not be empty.
	/// </summary>
	public static void DrawCurvedBar (float amt, Color bgColor, Color color0, Color color1, Color color2, int x, int y, int width, int height, Texture2D[] textures, float alpha) {
		GUI.color = bgColor;
		SetGUIAlpha (GUI.color.a * alpha);
		GUI.Label (new Rect (x, y, width, height), textures[textures.Length - 1]);
		// Amounts at or below 0.01 show only the background.
		if (amt <= 0.01f) {
			GUI.color = Color.white;
			return;
		} else {
			if (amt < 0.5f)
				GUI.color = Color.Lerp (color0, color1, amt * 2);
			else
				GUI.color = Color.Lerp (color1, color2, (amt - 0.5f) * 2);
			SetGUIAlpha (alpha);
		}
		amt = Mathf.Clamp (amt, 0, 1);
		// Example: eight textures and amount 0.6 give index (int)(0.6 * 7) = 4; colour blends
		// color1 to color2 at 0.2.
		int texNum = (int)(amt * (textures.Length - 1));
		GUI.Label (new Rect (x, y, width, height), textures[texNum]);
		GUI.color = Color.white;
	}
	
	/// <summary>
	/// Examples: 1234567 gives 1.23M, 2500 gives 2.5K, 999.7 gives 999; exactly 1000 stays 1000,
	/// and negatives keep their sign. Formatting uses the current culture.
	/// </summary>
	public static string ShortNumber (float number) {
		string result = null;
		if (number > 1000000 || number < -1000000) {
			number /= 1000000;
			result = string.Format ("{0:0.00}", number) + "M";
		} else if (number > 1000 || number < -1000) {
			number /= 1000;
			result = string.Format ("{0:0.0}", number) + "K";
		} else {
			number = Mathf.Floor (number);
			// Concatenating the null result with a number yields just the number's text.
			result = result + number;
		}
		return result;
	}
	
	/// <summary>
	/// Returns false when the object is well inside the screen, so the caller draws its normal
	/// marker; returns true when it drew an arrow or chose to draw none. Sets onEdge and
	/// edgeGradient for the caller.
	/// </summary>
	bool DrawOffscreen (Transform thisTransform, Vector3 thisScreenPos, Pickup pickup, Interactable interact, TargetAcquire thisTA, float distAmt, OverlayInfo info) {
		bool drawOffscreenArrow = false;
		// Flips y to GUI orientation; points behind the camera are mirrored through the centre so
		// the arrow points the right way.
		thisScreenPos.y = Zigfrak.guiHeight - thisScreenPos.y;
		if (!Zigfrak.game.mainCamera.orthographic) {
			if (thisScreenPos.z <= 0) {
				drawOffscreenArrow = true;
				thisScreenPos.x = Zigfrak.guiWidth - thisScreenPos.x;
				thisScreenPos.y = Zigfrak.guiHeight - thisScreenPos.y;
			}
		}
		// Edge margin of 200 screen pixels in GUI units; anything inside it counts as off screen.
		int edgeOffset = (int)(200.0f / Zigfrak.guiScale);
		if (thisScreenPos.x < edgeOffset)
			drawOffscreenArrow = true;
		else if (thisScreenPos.x > Zigfrak.guiWidth - edgeOffset)
			drawOffscreenArrow = true;
		if (thisScreenPos.y < edgeOffset)
			drawOffscreenArrow = true;
		else if (thisScreenPos.y > Zigfrak.guiHeight - edgeOffset)
			drawOffscreenArrow = true;
		
		if (!drawOffscreenArrow)
			return false;
		// Objects of a mission the player is not on get no arrow and no marker.
		if (info.interact != null && info.interact.requireScenario && !Inventory.IsPlayerOnMission (info.interact.requireScenario))
			return true;
		if (info.rangefinderBehavior == RangefinderBehavior.Tracking)
			return false;
		if (info.rangefinderBehavior == RangefinderBehavior.OutOfRange)
			if (thisTransform != rangefinderTarget)
				return false;
		
		// Angle of the vector from the object to the pivot, measured from up; the cross product
		// sign extends it to 0 to 360.
		Vector3 center = new Vector3 (screenCenterish.x, Zigfrak.guiHeight * 0.5f, 0) - new Vector3 (thisScreenPos.x, thisScreenPos.y, 0);
		Vector3 up = new Vector3 (0, 1, 0);
		float angle = Vector3.Angle (center, up);
		if (Vector3.Cross (center, up).z > 0) {
			angle = 360 - angle;
		}
		// Arrow radius blends between 12.5% of the height and 25% of the width scaled by distAmt,
		// using the squared PingPong of angle / 90: 0 straight up or down, 1 left or right, 0.25
		// at 45 degrees.
		int distToEdge = (int)(Mathf.Lerp (Zigfrak.guiHeight * 0.125f * distAmt, Zigfrak.guiWidth * 0.25f * distAmt, Mathf.Pow (Mathf.PingPong (angle / 360 * 4, 1), 2)));
				
		// True when the object is on screen and in front but inside the edge margin.
		onEdge = (thisScreenPos.x >= 0 && thisScreenPos.x < Zigfrak.guiWidth && thisScreenPos.y >= 0 && thisScreenPos.y < Zigfrak.guiHeight && (Zigfrak.game.mainCamera.orthographic || thisScreenPos.z > 0));
		
		int adjustedEdgeOffset = edgeOffset;
		// Distance to the nearest edge among those checked; it stays at edgeOffset unless the
		// object is on edge.
		if (onEdge) {
			if (thisScreenPos.x < edgeOffset)
				adjustedEdgeOffset = (int)thisScreenPos.x;
			else if (thisScreenPos.x < Zigfrak.guiWidth)
				adjustedEdgeOffset = (int)(Zigfrak.guiWidth - thisScreenPos.x);
			if (thisScreenPos.y < edgeOffset)
				adjustedEdgeOffset = (int)Mathf.Min (adjustedEdgeOffset, thisScreenPos.y);
			else if (thisScreenPos.y < Zigfrak.guiHeight)
				adjustedEdgeOffset = (int)Mathf.Min (adjustedEdgeOffset, Zigfrak.guiHeight - thisScreenPos.y);
		}
		
		// Example: margin 200 and an object 50 from the left give ratio 0.25 and edgeGradient
		// about 0.16; the arrow slides toward the object's true distance from the pivot as it
		// nears the inner edge.
		if (adjustedEdgeOffset != edgeOffset) {
			edgeGradient = Mathf.SmoothStep (0, 1, Mathf.Clamp01 (adjustedEdgeOffset * 1.0f / (edgeOffset * 1.0f)));
			int edgeDist = (int)Vector2.Distance (new Vector2 (thisScreenPos.x, thisScreenPos.y), screenCenterish);
			distToEdge = (int)Mathf.Lerp (distToEdge, edgeDist - (edgeOffset + 25), edgeGradient);
		}
		
		// These cases draw no arrow but still return true after setting the edge state:
		// interactables that opt out, resource pickups while in combat, and non-target units while
		// the target list is open.
		if (interact && !interact.drawOffscreen)
			return true;
		if (pickup != null && pickup.item != null && pickup.item.type == ItemType.Resource && td.RecentlyInCombat ())
			return true;
		if (thisTransform && TargetAcquire.ShouldDrawTargetOrder () && thisTransform != ta.combatTarget && thisTransform != ta.target)
			return true;
		
		if (edgeGradient == -1) {
			SetGUIAlpha (1);
		} else {
			SetGUIAlpha (1 - edgeGradient);
		}
		
		// The arrow is drawn pointing up from the pivot and the whole GUI matrix rotated by angle,
		// in screen pixels, then rotated back at the end.
		Vector2 pivot = screenCenterish * Zigfrak.guiScale;
		GUIUtility.RotateAroundPivot (angle, pivot);
		
		Color tempColor2 = GUI.color;
		Rect edgeRect = new Rect ();
		int size = 0;
		int height = 0;
		int width = 0;
		// Pickup arrows: important ones grow with the pulse, common ones are small and fade with
		// combatAlpha. Each arrow is drawn twice in the same rect, shadow colour then the marker
		// colour.
		if (pickup) {
			GUI.color = pickup.item.ShadowColor ();
			SetGUIAlpha (GUI.color.a * (0.5f * tempColor2.a));
			bool wasCommon = false;
			if (IsPowerupOrMissionLoot (pickup)) {
				if (combatAlpha == 0)
					size = 40;
				else
					size = (int)Mathf.Lerp (40, Mathf.Lerp (50, 70, PulseGradient (pickup)), combatAlpha);
				width = (int)(size * 0.5f);
				height = (int)(width * 0.5f);
				edgeRect = new Rect (screenCenterish.x - height, screenCenterish.y - distToEdge - 175, width, size);
			} else {
				wasCommon = true;
				SetGUIAlpha (GUI.color.a * combatAlpha);
				edgeRect = new Rect (screenCenterish.x - 8, screenCenterish.y - distToEdge - 175, 16, 32);
			}
			GUI.Label (edgeRect, Zigfrak.game.directionArrow);
			GUI.color = tempColor2;
			if (wasCommon) {
				SetGUIAlpha (GUI.color.a * combatAlpha);
			}
			GUI.Label (edgeRect, Zigfrak.game.directionArrow);
			GUI.color = tempColor2;
		} else if (interact) {
			GUI.color = shadowColor;
			SetGUIAlpha (GUI.color.a * tempColor2.a);
			// Mission-area and tracked arrows use a larger 64 by 128 rect.
			if (interact.transform == Zigfrak.game.missionAreaInteract || info.rangefinderBehavior != RangefinderBehavior.None)
				edgeRect = new Rect (screenCenterish.x - 32, screenCenterish.y - distToEdge - 132, 64, 128);
			else
				edgeRect = new Rect (screenCenterish.x - 12, screenCenterish.y - distToEdge - 185, 24, 48);
			GUI.Label (edgeRect, Zigfrak.game.directionArrow);
			GUI.color = tempColor2;
			GUI.Label (edgeRect, Zigfrak.game.directionArrow);
		} else {
			// Unit arrows: the current target gets 128 long, others 32 while a target exists, and
			// 64 each when there is no target.
			int edgeLength;
			if (ta.target != null) {
				if (thisTransform == ta.target) {
					edgeLength = 128;
					width = 64;
					height = 32;
				} else {
					edgeLength = 32;
					width = 16;
					height = 8;
				}
			} else {
				edgeLength = 64;
				width = 32;
				height = 16;
			}
			// Newly hated units get an arrow that shrinks from double size over one second.
			if (ta.hateList.ContainsKey (thisTransform)) {
				TargetInfo t = ta.hateList[thisTransform];
				float amt = Time.time - t.time;
				if (amt <= 1) {
					int minArrowLength = edgeLength;
					int maxArrowLength = edgeLength * 2;
					int minArrowSpace = width;
					int maxArrowSpace = width * 2;
					edgeLength = (int)Mathf.SmoothStep (maxArrowLength, minArrowLength, amt);
					width = (int)Mathf.SmoothStep (maxArrowSpace, minArrowSpace, amt);
					height = (int)(width * 0.5f);
				}
			}
			GUI.color = shadowColor;
			SetGUIAlpha (GUI.color.a * tempColor2.a);
			edgeRect = new Rect (screenCenterish.x - height, screenCenterish.y - distToEdge - 165, width, edgeLength);
			GUI.Label (edgeRect, Zigfrak.game.directionArrow);
			GUI.color = tempColor2;
			GUI.Label (edgeRect, Zigfrak.game.directionArrow);
		}
		GUIUtility.RotateAroundPivot (-angle, pivot);
		return true;
	}
	
	/// <summary>
	/// Records a marker's colour and horizontal and vertical bearings for the compass on Repaint
	/// only; needs Camera.main to have a parent transform.
	/// </summary>
	public static void AddCompassMarker (Transform thisTransform) {
		if (!Event.current.type.Equals (EventType.Repaint))
			return;
		if (Camera.main) {
			ZigCompass.colors[thisTransform] = GUI.color;
			// Horizontal bearing is measured in the XZ plane against the camera parent's forward
			// direction.
			Vector3 atv = Camera.main.transform.parent.forward;
			Vector3 uiSpot = new Vector3 (atv.x, 0, atv.z);
			Vector3 tgtSpot = new Vector3 (Camera.main.transform.parent.position.x, 0, Camera.main.transform.parent.position.z) - new Vector3 (thisTransform.position.x, 0, thisTransform.position.z);
			// Subtracting from 180 turns the angle to the vector pointing from target to camera
			// into the angle toward the target: dead ahead gives 0, abeam 90; the cross product
			// sign picks the side.
			float angleDiff = 180 - Vector3.Angle (uiSpot, tgtSpot);
			Vector3 cross = Vector3.Cross (uiSpot, tgtSpot);
			if (cross.y > 0)
				angleDiff = 360 - angleDiff;
			ZigCompass.hPositions[thisTransform] = angleDiff % 360;
			// Vertical bearing repeats the calculation in the YZ plane.
			uiSpot = new Vector3 (0, Camera.main.transform.parent.forward.y, Camera.main.transform.parent.forward.z);
			tgtSpot = new Vector3 (0, Camera.main.transform.parent.position.y, Camera.main.transform.parent.position.z) - new Vector3 (0, thisTransform.position.y, thisTransform.position.z);
			angleDiff = 180 - Vector3.Angle (uiSpot, tgtSpot);
			cross = Vector3.Cross (uiSpot, tgtSpot);
			if (cross.x > 0)
				angleDiff = 360 - angleDiff;
			ZigCompass.vPositions[thisTransform] = angleDiff % 360;
		}
	}
	
	/// <summary>
	/// Draws every cached entry; DrawOverlay reads the dictionary without changing it during this
	/// loop.
	/// </summary>
	public virtual void DrawNameplates () {
		if (!Event.current.type.Equals (EventType.Repaint))
			return;
		foreach (Transform key in overlayInfo.Keys) {
			if (key == null || !key.gameObject.activeInHierarchy)
				continue;
			DrawOverlay (key);
		}
	}
	
	/// <summary>
	/// Shows up to seven entries centred on the current target index; entries inactive or missing
	/// from the cache are skipped, so fewer may appear. Clicking selects and closes the list;
	/// hovering keeps it open.
	/// </summary>
	public virtual void DrawTargetOrder () {
		if (!TargetAcquire.ShouldDrawTargetOrder ())
			return;
		
		if (targetOrder == null)
			return;
		
		index = ta.targetIndex;
		
		int width = 192;
		int height = 32;
		
		int i = 0;
		Transform thisTransform = null;
		
		// Column just right of the screen middle, 100 units from the top and bottom.
		GUILayout.BeginArea (new Rect (Zigfrak.guiWidth * 0.5f + 125, 100, 240, Zigfrak.guiHeight - 200));
		GUILayout.FlexibleSpace ();
		int extra = 3;
		int true_level = extra * 2 + 1;
		// Three entries on each side of the current one: at most seven.
		int max = Mathf.Min (targetOrder.Count, true_level);
		for (i = 0; i < max; i ++) {
			int op;
			if (targetOrder.Count > true_level) {
				// Example: 10 entries and index 1 show entries 8, 9, 0, 1, 2, 3, 4.
				op = (i + index - extra) % targetOrder.Count;
				//handle negative modulo
				if (op < 0) op += targetOrder.Count;
			} else {
				op = i;
			}
			thisTransform = targetOrder[op];
			// Skipped slots still count toward the seven, so the list does not shift.
			if (!thisTransform || !thisTransform.gameObject.activeInHierarchy) {
				continue;
			}
			if (!overlayInfo.ContainsKey (thisTransform)) {
				continue;
			}
			if (thisTransform == ta.target || thisTransform == ta.combatTarget) {
				SetGUIAlpha (0.875f);
			} else {
				SetGUIAlpha (0.25f);
			}
			OverlayInfo info = overlayInfo[thisTransform];
			GUILayout.BeginHorizontal ();
			CombatUnit u = thisTransform.GetComponent<CombatUnit> ();
			if (u && u.thumbnail) {
				GUILayout.Label (u.thumbnail, GUILayout.Width (height), GUILayout.Height (height));
			} else {
				GUILayout.Label (string.Empty, GUILayout.Width (height), GUILayout.Height (height));
			}
			GUI.contentColor = listColor;
			string text = info.label;
			// Each button's tooltip is the transform's instance ID; matching GUI.tooltip detects
			// the mouse is over this row.
			string tooltip = thisTransform.GetInstanceID () + string.Empty;
			GUIContent content = new GUIContent (text, tooltip);
			// Clicking sets the target and closes the list after 0.125 seconds; hovering another
			// row, unless keyboard input suppressed the mouse, keeps it open for 1.5 seconds.
			if (GUILayout.Button (content, GUILayout.Height (height), GUILayout.Width (width))) {
				ta.SetTarget (thisTransform);
				TargetAcquire.SetDrawTargetOrderTimer (0.125f);
			} else if (!ignoreMouse && GUI.tooltip == tooltip && thisTransform != ta.target && thisTransform != ta.combatTarget) {
				TargetAcquire.SetDrawTargetOrderTimer (1.5f);
			}
			GUILayout.EndHorizontal ();
			GUI.contentColor = Color.white;
		}
		GUILayout.FlexibleSpace ();
		GUILayout.EndArea ();
		
		GUI.color = Color.white;
	}
	
	/// <summary>
	/// Decides which pickups stay prominent: the crosshair choice, ammo below a quarter of its
	/// limit, powerups and items tied to a mission.
	/// </summary>
	public virtual bool IsPowerupOrMissionLoot (Pickup pickup) {
		if (pickup == null || pickup.item == null)
			return false;
		else if (pickup.transform == lowestCenterTarget)
			return true;
		else if (pickup.item.type == ItemType.Ammo) {
			// Example: limit 200 and 40 carried give 40 < 50, so the ammo counts as important.
			int amt = Inventory.AmmoCount (pickup.item.ammoType);
			int limit = Inventory.AmmoLimit (pickup.item.ammoType);
			return amt < limit * 0.25f;
		} else {
			bool result = pickup.item.type == ItemType.Powerup;
			if (!result)
				result = pickup.item.involvesMission != null;
			return result;
		}
	}
	
	/// <summary>
	/// Repeats every 4 seconds from the item's activation time: falls from 1 to 0 over the first
	/// half second, then stays 0.
	/// </summary>
	public virtual float PulseGradient (Pickup pickup) {
		if (pickup != null && pickup.item != null) {
			return Mathf.SmoothStep (1, 0, Mathf.Clamp01 ((Time.time - pickup.item.ActivationTime ()) % 4.0f * 2));
		}
		return 0;
	}
	
	/// <summary>
	/// One-second sawtooth falling from 1 to 0.
	/// </summary>
	public virtual float PulseGradient () {
		return Mathf.SmoothStep (1, 0, Time.time % 1.0f);
	}
	
	/// <summary>
	/// Alpha tracks stick deflection, summed over both axes; the inner knob moves 16 units per unit
	/// of axis value from the crosshair centre.
	/// </summary>
	public virtual void DrawJoystick () {
		float a = Mathf.Clamp01 (Mathf.Abs (ControlTarget.xAxisValue) + Mathf.Abs (ControlTarget.yAxisValue));
		Color color = GUI.color;
		color.a = a;
		GUI.color = color;
		GUI.Label (new Rect (screenCenter.x - 16, screenCenter.y - 16, 32, 32), Zigfrak.game.joystickOuterTexture);
		GUI.Label (new Rect (screenCenter.x - 16 + ControlTarget.xAxisValue * 16, screenCenter.y - 16 + ControlTarget.yAxisValue * 16, 32, 32), Zigfrak.game.joystickInnerTexture);
		GUI.color = Color.white;
	}
	
	/// <summary>
	/// Rotation angle for constant spin. Example: speed 90 at t=5 gives 90 degrees; negative speeds
	/// give angles from 0 down to -360.
	/// </summary>
	public static float AngleAtTimeForSpeed (float speed) {
		return Time.time * (speed / 360) % 1 * 360;
	}
}
