/*
 * Tracks hull and shield for one game object (ship, projectile, mine or loot), turns incoming hits
 * into scaled damage, regenerates on a polling coroutine, and runs a full death sequence when
 * health runs out. Physical collisions enter through OnCollisionEnter, projectile and mine hits
 * through OnTriggerEnter, HandleCollision or OnBecameInvisible; all reach TakeDamageFromSource,
 * which rolls, scales and routes damage via ResolveDamage into LoseShield or LoseArmorDurability.
 * Damage, crit and scope modifiers live on the dealer's instance, and every projectile forwards
 * lookups there. The player delegate gets a timed "last chance" before dying for real. Awake
 * snapshots the configured values, and ResetStates restores them so a pooled object can be reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class TakeDamage : MonoBehaviour
{
	/// <summary>
	/// Shader property names set on the third renderer material, which this component treats as the
	/// shield material.
	/// </summary>
	public static string tintColorKey = "_TintColor";
	public static string offsetKey = "_Offset";
	static string tdKey = "td";
	static string transformKey = "transform";
	static string trailName = "Trail";
	/// <summary>
	/// Appended to the object's name in kill and interception messages.
	/// </summary>
	static string destroyedText = " Destroyed";
	static string interceptedText = " Intercepted";
	static string criticalHitText = "Crit!";
	/// <summary>
	/// Style names passed to CombatConsole.Write; the three levels mark crit, normal and secondary
	/// hits.
	/// </summary>
	public static string criticalHitStyle = "Critical Hit";
	public static string hitStyle = "Hit";
	public static string lesserHitStyle = "Lesser Hit";
	public static Vector3 shakeVector = new Vector3(2.5f, 2.5f, 2.5f);
	/// <summary>
	/// Radius of the sphere around the death point in which debris and loot boxes are placed.
	/// </summary>
	public static int lootSphereDistance = 250;
	/// <summary>
	/// Inventory equipment is dropped as pickups only while fewer than this many pickups exist.
	/// </summary>
	public static int maxPickups = 100;
	/// <summary>
	/// Last-chance length bounds in seconds. Outside last chance the duration grows by 0.5 per
	/// poll, never below resetLastChanceDuration; inside it shrinks by 1 per poll. ClearLastChance
	/// clamps it back into the 10 to 20 range.
	/// </summary>
	public static float maxLastChanceDuration = 20f;
	public static float resetLastChanceDuration = 10f;
	/// <summary>
	/// One entry is picked at random and printed when the player's last chance begins.
	/// </summary>
	public static string[] lastChanceMessages = 
	{
		"Kill or die!",
		"Your life flashes before your eyes...",
		"To the last I grapple with thee...",
		"From hell's heart I stab at thee...",
		"Kill or be killed!",
		"So, this is how it ends...",
		"Frak or get frakked!",
		"Just... one... last... kill!",
		"Your ship is falling apart...",
		"The hull of your ship crumbles...",
		"Your ship is venting atmosphere...",
		"The end is near.",
		"You will become a dead space pilot.",
		"No... not like this!",
		"It is very cold in space...",
		"You're not gonna make it!",
		"The piper's calling you to join him...",
		"Don't worry, it'll all be over soon...",
		"This is gonna be close...",
		"Hold on, let me get some popcorn...",
		"Hope you're wearing clean underwear...",
		"Mama said there'd be days like this...",
		"You feel your life slipping away...",
		"Fear accompanies the possibility of death...",
		"This is gonna sting...",
		"You are so screwed...",
		"It'll take a miracle...",
		"Cutting it a little close, aren't you?",
		"Your fate rests on a razor's edge...",
		"Today is a good day to die...",
		"This is what happens...",
		"Prepare to meet your maker...",
		"It burns with the power of shark!",
		"May you die well...",
		"See you in the next life...",
		"Well, you had a good run...",
		"You die soon!",
		"Wake up... time to die!",
		"It's the final countdown!"
	};
	/// <summary>
	/// Upper bound of the durability taken from each equipped shield, weapon and engine when the
	/// player suffers a critical hit.
	/// </summary>
	static float baseDuraHit = 250;
	
	/// <summary>
	/// Returns a colour that swings between two colours per damage type. PingPong on real time with
	/// length 1 goes 0 to 1 to 0 over two seconds. Types without a case get plain red, and white is
	/// returned before the game instance exists.
	/// </summary>
	public static Color DamageColor(DamageType thisType)
	{
		if (!Zigfrak.game) return Color.white;

		Color thisColor = new Color();
		switch (thisType)
		{
			case DamageType.Kinetic:
				thisColor = Color.Lerp(Color.white, Zigfrak.game.yellow, 
					Mathf.PingPong(Time.realtimeSinceStartup, 1));
				break;
			case DamageType.Thermal:
				thisColor = Color.Lerp(Zigfrak.game.red, Zigfrak.game.orange, 
					Mathf.PingPong(Time.realtimeSinceStartup, 1));
				break;
			case DamageType.Electro:
				thisColor = Color.Lerp(Zigfrak.game.cyan, Zigfrak.game.blue, 
					Mathf.PingPong(Time.realtimeSinceStartup, 1));
				break;
			case DamageType.Nuclear:
				thisColor = Color.Lerp(((Color.gray + Zigfrak.game.green) * 0.5f), 
					(Zigfrak.game.green + Color.white) * 0.5f, 
					Mathf.PingPong(Time.realtimeSinceStartup, 1));
				break;
			case DamageType.Strange:
				thisColor = Color.Lerp(Zigfrak.game.indigo, Zigfrak.game.magenta, 
					Mathf.PingPong(Time.realtimeSinceStartup, 1));
				break;
			default:
				thisColor = Zigfrak.game.red;
				break;
		}

		return thisColor;
	}
	
	/// <summary>
	/// When true the wreck is named "Wrecked " plus this name; otherwise it takes the wreck
	/// prefab's name.
	/// </summary>
	public bool changeWreckName = true;
	public Transform explosionPrefab;
	public Transform wreckPrefab;
	/// <summary>
	/// Snapshot taken in Awake and restored by ResetStates, like the other "original" and "was"
	/// fields.
	/// </summary>
	Transform originalWreckPrefab;
	public Transform[] fingerPrefabs;
	public Transform lootBoxPrefab;
	/// <summary>
	/// Used for max and current health only when the object has no KillCount component.
	/// </summary>
	public float baseHealth = 5000000;
	public float maxHealth;
	public float health;
	public float baseShield = 0;
	public float maxShield;
	public float shield;
	public bool hasShieldPort;
	/// <summary>
	/// Shield item supplying regeneration rates, mitigation, resistance type and depletion effect;
	/// when null, fixed fallback rates apply and shield damage is unmitigated.
	/// </summary>
	public Shield hasShield;
	/// <summary>
	/// Earliest time the shield depletion effect may play again; set 60 seconds ahead each time it
	/// plays.
	/// </summary>
	float nextShieldDepletionEffect;
	public bool isProjectile;
	bool wasProjectile;
	public bool explodeOnImpact;
	public bool specialPrefabLoot;
	public bool degrade;
	/// <summary>
	/// Seconds before the spawned wreck is deactivated; zero or less keeps it.
	/// </summary>
	public float wreckTTL = 120;
	/// <summary>
	/// Damage a projectile deals on contact; explosionDamage replaces it for explode-on-impact
	/// objects.
	/// </summary>
	public float damageValue;
	/// <summary>
	/// Radius and push strength of the physics shove applied to nearby rigidbodies on death.
	/// </summary>
	public float explosionRange = 2500;
	public float explosionDamage = 2500;
	public float explosionForce = 2500;
	/// <summary>
	/// Transform credited with damage this object deals. ResetStates makes each object its own
	/// dealer. Hits between objects sharing a dealer are ignored, so an owner and its projectiles
	/// never hurt each other.
	/// </summary>
	public Transform dealer;
	/// <summary>
	/// Base for how many debris or pickup objects are spawned on death.
	/// </summary>
	public int numFingers = 18;
	Transform myTransform;
	Rigidbody myRigidbody;
	Transform lastDealer;
	KillCount myKillCount;
	public TargetAcquire ta;
	public TargetAcquire dealerTA;
	public TakeDamage dealerTD;
	/// <summary>
	/// Time of the last hit that did positive damage; drives InCombat when there is no
	/// TargetAcquire, and the Shield regen delay.
	/// </summary>
	float lastHit;
	float lastShotFired;
	Material shieldMat;
	public Color shieldColor;
	float shieldOffset;
	/// <summary>
	/// Seconds of disabled state left; zero means enabled. _Recover counts it down each poll.
	/// </summary>
	float disabledTimer;
	/// <summary>
	/// Stamped whenever IsUnitDisabled reports true; RecentlyDisabled reads it as a 15-second
	/// window.
	/// </summary>
	float lastDisabledTime;
	public bool isCrippled;		// a rare instance of a crippled state
	/// <summary>
	/// Mineable objects give a tenth of the XP, spawn more debris, never regenerate, never berserk
	/// and cannot be disabled.
	/// </summary>
	public bool mineable;
	/// <summary>
	/// Blocks Explode entirely and keeps health at 10 or more after hits.
	/// </summary>
	public bool unkillable;
	CombatUnit unit;
	/// <summary>
	/// Shared cache of Zigfrak.game, filled by the first _SlowUpdate and used for colours in
	/// Explode and HandleCollision.
	/// </summary>
	static Zigfrak game;
	public DamageType damageType;
	DamageType originalDamageType;
	public Item debuff;
	Item originalDebuff;
	public float debuffChance;
	public float baseDebuffChance = 0.5f;
	public float baseCritChance = 0.15f;
	public float critChance;
	/// <summary>
	/// Guards the death sequence so it runs once per life; ResetStates clears it.
	/// </summary>
	bool exploded;
	DamageType lastDamageType;
	/// <summary>
	/// Cause text from TakeDamageLite, shown in the player's death message in preference to the
	/// dealer's name.
	/// </summary>
	string destroyedBy = string.Empty;
	Transform destroyedByDealer;
	Transform destroyedByProjectile;
	public string originalName;
	public bool missionLootOnly;
	bool wasMissionLootOnly;
	public bool logDamage;
	bool berserk;
	/// <summary>
	/// Time until which the cached berserk decision is returned unchanged.
	/// </summary>
	float berserkTimer;	// resets itself after some time
	/// <summary>
	/// Set by DieHard so the next Explode bypasses last chance.
	/// </summary>
	bool skipLastChance;
	bool lastChance;
	/// <summary>
	/// Absolute time at which an active last chance ends in real death.
	/// </summary>
	float lastChanceTimer;
	float lastChanceDuration;
	Item lastChanceEffect;
	/// <summary>
	/// Grace time set 8 seconds ahead by ClearLastChance; before it, Explode on the player delegate
	/// returns without dying.
	/// </summary>
	float nextLastChanceTime;
	/// <summary>
	/// Seconds between polls, also used by _SlowUpdate as its time step for recovery and raycast
	/// distance.
	/// </summary>
	float pollingInterval = 1f;
	/// <summary>
	/// Rate limit for CompareHealthThreshold messages.
	/// </summary>
	float nextWarningTime;
	/// <summary>
	/// When a projectile with this flag is shot down by a dealer in last chance, that dealer's last
	/// chance ends as survived.
	/// </summary>
	public bool canClearLastChance;
	public bool skipLineOfSightCheck;
	public bool canBeDisabled = true;
	float nextIneffectiveWarningTime;
	float nextResistNotify;
	/// <summary>
	/// Static, so these cooldowns are shared by every instance: across all deaths, emergency health
	/// and ammo are each tried at most once per 30 seconds.
	/// </summary>
	static float nextEmergencyHealth;
	static float nextEmergencyAmmo;
	/// <summary>
	/// Per damage type, additive offsets summed by ApplyModifierForDamageType;
	/// ModifierForDamageType turns them into multipliers of the form 1 plus sum.
	/// </summary>
	Dictionary<DamageType, double> damageModifiers = new Dictionary<DamageType, double>();
	Dictionary<DamageType, double> critChanceModifiers = new Dictionary<DamageType, double>();
	Dictionary<DamageType, double> critDamageModifiers = new Dictionary<DamageType, double>();
	Dictionary<DamageType, double> bonusModifiers = new Dictionary<DamageType, double>();
	/// <summary>
	/// Additive offset; CollisionDamageModifier returns 1 plus this.
	/// </summary>
	double collisionModifier;
	/// <summary>
	/// Maps an incoming damage scope to a replacement scope for hits dealt by this dealer.
	/// </summary>
	Dictionary<DamageScope, DamageScope> scopeModifiers = new Dictionary<DamageScope, DamageScope>();
	/// <summary>
	/// Seconds after enable during which CapBossDamage limits damage; zero disables the cap.
	/// </summary>
	public float bossTimer;
	/// <summary>
	/// Time of the first enable since the last reset; ResetStates zeroes it so the boss timer
	/// restarts on reuse.
	/// </summary>
	float startTime;
	
	/// <summary>
	/// Strips the "(Clone)" suffix Unity adds to instantiated copies, snapshots the configured
	/// values, then resets; the snapshots must come first because ResetStates copies from them.
	/// </summary>
	public virtual void Awake()
	{
		originalName = System.Text.RegularExpressions.Regex.Replace (this.name, @"\(Clone\)$", string.Empty);
		originalDamageType = damageType;
		originalDebuff = debuff;
		originalWreckPrefab = wreckPrefab;
		wasProjectile = isProjectile;
		wasMissionLootOnly = missionLootOnly;
		ResetStates();
	}
	
	/// <summary>
	/// Restores all per-life state: health, shield, timers, last chance, modifiers and dealer
	/// links. Modifier dictionaries are cleared, so effects must be reapplied after reuse.
	/// </summary>
	public virtual void ResetStates()
	{
		lastHit = 0;
		lastShotFired = 0;
		disabledTimer = 0;
		myTransform = transform;
		myRigidbody = myTransform.GetComponent<Rigidbody>();
		myKillCount = myTransform.GetComponent<KillCount>();
		// With a KillCount, max health and shield come from UpdateHealth; otherwise from the base
		// fields. Shield always starts full either way.
		if (myKillCount)
			myKillCount.UpdateHealth();
		else
		{
			maxHealth = baseHealth;
			health = baseHealth;
			maxShield = baseShield;
		}
		shield = maxShield;
		ta = myTransform.GetComponent<TargetAcquire>();
		// Shield material is the third material slot and is only used when the renderer has at
		// least three.
		if (GetComponent<Renderer>() && 
			GetComponent<Renderer>().materials != null && 
			GetComponent<Renderer>().materials.Length > 2)
			shieldMat = GetComponent<Renderer>().materials[2];
		if (shieldMat)
			shieldMat.SetColor(tintColorKey, Color.black);
		// The object starts as its own dealer, so its modifier lookups resolve locally.
		dealer = myTransform;
		dealerTA = ta;
		dealerTD = this;
		exploded = false;
		// Targetability is restored only once a CombatUnit has been assigned through
		// SetCombatUnit.
		if (ta && unit)
			ta.targetable = true;
		damageType = originalDamageType;
		debuff = originalDebuff;
		unkillable = false;
		degrade = false;
		missionLootOnly = wasMissionLootOnly;
		isProjectile = wasProjectile;
		wreckPrefab = originalWreckPrefab;
		lastDamageType = DamageType.None;
		destroyedBy = string.Empty;
		destroyedByDealer = null;
		destroyedByProjectile = null;
		berserk = false;
		berserkTimer = 0;
		lastChance = false;
		lastChanceTimer = 0;
		lastChanceDuration = maxLastChanceDuration;
		// A leftover last-chance effect from a previous life is recycled so it does not carry
		// over.
		if (lastChanceEffect)
		{
			lastChanceEffect.Recycle();
			lastChanceEffect = null;
		}
		damageModifiers.Clear();
		critChanceModifiers.Clear();
		critDamageModifiers.Clear();
		bonusModifiers.Clear();
		collisionModifier = 0;
		scopeModifiers.Clear();
		nextWarningTime = 0;
		nextIneffectiveWarningTime = 0;
		startTime = 0;
	}
	
	/// <summary>
	/// Endless polling loop: 0.05 seconds for the player delegate and projectiles, 1.25 seconds for
	/// everything else.
	/// </summary>
	IEnumerator SlowUpdate()
	{
		while (true)
		{
			if (Zigfrak.IsPlayerDelegate(transform))
				pollingInterval = 0.05f;
			else if (isProjectile)
				pollingInterval = 0.05f;
			else
				pollingInterval = 1.25f;
			
			_SlowUpdate();
			yield return new WaitForSeconds(pollingInterval);
		}
	}
	
	/// <summary>
	/// Starts a fresh polling coroutine on every enable, since Unity stops coroutines when the
	/// object is deactivated. startTime is stamped only once per reset.
	/// </summary>
	public virtual void OnEnable()
	{
		if (startTime == 0)
			startTime = Time.time;
		
		StartCoroutine(SlowUpdate());
	}
	
	/// <summary>
	/// Finds the shield material lazily and scrolls its offset. Tint fades per frame toward black
	/// with no shield or a nearly full shield (above 97.5 %). Out of combat it fades toward cyan
	/// plus shieldColor in proportion to fill; in combat toward shieldColor scaled by fill.
	/// </summary>
	public virtual void AnimateShields ()
	{
		if (!shieldMat && GetComponent<Renderer>() != null && 
			GetComponent<Renderer>().materials != null &&
			GetComponent<Renderer>().materials.Length > 2)
			shieldMat = GetComponent<Renderer>().materials[2];
		if (shieldMat && shieldMat.HasProperty(tintColorKey))
		{
			// Lerp from 0 to 1 returns its factor, so this is a 2.5-second sawtooth: at time 6.0
			// the offset is 1.0 / 2.5 = 0.4.
			shieldOffset = Mathf.Lerp(0, 1, (Time.time % 2.5f) / 2.5f);
			shieldMat.SetFloat(offsetKey, shieldOffset);
			if (maxShield == 0)
				shieldMat.SetColor(tintColorKey, Color.black);
			else if (!InCombat() && shield <= maxShield * 0.975f)
				shieldMat.SetColor(tintColorKey, Color.Lerp(shieldMat.GetColor(tintColorKey), 
					Color.Lerp(
					shieldMat.GetColor(tintColorKey), Color.cyan + shieldColor, 
					shield / maxShield)
					, Time.deltaTime));
			else if (shield > maxShield * 0.975f)
				shieldMat.SetColor(tintColorKey, Color.Lerp(shieldMat.GetColor(tintColorKey), 
					Color.black, Time.deltaTime));
			else
				shieldMat.SetColor(tintColorKey, Color.Lerp(shieldMat.GetColor(tintColorKey), 
					Color.Lerp(Color.black, shieldColor, shield / maxShield), Time.deltaTime));
		}
		else if (GetComponent<Renderer>() && 
				GetComponent<Renderer>().materials != null && 
				GetComponent<Renderer>().materials.Length > 2)
			shieldMat = GetComponent<Renderer>().materials[2];
	}
	
	/// <summary>
	/// One poll: count down disabled time, degrade or regenerate, run the player's last-chance
	/// countdown, raycast ahead for fast projectiles, then explode at zero health.
	/// </summary>
	void _SlowUpdate()
	{
		if (exploded || !gameObject.activeInHierarchy)
			return;
		if (!game)
			game = Zigfrak.game;
		float dt = 0;
		bool isRecovering = false;
		// While Recover reports recovering, the player delegate drains disabled time at four times
		// the poll interval (0.2 s per 0.05 s poll). Otherwise it drains at a quarter (0.0125 s
		// per poll); other objects drain in step with time.
		if (Zigfrak.IsPlayerDelegate(transform) && Recover.current != null)
		{
			isRecovering = Recover.current.IsRecovering();
			if (isRecovering)
				dt = pollingInterval * 4f;
			else
				dt = pollingInterval * 0.25f;
		}
		else
			dt = pollingInterval;
		_Recover(dt, isRecovering);
		// Degrading objects lose Time.deltaTime health per poll and skip regeneration.
		if (degrade)
			health = Mathf.MoveTowards(health, 0, Time.deltaTime);
		else if (!mineable && !isProjectile && !explodeOnImpact && !specialPrefabLoot)
		{
			// True when regeneration may run: with a Shield item, once regenDelay has passed since
			// lastHit; without one, when InCombat is false.
			bool isInCombat = false;
			if (hasShield)
			{
				if (Time.time > lastHit + hasShield.regenDelay)
					isInCombat = true;
			}
			else if (!InCombat())
				isInCombat = true;
			if (isInCombat)
			{
				// No regeneration during last chance or while disabled.
				if (!lastChance && disabledTimer == 0)
				{
					float recoveryStrength = 0;
					float startHealth = health;
					float startShield = shield;
					// Shield refills before health. Per poll, the Shield item's regeneration
					// fraction of maxShield is added, or 5 % without one. Example: maxShield 1000,
					// shield 980, no item, gives +50, capped at 1000. The amount is per poll, so
					// at the player's 0.05 s interval it applies 25 times as often as at 1.25 s.
					if (shield < maxShield)
					{
						if (hasShield)
							recoveryStrength = maxShield * hasShield.regeneration;
						else
							recoveryStrength = maxShield * 0.05f;
						if (recoveryStrength < 0)
							recoveryStrength = 1;
						shield += recoveryStrength;
						if (shield > maxShield)
							shield = maxShield;
					}
					else if (health < maxHealth)
					{
						if (hasShield)
							recoveryStrength = maxHealth * hasShield.healthRegeneration;
						else
							recoveryStrength = maxHealth * 0.005f;
						if (recoveryStrength < 0)
							recoveryStrength = 1;
						health += recoveryStrength;
						if (health > maxHealth)
							health = maxHealth;
					}
					// Compared against the values before this poll's regeneration, so the "fully
					// restored" messages can fire.
					if (Zigfrak.IsPlayerDelegate(transform) && startHealth != 0)
						CompareHealthThreshold(startHealth, startShield);
				}
			}
		}
		if (Zigfrak.IsPlayerDelegate(transform))
		{
			if (lastChance)
			{
				// At the deadline, Explode falls through its last-chance checks into real death;
				// ClearLastChance then tidies the effect and timers.
				if (Time.time >= lastChanceTimer)
				{
					Explode();
					ClearLastChance();
					return;
				}
			}
			else
			{
				// Growth is clamped up to at least 10, so after a last chance the next one lasts
				// 10 seconds or more. At +0.5 per 0.05 s poll, it reaches 20 again within about a
				// second.
				if (lastChanceDuration < maxLastChanceDuration)
					lastChanceDuration = Mathf.Clamp(lastChanceDuration + 0.5f, resetLastChanceDuration, maxLastChanceDuration);
			}
			if (lastChance && lastChanceDuration > 0)
			{
				// Shrinks the duration the next last chance will start with; the running deadline
				// was fixed when it began.
				lastChanceDuration = Mathf.Clamp(lastChanceDuration - 1f, 0, maxLastChanceDuration);
				if (Fader.current != null)
				{
					Color fadeColor = Color.Lerp(Color.red, Color.black, (Time.time - lastChanceTimer) / maxLastChanceDuration);
					// Screen tint alpha pulses between 0 and 0.5.
					fadeColor.a = Mathf.PingPong(Time.realtimeSinceStartup, 1) * 0.5f;
					Fader.current.SetFadeIn(fadeColor);
				}
			}
		}
		// Projectiles moving 1000 units per second or faster cast a ray 1.5 times one poll's
		// travel ahead, hitting targets they would cross before the next poll. Example: speed 2000
		// at 0.05 s gives a 150-unit ray.
		if (isProjectile)
		{
			float velocity = GetComponent<Rigidbody>().velocity.magnitude;
			if (velocity >= 1000)
			{
				Vector3 normalVec = GetComponent<Rigidbody>().velocity.normalized;
				RaycastHit hit = new RaycastHit();
				if (Physics.Raycast(transform.position, normalVec, out hit, 
					velocity * pollingInterval * 1.5f))
					HandleCollision(hit.collider);
			}
		}
		// Checked last, so objects zeroed by HandleCollision or degrade explode on the poll after.
		if (health <= 0)
			Explode();
	}
	
	/// <summary>
	/// True within 2.5 seconds of the TargetAcquire combat timer, or of lastHit when there is no
	/// TargetAcquire. A zero timestamp means never in combat.
	/// </summary>
	public virtual bool InCombat()
	{
		return ((ta && (ta.combatTimer > 0 && Time.time < ta.combatTimer + 2.5f)) || 
				(!ta && lastHit > 0 && Time.time < lastHit + 2.5f));
	}
	
	/// <summary>
	/// Same test with a 12.5-second window.
	/// </summary>
	public virtual bool RecentlyInCombat()
	{
		return ((ta && ta.combatTimer > 0 && Time.time < ta.combatTimer + 12.5f) || 
				(!ta && lastHit > 0 && Time.time < lastHit + 12.5f));
	}
	
	/// <summary>
	/// True for 15 seconds after IsUnitDisabled last reported true.
	/// </summary>
	public virtual bool RecentlyDisabled()
	{
			return lastDisabledTime != 0 && Time.time < lastDisabledTime + 15;
	}
	
	/// <summary>
	/// Projectiles are deactivated into the pool; units are recycled through CombatUnit unless they
	/// are the player delegate, which stays. Anything else is dropped from the target list first.
	/// </summary>
	public virtual void GoAway()
	{
		if (isProjectile)
			Recycler.Deactivate(gameObject);
		else if (unit)
		{
			if (!Zigfrak.IsPlayerDelegate(transform))
				unit.Recycle();
		}
		else
		{
			if (ta)
				TargetAcquire.RemoveTarget(ta);
			Recycler.Deactivate(gameObject);
		}
	}
	
	/// <summary>
	/// Runs the death sequence, or starts last chance for the player delegate. Order: guards,
	/// smoke, last-chance interception, death event and messages, XP and loot from the hate list,
	/// effects, debris, inventory drops, loot box, physics push, wreck, then GoAway.
	/// </summary>
	public virtual void Explode()
	{
		// A player in a scenario with sticky weapons cannot die.
		if (transform == Zigfrak.player && Mission.scenario && Zigfrak.game.cameraController.stickyWeapons)
			return;
		
		if (unkillable)
			return;
		
		// only explode once
		if (exploded)
			return;
		
		// create an explosion
		if (isProjectile)
			Smoker.current.OnExplosion(transform.position, 333f, 2f, DamageColor(damageType));
		else
			Smoker.current.OnExplosion(transform.position, 1665, 4, DamageColor(lastDamageType));
		// Smoke above is emitted even when last chance then intercepts the death.
		if (skipLastChance)
		{
			ClearLastChance();
			skipLastChance = false;
		}
		else if (Zigfrak.IsPlayerDelegate(transform))
		{
			// During the 8-second grace after a cleared last chance, the player delegate cannot
			// die.
			if (Time.time < nextLastChanceTime)
				return;
			// An unexpired last chance ignores further deaths; an expired one falls through to
			// real death.
			if (lastChance && Time.time < lastChanceTimer)
				return;
			// First lethal hit on the player delegate starts last chance, with a deadline of now
			// plus the current duration (10 to 20 seconds), and returns without dying.
			if (!lastChance)
			{
				lastChance = true;
				lastChanceTimer = Time.time + lastChanceDuration;
				SubtitleConsole.Clear();
				SubtitleConsole.isAlert = true;
				SubtitleConsole.Write("LAST CHANCE!", Color.white);
				SubtitleConsole.Write(lastChanceMessages[Random.Range(0, lastChanceMessages.Length)], Zigfrak.game.orange);
				lastChanceEffect = Zigfrak.game.lastChanceEffect.ApplyEffect(Zigfrak.playerInventory, lastChanceDuration);
				Zigfrak.Ring();
				Zigfrak.Bloom();
				Zigfrak.Shake(100, 10, 1);
				Zigfrak.Throw(ZigEvent.LastChanceStarted, gameObject, null);
				return;
			}
		}
		// From here death is committed.
		exploded = true;
		if (ta)
			ta.targetable = false;
		Zigfrak.Throw(ZigEvent.Died, gameObject, null);
		if (Zigfrak.IsPlayerDelegate(transform))
		{
			SubtitleConsole.isAlert = true;
			// Message priority: cause text from TakeDamageLite, then a generic line when no killer
			// was recorded, then the dealer and its projectile by name.
			if (destroyedBy != string.Empty)
			{
				SubtitleConsole.Write("Your ship was destroyed by " + destroyedBy, Zigfrak.game.red);
				Debug.Log("Info: Player killed by " + destroyedBy + " at " + Time.realtimeSinceStartup);
			}
			else if (!destroyedByDealer)
			{
				SubtitleConsole.Write("Your ship has been destroyed!", Zigfrak.game.red);
				Debug.Log("Info: Player was killed at " + Time.realtimeSinceStartup);
			}
			else if (destroyedByDealer)
			{
				if (destroyedByProjectile && destroyedByDealer != destroyedByProjectile)
				{
					SubtitleConsole.Write("Destroyed by " + destroyedByDealer.name + 
						"'s " + destroyedByProjectile.name + "!",
						Zigfrak.game.red);
					Debug.Log("Info: Player killed by " + destroyedByDealer.name + 
						"'s " + destroyedByProjectile.name + " at " + Time.realtimeSinceStartup);
				}
				else
				{
					SubtitleConsole.Write("Your ship was destroyed by " + destroyedByDealer.name + "!",
						Zigfrak.game.red);
					Debug.Log("Info: Player killed by dealer \"" + destroyedByDealer.name + "\" at " + Time.realtimeSinceStartup);
				}
			}
			ContinueGame.OnDeath();
		}
		// Non-player objects dying with no main camera, or while inactive, skip all effects and
		// loot.
		if (!Zigfrak.IsPlayerDelegate(transform) && (!Camera.main || !gameObject.activeInHierarchy))
		{
			GoAway();
			return;
		}
		float factionXP = 0;
		Vector3 rndPickupVector = Vector3.zero;
		bool isBossUnit = false;
		if (unit && unit.isBoss)
			isBossUnit = true;
		bool mercOrMajorLooted = false;
		// Objects of the player's faction hand out their mission loot directly and give no XP.
		if (ta && Zigfrak.playerTA && ta.faction == Zigfrak.playerTA.faction)
		{
			MissionLoot[] missionLoot = GetComponents<MissionLoot>();
			foreach (MissionLoot loot in missionLoot)
				loot.HandleLoot(Zigfrak.player, transform);
		}
		else if (ta && ta.hateList != null)
		{
			// Two passes over the hate list. The first totals hate for live attackers; the second
			// awards each player-side attacker a share. The keys are copied so the dictionary can
			// change during the loop without breaking enumeration.
			float youScore = 0;
			float totalScore = 0;
			TargetInfo thisTI = new TargetInfo();
			float myLevel = 0;
			float myRatio = 0;
			List<Transform> hateKeys = new List<Transform>(ta.hateList.Keys);
			foreach (Transform t in hateKeys)
			{
				if (!t || !t.gameObject.activeInHierarchy)
					continue;
				if (!ta.hateList.ContainsKey(t))
					continue;
				thisTI = ta.hateList[t];
				youScore = thisTI.hated;
				totalScore += youScore;
			}
			foreach (Transform t in hateKeys)
			{
				if (!ta.hateList.ContainsKey(t))
					continue;
				thisTI = ta.hateList[t];
				youScore = thisTI.hated;
				if (!t)
					continue;
				if (thisTI.kc && thisTI.td)
				{
					bool isCombatTarget = false;
					if (t == Zigfrak.player || Zigfrak.IsPlayerDelegate(t) || 
						(dealerTA != null && (dealerTA.transform == Zigfrak.player || 
						Zigfrak.IsPlayerDelegate(dealerTA.transform))))
						isCombatTarget = true;
					// Any kill involving the player or a delegate marks the unit as a boss here.
					// That enables emergency drops, inventory loot and wreck dispensers below.
					if (isCombatTarget)
						isBossUnit = true;
					// Ratio of this dealer's max health plus shield to the attacker's, clamped to
					// 0.5 to 2, so tougher victims give more XP.
					myLevel = (dealerTD.maxHealth + dealerTD.maxShield) * 1 / (((thisTI.td.maxShield + thisTI.td.maxHealth) * 1));
					myLevel = Mathf.Clamp(myLevel, 0.5f, 2f);
					// Attacker's share of total hate, times 2.5, clamped to 1: 300 of 1000 gives
					// 0.75, and any share of 40 % or more gives full credit.
					myRatio = Mathf.Clamp((youScore * 1) / (totalScore * 1) * 2.5f, 0, 1);
					// 40 plus 1.5 per level above 1: level 11 gives 55.
					float factionFactor = 40 + 1.5f * (thisTI.kc.GetMetric(Metric.Level) - 1);
					if (isCombatTarget && !isProjectile)
					{
						// Example: share 0.75, level ratio 1.2, factor 55 gives 49.5. That is
						// capped at 2 % of xpForLevel, cut to a tenth for mineables, and floored
						// to 49.
						factionXP = myRatio * myLevel * factionFactor;
						float levelCap = thisTI.kc.xpForLevel * 0.02f;
						if (factionXP > levelCap)
							factionXP = levelCap;
						if (mineable)
							factionXP *= 0.1f;
						CombatConsole.Write(name + destroyedText, game.red, transform);
						factionXP = Mathf.Floor(factionXP);
						// At the level cap the XP is converted to credits and the message reports
						// credits instead.
						if (factionXP == 0)
							StatusConsole.Write(name + destroyedText, game.green);
						else if (thisTI.kc.GetMetric(Metric.Level) >= KillCount.levelCap)
						{
							int extraCredits = KillCount.TradeCreditsForXP((int)factionXP);
							StatusConsole.Write(
								name + destroyedText + " (+" + string.Format(InventoryUI.numberFormat, extraCredits) + " Credits)", game.green);
						}
						else
							StatusConsole.Write(
								name + destroyedText + " (+" + string.Format(InventoryUI.numberFormat, factionXP) + " XP)", game.green);
						Zigfrak.Throw(ZigEvent.DestroyedTarget, t.gameObject, gameObject);
						int totalKills = thisTI.kc.AddKill((int)factionXP, isCombatTarget, name);
						// Getting a kill during last chance ends it as survived.
						if (thisTI.td.LastChance() && !thisTI.td.Exploded())
						{
							SubtitleConsole.Clear();
							SubtitleConsole.isAlert = true;
							SubtitleConsole.Write("Last Chance: Survived!", Zigfrak.game.green);
							thisTI.td.ClearLastChance();
						}
						// Named bonus drops: guaranteed once kills reach maxDrops, a coin flip
						// once they reach minDrops. Non-container items go straight to the
						// inventory and are recycled if AddItem fails.
						if (Item.minmaxDrops.ContainsKey(name))
						{
							Item minmax = Item.minmaxDrops[name];
							if (totalKills >= minmax.maxDrops || (totalKills >= minmax.minDrops && Random.value < 0.5f))
							{
								if (minmax.pickupContainer)
									Loot.Drop(minmax, transform.position);
								else
								{
									Item lootItem = Item.Spawn(minmax.name);
									if (!Zigfrak.playerInventory.AddItem(lootItem))
										lootItem.Recycle();
								}
							}
						}
					}
				}
			}
		}
		if (isBossUnit && !mercOrMajorLooted)
		{
			MissionLoot[] missionLoot = GetComponents<MissionLoot>();
			foreach (MissionLoot loot in missionLoot)
				loot.HandleLoot(Zigfrak.player, transform);
			mercOrMajorLooted = true;
		}
		Quaternion thisRot = myTransform.rotation;
		Vector3 thisPos = myTransform.position;
		// Projectiles dying off screen, or behind a perspective camera, skip their explosion
		// visuals and are pooled at once.
		if (Camera.main && isProjectile)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(thisPos);
			bool wasVisible = true;
			if (screenPos.x < 0 || screenPos.x >= Screen.width)
				wasVisible = false;
			else if (screenPos.y < 0 || screenPos.y >= Screen.height)
				wasVisible = false;
			else if (!Zigfrak.game.mainCamera.orthographic && screenPos.z < 1)
				wasVisible = false;
			if (!wasVisible)
			{
				GoAway();
				return;
			}
		}
		// instantiate explosion
		if (explosionPrefab)
		{
			Transform boom = Recycler.Activate(explosionPrefab, thisPos, thisRot);
			boom.name = explosionPrefab.name;
			if (Gunner.fingers)
				boom.parent = Gunner.fingers;
			if (game.cameraController && game.cameraController.GetTarget() == transform)
				game.cameraController.SetTarget(boom);
			// Explosion objects are pooled after 12.5 seconds, or 3 for projectiles.
			float boomDeactivateDelay = 12.5f;
			if (isProjectile)
				boomDeactivateDelay = 3f;
			Recycler.Deactivate(boom.gameObject, boomDeactivateDelay);
		}
		// instantiate fingers
		if (fingerPrefabs != null && numFingers > 0 && fingerPrefabs.Length > 0)
		{
			// Debris count: mineables get 0.5 to 1.5 times numFingers; a single finger appears 25
			// % of the time; others get up to half. The loop runs while i is below a fractional
			// count, so 3.6 spawns 4.
			float maxFingers = 0f;
			if (mineable)
			{
				maxFingers = numFingers * 0.5f;
				maxFingers += numFingers * Random.value;
			}
			else if (numFingers == 1)
				maxFingers = (Random.value <= 0.75f) ? 0 : 1;
			else
				maxFingers = numFingers * 0.5f * Random.value;
			for (int i = 0; i < maxFingers; i++)
			{
				rndPickupVector = thisPos + Random.insideUnitSphere * lootSphereDistance;
				Quaternion aim = Quaternion.LookRotation(rndPickupVector - thisPos);
				// Random.value can return exactly 1, and the modulo keeps the index inside the
				// array in that case.
				Transform prefab = fingerPrefabs[((int)((Random.value * fingerPrefabs.Length) % fingerPrefabs.Length))];
				Transform finger = null;
				Item itemPrefab = prefab.GetComponent<Item>();
				// Ammo debris may be swapped for ammo the player is short of.
				if (itemPrefab && itemPrefab.type == ItemType.Ammo)
					itemPrefab = ReplacementAmmoDrop(itemPrefab);
				// Item prefabs drop as loot pickups unless missionLootOnly. Interactable debris
				// stays 300 seconds; plain debris lasts 5 to 10.
				if (itemPrefab && !missionLootOnly)
					finger = Loot.Drop(itemPrefab, thisPos);
				else if (prefab.GetComponent<Interactable>())
				{
					finger = Recycler.Activate(prefab, rndPickupVector, aim);
					Recycler.Deactivate(finger.gameObject, 300);
					finger.localScale = prefab.localScale;
				}
				else
				{
					finger = Recycler.Activate(prefab, rndPickupVector, aim);
					Recycler.Deactivate(finger.gameObject, 5 + (Random.value * 5));
					finger.localScale = prefab.localScale;
				}
				if (finger != null)
					finger.parent = Gunner.fingers;
			}
		}
		Item slotItem = null;
		Inventory undockInv = null;
		Pickup exemptPickup = null;
		if (unit)
			undockInv = unit.inventory;
		// unequip, then drop, inv items
		if (!isProjectile)
		{
			if (isBossUnit && !missionLootOnly)
			{
				// emergency health
				Item emergencyItem = null;
				Transform emergencyFinger = null;
				// Each emergency roll advances its shared 30-second cooldown even when nothing
				// drops. Dropped emergency pickups vanish after 60 seconds.
				if (Time.time > nextEmergencyHealth)
				{
					emergencyItem = EmergencyHealthDrop();
					if (emergencyItem != null)
					{
						emergencyFinger = Loot.Drop(emergencyItem, thisPos);
						if (emergencyFinger != null)
							Recycler.Deactivate(emergencyFinger.gameObject, 60f);
					}
					nextEmergencyHealth = Time.time + 30f;
				}
				// emergency ammo
				if (Time.time > nextEmergencyAmmo)
				{
					emergencyItem = EmergencyAmmoDrop();
					if (emergencyItem != null)
					{
						emergencyFinger = Loot.Drop(emergencyItem, thisPos);
						if (emergencyFinger != null)
							Recycler.Deactivate(emergencyFinger.gameObject, 60f);
					}
					nextEmergencyAmmo = Time.time + 30f;
				}
				// loot table
				if (unit && unit.lazyLootTables != null)
				{
					foreach (var t in unit.lazyLootTables)
						t.HandleLoot(transform.position);
				}
				gameObject.SetActive(true);
				if (specialPrefabLoot)
					exemptPickup = GetComponent<Pickup>();
				int maxTier = Loot.MaxLevel();
				// Equipped items are unequipped, then every slot is dropped except empty slots,
				// items named like this unit, the pickup's own item, or items Loot.Filter rejects
				// at the current tier. Dropped slots are nulled, so the wreck dispenser below
				// skips them.
				if (undockInv && TargetAcquire.pickups.Count < maxPickups)
				{
					undockInv.UnequipAllItems();
					for (int i = 0; i < undockInv.slots.Count; i++)
					{
						slotItem = undockInv.slots[i];
						if (slotItem == null)
							continue;
						if (slotItem.name == name)
							continue;
						if (exemptPickup && exemptPickup.item == slotItem)
							continue;
						slotItem = Loot.Filter(slotItem, maxTier, true, false);
						if (slotItem == null)
							continue;
						Loot.Drop(slotItem, thisPos);
						undockInv.slots[i] = null;
					}
				}
			}
		}
		// instantiate loot box
		if (lootBoxPrefab)
		{
			rndPickupVector = thisPos + Random.insideUnitSphere * lootSphereDistance;
			Transform lootbox = Recycler.Activate(lootBoxPrefab, rndPickupVector, Quaternion.LookRotation(Random.insideUnitSphere));
			if (lootbox != null)
				lootbox.parent = Gunner.fingers;
		}
		// explosion force
		float range = explosionRange;
		float force = explosionForce;
		Collider[] colliders = Physics.OverlapSphere (thisPos, range, game.mainCamera.cullingMask);
		for ( int i = 0; i < colliders.Length; i++ ) 
		{
			if (!colliders[i])
				continue;
			if (!colliders[i].GetComponent<Rigidbody>())
				continue;
			if (myRigidbody && colliders[i].transform == myRigidbody.transform)
				continue;
			Vector3 finalDirection = colliders[i].transform.position - thisPos;
			finalDirection.Normalize();
			colliders[i].GetComponent<Rigidbody>().AddForce(finalDirection * force);
		}
		if (wreckPrefab)
		{
			Transform thisTrans = null;
			// With the Cultist tier-4 skill, small boss-unit kills leave a ghoulInteract instead
			// of the normal wreck.
			if (isBossUnit && unit && unit.type == UnitType.Small && 
				Zigfrak.playerUnit.HasSkill(
					Skills.GetSkill(SkillType.Cultist, SkillSlot.Tier4)
				)
			)
			{
				thisTrans = (Transform)Instantiate(
					Zigfrak.game.ghoulInteract, thisPos, thisRot);
			}
			else
			{
				thisTrans = (Transform)Instantiate(wreckPrefab, thisPos, thisRot);
				Interactable thisWreckInteract = 
					thisTrans.GetComponent<Interactable>();
				// Slots still holding items become the wreck's dispenser contents and are parented
				// to it. An empty list leaves the wreck used and non-interactable. Existing
				// dispenser items are kept.
				if (undockInv && isBossUnit && !missionLootOnly)
				{
					if (thisWreckInteract)
					{
						if (thisWreckInteract.dispenserItems == null ||
							thisWreckInteract.dispenserItems.Length == 0)
						{
							// add items for dispenser
							List<Item> dispenserItems = new List<Item>();
							for (int i = 0; i < undockInv.slots.Count; i++)
							{
								slotItem = undockInv.slots[i];
								if (slotItem == null)
									continue;
								if (slotItem.name == name)
									continue;
								if (exemptPickup && exemptPickup.item == slotItem)
									continue;
								slotItem = Loot.Filter(slotItem, true, false);
								if (slotItem == null)
									continue;
								dispenserItems.Add(slotItem);
								slotItem.transform.parent = thisWreckInteract.transform;
							}
							if (dispenserItems.Count == 0)
							{
								thisWreckInteract.wasUsed = true;
								thisWreckInteract.isInteractable = false;
							}
							else
							{
								thisWreckInteract.wasUsed = false;
								thisWreckInteract.isInteractable = true;
								thisWreckInteract.dispenserItems = dispenserItems.ToArray();
							}
						}
					}
				}
				else if (thisWreckInteract && !thisWreckInteract.showNameOnWreck)
				{
					thisWreckInteract.wasUsed = true;
					thisWreckInteract.isInteractable = false;
				}
			}
			if (changeWreckName)
				thisTrans.name = "Wrecked " + name;
			else
				thisTrans.name = wreckPrefab.name;
			if (Zigfrak.IsPlayerDelegate(transform))
				game.cameraController.SetTarget(thisTrans);
			thisTrans.transform.parent = Gunner.fingers;
			// Scale, mesh, colliders, mass and velocity are copied so the wreck matches the ship
			// and keeps drifting.
			thisTrans.transform.localScale = myTransform.localScale;
			MeshFilter thisMesh = myTransform.GetComponent<MeshFilter>();
			MeshFilter newMesh = thisTrans.GetComponent<MeshFilter>();
			if (thisMesh && newMesh)
				newMesh.mesh = thisMesh.sharedMesh;
			MeshCollider mc = thisTrans.GetComponent<MeshCollider>();
			if (thisMesh && mc)
				mc.sharedMesh = thisMesh.sharedMesh;
			BoxCollider bc = thisTrans.GetComponent<BoxCollider>();
			if (bc)
			{
				BoxCollider ybc = myTransform.GetComponent<BoxCollider>();
				if (ybc)
				{
					bc.center = ybc.center;
					bc.size = ybc.size;
				}
			}
			if (thisTrans.GetComponent<Rigidbody>() && myRigidbody)
			{
				thisTrans.GetComponent<Rigidbody>().mass = myRigidbody.mass;
				thisTrans.GetComponent<Rigidbody>().velocity = myRigidbody.velocity;
			}
			if (Gunner.fingers)
				thisTrans.parent = Gunner.fingers;
			if (wreckTTL > 0)
			{
				// The deactivation timer records the prefab's name.
				DeactivationTimer dTimer = Recycler.Deactivate(thisTrans.gameObject, wreckTTL);
				dTimer.originalName = wreckPrefab.name;
			}
		}
		GoAway();
	}
	
	/// <summary>
	/// Physical impacts hurt only non-projectile objects. Relative speeds up to 12500 are ignored.
	/// The excess over 12500 is scaled against 62500 and clamped to 0 to 1. Example: speed 43750
	/// gives (43750 - 12500) / 62500 = 0.5, which picks the mid-size effect for the player.
	/// </summary>
	public virtual void OnCollisionEnter(Collision collision)
	{
		if (isProjectile || explodeOnImpact)
			return;
		if (!myTransform)
			return;
		if (collision.transform == dealer)
			return;
		// don't collide on pickup collision
		if (collision.transform.GetComponent<Pickup>() != null)
			return;
		// player must throw themself into a massive fit of force before physical collisions have effect
		float playerResist = 12500f;
		float force = collision.relativeVelocity.magnitude;
		if (force < playerResist)
			return;
		force -= playerResist;
		float forceRatio = Mathf.Clamp01(force / 62500f);
		Transform thisBoom = null;
		ContactPoint contact = collision.contacts[0];	// breaks if no contact
		if (myTransform == Zigfrak.player)
		{
			if (forceRatio > 0.667f)
			{
				thisBoom = Recycler.Activate(Zigfrak.game.largeCollisionPrefab, contact.point, Quaternion.identity);
				CombatConsole.Write("Collision!", Zigfrak.game.red, myTransform, criticalHitStyle);
			}
			else if (forceRatio > 0.333f)
			{
				thisBoom = Recycler.Activate(Zigfrak.game.midCollisionPrefab, contact.point, Quaternion.identity);
				CombatConsole.Write("Collision", Zigfrak.game.orange, myTransform, hitStyle);
			}
			else
			{
				thisBoom = Recycler.Activate(Zigfrak.game.smallCollisionPrefab, contact.point, Quaternion.identity);
				CombatConsole.Write("Collision", Zigfrak.game.yellow, myTransform, lesserHitStyle);
			}
			Recycler.Deactivate(thisBoom.gameObject, 2.25f);
		}
		// Damage fraction: 0.25 by default, 0.05 against a non-hated faction. With the Specialist
		// tier-2 skill, facing alignment above 0.25 is added. The total is times the other body's
		// collision modifier.
		CombatUnit cu = collision.transform.GetComponent<CombatUnit>();
		float ratio;
		if (cu == null || unit == null)
			ratio = 0.25f;
		else
		{
			if (cu.ta.ReputationForFaction(unit.ta.faction) != Reputation.Hated)
				ratio = 0.05f;
			else if (cu.HasSkillSlot(SkillType.Specialist, SkillSlot.Tier2_1))
			{
				ratio = 0.25f;
				float directionalRatio = Vector3.Dot(cu.transform.forward, this.transform.forward);
				if (directionalRatio > 0.25f)
				{
					ratio += directionalRatio;
					if (unit == Zigfrak.playerUnit || cu == Zigfrak.playerUnit)
						CombatConsole.Write("Spank!", Zigfrak.game.orange, cu.transform, hitStyle);
				}
			}
			else
				ratio = 0.25f;
			ratio *= cu.td.CollisionDamageModifier();
		}
		// Damage is a share of this object's own total pool: 10000 total times 0.25 times 0.5
		// gives 1250. The other body is the source, so it needs a TakeDamage component or nothing
		// is applied.
		float hit = (maxHealth + maxShield) * ratio * forceRatio;
		bool didDie = TakeDamageFromSource((int)hit, collision.transform, DamageScope.HealthAndShield);
		if (didDie && cu != null)
			Zigfrak.Throw(ZigEvent.KilledByCollision, cu.gameObject, gameObject);
		else
		{
			// Survivors get an impulse opposite the relative velocity.
			if (!GetComponent<Rigidbody>().isKinematic)
				GetComponent<Rigidbody>().AddForce(collision.relativeVelocity * -1, ForceMode.Impulse);
		}
	}
	
	/// <summary>
	/// Only projectiles and explode-on-impact objects react to triggers.
	/// </summary>
	public virtual void OnTriggerEnter(Collider thisCollider)
	{
		if (!isProjectile && !explodeOnImpact)
			return;
		HandleCollision(thisCollider);
	}
	
	/// <summary>
	/// Applies this projectile's or mine's damage to a struck hostile target. Hits are ignored with
	/// no TargetAcquire, when untargetable, against a faction the dealer does not hate, or against
	/// an object sharing the dealer.
	/// </summary>
	public virtual void HandleCollision(Collider thisCollider)
	{
		if (!isProjectile && !explodeOnImpact && !specialPrefabLoot)
			return;
		if (!myTransform)
			return;
		if (thisCollider.transform == dealer)
			return;
		TargetAcquire t = thisCollider.GetComponent<TargetAcquire>();
		if (!t)
			return;
		TakeDamage td = t.GetTakeDamage();
		if (!t.targetable)
			return;
		if (t && dealerTA != null && dealerTA.ReputationForFaction(t.faction) != Reputation.Hated)
			return;
		float colDamage = (!explodeOnImpact) ? damageValue : explosionDamage;
		if (td != null)
		{
			if (td.dealer == dealer)
				return;
			// Impact objects deal no tracked damage of their own, so a flat hate of 1 is added:
			// the dealer hates the struck target, and a struck mine's side hates this dealer.
			if (explodeOnImpact || specialPrefabLoot)
				AddHateFromSource(dealerTA, t, td.dealerTD, td.dealer, 1);
			if (td.explodeOnImpact || td.specialPrefabLoot)
				AddHateFromSource(t, dealerTA, dealerTD, dealer, 1);
			int previousHealth = (int)td.health;
			td.TakeDamageFromSource((int)colDamage, myTransform, DamageScope.HealthAndShield);
			// Shooting down a hostile projectile gives the player 0.125 % of xpForLevel: 80000
			// gives 100 XP. At the level cap it is paid in credits.
			if (previousHealth > 0 && td.health <= 0 && td.isProjectile && 
				dealerTA == Zigfrak.playerTA)
			{
				// add experience points for projectile kills
				int xp = (int)(Zigfrak.playerKC.xpForLevel * 0.00125f);
				if (xp > 0)
				{
					KillCount.squelchConsole = true;
					Zigfrak.playerKC.AddMetric(Metric.Experience, xp);
					if (Zigfrak.playerKC.GetMetric(Metric.Level) >= KillCount.levelCap)
					{
						int extraCredits = KillCount.TradeCreditsForXP(xp);
						StatusConsole.Write(td.name + interceptedText + " (+" + 
							string.Format(InventoryUI.numberFormat, extraCredits) + 
							" Credits)", game.green);
					}
					else	
						StatusConsole.Write(td.name + interceptedText + " (+" + 
							string.Format(InventoryUI.numberFormat, xp) + 
							" XP)", game.green);
				}
				else
					StatusConsole.Write(td.name + interceptedText, game.green);
				// drop last chance if it's being used
				if (td.canClearLastChance && dealerTD.LastChance() && 
					!dealerTD.Exploded())
				{
					SubtitleConsole.Clear();
					SubtitleConsole.isAlert = true;
					SubtitleConsole.Write("Last Chance: Survived!",
						Zigfrak.game.green);
					dealerTD.ClearLastChance();
				}
			}
			// Mines are zeroed and explode on their next poll; special loot survives; projectiles
			// explode now.
			if (explodeOnImpact)
				health = 0;
			else
			{
				if (specialPrefabLoot)
					return;
				Explode();
			}
		}
	}
	
	/// <summary>
	/// Picks an emergency pickup for the player in priority order, each with a 75 % roll. Health
	/// below half, shield below a quarter, or armor below half durability each qualify. An
	/// overshield needs a second 75 % roll, so about 56 %.
	/// </summary>
	public static Item EmergencyHealthDrop()
	{
		if (!Zigfrak.playerDelegate) return null;
		if (Zigfrak.playerDelegate.td.health < 
			Zigfrak.playerDelegate.td.maxHealth * 0.5f && 
			Random.value < 0.75f)
			return Zigfrak.game.healthPack;
		if (Zigfrak.playerDelegate.td.shield < 
			Zigfrak.playerDelegate.td.maxShield * 0.25f && 
			Random.value < 0.75f)
			return Zigfrak.game.shieldPack;
		if (Zigfrak.playerDelegate && Zigfrak.playerDelegate.armorPort &&
			Zigfrak.playerDelegate.armorPort.item)
		{
			Item thisArmor = Zigfrak.playerDelegate.armorPort.item;
			if (thisArmor.durability < thisArmor.maxDurability * 0.5f && 
				Random.value < 0.75f)
			{
				if (thisArmor.type == ItemType.Armor)
					return Zigfrak.game.armorPack;
				else if (thisArmor.type == ItemType.Overshield &&
						Random.value < 0.75f)
					return Zigfrak.game.overshieldPack;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Fails 25 % of the time. Otherwise it returns ammo for a random distinct ammo type, among
	/// equipped weapons whose stock is at or below a quarter of its limit, or null when none is
	/// low.
	/// </summary>
	public static Item EmergencyAmmoDrop()
	{
		if (Random.value > 0.75f)
			return null;
		Item thisItem = null;
		if (Zigfrak.playerInventory)
		{
			Dictionary<AmmoType, bool> ammoDict = new Dictionary<AmmoType, bool>();
			foreach (WeaponPort thisPort in Zigfrak.playerInventory.weaponPorts)
			{
				if (thisPort.item == null)
					continue;
				AmmoType thisAmmoType = thisPort.item.ammoType;
				if (ammoDict.ContainsKey(thisAmmoType)) 
					continue;
				int thisAmmo = Inventory.AmmoCount(thisAmmoType);
				int thisAmmoLimit = Inventory.AmmoLimit(thisAmmoType);
				if (thisAmmo > thisAmmoLimit * 0.25f) 
					continue;
				ammoDict[thisAmmoType] = true;
			}
			List<AmmoType> ammoList = new List<AmmoType>(ammoDict.Keys);
			if (ammoList.Count > 0)
				thisItem = Item.ItemForAmmoType(ammoList[Random.Range(0, ammoList.Count)]);
			ammoList.Clear();
			ammoList = null;
			ammoDict.Clear();
			ammoDict = null;
		}
		return thisItem;
	}
	
	/// <summary>
	/// Keeps the original 10 % of the time. Otherwise it returns the first non-full ammo type that
	/// is empty or below 12.5 %, which each type skips on a 10 % roll. Failing that, a random
	/// non-full type; if all are full, the original.
	/// </summary>
	public static Item ReplacementAmmoDrop(Item item)
	{
		if (Random.value < 0.1f)
			return item;
		if (Zigfrak.playerInventory && item.type == ItemType.Ammo)
		{
			Dictionary<AmmoType, bool> ammoDict = new Dictionary<AmmoType, bool>();
			foreach (WeaponPort thisPort in Zigfrak.playerInventory.weaponPorts)
			{
				if (thisPort.item == null)
					continue;
				AmmoType thisAmmoType = thisPort.item.ammoType;
				if (ammoDict.ContainsKey(thisAmmoType)) 
					continue;
				int thisAmmo = Inventory.AmmoCount(thisAmmoType);
				int thisAmmoLimit = Inventory.AmmoLimit(thisAmmoType);
				if (thisAmmo == thisAmmoLimit) 
					continue;
				ammoDict[thisAmmoType] = true;
				if (Random.value < 0.1f)
					continue;
				if (thisAmmo == 0 || thisAmmo < thisAmmoLimit * 0.125f)
				{
					ammoDict.Clear();
					ammoDict = null;
					return Item.ItemForAmmoType(thisAmmoType);
				}
			}
			List<AmmoType> ammoList = new List<AmmoType>(ammoDict.Keys);
			if (ammoList.Count > 0)
				item = Item.ItemForAmmoType(ammoList[Random.Range(0, ammoList.Count)]);
			ammoList.Clear();
			ammoList = null;
			ammoDict.Clear();
			ammoDict = null;
		}
		return item;
	}
	
	/// <summary>
	/// Within bossTimer seconds of enable, and while above 25 % of its total pool, a boss cannot
	/// fall below a floor shrinking from full to zero along a smoothstep curve. Example: total
	/// 10000, timer 60, 30 s elapsed, floor 5000. At 6000 a hit of 3000 is cut to 1000.
	/// </summary>
	public virtual int CapBossDamage (int damage)
	{
		if (bossTimer == 0)
			return damage;
		float healthValue = maxHealth + maxShield;
		float previousHealth = health + shield;
		if (previousHealth <= healthValue * 0.25f)
			return damage;
		float elapsedTime = Time.time - startTime;
		if (elapsedTime > bossTimer)
			return damage;
		float incinerate = Mathf.SmoothStep(0, 1, 1f - (elapsedTime / bossTimer));
		int maxBossDamage = (int)(healthValue * incinerate);
		int linearDamage = (int)(previousHealth - damage);
		if (linearDamage >= maxBossDamage)
			return damage;
		int cappedDamage = maxBossDamage - linearDamage;
		int finalDamage = damage - cappedDamage;
		return finalDamage;
	}
	
	/// <summary>
	/// Main damage path; returns true only when this hit made the object explode. Scales by
	/// difficulty and level, rolls variance and crits, applies modifiers and type effects, caps
	/// boss damage and resolves the scope. It then records hate, shows numbers, may disable, debuff
	/// or trigger avoidance, and explodes non-projectiles at zero health.
	/// </summary>
	public virtual bool TakeDamageFromSource (int damage, Transform source, DamageScope scope)
	{
		if (exploded || !gameObject.activeInHierarchy)
			return false;
		
		if (!source || !source.gameObject.activeInHierarchy)
			return false;
		
		if (!Zigfrak.player)
			return false;
		
		float playerLevel = Zigfrak.playerKC.GetMetric(Metric.Level);
		const float levelAdjustmentCap = 10f;
		
		// Difficulty 0 halves damage to the player and doubles it to others; difficulty 2 reverses
		// that (x2 to the player, x0.75 to others). Below level 10 the player takes x0.05 to x1
		// (level 4 gives 0.43) and others take x2 to x1 (level 4 gives 1.6).
		if (transform == Zigfrak.player)
		{
			switch (Options.difficulty)
			{
				case 0:
					damage = (int)(damage * .5);
					break;
				case 2:
					damage = (int)(damage * 2);
					break;
			}
			
			if (playerLevel < levelAdjustmentCap)
				damage = (int)(damage * Mathf.Lerp(0.05f, 1, playerLevel / levelAdjustmentCap));
		}
		else
		{
			switch (Options.difficulty)
			{
				case 0:
					damage = (int)(damage * 2);
					break;
				case 2:
					damage = (int)(damage * 0.75);
					break;
			}
			
			if (playerLevel < levelAdjustmentCap)
				damage = (int)(damage * Mathf.Lerp(2.0f, 1, playerLevel / levelAdjustmentCap));
		}
		
		bool isDead = false;
		bool isCrit = false;
		TakeDamage sourceTD = source.GetComponent<TakeDamage>();
		if (!sourceTD)
			return false;
		
		// Objects sharing a dealer never damage each other.
		if (sourceTD.dealer == dealer)
			return false;
		Transform itemDealer = source;
		if (sourceTD.dealer)
			itemDealer = sourceTD.dealer;
		lastDealer = itemDealer;
		if (!lastDealer)
			return false;
		// if we're the dealer, we don't want to take damage from ourselves
		if (lastDealer == transform)
			return false;
		
		bool hasAntagonist = false;
		
		// Combat text is shown only when the player or a delegate is involved on either side.
		if (dealer == Zigfrak.player || itemDealer == Zigfrak.player ||
			Zigfrak.IsPlayerDelegate(dealer) || Zigfrak.IsPlayerDelegate(itemDealer))
			hasAntagonist = true;

		// Checked after scaling, so hits truncated below 1 do nothing.
		if (damage < 1)
			return false;
		
		// Random spread of 75 % to 125 %: 100 becomes 75 to 125.
		float finalDamage = damage * .75f;
		finalDamage += damage * Random.value * .5f;
		// Projectile and mine receivers never take crits. With no crit-damage modifiers recorded,
		// CritDamageModifier returns 1, so the crit multiplier is 2.5.
		if (!isProjectile && !explodeOnImpact && 
			Random.value < sourceTD.CritChance(sourceTD.damageType))
		{
			finalDamage *= 1.5f + sourceTD.CritDamageModifier(sourceTD.damageType);
			isCrit = true;
			if (hasAntagonist && Camera.main)
				CombatConsole.Write(criticalHitText, Zigfrak.game.red, myTransform, criticalHitStyle);
			// Find the Specialists
			if (sourceTD != null && sourceTD.dealerTD != null)
			{
				CombatUnit specialUnit = sourceTD.dealerTD.GetCombatUnit();
				if (specialUnit != null && specialUnit.HasSkillSlot(SkillType.Specialist, SkillSlot.Tier2_1))
				{
					// Specialist back-hits add the facing alignment as a fraction: alignment 0.6
					// turns 200 into 320.
					float critDamageBonus = Vector3.Dot(source.forward, myTransform.forward);
					if (critDamageBonus > 0.25f)
					{
						finalDamage += (finalDamage * critDamageBonus);
						if (hasAntagonist)
							CombatConsole.Write("Spank!", Zigfrak.game.orange, myTransform, hitStyle);
					}
				}
			}
		}
		KillCount damageKillCount = null;
		if (sourceTD.dealerTD)
			damageKillCount = sourceTD.dealerTD.GetKillCount();
		KillCount targetKillCount = null;
		if (dealerTD)
			targetKillCount = dealerTD.GetKillCount();
		// Attacker and receiver levels go through ReceivedDamage; missing KillCounts count as the
		// player's level.
		float playerLevelTarget = (Zigfrak.playerKC == null) ? 1 : Zigfrak.playerKC.GetMetric(Metric.Level);
		float damageLevel = (damageKillCount == null) ? playerLevelTarget : damageKillCount.GetMetric(Metric.Level);
		float targetLevel = (targetKillCount == null) ? playerLevelTarget : targetKillCount.GetMetric(Metric.Level);
		finalDamage = ReceivedDamage(finalDamage, damageLevel, targetLevel);
		// Any single hit on the player delegate is held between 1 and a quarter of maxHealth.
		if (Zigfrak.IsPlayerDelegate(transform))
			finalDamage = Mathf.Clamp(finalDamage, 1, maxHealth * 0.25f);
		if (damageKillCount && damageKillCount == Zigfrak.playerKC)
		{
			damageKillCount.AddMetric(Metric.Hits, 1);
			int hitScore = isCrit ? 25 : 5;
			damageKillCount.AddScore(hitScore);
		}
		// An idle owner that is not of Friendly target type turns on the attacker.
		if (dealerTA && !dealerTA.target && dealerTA.targetType != TargetType.Friendly)
			dealerTA.SetTarget(itemDealer);
		
		TakeDamage losingDamage = sourceTD;
		
		float origHealth = health;
		float origShield = shield;
		
		DamageType thisType = losingDamage.damageType;
		int additionalDamage = 0;
		if (sourceTD != null)
		{
			// Scope remapping and the damage multiplier both come from the source, which forwards
			// to its dealer's modifiers.
			scope = ScopeModifier(scope);
			float modifier = sourceTD.DamageModifier(thisType);
			finalDamage *= modifier;
		}
		DamageType reactiveType = thisType;
		// Strange damage picks one of the four reactive effects with equal odds, while modifiers
		// and colours still use Strange.
		if (thisType == DamageType.Strange)
		{
			float strangeRoll = Random.value;
			if (strangeRoll < 0.25f)
				reactiveType = DamageType.Nuclear;
			else if (strangeRoll < 0.5f)
				reactiveType = DamageType.Electro;
			else if (strangeRoll < 0.75f)
				reactiveType = DamageType.Thermal;
			else
				reactiveType = DamageType.Kinetic;
		}
		
		switch (reactiveType)
		{
			// Kinetic bonus: 10 % of the damage times relative speed times source mass over 1000.
			// Example: 100 damage, speed 500, mass 20 gives impact 10, bonus 100, total 200.
			case DamageType.Kinetic:
				// projectile
				Vector3 normalVelocity = 
					source.GetComponent<Rigidbody>().velocity - 
					GetComponent<Rigidbody>().velocity;
				float impactMagnitude = normalVelocity.magnitude * 
					source.GetComponent<Rigidbody>().mass * 0.001f;
				additionalDamage = (int)(finalDamage * 0.1f * impactMagnitude);
				if (sourceTD != null)
					additionalDamage = (int)(additionalDamage * sourceTD.BonusDamageModifier(thisType));
				finalDamage += additionalDamage;
				break;
			case DamageType.Thermal:
				// thermite
				additionalDamage = (int)(finalDamage * 0.05f);
				if (sourceTD != null)
					additionalDamage = (int)(additionalDamage * sourceTD.BonusDamageModifier(thisType));
				if (additionalDamage > 0)
					TakeDamageLite(additionalDamage, scope, string.Empty, DamageColor(losingDamage.damageType));
				break;
			case DamageType.Electro:
				// electro
				additionalDamage = (int)(finalDamage * 0.125f);
				if (sourceTD != null)
					additionalDamage = (int)(additionalDamage * sourceTD.BonusDamageModifier(thisType));
				if (additionalDamage > 0)
					TakeDamageLite(additionalDamage, scope, string.Empty, DamageColor(losingDamage.damageType));
				break;
			case DamageType.Nuclear:
				// nuclear
				additionalDamage = (int)(finalDamage * 0.375f * Random.value);
				if (sourceTD != null)
					additionalDamage = (int)(additionalDamage * sourceTD.BonusDamageModifier(thisType));
				finalDamage = (finalDamage * .75f) + additionalDamage;
				break;
			default:
				break;
		}
		Item armorItem = null;
		if (unit && unit.armorPort && unit.armorPort.item)
			armorItem = unit.armorPort.item;
		finalDamage = CapBossDamage((int)finalDamage);
		// The value kept is what ResolveDamage reports, which armor may have reduced.
		finalDamage = ResolveDamage(scope, armorItem, (int)finalDamage, thisType);
		if (isCrit && unit != null && unit.transform == Zigfrak.player)
		{
			Item damagedItem = null;
			float damagePerc = finalDamage / (maxHealth + maxShield);
			// On crits against the player, each equipped shield, weapon and engine loses up to a
			// random share of this amount. 500 damage against a 10000 pool gives 5 %, or 12.5
			// durability. Items falling below 1 are destroyed and replaced from inventory where
			// possible.
			float shieldDura = Mathf.Clamp(damagePerc * baseDuraHit, 0, baseDuraHit);
			// damage shield and weapons
			if (unit.ShieldPort() && unit.ShieldPort().item && unit.ShieldPort().item.maxDurability != 0)
			{
				Item shieldItem = unit.ShieldPort().item;
				shieldItem.durability -= shieldDura * Random.value;
				if (shieldItem.durability < 1)
				{
					SubtitleConsole.Write("Your " + shieldItem.name + " was destroyed in combat!", Zigfrak.game.red);
					unit.inventory.Unequip(shieldItem);
					damagedItem = Zigfrak.playerInventory.FindReplacementForItem(shieldItem);
					if (damagedItem)
						Zigfrak.playerInventory.EquipInPort(damagedItem, unit.ShieldPort().transform);
					unit.inventory.RemoveItem(shieldItem);
					shieldItem.Recycle();
				}
			}
			if (unit.inventory.weaponPorts != null)
			{
				foreach (WeaponPort thisPort in unit.inventory.weaponPorts)
				{
					Item gunItem = thisPort.item;
					if (!gunItem)
						continue;
					if (gunItem.maxDurability == 0)
						continue;
					gunItem.durability -= shieldDura * Random.value;
					if (gunItem.durability < 1)
					{
						SubtitleConsole.Write("Your " + gunItem.name + " was destroyed in combat!", Zigfrak.game.red);
						unit.inventory.Unequip(gunItem);
						damagedItem = Zigfrak.playerInventory.FindReplacementForItem(gunItem);
						if (damagedItem)
							Zigfrak.playerInventory.EquipInPort(damagedItem, thisPort.transform);
						unit.inventory.RemoveItem(gunItem);
						gunItem.Recycle();
					}
				}
			}
			// damage engine
			Item gasItem = unit.inventory.engine.itemInstance;
			if (gasItem && gasItem.maxDurability != 0)
			{
				gasItem.durability -= shieldDura * Random.value;
				if (gasItem.durability < 1)
				{
					SubtitleConsole.Write("Your " + gasItem.name + " was destroyed in combat!", Zigfrak.game.red);
					unit.inventory.Unequip(gasItem);
					damagedItem = Zigfrak.playerInventory.FindReplacementForItem(gasItem);
					if (damagedItem)
						Zigfrak.playerInventory.EquipInPort(damagedItem, null);
					unit.inventory.RemoveItem(gasItem);
					gasItem.Recycle();
				}
			}
			if (Random.value < 0.25f)
			{
				if (Random.value < 0.5f)
					Zigfrak.Ring();
				Zigfrak.Bloom();
				Zigfrak.Shake(25, 100, 0.5f);
			}
		}
		if (Zigfrak.IsPlayerDelegate(transform) && health > 0)
			CompareHealthThreshold(origHealth, origShield);
		if (shield < 0)
			shield = 0;
		// Unkillable objects, and the sticky-weapons scenario player, never drop below 10 health.
		if (unkillable || transform == Zigfrak.player && Mission.scenario && Zigfrak.game.cameraController.stickyWeapons)
		{
			if (health < 10)
				health = 10;
		}
		else if (health < 0)
			health = 0;
		if (finalDamage > 0)
		{
			lastHit = Time.time;
			if (ta)
				ta.combatTimer = lastHit;
		}
		// Without a dealer behind the source, no hate, text or death handling follows. A zeroed
		// object then explodes on its next poll.
		TakeDamage sourceDealerTD = losingDamage.dealerTD;
		if (!sourceDealerTD)
			return false;
		TargetAcquire sourceTA = sourceDealerTD.ta;
		// add hate values
		if (ta && sourceTA)
			AddHateFromSource(ta, sourceTA, sourceDealerTD, itemDealer, (int)finalDamage);
		if (dealerTA && sourceTA && dealerTA != ta)
			AddHateFromSource(dealerTA, sourceTA, sourceDealerTD, itemDealer, (int)finalDamage);
		if (hasAntagonist && Camera.main)
		{
			Color damageColor = (DamageColor(losingDamage.damageType));
			if (isCrit)
				CombatConsole.Write((int)finalDamage, damageColor, transform, criticalHitStyle);
			else
				CombatConsole.Write((int)finalDamage, damageColor, transform, hitStyle);
		}
		// A hit flashes the shield tint toward yellow plus shieldColor, in proportion to remaining
		// shield.
		if (shield > 0 && shieldMat)
		{
			Color sc = Color.Lerp(Color.black, Color.yellow + shieldColor, shield / maxShield);
			shieldMat.SetColor(tintColorKey, sc);
		}
		// Below 35 % health, non-imposters not disabled in the last 15 seconds are disabled for 60
		// seconds (10 for the player delegate). A longer existing timer is kept.
		if (health / maxHealth < 0.35f && ta != null && !ta.isImposter && 
			!RecentlyDisabled())
			Disable(Mathf.Max(disabledTimer, (!Zigfrak.IsPlayerDelegate(transform)) ? 60f : 10f));
		
		// Crits may apply the source's debuff, rolled against its debuffChance, tagged with the
		// damage type and dealt amount.
		if (isCrit && losingDamage.debuff && !isProjectile && unit != null &&
			Random.value <= losingDamage.debuffChance)
		{
			Item instance = losingDamage.debuff.ApplyEffect(unit.inventory, losingDamage.debuff.timeToLive);
			if (instance != null)
			{
				instance.SetDamageType(thisType);
				instance.SetEffectInfo((int)finalDamage, sourceDealerTD, this);
				if (sourceDealerTD.dealerTD != null)
					Zigfrak.Throw(ZigEvent.EffectAppliedWithProjectile, instance.gameObject, sourceDealerTD.dealerTD.gameObject);
			}
			else
				Debug.LogError("BUG? " + losingDamage.debuff.name + " for unit " + unit.name + " could not be instantiated", transform);
		}
		// A crit makes an engaged, non-berserk autopilot start avoiding.
		if (isCrit && unit && unit.autopilot && !unit.autopilot.avoiding && unit.autopilot.engaged
			&& unit.autopilot.behavior != AutopilotBehavior.Berserk)
			unit.autopilot.avoiding = true;
		lastDamageType = thisType;
		if (isCrit && sourceDealerTD.dealerTD != null)
			Zigfrak.Throw(ZigEvent.Crit, gameObject, sourceDealerTD.dealerTD.gameObject);
		// Projectiles are not exploded here; their zero health is handled by _SlowUpdate.
		if (!isProjectile && health <= 0)
		{
			destroyedByDealer = itemDealer;
			destroyedByProjectile = source;
			Explode();
			isDead = true;
		}
		return isDead;
	}
	
	/// <summary>
	/// Armor absorbs a hit in place of health or shield and returns the reduced amount. Mitigation
	/// rolls between its base and 1, and applies twice on a resistance match. Durability loss is
	/// the hit's fraction of maxHealth (armor) or maxShield (overshield), times mitigation, times
	/// 0.25 for the player or 1.5 otherwise, times maxDurability.
	/// </summary>
	public virtual int LoseArmorDurability(Item armorItem, int amount, DamageType dtype)
	{
		if (unit == null || unit.armorPort == null || unit.armorPort.item == null)
			return amount;
		
		float armorRatio = 0.0f;
		ItemType itemType = armorItem.type;
		if (itemType == ItemType.Armor)
			armorRatio = amount / maxHealth;
		else if (itemType == ItemType.Overshield)
			armorRatio = amount / maxShield;
		
		Armor armorDetails = unit.armorPort.item.GetArmor();
		float randomizedMitigation = armorDetails.mitigation + Random.value * 
			(1f - armorDetails.mitigation);
		armorRatio *= randomizedMitigation;
		amount = (int)(amount * randomizedMitigation);
		
		if (dtype != DamageType.None && dtype == armorDetails.resistanceType)
		{
			armorRatio *= randomizedMitigation;
			amount = (int)(amount * randomizedMitigation);
			ResistNotify(dtype);
		}
		
		if (armorItem.owner == Zigfrak.player)
			armorRatio *= 0.25f;
		else
			armorRatio *= 1.5f;
		
		// Example: 1000 against 10000 health gives 0.1. Mitigation 0.8 makes it 0.08 and the
		// amount 800. For the player 0.02 of maxDurability 500 is 10.
		float finalAmount = armorItem.maxDurability * armorRatio;
		armorItem.durability -= finalAmount;
		
		if (armorItem.durability < 1)
		{
			// render depletion effect
			if (armorDetails.depletionEffect)
				armorDetails.ApplyEffect(armorDetails.depletionEffect);
			// for player (only), display message
			if (armorItem.owner == Zigfrak.player)
				SubtitleConsole.Write("Your " + armorItem.name + " was destroyed!");
			// effectively destroys item
			unit.inventory.Unequip(armorItem);
			unit.inventory.RemoveItem(armorItem);
			unit.ClearArmorPortItem();
			armorItem.Recycle();
		}
		return amount;
	}
	
	/// <summary>
	/// Without a Shield item the full amount comes off the shield. With one, it is times
	/// mitigation, twice on a resistance match: 1000 at 0.8 becomes 800, or 640. Shield may go
	/// negative here for the caller to carry over.
	/// </summary>
	public virtual void LoseShield (int amount, DamageType dtype)
	{
		if (!hasShield)
		{
			shield -= amount;
			return;
		}
		amount = (int)(amount * hasShield.mitigation);
		if (dtype != DamageType.None && dtype == hasShield.resistanceType)
		{
			amount = (int)(amount * hasShield.mitigation);
			ResistNotify(dtype);
		}
		int oldShield = (int)shield;
		shield -= amount;
		// render depletion effect
		if (oldShield > 0 && shield <= 0 && hasShield.depletionEffect && 
			Time.time > nextShieldDepletionEffect)
		{
			hasShield.ApplyEffect(hasShield.depletionEffect);
			nextShieldDepletionEffect = Time.time + 60f;
		}
	}
	
	/// <summary>
	/// Shows at most one "Resist!" every half second per object.
	/// </summary>
	public virtual void ResistNotify (DamageType dtype)
	{
		if (Time.time < nextResistNotify)
			return;
		nextResistNotify = Time.time + 0.5f;
		CombatConsole.Write("Resist!", DamageColor(dtype), transform, criticalHitStyle);
	}
	
	/// <summary>
	/// Adds hate to thisTA's entry for thisDealer, creating it with a warning to the player on
	/// first damage. Missing or projectile sources are rejected with an error. Friendly factions
	/// get nothing. Player-delegate damage counts four times, and zero damage counts as 250.
	/// </summary>
	public static void AddHateFromSource(TargetAcquire thisTA, TargetAcquire sourceTA, 
		TakeDamage sourceTD, Transform thisDealer, int finalDamage)
	{
		if (!sourceTD)
		{
			Debug.LogError("Bug: Tried to add hate without a source", thisTA.transform);
			return;
		}
		if (sourceTD.isProjectile)
		{
			Debug.LogError("Bug: Tried to add hate from a projectile (" + 
				sourceTD.name + ")", thisTA.transform);
			return;
		}
		if (Zigfrak.playerDelegate != null && sourceTD == Zigfrak.playerDelegate.td) 
			finalDamage = (int)(finalDamage * 4);
		// add hate value in target info
		if (thisTA && sourceTA && thisTA.ReputationForFaction(sourceTA.faction) != Reputation.Friendly)
		{
			TargetInfo ti = new TargetInfo();
			if (thisTA.hateList.ContainsKey(thisDealer))
				ti = thisTA.hateList[thisDealer];
			else
			{
				if (finalDamage != 0 && thisTA == Zigfrak.playerTA)
					StatusConsole.Write("Taking damage from " + thisDealer.name + "!", Zigfrak.game.orange);
				ti = new TargetInfo(thisDealer.gameObject, sourceTD, sourceTA, sourceTD.GetKillCount());
			}
			ti.time = Time.time;
			if (finalDamage == 0)
				ti.hated += 250;
			else
				ti.hated += finalDamage;
			thisTA.hateList[thisDealer] = ti;
		}
	}
	
	/// <summary>
	/// Secondary damage without a source, used for type effects and named causes. It rolls 75 % to
	/// 125 %, caps boss damage and resolves with no damage type. Damage of 1 truncates to 0 and is
	/// dropped. Negative damage heals, is refused during last chance, and is clamped to the maxima.
	/// </summary>
	public virtual void TakeDamageLite(int damage, DamageScope scope, string text, Color color)
	{
		if (exploded || !gameObject.activeInHierarchy)
			return;
		if (damage == 0)
			return;
		if (lastChance && damage < 0)
			return;
		
		float origHealth = health;
		float origShield = shield;
		
		int finalDamage = 0;
		finalDamage += (int)(damage * 0.75f);
		finalDamage += (int)(Random.value * damage * 0.5f);
		
		if (finalDamage == 0)
			return;
		Item armorItem = null;
		if (unit && unit.armorPort && unit.armorPort.item)
			armorItem = unit.armorPort.item;
		finalDamage = CapBossDamage((int)finalDamage);
		finalDamage = ResolveDamage(scope, armorItem, finalDamage, DamageType.None);
		if (unkillable || transform == Zigfrak.player && Mission.scenario && Zigfrak.game.cameraController.stickyWeapons)
		{
			if (health < 10)
				health = 10;
		}
		else if (health < 0)
			health = 0;
		else if (health > maxHealth) health = maxHealth;
		if (shield < 0)
			shield = 0;
		else if (shield > maxShield) shield = maxShield;
		if (Zigfrak.IsPlayerDelegate(transform) && health > 0)
			CompareHealthThreshold(origHealth, origShield);
		if (finalDamage > 0)
		{
			lastHit = Time.time;
			if (ta)
				ta.combatTimer = lastHit;
		}
		// Shown whenever a main camera exists, with no player-involvement check.
		if (Camera.main)
			CombatConsole.Write(finalDamage, color, transform, lesserHitStyle);
		if (!isProjectile && health <= 0 && finalDamage > 0)
		{
			// Kills here record the text as the cause for the player's death message.
			destroyedBy = text;
			Explode();
		}
	}
	
	/// <summary>
	/// Routes damage by scope and returns the amount applied. Health: armor absorbs it entirely or
	/// health drops. Shield: nothing happens once shield is zero; an overshield absorbs, else
	/// LoseShield. HealthIfShieldDown: applies only with shield at zero, otherwise shows
	/// "Ineffective" at most every 2.5 seconds.
	/// </summary>
	int ResolveDamage(DamageScope scope, Item armorItem, int finalDamage, DamageType dtype)
	{
		switch (scope)
		{
			case DamageScope.Health:
				if (logDamage)
					Debug.Log(name + " takes " + finalDamage + 
						" health damage");
				if (armorItem && armorItem.type == ItemType.Armor && finalDamage > 0)
					finalDamage = LoseArmorDurability(armorItem, finalDamage, dtype);
				else
					health -= finalDamage;
				break;
			case DamageScope.Shield:
				if (logDamage)
					Debug.Log(name + " takes " + finalDamage + 
						" shield damage");
				if (shield == 0 && finalDamage > 0)
					return finalDamage;
				if (armorItem && armorItem.type == ItemType.Overshield && finalDamage > 0)
					finalDamage = LoseArmorDurability(armorItem, finalDamage, dtype);
				else
					LoseShield(finalDamage, dtype);
				break;
			case DamageScope.HealthAndShield:
				if (logDamage)
					Debug.Log(name + " takes " + finalDamage + 
						" health+shield");
				// Shield first, then overflow below zero goes to health or armor: shield 300 hit
				// for 500 leaves health down 200 and shield 0. Negative damage lifting shield past
				// max moves the excess into health.
				if (armorItem && armorItem.type == ItemType.Overshield && finalDamage > 0)
					finalDamage = LoseArmorDurability(armorItem, finalDamage, dtype);
				else
					LoseShield(finalDamage, dtype);
				if (shield <= 0)
				{
					if (armorItem && armorItem.type == ItemType.Armor && finalDamage > 0)
						finalDamage = LoseArmorDurability(armorItem, (int)(shield * -1), dtype);
					else
						health += shield;
					shield = 0;
				}
				else if (shield > maxShield)
				{
					health += shield - maxShield;
					shield = maxShield;
				}
				break;
			case DamageScope.HealthIfShieldDown:
				if (shield <= 0)
				{
					if (logDamage)
						Debug.Log(name + " takes " + finalDamage + 
							" health damage (shields down)");
					if(armorItem && armorItem.type == ItemType.Armor && finalDamage > 0)
					{
						finalDamage = LoseArmorDurability(armorItem, finalDamage, dtype);
					}
					else
						health -= finalDamage;
				}
				else if (Time.time > nextIneffectiveWarningTime)
				{
					nextIneffectiveWarningTime = Time.time + 2.5f;
					CombatConsole.Write("Ineffective", DamageColor(dtype), transform, criticalHitStyle);
				}
				break;
			default:
				break;
		}
		return finalDamage;
	}
	
	/// <summary>
	/// For the player delegate, prints at most one status line per 7.5 seconds. It picks the first
	/// that applies: health crossing 50 %, shield crossing 33.3 %, shield reaching zero, or full
	/// restoration. The cooldown starts even when none applies.
	/// </summary>
	public virtual void CompareHealthThreshold(float origHealth, float origShield)
	{
		if (Time.time < nextWarningTime)
			return;
		nextWarningTime = Time.time + 7.5f;
		float healthThreshold = maxHealth * 0.5f;
		float shieldThreshold = maxShield * 0.333f;
		if (origHealth > healthThreshold && health <= healthThreshold)
		{
			StatusConsole.isAlert = true;
			StatusConsole.Write("Hull failure imminent", Zigfrak.game.yellow);
		}
		else if (origShield > shieldThreshold && shield <= shieldThreshold)
		{
			StatusConsole.isAlert = true;
			StatusConsole.Write("Shield failure imminent", Zigfrak.game.yellow);
		}
		else if (origShield > 0 && shield == 0)
		{
			StatusConsole.isAlert = true;
			StatusConsole.Write("Shields have failed", Zigfrak.game.yellow);
		}
		// alert restoration
		else if (origHealth < maxHealth && health == maxHealth)
			StatusConsole.Write("Hull integrity fully restored", Zigfrak.game.green);
		else if (origShield < maxShield && shield == maxShield)
			StatusConsole.Write("Shields fully restored", Zigfrak.game.green);
	}
	
	/// <summary>
	/// Objects that cannot be disabled always report false; a true answer stamps lastDisabledTime.
	/// </summary>
	public virtual bool IsUnitDisabled()
	{
		if (!canBeDisabled)
			return false;
		bool resultFlag = _IsUnitDisabled();
		if (resultFlag)
			lastDisabledTime = Time.time;
		return resultFlag;
	}
	
	/// <summary>
	/// Checks in order: no unit, false; crippled, true; projectile or mineable, false; last chance,
	/// false; Symbioid faction, false. A scenario that disables the player, true; symbiosis slave,
	/// false; small unit docked or docked at a station, true. Otherwise the disabled timer decides.
	/// </summary>
	bool _IsUnitDisabled()
	{
		if (!unit) return false;
		if (isCrippled)
			return true;
		if (isProjectile || mineable)
			return false;
		if (lastChance)
			return false;
		if (ta && ta.faction == Faction.Symbioid)
			return false;
		if (transform == Zigfrak.player && Mission.scenario 
			&& Mission.scenario.disablesUnit)
			return true;
		if (unit && unit.dock && unit.dock.isSlave && 
			unit.dock.dockingState == DockingState.Symbiosis)
			return false;
		if (unit && unit.dock && unit.dock.targetDock && 
			unit.dock.dockingState == DockingState.Docked)
		{
			if (unit.type == UnitType.Small || unit.dock.targetDock.isStation)
				return true;
		}
		return (disabledTimer == 0) ? false : true;
	}
	
	public virtual void SetCombatUnit(CombatUnit thisUnit)
	{
		unit = thisUnit;
	}
	
	public virtual CombatUnit GetCombatUnit ()
	{
		return unit;
	}
	
	public virtual KillCount GetKillCount ()
	{
		return myKillCount;
	}
	
	/// <summary>
	/// A unit's own berserk flag wins; otherwise the result is cached for 5 seconds. It needs a
	/// target preference, a combat target, no imposter, no player, and not being disabled; then
	/// berserk is true below 75 % health.
	/// </summary>
	public virtual bool ShouldBerserk()
	{
		if (mineable || isProjectile)
			return false;
		
		if (unit && unit.GetBerserk())
			return true;
		if (Time.time < berserkTimer)
			return berserk;
		if (!ta || ta.targetPref == TargetPref.None || 
			!ta.combatTarget || ta.isImposter || ta.IsPlayer())
			return false;
		// can't berserk if disabled
		if (IsUnitDisabled())
			return false;
		// if damaged and not targeting a player, go berserk
		berserk = health < maxHealth * 0.75f;
		berserkTimer = Time.time + 5f;
		return berserk;
	}
	
	public virtual bool Exploded ()
	{
		return exploded;
	}
	
	public virtual Material ShieldMaterial ()
	{
		return shieldMat;
	}
	
	/// <summary>
	/// Ends last chance. If an effect is active, it is recycled, an event thrown and the screen
	/// flashed white. Health becomes 50 % to 75 % of max, shield full, disabled state cleared, and
	/// an 8-second grace begins.
	/// </summary>
	public virtual void ClearLastChance ()
	{
		if (lastChanceEffect)
		{
			lastChanceEffect.Recycle();
			lastChanceEffect = null;
			Zigfrak.Throw(ZigEvent.LastChanceCleared, gameObject, null);
			if (Fader.current != null)
			{
				Fader.current.SetSolid(Color.white);
				Fader.current.SetFadeOut();
			}
		}
		lastChance = false;
		lastChanceTimer = 0;
		lastChanceDuration = Mathf.Clamp(lastChanceDuration, resetLastChanceDuration, maxLastChanceDuration);
		health = maxHealth * 0.5f + maxHealth * 0.25f * Random.value;
		shield = maxShield;
		disabledTimer = 0;
		nextLastChanceTime = Time.time + 8;
	}
	
	public virtual bool LastChance ()
	{
		return lastChance;
	}
	
	/// <summary>
	/// Level-gap multiplier from 0.875 to 1.125; the gap is clamped to 4 levels either way. Dealer
	/// 7 against receiver 5: gap 2 maps to 0.75, giving 1.0625. Any zero input returns 0.
	/// </summary>
	public static float ReceivedDamage(float d, float dealerLevel, float receiverLevel)
	{
		if (d == 0 || receiverLevel == 0 || dealerLevel == 0)
			return 0;
		if (receiverLevel == dealerLevel)
			return d;
		float diff = Mathf.Clamp(dealerLevel - receiverLevel, -4f, 4f);
		diff += 4;
		diff *= 0.125f;
		return Mathf.Lerp(d * 0.875f, d * 1.125f, diff);
	}
	
	/// <summary>
	/// Clears disabled state and throws an event only when it was set.
	/// </summary>
	public virtual void Enable()
	{
		bool w = disabledTimer != 0;
		disabledTimer = 0;
		if (w)
			Zigfrak.Throw(ZigEvent.WasEnabled, gameObject, null);
	}
	
	/// <summary>
	/// Never shortens an existing disable; the event fires only on the change from enabled.
	/// </summary>
	public virtual void Disable(float seconds)
	{
		bool d = disabledTimer != 0;
		disabledTimer = Mathf.Max(seconds, disabledTimer);
		if (!d && disabledTimer != 0)
			Zigfrak.Throw(ZigEvent.WasDisabled, gameObject, null);
	}
	
	public virtual float DisabledTimer ()
	{
		return disabledTimer;
	}
	
	/// <summary>
	/// A recovering player delegate has its disabled time cut to 10 seconds or less before the
	/// countdown.
	/// </summary>
	void _Recover(float amount, bool isRecovering)
	{
		if (disabledTimer != 0)
		{
			if (isRecovering && disabledTimer > 10f && Zigfrak.IsPlayerDelegate(transform))
				disabledTimer = 10f;
			disabledTimer = Mathf.Max(0, disabledTimer - amount);
			if (disabledTimer == 0)
				Zigfrak.Throw(ZigEvent.WasEnabled, gameObject, null);
		}
	}
	
	/// <summary>
	/// A non-player projectile leaving the view resolves at once: it hits its combat target, or is
	/// pooled when there is none. Projectiles aimed at the player delegate keep flying.
	/// </summary>
	public virtual void OnBecameInvisible()
	{
		if (!isProjectile || exploded || !gameObject.activeInHierarchy)
			return;
		if (dealerTA != null && dealerTA.IsPlayer())
			return;
		Transform t = null;
		if (ta != null)
			t = ta.combatTarget;
		else if (dealerTA != null)
			t = dealerTA.combatTarget;
		if (Zigfrak.IsPlayerDelegate(t))
			return;
		if (t == null)
			Recycler.Deactivate(gameObject);
		else
			HandleCollision(t.GetComponent<Collider>());
	}
	
	/// <summary>
	/// Forwards to the dealer so modifiers live on the owning ship, and adds amount to the stored
	/// sum.
	/// </summary>
	void ApplyModifierForDamageType(ModifierType mod, DamageType dtype, double amount)
	{
		if (dealerTD != null && dealerTD != this)
			dealerTD.ApplyModifierForDamageType(mod, dtype, amount);
		else
		{
			Dictionary<DamageType, double> arr = Modifiers(mod);
			if (arr.ContainsKey(dtype))
				arr[dtype] = arr[dtype] + amount;
			else
				arr[dtype] = amount;
		}
	}
	
	/// <summary>
	/// Returns (1 plus the type's sum) times the None-type multiplier, which applies to every type.
	/// Thermal 0.2 with None 0.1 gives 1.2 x 1.1 = 1.32; no entries give 1.
	/// </summary>
	float ModifierForDamageType(ModifierType mod, DamageType dtype)
	{
		TakeDamage t = this;
		if (dealerTD != null && dealerTD != this)
			return dealerTD.ModifierForDamageType(mod, dtype);
		
		float unarmedMod = 1f;
		if (dtype != DamageType.None)
			unarmedMod = t.ModifierForDamageType(mod, DamageType.None);
		Dictionary<DamageType, double> arr = Modifiers(mod);
		if (!arr.ContainsKey(dtype))
			return unarmedMod;
		return (float)((1 + arr[dtype]) * unarmedMod);
	}
	
	/// <summary>
	/// Any ModifierType without a case yields null.
	/// </summary>
	public virtual Dictionary<DamageType, double> Modifiers(ModifierType mod)
	{
		Dictionary<DamageType, double> arr = null;
		switch (mod)
		{
			case ModifierType.Damage:
				arr = damageModifiers;
				break;
			case ModifierType.CritChance:
				arr = critChanceModifiers;
				break;
			case ModifierType.CritDamage:
				arr = critDamageModifiers;
				break;
			case ModifierType.BonusDamage:
				arr = bonusModifiers;
				break;
		}
		return arr;
	}
	
	/// <summary>
	/// Each Apply and getter pair below selects one dictionary for the shared forwarding methods.
	/// </summary>
	public virtual void ApplyDamageModifier(DamageType dtype, double amount)
	{
		TakeDamage t = this;
		t.ApplyModifierForDamageType(ModifierType.Damage, dtype, amount);
	}
	
	public virtual float DamageModifier(DamageType dtype)
	{
		TakeDamage t = this;
		return t.ModifierForDamageType(ModifierType.Damage, dtype);
	}
	
	public virtual void ApplyCritChanceModifier(DamageType dtype, double amount)
	{
		TakeDamage t = this;
		t.ApplyModifierForDamageType(ModifierType.CritChance, dtype, amount);
	}
	
	public virtual float CritChanceModifier(DamageType dtype)
	{
	 	TakeDamage t = this;
		return t.ModifierForDamageType(ModifierType.CritChance, dtype);
	}
	
	public virtual void ApplyCritDamageModifier(DamageType dtype, double amount)
	{
		TakeDamage t = this;
		t.ApplyModifierForDamageType(ModifierType.CritDamage, dtype, amount);
	}
	
	public virtual float CritDamageModifier(DamageType dtype)
	{
		TakeDamage t = this;
		return t.ModifierForDamageType(ModifierType.CritDamage, dtype);
	}
	
	public virtual void ApplyBonusDamageModifier(DamageType dtype, double amount)
	{
		TakeDamage t = this;
		t.ApplyModifierForDamageType(ModifierType.BonusDamage, dtype, amount);
	}
	
	public virtual float BonusDamageModifier(DamageType dtype)
	{
		TakeDamage t = this;
		return t.ModifierForDamageType(ModifierType.BonusDamage, dtype);
	}
	
	/// <summary>
	/// Forwarded to the dealer like the per-type modifiers; the multiplier is 1 plus the summed
	/// offsets.
	/// </summary>
	public virtual void ApplyCollisionDamageModifier(double amount)
	{
		if (dealerTD != null && dealerTD != this)
			dealerTD.ApplyCollisionDamageModifier(amount);
		else
			collisionModifier += amount;
	}
	
	float CollisionDamageModifier()
	{
		if (dealerTD != null && dealerTD != this)
			return dealerTD.CollisionDamageModifier();
		return (float)(1 + collisionModifier);
	}
	
	/// <summary>
	/// Acts on this instance's map only, without forwarding to the dealer.
	/// </summary>
	public virtual void RemoveScopeModifier(DamageScope scope)
	{
		if (scopeModifiers.ContainsKey(scope))
			scopeModifiers.Remove(scope);
	}
	
	/// <summary>
	/// One replacement per scope; a later call overwrites an earlier one.
	/// </summary>
	public virtual void ApplyScopeModifier(DamageScope oldScope, DamageScope newScope)
	{
		if (dealerTD != null && dealerTD != this)
			dealerTD.ApplyScopeModifier(oldScope, newScope);
		else
			scopeModifiers[oldScope] = newScope;
	}
	
	public virtual DamageScope ScopeModifier(DamageScope scope)
	{
		if (dealerTD != null && dealerTD != this)
			return dealerTD.ScopeModifier(scope);
		return (!scopeModifiers.ContainsKey(scope)) ? 
			scope : scopeModifiers[scope];
	}
	
	public virtual DamageType LastHitDamageType()
	{
		return lastDamageType;
	}
	
	/// <summary>
	/// Base crit chance times the modifier; with no modifiers it equals critChance.
	/// </summary>
	public virtual float CritChance(DamageType dtype)
	{
		return critChance * CritChanceModifier(dtype);
	}
	
	/// <summary>
	/// Makes the next Explode skip last chance, its grace window and a running countdown. The
	/// unkillable and scenario guards still apply, and leave the flag set.
	/// </summary>
	public virtual void DieHard()
	{
		skipLastChance = true;
		Explode();
	}
	
	/// <summary>
	/// Latest of the last hit taken and the last shot fired; zero when neither has happened.
	/// </summary>
	public virtual float LastCombatAction()
	{
		return Mathf.Max(lastHit, lastShotFired);
	}
	
	public virtual float LastHit()
	{
		return lastHit;
	}
	
	public virtual void SetLastHit()
	{
		lastHit = Time.time;
	}
	
	public virtual float LastShotFired()
	{
		return lastShotFired;
	}
	
	public virtual void SetLastShotFired()
	{
		lastShotFired = Time.time;
	}
	
	public virtual bool GetLastChance()
	{
		return lastChance;
	}
	
	public virtual void Main () 
	{
	}
}
