/*
 * Handles the cancel key as a priority ladder in which each step runs only if no earlier step
 * acted. The order is: absorb the press during a cut scene or location text, drop a pending
 * template, close open inventory and menu panels together, step back out of the map, resume a
 * paused game, undock unless the scenario forces docking, clear target order display or targets,
 * and finally pause. cancelTime records the time of any press that acted.
 */
using UnityEngine;

[System.Serializable]
public class Cancel : MonoBehaviour {
	#region Fields
	[System.NonSerialized]
	public static float cancelTime;
	
	[System.NonSerialized]
	public static Cancel current;
	public Item item;
	
	#endregion
	
	#region Methods
	public virtual void Awake () {
		item = GetComponent<Item>();
		current = this;
	}
	
	public virtual void OnKeypress () {
		bool didSomething = false;
		
		Zigfrak game = Zigfrak.game;
		if (!game) return;
		
		CombatUnit playerDelegate = Zigfrak.playerDelegate;
		if (!playerDelegate) return;
		
		TargetAcquire ta = playerDelegate.ta;
		
		PositionManager positionManager = game.positionManager;
		CameraController cameraController = game.cameraController;
		Inventory playerInventory = Zigfrak.playerInventory;
		
		// A cut scene or location text consumes the press without changing anything, blocking
		// every later step.
		if (CutScene.current || LocationText.current) didSomething = true;
		if (!didSomething && InventoryUI.pendingTemplate) {
			didSomething = true;
			InventoryUI.unsetPendingTemplate = true;
		}
		if (!didSomething && playerInventory) if (playerInventory.drawInventory || playerInventory.drawEquipped || playerInventory.pendingItem || playerInventory.modifyItem || playerInventory.useItem || InventoryUI.drawSpecs || InventoryUI.GetPendingMission() || InventoryUI.GetInspectMission() || InventoryUI.drawCommands || Options.drawGUI) {
			didSomething = true;
			playerInventory.drawInventory = false;
			playerInventory.drawEquipped = false;
			playerInventory.pendingItem = null;
			playerInventory.modifyItem = null;
			playerInventory.useItem = null;
			InventoryUI.drawSpecs = false;
			InventoryUI.SetPendingMission(null);
			InventoryUI.SetInspectMission(null);
			InventoryUI.drawCommands = false;
			Options.drawGUI = false;
		}
		// With a jump target set, a press only clears it and resets zoom; the map closes on a
		// press with no jump target.
		if (!didSomething && positionManager.showMap) {
			if (positionManager.JumpTarget()) {
				positionManager.SetJumpTarget(null);
				positionManager.zoomLevel = 0;
				positionManager.SaveStartVars();
				positionManager.doRefreshTargets = true;
			} else {
				positionManager.showMap = false;
			}
			didSomething = true;
		}
		if (!didSomething) if (Time.timeScale == 0) {
			didSomething = true;
			Zigfrak.ResumeGame();
		}
		if (!didSomething && playerInventory && playerInventory.dock.dockingState == DockingState.Docked) if (!Mission.scenario || !Mission.scenario.forceDocking) {
			playerInventory.dock.dockingState = DockingState.Undocking;
			didSomething = true;
		}
		if (!didSomething) if (cameraController.GetTarget()) {
			if (TargetAcquire.ShouldDrawTargetOrder()) {
				TargetAcquire.SetDrawTargetOrderTimer(0);
				didSomething = true;
			}
			if (!didSomething) if (ta.target || ta.combatTarget) {
				ta.target = null;
				ta.combatTarget = null;
				didSomething = true;
			}
		}
		// Pausing comes last, so it happens only when nothing else was open, and only at normal
		// speed; a paused game was already resumed above, so one press never resumes and pauses.
		if (!didSomething) if (Time.timeScale == 1) {
			didSomething = true;
			Zigfrak.PauseGame();
		}
		if (didSomething) cancelTime = Time.time;
	}
	
	#endregion
}
