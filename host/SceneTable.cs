// The scene table: one builder for each scene the game loads, creating the objects that carry the
// game's scripts, with the settings the scene would give them. Art is blank; content comes from
// src/Resources/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Loop = UnityEngine.Internal.Engine;

public static class SceneTable
{
	public const string Galaxy = "Nautilus";
	/// <summary>The layer of the galaxy map's objects (the star prefabs'; XMLSpawn puts its copies there too), which the galaxy camera sees.</summary>
	public const int GalaxyLayer = 8;

	public static void Fill()
	{
		Loop.Scenes.Clear();
		Add("Splash", Splash);
		Add("Master Menu", MasterMenuScene);
		Add("Ship Select", ShipSelect);
		Add("_Empty", () => { });
		Add("_Galaxy", GalaxyScene);
		Add(Galaxy, GalaxyMap);
		foreach (string part in new[] { "_A_D", "_E_H", "_I_L", "_M_P", "_Q_T", "_U_Z" }) Add(Galaxy + part, () => { });
	}

	static void Add(string name, Action build) { Loop.Scenes.Add(new KeyValuePair<string, Action>(name, build)); }

	static GameObject Obj(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		if (parent) go.transform.parent = parent;
		return go;
	}

	static T Load<T>(string path) where T : UnityEngine.Object { return (T)Resources.Load(path, typeof(T)); }

	/// <summary>Gives every art field (textures, skins, clips) that the scene leaves empty a blank asset named after it.</summary>
	static T Art<T>(T c) where T : Component
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
			if (!(typeof(Texture).IsAssignableFrom(t) || t == typeof(GUISkin) || t == typeof(AudioClip))) continue;
			object v = f.GetValue(c);
			if (v != null && (!(v is Array a) || a.Length > 0)) continue;
			UnityEngine.Object blank = Resources.Load("art/" + f.Name, t);
			if (f.FieldType.IsArray) { Array arr = Array.CreateInstance(t, 1); arr.SetValue(blank, 0); f.SetValue(c, arr); }
			else f.SetValue(c, blank);
		}
		return c;
	}

	/// <summary>Scene 0: the loading line, then the main menu; the singletons that live across scenes, InputManager loaded before the main menu wakes.</summary>
	static void Splash()
	{
		Art(Obj("Loading Bar").AddComponent<PlaceboLoadingBar>());
		Obj("Input Manager").AddComponent<InputManager>();
		CommandKeys();
		Obj("Item Mutants").AddComponent<ItemMutantContainer>();
		var go = Obj("Splash");
		go.AddComponent<Splash>().gooeyText = go.AddComponent<GUIText>();
	}

	/// <summary>Scene 1: the main menu of the DRM-free build (or the build GAME_DISTRIBUTOR names: Demo, Steam).</summary>
	static void MasterMenuScene()
	{
		var go = Obj("Master Menu");
		go.AddComponent<AudioSource>();
		go.AddComponent<AboutScreen>();
		var menu = Art(go.AddComponent<MasterMenu>());
		menu.distributor = (Distributor)Enum.Parse(typeof(Distributor), Environment.GetEnvironmentVariable("GAME_DISTRIBUTOR") ?? "DRMFree");
		menu.options = go.AddComponent<Options>();
		menu.version = "1.0";
		menu.majorVersion = "1";
		menu.is64Bit = true;
		menu.logoRect = new Rect(0, 0, 512, 128);
		CommandKeys();
	}

	/// <summary>The command items, whose names InputManager binds to keys, and the key bindings loaded after the scene's Awakes.</summary>
	static void CommandKeys()
	{
		Obj("Command Console").AddComponent<CommandConsole>().slots = Resources.LoadAll("items", typeof(Item)).Cast<Item>().Where(i => i.type == ItemType.Command).ToArray();
		Loop.Later(() => InputManager.current.Load());
	}

	/// <summary>Scene 2: ship select, with the starter ship and what a new pilot starts with.</summary>
	static void ShipSelect()
	{
		var go = Obj("Character Menu");
		go.AddComponent<AudioSource>();
		var menu = Art(go.AddComponent<CharacterMenu>());
		menu.fallbackUnit = Load<UnitProfile>("UnitProfile/Scout");
		menu.startingItems = new Item[0];
		menu.altStartingItems = new Item[0];
	}

	/// <summary>The game: the player's camera rig, Zigfrak with its inventories and content, and the consoles and services.</summary>
	static void GalaxyScene()
	{
		var listenerObj = Obj("Listener");
		listenerObj.AddComponent<AudioListener>();
		listenerObj.AddComponent<AudioHighPassFilter>();
		listenerObj.AddComponent<LowPassFilterBecauseFuckUnity>();

		var rig = Obj("CameraController");
		var camObj = Obj("Main Camera", rig.transform);
		camObj.tag = "MainCamera";
		var cam = camObj.AddComponent<Camera>();
		foreach (Type effect in new[] { typeof(BlurEffect), typeof(oatHDR), typeof(MotionBlur), typeof(BloomAndFlares), typeof(HighlightingSystem.HighlightingBlitter) }) camObj.AddComponent(effect);
		var grid = Obj("Tactical Grid", rig.transform);
		grid.SetActive(false);
		// The zoom camera turns from the rig towards a unit near it, not the player's ship (named after the pilot, CombatUnit.TakeControl).
		var zoomCam = Obj("Zoom Camera", rig.transform);
		zoomCam.AddComponent<Camera>().enabled = false;
		zoomCam.AddComponent<ZoomWithTarget>().ignoreTargetName = Zigfrak.playerName;
		var actionCam = Obj("Action Camera");
		actionCam.SetActive(false);
		Camera systemCam = Obj("System Camera").AddComponent<Camera>(), galaxyCam = Obj("Galaxy Camera").AddComponent<Camera>(), transitionCam = Obj("Transition Camera").AddComponent<Camera>();
		foreach (Camera c in new[] { systemCam, galaxyCam, transitionCam }) c.enabled = false;
		galaxyCam.cullingMask = 1 << GalaxyLayer;
		var controller = rig.AddComponent<CameraController>();
		controller.actionCamera = actionCam.AddComponent<Camera>();
		var pm = rig.AddComponent<PositionManager>();
		pm.tacticalGrid = grid.transform;
		pm.systemCamera = systemCam.transform;
		pm.galaxyCamera = galaxyCam.transform;
		pm.galaxyMapCamera = Obj("Galaxy Map Camera", galaxyCam.transform).transform;
		pm.systemMapCamera = Obj("System Map Camera", systemCam.transform).transform;
		pm.undiscoveredMarker = Load<Transform>("prefabs/Sector Marker");
		pm.sectorMarkers = Enumerable.Repeat(pm.undiscoveredMarker, Enum.GetValues(typeof(Faction)).Length).ToArray();
		rig.AddComponent<CameraModeToggler>();
		Art(rig.AddComponent<ZigCompass>());

		var zigObj = Obj("Zigfrak");
		var zig = Art(zigObj.AddComponent<Zigfrak>());
		zig.mainCamera = cam;
		zig.cameraController = controller;
		zig.positionManager = pm;
		zig.systemCamera = systemCam;
		zig.galaxyCamera = galaxyCam;
		zig.transitionCamera = transitionCam;
		zig.hlRenderer = camObj.AddComponent<HighlightingSystem.HighlightingRenderer>();
		zig.hlBlitter = camObj.GetComponent<HighlightingSystem.HighlightingBlitter>();
		zig.playerBank = Obj("Player Bank", zigObj.transform).AddComponent<Inventory>();
		zig.playerStarterItems = Obj("Starter Items", zigObj.transform).AddComponent<Inventory>();
		zig.playerTemplates = Obj("Templates", zigObj.transform).AddComponent<Inventory>();
		zig.ambientAudioSource = Obj("Ambient Audio", zigObj.transform).AddComponent<AudioSource>();
		zig.worldAudioSource = Obj("World Audio", zigObj.transform).AddComponent<AudioSource>();
		zig.uiAudioSource = Obj("UI Audio", zigObj.transform).AddComponent<AudioSource>();
		zig.headNoisesAudioSource = Obj("Head Noises", zigObj.transform).AddComponent<AudioSource>();
		var missionArea = Obj("Mission Area", zigObj.transform);
		missionArea.AddComponent<Interactable>();
		missionArea.SetActive(false);
		zig.missionAreaInteract = missionArea.transform;
		zig.thrustEffect = Load<Transform>("prefabs/Thrust Effect");
		zig.wormholePrefab = Load<Transform>("prefabs/Wormhole");
		zig.jumpEffect = zig.jumpOutEffect = zig.smallCollisionPrefab = zig.midCollisionPrefab = zig.largeCollisionPrefab = zig.ghoulInteract = Load<Transform>("prefabs/Sector Marker");
		foreach (FieldInfo f in typeof(Zigfrak).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(Item)))
			f.SetValue(zig, Load<Item>("items/" + ItemNames.GetValueOrDefault(f.Name, f.Name)));
		zig.red = new Color(1, 0.2f, 0.2f); zig.orange = new Color(1, 0.5f, 0); zig.yellow = new Color(1, 0.92f, 0.016f); zig.green = new Color(0.2f, 1, 0.2f);
		zig.cyan = new Color(0, 1, 1); zig.blue = new Color(0.2f, 0.4f, 1); zig.indigo = new Color(0.3f, 0, 0.5f); zig.magenta = new Color(1, 0, 1);

		Obj("Registrar").AddComponent<Registrar>();
		Obj("Command Toolbar").AddComponent<CommandToolbar>();
		CommandKeys();
		UnityEngine.Object.Instantiate(Load<GameObject>("prefabs/Skills")).name = "Skills";
		Obj("Control Target").AddComponent<ControlTarget>().applyThrust = false;
		Art(Obj("Status Console").AddComponent<StatusConsole>());
		Art(Obj("Target Box").AddComponent<TargetBox>()).targets = new TakeDamage[0];
		Art(Obj("Unit Prespawner").AddComponent<UnitPrespawner>());
		Obj("Item Recycler").AddComponent<ItemRecycler>();
		Obj("Projectiles").AddComponent<MakeProjectileContainer>();
		Obj("Galaxy Loader").AddComponent<GalaxyLoader>();
		Obj("System");
		var services = Obj("Services");
		foreach (Type t in new[] { typeof(HideCursor), typeof(PatternBuffer), typeof(StationaryUnitSpawner), typeof(Fader), typeof(Smoker), typeof(Voiceover), typeof(Discomb), typeof(ProductionPipeline), typeof(SubtitleConsole), typeof(CombatConsole) })
			services.AddComponent(t);
		services.AddComponent<ContinueGame>().respawnEffects = new Item[0];
	}

	/// <summary>Zigfrak's item fields whose content item is named otherwise than the field.</summary>
	static readonly Dictionary<string, string> ItemNames = new Dictionary<string, string>
	{
		{ "pulseAmmo", "Pulse Ammo" }, { "ballisticAmmo", "Ballistic Ammo" }, { "rocketAmmo", "Rocket Ammo" }, { "mineAmmo", "Mine Ammo" },
		{ "railAmmo", "Rail Ammo" }, { "photonicAmmo", "Photonic Ammo" }, { "beamAmmo", "Beam Ammo" }, { "singularityAmmo", "Singularity Ammo" },
		{ "spreaderAmmo", "Spreader Ammo" }, { "flakAmmo", "Flak Ammo" }, { "droneAmmo", "Drone Ammo" }, { "grenadeAmmo", "Grenade Ammo" },
		{ "potatoAmmo", "Potato Ammo" }, { "defaultBomb", "Bomb" }, { "genericEffect", "Generic Effect" }, { "lastChanceEffect", "Last Chance" },
		{ "symbiosisEffect", "Symbiotic Healing" }, { "healthPack", "Health Pack" }, { "shieldPack", "Shield Pack" }, { "armorPack", "Armor Pack" },
		{ "overshieldPack", "Overshield Pack" },
	};

	/// <summary>The `add` command: an object with the named script (a tool such as ItemExporter) in the running game, woken at
	/// once; the content items it may read get the blank art a scene gives.</summary>
	public static void AddTool(string type)
	{
		foreach (Item item in Resources.LoadAll("items", typeof(Item))) Art(item);
		Obj(type).AddComponent(Loop.FindType(type));
	}

	/// <summary>The galaxy map: the places the code names, from src/Resources/galaxy/, and the rest made by the
	/// game's own generators there, from a fixed seed so every load makes the same galaxy (as a baked scene would); the
	/// game's own random sequence goes on after them where it stood.</summary>
	static void GalaxyMap()
	{
		var map = UnityEngine.Object.Instantiate(Load<GameObject>("galaxy/" + Galaxy));
		map.name = Galaxy;
		UnityEngine.Random.State state = UnityEngine.Random.state;
		UnityEngine.Random.InitState(17);
		foreach (GalaxyMaker maker in map.GetComponentsInChildren<GalaxyMaker>()) maker.Generate();
		foreach (SplatObjectNamer namer in map.GetComponentsInChildren<SplatObjectNamer>()) namer.Generate();
		UnityEngine.Random.state = state;
		// An XMLSpawn's file is named from the content folder, as the engine's are from the project folder.
		foreach (XMLSpawn spawn in map.GetComponentsInChildren<XMLSpawn>()) spawn.xmlPath = System.IO.Path.Combine(Loop.ResourcesDir, spawn.xmlPath);
	}
}
