/*
 * Spawns waves of combat units around the player, choosing prefabs from the colour of the
 * splat-map pixel that matches the current galaxy sector. Entering a system or a SpawningUnits
 * event rebuilds the prefab list through SetPrefabs and asks the prespawner to preorder those
 * prefabs. A quarter-second coroutine then runs the timers that spawn, cap and despawn units. The
 * units list is shared state: Spawn adds to it, while Despawn and the RecycledUnit event remove
 * from it. Start must run before events arrive, because it creates the units and prefabs lists.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SplatUnitSpawner : MonoBehaviour {
	/// <summary>
	/// Every spawner adds itself to this list in Start.
	/// </summary>
	[System.NonSerialized]
	public static List<SplatUnitSpawner> allSpawners = new List<SplatUnitSpawner>();
	public List<CombatUnit> units;
	
	public Texture2D splatMap;
	public Transform[] redSet;
	public Transform[] greenSet;
	public Transform[] blueSet;
	public Transform[] blackSet;
	/// <summary>
	/// ImageCoords maps world coordinates from -galaxyRadius to +galaxyRadius across the full width
	/// and height of the splat map.
	/// </summary>
	public float galaxyRadius = 32000;

	public int maxActive = 4;
	public bool scaleMaxActiveWithLevel;
	/// <summary>
	/// Effective cap on live units, set by ScaleMaxActive; Start clamps maxActive to at most 4.
	/// </summary>
	int _maxActive;
	
	public int minSpacing = 20000;
	public float waveInterval = 120;
	public float spawnTime = 1.5f;
	public float despawnTime = 60;
	/// <summary>
	/// The timers hold absolute Time.time deadlines. Because despawnTimer starts at 0, the first
	/// slow update runs a despawn pass instead of spawning.
	/// </summary>
	float waveTimer;
	float spawnTimer;
	float despawnTimer;

	/// <summary>
	/// Marks a faction once its "Incoming" message has been shown; cleared when the active cap is
	/// reached.
	/// </summary>
	Boo.Lang.Hash alerted = new Boo.Lang.Hash();
	public bool offensive;

	Vector3 pos;
	
	public bool shareMaterials = true;
	Material[] myMaterials;
	public Transform target;

	public GameObject childContainer;
	public string containerName = string.Empty;
	int total = 0;
	
	public Transform spawnPoint;

	List<Transform> prefabs;

	bool dontAskQuestions;

	public float randomDespawnTime;
	float randomDespawnTimer;

	public int randomDespawnCount;

	public int requireLevel;

	/// <summary>
	/// Set while a mission scenario runs. Spawning stays paused until UsedJumpDrive or ExitedArea
	/// clears it.
	/// </summary>
	bool waitingForJump;
	public virtual void SetPrefabs ()
	{
		// A channel above 0.5 adds its set, and a near-black pixel (grayscale below 0.01) adds
		// blackSet. For example, the pixel (0.8, 0.6, 0.1) adds the red and green sets. A prefab
		// listed in two sets appears twice, which doubles its chance in Spawn's uniform pick.
		Vector2 p = ImageCoords((int)Zigfrak.game.positionManager.galaxySector.x, (int)Zigfrak.game.positionManager.galaxySector.z);
		Color pixel = splatMap.GetPixel((int)p.x, (int)p.y);
		prefabs.Clear();

		if (!(pixel.r <= 0.5f)) {
			foreach (Transform t in redSet) prefabs.Add(t);
		}
		if (!(pixel.g <= 0.5f)) {
			foreach (Transform t in greenSet) prefabs.Add(t);
		}
		if (!(pixel.b <= 0.5f)) {
			foreach (Transform t in blueSet) prefabs.Add(t);
		}
		if (!(pixel.grayscale >= 0.01f)) {
			foreach (Transform t in blackSet) prefabs.Add(t);
		}
	}

	public virtual void PreorderUnits ()
	{
		// During a scenario this only sets the wait flag and preorders nothing.
		if (waitingForJump) return;

		if (Mission.scenario != null) {
			waitingForJump = true;
		} else if (UnitPrespawner.current) 	{
			bool added = false;
			foreach (Transform prefab in prefabs) {
				if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(prefab.name)) {
					bool result = UnitPrespawner.current.Preorder(prefab.name);
					// added becomes true when any Preorder call for a prefab the prespawner lacks
					// returns false.
					if (result == false) added = true;
				}
			}
			// Only moves the refill time earlier, to at most 2.5 seconds from now, never later.
			if (added) if (!(UnitPrespawner.current.nextRefillTime <= Time.time + 2.5f)) UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
		}
	}
	
	public virtual void ScaleMaxActive ()
	{
		if (!scaleMaxActiveWithLevel) {
			_maxActive = maxActive;
		} else {
			// Scaled cap is 1.5 times the player's level, truncated, then limited by maxActive.
			// For example, level 2 gives 3, and with maxActive 4 the cap is 3. Without a player
			// the value 4 is used.
			int p = 4;
			if (Zigfrak.playerKC) p = (int)( Zigfrak.playerKC.GetMetric(Metric.Level) * 1.5f );
			if (p <= maxActive)
				_maxActive = p;
			else
				_maxActive = maxActive;
		}
	}
	
	public virtual void Start ()
	{
		if (maxActive > 4) maxActive = 4;
		allSpawners.Add(this);
		units = new List<CombatUnit>();
		// The first wave waits half an interval. With waveInterval at 0 or below, waveTimer stays
		// 0 and waves are never delayed.
		if (!(waveInterval <= 0)) waveTimer = Time.time + waveInterval * 0.5f;
		ScaleMaxActive();
		
		prefabs = new List<Transform>();
		spawnTimer = Time.time + spawnTime;
		
		// Spawn applies these cached materials to every unit it creates.
		if (shareMaterials && GetComponent<Renderer>())
			myMaterials = (GetComponent<Renderer>() as Renderer).sharedMaterials;
		
		// These subscriptions deliver the events handled in OnEvent.
		Zigfrak.Sub(ZigEvent.AcceptedMission, gameObject);
		Zigfrak.Sub(ZigEvent.ExitedArea, gameObject);
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
		Zigfrak.Sub(ZigEvent.EnteredSystem, gameObject);
		Zigfrak.Sub(ZigEvent.SpawningUnits, gameObject);

		Zigfrak.Sub(ZigEvent.RecycledUnit, gameObject);
	}

	public virtual void OnEvent (RegistrarEvent e)
	{
		if (e.eventName == ZigEvent.RecycledUnit)  {
			if (!e.obj1) return;
			GameObject who = e.obj1;
			// Removing the recycled unit frees a slot under the active cap.
			units.Remove(who.GetComponent<CombatUnit>());
		}
		else if (e.eventName == ZigEvent.AcceptedMission && Mission.scenario != null) {
			// The flag forces Despawn to recycle every unit, whatever its position.
			dontAskQuestions = true;
			Despawn();
			dontAskQuestions = false;
		} else if (e.eventName == ZigEvent.UsedJumpDrive || e.eventName == ZigEvent.ExitedArea) {
			dontAskQuestions = true;
			Despawn();
			dontAskQuestions = false;
			waitingForJump = false;
		}
		else if (e.eventName == ZigEvent.EnteredSystem || e.eventName == ZigEvent.SpawningUnits) {
			SetPrefabs();
			PreorderUnits();
		}
	}
	
	public virtual void OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}
	
	System.Collections.IEnumerator SlowUpdate ()
	{
		while (true) {
			yield return new WaitForSeconds(0.25f);
			_SlowUpdate();
		}
	}

	void _SlowUpdate ()
	{
		if (!Zigfrak.game) return;
		if (Zigfrak.game.positionManager.IsJumping()) return;

		// Every despawnTime seconds, a despawn pass takes the place of that tick's spawn work.
		if (Time.time > despawnTimer) {
			despawnTimer = Time.time + despawnTime;
			Despawn();
			return;
		}

		if (waitingForJump) return;
		else if (Mission.scenario) {
			waitingForJump = true;
			// A scenario pauses spawning and pushes the next wave back 10 seconds.
			waveTimer = Time.time + 10;
			return;
		}

		if (Time.time < waveTimer) return;

		if (!childContainer) {
			// The container is created on the first eligible tick, and spawning starts on the next
			// one.
			childContainer = UniversalSpawnSettings.MakeChildContainer(transform.name + " unit container", null, false);
			return;
		}

		int currentCount = units.Count;
		// Reaching the cap ends the wave: the cap is rescaled, the next wave waits a full
		// interval, and alerts reset.
		if (currentCount >= _maxActive) {
			ScaleMaxActive();
			waveTimer = Time.time + waveInterval;
			alerted.Clear();
			return;
		}
		
		if (spawnPoint)
			pos = spawnPoint.position;
		else if (target)
			pos = target.position;
		else if (Camera.main)
			pos = Camera.main.transform.position;
	
		// At most one unit spawns per spawnTime seconds.
		if (Time.time > spawnTimer) {
			spawnTimer = Time.time + spawnTime;
			if (currentCount < _maxActive) Spawn();
		}

	}
	
	public virtual void Despawn () 
	{
		// Loops over a copy made by GetRange, so removing entries inside the loop is allowed.
		foreach(CombatUnit unit in units.GetRange(0, units.Count)) {
			// A unit goes if it is destroyed, a scenario is active, removal is forced, or
			// ShouldDespawn approves its position. Only live units are recycled.
			if (!unit || Mission.scenario || dontAskQuestions || UniversalSpawnSettings.ShouldDespawn(unit.transform.position)) {
				units.Remove(unit);
				if (unit) unit.Recycle();
			}
		}
	}
	
	public virtual Vector2 ImageCoords (int x, int z)
	{
		var p = new Vector2();
		// Example: with galaxyRadius 32000 and width 512, x = 0 gives (32000 / 64000) * 512 = 256.
		// An out-of-range pixel follows the texture's wrap mode in GetPixel.
		p.x = ((x + galaxyRadius) / (galaxyRadius*2)) * splatMap.width;
		p.y = ((z + galaxyRadius) / (galaxyRadius*2)) * splatMap.height;
		return p;
	}
	
	public virtual System.Collections.Generic.Dictionary<Faction,bool> FactionsForPosition (int x, int z)
	{
		Vector2 p = ImageCoords(x, z);
		float splatX = p.x;
		float splatY = p.y;
		Color pixel = splatMap.GetPixel((int)splatX, (int)splatY);
		
		// Used as a set, so factions shared between colour sets collapse into one key. The
		// thresholds match SetPrefabs.
		Dictionary<Faction, bool> factions = new Dictionary<Faction, bool>();
		
		if (!(pixel.r <= 0.5f)) {
			foreach (Transform t in redSet) {
				UnitProfile profile = t.GetComponent<UnitProfile>() as UnitProfile;
				factions[profile.defaultFaction] = true;
			}
		}
		if (!(pixel.g <= 0.5f)) {
			foreach (Transform t in greenSet) { 
				UnitProfile profile = t.GetComponent<UnitProfile>() as UnitProfile;
				factions[profile.defaultFaction] = true;
			}
		}
		if (!(pixel.b <= 0.5f)) {
			foreach (Transform t in blueSet) {
				UnitProfile profile = t.GetComponent<UnitProfile>() as UnitProfile;
				factions[profile.defaultFaction] = true;
			}
		}
		if (!(pixel.grayscale >= 0.01f)) {
			foreach (Transform t in blackSet) {
				UnitProfile profile = t.GetComponent<UnitProfile>() as UnitProfile;
				factions[profile.defaultFaction] = true;
			}
		}
		return factions;
	}

	public virtual void Spawn ()
	{
		Transform system = PositionManager.currentSystem;
		
		if (!system) return;
		
		Vector3 p = UniversalSpawnSettings.RandomPosition();
		// A position too close to other spawns drops this attempt until the next spawn tick.
		if (!UniversalSpawnSettings.CanSpawnHere(p, minSpacing)) return;
		
		// This spawner subscribed to SpawningUnits in Start, so if the event reaches its OnEvent,
		// the prefab list is rebuilt from the current sector.
		Zigfrak.Throw(ZigEvent.SpawningUnits, gameObject, null);
		
		if (prefabs.Count == 0) return;
		int chosenIndex = UnityEngine.Random.Range(0, prefabs.Count);
		Transform chosen = prefabs[chosenIndex] as Transform;

		// If the prespawner lacks the chosen prefab, it is preordered and this spawn is skipped.
		if (UnitPrespawner.current && (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(chosen.name))) {
			UnitPrespawner.current.Preorder(chosen.name);
			if (!(UnitPrespawner.current.nextRefillTime <= Time.time + 2.5f)) UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
			return;
		}

		int level = 0;
		Nameplate nameplate = system.GetComponent<Nameplate>() as Nameplate;
		if (nameplate != null) level = nameplate.level;
		if (level == 0)
			if (Zigfrak.playerKC) level = Zigfrak.playerKC.GetMetric(Metric.Level);
			else level = 1;

		// The integer Range excludes its maximum, so the result is level-2 to level+2. Level 5
		// gives 3 to 7; level 1 gives -1 to 3, and results at 0 or below become 1.
		level = UnityEngine.Random.Range(level-2, level+3);
		if (level <= 0) level = 1;
		
		// The check runs after randomising, so a base level just under requireLevel can still pass
		// on some rolls.
		if (level < requireLevel) return;
		
		CombatUnit cu = UnitSpawner.SpawnWithMutator(chosen.name, null, level, true);
		cu.SetLevel(level);
		
		// Added right away so the next cap check counts this unit.
		units.Add(cu);
		
		UnitProfile profile = chosen.GetComponent<UnitProfile>() as UnitProfile;
		cu.SetFaction((int)profile.defaultFaction);
		cu.ScaleUnitToThreatLevel();
		
		Transform t = cu.transform;
		t.position = p;
		t.parent = childContainer.transform;
		
		if (!Zigfrak.game.positionManager.WasRecentlyJumping())
			UnitSpawner.SpawnJumpEffect(t);
		
		TargetAcquire ta = t.GetComponent<TargetAcquire>() as TargetAcquire;
		// A missing key reads as null, which is not true. The message therefore shows once per
		// faction per wave, and only for offensive spawners with a positive wave timer.
		if (!true.Equals(alerted[ta.faction]) && offensive && waveTimer > 0) {
			StatusConsole.Write("Incoming " + ta.faction + " units detected");
			alerted[ta.faction] = true;
		}
		
		if (myMaterials != null && shareMaterials) {
			// An empty cache is refilled from this object's renderer.
			if (myMaterials.Length == 0) myMaterials = transform.GetComponent<Renderer>().sharedMaterials;
			t.GetComponent<Renderer>().materials = myMaterials;
		}
		
		if (target)
			ta.target = target;
		else
			ta.target = null;

		total++;
	}
}
