/*
 * Turns a picked-up item into a ship capture once the player adds it to their inventory. Awake
 * subscribes to inventory-add events and caches the Item, and OnEvent filters those events and
 * starts the Capture coroutine at most once. Capture hides the targeting and inventory UI, resumes
 * the game, blurs and darkens the screen, and registers the ship in the shipyard. When spawnNew is
 * set, it also swaps the player into a freshly spawned unit and removes the item. It then calls
 * the static ResumeFromCapture to restore time scale, blur and fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class AcquireShip : MonoBehaviour
{
	public UnitProfile unitProfile;
	public bool spawnNew;
	
	private Item item;
	private bool wasUsed;
	
	virtual public void Awake()
	{
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, this.gameObject);
		item = GetComponent<Item>();
	}
	
	virtual public void OnEvent(RegistrarEvent __data)
	{
		// wasUsed makes each instance capture at most once, and items owned by anything other than
		// the player are ignored.
		if (wasUsed || !item || item.owner != Zigfrak.player) 
			return;
		
		if (__data.eventName != ZigEvent.AddedItemToInventory)
			return;
		
		var go = __data.obj1;
		if (!go) return;
		// The event carries whichever object was added, so only an event naming this item's own
		// transform continues.
		if (go.transform != transform) return;
		
		wasUsed = true;
		StartCoroutine(Capture());
	}
	
	virtual public IEnumerator Capture()
	{

		TargetAcquireUI taUI = Zigfrak.player.GetComponent<TargetAcquireUI>();
		taUI.enabled = false;
		Zigfrak.playerInventory.drawGUI = false;
		InventoryUI.drawCommands = false;
		
		Zigfrak.ResumeGame();
		StatusConsole.Clear();
		// Each null yield lets one frame pass: one after resuming and clearing the console before
		// the blur goes on, and another before the shipyard work.
		yield return null;
		PauseToCapture();
		yield return null;
		
		Zigfrak.playerInventory.dock.SetUndocked();
		// The shipyard name table is keyed by the profile's name, while AddToShipyard receives the
		// capture ship's name.
		Zigfrak.shipyardShipNames[unitProfile.name] = true;
		var captureState = CombatUnit.AddToShipyard(unitProfile.captureShip.name);
		// When the shipyard is full only a message is written. The item stays in the inventory,
		// and because wasUsed is already set this instance will not try again.
		if (captureState == CaptureUnitState.ShipyardFull) // Write error: shipyard full
		{
			StatusConsole.Write("Capturing " + unitProfile.name + " failed: Shipyard is full.");
		}
		else if (spawnNew)
		{
			SubtitleConsole.Write("Switching to " + unitProfile.captureShip.name + "...");
			yield return null;
			var oldUnit = Zigfrak.playerUnit;
			// The new unit is spawned at the player's current Level metric. After Capture, the
			// unit is re-read from the player, and the player takes the old unit's position and
			// rotation.
			var newUnit = CombatUnit.Spawn(unitProfile.name, Zigfrak.playerKC.GetMetric(Metric.Level), false);
			oldUnit.Capture(newUnit);
			newUnit = Zigfrak.player.GetComponent<CombatUnit>();
			Zigfrak.player.position = oldUnit.transform.position;
			Zigfrak.player.rotation = oldUnit.transform.rotation;
			Zigfrak.playerInventory.RemoveItem(item);
			// Unity defers Destroy to the end of the frame, so ResumeFromCapture below still runs
			// in this same step.
			GameObject.Destroy(this.gameObject);
		}
		
		ResumeFromCapture();
	}
	
	public void PauseToCapture()
	{
		if (Zigfrak.game)
		{
			var blurEffect = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
			blurEffect.enabled = true;		
			if (Fader.current != null)
			{
				// Multiplying Color.black by 0.25 scales alpha as well, giving (0,0,0,0.25), a
				// quarter-opaque black.
				Fader.current.SetSolid(Color.black * 0.25f);			
			}
		}
	}

	public static void ResumeFromCapture()
	{
		// Static, so it can restore time scale, blur and fade without an AcquireShip instance.
		if (Time.timeScale != 1f) Time.timeScale = 1f;
		
		if (Zigfrak.game && Zigfrak.game.mainCamera)
		{
			var blurEffect = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
			blurEffect.enabled = false;
		}
		
		if (Fader.current != null)
		{
			Fader.current.SetFadeOut();
		}
	}

	
	public void Main()
	{
	}

}
