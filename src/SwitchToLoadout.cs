/*
 * Applies loadout number loadout on keypress. At Awake it replaces its Item's description with the
 * text saved under that loadout's key plus .description, if present.
 */
using UnityEngine;

public class SwitchToLoadout : MonoBehaviour {

    public int loadout;
    private Item item;
    
    public void Awake () {
        item = GetComponent<Item>();
        string key = Loadout.KeyForLoadout(loadout) + ".description";
        if (GhettoPrefs.HasKey(key)) item.description = GhettoPrefs.GetString(key);
    }
    
    public void OnKeypress () {
        Loadout.LoadLoadout(loadout);
    }
    
}
