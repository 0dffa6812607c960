/*
 * Runs the ship-selection screen shown before entering a galaxy. Start reads the player's profile
 * and shipyard slots from GhettoPrefs, runs InitializeResources once per session to build the loot
 * sets and upgrade inventory, then spawns each shipyard ship on a rotating container. OnGUI draws
 * the pilot info, the shipyard list, the customize panel and the rename dialog, while LateUpdate
 * turns arrow keys into changes of Zigfrak.currentShipIndex and turns the container toward the
 * selected ship. Both input paths only set loadGalaxy; LateUpdate then starts LoadGalaxy, which
 * either hands control to a new ship in the running game or loads the galaxy scenes and the save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Boo.Lang.Runtime;
using UnityScript.Lang;


[Serializable]
public class CharacterMenu : MonoBehaviour
{
	/// <summary>
	/// Ship written to shipyard slot 0, with its item sets as starting inventory, when no
	/// "shipyard.0" key exists.
	/// </summary>
	public	 UnitProfile fallbackUnit;

	/// <summary>
	/// Last ship index LateUpdate saw; a difference plays the hover beep once per selection change.
	/// </summary>
	private	 int prevIndex = 0;

	/// <summary>
	/// Names from the "shipyard.N" keys in slot order; once Start spawns the models, index i here
	/// matches units[i].
	/// </summary>
	public List<string> unitNames = new List<string>();

	public	 GUISkin mySkin;

	/// <summary>
	/// Spawned ship models in the same order as unitNames, indexed by Zigfrak.currentShipIndex.
	/// </summary>
	private	 List<CombatUnit> units = new List<CombatUnit>();

	/// <summary>
	/// Time.time of the last selection change; LateUpdate uses Time.time - lerpTime as the
	/// LerpAngle factor, so the turn reaches its target within about one second.
	/// </summary>
	private	 float lerpTime = 0f;

	/// <summary>
	/// Set by the buttons or the Enter key; LateUpdate answers by starting LoadGalaxy, which clears
	/// it again.
	/// </summary>
	private	 bool loadGalaxy = false;

	private	 GalaxyName galaxyName;

	/// <summary>
	/// True while a galaxy load runs; OnGUI shows the loading bar and LateUpdate stops reading
	/// input.
	/// </summary>
	private	 bool loading = false;

	public	 AudioClip mouseOverBeep;

	public	 AudioClip mouseDownBeep;

	private	 string playerName;

	private	 int playerLevel;

	private	 string playerLocation;

	private	 bool escapeToMain = false;

	/// <summary>
	/// Lets OnApplicationQuit pass once CleanupAndQuit has saved.
	/// </summary>
	private	 bool allowQuitting = false;

	public	 Texture2D infoTexture;

	/// <summary>
	/// Ship whose rename dialog is open, or null; the dialog closes itself if the selection moves
	/// to another ship.
	/// </summary>
	private	 CombatUnit renameUnit;

	private	 string renameName = string.Empty;

	[NonSerialized]
	public static  string defaultJumpTarget;

	public	 Item[] startingItems;

	public	 Item[] altStartingItems;

	[NonSerialized]
	public static  Dictionary<string,bool> shipyardMembers;

	private	 GameObject modelContainer;

	private	 Transform container;

	[NonSerialized]
	private static  bool loadedShips = false;

	[NonSerialized]
	private static  bool loadedResources = false;

	[NonSerialized]
	public static  bool skipMenu = false;

	public virtual  void OnGUI()
	{
		// The loading bar replaces the menu until Start has spawned the ships and while any scene
		// change is pending.
		if ( ( (!(loadedShips)) || escapeToMain ) || loading || loadGalaxy )
		{
			PlaceboLoadingBar.ShowImage();
			PlaceboLoadingBar.Show();
			return;
		}
		if ( skipMenu ) return;
		// Coordinates are in Zigfrak's virtual GUI size; panels hang off the right edge at
		// guiWidth - 365.
		Zigfrak.UpdateGUIMatrix();
		GUI.skin = mySkin;
		Rect rect = new Rect(Zigfrak.guiWidth - 365, 15, 350, 92);
		GUI.Box(new Rect(rect.x, rect.y, 32, 32), infoTexture, "TitlebarButton");
		GUI.Box(new Rect(rect.x + 32, rect.y, rect.width - 32, 32), playerName, "Titlebar");
		rect.width -= 12f;
		rect.height -= 32f;
		rect.y += 32f;
		// GUI.color alpha is halved only for the backing box and set back to 1 right after, so the
		// text stays opaque.
		float transparent = 0.5f;
		Color colors = GUI.color;
		float num = colors.a = transparent;
		Color color = GUI.color = colors;
		GUI.Box(rect, string.Empty);
		float solid = 1f;
		Color color1 = GUI.color;
		float num1 = color1.a = solid;
		Color color2 = GUI.color = color1;
		rect.y += 4f;
		rect.height -= 4f;
		rect.x += 8f;
		rect.width -= 12f;
		GUILayout.BeginArea(rect);
		GUILayout.Label("Level " + playerLevel + " Pilot", "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
		GUILayout.Label("Location: " + playerLocation, "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
		GUILayout.Label("Galaxy: " + galaxyName, "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
		GUILayout.EndArea();
		int num2 = units.Count;
		// With one ship or none the shipyard and customize panels are skipped; LateUpdate enters
		// the galaxy directly when there is exactly one ship.
		if ( num2 <= 1 ) return;
		CombatUnit thisUnit = units[Zigfrak.currentShipIndex];
		if ( !(bool)thisUnit ) return;
		UnitProfile unitProfile = thisUnit.profile;
		// Only logs; the detail rows below still read unitProfile.
		if ( unitProfile == null ) Debug.LogError(thisUnit.name + " has no profile");
		rect = new Rect(Zigfrak.guiWidth - 365, 122, 350, Zigfrak.guiHeight - 312);
		GUI.Box(new Rect(rect.x, rect.y, 32, 32), infoTexture, "TitlebarButton");
		GUI.Label(new Rect(rect.x + 32, rect.y, rect.width - 32, 32), "Shipyard", "Titlebar");
		rect.width -= 12f;
		rect.height -= 32f;
		rect.y += 32f;
		float transparent1 = 0.5f;
		Color colors1 = GUI.color;
		float num3 = colors1.a = transparent1;
		Color color3 = GUI.color = colors1;
		GUI.Box(rect, string.Empty);
		float solid1 = 1f;
		Color color4 = GUI.color;
		float num4 = color4.a = solid1;
		Color color5 = GUI.color = color4;
		rect.x += 8f;
		rect.width -= 16f;
		rect.y += 8f;
		rect.height -= 16f;
		GUILayout.BeginArea(rect);
		for ( int i = 0; i < unitNames.Count; i++ )
		{
			// Starting at the selected ship and wrapping, the list always shows the current ship
			// first; with 4 ships and index 2 the order is 2, 3, 0, 1.
			int index = (i + Zigfrak.currentShipIndex) % unitNames.Count;
			if ( index == Zigfrak.currentShipIndex )
			{
				GUI.backgroundColor = Color.white;
				GUI.contentColor = Color.white;
			}
			else
			{
				float transparent2 = 0.25f;
				Color colors2 = GUI.backgroundColor;
				float num5 = colors2.a = transparent2;
				Color color6 = GUI.backgroundColor = colors2;
				GUI.contentColor = Color.gray;
			}
			string unitName = index != Zigfrak.currentShipIndex ? units[index].name : ">> " + units[index].name + " <<";
			if ( GUILayout.Button(unitName, "Header", new GUILayoutOption[] { GUILayout.Width(rect.width), GUILayout.Height(32f) }) )
			{
				// Clicking the already selected ship enters the galaxy; clicking another selects
				// it and restarts the turn animation.
				if ( index == Zigfrak.currentShipIndex ) loadGalaxy = true;
				else
				{
					Zigfrak.currentShipIndex = index;
					lerpTime = Time.time;
				}
			}
			if ( index == Zigfrak.currentShipIndex )
			{
				float transparent3 = 0.625f;
				Color colors3 = GUI.color;
				float num6 = colors3.a = transparent3;
				Color color7 = GUI.color = colors3;
				GUILayout.Box(string.Empty, new GUILayoutOption[]
				{
					GUILayout.Width(rect.width - 12f),
					GUILayout.Height(102f)
				});
				float solid2 = 1f;
				Color color8 = GUI.color;
				float num7 = color8.a = solid2;
				Color color9 = GUI.color = color8;
				// Negative space pulls the next row back over the box just drawn, so thumbnail and
				// stats sit inside it.
				GUILayout.Space(-116f);
				GUILayout.BeginHorizontal();
				GUILayout.BeginVertical();
				GUILayout.Label(unitProfile.thumbnail, new GUILayoutOption[]
				{
					GUILayout.Width(102f),
					GUILayout.Height(102f)
				});
				GUILayout.Space(-18);
				if ( renameUnit == thisUnit )
				{
					float transparent4 = 0.5f;
					Color colors4 = GUI.color;
					float num8 = colors4.a = transparent4;
					Color color10 = GUI.color = colors4;
					GUILayout.Label("Rename", "Button", new GUILayoutOption[]
					{
						GUILayout.Width(102f),
						GUILayout.Height(24f)
					});
					float num9 = 1f;
					Color color11 = GUI.color;
					float num10 = color11.a = num9;
					Color color12 = GUI.color = color11;
				}
				else if ( GUILayout.Button("Rename", new GUILayoutOption[]
				{
					GUILayout.Width(102f),
					GUILayout.Height(24f)
				}) )
				{
					renameUnit = thisUnit;
					renameName = thisUnit.name;
				}
				GUILayout.EndVertical();
				// Pulls the stats column left so it starts beside the 102-pixel thumbnail.
				GUILayout.Space(-75f);
				GUILayout.BeginVertical();
				GUILayout.Space(14f);
				// Mass is shown multiplied by 1000.
				GUILayout.Label("Mass: " + string.Format(InventoryUI.numberFormat, unitProfile.mass * 1000), "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
				// Health and shield are scaled to the player's level through
				// KillCount.HealthForLevel.
				GUILayout.Label("Health: " + string.Format(InventoryUI.numberFormat, KillCount.HealthForLevel(unitProfile.baseHealth, playerLevel, true)), "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
				GUILayout.Label("Shield: " + string.Format(InventoryUI.numberFormat, KillCount.HealthForLevel(unitProfile.baseShield, playerLevel, true)), "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
				GUILayout.Label("Weapon Ports: " + unitProfile.weaponPositions.Length, "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
				GUILayout.Label("Engine Ports: " + unitProfile.thrusterPositions.Length, "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
				GUILayout.Label(unitProfile.type + " " + unitProfile.techType + " Ship", "Document", new GUILayoutOption[] { GUILayout.Height(12f) });
				GUILayout.EndVertical();
				GUILayout.EndHorizontal();
			}
			GUILayout.Space(6f);
		}
		// Resets the tints left by the list loop so the panels below are not drawn grey.
		GUI.backgroundColor = Color.white;
		GUI.contentColor = Color.white;
		GUILayout.EndArea();
		rect = new Rect(Zigfrak.guiWidth - 365, Zigfrak.guiHeight - 175, 350, 160);
		GUI.Box(new Rect(rect.x, rect.y, 32, 32), infoTexture, "TitlebarButton");
		GUI.Box(new Rect(rect.x + 32, rect.y, rect.width - 32, 32), "Customize", "Titlebar");
		rect.width -= 12f;
		rect.height -= 32f;
		rect.y += 32f;
		float transparent5 = 0.5f;
		Color colors5 = GUI.color;
		float num11 = colors5.a = transparent5;
		Color color13 = GUI.color = colors5;
		GUI.Box(rect, string.Empty);
		float solid3 = 1f;
		Color color14 = GUI.color;
		float num12 = color14.a = solid3;
		Color color15 = GUI.color = color14;
		GUILayout.BeginArea(rect);
		// Skin controls come from the selected ship; ships without a Skinnable leave the panel
		// empty.
		Skinnable skinnable = thisUnit.GetComponent<Skinnable>();
		if ( skinnable ) skinnable.Draw();
		GUILayout.EndArea();
		if ( GUI.Button(new Rect(Zigfrak.guiWidth / 2 - 150, Zigfrak.guiHeight - 53, 300, 38), "Enter Galaxy", "Menu") ) loadGalaxy = true;
		if ( GUI.Button(new Rect(15, Zigfrak.guiHeight - 53, 125, 38), "<< Exit", "Menu") ) StartCoroutine(EscapeToMain());
		if ( renameUnit != null ) DrawRenameUnit();
		// Lower GUI.depth draws this script's GUI above scripts with higher depth.
		GUI.depth = -51;
	}

	public virtual  IEnumerator InitializeResources()
	{
		// Later calls end at once because the results live in static fields.
		if ( loadedResources ) yield break;
		PlaceboLoadingBar.Show();
		PlaceboLoadingBar.ShowImage();
		Item.itemPaths = new Dictionary<string, string>();
		GameObject greenLoot = new GameObject();
		greenLoot.name = "Standard Grab Bag Loot";
		Item.standardGrabBagLoot = greenLoot.AddComponent<ItemSet>();
		var standardItems = new List<Item>();
		GameObject blueLoot = new GameObject();
		blueLoot.name = "Superior Grab Bag Loot";
		Item.superiorGrabBagLoot = blueLoot.AddComponent<ItemSet>();
		List<Item> superiorItems = new List<Item>();
		GameObject purpleLoot = new GameObject();
		purpleLoot.name = "Epic Grab Bag Loot";
		Item.epicGrabBagLoot = purpleLoot.AddComponent<ItemSet>();
		List<Item> epicItems = new List<Item>();
		// The upgrades inventory survives scene loads; any earlier one is destroyed first so only
		// one exists.
		if ( Item.upgrades != null ) Destroy(Item.upgrades.gameObject);
		GameObject upgrades = new GameObject();
		upgrades.name = "Upgrades";
		DontDestroyOnLoad(upgrades);
		Item.upgrades = upgrades.AddComponent<Inventory>();
		DontDestroyOnLoad(Item.upgrades);
		int i = 0;
		int pct = 0;
		Item.itemPaths = ResourceList.itemPaths;
		string path = null;
		// Each list is walked through UnityScript runtime enumerators with elements coerced to
		// string; since i is shared across all lists, one frame is yielded after every 8 loads so
		// the loading bar keeps updating.
		IEnumerator iterator11 = UnityRuntimeServices.GetEnumerator(ResourceList.standardLoot);
		while ( iterator11.MoveNext() )
		{
			object obj = iterator11.Current;
			if ( obj is string == false ) obj = RuntimeServices.Coerce(obj, typeof(string));
			path = (string)obj;
			standardItems.Add((Item)(object)Resources.Load(path, typeof(Item)));
			UnityRuntimeServices.Update(iterator11, path);
			i++;
			if ( i % 8 == 0 ) yield return null;
		}

		IEnumerator iterator21 = UnityRuntimeServices.GetEnumerator(ResourceList.superiorLoot);
		while ( iterator21.MoveNext() )
		{
			object obj = iterator21.Current;
			if ( obj is string == false ) obj = RuntimeServices.Coerce(obj, typeof(string));
			path = (string)obj;
			superiorItems.Add((Item)(object)Resources.Load(path, typeof(Item)));
			UnityRuntimeServices.Update(iterator21, path);
			i++;
			if ( i % 8 == 0 ) yield return null;
		}

		IEnumerator iterator3 = UnityRuntimeServices.GetEnumerator(ResourceList.epicLoot);
		while ( iterator3.MoveNext() )
		{
			object obj = iterator3.Current;
			if ( obj is string == false ) obj = RuntimeServices.Coerce(obj, typeof(string));
			path = (string)obj;
			epicItems.Add((Item)(object)Resources.Load(path, typeof(Item)));
			UnityRuntimeServices.Update(iterator3, path);
			i++;
			if ( i % 8 == 0 ) yield return null;
		}

		// Keys are unit names and values resource paths; each loaded item is stored under its unit
		// name in Item.minmaxDrops.
		IEnumerator iterator4 = UnityRuntimeServices.GetEnumerator(ResourceList.minmaxDrops.Keys);
		while ( iterator4.MoveNext() )
		{
			object obj = iterator4.Current;
			if ( obj is string == false ) obj = RuntimeServices.Coerce(obj, typeof(string));
			var unitName = (string)obj;
			Item.minmaxDrops[unitName] = (Item)(object)Resources.Load(ResourceList.minmaxDrops[unitName], typeof(Item));
			UnityRuntimeServices.Update(iterator4, unitName);
			i++;
			if ( i % 8 == 0 ) yield return null;
		}

		IEnumerator iterator5 = UnityRuntimeServices.GetEnumerator(ResourceList.upgrades);
		while ( iterator5.MoveNext() )
		{
			object obj = iterator5.Current;
			if ( obj is string == false ) obj = RuntimeServices.Coerce(obj, typeof(string));
			path = (string)obj;
			var upgradeResource = (Item)(object)Resources.Load(path, typeof(Item));
			UnityRuntimeServices.Update(iterator5, path);
			// Upgrades are instantiated copies of the loaded asset, renamed to the asset's name so
			// they drop Unity's "(Clone)" suffix.
			var upgrade = (Item)Instantiate(upgradeResource);
			upgrade.name = upgradeResource.name;
			Item.upgrades.AddItem(upgrade);
			i++;
			if ( i % 8 == 0 ) yield return null;
		}

		ItemMutator.mutatorPaths = ResourceList.mutatorPaths;
		CombatUnit.profilePaths = ResourceList.profilePaths;
		// The grab-bag arrays are filled only after every load; the guard is set one frame later.
		Item.standardGrabBagLoot.items = standardItems.ToArray();
		Item.superiorGrabBagLoot.items = superiorItems.ToArray();
		Item.epicGrabBagLoot.items = epicItems.ToArray();
		yield return null;
		loadedResources = true;
	}

	public virtual  IEnumerator Start()
	{
		// Maximum difficulty uses a different default jump target, and AddFallbackToShipyard then
		// uses altStartingItems.
		if ( Options.difficulty == Options.maxDifficulty ) defaultJumpTarget = "Homestead";
		else defaultJumpTarget = "Deep Forward A";
		// The container sits at the menu's origin; ships are parented to it so turning it turns
		// the whole ring.
		modelContainer = new GameObject();
		modelContainer.name = "Model Container";
		container = modelContainer.transform;
		container.parent = transform;
		container.localPosition = Vector3.zero;
		container.localRotation = Quaternion.identity;
		Cursor.visible = true;
		Time.timeScale = 1f;
		if ( Zigfrak.game && Zigfrak.game.mainCamera != null )
		{
			BlurEffect blur = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
			if ( blur ) blur.enabled = true;
		}
		galaxyName = GalaxyName.Nautilus;
		string key = "galaxy";
		// A missing galaxy key is written with the default so later reads find it.
		if ( GhettoPrefs.HasKey(key) ) galaxyName = (GalaxyName)GhettoPrefs.GetInt(key);
		else GhettoPrefs.SetInt(key, (int)galaxyName);
		Zigfrak.currentGalaxy = galaxyName;
		// A profile without slot 0 gets the fallback ship and inventory before the slots are read.
		if ( !GhettoPrefs.HasKey("shipyard.0") ) AddFallbackToShipyard();
		shipyardMembers = new Dictionary<string, bool>();
		// Scans 25 slots when MasterMenu.hash is non-empty, else 4; empty slots are skipped, so
		// saved slots 0 and 2 give two entries at indexes 0 and 1.
		int maxShips = (MasterMenu.hash != string.Empty) ? 25 : 4;
		int i = 0;
		while ( i < maxShips )
		{
			key = "shipyard." + i;
			if ( GhettoPrefs.HasKey(key) )
			{
				string unitName = GhettoPrefs.GetString(key);
				unitNames.Add(unitName);
				shipyardMembers[unitName] = true;
			}
			i++;
		}
		playerName = GhettoPrefs.GetString("name");
		Zigfrak.playerName = playerName;
		playerLevel = GhettoPrefs.GetInt("metric.Level");
		playerLocation = GhettoPrefs.GetString("location");
		PlaceboLoadingBar.statusText = "Initializing Resources...";
		PlaceboLoadingBar.SetHint();
		// Yields one frame so the status text shows before resource loading.
		yield return null;
		yield return StartCoroutine(InitializeResources());
		loadedShips = true;
		int c = unitNames.Count;
		// With exactly one ship and no game running no models are spawned and the ship index is
		// not restored; LateUpdate then starts loading the galaxy with that single ship.
		if ( c == 1 && !Zigfrak.game ) yield break;
		string indexKey = "currentShip";
		// In the menu a stored index beyond the ship count falls back to the first ship; Resume
		// keeps it, since it names a shipyard slot.
		if ( GhettoPrefs.HasKey(indexKey) ) Zigfrak.currentShipIndex = GhettoPrefs.GetInt(indexKey);
		else Zigfrak.currentShipIndex = 0;
		if ( !skipMenu && Zigfrak.currentShipIndex >= c ) Zigfrak.currentShipIndex = 0;
		// Ships are spaced evenly: 4 ships sit 90 degrees apart, ship i at angle * i, the same
		// angle LateUpdate turns to for index i.
		float angle = 360f / c;
		i = 0;
		while ( i < c )
		{
			float a = angle * i;
			// Each ship is placed at the same spot while the container is turned to its angle and
			// is parented afterwards, so resetting the container below swings it to minus that
			// angle; turning the container to angle * i later brings ship i back to that spot.
			container.localRotation = Quaternion.Euler(container.localRotation.eulerAngles.x, a, container.localRotation.eulerAngles.z);
			CombatUnit thisUnit = CombatUnit.Spawn(unitNames[i], true, 1, false);
			thisUnit.transform.position = transform.InverseTransformPoint(new Vector3(0, 0, 1500));
			// Points each ship at the container's centre.
			thisUnit.transform.rotation = Quaternion.LookRotation(container.position - thisUnit.transform.position);
			units.Add(thisUnit);
			thisUnit.transform.parent = container;
			i++;
		}
		container.localRotation = Quaternion.identity;
		PlaceboLoadingBar.Hide();
		InventoryUI.drawingAlternateToolbar = false;
	}

	public virtual  IEnumerator LoadGalaxy()
	{
		loadGalaxy = false;
		loading = true;
		// Saves every ship's skin texture to prefs before any scene change.
		IEnumerator iterator6 = UnityRuntimeServices.GetEnumerator(units);
		while ( iterator6.MoveNext() )
		{
			object obj = iterator6.Current;
			if ( obj is CombatUnit == false ) obj = RuntimeServices.Coerce(obj, typeof(CombatUnit));
			CombatUnit unit = (CombatUnit)obj;
			Skinnable skinnable = unit.GetComponent<Skinnable>();
			UnityRuntimeServices.Update(iterator6, unit);
			skinnable.SaveTextureToPrefs();
		}
		// Inside a running game the selected ship replaces the player's unit in place: spawned at
		// the player's current level, given control, then the menu is destroyed.
		if ( Zigfrak.game )
		{
			Zigfrak.hideGUI = false;
			CombatUnit captureUnit = units[Zigfrak.currentShipIndex];
			SubtitleConsole.Write("Switching to " + captureUnit.name + "...");
			yield return null;
			CombatUnit newUnit = CombatUnit.Spawn(captureUnit.originalName, Zigfrak.playerKC.GetMetric(Metric.Level), false);
			Zigfrak.playerUnit.TransferControlTo(newUnit);
			BlurEffect blur = Zigfrak.game.mainCamera.GetComponent<BlurEffect>();
			if ( blur ) blur.enabled = false;
			Destroy(gameObject);
			PlaceboLoadingBar.Hide();
			yield break;
		}
		// Otherwise the menu survives the scene loads so this coroutine keeps running; the cleared
		// statics make the wait loop below pass only once the new scene has registered its
		// objects.
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
		Registrar.current = null;
		Zigfrak.game = null;
		Zigfrak.hideGUI = false;
		PositionManager.loadingMap = false;
		yield return null;
		if ( Fader.current != null ) Fader.current.SetSolid(Color.black);
		PlaceboLoadingBar.statusText = "Initializing Game...";
		yield return null;
		// "_Empty" alone clears the old scene, then "_Galaxy" is added on top and the map content
		// is loaded into it.
		AsyncOperation async = Application.LoadLevelAsync("_Empty");
		yield return async;
		PlaceboLoadingBar.statusText = "Initializing Galaxy...";
		yield return null;
		Zigfrak.currentGalaxy = galaxyName;
		async = Application.LoadLevelAdditiveAsync("_Galaxy");
		yield return async;
		PlaceboLoadingBar.statusText = "Loading Map: " + galaxyName;
		yield return null;
		yield return StartCoroutine(GalaxyLoader.LoadGalaxy(galaxyName.ToString()));
		PlaceboLoadingBar.statusText = "Loading Player: " + playerName;
		yield return null;
		// Polls every 0.125 s until the game, command toolbar and registrar all exist; there is no
		// timeout.
		while ( true )
		{
			if ( Zigfrak.game && CommandToolbar.current && Registrar.current )
			{
				break;
			}
			yield return new WaitForSeconds(0.125f);
		}
		StatusConsole.Clear();
		SubtitleConsole.Clear();
		Zigfrak.hideGUI = true;
		// Loads the save for the chosen ship, raises ChangedGalaxy, then destroys the menu.
		yield return StartCoroutine(SaveGame.LoadWithShipIndex(Zigfrak.currentShipIndex));
		Zigfrak.Throw(ZigEvent.ChangedGalaxy, gameObject, null);
		Destroy(gameObject);
		yield break;
	}

	public virtual  IEnumerator EscapeToMain()
	{
		// Hides the menu and stops LateUpdate input before the scene at build index 1 loads.
		escapeToMain = true;
		yield return null;
		AsyncOperation async = Application.LoadLevelAsync(1);
		yield return async;
		PlaceboLoadingBar.Hide();
	}

	public virtual  void LateUpdate()
	{
		if ( escapeToMain || !loadedShips ) return;
		// The index can change from OnGUI clicks or arrow keys; both get the beep here.
		if ( Zigfrak.currentShipIndex != prevIndex )
		{
			GetComponent<AudioSource>().PlayOneShot(mouseOverBeep, Options.uiVolume * 0.01f);
			prevIndex = Zigfrak.currentShipIndex;
		}
		// LoadGalaxy clears loadGalaxy on its first step, so it is started once while loading
		// stays true.
		if ( loadGalaxy )
		{
			GetComponent<AudioSource>().PlayOneShot(mouseDownBeep, Options.uiVolume * 0.01f);
			loading = true;
			StartCoroutine(LoadGalaxy());
		}
		else
		{
			if ( loading ) return;
			if ( skipMenu )
			{
				skipMenu = false;
				loading = true;
				loadGalaxy = true;
				return;
			}
			int unitCount = unitNames.Count;
			if ( unitCount == 0 ) return;
			// A single ship needs no choice, so it is entered straight away.
			if ( unitCount == 1 )
			{
				loading = true;
				loadGalaxy = true;
				return;
			}
			if ( Fader.current != null ) Fader.current.SetFadeOut();
			float angle = 360f / unitCount;
			// Eases the container's yaw toward angle * index; as Time.time - lerpTime grows toward
			// 1 the ship settles at the front.
			container.localRotation = Quaternion.Euler(container.localRotation.eulerAngles.x, Mathf.LerpAngle(container.localRotation.eulerAngles.y, angle * Zigfrak.currentShipIndex, Time.time - lerpTime), container.localRotation.eulerAngles.z);
			if ( Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow) )
			{
				Zigfrak.currentShipIndex = (Zigfrak.currentShipIndex + 1) % unitCount;
				lerpTime = Time.time;
			}
			else if ( Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow) )
			{
				// C# % keeps the sign, so index 0 with 4 ships gives -1, corrected to 3 on the
				// next line.
				Zigfrak.currentShipIndex = (Zigfrak.currentShipIndex - 1) % unitCount;
				if ( Zigfrak.currentShipIndex < 0 ) Zigfrak.currentShipIndex += unitCount;
				lerpTime = Time.time;
			}
			else if ( Input.GetKeyDown(KeyCode.Return) )
			{
				loadGalaxy = true;
			}
			else if ( Input.GetKeyDown(KeyCode.Escape) )
			{
				StartCoroutine(EscapeToMain());
			}
		}
	}

	public virtual  void AddFallbackToShipyard()
	{
		GhettoPrefs.SetString("shipyard.0", fallbackUnit.name);
		GhettoPrefs.SetString("location", defaultJumpTarget);
		// Save time in whole Unix seconds.
		GhettoPrefs.SetInt("savetime", (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
		GhettoPrefs.SetInt("faction", (int)fallbackUnit.defaultFaction);
		GhettoPrefs.SetInt("metric.Level", 1);
		// i is a running inventory slot across the item sets, weapons, thrusters and starting
		// items, so each item gets its own "inventory.N" keys; 3 set items and 2 weapons fill
		// slots 0 to 4.
		int i = 0;
		ItemSet[] array = fallbackUnit.inventoryItemSets;
		int num = 0;
		while ( num < array.Length )
		{
			ItemSet set = array[num];
			Item[] items = set.items;
			int num2 = 0;
			while ( num2 < items.Length )
			{
				Item item = items[num2];
				SaveFallbackItem(item, i);
				i++;
				num2++;
			}
			num++;
		}
		if ( fallbackUnit.weaponItemSet )
		{
			Item[] items2 = fallbackUnit.weaponItemSet.items;
			int num3 = 0;
			while ( num3 < items2.Length )
			{
				Item item = items2[num3];
				SaveFallbackItem(item, i);
				i++;
				num3++;
			}
		}
		if ( fallbackUnit.thrusterItemSet )
		{
			Item[] items3 = fallbackUnit.thrusterItemSet.items;
			int num4 = 0;
			while ( num4 < items3.Length )
			{
				Item item = items3[num4];
				SaveFallbackItem(item, i);
				i++;
				num4++;
			}
		}
		// Starting items depend on difficulty, matching the jump target chosen in Start.
		Item[] loot = Options.difficulty != Options.maxDifficulty ? startingItems : altStartingItems;
		Item[] array2 = loot;
		for ( int num5 = 0; num5 < array2.Length; num5++ )
		{
			Item item = array2[num5];
			SaveFallbackItem(item, i);
			i++;
		}
		CommandToolbar.ResetSavedSlots();
	}

	public virtual  void SaveFallbackItem(Item item, int i)
	{
		// A null item writes nothing but its slot number is still used up by the caller.
		if ( !(bool)item ) return;
		string baseKey = "inventory." + i;
		GhettoPrefs.SetString(baseKey + ".name", item.name);
		GhettoPrefs.SetInt(baseKey + ".index", item.stackIndex);
		// New items are saved at full durability.
		GhettoPrefs.SetFloat(baseKey + ".durability", item.maxDurability);
		GhettoPrefs.SetString(baseKey + ".id", item.id);
		GhettoPrefs.SetDouble(baseKey + ".ctime", item.CTime());
	}

	public virtual  void OnApplicationQuit()
	{
		// The first quit is cancelled so CleanupAndQuit can save; it quits again with
		// allowQuitting set, and that call passes.
		if ( allowQuitting == false )
		{
			Application.CancelQuit();
			StartCoroutine(CleanupAndQuit());
		}
	}

	public virtual  IEnumerator CleanupAndQuit()
	{
		Options.prefs.SetBool(Zigfrak.fullscreenModeKey, Screen.fullScreen);
		Options.prefs.Save();
		yield return StartCoroutine(SaveGame.Save());
		Zigfrak.SetWindowedMode();
		yield return null;
		allowQuitting = true;
		Application.Quit();
	}

	public virtual  void DrawRenameUnit()
	{
		if ( renameUnit == null ) return;
		CombatUnit thisUnit = units[Zigfrak.currentShipIndex];
		if ( !(bool)thisUnit ) return;
		// Closes the dialog when the selection has moved to another ship.
		if ( renameUnit != thisUnit )
		{
			renameUnit = null;
			return;
		}
		BeginDialog("Rename " + renameUnit.name + "?", Color.white);
		GUILayout.Label("Give this unit in your shipyard a different name? This does not effect your character's name.");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Input is capped at 16 characters and whitespace is purged on every frame.
		renameName = MasterMenu.PurgeWhitespace(GUILayout.TextField(renameName, 16, "UserText", new GUILayoutOption[] { GUILayout.Width(150) }));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if ( GUILayout.Button("Cancel", new GUILayoutOption[] { GUILayout.Width(75), GUILayout.Height(32) }) )
		{
			renameUnit = null;
			renameName = string.Empty;
		}
		if ( GUILayout.Button("Done", new GUILayoutOption[] { GUILayout.Width(75), GUILayout.Height(32) }) )
		{
			// An empty name keeps the old one; the new name is set on the spawned object, which
			// the list and LoadGalaxy's subtitle read.
			if ( renameName != string.Empty ) renameUnit.name = renameName;
			renameUnit = null;
			renameName = string.Empty;
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}

	public virtual  void BeginDialog(string title, Color color)
	{
		// A 400 by 180 box centred in GUI space, with the title bar taking its top 32 pixels.
		Rect rect = new Rect(Zigfrak.guiWidth / 2 - 200, Zigfrak.guiHeight / 2 - 90, 400, 180);
		GUI.Box(rect, string.Empty, "Window");
		GUI.Box(rect, string.Empty, "Window");
		rect.width += 24;
		GUI.Box(rect, string.Empty, "ScrollView");
		rect.width -= 24;
		GUI.contentColor = color;
		GUI.Box(new Rect(rect.x, rect.y, rect.width, 32), title, "Window");
		GUI.contentColor = Color.white;
		rect.y += 32;
		rect.height -= 32;
		// This area stays open for the caller's layout and must be closed by EndDialog.
		GUILayout.BeginArea(rect);
	}

	public virtual  void EndDialog()
	{
		GUILayout.Space(4);
		GUILayout.EndArea();
	}

	public virtual  void Main()
	{
	}
}
