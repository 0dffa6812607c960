/*
 * Waits for one event and, when its objects pass the target filters, either queues a mission as
 * pending or adds a fresh item copy to an inventory. Awake caches this object's Item and
 * subscribes to eventName when subscribe is set; OnEvent filters by event name, second target
 * name, first target rules and an optional required mission.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class EventItemSpawner : MonoBehaviour
{
	public bool subscribe;

	public ZigEvent eventName;

	public Mission mission;

	public GameObject requireTarget;

	public Item spawnItem;

	public bool queuePendingMission;

	private Item item;

	public string requireTargetName;

	public string requireSecondTargetName;

	public bool requireExactTarget;

	public bool playerIsTarget;

	public bool usePlayerInventory;

	public EventItemSpawner()
	{
		subscribe = true;
		usePlayerInventory = true;
	}

	public virtual void Awake()
	{
		item = GetComponent<Item>();
		if (subscribe)
		{
			Zigfrak.Sub(eventName, gameObject);
		}
	}

	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (@event.eventName != eventName)
		{
			return;
		}
		GameObject gameObject = null;
		if ((bool)@event.obj1)
		{
			gameObject = @event.obj1;
		}
		if (!string.IsNullOrEmpty(requireSecondTargetName))
		{
			if (!@event.obj2)
			{
				return;
			}
			GameObject obj = @event.obj2;
			if (!obj || obj.name != requireSecondTargetName)
			{
				return;
			}
		}
		if ((bool)gameObject)
		{
			if (playerIsTarget && !Zigfrak.IsPlayerDelegate(gameObject.transform))
			{
				return;
			}
			// Exact matching compares by reference with requireTarget, or with this spawner's own
			// object when requireTarget is unset.
			if (requireExactTarget && (UnityEngine.Object)requireTarget != (UnityEngine.Object)null && gameObject != requireTarget)
			{
				return;
			}
			if (requireExactTarget && (UnityEngine.Object)requireTarget == (UnityEngine.Object)null && gameObject != this.gameObject)
			{
				return;
			}
			// Non-exact matching is by name, against requireTarget or, when that is unset, a
			// non-empty requireTargetName.
			if (!requireExactTarget && (UnityEngine.Object)requireTarget != (UnityEngine.Object)null && gameObject.name != requireTarget.name)
			{
				return;
			}
			if (!requireExactTarget && (UnityEngine.Object)requireTarget == (UnityEngine.Object)null && requireTargetName != string.Empty && gameObject.name != requireTargetName)
			{
				return;
			}
		}
		else if (requireExactTarget || playerIsTarget || ((UnityEngine.Object)requireTarget != (UnityEngine.Object)null && !(requireTargetName == string.Empty)))
		{
			// With no first object, the event is rejected when exact or player targeting is on, or
			// when both requireTarget and requireTargetName are set.
			return;
		}
		Inventory inventory = null;
		inventory = (usePlayerInventory ? Zigfrak.playerInventory : item.ownerInventory);
		if (!inventory)
		{
			// Without an inventory the spawner destroys its own object and spawns nothing.
			UnityEngine.Object.Destroy(this.gameObject);
		}
		else
		{
			if ((UnityEngine.Object)mission != (UnityEngine.Object)null && !Inventory.IsPlayerOnMission(mission))
			{
				return;
			}
			if (queuePendingMission)
			{
				Mission mission = spawnItem.GetComponent<Mission>();
				Mission mission2 = default(Mission);
				// A mission the player already holds under the same name stops the queueing;
				// non-Mission entries are coerced and null ones skipped.
				IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(Zigfrak.playerInventory.missions);
				while (enumerator.MoveNext())
				{
					object current = enumerator.Current;
					if (!(current is Mission))
					{
						current = RuntimeServices.Coerce(current, typeof(Mission));
					}
					mission2 = (Mission)current;
					if (!mission2)
					{
						continue;
					}
					if (mission2.name == mission.name)
					{
						return;
					}
				}
				// A non-repeatable mission already recorded in the kill count's mission history is
				// not offered again.
				if (!mission.isRepeatable)
				{
					KillCount playerKC = Zigfrak.playerKC;
					if ((bool)playerKC && playerKC.missionHistory[mission.name])
					{
						return;
					}
				}
				InventoryUI.SetPendingMission(mission);
			}
			else if ((bool)spawnItem && !inventory.HaveLimitForItem(spawnItem))
			{
				// Spawning happens only while the inventory's limit for the item is not reached;
				// the copy takes spawnItem's name.
				Item item = Item.Spawn(spawnItem.name);
				item.name = spawnItem.name;
				if (!inventory.AddItem(item))
				{
					// An item the inventory refuses is recycled.
					item.Recycle();
				}
			}
		}
	}

	public virtual void Main()
	{
	}
}
