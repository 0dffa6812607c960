/*
 * Saves and restores sets of equipped weapons in GhettoPrefs. Loadout N stores a marker under
 * "loadout.N", the item id for weapon port i under "loadout.N.i", and a short text under
 * "loadout.N.description". Both methods walk playerInventory.weaponPorts in order, so a slot key
 * matches a port only by its position.
 */
using System;
using UnityEngine;

[Serializable]
public class Loadout : MonoBehaviour
{
    public static String KeyForLoadout(int loadout)
    {
        return "loadout." + loadout;
    }

    public static void LoadLoadout(int loadout)
    {
        String lKey = KeyForLoadout(loadout);
        // Without the marker written by SaveLoadout, nothing is changed.
        if (!GhettoPrefs.HasKey(lKey)) {
            StatusConsole.Write("Loadout " + loadout + " has not been created yet!", Zigfrak.game.red);
            StatusConsole.Write("Save loadouts via your equipped weapons window.", Zigfrak.game.red);
            return;
        }
        int i = 0;
        Component[] ports = Zigfrak.playerInventory.weaponPorts;
        foreach (WeaponPort port in ports) {
            String key = lKey + "." + i;
            if (GhettoPrefs.HasKey(key)) {
                String value = GhettoPrefs.GetString(key);
                Item item = Zigfrak.playerInventory.GetItemById(value);
                // A stored id with no matching item leaves the port empty, as does a slot with no
                // key.
                if (item == null) {
                    StatusConsole.Write("Couldn't find item for port " + port.name + " in loadout " + loadout + ".", Zigfrak.game.red);
                    if (port.item != null) Zigfrak.playerInventory.Unequip(port.item);
                }
                else if (item != port.item) Zigfrak.playerInventory.EquipInPort(item, port.transform);
            } else {
                if (port.item != null) Zigfrak.playerInventory.Unequip(port.item);
            }
            i++;
        }
        StatusConsole.Write("Switched to loadout " + loadout + ".");
    }

    public static String SaveLoadout(int loadout)
    {
        String lKey = KeyForLoadout(loadout);
        GhettoPrefs.SetBool(lKey, true);
        int i = 0;
        Component[] ports = Zigfrak.playerInventory.weaponPorts;
        String description = String.Empty;
        foreach (WeaponPort port in ports) {
            String key = lKey + "." + i;
            // Only the first three filled ports are described, and "..." is appended once index 3
            // is reached, even if the later ports are empty.
            if (i == 3) description += "...";
            if (port.item) {
                GhettoPrefs.SetString(key, port.item.id);
                if (i < 3) description += (i + 1) + ": " + port.item.name + " (" + port.item.GetDamageType() + ")\n";
            }
            else GhettoPrefs.DeleteKey(key);
            i++;
        }
        GhettoPrefs.SetString(lKey + ".description", description);
        StatusConsole.Write("Saved loadout " + loadout + ".");
        return description;
    }

    public virtual void Main()
    {
    }
}
