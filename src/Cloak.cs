/*
 * Forwards the cloak key to the device in the player delegate's cloak port by raising a delayed
 * used-item event, playing an error and writing a message if no device is equipped.
 */
using UnityEngine;

[System.Serializable]
public class Cloak : MonoBehaviour {
	Item item;
	[System.NonSerialized]
	public static Cloak current;
	
	public virtual void Awake () {
		current = this;
		item = GetComponent<Item>();
	}
	
	public virtual void OnKeypress () {
		if (!item.IsCooldownOver()) return;
		
		if (Zigfrak.playerDelegate == null) return;
		if (Zigfrak.playerDelegate.cloakPort == null) return;
		
		Item myCloak = Zigfrak.playerDelegate.cloakPort.item;
		
		if (myCloak == null) {
			Zigfrak.PlayClip(Zigfrak.game.errorSound);
			StatusConsole.Write("You need to have a cloaking device equipped.", Zigfrak.game.red);
			return;
		}
		
		if (!myCloak.IsCooldownOver()) return;
		
		StealthEffect stealth = myCloak.GetComponent<StealthEffect>();
		
		// If stealth is engaged at press time, this command item copies the device's cooldown and
		// starts it, so the check above holds the key until that ends.
		if (stealth != null && stealth.engaged) {
			item.cooldown = myCloak.cooldown;
			item.SetLastUsedTime();
		}
		
		Zigfrak.ThrowDelayed(ZigEvent.UsedItem, Zigfrak.playerDelegate.cloakPort.item.gameObject, null);
	}
}
