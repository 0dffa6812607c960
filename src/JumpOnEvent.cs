/*
 * Subscribes to one event and starts a jump when that event fires. The event's first object must
 * be this object, or share its name when requireNameOnly is set. The jump is skipped while the
 * player is on any listed mission, and also when the target is already the current location. The
 * static return location is shared by all instances: one with rememberOrigin records the current
 * spot, and one with returnToOrigin later jumps back there. DoJump waits until the game and
 * PositionManager are ready before it jumps.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang.Runtime;

[System.Serializable]
public class JumpOnEvent : MonoBehaviour {

	public ZigEvent		eventName;
	public GalaxyName	galaxyName;
	public string		targetName;
	public bool			rememberOrigin;
	public bool			returnToOrigin;
	public Mission[]	disableDuringMissions;
	public bool			requireNameOnly;
	
	[System.NonSerialized]
	private static GalaxyName returnGalaxyName;
	[System.NonSerialized]
	private static string returnTargetName;

	public void Awake() {
		Zigfrak.Sub(eventName,gameObject);
	}
	
	public void OnEvent(RegistrarEvent evt) {
		ZigEvent eventName	= evt.eventName;
		if( eventName != this.eventName ) return;
		if( !evt.obj1 ) return;
		
		if(disableDuringMissions != null && disableDuringMissions.Length > 0) {
			foreach(Mission mission in disableDuringMissions) {
				if(Inventory.IsPlayerOnMission(mission)) return;
			}
		}
		
		GameObject triggeredBy = evt.obj1;
		if(requireNameOnly) {
			if(!triggeredBy || triggeredBy.transform.name != transform.name) return;
		} else {
			if(triggeredBy.transform != transform) return;
		}
		
		// This writes into the instance's own fields, so the returned location stays in place for
		// later events on this object.
		if(returnToOrigin && !string.IsNullOrEmpty(returnTargetName)) {
			galaxyName = returnGalaxyName;
			targetName = returnTargetName;
		}
				
		if(Zigfrak.currentGalaxy == galaxyName && PositionManager.current.lastTarget && targetName == PositionManager.current.lastTarget.name) return;
		
		// If there is no last target, the origin falls back to saved prefs, and then to a fixed
		// default.
		if(rememberOrigin) {
			if(PositionManager.current.lastTarget != null) {
				returnGalaxyName = Zigfrak.currentGalaxy;
				returnTargetName = PositionManager.current.lastTarget.name;
			} else if (GhettoPrefs.HasKey("location") && GhettoPrefs.HasKey("galaxy")) {
				returnGalaxyName = (GalaxyName) GhettoPrefs.GetInt("galaxy");
				returnTargetName = GhettoPrefs.GetString("location");
			}	else {
				returnGalaxyName = GalaxyName.Nautilus;
				returnTargetName = "Beta Station";
			}
		}
		
		PositionManager.current.StartCoroutine(DoJump(galaxyName,targetName));
	}

	public static IEnumerator DoJump(GalaxyName galaxyName, string targetName) {
		// At least one frame is skipped before readiness is checked.
		yield return null;
		while(
				!Zigfrak.started 					||
				PositionManager.current == null || PositionManager.current.IsJumping() || PositionManager.loadingMap ||
				!PositionManager.madeFirstJump
			  ) yield return null;
				
		PositionManager.JumpToTarget(galaxyName,targetName);
	}
}
