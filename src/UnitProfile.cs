/*
 * Holds a unit prefab's tuning values as public fields that Unity serializes and shows in the
 * inspector. It has no logic of its own, so other code must read these fields directly. Each field
 * initializer is only the starting value of a newly added component; values saved on a prefab
 * replace it.
 */
using UnityEngine;

/*
	These are added to character/unit prefabs to suggest
	- general size
	- general mass
	- production values like weapon positions / powers, visual style, and ambient emission
 */

public class UnitProfile : MonoBehaviour 
{
	public Vector3 localScale;
	public Vector3 modelScale;

	public float mass = 10;
	public float damping = 4;
	
	public int baseHealth = 5000;
	public int baseShield = 500;

	public Vector3[] weaponPositions;
	public Vector3[] weaponEulers;
	
	public ItemSet weaponItemSet;
	
	public WeaponPortClass[] weaponPortClasses;
	
	public Vector3[] thrusterPositions;
	public ItemSet thrusterItemSet;
	
	public TextureSet textureSet;
	
	/// <summary>
	/// This field has no initializer, so a new component starts at the Faction value 0, whereas
	/// overrideFaction below starts explicitly at Faction.None.
	/// </summary>
	public Faction defaultFaction;
	
	public int defaultLevel = 1;
	public Faction overrideFaction = Faction.None;
	public string description = string.Empty;
	
	public CombatUnit unit;
	
	/// <summary>
	/// Inventory and immediate item sets are kept as separate arrays; neither is initialized here,
	/// so they start null until set on a prefab.
	/// </summary>
	public ItemSet[] inventoryItemSets;
	public ItemSet[] immediateItemSets;
	
	public bool isVendor;
	public bool isBank;
	public bool hasMissions;
	
	public TechType techType;
	
	public bool isDummy;	
	public bool isCrippled;
	public bool isImposter;

	public bool autoAcquire = true;
	public AudioClip ambientSound;
	
	public GunnerState gunnerState;
	
	public bool isCapturable;
	public UnitProfile captureShip;
	public Item captureItem;

	public ResearchType requireResearchType;
	public int requireResearchPoints;
	public int requireLevel;
	
	public TargetPref targetPref = TargetPref.None;
	public TargetType targetType = TargetType.Hostile;
	
	public bool shortAttentionSpan;

	public Transform wreckPrefab;
	public float wreckTTL = 120;
	public Transform explosionPrefab;
	public Transform[] explosionPrefabs;
	public Transform lootBoxPrefab;
	
	public Transform[] fingerPrefabs;
	
	public UnitType type;
	public bool useAvoidance = true;
	public Texture2D thumbnail;
	public bool downgradeCollider;
	
	public bool missionLootOnly;
	
	public string[] dialogOptions;
	public Mission[] dialogMissions;
	public Mission[] dialogPrereqs;
	public Mission[] dialogExclusionPrereqs;
	
	public Item[] dialogSpawnItems;
	
	public LazyLootTable[] lazyLootTables;
	
	public bool isBoss = false;
	public Transform armorPrefab;
	
	public bool hasShieldPort;
	
	public UnitMutator[] mutators;
	public float mutationChance;
	
	public bool merciless;
	public bool hasGrenadePort;
	/// <summary>
	/// This starts at -1 rather than 0, so a prefab that never sets it keeps a negative count.
	/// </summary>
	public int fixedPetCount = -1;
	
	public float bossTimer;
	
	public bool canBeDisabled = true;

	/// <summary>
	/// This is empty and virtual, so it does nothing unless a subclass overrides it.
	/// </summary>
	public virtual void Main(){}
}
