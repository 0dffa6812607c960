/*
 * Models a pooled game item component that holds an item's type, quality, cost, cooldown, mutation
 * and effect state, and derives its stats and colours from tables indexed by quality. Items come
 * from Spawn, which reuses a pooled instance from ItemRecycler when one is available, or else
 * loads the prefab from a path registered through InitializeItem. Awake snapshots the authored
 * values so that Recycle can restore them before handing the object back to the pool. Mutate picks
 * and applies mutators that rename the item and shift its quality and level; for weapons it also
 * spawns a private mutated ammo instance, read through GetSubItem. ConsumeFromInventory is the use
 * path: it checks cooldown, area, level and docking, stamps the last-used time, runs the
 * type-specific action and may attach a cooldown effect built by ApplyEffect. Cooldowns shared by
 * items of one owner arrive as SharedCooldown events in OnEvent.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using InControl;
using Boo.Lang.Runtime;

[System.Serializable]
public class Item : MonoBehaviour {
    /// <summary>
    /// Colours indexed by the integer value of a display quality (see DisplayQuality and GUIColor).
    /// Index 5 is also reused as the Flax currency colour in CurrencyColor.
    /// </summary>
    static public Color[] guiColors = new Color[] {Color.gray,
                                              Color.white,
                                              (Color.black + Color.green + Color.green) * 0.333f,
                                              (Color.white + Color.blue + Color.cyan) * 0.333f,
                                              (Color.white + Color.magenta + Color.blue) * 0.333f,
                                              (Color.white + Color.yellow + Color.red) * 0.333f,
                                              (Color.white + Color.white + Color.white + Color.cyan) * 0.25f,
                                              (Color.black + Color.black + Color.gray) * 0.333f};
    /// <summary>
    /// Three colours that GUIColor cycles through for Opulent display quality, blending each into
    /// the next over a four-second loop.
    /// </summary>
    static Color[] opulentColors = new Color[] {(Color.white + Color.white + Color.cyan) * 0.333f,
                                         (Color.white + Color.white + Color.magenta) * 0.333f,
                                         (Color.white + Color.white + Color.yellow) * 0.333f};
    /// <summary>
    /// The three colours cycled the same way for Nightmare display quality.
    /// </summary>
    static Color[] nightmareColors = new Color[] {(Color.black + Color.black + Color.gray) * 0.333f,
                                           (Color.red + Color.black) * 0.5f,
                                           (Color.red + Color.yellow) * 0.5f};
    /// <summary>
    /// Fixed colour for ammo items and for templates that produce ammo; it replaces any quality
    /// colour.
    /// </summary>
    static Color ammoColor = new Color(0.756f, 0.682f, 0.65f, 1);

    /// <summary>
    /// Read by EfficiencyMultiplier with the item's quality as the index. It scales crit and debuff
    /// chances and is the Efficiency value for engines and fuel.
    /// </summary>
    static float[] efficiencyCoefs = new float[] {0.125f,
                                      0.625f,
                                      0.75f,
                                      0.875f,
                                      0.99f,
                                      1.125f,
                                      1.25f,
                                      1.5f
                                     };
    /// <summary>
    /// Read by WeaponPrecisionMultiplier with the quality as the index; it multiplies the gunner's
    /// precision before the cap of 100 in Precision.
    /// </summary>
    static float[] weaponPrecisionCoefs = new float[] {0.75f,
                                           0.975f,
                                           1.0f,
                                           1.025f,
                                           1.05f,
                                           1.075f,
                                           1.1f,
                                           1.125f
                                          };
    /// <summary>
    /// Read by WeaponEfficiencyMultiplier with the quality as the index; it multiplies a weapon
    /// gunner's force in Force.
    /// </summary>
    static float[] weaponEfficiencyCoefs = new float[] {0.75f,
                                            0.875f,
                                            1.0f,
                                            1.2f,
                                            1.4f,
                                            1.6f,
                                            1.8f,
                                            2f
                                           };
    /// <summary>
    /// Read by EngineEfficiencyMultiplier with the quality as the index; it multiplies an engine
    /// profile's force in Force.
    /// </summary>
    static float[] engineEfficiencyCoefs = new float[] {0.625f,
                                            0.75f,
                                            0.875f,
                                            1.0f,
                                            1.25f,
                                            1.5f,
                                            2f,
                                            2.5f
                                           };
    /// <summary>
    /// Read by OtherMultiplier with the quality as the index. It multiplies weapon and ammo
    /// cooldowns and weapon warmup, so entries above 1 lengthen them and entries below 1 shorten
    /// them.
    /// </summary>
    static float[] otherCoefs = new float[] {250,
                                 1.25f,
                                 1.0f,
                                 0.9f,
                                 0.8f,
                                 0.7f,
                                 0.6f,
                                 0.5f
                                };
    /// <summary>
    /// Price factor per quality, used by CostMultiplier. For example, quality 3 on a baseCost of
    /// 100 gives about 350 before the level, stack, mutation and type adjustments.
    /// </summary>
    static float[] costCoefs = new float[] {0.199999f,
                                0.399999f,
                                0.999999f,
                                3.499999f,
                                17.499998f,
                                50.0f,
                                100.0f,
                                150.0f
                               };
    /// <summary>
    /// Read by DamageMultiplier with the quality as the index; it scales weapon damage from the
    /// level curve and ammo explosion damage.
    /// </summary>
    static float[] damageCoefs = new float[] {0.25f,
                                  0.5f,
                                  0.75f,
                                  1.0f,
                                  1.25f,
                                  1.5f,
                                  1.75f,
                                  2.0f
                                 };
    /// <summary>
    /// Maps a raw quality index to the tier shown for ordinary items, so two raw qualities can
    /// share one tier. For example, raw 1 and raw 2 both show as Budget.
    /// </summary>
    static ItemQuality[] displayQuality = new ItemQuality[] {ItemQuality.Trash,    //  0
                                           ItemQuality.Budget,   //  1
                                           ItemQuality.Budget,   //  2
                                           ItemQuality.Standard, //  3
                                           ItemQuality.Standard, //  4
                                           ItemQuality.Superior, //  5
                                           ItemQuality.Epic,     //  6
                                           ItemQuality.Legendary //  7
                                          };
    /// <summary>
    /// Filled by InitializeItem for items with useMinmax, keyed by a dropping unit profile's name.
    /// A later item registered for the same name replaces the earlier one.
    /// </summary>
    static public Dictionary<string, Item> minmaxDrops = new Dictionary<System.String, Item>();
    static public Dictionary<UnitProfile, List<Mission>> availableMissions = new Dictionary<UnitProfile, List<Mission>>();
    /// <summary>
    /// Cache of sort keys built by ComparisonString, keyed by item name. Nothing in this class
    /// removes entries, so the first key built for a name is reused by every item with that name.
    /// </summary>
    static public Dictionary<string, string> compareStrings = new Dictionary<string, string>();
    /// <summary>
    /// Sort key for non-payload items. Numbers are zero-padded to three digits so that plain string
    /// ordering matches numeric ordering; the last slot is the name, used as a final tie-breaker.
    /// </summary>
    static public string compareString = "{0:000} {1:000} {2:000} {3:000} {4:000} {5:000} {6:000} {7:000} {8:000} {9,0}";
    /// <summary>
    /// Sort key for payload-like items. The fourth slot is the payload category, padded on the
    /// right to 18 characters so that categories of different lengths still line up for string
    /// comparison.
    /// </summary>
    static public string payloadCompareString = "{0:000} {1:000} {2:000} {3,-18} {4:000} {5,0}";
    /// <summary>
    /// Display names per currency, filled by Main; LabelForCurrencyType falls back to the enum name
    /// for any currency that has no entry.
    /// </summary>
    static public Dictionary<CurrencyType, string> currencyLabels = new Dictionary<CurrencyType, string>();
    static public string genericCategoryName = "Generic";
    /// <summary>
    /// Prefix of cooldown effect titles. ApplyEffect tests titles against it to flag an effect as a
    /// cooldown, which GUIColor then shows in yellow.
    /// </summary>
    static public string cooldownString = "Cooldown: ";
    public ItemQuality quality;
    /// <summary>
    /// The original* fields are snapshots taken in Awake; Recycle copies them back so that a pooled
    /// instance loses any mutation or per-use changes.
    /// </summary>
    private ItemQuality originalQuality;
    public ItemType type;
    public TechType techType;
    public AmmoType ammoType;
    public FuelType fuelType;
    public CurrencyType currencyType;
    public ResourceType resourceType;
    public CommandType commandType;
    public Transform prefab;
    private Transform originalPrefab;
    /// <summary>
    /// TakeDamage cached from the prefab in Awake, read first by GetTakeDamage.
    /// </summary>
    private TakeDamage prefabTD;
    public Texture image;
    private Texture originalImage;
    public Texture lootImage;
    /// <summary>
    /// When non-zero, the item stacks: stackIndex is the current count and stackSize the full
    /// stack, and costs scale by stackIndex/stackSize.
    /// </summary>
    public int stackSize;
    public int stackIndex;
    [Multiline]
    public string description = "";
    private string originalDescription;
    public Item subItem;
    private Item originalSubItem;
    /// <summary>
    /// Ammo instance owned by a mutated weapon. When set, GetSubItem returns it in place of the
    /// subItem asset; Recycle and ApplyMutations recycle it before dropping the reference.
    /// </summary>
    private Item subItemInstance;
    public float cooldown = 1.5f;
    public float timeToLive = 1.5f;
    /// <summary>
    /// The last-used time below is a Time.time stamp; 0 means never used, which CooldownRemaining
    /// treats as no cooldown at all.
    /// </summary>
    public float startTime;
    private float lastUsedTime;
    public Transform owner;
    public Inventory ownerInventory;
    public Transform target;
    public int baseCost = 100;
    public ResearchType requireResearchType;
    public int requireResearchPoints;
    public ResourceType[] requireResourceTypes;
    public int[] requireResourcePoints;
    public string[] requireAreas;
    public int itemLimit = 4;
    public Transform pickupContainer;
    public bool isDebuff;
    /// <summary>
    /// Set for effects whose title starts with cooldownString; GUIColor shows such effects in
    /// yellow.
    /// </summary>
    private Boolean isCooldown;
    public KeyCode key;
    public KeyCode altKey;
    public bool holdKey;
    public bool usePadKey;
    public InControl.InputControlType padKey;
    public float mutationChance = 0.5f;
    public ItemMutatorSet mutatorSet;
    public ItemMutator mutator;
    private ItemMutator originalMutator;
    public float qualityMutationChance = 0.25f;
    public ItemMutatorSet qualityMutatorSet;
    public ItemMutator qualityMutator;
    private ItemMutator originalQualityMutator;
    /// <summary>
    /// Set by ApplyMutator and cleared by Recycle; it keeps Mutate, SelectMutations and
    /// ApplyMutations from mutating the same instance twice.
    /// </summary>
    private bool wasMutated;
    public string originalName;
    public int originalStackIndex;
    public Mission involvesMission;
    public float maxDurability = 10000f;
    private float originalMaxDurability;
    public float durability = 10000f;
    public Color borderColor = Color.white;
    private Color originalBorderColor;
    public bool isStarterItem;
    public Transform inUseByPort;
    [System.NonSerialized]
    static public Dictionary<string, string> itemPaths;
    public int requireLevel = 1;
    private int originalRequireLevel;
    public WeaponPortClass requirePortClass;
    public bool isDestroyable = true;
    public bool isLootable = true;
    public string[] requireLootTargets;
    public string changeOwnerName = "";
    public Faction changeOwnerFaction = Faction.None;
    public UnitMutator changeOwnerMutator;
    public TextAsset textAsset;
    public DefaultUseAction defaultUseAction;
    public DefaultUseAction fallbackUseAction;
    public SharedCooldown[] sharedCooldowns;
    /// <summary>
    /// Absolute Time.time until which a shared cooldown blocks this item; OnEvent only ever raises
    /// it.
    /// </summary>
    private float sharedCooldownTimer;
    public bool isLarge;
    public bool isTransferrable = true;
    public int miniCooldownLimit;
    public int ammoRegenRate;
    public int ammoRegenAmount;
    private Mission mission;
    public bool addToToolbar;
    public Item replaceToolbarItem;
    public string id;
    /// <summary>
    /// Creation stamp copied from Zigfrak.startTime in Awake; it forms the first half of a
    /// generated id.
    /// </summary>
    private double ctime;
    private float activationTime;
    public bool persistent = true;
    public bool hidden;
    public bool useMinmax;
    public int minDrops;
    public int maxDrops;
    public UnitProfile[] droppedBy;
    public string[] droppedByNames;
    public bool limitedVendorSupply;
    private bool originallyLimitedVendorSupply;
    public bool unopened = true;
    public bool locked;
    public bool canUseWhileDisabled;
    private bool isInstantiated;
    private bool isQuitting;
    private bool isDestroying;
    public bool requiresRegistration = false;
    public bool canDiscomb = false;
    public bool isGrabBagLoot = false;
    static public ItemSet standardGrabBagLoot;
    static public ItemSet superiorGrabBagLoot;
    static public ItemSet epicGrabBagLoot;
    static public Inventory upgrades;
    static public List<ItemType> sortedTypes;
    public string payloadUseVerb = "Use";
    public bool forceAutoEquip = false;
    public bool allowNpcTractor;
    private DamageType damageType;
    /// <summary>
    /// requireLevel divided by the registered level cap, cached for CostMultiplier. It is
    /// recomputed whenever requireLevel changes.
    /// </summary>
    private float levelCostMultiplier = 1;
    private string payloadCategory;
    public bool inheritMutatorsFromAmmo;
    public bool isDeprecated = false;
    /// <summary>
    /// The cooldown indicator effect currently shown in the player's inventory for this item. Its
    /// name is compared with cooldownEffectName before reuse, because a recycled object takes back
    /// its original name.
    /// </summary>
    private Item cooldownEffect;
    private string cooldownEffectName;
    public bool showCooldown = true;
    public int overrideDamage = 0;
    public bool isBomb = false;
    public bool throwAddedEvent = false;
    private Armor armor;

    /// <summary>
    /// Builds, or reads from the cache, the string key used by Compare to sort items. Fields are
    /// formatted into fixed-width numbers so that ordinary string comparison orders by type, then
    /// sub-item type and tech, and so on, with the name last.
    /// </summary>
    public virtual string ComparisonString()
    {
        string category;
        if (compareStrings.ContainsKey(name)) {
            category = compareStrings[name];
        } else {
            // The type order is alphabetical by enum name, not by enum value. It is built once on
            // first use and shared by every item.
            if (sortedTypes == null) {
                var typeNames = Enum.GetNames(typeof(ItemType));
                Array.Sort<string>(typeNames);
                sortedTypes = new List<ItemType>();
                foreach (string typeName in typeNames) {
                    var sortedType = (ItemType)Enum.Parse(typeof(ItemType), typeName, true);
                    sortedTypes.Add(sortedType);
                }
            }
            category = null;
            var subItemType = 0;
            var needsTypeCmp = false;
            var qualityCmp = 0;
            // Templates are ranked by the type of what they produce, so a weapon template sorts
            // next to other weapon templates; subItem must be set on a Template.
            if (type == ItemType.Template) {
                subItemType = sortedTypes.IndexOf(subItem.type);
                if (subItem.type == ItemType.Armor || subItem.type == ItemType.Overshield || subItem.type == ItemType.Shield) needsTypeCmp = true;
            }
            if (type == ItemType.Armor || type == ItemType.Overshield || type == ItemType.Shield) needsTypeCmp = true;
            if (type == ItemType.Payload ||
                type == ItemType.Toy     ||
                type == ItemType.Tractor ||
                type == ItemType.Disruptor ||
                type == ItemType.Drill) {
                // Payload-like items sort by type, then by payload category, then by quality.
                // Quality is written as 10 - quality so that higher quality gives a smaller key
                // and comes first. This branch writes only the cache; the result is read back from
                // the cache below.
                compareStrings[name] = String.Format(payloadCompareString,
                                                     Convert.ToInt16(sortedTypes.IndexOf(type)),
                                                     Convert.ToInt16(subItemType),
                                                     Convert.ToInt16(techType),
                                                     PayloadCategory(),
                                                     (10 - Convert.ToInt16(quality)),
                                                     name);
            } else if (needsTypeCmp == true) {
                // Underleveled items lose 10 quality points here, so 20 - qualityCmp grows by 10
                // and they sort after every item of the same kind that is not underleveled. For
                // example, quality 5 gives "015", but "025" when underleveled.
                qualityCmp = (int)quality;
                if (IsUnderleveled() == true) qualityCmp -= 10;
                // Armor, overshields and shields put damage type and required level ahead of
                // quality, so they group by resistance and level before quality.
                category = String.Format(compareString,
                                         Convert.ToInt16(sortedTypes.IndexOf(type)),
                                         Convert.ToInt16(subItemType),
                                         Convert.ToInt16(techType),
                                         Convert.ToInt16(ammoType),
                                         Convert.ToInt16(damageType),
                                         Convert.ToInt16(requireLevel),
                                         Convert.ToInt16(currencyType),
                                         (20 - Convert.ToInt16(qualityCmp)),
                                         Convert.ToInt16(commandType),
                                         name);
                compareStrings[name] = category;
            } else {
                qualityCmp = (int)quality;
                if (IsUnderleveled() == true) qualityCmp -= 10;
                // All other items place fuel type ahead of quality, and damage type after quality
                // and currency.
                category = String.Format(compareString,
                                        Convert.ToInt16(sortedTypes.IndexOf(type)),
                                        Convert.ToInt16(subItemType),
                                        Convert.ToInt16(techType),
                                        Convert.ToInt16(ammoType),
                                        Convert.ToInt16(fuelType),
                                        (20 - Convert.ToInt16(qualityCmp)),
                                        Convert.ToInt16(currencyType),
                                        Convert.ToInt16(damageType),
                                        Convert.ToInt16(commandType),
                                        name);
                compareStrings[name] = category;
            }
            category = compareStrings[name];
        }
        return category;
    }

    /// <summary>
    /// Comparison delegate for List.Sort, as used on inventory effects in ApplyEffect. Only objects
    /// whose runtime type equals Item are compared by key. A non-Item sorts before an Item, and two
    /// non-Items count as equal.
    /// </summary>
    static public int Compare(object a, object b)
    {
        var x = UnityScript.Lang.UnityRuntimeServices.GetTypeOf(a);
        var y = UnityScript.Lang.UnityRuntimeServices.GetTypeOf(b);
        int cmp = 0;
        if (!RuntimeServices.EqualityOperator(x, typeof(Item)) && !RuntimeServices.EqualityOperator(y, typeof(Item))) return cmp;
        if (!RuntimeServices.EqualityOperator(x, typeof(Item))) return -1;
        if (!RuntimeServices.EqualityOperator(y, typeof(Item))) return 1;
        var itemA = (Item)RuntimeServices.Coerce(a, typeof(Item));
        var itemB = (Item)RuntimeServices.Coerce(b, typeof(Item));
        // A destroyed or null Item compares as an empty key, which sorts ahead of every real key.
        var aString = !itemA ? String.Empty : itemA.ComparisonString();
        var bString = !itemB ? String.Empty : itemB.ComparisonString();
        cmp = aString.CompareTo(bString);
        return cmp;
    }

    public virtual void OnApplicationQuit() {
        isQuitting = true;
    }
    public virtual void OnDestroy() {
        isDestroying = true;
    }
    public virtual bool IsInstantiated() {
        return isInstantiated;
    }
    /// <summary>
    /// Receives the events this item subscribed to in Awake. Only events from another item with the
    /// same owner are handled, so cooldowns and mission aborts never cross between units.
    /// </summary>
    public virtual void OnEvent(RegistrarEvent @event)
    {
        if (!@event.obj1) return;
        GameObject payload = @event.obj1;
        Item item = payload.GetComponent<Item>();
        if (!item) return;
        if (item == this) return;
        if (item.owner != owner) return;
        ZigEvent zigEvent = @event.eventName;
        if (zigEvent  == ZigEvent.AbortedMission) {
            // An aborted mission whose name matches involvesMission removes this mission item from
            // its inventory, unequipping it first if it sits in a port, and then returns it to the
            // pool.
            if (involvesMission && involvesMission.name == item.name) {
                if (ownerInventory) {
                    if (inUseByPort) ownerInventory.Unequip(this);
                    ownerInventory.RemoveItem(this);
                }
                Recycle();
            }
        } else if (zigEvent == ZigEvent.SharedCooldown) {
            if (sharedCooldowns == null || sharedCooldowns.Length == 0) return;
            // For each shared cooldown group that both items have, the block ends at the earlier
            // of the two items' cooldown end times. Example: at time 100, with the other item's
            // cooldown at 5 and this item's at 3, the end is 103 less one frame's deltaTime. The
            // timer is only ever extended, never shortened.
            for (var i=0; i<sharedCooldowns.Length; i++) {
                foreach (SharedCooldown sharedCooldown in item.sharedCooldowns) {
                    if (sharedCooldown != sharedCooldowns[i]) continue;
                    // This item is activated while another item is still on cooldown -- extend the cooldown 'til the minimum of either item's cooldown
                    var otherCooldown = Time.time + item.Cooldown();
                    var thisCooldown = Time.time + Cooldown();
                    var cooldown = thisCooldown < otherCooldown ? thisCooldown : otherCooldown;
                    cooldown -= Time.deltaTime;
                    if (cooldown > sharedCooldownTimer) sharedCooldownTimer = cooldown;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs once per instantiated object, before it is pooled. It fixes the snapshots that Recycle
    /// restores, assigns an id, subscribes to events and caches components. The steps run in order
    /// because SetDamageType reads prefabTD, which must be cached first.
    /// </summary>
    public virtual void Awake() {
        isInstantiated = true;
        // Example: requireLevel 20 with a level cap of 40 gives 0.5, which CostMultiplier uses to
        // blend the price toward four times its base.
        if (requireLevel>1) levelCostMultiplier = requireLevel/(KillCount.registeredLevelCap * 1f);
        else levelCostMultiplier = 1;
        // A weapon shows its ammo's icon. At this point no mutated ammo instance exists yet, so
        // this reads the subItem asset.
        if (type == ItemType.Weapon) image = GetSubItem().image;
        // Unity's Instantiate appends "(Clone)"; stripping it keeps originalName equal to the
        // asset name, which Recycle restores and which the pool and registries are keyed by.
        if (originalName == null || originalName == String.Empty) originalName = Regex.Replace(name, @"\(Clone\)$", String.Empty);
        originalStackIndex = stackIndex;
        originalDescription = description;
        originalRequireLevel = requireLevel;
        originalBorderColor = borderColor;
        originalQuality = quality;
        originalQualityMutator = qualityMutator;
        originalMutator = mutator;
        originalPrefab = prefab;
        originalImage = image;
        originalSubItem = subItem;
        originalMaxDurability = maxDurability;
        originallyLimitedVendorSupply = limitedVendorSupply;
        ctime = Zigfrak.startTime;
        // Items limited to one per inventory use their name as id. Other items get creation time
        // plus the absolute instance id, generated only when id is an empty string.
        if (itemLimit == 1) id = originalName;
        else if (id == String.Empty) id = ctime + "::" + Mathf.Abs(GetInstanceID());
        if (involvesMission) Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
        // A mission item with no areas of its own takes the mission's areas. Non-empty areas are
        // then pushed down to any spawner components on the same object that lack their own.
        if (involvesMission && requireAreas.Length == 0 && involvesMission.requireAreas != null && involvesMission.requireAreas.Length != 0) requireAreas = involvesMission.requireAreas;
        if (requireAreas != null && requireAreas.Length != 0) {
            foreach (UnitSpawner unitSpawner in GetComponents<UnitSpawner>()) {
                if (unitSpawner.requireAreas == null || unitSpawner.requireAreas.Length == 0) unitSpawner.requireAreas = requireAreas;
            }
            foreach (AreaPrefabSpawner areaPrefabSpawner in GetComponents<AreaPrefabSpawner>()) {
                if (areaPrefabSpawner.requireAreas == null || areaPrefabSpawner.requireAreas.Length == 0) areaPrefabSpawner.requireAreas = requireAreas;
            }
            foreach (AreaPickupSpawner areaPickupSpawner in GetComponents<AreaPickupSpawner>()) {
                if (areaPickupSpawner.requireAreas == null || areaPickupSpawner.requireAreas.Length == 0) areaPickupSpawner.requireAreas = requireAreas;
            }
        }
        // A weapon marked to inherit from its ammo always mutates (chance 1) using the ammo's
        // mutator set and quality chance, and has no quality mutator set of its own.
        if (type == ItemType.Weapon && inheritMutatorsFromAmmo) {
            mutationChance = 1;
            mutatorSet = subItem.mutatorSet;
            qualityMutationChance = subItem.qualityMutationChance;
            qualityMutatorSet = null;
        }
        if (sharedCooldowns != null && sharedCooldowns.Length !=0 ) Zigfrak.Sub(ZigEvent.SharedCooldown, gameObject);
        mission = GetComponent<Mission>();
        if (prefab) prefabTD = prefab.GetComponent<TakeDamage>();
        SetDamageType();
        cooldownEffectName = cooldownString + originalName;
        armor = GetComponent<Armor>();
    }

    /// <summary>
    /// Returns the item to the pool in its authored state, or destroys it when it is a mission item
    /// or no ItemRecycler exists. The isDestroying guard keeps a second call from running after
    /// destruction has begun.
    /// </summary>
    public virtual void Recycle() {
        if (isDestroying) return;
        if (type == ItemType.Mission || ItemRecycler.current == null) {
            isDestroying = true;
            UnityEngine.Object.Destroy(gameObject);
        }
        else {
            // we're going to kill any persistent effects that may be expiring
            if (type == ItemType.Effect || type == ItemType.Powerup) {
                if (ownerInventory != null) {
                    Zigfrak.Throw(ZigEvent.EffectExpired, gameObject, null);
                    ownerInventory.effects.Remove(this);
                }
            }

            // Clearing the last-used time makes CooldownRemaining report 0 for the next user of
            // this pooled object.
            lastUsedTime = 0;
            stackIndex = originalStackIndex;
            borderColor = originalBorderColor;
            description = originalDescription;
            requireLevel = originalRequireLevel;
            // This recomputes the multiplier as requireLevel divided by the cap even for a level
            // of 1 or less, where Awake used 1.
            levelCostMultiplier = requireLevel/(KillCount.registeredLevelCap * 1f);
            maxDurability = originalMaxDurability;
            durability = maxDurability;
            owner = null;
            ownerInventory = null;
            unopened = true;
            locked = false;
            inUseByPort = null;
            wasMutated = false;
            name = originalName;
            quality = originalQuality;
            mutator = originalMutator;
            qualityMutator = originalQualityMutator;
            // The mutated ammo instance belongs only to this weapon, so it is pooled with it
            // before the reference is dropped.
            if (subItemInstance) {
                subItemInstance.Recycle();
                subItemInstance = null;
            }
            limitedVendorSupply = originallyLimitedVendorSupply;
            prefab = originalPrefab;
            subItem = originalSubItem;
            image = originalImage;
            isCooldown = false;
            if (itemLimit == 1) id = name;
            // Lets other components on the object clear their own per-use state; objects without a
            // ResetStates receiver are not an error.
            SendMessage("ResetStates", SendMessageOptions.DontRequireReceiver);
            ItemRecycler.current.AddItem(this);
        }
    }
    /// <summary>
    /// Schedules the same recycling after a delay, through the DestroyWithMethod helper.
    /// </summary>
    public virtual void Recycle(float time) {
        Zigfrak.DestroyWithMethod(gameObject, DestroyMethod.RecycleItem, time);
    }

    public virtual double CTime() { return ctime; }
    public virtual void SetCTime(double time) { ctime = time; }
    public virtual float ActivationTime() { return activationTime; }
    public virtual void UpdateActivationTime() { activationTime = Time.time; }

    /// <summary>
    /// Registers the Resources path for an item name, for Spawn. Items with useMinmax are also
    /// indexed in minmaxDrops by each dropping profile's name and by each extra name in
    /// droppedByNames.
    /// </summary>
    static public void InitializeItem(Item item, string path) {
        itemPaths[item.name] = path;
        if (item.useMinmax) {
            foreach (var unitProfile in item.droppedBy) {
                minmaxDrops[unitProfile.name] = item;
            }
            if (item.droppedByNames != null) {
                foreach (var droppedByName in item.droppedByNames) {
                    minmaxDrops[droppedByName] = item;
                }
            }
        }
    }

    /// <summary>
    /// Returns a usable instance of the named item, or null when the pool has none and no path is
    /// registered. Pooled instances are preferred once the game has started; otherwise the asset is
    /// loaded and cloned, and the clone is renamed so it carries no "(Clone)" suffix.
    /// </summary>
    static public Item Spawn(string itemName) {
        if (Zigfrak.started && ItemRecycler.current) {
            var instance = ItemRecycler.current.Activate(itemName);
            if (instance != null) {
                instance.UpdateActivationTime();
                return instance;
            }
        }
        if (!itemPaths.ContainsKey(itemName)) return null;
        var path = itemPaths[itemName];
        var item = (Item)Resources.Load(path, typeof(Item));
        var clone = Instantiate(item) as Item;
        clone.name = itemName;
        clone.UpdateActivationTime();
        return clone;
    }

    /// <summary>
    /// Durability as a whole percentage, rounded down. Example: 7550 of 10000 gives 75.5, returned
    /// as 75.
    /// </summary>
    public virtual float Durability() {
        var percent = durability/maxDurability;
        percent *= 100;
        return Mathf.Floor(percent);
    }

    /// <summary>
    /// Mutators that are already set, for example authored on the asset or assigned before this
    /// call, are applied as they are; a random selection happens only when neither is set.
    /// </summary>
    public virtual void Mutate() {
        var self = this;
        if (wasMutated) return;
        if (!mutator && !qualityMutator) self.SelectMutations();
        ApplyMutations();
    }

    /// <summary>
    /// Each roll passes when Random.value is at or below the chance. Example: with chance 0.25, a
    /// roll of 0.3 selects no mutator. The mutator is then picked uniformly from the set.
    /// </summary>
    void SelectMutations() {
        if (wasMutated) return;
        if (mutatorSet && !(UnityEngine.Random.value*1 > mutationChance)) mutator = mutatorSet.mutators[UnityEngine.Random.Range(0, mutatorSet.mutators.Length)];
        if (qualityMutatorSet && !(UnityEngine.Random.value*1 > qualityMutationChance)) qualityMutator = qualityMutatorSet.mutators[UnityEngine.Random.Range(0, qualityMutatorSet.mutators.Length)];
    }

    /// <summary>
    /// Starter items are never mutated: any assigned mutators are cleared. For others the quality
    /// mutator runs before the regular one, so its name and quality changes come first.
    /// </summary>
    public virtual void ApplyMutations() {
        if (isStarterItem) {
            qualityMutator = null;
            mutator = null;
        } else {
            if (wasMutated) return;
            if (qualityMutator) ApplyMutator(qualityMutator);
            if (mutator) ApplyMutator(mutator);
            if (itemLimit == 1) id = name;
            // A weapon firing ordinary ammo gets its own ammo instance, carrying the weapon's
            // level and regular mutator. Stats that read GetSubItem, such as range, damage type
            // and crit chance, then reflect the mutation. The instance is parented under the
            // mutant container.
            if (type == ItemType.Weapon && subItem.type == ItemType.Ammo && ammoType != AmmoType.Drone) {
                if (subItemInstance) {
                    subItemInstance.Recycle();
                    subItemInstance = null;
                }
                subItemInstance = Spawn(subItem.name);
                subItemInstance.requireLevel = requireLevel;
                subItemInstance.qualityMutator = null;
                subItemInstance.mutator = mutator;
                subItemInstance.ApplyMutations();
                subItemInstance.transform.parent = ItemMutantContainer.current.transform;
                subItemInstance.SetDamageType();
                image = subItemInstance.image;
            }
            SetDamageType();
        }
    }

    /// <summary>
    /// Applies one mutator to this instance. Name changes happen in the order replace, prefix,
    /// suffix: for example "Blaster" with prefix "Hot" and suffix "Mk2" becomes "Hot Blaster Mk2".
    /// </summary>
    public virtual void ApplyMutator(ItemMutator thisMutator) {
        if (!String.IsNullOrEmpty(thisMutator.replaceName) && thisMutator.replaceName != String.Empty) name = thisMutator.replaceName;
        if (!String.IsNullOrEmpty(thisMutator.prefix) && thisMutator.prefix != String.Empty) name = thisMutator.prefix + " " + name;
        if (!String.IsNullOrEmpty(thisMutator.suffix) && thisMutator.suffix != String.Empty) name = name + " " + thisMutator.suffix;
        if (thisMutator.replaceSubItem && type == ItemType.Weapon) {
            subItem = thisMutator.replaceSubItem;
            image = thisMutator.replaceSubItem.image;
        }
        // Quality moves by incrementQuality, clamped: a sum above 7 becomes Nightmare and a sum
        // below 0 becomes Trash.
        if ((int) quality + thisMutator.incrementQuality > 7) quality = ItemQuality.Nightmare;
        else if ((int) quality + thisMutator.incrementQuality < 0) quality = ItemQuality.Trash;
        else quality = (ItemQuality) ((int) quality + thisMutator.incrementQuality);
        maxDurability *= thisMutator.durabilityModifier;
        durability *= thisMutator.durabilityModifier;
        // The replace arrays are parallel. The first entry matching this ammo type swaps in the
        // prefab and icon at the same index, where those are set.
        if (type == ItemType.Ammo && thisMutator.replaceAmmoTypes != null) {
            for (var i=0; i<thisMutator.replaceAmmoTypes.Length; i++) {
                if (thisMutator.replaceAmmoTypes[i] != ammoType) {
                    continue;
                }
                if (thisMutator.replaceAmmoPrefabs[i]) prefab = thisMutator.replaceAmmoPrefabs[i];
                if (thisMutator.replaceIcons[i]) image = thisMutator.replaceIcons[i];
                break;
            }
        }
        if (type == ItemType.Shield) {
            var shield = GetComponent<Shield>();
            // A shield mutator with a damage type changes the resistance and takes the first
            // replacement icon. Mitigation and the regeneration values are then scaled by the
            // mutator's factors.
            if (thisMutator.damageType != DamageType.None) {
                shield.resistanceType = thisMutator.damageType;
                image = thisMutator.replaceIcons[0];
            }
            shield.mitigation = shield.mitigation * thisMutator.damageModifier;
            shield.regeneration = shield.regeneration * thisMutator.regenerationModifier;
            shield.healthRegeneration = shield.healthRegeneration * thisMutator.healthRegenerationModifier;
            shield.regenDelay = shield.regenDelay * thisMutator.cooldownModifier;
            if (thisMutator.debuff) subItem = thisMutator.debuff;
            if (thisMutator.depletionEffect) shield.depletionEffect = thisMutator.depletionEffect;
        }
        // A requireLevel of 0 stays 0. Otherwise the level shifts by the quality step plus
        // adjustLevel within 1 and the cap; example: level 10, increment 1, adjust 2 gives 13.
        if (requireLevel != 0) requireLevel = Mathf.Clamp(requireLevel + thisMutator.incrementQuality + thisMutator.adjustLevel, 1, KillCount.registeredLevelCap);
        levelCostMultiplier = requireLevel/(KillCount.registeredLevelCap * 1f);
        wasMutated = true;
        // Every mutated item is marked as limited vendor supply; Recycle restores the authored
        // value.
        limitedVendorSupply = true;
        // The cooldown effect title follows the mutated name, so the name check against
        // cooldownEffect still matches after a rename.
        cooldownEffectName = cooldownString + name;
    }

    public virtual bool InRequiredArea() { return UniversalSpawnSettings.InRequiredArea(requireAreas); }
    /// <summary>
    /// CooldownRemaining returns exactly 0 once time has passed the end, so the equality test is
    /// reliable.
    /// </summary>
    public virtual bool IsCooldownOver() {
        var cooldown = CooldownRemaining();
        return cooldown == 0;
    }

    public virtual void IssueUnequippedUtilWarning() {
        StatusConsole.Write(name + " must be equipped first! (See Equipped Util tab)", Zigfrak.game.red);
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        Zigfrak.playerInventory.drawInventory = true;
        Zigfrak.playerInventory.drawEquipped = true;
    }

    public virtual void IssueLevelWarning() {
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        StatusConsole.Write("You must reach level " + requireLevel + " to use " + name + ".", Zigfrak.game.red);
    }

    public virtual void IssueUsedWhileDockedWarning() {
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        StatusConsole.Write("Can't use " + name + " while docked.", Zigfrak.game.red);

    }

    static public void IssueTechTypeWarning(TechType haveTech, TechType requireTech) {
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        StatusConsole.Write("Can't mix " + haveTech + " and " + requireTech + " tech.", Zigfrak.game.red);
    }

    static public void IssuePortMismatchWarning(WeaponPortClass haveClass, WeaponPortClass requireClass) {
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        StatusConsole.Write("Can't equip " + haveClass + " item in " + requireClass + " port.", Zigfrak.game.red);
    }

    public virtual void IssueDisabledWarning() {
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        StatusConsole.Write("Can't engage " + name + " while disabled.", Zigfrak.game.red);
    }

    public virtual void IssueCloakedWarning() {
        Zigfrak.PlayClip(Zigfrak.game.errorSound);
        StatusConsole.Write("Can't engage " + name + " while cloaked.", Zigfrak.game.red);
    }

    /// <summary>
    /// Uses this item from the given inventory and returns whether the use went through. The checks
    /// run in the order cooldown, required area, level, then docked or disabled state; each failure
    /// returns false and only warns when the inventory's owner is the player. A successful use
    /// stamps the cooldown, runs the action for the item's type and may show a cooldown effect.
    /// </summary>
    public virtual bool ConsumeFromInventory(Inventory inventory) {
        if (!this || !inventory) return false;
        bool playerInventory = owner == Zigfrak.player;
        // Player port items not yet in a port are equipped into their matching port as part of the
        // use; engines are equipped with no port transform.
        if (playerInventory && inUseByPort == null ) {
            switch (type) {
                case ItemType.Tractor:
                    inventory.EquipInPort(this, Zigfrak.playerUnit.tractorPort.transform);
                    break;
                case ItemType.Disruptor:
                    inventory.EquipInPort(this, Zigfrak.playerUnit.disruptorPort.transform);
                    break;
                case ItemType.Drill:
                    inventory.EquipInPort(this, Zigfrak.playerUnit.drillPort.transform);
                    break;
                case ItemType.Engine:
                    inventory.EquipInPort(this, null);
                    break;
                case ItemType.Hyperdrive:
                    inventory.EquipInPort(this, Zigfrak.playerInventory.jumpPort.transform);
                    break;
            }
        }

        if (!IsCooldownOver()) {
            if (owner == Zigfrak.player) StatusConsole.Write("Item is cooling down:", this);
            return false;
        }
        if (!InRequiredArea()) {
            if (playerInventory) {
                var areasString = requireAreas.Length != 1 ? "Requires areas: " : "Requires area: ";
                StatusConsole.Write(areasString + String.Join(", ", requireAreas));
            }
            return false;
        }
        if (!inventory.ItemMeetsLevelReq(this)) {
            if (playerInventory) IssueLevelWarning();
            return false;
        }
        var damage = inventory.transform.GetComponent<TakeDamage>();
        // Payload-like items cannot be used while docked unless they belong to a mission. No item
        // can be used while the unit is disabled and undocked, unless canUseWhileDisabled is set.
        if (!canUseWhileDisabled) {
            if (!involvesMission && inventory.dock != null) {
                if (type == ItemType.Payload ||
                    type == ItemType.Toy     ||
                    type == ItemType.Tractor ||
                    type == ItemType.Disruptor) {
                    if (inventory.dock.dockingState == DockingState.Docked) {
                        if (playerInventory) IssueUsedWhileDockedWarning();
                        return false;
                    }
                }
            }
            if (inventory.dock != null && damage != null && damage.IsUnitDisabled() && inventory.dock.dockingState != DockingState.Docked) {
                if (playerInventory) StatusConsole.Write("You can't use that while disabled.", Zigfrak.game.red);
                return false;
            }
        }
        // Armor, overshields and cloaks do not start their cooldown here; every other type does,
        // including types that have no action below.
        if (type != ItemType.Armor && type != ItemType.Overshield && type != ItemType.Cloak) SetLastUsedTime();
        // An equipped cloak fires a use event. An unequipped one, like unequipped ammo and
        // weapons, becomes the inventory's pending item, which leaves the next step to the
        // inventory.
        if (type == ItemType.Cloak) {
            if (inUseByPort) Zigfrak.Throw(ZigEvent.UsedItem, gameObject, null);
            else inventory.pendingItem = this;
        }
        if (type == ItemType.Pet) Zigfrak.Throw(ZigEvent.UsedItem, gameObject, null);
        if (type == ItemType.Payload ||
            type == ItemType.Toy     ||
            type == ItemType.Tractor ||
            type == ItemType.Disruptor) {
            Zigfrak.Throw(ZigEvent.UsedItem, gameObject, null);
            // The sub-item is the payload's product: an effect is applied to the inventory
            // directly, and any other item is spawned and added unless the inventory is at its
            // limit. A spawn the inventory refuses goes straight back to the pool.
            if (subItem) {
                if (subItem.type == ItemType.Effect) {
                    subItem.ApplyEffect(inventory, subItem.timeToLive);
                } else {
                    if (!inventory.HaveLimitForItem(subItem)) {
                        var instance = Spawn(subItem.name);
                        if (!inventory.AddItem(instance)) instance.Recycle();
                    }
                }
            }
            // Stackable payloads use up one unit per use. Example: at stackIndex 1 the count drops
            // to 0, so the item leaves the inventory and is recycled.
            if (stackSize != 0) {
                --stackIndex;
                if (stackIndex <= 0) {
                    inventory.RemoveItem(this);
                    Recycle();
                }
            }
        } else if (type == ItemType.Ammo) {
            if (!inUseByPort) inventory.pendingItem = this;
        } else if (type == ItemType.Weapon) {
            if (inUseByPort) {
                // An equipped weapon fires by setting its gunner's trigger, but only once the
                // gunner's next-blast time has passed; using it again while the gunner is between
                // shots does nothing.
                foreach (WeaponPort port in inventory.weaponPorts) {
                    if (port.item == this) {
                        if (port.instance) {
                            var gunner = port.instance.GetComponent<Gunner>();
                            if (Time.time > gunner.nextBlast) {
                                gunner.isOn = true;
                                gunner.triggerDown = true;
                            }
                        }
                        break;
                    }
                }
            } else inventory.pendingItem = this;
        } else if (type == ItemType.Hyperdrive) {
            if (inUseByPort) {
                Jump.Engage();
            } else {
                var jumpPort = inventory.GetComponent<JumpDrivePort>();
                EquipJumpDrive.EquipInPortFromInventory(this, jumpPort, inventory);
            }
        } else if (type == ItemType.Template) {
            // A template in the player's template inventory opens a quantity prompt unless the
            // product is already at its limit; in any other inventory it starts learning.
            if (inventory == Zigfrak.game.playerTemplates) {
                if (!Zigfrak.playerInventory.HaveLimitForItem(subItem)) {
                    InventoryUI.pendingTemplateQuantity = 1;
                    InventoryUI.pendingTemplateScrollPos.y = 0;
                    var template = GetComponent<Template>();
                    template.SetPending();
                }
            } else ProductionPipeline.StartLearning(this);
        } else if (type == ItemType.Command) {
            gameObject.SendMessage("OnKeypress", null, SendMessageOptions.DontRequireReceiver);
        }
        // After a use that left a cooldown running, the player gets a visible cooldown effect.
        // Weapons and mining lasers are excluded here; SetLastUsedTime handles weapons. A live
        // effect from an earlier use is removed first, so only one shows per item.
        if (showCooldown && owner == Zigfrak.player && !IsCooldownOver() && GetComponent<MiningLaserEffect>() == null && type != ItemType.Weapon) {
            if (cooldownEffect != null && cooldownEffect.gameObject.activeInHierarchy && cooldownEffect.name == cooldownEffectName) {
                Zigfrak.playerInventory.RemoveItem(cooldownEffect);
                cooldownEffect.Recycle();
                cooldownEffect = null;
            }
            // The effect lasts exactly the remaining cooldown, inherits this item's icon and
            // quality, and is flagged as a debuff so it is shown as one.
            cooldownEffect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, CooldownRemaining(), cooldownEffectName);
            if (cooldownEffect) {
                cooldownEffect.description = String.Empty;
                cooldownEffect.timeToLive = CooldownRemaining();
                cooldownEffect.isDebuff = true;
                cooldownEffect.image = image;
                cooldownEffect.quality = quality;
            }
        }
        return true;
    }

    /// <summary>
    /// The shorter overloads default the title to this item's name and the damage type to None.
    /// </summary>
    public virtual Item ApplyEffect(Inventory inventory, float ttl) {
        return ApplyEffect(inventory, ttl, name, DamageType.None);
    }
    public virtual Item ApplyEffect(Inventory inventory, float ttl, DamageType dtype) {
        return ApplyEffect(inventory, ttl, name, dtype);
    }
    public virtual Item ApplyEffect(Inventory inventory, float ttl, string title) {
        return ApplyEffect(inventory, ttl, title, DamageType.None);
    }
    /// <summary>
    /// Spawns a fresh instance of this effect into the inventory, titled with the given name, and
    /// returns it; returns null when the target is not an active combat unit, or when a debuff
    /// would land on the docked player.
    /// </summary>
    public virtual Item ApplyEffect(Inventory inventory, float ttl, string title, DamageType dtype) {
        if (inventory == null || inventory.gameObject == null || !inventory.gameObject.activeInHierarchy
            || !inventory.combatUnit) return null;
        if (isDebuff && inventory == Zigfrak.playerInventory && Zigfrak.playerDock.dockingState == DockingState.Docked) return null;
        Item effect = null;
        // Stale entries, whether destroyed or inactive pooled objects, are nulled and then removed
        // in one pass, so the effect list holds only live effects before the new one is added.
        for (var i=0; i<inventory.effects.Count; i++) {
            effect = inventory.effects[i];
            if (effect == null || effect.gameObject == null || !effect.gameObject.activeInHierarchy) {
                inventory.effects[i] = null;
            }
        }
        inventory.effects.RemoveAll(Zigfrak.ObjectIsNull);
        if (inventory == null || inventory.gameObject == null) return null;
        var instance = Spawn(name);
        if (instance == null || instance.gameObject == null) {
            Debug.LogWarning("BUG? Could not spawn effect named " + name);
            return null;
        }
        if (!instance.gameObject.activeInHierarchy) {
            Debug.LogError("BUG: Spawned effect '" + name + "' is inactive (weird?)");
            return null;
        }
        instance.transform.name = title;
        instance.transform.parent = inventory.transform;
        instance.transform.localPosition = Vector3.zero;
        instance.owner = inventory.transform;
        instance.ownerInventory = inventory;
        instance.timeToLive = ttl;
        // A ttl of 0 means the effect never expires on its own; otherwise it is recycled after ttl
        // seconds. Because SetLastUsedTime stamps the start below, TimeToLive counts down from
        // ttl.
        if (ttl != 0) Zigfrak.DestroyWithMethod(instance.gameObject, DestroyMethod.RecycleItem, ttl);
        // Example: the title "Cooldown: Blaster" starts with cooldownString and is longer than it,
        // so the effect is flagged as a cooldown; the bare prefix alone is not.
        instance.IsCooldown(title.Length > cooldownString.Length && title.Substring(0,cooldownString.Length) == cooldownString);
        instance.SetDamageType(dtype);
        instance.SetLastUsedTime();
        inventory.effects.Add(instance);
        // Re-sorting keeps the effect list in ComparisonString order after each addition.
        inventory.effects.Sort(Compare);
        instance.StartCoroutine(instance.EffectWarning(inventory));
        instance.SendMessage("ApplyToUnit", inventory.combatUnit, SendMessageOptions.DontRequireReceiver);

        return instance;
    }

    /// <summary>
    /// Records the damage carried by this effect and folds in any other effect of the same name on
    /// the same inventory. Their amounts are added to this one and the others are recycled.
    /// Example: existing amounts of 30 and 20 with a new 50 leave one effect carrying 100.
    /// </summary>
    public virtual void SetEffectInfo(int damage, TakeDamage dealerTD, TakeDamage targetTD) {
        Zigfrak.Throw(ZigEvent.EffectApplied, gameObject, dealerTD.gameObject);
        var myInfo = GetComponent<DamageHitInfo>();
        if (myInfo) {
            myInfo.amount = damage;
            myInfo.dealerTD = dealerTD;
            myInfo.targetTD = targetTD;
        }
        var parentInventory = ownerInventory;
        if (!parentInventory) return;
        var self = this;
        var destroyList = new List<Item>();
        for (var i=0; i<parentInventory.effects.Count; i++) {
            var effect = parentInventory.effects[i];
            if (!effect || effect.name != name || effect == self) {
                continue;
            }
            var effectInfo = effect.GetComponent<DamageHitInfo>();
            if (!effectInfo) {
                continue;
            }
            myInfo.amount = myInfo.amount + effectInfo.amount;
            destroyList.Add(effect);
        }
        // Recycling waits until after the loop so that the effect list is not changed while it is
        // being indexed.
        foreach (Item item in destroyList) {
            item.Recycle();
        }
        destroyList.Clear();
        destroyList = null;
    }

    /// <summary>
    /// Announces the effect after a short delay. It writes to the combat console only when the
    /// effect's position is in front of the main camera (screen z above 0). For player debuffs it
    /// also writes a status line naming the dealer when one is known.
    /// </summary>
    public virtual IEnumerator EffectWarning(Inventory inventory) {
        yield return new WaitForSeconds(0.125f);
        if (Camera.main) {
            var screenPos = Camera.main.WorldToScreenPoint(transform.position);
            if (!(screenPos.z <= 0)) CombatConsole.Write(name, GUIColor(), owner);
        }
        if (inventory != Zigfrak.playerInventory) yield break;
        if (!isDebuff) yield break;
        var damageHitInfo = GetComponent<DamageHitInfo>();
        string message = null;
        if (damageHitInfo && damageHitInfo.dealerTD) message = "Affected by " + damageHitInfo.dealerTD.name + "'s";
        else message = "Affected by";
        StatusConsole.Write(message, this);
    }

    /// <summary>
    /// Attaches an effect to a bare transform with no inventory: no effect list, owner or cooldown
    /// flag is set, and a ttl of 0 again means no automatic expiry.
    /// </summary>
    public virtual Item ApplyEffect(Transform target, float ttl) {
        var position = target.position;
        var instance = Spawn(name);
        if (instance == null) {
            Debug.LogWarning("Could not spawn effect named " + name);
            return null;
        }
        instance.SetLastUsedTime();
        instance.transform.parent = target;
        instance.transform.localPosition = Vector3.zero;
        instance.timeToLive = ttl;
        if (ttl != 0) Zigfrak.DestroyWithMethod(instance.gameObject, DestroyMethod.RecycleItem, ttl);
        if (Camera.main && !(Camera.main.WorldToScreenPoint(position).z <= 0)) CombatConsole.Write(name, instance.GUIColor(), instance.owner);
        return instance;
    }

    /// <summary>
    /// Breaks the item into loot from its loot tables, added to the owning inventory, then removes
    /// and recycles the item. Cargo and components repeat the loot once per stacked unit: a stack
    /// of 5 applies every table 5 times.
    /// </summary>
    public virtual bool Discombobulate() {
        if (!canDiscomb) return false;
        if (!ownerInventory) return false;
        var lootTableSets = Discomb.current.LootTablesForItem(this);
        var repeatCount = (type == ItemType.Cargo || type == ItemType.Component) && stackIndex > 1 ? stackIndex : 1;
        for (var i = 0; i < repeatCount; i++) {
            foreach (LootTableSet lootTableSet in lootTableSets) {
                lootTableSet.AddItemsToInventory(ownerInventory);
            }
        }
        StatusConsole.Write("Discombobulated:", this);
        ownerInventory.RemoveItem(this);
        Recycle();
        return true;
    }

    public virtual void SetLastUsedTime() { SetLastUsedTime(true); }

    /// <summary>
    /// Stamps the use time and, when asked, broadcasts a SharedCooldown event so that same-owner
    /// items sharing a group extend their own timers in OnEvent.
    /// </summary>
    public virtual void SetLastUsedTime(bool withSharedCooldowns) {
        if (!this) return;
        lastUsedTime = Time.time;
        if (withSharedCooldowns && sharedCooldowns != null && sharedCooldowns.Length != 0) {
            Zigfrak.Throw(ZigEvent.SharedCooldown, gameObject, null);
        }
        // Commands, and player weapons that are not grenades, show a cooldown effect only when the
        // cooldown is 10 seconds or more; shorter ones show none.
        if (type == ItemType.Command || (owner == Zigfrak.player && type == ItemType.Weapon && ammoType != AmmoType.Grenade)) {
            if (!(Cooldown() < 10)) { // don't tax short cooldown items
                if (cooldownEffect != null && cooldownEffect.gameObject.activeInHierarchy && cooldownEffect.name == cooldownEffectName) {
                    Zigfrak.playerInventory.RemoveItem(cooldownEffect);
                    cooldownEffect.Recycle();
                    cooldownEffect = null;
                }
                cooldownEffect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, CooldownRemaining(), cooldownEffectName);
                if (cooldownEffect) {
                    cooldownEffect.description = String.Empty;
                    cooldownEffect.timeToLive = CooldownRemaining();
                    cooldownEffect.isDebuff = true;
                    cooldownEffect.image = image;
                    cooldownEffect.quality = quality;
                }
            }
        }
    }
    public virtual void ClearLastUsedTime() { lastUsedTime = 0; }

    public virtual int BuyCost() { return BuyCostForQuality((int)quality); }
    /// <summary>
    /// Equipping costs a tenth of the buy price, truncated: a buy price of 875 gives 87.
    /// </summary>
    public virtual int EquipCost() { return (int)(BuyCost() * 0.1f); }

    /// <summary>
    /// Prices this item as if it had the given quality. Icosphere and Flax items cost baseCost
    /// flat. Example, assuming a level cap of 40: baseCost 100, quality 3 and requireLevel 20 give
    /// 875; half a stack gives 437.5; a mutator adds half, giving 656.25; a weapon multiplies by
    /// 2.5, giving 1640 after rounding down.
    /// </summary>
    public virtual int BuyCostForQuality(int itemQuality) {
        if (currencyType == CurrencyType.Icosphere || currencyType == CurrencyType.Flax) return baseCost;
        var cost = baseCost * CostMultiplier(itemQuality);
        if (stackSize != 0 && stackIndex != 0) {
            var stack = (float) stackSize;
            var index = (float) stackIndex;
            cost *= index / stack;
        }
        var actualMutations = 0.0f;
        if (mutator) actualMutations += cost * 0.5f;
        if (qualityMutator) actualMutations += cost * 0.5f;
        if (actualMutations != 0) cost += actualMutations;
        if (type == ItemType.Weapon) cost *= 2.5f;
        // Ammo scales by the player's level over the cap, so ammo for a player at half the cap
        // costs half.
        if (type == ItemType.Ammo) cost *= Zigfrak.playerKC.GetMetric(Metric.Level)*1f/(KillCount.registeredLevelCap * 1f); // ammo does damage which scales with level
        return (int)Mathf.Floor(cost);
    }

    /// <summary>
    /// Reads the required points for one resource from the parallel arrays, taking the first match,
    /// and scales them by the stack fill; a resource not listed costs 0.
    /// </summary>
    public virtual float ResourceCost(ResourceType resourceType) {
        var cost = 0.0f;
        var i = 0;
        foreach (var thisResource in requireResourceTypes) {
            if (thisResource == resourceType) {
                cost = requireResourcePoints[i];
                break;
            }
            i++;
        }
        if (stackSize != 0 && stackIndex != 0) {
            var stack = (float) stackSize;
            var index = (float) stackIndex;
            cost *= index / stack;
        }
        return Mathf.Floor(cost);
    }

    /// <summary>
    /// Ammo and Flax items cannot be sold. Qualities above 4 are priced as quality 4, weapons
    /// bought with ordinary currency are halved, and the result is 75% rounded down. Example: a
    /// quality 3 weapon with a buy price of 1000 sells for 375.
    /// </summary>
    public virtual int SellPrice() {
        if (type == ItemType.Ammo || currencyType == CurrencyType.Flax) return 0;
        var cost = 0.0f;
        if ((int)quality > 4) cost = BuyCostForQuality(4);
        else cost = BuyCost();
        if (type == ItemType.Weapon && currencyType != CurrencyType.Icosphere && currencyType != CurrencyType.DarkMatter) cost *= 0.5f;
        return (int)Mathf.Floor(cost * 0.75f);
    }

    /// <summary>
    /// Quality price factor, blended toward four times itself by the level ratio. Example: factor
    /// 3.5 at ratio 0.5 gives 8.75. Uninstantiated assets have not run Awake, so they compute the
    /// ratio on the fly.
    /// </summary>
    public virtual float CostMultiplier(int itemQuality) {
        if (currencyType == CurrencyType.Icosphere || currencyType == CurrencyType.DarkMatter || currencyType == CurrencyType.Flax) return 1;
        var cost = costCoefs[itemQuality];
        if (requireLevel > 1) {
            float lvlMult;
            if (isInstantiated) lvlMult = levelCostMultiplier;
            else lvlMult = requireLevel/(KillCount.registeredLevelCap * 1f);
            cost = Mathf.Lerp(cost, cost * 4, lvlMult);
        }
        return cost;
    }

    /// <summary>
    /// These multipliers index their tables directly with the quality value.
    /// </summary>
    public virtual float DamageMultiplier() { return damageCoefs[(int) quality]; }
    public virtual float OtherMultiplier() { return otherCoefs[(int) quality]; }
    public virtual float EfficiencyMultiplier() { return efficiencyCoefs[(int) quality]; }
    public virtual float EngineEfficiencyMultiplier() { return engineEfficiencyCoefs[(int) quality]; }
    public virtual float WeaponEfficiencyMultiplier() { return weaponEfficiencyCoefs[(int) quality]; }
    public virtual float WeaponPrecisionMultiplier() { return weaponPrecisionCoefs[(int) quality]; }
    /// <summary>
    /// True for weapons and shields (not drones or bombs) whose required level plus 1.5 per quality
    /// step falls more than 5 below the player's level. Example: level 10 at quality 2 gives 13,
    /// which is underleveled from player level 19 upward.
    /// </summary>
    public virtual bool IsUnderleveled() {
        if (isBomb || (subItem != null && subItem.isBomb)) return false;
        var level = (int) quality;
        var result = (type == ItemType.Weapon || type == ItemType.Shield) && ammoType != AmmoType.Drone && requireLevel > 0 && requireLevel + level * 1.5f < Zigfrak.playerKC.GetMetric(Metric.Level) - 5;
        return result;
    }

    /// <summary>
    /// Colour checks run in priority order, so a mission item shows yellow even when underleveled,
    /// and a debuff shows red whatever its quality. Only items that reach the end are coloured by
    /// their display quality.
    /// </summary>
    public virtual Color GUIColor() {
        if (type == ItemType.Command) return UnityEngine.Color.white;
        if (type == ItemType.Mission) return UnityEngine.Color.white;
        if (involvesMission != null) return Zigfrak.game.yellow;
        if (IsUnderleveled() == true) return new Color(0.3f,0.3f,0.3f,1);
        if (requireLevel > Zigfrak.playerKC.GetMetric(Metric.Level)) return Zigfrak.game.yellow;
        if (isCooldown) return Zigfrak.game.yellow;
        if (isDebuff) return Zigfrak.game.red;
        if (type == ItemType.Powerup || type == ItemType.Effect) return Zigfrak.game.cyan;
        if (techType == TechType.Xenoid || techType == TechType.Artifact || techType == TechType.Hybrid) return Zigfrak.game.magenta;
        if (borderColor != UnityEngine.Color.white) return borderColor;
        if (type == ItemType.Ammo || (type == ItemType.Template && subItem.type == ItemType.Ammo)) return ammoColor;
        Color color = Color.white;
        var quality = DisplayQuality();
        // The colour cycles every four seconds in three equal phases. Example: at 2 seconds the
        // quotient is 0.5, so the colour lies halfway between the second and third entries.
        if (quality == ItemQuality.Opulent || quality == ItemQuality.Nightmare) {
            var color_quotient = (Time.realtimeSinceStartup * 0.25f) % 1;
            Color[] coloropol;
            if (quality == ItemQuality.Nightmare) coloropol = nightmareColors;
            else coloropol = opulentColors;
            if (color_quotient < 0.3333f) color = Color.Lerp(coloropol[0], coloropol[1], color_quotient * 3);
            else if (color_quotient < 0.6666f) color = Color.Lerp(coloropol[1], coloropol[2], (color_quotient-0.3333f)*3);
            else color = Color.Lerp(coloropol[2], coloropol[0], (color_quotient-0.6666f)*3);
        } else color = guiColors[(int) quality];
        return color;
    }
    public virtual Color ShadowColor() { return UnityEngine.Color.black; }
    public virtual Color TintColor() { return (GUIColor() + UnityEngine.Color.white)*0.5f; }
    public virtual Color CurrencyColor() { return CurrencyColor(currencyType); }
    static public Color CurrencyColor(CurrencyType ctype) {
        switch (ctype) {
            case CurrencyType.DarkMatter:
                return Zigfrak.game.indigo;
            case CurrencyType.Voucher:
                return Zigfrak.game.cyan;
            case CurrencyType.Flax:
                return guiColors[5];
            default:
                return Zigfrak.game.green;
        }
    }
    /// <summary>
    /// Tech types are compatible when equal or when either is None. The cross pairs allowed are
    /// Human with Artifact, Hybrid with Artifact, and Hybrid with Human or Xenoid. Human with
    /// Xenoid, and Xenoid with Artifact, are not compatible.
    /// </summary>
    static public bool IsTechCompat(TechType tech1, TechType tech2) {
        return !(tech1 != tech2 &&          !(tech1 == TechType.Human && tech2 == TechType.Artifact) && !(tech1 == TechType.Artifact && tech2 == TechType.Human) &&
                                  !(tech1 == TechType.Hybrid && tech2 == TechType.Artifact) && !(tech1 == TechType.Artifact && tech2 == TechType.Hybrid) &&
                                  !(tech1 == TechType.Human && tech2 == TechType.Hybrid) && !(tech1 == TechType.Xenoid && tech2 == TechType.Hybrid) && !(tech2 == TechType.Human && tech1 == TechType.Hybrid) && !(tech2 == TechType.Xenoid && tech1 == TechType.Hybrid) &&
                                  !(tech1 == TechType.None || tech2 == TechType.None));
    }

    /// <summary>
    /// A weapon reports its ammo's chance. Other items scale the prefab's base chance by the
    /// efficiency coefficient and mutator, capped at 1, or return 0 when the prefab has no
    /// TakeDamage.
    /// </summary>
    public virtual float CritChance() {
        if (type == ItemType.Weapon) return GetSubItem().CritChance();
        var damage = GetTakeDamage();
        if (!damage) return 0;
        var chance = damage.baseCritChance * EfficiencyMultiplier();
        if (mutator) chance *= mutator.critModifier;
        if (chance > 1) chance = 1;
        return chance;
    }

    public virtual float DebuffChance() {
        if (type == ItemType.Weapon) return GetSubItem().DebuffChance();
        var damage = GetTakeDamage();
        if (!damage) return 0;
        var chance = damage.baseDebuffChance * EfficiencyMultiplier();
        if (mutator) chance *= mutator.debuffChanceModifier;
        if (chance > 1) chance = 1;
        return chance;
    }

    public virtual int Damage() { return BaseDamage(false) + BonusDamage(false); }
    public virtual int Damage(bool useUnitLevel) { return BaseDamage(useUnitLevel) + BonusDamage(useUnitLevel); }

    /// <summary>
    /// Extra damage for an equipped, non-drone weapon in a port of its own class and compatible
    /// tech: +150% when the port is primary and its gunner is the camera's target, +50% otherwise.
    /// Example: base 100 gives 150 or 50.
    /// </summary>
    public virtual int BonusDamage(bool useUnitLevel) {
        var damage = 0;
        if (type != ItemType.Weapon) return damage;
        var gunner = GunnerReference();
        if (!gunner) return damage;
        if (requirePortClass != WeaponPortClass.Drone && gunner.port && IsTechCompat(gunner.port.techType, techType) && gunner.port.portClass == requirePortClass) {
            if (requirePortClass == WeaponPortClass.Primary && Zigfrak.game.cameraController.GetTarget() == gunner.transform) damage = (int)(BaseDamage(useUnitLevel) * 1.5f);
            else damage = (int)(BaseDamage(useUnitLevel) * 0.5f);
        }

        return damage;
    }

    /// <summary>
    /// Weapons derive damage from a base of 20 (or overrideDamage) passed through the level curve,
    /// then scaled by quality and mutator. Ammo uses its prefab's explosion damage scaled the same
    /// way. Other types deal 0.
    /// </summary>
    public virtual int BaseDamage(bool useUnitLevel) {
        var damage = 0;
        switch (type) {
            case ItemType.Weapon:
                var baseDamage = overrideDamage != 0 ? overrideDamage : 20;
                var level = 0;
                // The owner's live level replaces requireLevel when asked, for level-0 items and
                // for drones, falling back to the player's level when there is no combat unit. A
                // level still 0 falls back to requireLevel held within 1 to 40.
                if (useUnitLevel || requireLevel == 0 || ammoType == AmmoType.Drone) {
                    if (ownerInventory && ownerInventory.combatUnit) {
                        var kc = ownerInventory.combatUnit.kc;
                        level = kc.GetMetric(Metric.Level);
                    } else if (Zigfrak.playerKC) level = Zigfrak.playerKC.GetMetric(Metric.Level);
                }
                if (level == 0) level = Mathf.Clamp(requireLevel, 1, 40);
                damage = (int) (KillCount.HealthForLevel((int) baseDamage, level, true) * DamageMultiplier());
                if (mutator) damage = (int) (damage * mutator.damageModifier);
                // Weapons with a mini-cooldown limit split their damage across that many shots,
                // with at least 1 per shot. Example: 200 with a limit of 4 gives 50. A floor of 10
                // follows, and grenade ports double the result.
                if (miniCooldownLimit > 1) {
                    var damageFactor = (int) (damage * 1.0f/miniCooldownLimit);
                    damage = Mathf.Clamp(damageFactor, 1, damage);
                }
                if (damage < 10) damage = 10;
                if (requirePortClass == WeaponPortClass.Grenade) damage += damage;
                break;
            case ItemType.Ammo:
                var takeDamage = GetTakeDamage();
                if (takeDamage) damage = (int)((float)takeDamage.explosionDamage * DamageMultiplier());
                if (mutator) damage = (int) (damage * mutator.damageModifier);
                break;
        }
        return damage;
    }

    /// <summary>
    /// Weapon warmup is the live or prefab gunner's value scaled by the quality coefficient and the
    /// mutator's cooldown factor; other types have none.
    /// </summary>
    public virtual float Warmup() {
        float warmup = 0;
        switch (type) {
            case ItemType.Weapon:
                var gunner = GunnerReference();
                if (!gunner) break;
                warmup = gunner.warmup * OtherMultiplier();
                if (mutator) warmup *= mutator.cooldownModifier;
                break;
        }
        return warmup;
    }

    /// <summary>
    /// An active shared-cooldown block takes precedence over the item's own timer. Example: at time
    /// 100 with the block ending at 102.98, 2.98 remains. Otherwise, used at 99 with a cooldown of
    /// 3, 2 remains.
    /// </summary>
    public virtual float CooldownRemaining() {
        if (lastUsedTime == 0 && sharedCooldownTimer == 0) return 0;
        var time = Time.time;
        if (time < sharedCooldownTimer) return sharedCooldownTimer - time;
        var endTime = lastUsedTime + Cooldown();
        return time > endTime ? 0 : endTime - time;
    }

    /// <summary>
    /// The same as CooldownRemaining but ignoring the shared-cooldown block.
    /// </summary>
    public virtual float CooldownRemainingNotShared() {
        if (lastUsedTime == 0) return 0;
        var time = Time.time;
        var endTime = lastUsedTime + Cooldown();
        return time > endTime ? 0 : endTime - time;
    }

    /// <summary>
    /// Effects expire timeToLive seconds after their last-used stamp. Example: stamped at 50 with a
    /// ttl of 10, at time 55 TimeToLive returns 5. A timeToLive of 0 means no expiry and reports 0.
    /// </summary>
    public virtual float ExpireTime() {
        if (timeToLive == 0) return 0;
        return lastUsedTime + timeToLive;
    }

    public virtual float TimeToLive() {
        if (timeToLive == 0) return 0;
        var remaining = ExpireTime() - Time.time;
        if (remaining <= 0) return 0;
        return remaining;
    }

    /// <summary>
    /// Cooldown per type. Weapons and ammo scale by quality and mutator with a floor of 0.05.
    /// Weapons with a mini-cooldown limit multiply by half the limit: example, 1.5 at quality 3
    /// gives 1.35, and with a limit of 4 gives 2.7. Templates and modifiers have none.
    /// </summary>
    public virtual float Cooldown() {
        float cooldown = 0;
        switch (type) {
            case ItemType.Weapon:
                cooldown = this.cooldown * OtherMultiplier();
                if (mutator) cooldown *= mutator.cooldownModifier;
                if (miniCooldownLimit > 1) cooldown *= miniCooldownLimit * 0.5f;
                // Units with the listed skill slot fire nuclear rockets 37.5% faster.
                if (ownerInventory != null && ownerInventory.combatUnit != null && ammoType == AmmoType.Rocket && ownerInventory.combatUnit.HasSkillSlot(SkillType.Defiler, SkillSlot.Tier2_2) && GetDamageType() == DamageType.Nuclear) cooldown *= 0.625f;
                if (cooldown < 0.05f) cooldown = 0.05f;
                break;
            case ItemType.Ammo:
                cooldown = this.cooldown * OtherMultiplier();
                if (mutator) cooldown *= mutator.cooldownModifier;
                if (cooldown < 0.05f) cooldown = 0.05f;
                break;
            case ItemType.Engine:
                cooldown += 0.05f;
                break;
            case ItemType.Fuel:
                cooldown += 0.05f;
                break;
            case ItemType.Hyperdrive:
                cooldown = this.cooldown;
                if (cooldown < 0.05f) cooldown = 0.05f;
                break;
            case ItemType.Template:
            case ItemType.Modifier:
                break;
            case ItemType.Disruptor:
                cooldown = this.cooldown;
                if (ownerInventory != null && ownerInventory.combatUnit != null && ownerInventory.combatUnit.HasSkillSlot(SkillType.Electrocutioner, SkillSlot.Tier1_2)) cooldown *= 0.625f;
                break;
            case ItemType.Pet:
                // Pets with no authored cooldown default to 60 seconds.
                cooldown = this.cooldown != 0 ? this.cooldown : 60f;
                break;
            default:
                cooldown = this.cooldown;
                break;
        }
        return cooldown;
    }

    /// <summary>
    /// Precision comes from the gunner (live when equipped, prefab otherwise), scaled by quality
    /// and mutator and capped at 100.
    /// </summary>
    public virtual float Precision() {
        var precision = 0.0f;
        switch (type) {
            case ItemType.Weapon:
                var gunner = GunnerReference();
                if (!gunner) break;
                precision = gunner.precision * WeaponPrecisionMultiplier();
                if (mutator) precision *= mutator.precisionModifier;
                break;
        }
        if (precision > 100) precision = 100;
        return precision;
    }

    /// <summary>
    /// Stability is the gunner's value plus the mutator's offset, held within -100 and 100.
    /// </summary>
    public virtual float Stability() {
        var s = 0.0f;
        switch (type) {
            case ItemType.Weapon:
                var gunner = GunnerReference();
                if (!gunner) break;
                s = gunner.stability;
                if (mutator) s += mutator.stabilityModifier;
                break;
        }
        s = Mathf.Clamp(s, -100, 100);
        return s;
    }

    /// <summary>
    /// Weapons report their ammo's range. Ammo range is its timeToLive, multiplied by 4 on stations
    /// and 2 on large units. Fuel range is stackIndex/100: 250 units give 2.5. The mutator's range
    /// factor applies last.
    /// </summary>
    public virtual float Range() {
        float range = 0;
        switch (type) {
            case ItemType.Weapon:
                var ammo = AmmoReference();
                if (!ammo) break;
                range = ammo.Range();
                break;
            case ItemType.Ammo:
                range = timeToLive;
                if (ownerInventory != null && ownerInventory.combatUnit != null) {
                    if (ownerInventory.combatUnit.type == UnitType.Station) range *= 4;
                    else if (ownerInventory.combatUnit.type == UnitType.Large) range *= 2;
                }
                break;
            case ItemType.Fuel:
                range = stackIndex*0.01f;
                break;
            case ItemType.Hyperdrive:
                var jumpDrive = GetComponent<JumpDrive>();
                range = jumpDrive.range;
                break;
            default:
                range = timeToLive;
                break;
        }
        if (mutator) range *= mutator.rangeModifier;
        return range;
    }

    /// <summary>
    /// Force is the weapon gunner's or engine profile's force scaled by the matching quality table,
    /// with +25% for owners holding the listed skill slot.
    /// </summary>
    public virtual int Force() {
        int force = 0;
        switch (type) {
            case ItemType.Weapon:
                var gunner = GunnerReference();
                if (gunner) force = (int)(gunner.force * WeaponEfficiencyMultiplier());
                if (ownerInventory != null && ownerInventory.combatUnit != null && ownerInventory.combatUnit.HasSkillSlot(SkillType.Specialist, SkillSlot.Tier1_0)) force = (int)(force * 1.25f);
                break;
            case ItemType.Engine:
                var profile = EngineProfileReference();
                if (profile) force = (int)(profile.force * EngineEfficiencyMultiplier());
                if (ownerInventory != null && ownerInventory.combatUnit != null && ownerInventory.combatUnit.HasSkillSlot(SkillType.Specialist, SkillSlot.Tier1_2)) force = (int)(force * 1.25f);
                break;
        }
        return force;
    }

    public virtual float Efficiency() {
        float efficiency = 0;
        switch (type) {
            case ItemType.Engine:
                efficiency = EfficiencyMultiplier();
                break;
            case ItemType.Fuel:
                efficiency = EfficiencyMultiplier();
                break;
        }
        return efficiency;
    }

    public virtual float ProjectileMass() {
        var mass = 0.0f;
        switch (type) {
            case ItemType.Weapon:
                var ammo = AmmoReference();
                if (ammo) mass = ammo.ProjectileMass();
                break;
            case ItemType.Ammo:
                if (prefab && prefab.GetComponent<Rigidbody>()) mass = prefab.GetComponent<Rigidbody>().mass;
                break;
        }
        return mass;
    }

    /// <summary>
    /// While equipped, reads the gunner from the live port instance and returns null when the port
    /// has none; unequipped items read the prefab's gunner.
    /// </summary>
    public virtual Gunner GunnerReference() {
        Gunner gunner = null;
        if (inUseByPort) {
            var port = inUseByPort.GetComponent<WeaponPort>();
            if (!port || !port.instance) return null;
            gunner = port.instance.GetComponent<Gunner>();
        }
        else gunner = prefab.GetComponent<Gunner>();
        return gunner;
    }

    public virtual Item AmmoReference() { return GetSubItem(); }

    public virtual EngineProfile EngineProfileReference() {
        if (!prefab) return null;
        return prefab.GetComponent<EngineProfile>();
    }

    public virtual TakeDamage GetTakeDamage() {
        if (prefabTD) return prefabTD;
        if (!prefab) return null;
        return prefab.GetComponent<TakeDamage>();
    }

    /// <summary>
    /// Modifiers apply only to unmutated, non-starter Human weapons below Nightmare quality, with
    /// one of the listed ammo types.
    /// </summary>
    public virtual bool CanApplyModifier() {
        if (type != ItemType.Weapon) return false;
        if (techType != TechType.Human) return false;
        if (isStarterItem) return false;
        if (quality >= ItemQuality.Nightmare) return false;
        if (mutator || qualityMutator) return false;
        if (ammoType != AmmoType.Mine && ammoType != AmmoType.Rail && ammoType != AmmoType.Ballistic && ammoType != AmmoType.Rocket && ammoType != AmmoType.Pulse) return false;
        return true;
    }

    public virtual Mission MissionReference() { return mission; }

    /// <summary>
    /// Falls back to the item name when no id is set.
    /// </summary>
    public virtual String ID() { return !String.IsNullOrEmpty(id) && id != String.Empty ? id : name; }

    /// <summary>
    /// Keeps only the first line: each newline and the text after it on that line are removed, so
    /// "A\nB\nC" becomes "A".
    /// </summary>
    public virtual String ShortDescription() { return Regex.Replace(description, @"\n.*", String.Empty); }

    /// <summary>
    /// Instances return the value cached in Awake or after mutation; uninstantiated assets look it
    /// up each time.
    /// </summary>
    public virtual DamageType GetDamageType() { return isInstantiated ? damageType : LookupDamageType(); }
    public virtual void SetDamageType(DamageType dtype) { damageType = dtype; }
    public virtual void SetDamageType() { damageType = LookupDamageType(); }
    /// <summary>
    /// Resolves a damage type from the type-specific source: ammo mutator or prefab, shield or
    /// armor resistance, engine fuel, resource kind. Anything still None falls back to the
    /// sub-item's type.
    /// </summary>
    public virtual DamageType LookupDamageType() {
        var dtype = DamageType.None;
        switch (type) {
            case ItemType.Weapon:
                return GetSubItem().LookupDamageType();
            case ItemType.Ammo:
                TakeDamage td = null;
                // Drone ammo takes its damage from its sub-item's prefab rather than its own.
                if (ammoType == AmmoType.Drone && subItem != null) td = subItem.GetTakeDamage();
                else td = GetTakeDamage();
                if (mutator && mutator.damageType != DamageType.None) dtype = mutator.damageType;
                else if (td) dtype = td.damageType;
                break;
            case ItemType.Template:
                dtype = subItem.GetDamageType();
                break;
            case ItemType.Armor:
            case ItemType.Overshield:
                if (armor != null) {
                    dtype = armor.resistanceType;
                    break;
                }
                break;
            case ItemType.Shield:
                var shield = GetComponent<Shield>();
                dtype = shield.resistanceType;
                break;
            case ItemType.Engine:
                switch (fuelType) {
                    case FuelType.Ion:
                        dtype = DamageType.Electro;
                        break;
                    case FuelType.Fusion:
                        dtype = DamageType.Thermal;
                        break;
                    case FuelType.Fission:
                        dtype = DamageType.Nuclear;
                        break;
                    case FuelType.Exotic:
                        dtype = DamageType.Strange;
                        break;
                }
                break;
            case ItemType.Resource:
                switch (resourceType) {
                    case ResourceType.Mineral:
                        dtype = DamageType.Kinetic;
                        break;
                    case ResourceType.Energy:
                        dtype = DamageType.Thermal;
                        break;
                    case ResourceType.Nuclear:
                        dtype = DamageType.Nuclear;
                        break;
                    case ResourceType.Exotic:
                        dtype = DamageType.Strange;
                        break;
                }
                break;
        }
        return dtype == DamageType.None && subItem != null ? subItem.GetDamageType() : dtype;
    }

    static public String LabelForCurrencyType(CurrencyType currency) {
        return currencyLabels.ContainsKey(currency) ? currencyLabels[currency] : currency.ToString();
    }

    static public Texture2D ImageForCurrencyType(CurrencyType currency) {
        Texture2D image = null;
        switch (currency) {
            case CurrencyType.Trade:
                image = Zigfrak.game.tradeCurrencyTexture;
                break;
            case CurrencyType.Icosphere:
                image = Zigfrak.game.icosphereCurrencyTexture;
                break;
            case CurrencyType.Voucher:
                image = Zigfrak.game.voucherTexture;
                break;
            case CurrencyType.DarkMatter:
                image = Zigfrak.game.darkMatterTexture;
                break;
            case CurrencyType.Flax:
                image = Zigfrak.game.flaxTexture;
                break;
        }
        return image;
    }

    /// <summary>
    /// Returns the game's reference item for an ammo type, or null for types not listed.
    /// </summary>
    static public Item ItemForAmmoType(AmmoType ammoType) {
        Item ammoItem = null;
        switch (ammoType) {
            case AmmoType.Pulse:
                ammoItem = Zigfrak.game.pulseAmmo;
                break;
            case AmmoType.Ballistic:
                ammoItem = Zigfrak.game.ballisticAmmo;
                break;
            case AmmoType.Rocket:
                ammoItem = Zigfrak.game.rocketAmmo;
                break;
            case AmmoType.Mine:
                ammoItem = Zigfrak.game.mineAmmo;
                break;
            case AmmoType.Rail:
                ammoItem = Zigfrak.game.railAmmo;
                break;
            case AmmoType.Photonic:
                ammoItem = Zigfrak.game.photonicAmmo;
                break;
            case AmmoType.Beam:
                ammoItem = Zigfrak.game.beamAmmo;
                break;
            case AmmoType.Singularity:
                ammoItem = Zigfrak.game.singularityAmmo;
                break;
            case AmmoType.Spreader:
                ammoItem = Zigfrak.game.spreaderAmmo;
                break;
            case AmmoType.Drone:
                ammoItem = Zigfrak.game.droneAmmo;
                break;
            case AmmoType.Grenade:
                ammoItem = Zigfrak.game.grenadeAmmo;
                break;
            case AmmoType.Potato:
                ammoItem = Zigfrak.game.potatoAmmo;
                break;
        }
        return ammoItem;
    }

    static public Texture2D ImageForAmmoType(AmmoType ammoType) {
        return (Texture2D) ItemForAmmoType(ammoType).image;
    }
    /// <summary>
    /// Returns null when the ammo type has no reference item.
    /// </summary>
    static public Texture2D LootImageForAmmoType(AmmoType ammoType) {
        var itemForAmmoType = ItemForAmmoType(ammoType);
        return (Texture2D) (itemForAmmoType == null ? null : itemForAmmoType.lootImage);
    }
    static public Texture2D ImageForMetric(Metric metric) {
        Texture2D image = null;
        switch (metric) {
            case Metric.MineralResource:
                image = Zigfrak.game.mineralResourceTexture;
                break;
            case Metric.EnergyResource:
                image = Zigfrak.game.energyResourceTexture;
                break;
            case Metric.ExoticResource:
                image = Zigfrak.game.exoticResourceTexture;
                break;
            case Metric.NuclearResource:
                image = Zigfrak.game.nuclearResourceTexture;
                break;
            case Metric.XenoidResearch:
                image = Zigfrak.game.xenoidResearchTexture;
                break;
            case Metric.GuardianResearch:
                image = Zigfrak.game.guardianResearchTexture;
                break;
        }
        return image;
    }

    /// <summary>
    /// Payload category is the first shared cooldown group, or the generic name when there is none.
    /// Only instances cache it; assets recompute it each call.
    /// </summary>
    public virtual string PayloadCategory() {
        if (string.IsNullOrEmpty(payloadCategory)) {
            string cooldown = null;
            if (sharedCooldowns != null && sharedCooldowns.Length != 0) cooldown = sharedCooldowns[0].ToString();
            else cooldown = genericCategoryName;
            if (isInstantiated) payloadCategory = cooldown;
            else return cooldown;
        }
        return payloadCategory;
    }

    /// <summary>
    /// Prefers the mutated ammo instance made in ApplyMutations, so weapon stats follow the
    /// mutation.
    /// </summary>
    public virtual Item GetSubItem() {
        return subItemInstance ? subItemInstance : subItem;
    }
    public virtual void SetSubItemInstance(Item item) {
        subItemInstance = item;
    }
    public virtual bool IsDroppable() {
        return !isDeprecated && !hidden && pickupContainer && isLootable;
    }
    /// <summary>
    /// Xenoid and Artifact tech, Icosphere and Flax currency, and the listed item types show their
    /// raw quality, with anything above 5 shown as Legendary. Other items map through
    /// displayQuality: raw 2 shows as Budget.
    /// </summary>
    public virtual ItemQuality DisplayQuality() {
        return techType == TechType.Xenoid || techType == TechType.Artifact || currencyType == CurrencyType.Icosphere || currencyType == CurrencyType.Flax || type == ItemType.Container || type == ItemType.Payload || type == ItemType.Pet || type == ItemType.Toy ||type == ItemType.Document || type == ItemType.Ammo ? (int) quality <= 5 ? quality : ItemQuality.Legendary : displayQuality[(int) quality];
    }

    public virtual bool UpgradeAtStationOnly() {
        return type == ItemType.Engine || type == ItemType.Hyperdrive || type == ItemType.Tractor || type == ItemType.Disruptor || type == ItemType.Drill;
    }

    public virtual bool IsCooldown() { return isCooldown; }
    public virtual void IsCooldown(bool b) { isCooldown = b; }

    /// <summary>
    /// Beam and Photonic ammo count as infinite.
    /// </summary>
    static public bool IsInfiniteAmmoType(AmmoType ammoType) {
        return ammoType == AmmoType.Beam || ammoType == AmmoType.Photonic;
    }

    public virtual Armor GetArmor() {
        return armor;
    }

    /// <summary>
    /// Fills the currency labels read by LabelForCurrencyType; until this runs, labels fall back to
    /// the enum names.
    /// </summary>
    public virtual void Main() {
        currencyLabels[CurrencyType.Trade] = "Credits";
        currencyLabels[CurrencyType.Icosphere] = "Icosphere Kill Tokens";
        currencyLabels[CurrencyType.Voucher] = "Item Vouchers";
        currencyLabels[CurrencyType.DarkMatter] = "Dark Matter";
        currencyLabels[CurrencyType.Flax] = "Tons of Flax";
    }
}
