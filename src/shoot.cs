/*
 * Handles the fire key for one class of weapon port. When portClass is None, this is the main
 * shoot key and the instance becomes Shoot.current. The grenade class first arms any nearby
 * unarmed timebombs, and while docked it hands grenades to the other dock instead of firing them.
 * A large unit without sticky weapons uses the key to switch its guns between player and siege AI
 * control. Otherwise every matching port whose gunner is ready, has ammo and has a target in range
 * is set firing. Error messages share one static throttle, so across all instances at most one
 * appears every 8 seconds.
 */
using Boo.Lang;
using System;
using UnityEngine;

[System.Serializable]
public class Shoot : MonoBehaviour
{
    private Item item;
    [NonSerialized]
    static float nextMessage;
    public WeaponPortClass portClass;
    [NonSerialized]
    public static Shoot current;
    
    int keyFrame;

    public virtual void Awake()
    {
        item = GetComponent<Item>();
        if (portClass == WeaponPortClass.None) current = this;
    }

    /// <summary>
    /// Sets the cooldown on this component's own Item, not on the port's item, and restarts it from
    /// now.
    /// </summary>
    public virtual void SetCooldown(float cooldown)
    {
        item.cooldown = cooldown;
        item.SetLastUsedTime();
    }

    public virtual void OnKeypress()
    {
        var game = Zigfrak.game;
        if (Zigfrak.playerDelegate == null) {
            return;
        }
        var player = Zigfrak.playerDelegate.transform;
        if (!player) {
            return;
        }
        if (Zigfrak.playerDelegate.inventory == null || Zigfrak.playerDelegate.inventory.weaponPorts == null) {
            return;
        }

        var ports = Zigfrak.playerDelegate.inventory.weaponPorts;
        if (ports == null) {
            return;
        }

        var ta = Zigfrak.playerDelegate.ta;
        if (!ta) {
            return;
        }

        if (portClass == WeaponPortClass.Grenade) {
            // Arm timebombs
            var hits = Physics.OverlapSphere(player.position, 100000, Zigfrak.game.mainCamera.cullingMask);
            bool armedThisFrame = false;
            foreach (var hit in hits) {
                if (!hit) {
                    continue;
                }
                foreach (var bomb in hit.GetComponentsInChildren<Timebomb>()) {
                    if (bomb == null) {
                        continue;
                    }
                    if (bomb.isArmed) {
                        continue;
                    }
                    bomb.isArmed = true;
                    SubtitleConsole.isAlert = true;
                    SubtitleConsole.Write("Warning: Activated " + bomb.name, Zigfrak.game.orange);
                    armedThisFrame = true;
                }
            }
            if (armedThisFrame) return;


            // While docked, grenades are given away, not thrown, and the method returns even if no
            // port qualified.
            if (Zigfrak.playerDelegate.dock.dockingState == DockingState.Docked) {
                foreach (var aport in ports) {
                    if (((WeaponPort)aport).portClass != portClass) {
                        continue;
                    }
                    // Read again for each port, so one press can give one grenade per qualifying
                    // port, each taking one off the ammo count.
                    var count = Inventory.AmmoCount(AmmoType.Grenade);
                    if (count == 0) {
                        continue;
                    }
                    var item = ((WeaponPort)aport).item;
                    if (item == null) {
                        continue;
                    }
                    if (!item.IsCooldownOver()) {
                        continue;
                    }
                    var ammoref = item.AmmoReference();
                    if (ammoref == null) {
                        continue;
                    }
                    var grenade = ammoref.prefab == null ? Item.Spawn(ammoref.name) : Item.Spawn(Zigfrak.game.defaultBomb.name);
                    var docked = Zigfrak.playerDelegate.dock.targetDock.inventory;
                    if (docked.AddItem(grenade)) {
                        Zigfrak.Throw(ZigEvent.GaveAwayItem, grenade.gameObject, docked.gameObject);
                        StatusConsole.Write("Gave to " + docked.name + ":", grenade);
                        Inventory.ammo[AmmoType.Grenade] = count - 1;
                        SetCooldown(item.Cooldown());
                    } else {
                        StatusConsole.Write(docked.name + " can't take", grenade);
                        grenade.Recycle();
                    }
                    // The port item's use time is restarted whether the transfer succeeded or the
                    // grenade was recycled.
                    item.SetLastUsedTime();
                }
                return;
            }
        }

        // With the shootFiresDisruptor option on, the main shoot key also raises a delayed
        // UsedItem event for the disruptor. This needs the disruptor to be ready and a combat
        // target whose parent is not the shared projectile container.
        if (portClass == WeaponPortClass.None && Options.shootFiresDisruptor
            && Zigfrak.playerDelegate.disruptorPort.item != null && Zigfrak.playerDelegate.disruptorPort.item.IsCooldownOver()
            && ta.combatTarget != null && ta.combatTarget.parent != Gunner.projectiles
        ) {
            Zigfrak.ThrowDelayed(ZigEvent.UsedItem, Zigfrak.playerDelegate.disruptorPort.item.gameObject, null);
        }
        Gunner gunner = null;
        if (Zigfrak.playerDelegate.type == UnitType.Large && !Zigfrak.game.cameraController.stickyWeapons) {
            // A press on the frame right after the last one is ignored and moves keyFrame on. A
            // key held across consecutive frames therefore toggles only once, when it is first
            // pressed.
            if (Time.frameCount == keyFrame+1) {
                keyFrame = Time.frameCount;
                return;
            }
            keyFrame = Time.frameCount;

            var toggler = Zigfrak.playerDelegate.toggler;
            if (!toggler) {
                return;
            }
            GunnerState nextState = default(GunnerState);
            // The first matching port with a gunner gives the current state, and all matching guns
            // are then switched to the other mode.
            foreach (var port in ports) {
                if (portClass != WeaponPortClass.None && ((WeaponPort)port).portClass != portClass) {
                    continue;
                }
                if (((WeaponPort)port).item == null) {
                    continue;
                }
                gunner = ((WeaponPort)port).item.GunnerReference();
                if (gunner == null) {
                    continue;
                }
                nextState = gunner.gunnerState;
                break;
            }

            if (nextState == GunnerState.Siege) {
                SubtitleConsole.Write("Weapons Hold", game.green);
                toggler.SetGunsToPlayer(portClass);
            } else {
                SubtitleConsole.Write("Weapons Tight", game.yellow);
                toggler.SetGunsToSiegeAI(portClass);
            }

        }
        
        else {
            if (Zigfrak.playerDelegate.td.IsUnitDisabled()) {
                return;
            }

            // With no combat target and requireTargetLock off, non-grenade weapons only show the
            // message and fire nothing. In every other case the port loop below runs.
            if (portClass != WeaponPortClass.Grenade && !ta.combatTarget && !Options.requireTargetLock) {
                // Throttle the error messages so we don't get spam
                if (Time.time > nextMessage) {
                    nextMessage = Time.time + 8;
                    StatusConsole.Write("You have no combat target.");
                }
            } else {
                foreach (var port in ports) {
                    if (!((WeaponPort)port).item) {
                        continue;
                    }
                    if (portClass != WeaponPortClass.None && ((WeaponPort)port).portClass != portClass) {
                        continue;
                    }
                    // The main shoot key skips drone and grenade ports unless the matching option
                    // is enabled.
                    if (portClass == WeaponPortClass.None && ((WeaponPort)port).portClass == WeaponPortClass.Drone && !Options.shootLaunchesDrones) {
                        continue;
                    }
                    if (portClass == WeaponPortClass.None && ((WeaponPort)port).portClass == WeaponPortClass.Grenade && !Options.shootLaunchesGrenade) {
                        continue;
                    }
                    gunner = ((WeaponPort)port).item.GunnerReference();
                    if (gunner == null) {
                        continue;
                    }
                        
                    // A gunner still waiting for its nextBlast time is skipped silently.
                    if (Time.time < gunner.nextBlast) {
                        continue;
                    }
                    if (Inventory.AmmoCount(((WeaponPort)port).item.ammoType) == 0) {
                        if (Time.time > nextMessage) {
                            nextMessage = Time.time + 8;
                            StatusConsole.Write("You are out of "+((WeaponPort)port).item.ammoType+" ammo!", Zigfrak.game.red);
                        }
                    }
                    else if (gunner.target) {
                        // Prevent firing beyond weapon range
                        if (gunner.calculator.time > ((WeaponPort)port).item.Range()) {
                            if (Time.time > nextMessage) {
                                nextMessage = Time.time + 8;
                                StatusConsole.Write(gunner.target.name+" is outside of projectile range.");
                            }
                        } else {
                            // Only turns the gunner on with its trigger down; the gunner fires the
                            // shot. For grenades, the cooldown is applied only while grenade ammo
                            // remains.
                            gunner.isOn = true;
                            gunner.triggerDown = true;
                            if (portClass == WeaponPortClass.Grenade) {
                                if (Inventory.AmmoCount(AmmoType.Grenade) != 0) {
                                    SetCooldown(((WeaponPort)port).item.Cooldown());
                                }
                            }                                
                        }
                    }
                }
            }
        }
    }
}
