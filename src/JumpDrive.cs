/*
 * Every 1.25 seconds, while the linked item belongs to the player and is still cooling down, keeps
 * a HUD effect on the player's inventory showing its remaining cooldown and image.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public  class JumpDrive : MonoBehaviour {
	public int range = 1000;

	public Item item; //target cooldown item
	private Item effect;

	public void OnEnable () {
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate () { while(true) {
		yield return new WaitForSeconds(1.25f);
		_SlowUpdate();
	} }

	private void _SlowUpdate () {

		if (item.owner != Zigfrak.player) return;
		if (item.IsCooldownOver()) return;

		string name = ("Cooldown: " + this.name);
		// A new effect is applied only when none is held, it was deactivated, or it has another
		// name, so later ticks reuse one entry.
		if (effect == null || !effect.gameObject.activeInHierarchy || effect.name != name) {
			//add effect to HUD
			effect = Zigfrak.game.genericEffect.ApplyEffect(
				Zigfrak.playerInventory, 
				item.CooldownRemaining(), 
				name
			);
			if (effect != null) {
				effect.description = string.Empty;
				effect.timeToLive = item.CooldownRemaining();
				effect.isDebuff = false;
				effect.image = item.image;
			}
		}
		
	}
}
