/*
 * Drives an equippable armor or overshield item: its mesh, material effects, durability
 * regeneration and expiry. Awake caches the item, mesh parts and material instances and tints them
 * by resistance type. An equip event for this object takes the owner's armor mesh, sets the expiry
 * time and, for the player, publishes a cooldown effect. Update then regenerates durability, hides
 * the shell while stealth is engaged, animates materials from durability and remaining time, and
 * unequips once time runs out. The static cooldown effect and bump scroll fields are shared by
 * every Armor instance.
 */
using UnityEngine;

[System.Serializable]
public class Armor : MonoBehaviour {
	Item			item;

	MeshFilter		meshFilter;
	MeshRenderer	meshRenderer;
	Material[]		materials; 
	float			previousDurability;

	//
	public float	mitigation		= 0.125f; // percent (0-1)
	public DamageType resistanceType = DamageType.None;
	public float	regeneration;
	public float	combatRegeneration;
	/// <summary>
	/// Earliest time the next regeneration tick may run; ticks are spaced 2.5 seconds apart.
	/// </summary>
	float			nextRegenTick;
	public float	regenDelay		= 2.5f;
	//
	public Item		depletionEffect; // "Depletion"
	/// <summary>
	/// One player cooldown effect exists across all armors; thisCooldownEffect records whether this
	/// instance created the current one.
	/// </summary>
	[System.NonSerialized]
	public static Item cooldownEffect;
	Item 			thisCooldownEffect;
	/// <summary>
	/// Set on equip to Time.time plus the item's cooldown; Update unequips after it passes, and
	/// AboutToExpire and TimeRemaining read it.
	/// </summary>
	float 			destroyTime;

	public void Awake () {
		item = GetComponent<Item>();

		// Seeded so the first Update does not see a durability drop and flash as if hit.
		previousDurability = item.durability;
		meshFilter = GetComponentInChildren<MeshFilter>();
		meshRenderer = GetComponentInChildren<MeshRenderer>();
		if(meshRenderer)
			materials = meshRenderer.materials;

		// Armor uses material 2 as its hit tint and needs at least three materials; overshields
		// tint materials 0 and 1.
		if(item.type == ItemType.Armor ) {
			if(resistanceType == DamageType.None)
				materials[2].SetColor(TakeDamage.tintColorKey, Color.black);
			else
				materials[2].SetColor(TakeDamage.tintColorKey, TakeDamage.DamageColor(resistanceType));
			
		} else if(item.type == ItemType.Overshield) {
			if(resistanceType == DamageType.None) {
				materials[0].SetColor(TakeDamage.tintColorKey, Color.blue);
				materials[1].SetColor(TakeDamage.tintColorKey, Color.blue);
			} else {
				materials[0].SetColor(TakeDamage.tintColorKey, TakeDamage.DamageColor(resistanceType));
				materials[1].SetColor(TakeDamage.tintColorKey, TakeDamage.DamageColor(resistanceType));
			}
				
		}
	}
	
	public void OnDisable () {
		if(!item.ownerInventory)
			return;
		CombatUnit combatUnit = item.ownerInventory.combatUnit;
		if(!combatUnit)
			return;
		if(meshRenderer)
			meshRenderer.enabled = false;
		// Removes the shared effect only if it is still this armor's; another armor may have
		// replaced it since.
		if(thisCooldownEffect && cooldownEffect == thisCooldownEffect)
			RemoveCooldownEffect();
	}

	public void OnEvent(RegistrarEvent evt) {
		if(!item.ownerInventory || evt.obj1 != gameObject)
			return;
		CombatUnit combatUnit = item.ownerInventory.combatUnit;
		if(!combatUnit)
			return;
		Transform sourceArmorPrefab = combatUnit.armorPrefab;
		// Falls back to the unit profile's prefab when the unit has none of its own.
		if(sourceArmorPrefab == null && combatUnit.profile != null) sourceArmorPrefab = combatUnit.profile.armorPrefab;
		if(sourceArmorPrefab == null) {
			Debug.LogWarning(name + " owner " + combatUnit.name + " has no armor prefab set");
			return;
		}

		var td = combatUnit.td;
		switch(evt.eventName) {
			case ZigEvent.EquippedItem:
				// for use with the object pool
				Transform iparent = transform.parent;
				// Parent reassignment keeps world scale, so scaling to one under the unit and then
				// restoring the parent leaves the shell at the unit's world scale.
				transform.parent = combatUnit.transform;
				transform.localScale = Vector3.one;
				transform.parent = iparent;
				transform.localRotation = Quaternion.identity;

				MeshFilter sourceMeshFilter = sourceArmorPrefab.GetComponent<MeshFilter>();
				meshFilter.mesh = sourceMeshFilter.sharedMesh;
				meshRenderer.enabled = true;
				switch(item.type) {
					case ItemType.Armor:						
						Renderer unitRenderer = combatUnit.GetComponent<Renderer>();
						if(unitRenderer != null) {
							Material[] unitRendererMaterials = unitRenderer.materials;
							// Copies the unit's normal map and, if it has a second material, its
							// main texture so the shell matches the hull.
							if(unitRendererMaterials[0].HasProperty("_BumpMap")) materials[0].SetTexture("_BumpMap", unitRendererMaterials[0].GetTexture("_BumpMap"));
							if(unitRendererMaterials.Length > 1 && unitRendererMaterials[1].HasProperty("_MainTex")) materials[1].SetTexture("_MainTex", unitRendererMaterials[1].GetTexture("_MainTex"));
						}
						// Starts fully cut off; Update lerps the cutoff toward 1 - fade, so the
						// shell fades in.
						materials[0].SetFloat("_Cutoff", 1);
						Color color = materials[2].GetColor(TakeDamage.tintColorKey);
						color.a = 1;
						materials[2].SetColor(TakeDamage.tintColorKey, color);
						break;
					case ItemType.Overshield:
						if(materials[0].HasProperty(TakeDamage.tintColorKey)) {
							Color c1 = materials[0].GetColor(TakeDamage.tintColorKey);
							c1.a = 1;
							materials[0].SetColor(TakeDamage.tintColorKey, c1);
						}
						// These fields are static, so equipping any overshield resets the ripple
						// for all of them.
						bumpTime = 0;
						bumpSpeed = 0.125f;
						break;
				}

				destroyTime = Time.time + item.Cooldown();
				CreateCooldownEffect( );
				break;
			case ZigEvent.UnequippedItem:
				if(item.ownerInventory != null)
					item.ownerInventory.RemoveItem(item);
				item.Recycle();
				break;
		}
	}

	public void CreateCooldownEffect( ) {
		if(item.owner == Zigfrak.player) {
			if(cooldownEffect != null)
				RemoveCooldownEffect();
			// Replaces any previous shared effect; if ApplyEffect returns null the shared
			// reference stays null and nothing more is set.
			cooldownEffect = Zigfrak.game.genericEffect.ApplyEffect( Zigfrak.playerInventory, item.Cooldown(), item.name, item.GetDamageType() );
			if(cooldownEffect == null)
				return;
			cooldownEffect.description = item.description;
			cooldownEffect.timeToLive = item.Cooldown( );
			cooldownEffect.isDebuff = false;
			cooldownEffect.image = item.image;
			cooldownEffect.quality = item.quality;
			cooldownEffect.SetSubItemInstance(item);
			thisCooldownEffect = cooldownEffect;
		}
	}

	public void RemoveCooldownEffect( ) {
		if(item.owner == Zigfrak.player) {
			if(thisCooldownEffect == cooldownEffect)
				thisCooldownEffect = null;
			Zigfrak.playerInventory.RemoveItem(cooldownEffect);
			cooldownEffect = null;
		}
	}
	
	public void Update() {
		if(!item.ownerInventory)
			return;
		{
			if(!item.inUseByPort)
				return;
		}
		if(Time.time <= destroyTime) {
			var td = item.ownerInventory.combatUnit.td;
			if(regeneration != 0 || combatRegeneration != 0) {
				// Ticks only once the timer allows and durability is below its maximum.
				if(Time.time > nextRegenTick && !(item.durability >= item.maxDurability)) {
					float increase = 0;
					// Out-of-combat regeneration needs regenDelay seconds since the last hit;
					// otherwise combatRegeneration applies, even when regeneration is set.
					if(regeneration != 0 && Time.time > td.LastHit() + regenDelay) increase = regeneration * item.maxDurability;
					else if(combatRegeneration != 0) increase = combatRegeneration * item.maxDurability;
					// The rate is a fraction of max per second: 0.01 with max 200 gives 2, times
					// 2.5 adds 5 per 2.5-second tick.
					item.durability += (increase * 2.5f);
					if(item.durability > item.maxDurability) item.durability = item.maxDurability;
					nextRegenTick = Time.time + 2.5f;
				}
			}
						
			VectorThrust vt = item.ownerInventory.combatUnit.thrust;
			if(vt && vt.stealth) {
				if(vt.stealth.engaged) {
					// Returning here also skips the previousDurability update below.
					meshRenderer.enabled = false;
					return;
				} else {
					meshRenderer.enabled = true;
				}
			}
			
			// Durability fraction times a factor that falls from 1 to 0 over the last 10 seconds:
			// 150/200 with 5 seconds left gives 0.75 * 0.5 = 0.375.
			float fade = item.durability/item.maxDurability * Mathf.Clamp01((destroyTime - Time.time) / 10);
			switch(item.type) {
				case ItemType.Armor:
					// Higher cutoff clips more of the shell, so lower fade shows less armor.
					materials[0].SetFloat("_Cutoff", Mathf.Lerp(materials[0].GetFloat("_Cutoff"), 1 - fade, Time.deltaTime));
					//
					Renderer unitRenderer = td.GetComponent<Renderer>();
					if(unitRenderer != null && unitRenderer.materials.Length > 1) materials[1].SetColor(TakeDamage.tintColorKey, unitRenderer.materials[1].GetColor(TakeDamage.tintColorKey));
					Color color = materials[2].GetColor(TakeDamage.tintColorKey);
					// On a durability drop the hit tint flashes to alpha fade * 4; otherwise it
					// decays toward 0.
					if(previousDurability > item.durability) color.a = fade * 4;
					else color.a = Mathf.Lerp(color.a, 0, Time.deltaTime);
					materials[2].SetColor(TakeDamage.tintColorKey, color);

					//
					Material shieldMaterial = td.ShieldMaterial();
					if(shieldMaterial != null) {
						materials[3].SetColor(TakeDamage.tintColorKey, shieldMaterial.GetColor(TakeDamage.tintColorKey));
						materials[3].SetFloat(TakeDamage.offsetKey, shieldMaterial.GetFloat(TakeDamage.offsetKey));
					}
					break;
				case ItemType.Overshield:
					if(materials[0].HasProperty(bumpAmtKey)) {
						// A hit spikes the distortion to 50 * fade and speeds the ripple;
						// otherwise distortion eases to 4 * fade and speed back to 0.125.
						if(previousDurability > item.durability) {
							materials[0].SetFloat(bumpAmtKey, 50 * fade);
							bumpSpeed = 0.333f;
						} else {
							materials[0].SetFloat(bumpAmtKey, Mathf.MoveTowards(materials[0].GetFloat(bumpAmtKey), 4 * fade, Time.deltaTime*12.5f));
							bumpSpeed = Mathf.MoveTowards(bumpSpeed, 0.125f, Time.deltaTime);
						}
						
						// Keeps the scroll offset within [0, 1).
						bumpTime = (bumpTime + bumpSpeed * Time.deltaTime) % 1f;
						materials[0].SetTextureOffset(bumpMapKey, new Vector2(bumpTime, 0));
					}
					materials[1].SetFloat(TakeDamage.offsetKey, Time.time * 0.75f % 1);
					
					break;
			}
			
			// Stored for next frame's hit detection.
			previousDurability = item.durability;
		} else {
			item.ownerInventory.Unequip(item);
		}
	}

	public void ApplyEffect(Item effect) { ApplyEffect(item, effect); }
	
	/// <summary>
	/// Powerups spawn a fresh copy, receive the owner inventory through an "Apply" message and are
	/// recycled. Other effects are applied to the owner inventory for their own time to live, with
	/// 2.5% of the unit's maxHealth truncated to int: maxHealth 1000 gives 25.
	/// </summary>
	public static void ApplyEffect(Item item, Item effect) {
		if(!effect)
			return;
		if(!item.ownerInventory)
			return;
		
		if(effect.type == ItemType.Powerup ) {
			if(item.owner == Zigfrak.player)
				StatusConsole.Write("Powerup!", Color.white, effect);
			Item spwanedPowerup = Item.Spawn(effect.name);
			spwanedPowerup.SendMessage("Apply", item.ownerInventory);
			spwanedPowerup.Recycle();
			
		} else {
			var td = item.ownerInventory.combatUnit.td;
			if(!td)
				return;
			Item spawnEffect = effect.ApplyEffect(item.ownerInventory, effect.timeToLive, item.GetDamageType());
			if(spawnEffect != null)	
				spawnEffect.SetEffectInfo((int)(td.maxHealth * .025f), td, null);
		}
	}

	public Item GetItem() { return item; }
	/// <summary>
	/// True within 120 seconds of expiry, and also after it.
	/// </summary>
	public bool AboutToExpire() { return Time.time + 120 > destroyTime; }
	public float TimeRemaining() {
		float timeRemaining = destroyTime - Time.time;
		return timeRemaining >= 0 ? timeRemaining : 0;
	}

	[System.NonSerialized]
	static string bumpAmtKey = "_BumpAmt";
	[System.NonSerialized]
	static string bumpMapKey = "_BumpMap";
	/// <summary>
	/// Static, so every armor shares one ripple speed and phase.
	/// </summary>
	[System.NonSerialized]
	static float bumpSpeed = 1;
	[System.NonSerialized]
	static float bumpTime = 1;
}
