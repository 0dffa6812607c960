/*
 * Pushes a rigidbody with engine thrust each physics step. Input comes from player controls, from
 * a docked partner's state, or from a fixed forward vector for other units. FixedUpdate rebuilds
 * inputVector, applies boost and the heat meter, wears down and replaces the equipped engine item,
 * drives port particles, lights and audio, and then applies force. The force goes through
 * ThrustFromPorts (engine force times port count) when ports exist, otherwise through Thrust (the
 * flat thrust field). Start must run first to cache ports, body and autopilot. unit and
 * audioSource are not set in this class.
 */
using UnityEngine;
using Vectrosity;

[System.Serializable]
[RequireComponent(typeof(AudioSource))]
public class VectorThrust : MonoBehaviour
{
    /// <summary>
    /// Used only by Thrust, the path for objects without engine ports; Start fills it only for
    /// objects without a CombatUnit and only when nothing was assigned.
    /// </summary>
    [System.NonSerialized] public ParticleEmitter[] emitters;

    /// <summary>
    /// Fixed force used by Thrust when there are no ports; Thrust also copies it into output.
    /// </summary>
    public float thrust = 2500.0f;
    /// <summary>
    /// Port path: the summed engine force, multiplied by the port count before ThrustFromPorts
    /// scales inputVector by it.
    /// </summary>
    public float output = 0;
    /// <summary>
    /// Player input sets this true but never clears it; it is cleared by ResetStates when an
    /// autopilot exists, by Stop, by a disabled unit, or by copying a slave dock's partner.
    /// </summary>
    public bool thrustersFiring;

    private Component[] lights;
    private Transform myTransform;
    private Rigidbody myBody;
    /// <summary>
    /// A non-empty array selects the port thrust path at the end of FixedUpdate.
    /// </summary>
    private Component[] ports;
    private Engine engine;
    private float reloadTimer;
    private float reloadMessageTimer;
    /// <summary>
    /// Earliest Time.time for the next FindEngine attempt, so a missing engine is searched for at
    /// most once per second.
    /// </summary>
    private float engineReloadTimer;
    /// <summary>
    /// Earliest Time.time for the next "no engine" message, so these appear at most every eight
    /// seconds.
    /// </summary>
    private float engineReloadMessageTimer;

    [System.NonSerialized] public StealthEffect stealth;
    /// <summary>
    /// z is forward and x is sideways; ThrustFromPorts multiplies it by output.
    /// </summary>
    [System.NonSerialized] public Vector3 inputVector;
    private Autopilot autopilot;
    [System.NonSerialized] public CombatUnit unit;
    [System.NonSerialized] public AudioSource audioSource;

    private bool wasThrusting;

    [System.NonSerialized] public bool boost;
    /// <summary>
    /// Multiplies forward input while boosting, so full input 1 becomes 5.
    /// </summary>
    [System.NonSerialized] public float boostAmount = 5;

    /// <summary>
    /// Heat from 0 to 1 that rises only on the player while boosting, at 0.05 per second: a
    /// continuous boost fills it in 20 seconds.
    /// </summary>
    [System.NonSerialized] public float overheatAmount;
    private float overheatAmountPerSecond = 0.05f;
    /// <summary>
    /// Lockout from 0 to 1, set to 1 once heat reaches 1. While it is non-zero it forbids boost and
    /// zeroes input. It decays at 0.05 × 0.333 per second (about 60 seconds), or 0.05 × 2 (10
    /// seconds) while the player is recovering.
    /// </summary>
    [System.NonSerialized] public float overheatTimer;

    /// <summary>
    /// When non-zero, boost is forced on once flareTimer has run this many seconds; ResetStates
    /// restarts the count.
    /// </summary>
    public float flareDelay;
    private float flareTimer;

    /// <summary>
    /// Makes a boosted Thrust call add velocity directly instead of force.
    /// </summary>
    public bool awesomeBoost;

    public void Start()
    {
        ports = GetComponentsInChildren<EnginePort>(true);
        engine = GetComponent<Engine>();
        myTransform = transform;
        myBody = myTransform.GetComponent<Rigidbody>();
        // Emitters and lights feed only Thrust, so they are gathered only for objects without a
        // CombatUnit.
        if (!GetComponent<CombatUnit>())
        {
            if (emitters == null || emitters.Length == 0) emitters = GetComponentsInChildren<ParticleEmitter>(true);
            lights = GetComponentsInChildren<Light>(true);
        }
        autopilot = GetComponent<Autopilot>();
        ResetStates();
    }

    /// <summary>
    /// With no autopilot the thrusters start firing, so the non-player branch pushes forward at
    /// once; with an autopilot they start off.
    /// </summary>
    public void ResetStates()
    {
        // to get enemies to engage asap, these vars made an appearance
        if (autopilot) thrustersFiring = false;
        else thrustersFiring = true;

        flareTimer = 0;
    }

    public void FixedUpdate()
    {
        EnginePort port;
        ParticleEmitter particleEmitter;
        Light light;
        Item item;
        Item replacement;
        // Stays 0 unless an engine item is equipped and firing, and a zero output makes
        // ThrustFromPorts push nothing.
        float engineOutput = 0;
        int i;

        inputVector = Vector3.zero;

        bool triggeredByInput = false;

        // better multiplayer syncing
        if (unit != null && unit.dock != null && unit.dock.dockingState == DockingState.Symbiosis && unit.dock.isSlave) thrustersFiring = unit.dock.targetDock.GetCombatUnit().thrust.thrustersFiring;

    	// disable player input while logging in or out
    	if (unit != null && unit.td.IsUnitDisabled()) {
    		// Unit is disabled: no input, boost or firing this step.
    		inputVector = Vector3.zero;
          	boost = false;             // no boosting
          	thrustersFiring = false;
    	}
        else if (Zigfrak.IsPlayerDelegate(myTransform) && (!autopilot || !autopilot.engaged))
        {
            if (!LocationText.current)
            {
                triggeredByInput = true;
                // Cruise forces full forward input whatever the axis reads.
                if (Cruise.cruising) inputVector.z = 1;
                else inputVector.z = Mathf.Clamp(InputManager.GetAxis(Axis.ForwardVector), -0.5f, 1);
                // Boost requires both forward input and the shift axis.
                boost = inputVector.z > 0 && InputManager.GetAxis(Axis.Shift) != 0;
                // Sideways input is negated and capped at half strength, like the -0.5 reverse
                // cap.
                inputVector.x = Mathf.Clamp(InputManager.GetAxis(Axis.SideVector)*-1, -0.5f, 0.5f);
                // Upside down relative to the camera, the sideways input is flipped so steering
                // still follows the screen.
                if (Vector3.Dot(Zigfrak.game.mainCamera.transform.up, transform.up) < 0) inputVector.x = inputVector.x * -1;
                if (inputVector.x != 0 || inputVector.z != 0) thrustersFiring = true;
            }
        }
        else
        {
            // Units without player control get straight-forward input whenever the thrusters fire,
            // with no sideways component.
            if (thrustersFiring) inputVector = Vector3.forward;
        }

        if (flareDelay != 0)
        {
            flareTimer += Time.deltaTime;
            // Once the delay passes, boost is forced on every step because flareTimer keeps
            // growing.
            if (flareTimer >= flareDelay) boost = true;
        }

        // idiot checking: infinite ammo and overheat is very bad
        if (overheatTimer != 0 && Mission.scenario != null && Mission.scenario.infiniteAmmo) overheatTimer = 0;
        // Infinite-ammo scenarios clear both heat values, so the lockout below never runs there.
        if (overheatAmount != 0 && Mission.scenario != null && Mission.scenario.infiniteAmmo) overheatAmount = 0;

        // handle overheat and lock boost if in NOBOOST
        if (overheatTimer != 0)
        {
            boost = false;
            // Cooling rate multiplier: 2 for the player while recovering, otherwise 0.333.
            float cd = (Zigfrak.IsPlayerDelegate(myTransform) && Recover.current.IsRecovering()) ? 2 : 0.333f;
            overheatTimer = Mathf.Clamp01(overheatTimer - Time.deltaTime * overheatAmountPerSecond* cd);

            // Zero input during lockout means ThrustFromPorts applies no force at all.
            inputVector = Vector3.zero;
        }

        // slowly reduce overheat if not boosting
        if (!boost || inputVector.z == 0) if (overheatAmount != 0)
        {
            float cd = (Zigfrak.IsPlayerDelegate(myTransform) && Recover.current.IsRecovering()) ? 2 : 0.333f;
            // Heat cools whenever boost is off or there is no forward input.
            overheatAmount = Mathf.Clamp01(overheatAmount - Time.deltaTime * overheatAmountPerSecond* cd);
        }

        // implement boost modifier and overheat.
        if (boost && inputVector.z > 0)
        {
            // Shake only on the first boosted step from cold, in a perspective, sized camera view.
            if (Zigfrak.IsPlayerDelegate(myTransform) && overheatAmount == 0 && Zigfrak.game.cameraController.sizeFactor != 0 && !Zigfrak.game.mainCamera.orthographic) Zigfrak.Shake(50, 100, 1);
            // Only the player heats up, so other units can boost without limit.
            if (myTransform == Zigfrak.player) overheatAmount = Mathf.Clamp01(overheatAmount + Time.deltaTime * overheatAmountPerSecond);
            inputVector.z = inputVector.z * boostAmount;
            // Clamp01 pins heat to exactly 1.0, which makes this equality check reachable.
            if (overheatAmount == 1.0f) overheatTimer = 1.0f;
        }

        // update engine components
        if (engine)
        {
            // attempt to find a new engine if we don't have one
            if (thrustersFiring && !engine.itemInstance && Time.time > engineReloadTimer)
            {
                // The timer is stamped before searching, so a failed search waits a second.
                engineReloadTimer = Time.time + 1;
                FindEngine();
            }
            // handle engine light
            else if (engine.itemInstance)
            {
                // drain engine condition if boosting
                if (boost && transform == Zigfrak.player && engine.itemInstance.maxDurability != 0)
                {
                    item = engine.itemInstance;
                    // Durability drops one point per second of boosting; below 1 the item is
                    // destroyed.
                    item.durability -= Time.deltaTime;
                    if (item.durability < 1)
                    {
                        SubtitleConsole.Write("Your " + item.name + " was destroyed by overheating!", Zigfrak.game.red);
                        Zigfrak.playerInventory.Unequip(item);
                        // A replacement is found and equipped before the burnt item is removed and
                        // recycled.
                        replacement = Zigfrak.playerInventory.FindReplacementForItem(item);
                        if (replacement) Zigfrak.playerInventory.EquipInPort(replacement, null);
                        Zigfrak.playerInventory.RemoveItem(item);
                        item.Recycle();
                    }
                }

                // update engine force
                if (thrustersFiring) engineOutput += engine.itemInstance.Force();
                for (i = 0; i < ports.Length; i++)
                {
                    port = ports[i] as EnginePort;

                    // if we're using the LS2 stealth effect, let it handle particles and light
                    bool light_enabled = true;
                    // && binds tighter than ||, so effects stop when stealth is engaged or
                    // whenever forward input is zero or reverse.
                    if (stealth != null && stealth.engaged || inputVector.z <= 0) {
                        light_enabled = false;
                    }
                    if (port.instance.GetComponent<ParticleEmitter>())
                    {
                        particleEmitter = port.instance.GetComponent<ParticleEmitter>();
                        particleEmitter.emit = thrustersFiring && light_enabled ;
                    }
                    light = port.instance.GetComponent<Light>();
                    if (light)
                    {
                        // Lights ease toward 0.25 while firing and toward 0 otherwise, instead of
                        // switching.
                        if (thrustersFiring && light_enabled != false) light.intensity = Mathf.Lerp(light.intensity, 0.25f, Time.deltaTime);
                        else light.intensity = Mathf.Lerp(light.intensity, 0, Time.deltaTime);
                    }
                }
            }
        }

        output = engineOutput;

        if (audioSource && Zigfrak.IsPlayerDelegate(myTransform))
        {
            // Engine sound plays only at full forward input (1 or more, including boost);
            // otherwise it fades out.
            if (inputVector.z < 1)
            {
                audioSource.volume = Mathf.Lerp(audioSource.volume, 0, Time.deltaTime*4);
                wasThrusting = false;
            }
            else
            {
                // The clip restarts on the first thrusting step after a pause.
                if (!wasThrusting) audioSource.Play();
                // Plain thrust is nearly silent (0.025); boost reaches full ambient volume.
                float max = (!boost) ? 0.025f : 1;
                audioSource.volume = Mathf.Lerp(audioSource.volume, max*Options.ambientVolume, Time.deltaTime*8);
                wasThrusting = true;
            }
        }

        // normalize output
        if (ports != null && ports.Length > 0)
        {
            // Example: engine force 100 with 2 ports gives output 200, so full forward input
            // pushes 200 and boost pushes 1000.
            output *= ports.Length;
            ThrustFromPorts();
        }
        else Thrust();
    }

    public void ThrustFromPorts()
    {
        if (inputVector != Vector3.zero) myBody.AddRelativeForce(inputVector * output);
    }

    public void Thrust()
    {
        // Update thrusters vector
        if (thrustersFiring)
        {
            // Thrust ignores inputVector from FixedUpdate and always pushes straight forward while
            // firing.
            inputVector = Vector3.forward;
            // Adds thrust × deltaTime to velocity each step, ignoring mass: 2500 × 0.02 adds 50
            // per step at a 0.02 second step.
            if (boost && awesomeBoost) myBody.AddRelativeForce(inputVector*thrust*Time.deltaTime, ForceMode.VelocityChange); // awesome boost
            else myBody.AddRelativeForce(inputVector*thrust);
        }
        else inputVector = Vector3.zero;

        // Reports the nominal thrust even when not firing.
        output = thrust;

        // Update emitters
        if (emitters != null)
        {
            foreach (ParticleEmitter emitter in emitters)
            {
                if (!emitter) continue;
                emitter.emit = thrustersFiring;
            }
        }

        // Update lights
        if (lights != null)
        {
            foreach (Light light in lights)
            {
                if (!light) continue;
                if (thrustersFiring) light.intensity = Mathf.Lerp(light.intensity, 0.25f, Time.deltaTime);
                else light.intensity = Mathf.Lerp(light.intensity, 0, Time.deltaTime);
            }
        }
    }

    public bool FindEngine()
    {
        Item item;
        // unit must be set before this is called.
        Inventory inventory = unit.inventory;

        if (inventory)
        {
            // don't try to find a new engine for the player if it's set to None
            if (inventory == Zigfrak.playerInventory && Options.replaceEngineOrder == ItemSearchOrder.None)
            {
                if (Time.time > engineReloadMessageTimer)
                {
                    if (inventory.drawGUI) StatusConsole.Write("No engine is equipped.");
                    engineReloadMessageTimer = Time.time + 8;
                }
                return false;
            }

            int slotIndex;

            item = null;
            Item potentialItem = null;
            // Picks the highest-quality engine of this engine's techType, skipping items of the
            // wrong size or level; on equal quality the earliest slot wins.
            for (slotIndex = 0; slotIndex < inventory.slots.Count; slotIndex++)
            {
                if (!inventory.slots[slotIndex]) continue;
                item = inventory.slots[slotIndex];
                if (!Inventory.ItemIsCorrectSize(item)) continue;
                if (!inventory.ItemMeetsLevelReq(item)) continue;

                if (item.type == ItemType.Engine && item.techType == engine.techType)
                {
                    if (potentialItem == null || item.quality > potentialItem.quality) potentialItem = item;
                }
            }

            if (potentialItem)
            {
                // Equipping is left to the inventory; the null port argument leaves the port
                // choice to it.
                inventory.EquipInPort(potentialItem, null);
                return true;
            }
            else
            {
                if (Time.time > engineReloadMessageTimer)
                {
                    if (inventory.drawGUI) StatusConsole.Write("No " + engine.techType + " engine available.");
                    engineReloadMessageTimer = Time.time + 8;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Stops firing and cuts port particles and lights at once, unlike FixedUpdate's gradual fade;
    /// the Thrust-path emitters and lights are not touched.
    /// </summary>
    public void Stop()
    {
        EnginePort port;
        ParticleEmitter particleEmitter;
        Light light;
        int i;

        thrustersFiring = false;

        // ports is null until Start runs.
        if (ports == null) return;
        for (i = 0; i < ports.Length; i++)
        {
            port = ports[i] as EnginePort;
            if (port == null) continue;
            if (port.instance == null) continue;
            if (port.instance.GetComponent<ParticleEmitter>())
            {
                particleEmitter = port.instance.GetComponent<ParticleEmitter>();
                particleEmitter.emit = false;
            }
            light = port.instance.GetComponent<Light>();
            if (light) light.intensity = 0;
        }
    }
}
