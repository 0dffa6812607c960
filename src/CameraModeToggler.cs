/*
 * Switches the main camera between player, weapon, tactical and cinematic views, setting
 * projection, clip plane, viewport, highlight and GUI visibility for each. The Set methods are
 * called both from outside and from this class's own per-frame Update, which reads autopilot,
 * cutscene, docking and alert state to pick the mode each frame. Events reaching OnEvent send the
 * view to cinema. A jump-drive event also sets a flag that the next cinema switch consumes to
 * re-enable bloom and flash white.
 */
using UnityEngine;
using System;
[System.Serializable]
public class CameraModeToggler : MonoBehaviour
{
    private CameraController controller;
    private PositionManager pm;
    public BloomAndFlares bloom;
    [NonSerialized()]
    public static CameraModeToggler current;
    private bool usedJumpDrive;
    public virtual void Awake()
    {
        bloom = Camera.main.GetComponent<BloomAndFlares>();
        Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
        Zigfrak.Sub(ZigEvent.EnteredSystem, gameObject);
        controller = GetComponent<CameraController>();
        pm = GetComponent<PositionManager>();
        // The static reference points at the most recently awakened toggler.
        current = this;
    }
    public virtual void SetToPlayer()
    {
        if(InventoryUI.escapeToShipyard) return;
        if(!Zigfrak.player) return;
        // Only entering from a non-flight view flashes black and restores the GUI, so swapping
        // between Player and Weapon stays seamless.
        if(controller.cameraMode != CameraMode.Weapon && controller.cameraMode != CameraMode.Player)
        {
            if(Fader.current != null) Fader.current.FlashColor(Color.black);
            Zigfrak.hideGUI = false;
        }
        controller.SetTargetUnit(Zigfrak.playerDelegate);
        controller.cameraMode = CameraMode.Player;
        controller.transform.position = Zigfrak.player.position;
        controller.transform.rotation = Zigfrak.player.rotation;
        Zigfrak.game.mainCamera.fieldOfView = 85;
        // The target and transform are already set to the player before this check. A delegate
        // that is not Small, unless sticky weapons is set, then ends up in Tactical mode rather
        // than Player.
        if (Zigfrak.playerDelegate != null && Zigfrak.playerDelegate.type != UnitType.Small && !controller.stickyWeapons)
        {
            SetToTactical();
        }
        else
        {
            Zigfrak.game.positionManager.tacticalGrid.gameObject.SetActive(false);
            Zigfrak.game.mainCamera.orthographic = false;
            Zigfrak.game.mainCamera.nearClipPlane = 10;
            Zigfrak.game.mainCamera.rect = new Rect(0, 0, 1, 1);
            Zigfrak.SetHighlight(true);
        }
    }
    public virtual void SetToWeapon()
    {
        if(InventoryUI.escapeToShipyard) return;
        if(!Zigfrak.player) return;
        Zigfrak.game.positionManager.tacticalGrid.gameObject.SetActive(false);
        controller.cameraMode = CameraMode.Weapon;
        Zigfrak.game.mainCamera.orthographic = false;
        Zigfrak.game.mainCamera.nearClipPlane = 10;
        Zigfrak.game.mainCamera.rect = new Rect(0, 0, 1, 1);
        Zigfrak.SetHighlight(true);
    }
    public virtual void SetStickyWeapons()
    {
        // SetToWeapon runs before the flag is set. Update keeps this weapon view only while the
        // player stays docked to its delegate.
        SetToWeapon();
        controller.stickyWeapons = true;
    }
    public virtual void SetToCinema()
    {
        Zigfrak.game.positionManager.tacticalGrid.gameObject.SetActive(false);
        Transform cinematicTarget = controller.GetTarget();
        // A new target is picked when there is no playerTA, or when the current target is not the
        // dock being approached.
        if(Zigfrak.playerTA == null || cinematicTarget != null && Zigfrak.playerDock.targetDock != null && cinematicTarget != Zigfrak.playerDock.targetDock.transform) controller.GetNewTarget();
        // The camera lingers on a target for 15 to 30 seconds from now.
        controller.attractTimer = Time.time + 15 + UnityEngine.Random.value * 15;
        controller.cameraMode = CameraMode.Cinema;
        Zigfrak.hideGUI = true;
        // The flag is cleared here, so only the first cinema switch after a jump gets bloom and
        // the white flash.
        if(usedJumpDrive)
        {
            if(bloom) bloom.enabled = true;
            usedJumpDrive = false;
            if(Fader.current != null) Fader.current.FlashColor(Color.white);
        }
        else if(Fader.current != null) Fader.current.FlashColor(Color.black);
        pm.showMap = false;
        Zigfrak.game.mainCamera.orthographic = false;
        Zigfrak.game.mainCamera.nearClipPlane = 10;
        Zigfrak.game.mainCamera.rect = new Rect(0, 0, 1, 1);
        Zigfrak.SetHighlight(false);
        if(cinematicTarget != null && !Zigfrak.game.positionManager.IsJumping())
        {
            Zigfrak.game.mainCamera.fieldOfView = 15;
            // The camera is placed at a random point up to 50000 units from the target and looks
            // back at it. The narrow 15-degree field of view gives a telephoto shot. This is
            // skipped during a jump.
            controller.transform.position = ((cinematicTarget.position) - (UnityEngine.Random.insideUnitSphere * 50000));
            controller.transform.LookAt(cinematicTarget);
        }
    }
    public virtual void SetToTactical()
    {
        if(InventoryUI.escapeToShipyard) return;
        if(!Zigfrak.player) return;
        controller.cameraMode = CameraMode.Tactical;
        pm.showMap = false;
        Zigfrak.hideGUI = false;
        Zigfrak.game.mainCamera.transform.localPosition = Vector3.zero;
        Zigfrak.game.mainCamera.transform.localRotation = Quaternion.identity;
        Zigfrak.game.mainCamera.orthographic = true;
        // The negative near plane lets the orthographic view draw objects lying behind the
        // camera's plane as well.
        Zigfrak.game.mainCamera.nearClipPlane = -250000;
        Zigfrak.game.mainCamera.rect = new Rect(0, 0, 1, 1);
        Zigfrak.SetHighlight(true);
        Zigfrak.game.positionManager.tacticalGrid.gameObject.SetActive(true);
    }
    public virtual void OnEvent(RegistrarEvent @event)
    {
        if(@event.eventName == ZigEvent.UsedJumpDrive)
        {
            // The flag must be set before SetToCinema so that it takes the white-flash branch.
            usedJumpDrive = true;
            SetToCinema();
            if(Fader.current != null) Fader.current.FlashColor(Color.white);
        }
        else if(@event.eventName == ZigEvent.EnteredArea)
        {
            SetToCinema();
        }
    }
    public virtual void Update()
    {
        if(!Zigfrak.playerAutopilot) return;
        if(pm.IsJumping()) return;
        CombatUnit ct = ControlTarget.current.target;
        // Falls back to the player's own unit and makes it the control target.
        if(ct == null) { ct = Zigfrak.playerUnit; ControlTarget.current.SetTarget(ct); }
        if(ct == null) return;
        if(CutScene.current != null) {
            if(controller.cameraMode != CameraMode.Cinema) { SetToCinema(); }
        } else {
            // Location text on screen, or an engaged autopilot outside weapon view, shows a
            // cinematic view, but only for an undocked Small unit.
            if((LocationText.current != null || ct.autopilot != null && ct.autopilot.engaged && controller.cameraMode != CameraMode.Weapon) && ct.dock.dockingState == DockingState.None && ct.type == UnitType.Small) { if(controller.cameraMode != CameraMode.Cinema) SetToCinema(); }
            else
            {
                if(controller.stickyWeapons)
                {
                    // Sticky weapons end, and the view returns to the player, once the player is
                    // no longer docked to its delegate's dock. The return skips the alert-based
                    // switching below.
                    if(ct == null || !ct.gameObject.activeInHierarchy || Zigfrak.playerDock.dockingState != DockingState.Docked || Zigfrak.playerDock.targetDock == null || Zigfrak.playerDock.targetDock.GetCombatUnit() != Zigfrak.playerDelegate) { controller.stickyWeapons = false; SetToPlayer(); }
                    else if(controller.cameraMode != CameraMode.Weapon) SetToWeapon();
                    return;
                }
                // After a jump has settled, an undocked unit leaves cinema or any other view for
                // Player.
                if(!pm.WasRecentlyJumping() && ct != null && ct.gameObject.activeInHierarchy)
                {
                    if(ct.dock == null || ct.dock.dockingState == DockingState.None)
                    {
                        if(controller.cameraMode != CameraMode.Player && controller.cameraMode != CameraMode.Tactical && controller.cameraMode != CameraMode.Weapon)
                        {
                            SetToPlayer();
                        }
                    }
                }
            }
        }
        if(controller.cameraMode == CameraMode.Player || controller.cameraMode == CameraMode.Weapon)
        {
            // A non-zero SizeFactor forces Player view. Note that SetToPlayer may itself divert to
            // Tactical.
            if(controller.SizeFactor() != 0 && controller.cameraMode != CameraMode.Player) { SetToPlayer(); }
            else
            if(controller.SizeFactor() == 0 && (ct.dock == null || ct.dock.dockingState != DockingState.Symbiosis) && TargetAcquire.alertStatus == AlertStatus.Red)
            {
                bool useWeapons = false;
                if(Zigfrak.playerDelegate.inventory.weaponPorts != null)
                {
                    Component[] weaponPorts = Zigfrak.playerDelegate.inventory.weaponPorts;
                    for (int i = 0; i < weaponPorts.Length; ++i)
                    {
                        WeaponPort port = (WeaponPort)weaponPorts[i];
                        if(port == null || port.instance == null || port.portClass != WeaponPortClass.Primary)
                        {
                            continue;
                        }
                        useWeapons = true;
                        break;
                    }
                }
                if(useWeapons && controller.cameraMode != CameraMode.Weapon) 
                {
                    SetToWeapon();
                }
                else if(!useWeapons && controller.cameraMode != CameraMode.Player) 
                {
                    SetToPlayer();
                }
            }
            else if(TargetAcquire.alertStatus != AlertStatus.Red && controller.cameraMode != CameraMode.Player) SetToPlayer();
        }
    }
    public virtual void Main()
    {
    }
}
