using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Dock : MonoBehaviour
{
	/// <summary>
	/// Targeting info is stored here
	/// </summary>
	public TargetAcquire ta;
	/// <summary>
	/// Inventory and contained items are stored here
	/// </summary>
	public Inventory inventory;
	// This unit is a building, don't calulate dynamics
	public bool isStation = false;
	/// <summary>
	/// Where are we in the docking process?
	/// </summary>
	public DockingState dockingState = DockingState.None;
	/// <summary>
	/// This unit is getting docked
	/// </summary>
	public bool isSlave = false;
	/// <summary>
	///  Record the targetability of the unit before it docked, so we can restore it after.
	/// </summary>
	public bool wasTargetable = true;
	/// <summary>
	/// This unit was assigned to dock with me
	/// </summary>
	public CombatUnit requestor;
	/// <summary>
	/// I am requesting to dock with this unit
	/// </summary>
	public Dock targetDock;
	/// <summary>
	/// Reference to self as CombatUnit
	/// </summary>
	private CombatUnit unit;
	/// <summary>
	/// Reference to this unit's velocity calculator
	/// </summary>
	private VelocityCalculator calculator;
	/// <summary>
	/// Where is this guy physically attached?
	/// </summary>
	private	ConfigurableJoint joint;
	/// <summary>
	///  Keep track in case the other ship never gets around to docking with me.
	/// </summary>
	private float myDockingTimer = 0;
	/// <summary>
	/// Shared by every Dock: holds the real time a player-driven docking began, or 0 when none is
	/// in progress, so the Docking state can fade and time out the player's approach only.
	/// </summary>
	[System.NonSerialized]
	private static float dockingTimer = 0;
	/// <summary>
	/// Send the SetDocked message next frame - this allows the
	/// docking units to collide before they're joined physically.
	/// </summary>
	private bool dockNextFrame = false;
	/// <summary>
	/// Self-referential physics handle
	/// </summary>
	private Rigidbody _rigidbody;
	/// <summary>
	/// Localized copy of position for locking
	/// </summary>
	private Vector3 lockPosition;
	/// <summary>
	/// Localized copy of rotation for locking
	/// </summary>
	private Quaternion lockRotation;
	/// <summary>
	/// Approved string
	/// </summary>
	[System.NonSerialized]
	private static string approvedString = "Docking Request Approved";
	/// <summary>
	/// Denied string
	/// </summary>
	[System.NonSerialized]
	private static string deniedString = "Docking Request Denied";
	/// <summary>
	/// Docking timeout period
	/// </summary>
	[System.NonSerialized]
	private static float maxTravelTime = 10;

	public void Start ()
	{
		// unit must be assigned through SetCombatUnit before Start runs, or this dereference
		// throws.
		ta = unit.ta;
		if(unit.autopilot) calculator = unit.autopilot.GetCalculator ();
		_rigidbody = GetComponent<Rigidbody>();
	}

	public void Initiate ()
	{
		if(!ta) ta = unit.ta;
		// Gives the partner 30 real-time seconds to finish; FixedUpdate undocks non-player masters
		// still mid-process after that.
		myDockingTimer = Time.realtimeSinceStartup + 30;
		if(!targetDock){
			dockingState = DockingState.None;
			return;
		} else {
			dockingState = DockingState.Docking;
			if(Zigfrak.IsPlayerDelegate(transform) && !isSlave){
				dockingTimer = Time.realtimeSinceStartup;
			}
			if(!isSlave){
				// Only the approaching side disengages; the slave is the one being docked with and
				// keeps its current behaviour.
				gameObject.BroadcastMessage("Disengage",SendMessageOptions.DontRequireReceiver);
			}
			if(unit && !unit.addedMutatorItems){
				unit.DelayedItemLoad();
			}
		}
	}

	public void SetDocked ()
	{
		if(!ta) ta = unit.ta;
		if(Zigfrak.IsPlayerDelegate(transform)){
			dockingTimer = 0;
			if(Fader.current != null) Fader.current.SetFadeOut ();
			Zigfrak.PlayClip(Zigfrak.game.dockSound);
		}
		// The partner can vanish between frames, so targetDock is checked again after each step
		// that could have released it.
		if(targetDock == null) SetUndocked ();
		else {
			wasTargetable = ta.targetable;
			if(targetDock){
				if(targetDock.isStation) ta.targetable = false;
				// A partner already docked to some other unit refuses this one; the state falls
				// back to None without any undock cleanup.
				if(targetDock.dockingState == DockingState.Docked){
					if(targetDock.targetDock != this){
						dockingState = DockingState.None;
						return;
					}
				}
			}
			if(targetDock == null) SetUndocked ();
			else {
				// Only the master moves and joins; it then calls SetDocked on the slave, which
				// skips this block and just records its own docked state.
				if(!isSlave){
					Vector3 offset = new Vector3();
					if(CameraModeToggler.current && Zigfrak.IsPlayerDelegate(transform)) CameraModeToggler.current.SetToPlayer ();
					BoxCollider targetCollider = (BoxCollider)targetDock.GetComponent(typeof(BoxCollider));
					BoxCollider myCollider = (BoxCollider)GetComponent(typeof(BoxCollider));
					Transform targetDockTransform = targetDock.transform;
					Rigidbody targetRigidbody = targetDock.GetComponent<Rigidbody>();
					CombatUnit targetCombatUnit = targetDock.GetComponent<CombatUnit>();
					if(targetCollider && myCollider){
						// Collision is ignored while the ship is teleported into place so the
						// overlap cannot push the pair apart; it is re-enabled once the joint is
						// set.
						Physics.IgnoreCollision(targetCollider, myCollider);
						// Stacks the two ships along the target's up axis, each at 51% of its
						// scaled box height, leaving a small gap, e.g. heights 10 and 4 at scale 1
						// give 5.1 + 2.04 = 7.14 units.
						offset = (targetDockTransform.up * targetCollider.size.y * targetDockTransform.localScale.y * .51f) + (targetDockTransform.up *myCollider.size.y*transform.localScale.y*.51f);
						if(targetDock.isStation && Zigfrak.IsPlayerDelegate(transform)){
							if(targetCombatUnit != null) Zigfrak.game.cameraController.SetTargetUnit(targetCombatUnit);
							else Zigfrak.game.cameraController.SetTarget(targetDockTransform);
						}
					} else if(targetDock.isStation && Zigfrak.IsPlayerDelegate(transform)){
						if(targetCombatUnit != null) Zigfrak.game.cameraController.SetTargetUnit(targetCombatUnit);
						else Zigfrak.game.cameraController.SetTarget(targetDockTransform);
						// Without both box colliders there is no size to stack by, so a fixed
						// offset along x is used instead.
						offset = new Vector3(32000,0,0);
					} else offset = new Vector3(32000,0,0);

					bool oldKinematic = _rigidbody.isKinematic;
					if(targetDock == null) {
						SetUndocked ();
						return;
					} else _rigidbody.isKinematic = true;
					transform.rotation = targetDockTransform.rotation;
					// Matches the target's rotation, then flips 180 degrees about z so the ship
					// faces the target upside down across the contact.
					float newZ = transform.localRotation.eulerAngles.z + 180;
					Quaternion eulerTest = transform.localRotation; 
					Vector3 eulerAngles = eulerTest.eulerAngles;
					eulerAngles.z = newZ;
					eulerTest.eulerAngles = eulerAngles;
					transform.localRotation = eulerTest;
					transform.position = targetDockTransform.position - offset;
					if(targetDock == null){
						SetUndocked ();
						return;
					}
					if(Zigfrak.IsPlayerDelegate(transform)){
						Zigfrak.game.cameraController.transform.position = Zigfrak.game.cameraController.GetTarget().position;
						Zigfrak.game.cameraController.ZeroCameraVelocity ();
					}
					joint = (ConfigurableJoint)transform.GetComponent(typeof(ConfigurableJoint));
					if(!joint){
						joint = (ConfigurableJoint)gameObject.AddComponent(typeof(ConfigurableJoint));
					}
					// Anchor sits midway between the two centres, in the ship's local space as
					// Unity reads it.
					joint.anchor = (transform.position - targetDockTransform.position) * 0.5f;
					joint.xMotion = ConfigurableJointMotion.Locked;
					joint.yMotion = ConfigurableJointMotion.Locked;
					joint.zMotion = ConfigurableJointMotion.Locked;
					joint.angularXMotion = ConfigurableJointMotion.Locked;
					joint.angularYMotion = ConfigurableJointMotion.Locked;
					joint.angularZMotion = ConfigurableJointMotion.Locked;
					joint.projectionMode = JointProjectionMode.PositionAndRotation;
					// Zero projection tolerance snaps any drift straight back, keeping the pair
					// rigid.
					joint.projectionDistance = 0;
					joint.projectionAngle = 0;
					joint.connectedBody = targetRigidbody;
					_rigidbody.isKinematic = oldKinematic;
					if(_rigidbody){
						if(!oldKinematic) _rigidbody.velocity = Vector3.zero;
						if(!_rigidbody.freezeRotation) _rigidbody.angularVelocity = Vector3.zero;
					}
					if(targetRigidbody){
						if(!targetRigidbody.isKinematic) targetRigidbody.velocity = Vector3.zero;
						if(!targetRigidbody.freezeRotation) targetRigidbody.angularVelocity = Vector3.zero;
					}
					if(targetDock == null) {
						SetUndocked ();
						return;
					}
					if(targetDock){
						// Points the partner back at this dock before its SetDocked, which rejects
						// a docked partner whose targetDock is not this.
						targetDock.targetDock = this;
						targetDock.SetDocked ();
					}
					if(targetCollider && myCollider) Physics.IgnoreCollision(targetCollider, myCollider, false);
				}
				dockingState = DockingState.Docked;
				Zigfrak.Throw (ZigEvent.Docked, gameObject, null);
				lockPosition = transform.position;
				lockRotation = transform.rotation;
				if(Zigfrak.IsPlayerDelegate(transform))
				{
					InventoryUI.dockingContext = DockingContext.Missions;
					MissionEndpoint endPoint = (MissionEndpoint)targetDock.GetComponent(typeof(MissionEndpoint));
					if(endPoint && endPoint.missions != null)
					{
						foreach(Mission m in endPoint.missions)
						{
							if(!m) continue;
							// A completed mission is opened for inspection only when its name
							// matches one this endpoint offers.
							foreach(Mission i in inventory.missions)
							{
								if(!i)
								{
									continue;
								}
								if(m.name != i.name){
									continue;
								}
								if(i.IsComplete(inventory))
								{
									InventoryUI.SetInspectMission (i);
								}
							}
						}
					}
				}
				ta.SetTarget (null);
			}
		}
	}

	/// <summary>
	/// Complete Disengage
	/// </summary>
	public void SetUndocked ()
	{
		if(!ta) ta = unit.ta;
		if(unit.autopilot) unit.autopilot.holdTimer = 0;
		myDockingTimer = 0;
		if(Zigfrak.IsPlayerDelegate(transform)){
			if(InventoryUI.current != null) InventoryUI.current.CloseVendorWindows ();
			Zigfrak.PlayClip(Zigfrak.game.undockSound);
			ControlTarget.current.SetTarget(Zigfrak.playerUnit);
			CameraModeToggler.current.SetToPlayer ();
		}
		ta.targetable = wasTargetable;
		// The master undocks the slave first, marking it slave so the recursion stops there.
		if(!isSlave && targetDock){
			targetDock.isSlave = true;
			targetDock.SetUndocked ();
			ta.SetTarget (targetDock.transform);
		}		
		if(joint){
			joint.connectedBody = null;
			Destroy (joint);
		}
		if(targetDock){
			if(!isSlave && !_rigidbody.isKinematic){
				// Both hulls get an opposite relative push along their up axes to separate after
				// the joint is removed.
				_rigidbody.AddRelativeForce(Vector3.up * 1000);
				if(!targetDock.GetComponent<Rigidbody>().isKinematic) targetDock.GetComponent<Rigidbody>().AddRelativeForce(Vector3.up * 1000);
			}
			if(Zigfrak.IsPlayerDelegate(transform) && targetDock.transform != ta.combatTarget) ta.SetTarget (null);
		}
		// Captured before targetDock is cleared so the Undocked event can still report the former
		// partner.
		GameObject oldDockedObject = (targetDock == null) ? null : targetDock.gameObject;
		targetDock = null;
		if(Zigfrak.IsPlayerDelegate(transform))
		{
			dockingTimer = 0;
			if(Fader.current != null) Fader.current.SetFadeOut ();
		}
		dockingState = DockingState.None;
		Zigfrak.Throw (ZigEvent.Undocked, gameObject, oldDockedObject);
	}

	/// <summary>
	/// Check for AI-Unit side undocking if decisions made
	/// elsewhere cause it.
	/// Also, run a safety net to keep the docking purpose internal only.
	/// Also, this func gets calculator if it's created later.
	/// </summary>
	public void FixedUpdate ()
	{
		if(!calculator && unit.autopilot) calculator = unit.autopilot.GetCalculator ();
		if(!ta) ta = unit.ta;
		if(dockNextFrame){
			SetDocked ();
			dockNextFrame = false;
			return;
		}
		// A scenario can force the player to stay docked to one named target: dock when idle,
		// undock from anything else.
		if(transform == Zigfrak.player && Mission.scenario && Mission.scenario.forceDocking){
			if(dockingState == DockingState.None){
				string s = Mission.scenario.forceDockingTargetName;
				foreach(TargetAcquire t in TargetAcquire.allTargets){
					if(!t || !t.gameObject.activeInHierarchy){
						continue;
					}
					if(t.name != s){
						continue;
					}
					targetDock = t.GetComponent<Dock>();
					// Knock makes the named target the slave and this unit the master, so
					// SetDocked here runs the join path.
					if(targetDock.Knock (this)) SetDocked ();
					break;
				}
			} else if(dockingState == DockingState.Docked && targetDock){
				if(targetDock.name != Mission.scenario.forceDockingTargetName)
				{
					SetUndocked ();
					return;
				}
			}
		}
		switch(dockingState)
		{
			// Auto-assist passed off from elsewhere
			case DockingState.Confirming:
				// Confirming holds until the requestor is gone; it bypasses the rest of this
				// frame's state handling.
				if(!requestor || !requestor.gameObject.activeInHierarchy) dockingState = DockingState.None;
				return;
			default:
				// A requestor left over in any other state is stale and resets this dock.
				if(requestor){
					requestor = null;
					dockingState = DockingState.None;
					return;
				}
				// If we do not receive confirmation for nearly the amount of time specified below,
				// we should never attempt to initiate.  Also, if slave status has been set, because
				// we confirmed a request but then no docking was assigned, set dockingState to None again
				// so we do not block other confirmation requests.
				// dockingTimer is static, so we can tell if docking request was initiated by a player.
				if(!isSlave && !Zigfrak.IsPlayerDelegate(transform))
				{
					if(myDockingTimer > 0 && Time.realtimeSinceStartup > myDockingTimer) {
						if(dockingState != DockingState.Docked 
						&& dockingState != DockingState.Symbiosis
						&& dockingState != DockingState.None)
						{
							SetUndocked ();
							return;
						}
					}
				}
				break;
		}

		// Now it's time for the big switch
		switch(dockingState){
			// We're not doing anything, so make sure we're set to be calculated for dynamics
			case DockingState.None:
				// Docked non-station ships become triggers, so this undoes that once back to None.
				if(GetComponent<Collider>().isTrigger) GetComponent<Collider>().isTrigger = false;
				if(targetDock) targetDock = null;
				return;
			// We've agreed on who will be docking with whom, so let's get prepared for real force dynamics.
			case DockingState.Initiating:
				if(!targetDock || !targetDock.gameObject.activeInHierarchy){
					SetUndocked ();
					return;
				}
				Initiate ();
				return;
			// We're moving towards docking with someone.
			case DockingState.Docking:
				if(!targetDock || !targetDock.gameObject.activeInHierarchy){
					SetUndocked ();
					return;
				}
				// Docking range is ten times the target's z half-extent, e.g. extent 3 gives 30.
				float dist = (targetDock.GetComponent<Collider>().bounds.extents.z * 10);
				// The screen fades to black a second before the forced dock at maxTravelTime.
				if(dockingTimer > 0 && Time.realtimeSinceStartup - dockingTimer >= (maxTravelTime - 1)) if(Fader.current != null) Fader.current.SetFadeIn (Color.black);
				if(calculator && targetDock && targetDock.transform == calculator.targetTransform && transform == Zigfrak.player){
					if(Mission.scenario && Mission.scenario.forceDocking && Mission.scenario.forceDockingTargetName == targetDock.name)
					{
						SetDocked ();
						return;
					}
					if(calculator.distance < dist){
						// Relative speed must be below about 224 units per second (square root of
						// 50000).
						if(calculator.relativeVelocity.sqrMagnitude < 50000){
							SetDocked ();
							return;
						}
					}
					// The player's approach is forced to complete once maxTravelTime real seconds
					// have passed.
					if(dockingTimer > 0 && Time.realtimeSinceStartup - dockingTimer >= maxTravelTime){
						SetDocked ();
						return;
					}
				}
				return;
			// We are together and have made use of force dynamics if necessary.
			case DockingState.Docked:
				// If Docked serves no purpose, undock performs internal cleanup.
				if(!targetDock || !targetDock.gameObject.activeInHierarchy) SetUndocked ();
				else if(!joint && !isSlave && !isStation && !targetDock.isStation) SetUndocked ();
				else if(!isStation && !GetComponent<Collider>().isTrigger) GetComponent<Collider>().isTrigger = true;
				return;
			// Both units are motion-locked together.
			case DockingState.Symbiosis:
				if(!targetDock || !targetDock.gameObject.activeInHierarchy){
					SetUndocked ();
					return;
				}
				if(!joint && !isSlave && !isStation && !targetDock.isStation){
					SetUndocked ();
					return;
				}
				return;
			case DockingState.Undocking:
				SetUndocked ();
				return;
		}
	}

	/// <summary>
	/// Docked units will dock next frame (and not this frame) when they've collided.
	/// </summary>
	public void OnCollisionEnter (Collision collision)
	{
		if(!unit) return;
		if(!ta) ta = unit.ta;
		// don't dock with anything that hits us after we've already docked.  only concerned with docking status for now.
		if(targetDock != null){
			if(dockingState == DockingState.Docking){
				if(collision.transform == targetDock.transform){
					dockNextFrame = true;
				}
			}
		}
	}

	public void Nevermind ()
	{
		if(!ta) ta = unit.ta;
		if(Fader.current != null) Fader.current.SetFadeOut ();
		if(targetDock && targetDock.targetDock == this) targetDock.targetDock = null;
		targetDock = null;
	}

	public Dock FindDockingTarget ()
	{
		Dock thisDock;
		if(dockingState != DockingState.None) thisDock = null;
		else {
			List<Transform> possibleTargets = new List<Transform>();
			if(targetDock){
				possibleTargets.Add(targetDock.transform);
			} else if(Zigfrak.IsPlayerDelegate(transform) && ta.target && ta.combatTarget){
				// Picks the target nearer the screen centre first; a point behind the camera is
				// penalised by screen width squared.
				var w = new Vector3(Screen.width / 2f, Screen.height / 2f, 1);
				var mw = Screen.width * Screen.width;
				var w2 = Zigfrak.game.mainCamera.WorldToScreenPoint(ta.target.position);
				var mag1 = (w2 - w).sqrMagnitude;
				if(w2.z < 1) mag1 += mw;
				
				var w3 = Zigfrak.game.mainCamera.WorldToScreenPoint(ta.combatTarget.position);
				var mag2 = (w3 - w).sqrMagnitude;
				if(w3.z < 1) mag2 += mw;
				if(mag1 < mag2)
				{
					possibleTargets.Add(ta.target);
					possibleTargets.Add(ta.combatTarget);
				} else {
					possibleTargets.Add(ta.combatTarget);
					possibleTargets.Add(ta.target);
				}
			} else{
				if(ta.combatTarget) possibleTargets.Add(ta.combatTarget);
				if(ta.target) possibleTargets.Add(ta.target);
			}
			foreach(Transform curTarget in possibleTargets)
			{
				if(!curTarget){
					continue;
				}
				CombatUnit targetUnit = (CombatUnit)curTarget.GetComponent(typeof(CombatUnit));
				if(!targetUnit){
					continue;
				}
				if(targetUnit.dock.dockingState != DockingState.None){
					continue;
				}
				CombatUnit dockingUnit = null;
				Reputation reputation = ta.ReputationForFaction (targetUnit.ta.faction);
				// Hated units can only be boarded once disabled; others can be docked with
				// directly.
				if(reputation == Reputation.Hated){
					if(targetUnit.td.IsUnitDisabled ()){
						dockingUnit = targetUnit;
						if(Zigfrak.IsPlayerDelegate (curTarget)){
							// Show Subtitle
							SubtitleConsole.Write (name+" is boarding your ship!");
						}
					}
				}
				else {
					dockingUnit = targetUnit;
				}
				if(dockingUnit){
					thisDock = dockingUnit.dock;
					return thisDock;
				}
			}
			if(Zigfrak.IsPlayerDelegate(transform)) SubtitleConsole.Write ("Unable to assign docking target");
			thisDock = null;
		}
		return thisDock;
	}

	public void IssueTappedTargetWarning()
	{
		SubtitleConsole.Write ("Target is docking with a different unit.");
	}

	public bool KnockPolitely ()
	{
		// Sets the player's dock to Confirming with this unit as requestor; fails if the player is
		// already busy.
		if(Zigfrak.playerDelegate == null || Zigfrak.playerDelegate.dock == null) return false;
		if(Zigfrak.playerDelegate.dock.dockingState != DockingState.None) return false;
		Zigfrak.playerDelegate.dock.dockingState = DockingState.Confirming;
		Zigfrak.playerDelegate.dock.requestor = unit;
		return true;
	}

	/// <summary>
	/// This function confirms docking a ship to another based on factors like disabled state
	/// or location of mutual play.  It also assigns docking partner for combinations that get approved.
	/// </summary>
	public bool Knock (Dock caller)
	{
		if(!ta) ta = unit.ta;
		var test = ta.GetTakeDamage ();
		// A dock already in any process refuses, leaving the caller untouched.
		if(dockingState != DockingState.None){
			return false;
		}
		if(caller == null){
			dockingState = DockingState.None;
			return false;
		}
		// The knocked unit becomes the slave and the caller the master who will move and join.
		targetDock = caller;
		caller.targetDock = this;
		dockingState = DockingState.Initiating;
		targetDock.dockingState = DockingState.Initiating;
		isSlave = true;
		targetDock.isSlave = false;
		// Try to get it to keep strating after confirmation
		// by setting the hold timer a bit out.  It will then
		// reactivate docking tendencies after that time.
		if(unit.type == UnitType.Small && unit.autopilot) unit.autopilot.holdTimer = Time.time + 60;
		var targetAutopilot = (Autopilot)targetDock.GetComponent(typeof(Autopilot));
		if(targetAutopilot) targetAutopilot.holdTimer = 0;
		if(Zigfrak.playerDelegate != null && caller == Zigfrak.playerDelegate.dock && CameraModeToggler.current) CameraModeToggler.current.SetToCinema ();
		return true;
	}

	/// <summary>
	/// Help the player out if his ship is broken anywhere.
	/// </summary>
	public static bool ShouldEncourageDocking ()
	{
		if(Zigfrak.playerDelegate != null && Zigfrak.playerDelegate.dock != null) if(Zigfrak.playerDelegate.dock.dockingState == DockingState.Docked) return false;

		// Inside a scenario, docking is encouraged only where the scenario permits it.
		if(Mission.scenario) return (Mission.scenario && Mission.scenario.permitDocking);
		return true;
	}

	/*
	-----------------------------
	PUBLIC ACCESSORS & GETS
	-----------------------------
	*/
	
	public void SetCombatUnit(CombatUnit thisUnit)
	{
		unit = thisUnit;
	}

	public CombatUnit GetCombatUnit()
	{
		return unit;
	}
}
