/*
 * Effect behaviours for items: each component reads the Item on its own GameObject and acts for
 * that item's owner or for a unit handed in through ApplyToUnit. Some poll on coroutines (heal and
 * repair ticks, the crosshair timer, the boost overheat check). Others react to events subscribed
 * with Zigfrak.Sub and delivered to OnEvent (effect expiry, crits, kills), and some act once and
 * recycle their item (knockback, loot drop). The trigger classes grant spawnItem the same way: an
 * Effect-type item goes through ApplyEffect, any other item is spawned and added to the inventory,
 * and is recycled if the inventory refuses it. LastChanceUI draws a countdown overlay from the
 * item's remaining lifetime.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Restores the owner's health and/or shield in ticks over the item's lifetime, and can first
/// repair the player's equipped armor or overshield.
/// </summary>
[Serializable]
public class HealOverTime : MonoBehaviour {
	Item item;
	TakeDamage td;
	
	/// <summary>
	/// Fraction of the chosen maximum pool restored over the whole lifetime; each tick gets a share
	/// proportional to cooldown over timeToLive.
	/// </summary>
	public float totalPct = 1;
	public DamageScope damageScope = DamageScope.HealthAndShield;
	public bool affectsArmor;
	
	public bool destroyWhenFull = true;
	
	/// <summary>
	/// When set, expiry of this effect on the player ends an active Last Chance state.
	/// </summary>
	public bool clearLastChance;
	
	/// <summary>
	/// Tick interval in seconds, taken from the item cooldown with a floor of 0.125.
	/// </summary>
	float sleepTime;
	float totalAmount;
	float amount;
	
	public void Awake(){
		item = transform.GetComponent(typeof(Item)) as Item;
		// Subscribing here lets OnEvent hear EffectExpired; OnEvent then keeps only the expiry of
		// this very GameObject.
		Zigfrak.Sub(ZigEvent.EffectExpired, gameObject);
	}
	
	public void OnEvent(RegistrarEvent @event){
		if(!clearLastChance)
			return;
			
		if(@event.eventName != ZigEvent.EffectExpired)
			return;
			
		if(@event.obj1 != gameObject)
			return;
			
		if(item.owner != Zigfrak.player)
			return;
			
		_ClearLastChance();
	}
	
	public void OnEnable(){
		item.SetLastUsedTime();
		
		// Cleared so a reused item looks up the TakeDamage of its current owner on the next tick.
		td = null;
		
		StartCoroutine(SlowUpdate());
	}
	
	IEnumerator SlowUpdate(){
		// Placeholder text shown until the first tick writes the real description, one frame
		// later.
		item.description = "Computing...";
		yield return null;		
		
		sleepTime = item.Cooldown();
		// The floor stops a zero or tiny cooldown from running a tick every frame.
		if(sleepTime <= 0.125f){
			sleepTime = 0.125f;
		}
		
		while(true){
			_SlowUpdate();
			
			yield return new WaitForSeconds(sleepTime);
		}
	}
	/// <summary>
	/// Order per tick: validate owner, target and expiry; try armor repair; compute the heal;
	/// describe it; recycle if already full; then heal.
	/// </summary>
	void _SlowUpdate(){
		if(!item.owner){
			item.Recycle();
			return;
		}
		
		if(td == null)
			td = item.owner.GetComponent(typeof(TakeDamage)) as TakeDamage;
			
		// The effect ends once the target is gone or inactive, or the item's expire time has
		// passed.
		if(td == null || !td.gameObject.activeInHierarchy || Time.time > item.ExpireTime()){
			item.Recycle();
			return;
		}
		
		Color color = new Color();
		
		//Only affect armor on the player.
		if(affectsArmor
			&& item.owner == Zigfrak.player
			&& Zigfrak.playerUnit
			&& Zigfrak.playerUnit.armorPort
			&& Zigfrak.playerUnit.armorPort.item
			){
				// Reached only for the player, and only when an item sits in the armor port.
				Item armorItem = Zigfrak.playerUnit.armorPort.item;
				
				bool repaired = false;
				
				// Armor pairs with the Health scopes and Overshield with the Shield scopes;
				// HealthAndShield pairs with both.
				if(armorItem.type == ItemType.Armor
					&& (damageScope == DamageScope.Health || damageScope == DamageScope.HealthAndShield)
					){
					//Repair and exit.
					color = Zigfrak.game.green;
					repaired = true;
				}
				
				if(armorItem.type == ItemType.Overshield
					&& (damageScope == DamageScope.Shield || damageScope == DamageScope.HealthAndShield)
				)
				{
					//Repair and exit.
					color = Zigfrak.game.cyan;
					repaired = true;
				}
				
				// Repair happens only if a matching type was found and the armor has a nonzero
				// maximum it is still below.
				if(repaired
					&& armorItem.maxDurability != 0 //This is important! Don't forget.
					&& armorItem.durability < armorItem.maxDurability
				)
				{
					// Repair size comes from this item's own maxDurability, not the armor's: 100 ×
					// totalPct 1 with Cooldown 2 and timeToLive 20 gives 10 per tick.
					totalAmount = item.maxDurability * totalPct;
					amount = totalAmount * (item.Cooldown() / item.timeToLive);
					item.description = "Repairing damaged " + armorItem.type.ToString().ToLower() + ".";
					
					CombatConsole.Write("Repair", color, armorItem.transform, "Lesser Hit");

					// The lower bound of 1 keeps a repaired piece from ending at zero durability.
					armorItem.durability = Mathf.Clamp(armorItem.durability + amount, 1, armorItem.maxDurability);
					
					//It's been fully repaired.
					if(armorItem.durability >= armorItem.maxDurability){
						//Carry on as normal.
					}else{
						// While the armor is still damaged the tick ends here and no healing is
						// given; the tick that fills it falls through and heals too.
						return;
					}
				}
		}
		
		// Any scope other than Shield or HealthAndShield is treated as health.
		switch(damageScope){
			case DamageScope.Shield:
				totalAmount = td.maxShield * totalPct;
				break;
			case DamageScope.HealthAndShield:
				totalAmount = (td.maxHealth + td.maxShield) * totalPct;
				break;
			default:
				totalAmount = td.maxHealth * totalPct;
				break;
		}
		
		// Example: maxHealth 200 plus maxShield 100 at totalPct 0.5 gives 150; with cooldown 1 and
		// timeToLive 10 each tick restores 15.
		amount = totalAmount * (item.cooldown / item.timeToLive);
		// Inserts a space before each inner capital, so HealthAndShield becomes "health and
		// shield".
		string scopeString = Regex.Replace(damageScope.ToString(), "(\\B[A-Z])", " $1").ToLower();
		
		// The ".0" format shows one decimal: 2.5 prints "2.5" and 0.5 prints ".5" without a
		// leading zero.
		item.description =
			"Restoring around " +
			Mathf.Floor(amount) +
			" " +
			scopeString +
			" every " +
			String.Format("{0:.0}", sleepTime) +
			" seconds.";
		
		// With destroyWhenFull the effect is recycled as soon as every pool its scope covers is at
		// maximum, before any heal is applied.
		if(damageScope == DamageScope.Shield){
			color = Zigfrak.game.cyan;
			
			if(destroyWhenFull
				&& td.shield == td.maxShield
			){
				item.Recycle();
				return;
			}
		}else{
			color = Zigfrak.game.green;
			
			if(damageScope == DamageScope.Health){
				if(destroyWhenFull
					&& td.health == td.maxHealth
				){
					item.Recycle();
					return;
				}
			}else{
				if(damageScope == DamageScope.HealthAndShield
					&& destroyWhenFull
					&& td.shield == td.maxShield
					&& td.health == td.maxHealth
				){
					item.Recycle();
					return;
				}
			}
		}
		
		//Yes, we calculate healing threshold after the destroy check.
		td.TakeDamageLite((int)amount * -1, damageScope, this.name, color);
	}
	
	/// <summary>
	/// Heal amounts go through TakeDamageLite as negative damage; this method only touches the
	/// player's Last Chance state.
	/// </summary>
	void _ClearLastChance(){
		if(!clearLastChance)
			return;
			
		if(item.owner != Zigfrak.player)
			return;
			
		// Only acts if Last Chance is currently active on the player.
		if(Zigfrak.playerTD.LastChance()){
			Zigfrak.playerTD.ClearLastChance();
			SubtitleConsole.Write("Last Chance: Survived!", Zigfrak.game.green);
		}
	}
}

/// <summary>
/// Grants spawnItem once the unit's combat target has stayed under the centre crosshair for longer
/// than time seconds.
/// </summary>
[Serializable]
public class ItemFromCrosshairs : MonoBehaviour {
	public DamageType damageType;
	public float chance;
	public float time = 5;
	public Item spawnItem;
	
	public bool requireInCombat;
	
	CombatUnit unit;
	Item item;
	
	float timer;
	
	public void Awake(){
		item = GetComponent(typeof(Item)) as Item;
	}
	
	/// <summary>
	/// Until a unit is set, every tick returns at once.
	/// </summary>
	public void ApplyToUnit(CombatUnit _unit){
		unit = _unit;
	}
	
	public void OnEnable(){
		StartCoroutine(SlowUpdate());
	}
	
	public IEnumerator SlowUpdate(){
		while(true){
			// The timer adds the same 0.125 per tick, so it tracks elapsed time in those steps.
			yield return new WaitForSeconds(0.125f);
			_SlowUpdate();
		}
	}
	
	public void _SlowUpdate(){
		if(unit == null)
			return;
			
		Transform target = TargetAcquireUI.lowestCenterTarget;
		
		// The crosshair target must be the unit's own combat target, and the unit must be in
		// combat when requireInCombat is set.
		if(
			(!requireInCombat || unit.td.InCombat())
			&&
			target != null
			&&
			target == unit.ta.combatTarget
		){
			timer += 0.125f;
			// With time 5, the 40th tick reaches exactly 5.0, which is not greater, so the grant
			// lands on the 41st tick (5.125 s).
			if(timer > time){
				Item go = null;
				
				if(spawnItem.type == ItemType.Effect){
					go = spawnItem.ApplyEffect(unit.inventory, spawnItem.timeToLive, this.name, damageType);
				}else{
					go = Item.Spawn(spawnItem.name);
					if(go != null){
						if(!unit.inventory.AddItem(go))
							go.Recycle();
					}
				}
				
				// Reset after a grant so another full period must pass.
				timer = 0;
			}
		}else{
			// Losing the target or leaving combat restarts the count from zero.
			timer = 0;
		}
	}
}

/// <summary>
/// Acts on its first Update: pushes the hit target directly away from the dealer, then recycles the
/// item.
/// </summary>
[Serializable]
public class Knockback : MonoBehaviour {
	//These are the normal forces for the Environment layer.
	public float force = 10000;
	public ForceMode forceMode = ForceMode.VelocityChange;
	public float torque = 10000;
	
	Item item;
	
	TakeDamage targetTD;
	
	public void Awake(){
		item = transform.GetComponent(typeof(Item)) as Item;
	}
	
	public void Update(){
		// Dealer and target come from the DamageHitInfo on this same object.
		DamageHitInfo dhi = this.GetComponent(typeof(DamageHitInfo)) as DamageHitInfo;
		
		TakeDamage targetTD = dhi.targetTD;
		TakeDamage dealerTD = dhi.dealerTD;
		
		// Without both ends of the hit no direction can be computed, so the item is discarded.
		if(!targetTD || !dealerTD){
			item.Recycle();
			return;
		}
		
		//Check the rigidbody.
		if(!targetTD.GetComponent(typeof(Rigidbody)) || (targetTD.GetComponent(typeof(Rigidbody)) as Rigidbody).isKinematic){
			// A missing or kinematic rigidbody can't take forces, so nothing is applied.
			item.Recycle();
			return;
		}
		
		// Normalised so that only force sets the push size; coinciding positions give a zero
		// vector and no push.
		Vector3 direction = targetTD.transform.position - dealerTD.transform.position;
		direction.Normalize();
		
		(targetTD.GetComponent(typeof(Rigidbody)) as Rigidbody).AddForce(direction * force, forceMode);
		
		// Spin in a random direction is skipped when rotation is frozen or torque is zero, and
		// uses the same forceMode as the push.
		if(!(targetTD.GetComponent(typeof(Rigidbody)) as Rigidbody).freezeRotation
			&& torque != 0
		)
		(targetTD.GetComponent(typeof(Rigidbody)) as Rigidbody).AddTorque(UnityEngine.Random.insideUnitSphere * torque, forceMode);
		
		//Special player-only effect.
		if(targetTD == Zigfrak.playerTD){
			// The player also gets a one-second debuff icon that copies this item's description
			// and image.
			Item effect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, 1, this.name, DamageType.Kinetic);
			effect.description = item.description;
			effect.timeToLive = 1;
			effect.isDebuff = true;
			effect.image = item.image;
		}
		
		// Recycled on every path, so each activation acts once.
		item.Recycle();
	}
}

/// <summary>
/// Immediate-mode overlay for the Last Chance state: header, a draining bar and a pulsing
/// countdown, all driven by the item's remaining lifetime.
/// </summary>
[Serializable]
public class LastChanceUI : MonoBehaviour {
	Item item;
	
	public GUISkin mySkin;
	
	public string header = "Last Chance!";
	public string text = "Your ship is badly damaged.\nKill or be killed!";
	
	public string recoverHeader = "Last Chance?";
	public string recoverHint = "Maybe there's still time for duct tape?";
	
	public static string headerStyleName = "Header";
	public static string countdownStyleName = "Countdown";
	
	public void Awake(){
		item = GetComponent(typeof(Item)) as Item;
	}
	
	public void OnGUI(){
		Zigfrak.UpdateGUIMatrix();
		
		GUI.skin = mySkin;
		
		// A 480×300 area centred horizontally on screenCenterish, starting 200 pixels above it.
		Rect guiBox = new Rect(
			TargetAcquireUI.screenCenterish.x - 240,
			TargetAcquireUI.screenCenterish.y - 200,
			480, 300);
			
		//shading
		GUILayout.BeginArea(guiBox);
			// Drawn in black first, then again one pixel down and right in colour, giving a drop
			// shadow.
			DrawHeader(Color.black, Color.black);
		GUILayout.EndArea();
		
		guiBox.x++;
		guiBox.y++;
		GUILayout.BeginArea(guiBox);
			DrawHeader(Color.red, Color.white);
		GUILayout.EndArea();
		
		// Bar fill is remaining time over total lifetime.
		DrawBar(item.TimeToLive(), item.timeToLive, Color.black, Zigfrak.game.red, Color.white);
		
		DrawTimer(
			item.TimeToLive(),
			new Vector2(
				TargetAcquireUI.screenCenterish.x,
				TargetAcquireUI.screenCenterish.y - 300),
			100
		);
	}
	
	/// <summary>
	/// per is a sawtooth from 0 to 1 whose period shortens as time runs out: 1 s, then 0.5 s under
	/// 6, then 0.25 s under 4. Remaining 3.1 gives (3.1 % 0.25) × 4 = 0.4 and a scale of 1.4.
	/// </summary>
	public void DrawTimer(float remaining, Vector2 center, float size){
		float per = 0; //Size percent.
		
		if(remaining < 4){
			per = (remaining % 0.25f) * 4;
		}else if(remaining < 6){
			per = (remaining % 0.5f) * 2;
		}else{
			per = (remaining % 1);
		}
		
		// ScaleAroundPivot changes GUI.matrix, so it is saved here and restored at the end.
		Matrix4x4 temp = GUI.matrix;
		GUIUtility.ScaleAroundPivot(
			Vector2.one * (1 + per),
			center);
		
		var rect = new Rect(
			center.x - size * 0.5f,
			center.y - size * 0.5f,
			size, size);
		
		// Shows whole seconds from the item itself, so 7.9 displays "7".
		var timerString = Mathf.Floor(item.TimeToLive()).ToString();
		
		// A row of 8s the same length as the number, drawn as a faint backing block behind the
		// digits.
		var shadeString = string.Empty;
		for(int i = 0; i < timerString.Length; i++)
			shadeString += "8";
		
		//Shading.
		GUI.color = Color.black * 0.25f * per;
		GUI.Label(rect, shadeString, countdownStyleName);
		
		//Main.
		GUI.color = Color.white;
		float alpha = 0.875f * per;
		Color tint = GUI.color;
		tint.a = alpha;
		GUI.color = tint;
		
		// The white label sits one pixel up and left, and the red-to-white label returns to the
		// original spot on top.
		rect.x--;
		rect.y--;
		GUI.Label(rect, timerString, countdownStyleName);
		
		//Red.
		GUI.color = Color.Lerp(Color.red, Color.white, per);
		alpha = GUI.color.a * per;
		tint = GUI.color;
		tint.a = alpha;
		GUI.color = tint;
		
		rect.x++;
		rect.y++;
		GUI.Label(rect, timerString, countdownStyleName);
		
		GUI.color = Color.white;

		GUI.matrix = temp;
	}
	
	/// <summary>
	/// Under 11 seconds left it shows header and text; otherwise it shows the recover header and
	/// hint.
	/// </summary>
	public void DrawHeader(Color headerColor, Color textColor){
		
		if(item.TimeToLive() < 11){
			//Main.
			GUI.color = headerColor;
			GUILayout.Label(header, headerStyleName,GUILayout.ExpandWidth(true));
			
			//Description
			GUI.color = textColor;
			GUILayout.Label(text, GUILayout.ExpandWidth(true));
		}else{
			//Main.
			GUI.color = headerColor;
			GUILayout.Label(recoverHeader, headerStyleName, GUILayout.ExpandWidth(true));
			
			//Description
			GUI.color = textColor;
			GUILayout.Label(recoverHint, GUILayout.ExpandWidth(true));
		}

		GUI.color = Color.white;
	}
	
	/// <summary>
	/// A 320×24 bar placed 312 pixels above screenCenterish. Fill colour runs color0 to color1 over
	/// the first half and color1 to color2 over the second, so a ratio of 0.75 is midway between
	/// color1 and color2 at 240 pixels wide.
	/// </summary>
	public static void DrawBar(float current, float total, Color color0, Color color1, Color color2){
		int width = 320;
		
		Rect bgBar = new Rect(
			TargetAcquireUI.screenCenterish.x - (width * 0.5f),
			TargetAcquireUI.screenCenterish.y - 312,
			width,
			24);

		//BG
		GUI.color = Color.black;
		GUI.Box(bgBar, string.Empty, "Bar");
		
		float dif = (current / total);
		if(dif < 0.5f){
			GUI.color = Color.Lerp(color0, color1, dif * 2f);
		}else{
			GUI.color = Color.Lerp(color1, color2, (dif - 0.5f) * 2f);
		}
		
		bgBar.width *= dif;
		
		// Below 12 pixels the fill is held at 12 and faded instead: a ratio of 0.025 gives 8
		// pixels, so alpha is 8/12 ≈ 0.67.
		if(bgBar.width < 12){
			//We can't make the bar visible.
			//So we will fade it in instead.
			float smallAlpha = Mathf.Lerp(0, 1, bgBar.width / 12);
			Color faded = GUI.color;
			faded.a = smallAlpha;
			GUI.color = faded;
			
			bgBar.width = 12;
		}
		
		GUI.Box(bgBar, string.Empty, "Bar");

		GUI.color = Color.white;
	}
}

/// <summary>
/// Drops a random handful of items at this position one frame after it is enabled, then recycles
/// itself.
/// </summary>
[Serializable]
public class LootPoot : MonoBehaviour {
	Item item;
	string styleName = "Critical Hit";
	
	public Item[] items;
	public int minCount;
	public int maxCount = 3;
	
	public void Awake(){
		item = GetComponent(typeof(Item)) as Item;
	}
	
	public void OnEnable(){
		StartCoroutine(Poot());
	}
	
	public IEnumerator Poot(){
		yield return null;
	
		List<Item> drops = new List<Item>();
		// The integer Range excludes its maximum, so minCount 0 and maxCount 3 yield 0, 1 or 2
		// picks, each drawn independently and possibly repeated.
		int count = Mathf.RoundToInt(UnityEngine.Random.Range(minCount, maxCount));
		for(int i = 0; i < count; i++)
			drops.Add(items[UnityEngine.Random.Range(0, items.Length)]);
			
		// The console line and the drop happen only when at least one item was picked.
		if(drops.Count != 0){
			CombatConsole.Write("Poot!", Color.white, transform, styleName);
			Loot.Drop(drops, transform.position, true);
			drops.Clear();
		}
		drops = null;
		
		item.Recycle();
	}
}

/// <summary>
/// Gives spawnItem by chance while the unit's thrust overheat is at or above overheatAmount and
/// overheatTimer is zero.
/// </summary>
[Serializable]
public class OnBoost : MonoBehaviour {
	public Item spawnItem;
	public float chance;
	public float interval = 45;
	public float overheatAmount = 0.25f;
	public DamageType damageType;
	
	Item item;
	CombatUnit unit;
	
	float nextCheck;
	
	public void Awake(){
		item = GetComponent(typeof(Item)) as Item;
	}
	
	public void ApplyToUnit(CombatUnit _unit){
		unit = _unit;
	}
	
	public void OnDisable(){
		if(unit == null){
			return;
		}
	}
	
	public void OnEnable(){
		StartCoroutine(SlowUpdate());
	}
	
	public IEnumerator SlowUpdate(){
		while(true){
			yield return new WaitForSeconds(0.25f);
			_SlowUpdate();
		}
	}
	
	public void _SlowUpdate(){
		if(unit == null)
			return;
		
		VectorThrust thrust = unit.thrust;
		
		if(thrust.overheatAmount < overheatAmount){
			return;
		}
		
		if(thrust.overheatTimer != 0){
			return;
		}
		
		
		if(Time.time < nextCheck){
			return;
		}
		
		// A success waits twice the interval before the next roll and a failure waits one; with 45
		// that is 90 s or 45 s.
		if(UnityEngine.Random.value <= chance){
			nextCheck = Time.time + (interval * 2);
			
			Item go = null;
			
			if(spawnItem.type == ItemType.Effect){
				go = spawnItem.ApplyEffect(unit.inventory, spawnItem.timeToLive, this.name, damageType);
			}else{
				go = Item.Spawn(spawnItem.name);
				if(go != null){
					if(!unit.inventory.AddItem(go))
						go.Recycle();
				}
			}
		}else{
			nextCheck = Time.time + interval;
		}
	}
}

/// <summary>
/// Grants spawnItem on a Crit event that involves the owner, with a chance roll, an optional
/// damage-type filter and a cooldown.
/// </summary>
[Serializable]
public class OnCrit : MonoBehaviour {
	/// <summary>
	/// True: the owner must be obj2 of the event; false: the owner must be obj1.
	/// </summary>
	public bool whenAppliedToTarget = true;
	
	public bool giveToTarget = true;
	public Item spawnItem;
	public float chance = 1;
	public DamageType damageType = DamageType.None;
	public float time = 5;
	
	Item item;
	float nextCrit;
	
	public void Awake(){
		item = GetComponent(typeof(Item)) as Item;
		Zigfrak.Sub(ZigEvent.Crit, this.gameObject);
	}
	
	public void OnEvent(RegistrarEvent @event){
		// nextCrit is set only after a grant, so failed rolls or filters never start the cooldown.
		if(Time.time < nextCrit)
			return;
			
		if(item.owner == null
			|| @event.obj1 == null
			|| @event.obj2 == null
		)
			return;
		
		if(@event.eventName != ZigEvent.Crit) return;
		
		if(UnityEngine.Random.value > chance)
			return;
		
		CombatUnit instigator = null;
		CombatUnit other = null;
		CombatUnit check = null;
		
		if(whenAppliedToTarget){
			if(@event.obj2 != item.owner.gameObject)
				return;
			
			other = @event.obj1.GetComponent(typeof(CombatUnit)) as CombatUnit;
			instigator = @event.obj2.GetComponent(typeof(CombatUnit)) as CombatUnit;
			
			// In both branches check ends up as the unit on obj1, whose last-hit damage type is
			// tested below.
			check = other;
		}else{
			if(  
				@event.obj1 != item.owner.gameObject
			)
				return;
				
			instigator = @event.obj1.GetComponent(typeof(CombatUnit)) as CombatUnit;
			other = @event.obj2.GetComponent(typeof(CombatUnit)) as CombatUnit;
			
			check = instigator;
		}
		
		if(check == null || check.td == null)
			return;
		
		if(damageType != DamageType.None
			&& damageType != check.td.LastHitDamageType()
		)
			return;
		
		// giveToTarget picks the unit on the far side from the owner; otherwise the owner's side
		// gets the item.
		CombatUnit giveUnit = giveToTarget ? other : instigator;
		
		if(giveUnit == null)
			return;
		
		nextCrit = Time.time + time;
		
		Item go = null;
		
		if(spawnItem.type == ItemType.Effect){
			go = spawnItem.ApplyEffect(giveUnit.inventory, spawnItem.timeToLive, this.name, damageType);
		}else{
			go = Item.Spawn(spawnItem.name);
			if(go != null){
				if(!giveUnit.inventory.AddItem(go))
					go.Recycle();
			}
		}
	}
}

/// <summary>
/// Grants spawnItem to the unit when an event names that unit as obj1, subject to target, name,
/// dealer, damage-type and chance filters.
/// </summary>
[Serializable]
public class OnDeath : MonoBehaviour {
	public DamageType damageType;
	
	public Item spawnItem;
	
	public bool requireCombatTarget = true;
	public string requireTargetName = string.Empty;
	public bool requireDealer;
	
	public float chance = 1;
	
	public ZigEvent eventName = ZigEvent.DestroyedTarget;
	/// <summary>
	/// With sub false nothing subscribes in Awake, so OnEvent is reached only if other code
	/// delivers events.
	/// </summary>
	public bool sub = true;
	
	Item item;
	CombatUnit unit;
	
	public void Awake(){
		item = GetComponent(typeof(Item)) as Item;
		
		if(sub)
			Zigfrak.Sub(eventName, this.gameObject);
	}
	
	public void ApplyToUnit(CombatUnit _unit){
		unit = _unit;
	}
	
	public void OnEvent(RegistrarEvent @event){
		if(
			unit == null
			|| @event.obj1 == null
			|| @event.obj2 == null
		)
			return;
		
		if(@event.eventName != eventName) return;

		// The chance roll comes before the other filters, so a failed roll ends handling early.
		if(UnityEngine.Random.value > chance)
			return;
		
		if(@event.obj1.transform != unit.transform) //Specifically designed to look at the EVENT not the event handler.
			return;
			
		// obj2 must be the unit's current combat target.
		if(requireCombatTarget
			&& @event.obj2.transform != unit.ta.combatTarget)
				return;
		
		// An empty requireTargetName skips the check; otherwise obj2's name must match exactly.
		if(!string.IsNullOrEmpty(requireTargetName)
			&& @event.obj2.transform.name != requireTargetName)
			return;
			
		if(requireDealer){
			// The TakeDamage looked up is on obj1, which was already checked to be the unit's own
			// transform.
			TakeDamage td = @event.obj1.GetComponent(typeof(TakeDamage)) as TakeDamage;
					
			if(!td || td.dealer != unit.transform)
				return;
		}
			
		// The last hit on obj2's unit must match damageType; None skips this test.
		if(damageType != DamageType.None){
			CombatUnit check = @event.obj2.GetComponent(typeof(CombatUnit)) as CombatUnit;
			
			if(check == null)
				return;
				
			if(damageType != check.td.LastHitDamageType())
				return;
		}
		
		Item go = null;
		
		if(spawnItem.type == ItemType.Effect){
			go = spawnItem.ApplyEffect(unit.inventory, spawnItem.timeToLive, this.name, damageType);
		}else{
			go = Item.Spawn(spawnItem.name);
			if(go != null){
				if(!unit.inventory.AddItem(go))
					go.Recycle();
			}
		}
	}
}
