/*
 * Holds the scene-assigned assets (cameras, textures, sounds, items) and the static references to
 * the player's components that the rest of the game reads through the shared `game` instance.
 * Events and subscriptions are sent on to `Registrar.current`. While the registrar is missing or
 * not started they wait in queues, and LateUpdate passes them on. LateUpdate also starts an
 * auto-save every `saveInterval` seconds of game time. Pause and resume, screen-mode switches and
 * full-screen effects live here, and each effect can fire at most once every 10 seconds. The first
 * quit request is cancelled so the game can save and tear down the scene, and then it quits for
 * real.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;






[Serializable]
public class Zigfrak : MonoBehaviour
{
    [NonSerialized]
    private static GameObject gameObj;
    /// <summary>
    /// The one live instance. Start replaces any earlier one, and the static helpers read assets
    /// and audio sources through it.
    /// </summary>
    [NonSerialized]
    public static Zigfrak game;
    
    public Camera mainCamera;
    
    public Camera systemCamera;
    
    public Camera transitionCamera;
    
    public Camera galaxyCamera;
    
    public Camera dockingCamera;
    
    public CameraController cameraController;
    
    public PositionManager positionManager;
    
    public Color red;
    
    public Color orange;
    
    public Color yellow;
    
    public Color green;
    
    public Color cyan;
    
    public Color blue;
    
    public Color indigo;
    
    public Color magenta;
    
    public Texture2D commandButtonTexture;
    
    public Texture2D cancelButtonTexture;
    
    public Texture2D inventoryTexture;
    
    public Texture2D equippedTexture;
    
    public Texture2D vendorTexture;
    
    public Texture2D lootTexture;
    
    public Texture2D dockTexture;
    
    public Texture2D undockTexture;
    
    public Texture2D refuelTexture;
    
    public Texture2D repairTexture;
    
    public Texture2D templateTexture;
    
    public Texture2D unlearnTexture;
    
    public Texture2D waypointTexture;
    
    public Texture2D missionTexture;
    
    public Texture2D warningTexture;
    
    public Texture2D warningIcon;
    
    public Texture2D dialogIcon;
    
    /// <summary>
    /// Arrays of frames or variants, chosen by index elsewhere.
    /// </summary>
    public Texture2D[] loadingTexture;
    
    public Texture2D[] leftHealthTexture;
    
    public Texture2D[] leftShieldTexture;
    
    public Texture2D[] rightHealthTexture;
    
    public Texture2D[] rightShieldTexture;
    
    public Texture2D expandedTexture;
    
    public Texture2D collapsedTexture;
    
    public Texture2D rightClueArrow;
    
    public Texture2D leftClueArrow;
    
    public Texture2D boxTexture;
    
    public Texture2D jumpTargetTexture;
    
    public Texture2D missionCompleteTexture;
    
    public Texture2D missionPendingTexture;
    
    public Texture2D missionRepeatTexture;
    
    public Texture2D pauseTexture;
    
    public Texture2D resumeTexture;
    
    public Texture2D directionArrow;
    
    public Texture2D mapArrow;
    
    public Texture2D searchArrow;
    
    public Texture2D targetMarker;
    
    public Texture2D untargetedMarker;
    
    public Texture2D pickupMarker;
    
    public Texture2D interactMarker;
    
    public Texture2D xMarker;
    
    public Texture2D weaponTargetMarker;
    
    public Texture2D weaponInterceptMarker;
    
    public Texture2D tradeCurrencyTexture;
    
    public Texture2D federatedCurrencyTexture;
    
    public Texture2D insigniaCurrencyTexture;
    
    public Texture2D relicCurrencyTexture;
    
    public Texture2D artifactCurrencyTexture;
    
    public Texture2D icosphereCurrencyTexture;
    
    public Texture2D voucherTexture;
    
    public Texture2D flaxTexture;
    
    public Texture2D darkMatterTexture;
    
    public Texture2D mineralResourceTexture;
    
    public Texture2D energyResourceTexture;
    
    public Texture2D exoticResourceTexture;
    
    public Texture2D nuclearResourceTexture;
    
    public Texture2D xenoidResearchTexture;
    
    public Texture2D guardianResearchTexture;
    
    public Texture2D tradeLootTexture;
    
    public Texture2D federatedLootTexture;
    
    public Texture2D lockedSkillTexture;
    
    public Texture2D fpsMaskTexture;
    
    public Texture2D fpsAlertTexture;
    
    public Item pulseAmmo;
    
    public Item ballisticAmmo;
    
    public Item rocketAmmo;
    
    public Item mineAmmo;
    
    public Item railAmmo;
    
    public Item photonicAmmo;
    
    public Item beamAmmo;
    
    public Item singularityAmmo;
    
    public Item spreaderAmmo;
    
    public Item flakAmmo;
    
    public Item droneAmmo;
    
    public Item grenadeAmmo;
    
    public Item potatoAmmo;
    
    public Item defaultBomb;
    
    public Texture2D skullTexture;
    
    public Texture2D leashTexture;
    
    public Texture2D joystickOuterTexture;
    
    public Texture2D joystickInnerTexture;
    
    public Texture2D toolbarBackground;
    
    public Texture2D[] qualityButtonNormal;
    
    public Texture2D[] qualityButtonHover;
    
    public Texture2D[] qualityButtonActive;
    
    public Texture2D effectButtonNormal;
    
    public Texture2D effectButtonHover;
    
    public Texture2D effectButtonActive;
    
    public Texture2D debuffButtonNormal;
    
    public Texture2D debuffButtonHover;
    
    public Texture2D debuffButtonActive;
    
    public Texture2D ammoButtonNormal;
    
    public Texture2D ammoButtonHover;
    
    public Texture2D ammoButtonActive;
    
    public Texture2D creditsButtonNormal;
    
    public Texture2D creditsButtonHover;
    
    public Texture2D creditsButtonActive;
    
    public Texture2D effectSpacerTexture;
    
    public Texture2D kineticSpecTexture;
    
    public Texture2D thermalSpecTexture;
    
    public Texture2D electroSpecTexture;
    
    public Texture2D nuclearSpecTexture;
    
    public Texture2D strangeSpecTexture;
    
    public Item genericEffect;
    
    public Item lastChanceEffect;
    
    public Item symbiosisEffect;
    /// <summary>
    /// Static references to the player's components, shared across the game rather than owned by
    /// this instance.
    /// </summary>
    [NonSerialized]
    public static Transform player;
    [NonSerialized]
    public static CombatUnit playerUnit;
    [NonSerialized]
    public static TargetAcquire playerTA;
    [NonSerialized]
    public static TakeDamage playerTD;
    [NonSerialized]
    public static KillCount playerKC;
    [NonSerialized]
    public static Inventory playerInventory;
    [NonSerialized]
    public static Autopilot playerAutopilot;
    [NonSerialized]
    public static Dock playerDock;
    [NonSerialized]
    public static CombatUnit playerDelegate;
    
    public Inventory playerBank;
    
    public Inventory playerStarterItems;
    
    public Inventory playerTemplates;
    
    public Transform jumpEffect;
    
    public Transform jumpEffectTrail;
    
    public Transform jumpOutEffect;
    
    public Transform jumpOutEffectTrail;
    
    public Transform thrustEffect;
    
    public AudioClip mouseOverBeep;
    
    public AudioClip mouseDownBeep;
    
    public AudioClip dockSound;
    
    public AudioClip undockSound;
    
    public AudioClip errorSound;
    
    public AudioClip actionSound;
    
    public AudioClip missionOfferSound;
    
    public AudioClip missionCompleteSound;
    
    /// <summary>
    /// Ring picks one of these at random each time it fires.
    /// </summary>
    public AudioClip[] tinnitusTones;
    
    public AudioClip engineSound;
    
    public AudioClip incomingUnitsAlert;
    
    public AudioClip lockLostSound;
    
    public AudioClip lockAcquiringSound;
    
    public AudioClip lockAcquiredSound;
    
    public Transform wormholePrefab;
    
    public Transform smallCollisionPrefab;
    
    public Transform midCollisionPrefab;
    
    public Transform largeCollisionPrefab;
    
    public Transform ghoulInteract;
    
    public AudioListener listener;
    
    public ItemSet startingCurrencySet;
    
    public Item healthPack;
    
    public Item shieldPack;
    
    public Item armorPack;
    
    public Item overshieldPack;
    /// <summary>
    /// Set by PauseGame when the inventory is not open, and cleared by ResumeGame.
    /// </summary>
    [NonSerialized]
    public static bool hideGUI;
    [NonSerialized]
    public static GalaxyName currentGalaxy;
    [NonSerialized]
    public static int currentShipIndex;
    [NonSerialized]
    public static bool started;
    /// <summary>
    /// Wall-clock seconds since 1970, recorded in Start; RealTime measures from it.
    /// </summary>
    [NonSerialized]
    public static double startTime;
    /// <summary>
    /// Game-time value of `Time.time` at the last auto-save, compared in LateUpdate.
    /// </summary>
    [NonSerialized]
    public static float lastAutoSave;
    
    private Registrar reg;
    [NonSerialized]
    public static string playerName = string.Empty;
    [NonSerialized]
    public static Resolution fullscreenRes;
    [NonSerialized]
    public static Resolution windowedRes;
    /// <summary>
    /// Events waiting to be thrown and subscriptions waiting to be made, in arrival order, until
    /// the registrar can take them.
    /// </summary>
    [NonSerialized]
    public static List<RegistrarEvent> throwQueue = new List<RegistrarEvent>();
    [NonSerialized]
    public static List<RegistrarSubscription> subQueue = new List<RegistrarSubscription>();
    /// <summary>
    /// Seconds between auto-saves. LateUpdate measures it in game time, while AutoSave compares it
    /// with the wall clock.
    /// </summary>
    [NonSerialized]
    public static int saveInterval = 900;
    /// <summary>
    /// Used as a set: only the keys matter. Events listed here skip the queues whenever a registrar
    /// exists; Main fills it.
    /// </summary>
    [NonSerialized]
    public static Dictionary<ZigEvent, bool> instantEvents = new Dictionary<ZigEvent, bool>();
    
    /// <summary>
    /// Stays false until CleanupAndQuit finishes, so OnApplicationQuit cancels every quit before
    /// then.
    /// </summary>
    private bool allowQuitting;
    [NonSerialized]
    public static bool isQuitting;
    [NonSerialized]
    public static bool switchingScreenMode;
    [NonSerialized]
    public static float nextHeartbeat;
    /// <summary>
    /// Preference keys for the saved screen mode and the windowed and fullscreen resolutions.
    /// </summary>
    [NonSerialized]
    public static string fullscreenModeKey = "fullscreen";
    [NonSerialized]
    public static string fullscreenWidthKey = "fullscreenWidth";
    [NonSerialized]
    public static string fullscreenHeightKey = "fullscreenHeight";
    [NonSerialized]
    public static string windowedWidthKey = "windowedWidth";
    [NonSerialized]
    public static string windowedHeightKey = "windowedHeight";
    [NonSerialized]
    private static oatHDR hdr;
    [NonSerialized]
    public static AudioHighPassFilter highPass;
    [NonSerialized]
    public static LowPassFilterBecauseFuckUnity lowPass;
    /// <summary>
    /// Earliest `Time.time` at which Ring, Flash, Bloom and Shake may fire again; each resets to
    /// now plus 10 seconds.
    /// </summary>
    [NonSerialized]
    private static float nextRing;
    [NonSerialized]
    private static float nextFlash;
    [NonSerialized]
    private static float nextBloom;
    [NonSerialized]
    private static float nextShake;
    [NonSerialized]
    public static MotionBlur motionBlur;
    /// <summary>
    /// Used as a set of names read from the `shipyard.0` to `shipyard.9` preference keys.
    /// </summary>
    [NonSerialized]
    public static Dictionary<string, bool> shipyardShipNames;
    [NonSerialized]
    public static int guiWidth;
    [NonSerialized]
    public static int guiHeight;
    /// <summary>
    /// Divisor for the virtual GUI size and the factor for the GUI matrix; 1 means no scaling.
    /// </summary>
    [NonSerialized]
    public static float guiScale = 1f;
    [NonSerialized]
    public static GhettoPrefsInstance sharedPrefs;
    
    public GUISkin commandSkin;
    
    public GUISkin nameplateSkin;
    
    public GUISkin buttonSkin;
    
    public HighlightingSystem.HighlightingRenderer hlRenderer;
    
    public HighlightingSystem.HighlightingBlitter hlBlitter;
    
    public AudioSource ambientAudioSource;
    
    public AudioSource worldAudioSource;
    
    public AudioSource uiAudioSource;
    
    public AudioSource headNoisesAudioSource;
    
    public Transform missionAreaInteract;
    
    public virtual void Start()
    {
        // A second instance destroys the previous one's whole GameObject, so only the newest set
        // of assets stays referenced.
        if ((bool)game)
        {
            UnityEngine.Object.Destroy(game.gameObject);
            GC.Collect();
        }
        game = this;
        startTime = UnixTime();
        lastAutoSave = Time.time;
        // The audio filters are looked up on whichever AudioListener is found, and the HDR and
        // blur components on the main camera. Ring, Bloom and Shake use these references and
        // assume they exist.
        listener = (AudioListener)UnityEngine.Object.FindObjectOfType(typeof(AudioListener));
        hdr = mainCamera.GetComponent<oatHDR>();
        highPass = listener.GetComponent<AudioHighPassFilter>();
        lowPass = listener.GetComponent<LowPassFilterBecauseFuckUnity>();
        motionBlur = mainCamera.GetComponent<MotionBlur>();
        shipyardShipNames = new Dictionary<string, bool>();
        // Only slots 0 through 9 are checked; missing keys are skipped, and a name saved in two
        // slots becomes one entry.
        for (int i = 0; i < 10; i++)
        {
            string key = "shipyard." + i;
            if (GhettoPrefs.HasKey(key))
                shipyardShipNames[GhettoPrefs.GetString(key)] = true;
        }
        // Fixed highlight quality settings; SetHighlight decides elsewhere whether the effect runs
        // at all.
        hlRenderer._downsampleFactor = 2;
        hlRenderer.iterations = 1;
        hlRenderer.blurMinSpread = 1.5f;
        hlRenderer.blurSpread = 1.5f;
        hlRenderer._blurIntensity = 0.3f;
    }
    
    public static void Flash()
    {
        // Does nothing without a live game, with the option off, while paused, or during the
        // 10-second cooldown.
        if (!game || !Options.fullScreenFlash)
            return;
        if (Time.timeScale == 0)
            return;
        if (!(Time.time >= nextFlash))
            return;
        nextFlash = Time.time + 10f;
        if (Fader.current != null)
            Fader.current.FlashColor(Color.white);
    }
    
    public static void Ring()
    {
        if (!game || !Options.explosionBloom)
            return;
        if (Time.timeScale == 0)
            return;
        if (!(Time.time >= nextRing))
            return;
        nextRing = Time.time + 10f;
        // Sets the high-pass cutoff on the listener, then plays a random tone. `Random.Range` with
        // ints excludes the upper bound, so any index from 0 to length minus 1 can come up.
        highPass.cutoffFrequency = 20000;
        AudioClip ringClip = game.tinnitusTones[UnityEngine.Random.Range(0, Extensions.get_length(game.tinnitusTones))];
        game.headNoisesAudioSource.PlayOneShot(ringClip);
    }
    
    public static void Bloom()
    {
        // Shares the explosionBloom option with Ring but has no pause check, so it can fire while
        // time is stopped.
        if (!game || !Options.explosionBloom)
            return;
        if (!(Time.time >= nextBloom))
            return;
        nextBloom = Time.time + 10f;
        // Sets fixed values on the HDR and motion-blur components.
        hdr.exposure = 7.5f;
        hdr.tone = 1f;
        motionBlur.blurAmount = 0.625f;
    }
    
    public static void Shake(float shakeDistance, float shakeSpeed, float shakeDecay)
    {
        // Checks no option or game instance, only its own 10-second cooldown. It writes the shake
        // values into CameraController's static fields.
        if (!(Time.time >= nextShake))
            return;
        nextShake = Time.time + 10f;
        CameraController.shakeAmount = 1f;
        CameraController.shakeDistance = shakeDistance;
        CameraController.shakeSpeed = shakeSpeed;
        CameraController.shakeDecay = shakeDecay;
        motionBlur.blurAmount = 0.625f;
    }
    
    public virtual void LateUpdate()
    {
        // The registrar reference is cached once it is found; until then nothing is passed on and
        // no auto-save runs.
        if (!reg)
            reg = Registrar.current;
        if (!reg)
            return;
        // Keeps the listener at the camera controller's position and facing along the main camera,
        // so 3D sounds follow the view.
        listener.transform.position = cameraController.transform.position;
        listener.transform.rotation = game.mainCamera.transform.rotation;
        float time = Time.realtimeSinceStartup;
        int i;
        // Subscriptions go first. When any are waiting, queued events wait for a later frame, so a
        // subscriber is registered before an event it should hear. Entries are always taken from
        // the front to keep their order.
        if (subQueue.Count > 0)
        {
            for (i = 0; i < subQueue.Count; i++)
            {
                RegistrarSubscription registration = subQueue[0];
                subQueue.RemoveAt(0);
                reg.Sub(registration);
            }
        }
        else if (throwQueue.Count > 0)
        {
            for (i = 0; i < throwQueue.Count; i++)
            {
                RegistrarEvent e = throwQueue[0];
                throwQueue.RemoveAt(0);
                reg.Throw(e);
            }
        }
        // Auto-save runs neither while quitting nor while paused. For example, with lastAutoSave
        // at 100 and saveInterval at 900, it starts on the first frame after `Time.time` passes
        // 1000.
        if (!isQuitting && !(Time.timeScale <= 0))
        {
            if (!(Time.time <= lastAutoSave + saveInterval))
            {
                lastAutoSave = Time.time;
                StartCoroutine(AutoSave());
            }
        }
    }
    
    public virtual IEnumerator AutoSave()
    {
        // Saves only if no `_savetime` is stored, or if the stored wall-clock time is more than
        // saveInterval seconds old, so a recent save is not repeated.
        if (!GhettoPrefs.HasKey("_savetime") || !(UnixTime() <= GhettoPrefs.GetDouble("_savetime") + saveInterval))
        {
            StatusConsole.Write("Auto-saving...", game.orange);
            // Waits one frame so the status message can show before the save starts. If a quit
            // began in that frame, it stops here and leaves the saving to CleanupAndQuit.
            yield return null;
            if (isQuitting)
                yield break;
            SaveGame.SavePrefs();
            StartCoroutine(SaveGame.Save());
        }
    }
    
    /// <summary>
    /// Always queues the event; LateUpdate throws it later.
    /// </summary>
    public static void ThrowDelayed(ZigEvent eventName, GameObject obj1, GameObject obj2)
    {
        RegistrarEvent registration = new RegistrarEvent(eventName, obj1, obj2);
        throwQueue.Add(registration);
    }
    
    public static void Throw(ZigEvent eventName, GameObject obj1, GameObject obj2)
    {
        // Instant events go straight to an existing registrar even before `started`. Any other
        // event is queued if there is no registrar, the game has not started, anything is already
        // queued (to keep the order), or the registrar's Throw returns false.
        Registrar eventRegistrar = Registrar.current;
        if ((bool)eventRegistrar && instantEvents.ContainsKey(eventName))
            eventRegistrar.Throw(eventName, obj1, obj2);
        else if (!(bool)eventRegistrar || !started || subQueue.Count > 0 || throwQueue.Count > 0 || !eventRegistrar.Throw(eventName, obj1, obj2))
            ThrowDelayed(eventName, obj1, obj2);
    }
    
    public static void Sub(ZigEvent eventName, GameObject target)
    {
        // Same routing as Throw, except that waiting events do not hold back a subscription, and a
        // refused subscription is queued.
        Registrar eventRegistrar = Registrar.current;
        if ((bool)eventRegistrar && instantEvents.ContainsKey(eventName))
            eventRegistrar.Sub(eventName, target);
        else if (!started || !(bool)eventRegistrar || !eventRegistrar.Sub(eventName, target))
        {
            RegistrarSubscription registration = new RegistrarSubscription(eventName, target);
            subQueue.Add(registration);
        }
    }
    
    public static void PauseGame()
    {
        if (isQuitting)
            return;
        System.GC.Collect();
        // With the inventory open while docked, the game keeps running and the cursor is left
        // alone.
        if ((bool)playerInventory && playerInventory.drawInventory && (bool)playerDock && playerDock.dockingState == DockingState.Docked)
            return;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        if (!(bool)playerInventory || !playerInventory.drawInventory)
            hideGUI = true;
        // The sound and the first message play only when time was actually running, so pausing
        // twice gives no second beep.
        if (Time.timeScale != 0)
        {
            Time.timeScale = 0;
            SubtitleConsole.Clear();
            SubtitleConsole.Write("Game Paused", game.orange);
            PlayClip(game.lockAcquiringSound);
        }
        if ((bool)game)
        {
            game.positionManager.showMap = false;
            BlurEffect blur = game.mainCamera.GetComponent<BlurEffect>();
            blur.enabled = true;
            if (Fader.current != null)
                Fader.current.SetSolid(Color.black * 0.5f);
        }
        SubtitleConsole.Clear();
        SubtitleConsole.Write("Game Paused", game.orange);
        // The volume while paused is a quarter of the level ResumeGame sets. For example, a
        // masterVolume of 80 gives 0.2 paused and 0.8 running.
        AudioListener.volume = Options.masterVolume * 0.0025f;
    }
    
    public static void ResumeGame()
    {
        System.GC.Collect();
        // Mirrors PauseGame: the sound plays only if time was not already at normal speed. The
        // blur, the fade and hideGUI are reset every time.
        if (Time.timeScale != 1f)
        {
            Time.timeScale = 1f;
            SubtitleConsole.Clear();
            SubtitleConsole.Write("Game Resumed", game.green);
            PlayClip(game.lockLostSound);
        }
        if ((bool)game && (bool)game.mainCamera)
        {
            BlurEffect blur = game.mainCamera.GetComponent<BlurEffect>();
            if ((bool)blur)
                blur.enabled = false;
        }
        if (Fader.current != null)
            Fader.current.SetSolid(Color.clear);
        hideGUI = false;
        AudioListener.volume = Options.masterVolume * 0.01f;
    }
    
    /// <summary>
    /// Seconds since 1970-01-01 as a double, fractions included, from UTC now.
    /// </summary>
    public static double UnixTime() => (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
    
    /// <summary>
    /// Wall-clock seconds since Start last ran.
    /// </summary>
    public static double RealTime() => UnixTime() - startTime;
    
    
    
    public static void DestroyWithMethod(GameObject @object, DestroyMethod method)
    {
        // Destroy removes the object and RecycleObject gives it to Recycler.Deactivate. Any other
        // method activates the object and sends it `Recycle`, and `DontRequireReceiver` means an
        // object without that handler raises no error.
        DestroyMethod chosen = method;
        if (chosen == DestroyMethod.Destroy)
            UnityEngine.Object.Destroy(@object);
        else if (chosen == DestroyMethod.RecycleObject)
            Recycler.Deactivate(@object);
        else
        {
            @object.SetActive(true);
            @object.SendMessage("Recycle", SendMessageOptions.DontRequireReceiver);
        }
    }
    
    public static void DestroyWithMethod(GameObject @object, DestroyMethod method, float time)
    {
        // Reuses a DeactivationTimer already on the object, so a second call resets it instead of
        // adding another timer.
        DeactivationTimer timer = @object.GetComponent<DeactivationTimer>();
        if (!(bool)timer)
            timer = @object.AddComponent<DeactivationTimer>();
        timer.destroyMethod = method;
        timer.SetTime(time);
    }
    
    /// <summary>
    /// Negates the Boo runtime's truth test of the value.
    /// </summary>
    public static bool ObjectIsNull(object o) => !RuntimeServices.ToBool(o);
    
    public static void SetWindowedMode()
    {
        // A zero width or height means no windowed resolution has been stored yet, so nothing
        // changes.
        if (windowedRes.width == 0 || windowedRes.height == 0)
            return;
        Options.fullscreenMode = false;
        // Calls SetResolution only when the mode or the size actually differs.
        if (Screen.fullScreen || windowedRes.width != Screen.width || windowedRes.height != Screen.height)
            Screen.SetResolution(windowedRes.width, windowedRes.height, false);
        // Not saved while quitting. CleanupAndQuit first stores the real fullscreen state and then
        // calls this, so the saved choice stays as it was before the quit.
        if (!isQuitting)
            Options.prefs.SetBool(fullscreenModeKey, false);
    }
    
    public static void SetFullscreenMode()
    {
        // Same guard as SetWindowedMode, but the preference is written even while quitting.
        if (fullscreenRes.width == 0 || fullscreenRes.height == 0)
            return;
        Options.fullscreenMode = true;
        if (!Screen.fullScreen || fullscreenRes.width != Screen.width || fullscreenRes.height != Screen.height)
            Screen.SetResolution(fullscreenRes.width, fullscreenRes.height, true);
        Options.prefs.SetBool(fullscreenModeKey, true);
    }
    
    public static void UpdateScaledScreenSize()
    {
        // The virtual GUI size at the current scale. For example, 1920x1080 at guiScale 1.5 gives
        // 1280x720.
        guiWidth = (int)(Screen.width / guiScale);
        guiHeight = (int)(Screen.height / guiScale);
    }
    
    /// <summary>
    /// Scales the GUI matrix around the top-left corner, so layouts built for guiWidth by guiHeight
    /// fill the real screen.
    /// </summary>
    public static void UpdateGUIMatrix() => 
        GUIUtility.ScaleAroundPivot(new Vector2(guiScale, guiScale), Vector2.zero);
    
    public static void PlayClip(AudioClip clip) => 
        game.uiAudioSource.PlayOneShot(clip, Options.uiVolume * 0.01f);
    
    public virtual void OnApplicationQuit()
    {
        isQuitting = true;
        // The first quit request is cancelled and the cleanup coroutine runs instead. That
        // coroutine sets allowQuitting before its own Quit call, so the second call goes through.
        if (!allowQuitting)
        {
            Application.CancelQuit();
            StartCoroutine(CleanupAndQuit());
        }
    }
    
    public virtual IEnumerator CleanupAndQuit()
    {
        // Saves the preferences and the current fullscreen state before anything changes the
        // screen mode.
        SaveGame.SavePrefs();
        Options.prefs.SetBool(fullscreenModeKey, Screen.fullScreen);
        Options.prefs.Save();
        // Restores a time scale of 1, because WaitForSeconds counts scaled time and would never
        // finish while paused.
        ResumeGame();
        // Waits until the save coroutine has finished before changing the window or destroying
        // objects.
        yield return StartCoroutine(SaveGame.Save());
        SetWindowedMode();
        yield return new WaitForSeconds(0.25f);
        // Only root transforms are destroyed, and each takes its children with it. The "Always-On
        // Camera" and this object are kept.
        Transform[] objects = FindObjectsOfType(typeof(Transform)) as Transform[];
        for (int ci0 = 0, cn0 = objects.Length; ci0 < cn0; ci0++)
        {
            var obj = objects[ci0];
            if (obj.name == "Always-On Camera")
                continue;
            if (obj.parent != null)
                continue;
            if (obj.gameObject == this.gameObject)
                continue;
            Destroy(obj.gameObject);
        }
        // Waits one frame so the destroys are done before the real quit.
        yield return null;
        allowQuitting = true;
        Application.Quit();
    }
    
    public static void DestroyFuckingEverything(Transform except)
    {
        // Destroys every root object except `except` and any root named "_Persist". Because only
        // roots are destroyed, `except` is kept only if it is itself a root.
        Transform[] roots = FindObjectsOfType(typeof(Transform)) as Transform[];
        for (int ci0 = 0, cn0 = roots.Length; ci0 < cn0; ci0++)
        {
            var t = roots[ci0];
            if (t == except)
                continue;
            if (t.parent != null)
                continue;
            if (t.name == "_Persist")
                continue;
            Destroy(t.gameObject);
        }
    }
    
    public static void SetHighlight(bool state)
    {
        if (game == null)
            return;
        // At quality level 3 or lower the highlight renderer and blitter are always turned off,
        // whatever `state` asks for.
        if (Options.qualityLevel <= 3)
            state = false;
        game.hlRenderer.enabled = state;
        game.hlBlitter.enabled = state;
    }
    
    public static float ForwardFalloff(Quaternion rotation, Vector3 worldUp)
    {
        // `ang` is 1 when the forward vector is at right angles to worldUp and 0 when it points
        // along it or against it. `ang2` is 1 when the local up matches worldUp and 0 at 90
        // degrees or more.
        float ang = 1f - Mathf.Abs(Vector3.Angle(rotation * Vector3.forward, worldUp) - 90f) / 90f;
        float ang2 = 1f - Mathf.Clamp01(Vector3.Angle(rotation * Vector3.up, worldUp) / 90f);
        // `flat` ranges from 0 to about 1.414, and SmoothStep clamps its input to 0..1, which the
        // shifted value reaches at flat 1.0. Level gives 1, pitched 90 degrees gives 0, and
        // pitched 45 degrees gives ang and ang2 of 0.5, flat 0.707, input 0.609 and a result of
        // about 0.66.
        float flat = Mathf.Sqrt(ang * ang + ang2 * ang2);
        return Mathf.SmoothStep(0, 1f, (flat - 0.25f) * 1.33334f);
    }
    
    /// <summary>
    /// False when no delegate is set; otherwise it compares the delegate's transform with `t`.
    /// </summary>
    public static bool IsPlayerDelegate(Transform t) =>
        playerDelegate != null ? playerDelegate.transform == t : false;
    
    public virtual void Main()
    {
        // Cleared first, because Dictionary.Add throws on a key that is already present if Main
        // runs again. These events skip the queues in Throw and Sub.
        instantEvents.Clear();
        instantEvents.Add(ZigEvent.SetJumpTarget, true);
        instantEvents.Add(ZigEvent.UsedJumpDrive, true);
        instantEvents.Add(ZigEvent.UsedPrefab, true);
        instantEvents.Add(ZigEvent.EnteredSystem, true);
        instantEvents.Add(ZigEvent.EnteredArea, true);
        instantEvents.Add(ZigEvent.ExitedSystem, true);
        instantEvents.Add(ZigEvent.ExitedArea, true);
        instantEvents.Add(ZigEvent.EquippedItem, true);
        instantEvents.Add(ZigEvent.UnequippedItem, true);
        instantEvents.Add(ZigEvent.CompletedMissionObjectives, true);
        instantEvents.Add(ZigEvent.AbortedMission, true);
        instantEvents.Add(ZigEvent.HandedInMission, true);
        instantEvents.Add(ZigEvent.AcceptedMission, true);
        instantEvents.Add(ZigEvent.FailedMission, true);
        instantEvents.Add(ZigEvent.ShouldUpdateWaypoints, true);
        instantEvents.Add(ZigEvent.DestroyedTarget, true);
    }
}
