/*
 * Drives the game's front-end menu as one long-lived Unity component: Awake sets up prefs storage
 * and the Steam layer, Start runs the Init coroutine (optional cloud download), and after that
 * OnGUI and LateUpdate split the work each frame. OnGUI only draws, choosing one dialog from a
 * priority chain of boolean and WWW fields. LateUpdate polls pending web requests, turns their
 * results back into those fields, and turns keyboard or gamepad input into the keyDown and index
 * flags that OnGUI reads on the next draw. License checking, loot codes, save slots and update
 * checks all go through this shared field state rather than through return values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;

[System.Serializable]
public class MasterMenu : MonoBehaviour {
///////////////////////////////////////////////////////////
//
//	Inspector controlled fields
//
///////////////////////////////////////////////////////////
	public bool is64Bit;
	/// <summary>
	/// Selects the platform path. Demo and Steam start the Steam manager and skip license checks,
	/// and Demo also hides the Update button and turns Register into a store Buy button.
	/// </summary>
	public Distributor distributor;
	public Texture2D logo;
	public Rect logoRect;
	public GUISkin mySkin;
	
	/// <summary>
	/// Height and width of every standard dialog button. BeginDialog also uses the height as the
	/// height of the title bar.
	/// </summary>
	private int buttonHeight = 32;
	private int buttonWidth = 85;
	
///////////////////////////////////////////////////////////
//
//	Attributes
//
///////////////////////////////////////////////////////////
	[System.NonSerialized]
	public static string versionKey = "zigfrak.version";
	[System.NonSerialized]
	public static string majorVersionKey = "zigfrak.majorVersion";
	[System.NonSerialized]
	public static string sKey = "zigfrak.serial";
	[System.NonSerialized]
	public static string hKey = "zigfrak.hash";

	/// <summary>
	/// Static so that license state survives the scene reload started after a successful
	/// validation. An empty hash with a non-empty serial greys out the first menu item and shows
	/// the "Revalidation Needed" footer.
	/// </summary>
	[System.NonSerialized]
	public static string serial = string.Empty;
	[System.NonSerialized]
	public static string hash = string.Empty;

	/// <summary>
	/// Alpha used for menu entries that are not highlighted; the highlighted entry is drawn at full
	/// alpha.
	/// </summary>
	[System.NonSerialized]
	public static float fadedAlpha = 0.5f;

	private GalaxyName galaxyName = GalaxyName.None;
	
	/// <summary>
	/// Set by the New Game entry (index 2). It gates the DESTRUCT confirmation dialog that wipes
	/// player data.
	/// </summary>
	private bool verifyObliteration = false;
	private string verifyString = string.Empty;
	private bool chooseSlot = false;
	
	/// <summary>
	/// Number of entries in each of the three slot lists. It also sets the wrap-around range for
	/// pendingSlot, so with 8 a step up from slot 0 lands on slot 7.
	/// </summary>
	private int slotCount = 8;
	
	/// <summary>
	/// Any non-empty value stops normal menu drawing and shows an Exit-only dialog. Init also
	/// checks it after each cloud step, so the first failure skips every later step.
	/// </summary>
	[System.NonSerialized]
	public static string loadingError = string.Empty;
	
	/// <summary>
	/// Make sure each slot list's populate coroutine starts only once after InitSlots. LateUpdate
	/// sets the flag before it starts the coroutine.
	/// </summary>
	[System.NonSerialized]
	static bool loadedSlots = false;
	[System.NonSerialized]
	static bool loadedSnapshotSlots = false;
	[System.NonSerialized]
	static bool loadedTierSnapshotSlots = false;
	
	/// <summary>
	/// Each list holds slotCount entries. A null entry means an empty slot; otherwise the entry is
	/// a display label built by the matching populate coroutine.
	/// </summary>
	[System.NonSerialized]
	static List<string> slots;
	[System.NonSerialized]
	static List<string> snapshotSlots;
	[System.NonSerialized]
	static List<string> tierSnapshotSlots;
	
	/// <summary>
	/// Always points at one of the three lists. LoadSlot, LateUpdate and DrawChooseSlot compare
	/// references (not contents) against it to tell which kind of slot is shown.
	/// </summary>
	[System.NonSerialized]
	static List<string> useSlots;

	/// <summary>
	/// Layered save-slot dialog flags. ShouldObliterate and ClearChooseSlot reset them together so
	/// that a stale confirmation never reappears.
	/// </summary>
	private bool drawSaveOrLoadDialog = false;
	private bool drawConfirmSaveDialog = false;
	private bool drawConfirmLoadDialog = false;
	/// <summary>
	/// Highlighted slot row. LateUpdate compares it with prevPendingSlot to play the hover beep
	/// once per change.
	/// </summary>
	private int pendingSlot = 0;
	private int prevPendingSlot = 0;
	
	/// <summary>
	/// Base names for the player and shared prefs files. Numbered slots append ".N", snapshots
	/// ".N+1" and tier snapshots ".Tier_0N" to these names.
	/// </summary>
	[System.NonSerialized]
	public static string oldPrefsFilename = "Player";
	[System.NonSerialized]
	public static string prefsFilename = "Player-BBQ";
	[System.NonSerialized]
	public static string oldSharedPrefsFilename = "Shared";
	[System.NonSerialized]
	public static string sharedPrefsFilename = "Shared-BBQ";
	
	/// <summary>
	/// doLoad asks LateUpdate to start LaunchGame. didLoad is set once launching begins and
	/// afterwards makes LateUpdate return early and OnGUI show only the loading bar.
	/// </summary>
	private bool doLoad = false;
	private bool didLoad = false;

	/// <summary>
	/// Highlighted main menu entry, kept in the range 0 to 4 (Resume/New, Manage Saves, New Game,
	/// Options, Exit). prevIndex drives the hover beep.
	/// </summary>
	private int index = 0;	
	/// <summary>
	/// One-shot "activate" flag. LateUpdate sets it from Enter or a gamepad button at the end of a
	/// frame; OnGUI's dialogs read it as a confirm press; the next LateUpdate acts on it and clears
	/// it.
	/// </summary>
	private bool keyDown = false;		
	private int prevIndex = 0;
	
	private Vector3 prevMousePos;
	/// <summary>
	/// Set by keyboard or gamepad navigation so that a mouse resting over a button does not pull
	/// the highlight back. Cleared as soon as the mouse moves.
	/// </summary>
	private bool ignoreMouse = false;
	
	public string version;
	public string majorVersion;

	public AudioClip mouseOverBeep;
	public AudioClip mouseDownBeep;
	
	public Texture2D zoomTexture;

	private bool enterName = false;

	private string playerName = string.Empty;

	private bool enterDifficulty = false;
	
	/// <summary>
	/// License validation request to the host returned by hostWWW. LateUpdate consumes it and then
	/// nulls it.
	/// </summary>
	private WWW www = null;
	private string error = string.Empty;

	private string code1 = string.Empty;
	private string code2 = string.Empty;
	private string code3 = string.Empty;

	/// <summary>
	/// Marks a validation in progress from the Register press until the server reply is handled, so
	/// OnGUI keeps the validating dialog up.
	/// </summary>
	private bool isValidating = false;

	private bool enterSerial = false;
	
	/// <summary>
	/// Update check request. versionFilename stays empty until a successful reply, is "n/a" when
	/// the build is current, and otherwise holds the download file name.
	/// </summary>
	private WWW versionWWW = null;
	private string versionFilename = string.Empty;
	
	/// <summary>
	/// First step of license validation: fetches the name of the license server host. LateUpdate
	/// then builds the second request from it.
	/// </summary>
	private WWW hostWWW = null;

	private string hostURL = "http://spacegame-api.example/host";
	
	/// <summary>
	/// Link waiting for user confirmation in DrawLinkDialog. The short form hides the query string
	/// for display.
	/// </summary>
	private string pendingURL = string.Empty;
	private string shortPendingURL = string.Empty;
	
	/// <summary>
	/// Counts "Try Again" presses. Once it reaches 2, the retry button disappears and cancelling a
	/// validation marks the license as failed.
	/// </summary>
	private int validateRetryCount = 0;

	/// <summary>
	/// The single live menu instance. Start destroys any earlier one's GameObject before taking its
	/// place.
	/// </summary>
	[System.NonSerialized]
	public static MasterMenu current;

	/// <summary>
	/// reload is raised after a successful license check. LateUpdate turns it into reloading and
	/// starts Reload; while reloading, OnGUI and LateUpdate do nothing.
	/// </summary>
	private bool reload = false;
	private bool reloading = false;
	private bool allowQuitting = false;

	/// <summary>
	/// Once set, the first menu entry is drawn disabled and cannot start a game until a later
	/// successful hash check clears the flag.
	/// </summary>
	[System.NonSerialized]
	static bool failedToValidate = false;
	
	/// <summary>
	/// Static so that Init runs only once per process, even though the menu scene reloads.
	/// </summary>
	[System.NonSerialized]
	static bool initialized = false;
	
	public Options options;

	private Vector2 messageScrollPos;

	[System.NonSerialized]
	static WWW motdWWW = null;
	/// <summary>
	/// motdAlpha fades the message of the day in over about one second after the download finishes;
	/// showMOTDAlpha fades the startup toggle in and out while the mouse is over the message area.
	/// </summary>
	private float motdAlpha = 0;
	private float showMOTDAlpha = 0;

	private string lootCode1 = string.Empty;
	private string lootCode2 = string.Empty;
	private string lootCode3 = string.Empty;
	private string lootCode = string.Empty;
	private WWW lootWWW = null;
	private string lootURL = "http://spacegame-api.example/flax?code=";
	private bool drawLootCode = false;
	private bool lootCodeFailed = false;
	private bool lootCodeSucceeded = false;
	private string lootCodeQuip = string.Empty;
	/// <summary>
	/// One of these is picked at random for the success dialog, and one of the error quips for the
	/// failure dialog.
	/// </summary>
	private string[] lootCodeQuips = new string[] {
		"It's an older code... but it checks out.",
		"Like Flax? There's more where that came from.",
		"Loyalty has its rewards. Sweet, Flaxxy rewards.",
		"Thank you for following Zigfrak!",
		"Best. Loot Code. Ever.",
		"More loot for you!",
		"Congratulations!",
		"That's some expert code-entering.",
		"Keep following Zigfrak... the Flax must flow!",
		"Flax!",
		"There's something coming through on your Flax machine...",
		"Just the Flax, ma'am!",
		"I'll bring the Flax, you bring the snacks.",
		"Look at all that Flax. Just look at it.",
		"Hey, where did all this Flax come from?",
		"Do you have any idea what the street value of this stuff is?",
		"I wonder if it's legal to sell this stuff to kids."
	};
	private string[] lootCodeErrorQuips = new string[] {
		"D'oh!",
		"Well, that sucks.",
		"You hate it when this happens.",
		"I'd love to throw some Flax your way, but, you know...",
		"Sorry to be the one to say it, but the Universe hates you.",
		"Yeah. No.",
		"So, about that code you just entered...",
		"Your Loot Code wasn't recognized. Did it recently change its appearance?",
		"Sorry, that code's no good.",
		"Unable to validate code due to reasons.",
		"Bummer.",
		"Downer.",
		"Audible sigh.",
		"Crap!",
		"That didn't work. Maybe you entered a Poot Code instead of a Loot Code?"
	};
	/// <summary>
	/// Number of prefs slots ("lootCode.0" to "lootCode.24") used to remember redeemed codes until
	/// they expire.
	/// </summary>
	private int rememberLootCodes = 25;

	private const uint storeAppId = 0;
			
	/// <summary>
	/// Opens a fixed 550x350 dialog centred on the virtual GUI area, draws a title bar, and opens a
	/// GUILayout area inset 4 pixels below it. Every call must be paired with EndDialog, which
	/// closes that area. Worked example: the content area ends up 542 wide and 350 - 32 - 8 = 310
	/// high.
	/// </summary>
	public virtual void BeginDialog(string title, Color color) {
		Rect rect = new Rect(((Zigfrak.guiWidth * 0.5f) - 275), ((Zigfrak.guiHeight * 0.5f) - 175), 550, 350);
		GUI.Box(rect, string.Empty, "Window");
		// The frame box is drawn 24 pixels wider than the window, and the width is restored before
		// the title bar and content area are laid out.
		rect.width = (rect.width + 24);
		GUI.Box(rect, string.Empty, "ScrollView");
		rect.width = (rect.width - 24);
		GUI.contentColor = color;
		GUI.Box(new Rect(rect.x, rect.y, rect.width, buttonHeight), title, "Window");
		GUI.contentColor = Color.white;
		rect.y = (rect.y + buttonHeight);
		rect.height = (rect.height - buttonHeight);
		rect.x = (rect.x + 4);
		rect.width = (rect.width - 8);
		rect.y = (rect.y + 4);
		rect.height = (rect.height - 8);
		GUILayout.BeginArea(rect);
	}
	
	public virtual void EndDialog() {
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Shows one of three states: a request in flight, a finished result, or code entry. The order
	/// matters, because a finished request nulls lootWWW and sets a result flag.
	/// </summary>
	public virtual void DrawLootCodeDialog() {
		if (lootWWW != null) DrawLootCodeValidationDialog();
		else if ((lootCodeSucceeded || lootCodeFailed)) DrawLootCodeValidatedDialog();
		else {
		    BeginDialog("Enter Loot Code", Color.cyan);
		    GUILayout.Label("Access unique loot with Flax! Don't have Flax? Enter a Loot Code! Don't have a Loot Code? Follow @spacegamedev on Twitter for Loot Codes, Poot Codes, and more! Flax!", "Document", new GUILayoutOption[] {GUILayout.ExpandWidth(true)});
		    GUILayout.Label("If you have a Loot Code, go ahead and paste it in now.", "Document");
		    GUILayout.FlexibleSpace();
		    GUILayout.BeginHorizontal();
		    GUILayout.FlexibleSpace();
		    GUI.SetNextControlName("Code1");
		    // The first field accepts up to 14 characters so that a full pasted code fits.
		    // Whitespace is stripped and letters are upper-cased on every draw.
		    lootCode1 = (PurgeWhitespace(GUILayout.TextField(lootCode1, 14, "UserText", new GUILayoutOption[] {GUILayout.Width(60)})) as string).ToUpper();
		    if (lootCode1.Length == 0) GUI.FocusControl("Code1");
		    // Makes the hyphen separators background-less, then restores opaque backgrounds for
		    // the next text field.
		    Color bg = GUI.backgroundColor;
		    bg.a = 0;
		    GUI.backgroundColor = bg;
		    GUILayout.Space(4);
		    GUILayout.Label("-", "UserText");
		    GUILayout.Space(4);
		    Color bg1 = GUI.backgroundColor;
		    bg1.a = 1;
		    GUI.backgroundColor = bg1;
		    GUI.SetNextControlName("Code2");
		    lootCode2 = (PurgeWhitespace(GUILayout.TextField(lootCode2, 8, "UserText", new GUILayoutOption[] {GUILayout.Width(60)})) as string).ToUpper();
		    Color bg2 = GUI.backgroundColor;
		    bg2.a = 0;
		    GUI.backgroundColor = bg2;
		    GUILayout.Space(4);
		    GUILayout.Label("-", "UserText");
		    GUILayout.Space(4);
		    Color bg3 = GUI.backgroundColor;
		    bg3.a = 1;
		    GUI.backgroundColor = bg3;
		    GUI.SetNextControlName("Code3");
		    lootCode3 = (PurgeWhitespace(GUILayout.TextField(lootCode3, 4, "UserText", new GUILayoutOption[] {GUILayout.Width(60)})) as string).ToUpper();
		    // Splits a pasted code across the three fields. Worked example: "ABCD-EFGH-IJKL"
		    // becomes "ABCDEFGHIJKL", field one keeps "ABCD" and passes "EFGHIJKL" on, and field
		    // two then keeps "EFGH" and passes "IJKL" to field three. The split takes effect after
		    // this frame's fields are drawn, so it appears on the next draw.
		    lootCode1 = System.Text.RegularExpressions.Regex.Replace(lootCode1, "-", string.Empty);
		    if (lootCode1.Length > 4) {
		        lootCode2 = lootCode1.Substring(4, (lootCode1.Length - 4));
		        lootCode1 = lootCode1.Substring(0, 4);
		    }
		    if (lootCode2.Length > 4) {
		        lootCode3 = lootCode2.Substring(4, (lootCode2.Length - 4));
		        lootCode2 = lootCode2.Substring(0, 4);
		    }
		    GUILayout.FlexibleSpace();
		    GUILayout.EndHorizontal();
		    GUILayout.FlexibleSpace();
		    GUILayout.BeginHorizontal();
		    GUILayout.FlexibleSpace();
		    if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) ResetLootCodeStuff();
		    // Validate is offered only when each part is exactly 4 characters; otherwise a greyed
		    // label stands in for the button. Enter (keyDown) also submits.
		    if ((((lootCode1.Length == 4) && (lootCode2.Length == 4)) && (lootCode3.Length == 4))) {
		        if ((GUILayout.Button("Validate", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)}) || keyDown)) {
		            lootCode = ((((lootCode1 + "-") + lootCode2) + "-") + lootCode3);
		            // A code remembered locally and not yet expired fails at once without a
		            // request. Otherwise the request is started, and LateUpdate later routes its
		            // reply to LootCodeSucceeded or LootCodeFailed.
		            if (LootCodeIsUsed()) LootCodeFailed(("Loot code " + lootCode + " has already been used by this player."));
		            else lootWWW = new WWW((lootURL + lootCode));
		        }
		    } else {
		        GUI.color = Color.gray;
		        GUILayout.Label("Validate", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)});
		        GUI.color = Color.white;
		    }
		    GUILayout.Space(-4);
		    GUILayout.EndHorizontal();
		    EndDialog();
		}
	}

	public virtual void DrawLootCodeValidationDialog() {
		BeginDialog("Validating Loot Code...", Color.cyan);
		GUILayout.Label("Beep boop beep boop! Doing computer stuff!", "Document");
		GUILayout.Label("If the code checks out, we\'ll deposit some Flax into your account.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Cancel drops the request reference and resets all entry state, so a reply arriving later
		// is never looked at.
		if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) ResetLootCodeStuff();
		GUILayout.EndHorizontal();
		EndDialog();
	}

	public virtual void DrawLootCodeValidatedDialog() {

		if (lootCodeFailed) {
		    BeginDialog("Failed to Validate Code", Color.red);
		    GUILayout.Label(lootCodeQuip, "Document");
		    GUILayout.Label("Zigfrak isn\'t able to validate the provided Loot Code at this time.", "Document");
		    GUILayout.Label("The code may have expired, or other bad things may have happened.", "Document");
		} else {
		    BeginDialog("Loot Code Accepted!", Color.green);
		    GUILayout.Label(lootCodeQuip, "Document");
		    GUILayout.Label("A deposit of Flax has been made to your account.", "Document");
		    GUILayout.Label("Trade Flax for great stuff at Tier One Imports!", "Document");
		}
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("OK", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) ResetLootCodeStuff();
		GUILayout.EndHorizontal();
		EndDialog();
	}

	/// <summary>
	/// Scans every remembered slot without stopping at a match, so expired entries (expiry time
	/// earlier than now in Unix seconds) are deleted along the way. It returns true only for a
	/// match that has not expired.
	/// </summary>
	public virtual bool LootCodeIsUsed() {
		bool rslt = false;
		double now = Zigfrak.UnixTime();
		for (int i = 0; i < rememberLootCodes; i++) {
		    string iKey = ("lootCode." + i);
		    if (Zigfrak.sharedPrefs.HasKey(iKey)) {
		        if ((Zigfrak.sharedPrefs.GetDouble((iKey + ".expires")) < now)) {
		            Zigfrak.sharedPrefs.DeleteKey(iKey);
		            Zigfrak.sharedPrefs.DeleteKey((iKey + ".expires"));
		        }
		        else if ((Zigfrak.sharedPrefs.GetString(iKey) == lootCode)) rslt = true;
		    }
		}
		return rslt;
	}

	/// <summary>
	/// Clears the request so LateUpdate stops polling, and sets the flag that makes the draw method
	/// show the failure dialog with a random error quip.
	/// </summary>
	public virtual void LootCodeFailed(string message) {
		lootWWW = null;
		lootCodeFailed = true;
		lootCodeQuip = lootCodeErrorQuips[Random.Range(0, lootCodeErrorQuips.Length)];
	}

	/// <summary>
	/// Adds the amount to the shared Flax balance, or starts it at the amount if no balance exists.
	/// The code is then remembered for 7 * 24 * 60 * 60 = 604800 seconds in the first free slot. If
	/// all 25 slots are taken, the code is not recorded.
	/// </summary>
	public virtual void LootCodeSucceeded(int amount) {
		double expires = (Zigfrak.UnixTime() + (7 * 24 * 60 * 60));
		string flaxKey = "currency.Flax";
		if (Zigfrak.sharedPrefs.HasKey(flaxKey)) Zigfrak.sharedPrefs.SetInt(flaxKey, (Zigfrak.sharedPrefs.GetInt(flaxKey) + amount));
		else Zigfrak.sharedPrefs.SetInt(flaxKey, amount);
		for (int j = 0; j < rememberLootCodes; j++) {
		    flaxKey = ("lootCode." + j);
		    if ((!Zigfrak.sharedPrefs.HasKey(flaxKey))) {
		        Zigfrak.sharedPrefs.SetString(flaxKey, lootCode);
		        Zigfrak.sharedPrefs.SetDouble((flaxKey + ".expires"), expires);
		        break;
		    }
		}
		lootWWW = null;
		lootCodeSucceeded = true;
		lootCodeQuip = lootCodeQuips[Random.Range(0, lootCodeQuips.Length)];
	}

	/// <summary>
	/// Returns the loot code flow to its idle state. Clearing drawLootCode also closes the dialog
	/// in OnGUI's priority chain.
	/// </summary>
	public virtual void ResetLootCodeStuff() {
		lootWWW = null;
		lootCode1 = string.Empty;
		lootCode2 = string.Empty;
		lootCode3 = string.Empty;
		lootCode = string.Empty;
		lootCodeQuip = string.Empty;
		drawLootCode = false;
		lootCodeSucceeded = false;
		lootCodeFailed = false;
	}
	
	public virtual void DrawLinkDialog() {
		BeginDialog("Opening Link...", Color.cyan);
		GUILayout.Label("Zigfrak wants to open a link:", "Document");
		GUILayout.Label(shortPendingURL, "Document");
		GUILayout.Label("You may need to bring your browser to the foreground manually.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) ClearPendingURL();
		// Switches to windowed mode before opening the link so that the browser can be brought
		// forward, then clears the pending link, which closes this dialog.
		if (GUILayout.Button("OK", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    Zigfrak.SetWindowedMode();
		    Application.OpenURL(pendingURL);
		    ClearPendingURL();
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	public virtual void DrawFailedToCheckVersion() {
		BeginDialog("Failed to contact server", Color.red);
		GUILayout.Label("Zigfrak was unable to check for a more recent version. Try checking again, and contact support if the issue persists.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Nulling versionWWW removes the version dialog from OnGUI's priority chain.
		if (GUILayout.Button("Sadface", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) this.versionWWW = null;
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	public virtual void DrawRunningCurrentVersion() {
		BeginDialog("Version is current", Color.green);
		GUILayout.Label("You are running the latest and greatest Zigfrak.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Wonderful", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    versionWWW = null;
		    versionFilename = string.Empty;
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	public virtual void DrawUpdateIsAvailable() {
		BeginDialog("An update is available!", Color.yellow);
		GUILayout.Label("A more recent version of Zigfrak is available!", "Document");
		// Steam builds only show an OK button. Other distributors offer a download link built from
		// the file name the server returned.
		switch (distributor) {
	        case Distributor.Steam:
	            GUILayout.Label("If your Steam client is configured for automatic updates, the game will receive the latest patch shortly.", "Document");
	            GUILayout.FlexibleSpace();
	            GUILayout.BeginHorizontal();
	            GUILayout.FlexibleSpace();
	            if (GUILayout.Button("OK", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
	                versionWWW = null;
	                versionFilename = string.Empty;
	            }
	            GUILayout.EndHorizontal();
	            break;
	        default:
	            GUILayout.FlexibleSpace();
	            GUILayout.BeginHorizontal();
	            GUILayout.FlexibleSpace();
	            if (GUILayout.Button("Later", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
	                versionWWW = null;
	                versionFilename = string.Empty;
	            }
	            if (GUILayout.Button("Download!", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
	                SetPendingURL(("http://www.spacegame.example/download/" + versionFilename));
	                versionWWW = null;
	                versionFilename = string.Empty;
	            }
	            GUILayout.EndHorizontal();
	            break;
	    }
		EndDialog();
	}
	
	public virtual void DrawCheckingForUpdates() {
		BeginDialog("Checking for updates...", Color.cyan);
		GUILayout.Label("Zigfrak is checking for a newer version. Just a moment...", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) this.versionWWW = null;
		GUILayout.EndHorizontal();
		EndDialog();
	}

	/// <summary>
	/// Shared by the host lookup, the license request and the error message. Cancel drops both
	/// requests and the error; after two retries it also marks the license as failed.
	/// </summary>
	public virtual void DrawValidatingDialog(string text) {
		BeginDialog("Validating License Key", Color.cyan);
		GUILayout.Label(text, "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    hostWWW = null;
		    www = null;
		    error = string.Empty;
		    if( validateRetryCount >= 2 ) {
		    	failedToValidate = true;
		    }
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Chooses a sub-dialog from the reply. It checks for "n/a" and for an empty file name, which
	/// stays empty when the request failed, because LateUpdate fills it only after an error-free
	/// reply.
	/// </summary>
	public virtual void DrawVersionDialog() {
		if (versionWWW.isDone) {
		    switch ((versionFilename as string)) {
		        case "":
		            DrawFailedToCheckVersion();
		            break;
		        case ("n/a"):
		            DrawRunningCurrentVersion();
		            break;
		        default:
		            DrawUpdateIsAvailable();
		            break;
		    }
		} else DrawCheckingForUpdates();
	}
	
	/// <summary>
	/// Uses the same three-field split as the loot code entry. On Register, license validation
	/// starts by fetching the license host; LateUpdate continues the flow once that request
	/// finishes.
	/// </summary>
	public virtual void DrawLicenseDialog() {
		BeginDialog("Enter License Code", Color.cyan);
		GUILayout.Label("Paste your Zigfrak license code, provided in the fulfillment email you received. To purchase a license, click \"Get Code!\"", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUI.SetNextControlName("Code1");
		code1 = (PurgeWhitespace(GUILayout.TextField(code1, 14, "UserText", new GUILayoutOption[] {GUILayout.Width(60)})) as string).ToUpper();
		if (code1.Length == 0) GUI.FocusControl("Code1");
		Color bg = GUI.backgroundColor;
		bg.a = 0;
		GUI.backgroundColor = bg;
		GUILayout.Space(4);
		GUILayout.Label("-", "UserText");
		GUILayout.Space(4);
		Color bg1 = GUI.backgroundColor;
		bg1.a = 1;
		GUI.backgroundColor = bg1;
		GUI.SetNextControlName("Code2");
		code2 = (PurgeWhitespace(GUILayout.TextField(code2, 8, "UserText", new GUILayoutOption[] {GUILayout.Width(60)})) as string).ToUpper();
		Color bg2 = GUI.backgroundColor;
		bg2.a = 0;
		GUI.backgroundColor = bg2;
		GUILayout.Space(4);
		GUILayout.Label("-", "UserText");
		GUILayout.Space(4);
		Color bg3 = GUI.backgroundColor;
		bg3.a = 1;
		GUI.backgroundColor = bg3;
		GUI.SetNextControlName("Code3");
		code3 = (PurgeWhitespace(GUILayout.TextField(code3, 4, "UserText", new GUILayoutOption[] {GUILayout.Width(60)})) as string).ToUpper();
		code1 = System.Text.RegularExpressions.Regex.Replace(code1, "-", string.Empty);
		if (code1.Length > 4) {
		    code2 = code1.Substring(4, (code1.Length - 4));
		    code1 = code1.Substring(0, 4);
		}
		if (code2.Length > 4) {
		    code3 = code2.Substring(4, (code2.Length - 4));
		    code2 = code2.Substring(0, 4);
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		// "Get Code!" only queues the sales page through the link confirmation dialog; nothing
		// opens until the user accepts.
		if (GUILayout.Button("Get Code!", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) SetPendingURL("http://www.spacegame.example/sales.html");
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    enterSerial = false;
		    code1 = string.Empty;
		    code2 = string.Empty;
		    code3 = string.Empty;
		}
		if ((((code1.Length == 4) && (code2.Length == 4)) && (code3.Length == 4))) {
		    if ((GUILayout.Button("Register", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)}) || keyDown)) {
		        hostWWW = new WWW(hostURL);
		        isValidating = true;
		        enterSerial = false;
		    }
		} else {
		    GUI.color = Color.gray;
		    GUILayout.Label("Register", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)});
		    GUI.color = Color.white;
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}

	/// <summary>
	/// Collects a call sign of up to 16 characters with all whitespace removed. Commit writes it
	/// under the "name" key and moves on to the difficulty choice.
	/// </summary>
	public virtual void DrawNameDialog() {
		BeginDialog("Choose a call sign", Color.cyan);
		GUILayout.Label("Your call sign is your character\'s name. Try to pick something catchy.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		Color bg = GUI.backgroundColor;
		bg.a = 0;
		GUI.backgroundColor = bg;
		GUILayout.Label("Call Sign:", "Menu", new GUILayoutOption[] {GUILayout.Width(150)});
		Color bg1 = GUI.backgroundColor;
		bg1.a = 1;
		GUI.backgroundColor = bg1;
		GUI.SetNextControlName("CallSign");
		playerName = (PurgeWhitespace(GUILayout.TextField(playerName, 16, "UserText", new GUILayoutOption[] {GUILayout.Width(150)})) as string);
		// Focus is forced back to the field on every draw so that typing always goes to it.
		GUI.FocusControl("CallSign");
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Abort", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    enterName = false;
		    playerName = string.Empty;
		}
		GUILayout.FlexibleSpace();
		if (playerName != string.Empty) {
		    if ((GUILayout.Button("Commit", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)}) || keyDown)) {
		        enterName = false;
		        enterDifficulty = true;
		        GhettoPrefs.SetString("name", playerName);
		    }
		} else {
		    GUI.color = Color.gray;
		    GUILayout.Label("Commit", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)});
		    GUI.color = Color.white;
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}

	/// <summary>
	/// Each difficulty writes 0, 1 or 2 into Options.difficulty and sets doLoad, so the next
	/// LateUpdate starts LaunchGame.
	/// </summary>
	public virtual void DrawDifficultyDialog() {
		BeginDialog("Choose difficulty", Color.cyan);
		GUILayout.Label("You can always change difficulty later. Brutal is recommended for experienced players.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Abort", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    playerName = string.Empty;
		    enterDifficulty = false;
		}
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Easy", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    Options.difficulty = 0;
		    enterDifficulty = false;
		    doLoad = true;
		}
		if (GUILayout.Button("Normal", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    Options.difficulty = 1;
		    enterDifficulty = false;
		    doLoad = true;
		}
		if (GUILayout.Button("Brutal", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    Options.difficulty = 2;
		    enterDifficulty = false;
		    doLoad = true;
		}
		GUILayout.EndHorizontal();
		EndDialog();
	}

	/// <summary>
	/// After a DESTRUCT confirmation, backs up the player prefs, wipes them, and writes the version
	/// keys and license pair back into PlayerPrefs so the license survives the wipe.
	/// </summary>
	public virtual void DrawObliterationDialog() {
		if (ShouldObliterate("Verify Obliteration", "This will delete your player data, and is not undoable. All unsaved progress will be lost.\n\nIf you\'d like to save your current game first, go back and select \"Manage Saves\" from the Main Menu.")) {
		    verifyString = string.Empty;
		    verifyObliteration = false;
		    GhettoPrefs.current.CreateBackup();
		    GhettoPrefs.DeleteAll();
		    PlayerPrefs.SetString(versionKey, this.version);
		    PlayerPrefs.SetString(majorVersionKey, this.majorVersion);
		    GhettoPrefs.Save();
		    PlayerPrefs.Save();
		    if (!(serial == string.Empty)) PlayerPrefs.SetString(sKey, serial);
		    if (!(hash == string.Empty)) {
		        PlayerPrefs.SetString(hKey, hash);
		        PlayerPrefs.Save();
		    }
		    // Selects the first menu entry and raises keyDown, so the next LateUpdate acts on it
		    // as if it were chosen. With no "name" key left, that leads to the call sign prompt.
		    index = 0;
		    keyDown = true;
		    Zigfrak.currentShipIndex = 0;
		}
	}

	/// <summary>
	/// Generic typed-confirmation dialog, also used for overwriting save slots. It returns true
	/// only in the frame where Commit (or Enter) is pressed while the field reads "DESTRUCT". Both
	/// Abort and Commit clear every confirmation flag.
	/// </summary>
	public virtual bool ShouldObliterate(string title, string warning) {
		bool rslt = false;
		BeginDialog(title, Color.yellow);
		GUILayout.Label(warning, "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		Color bg = GUI.backgroundColor;
		bg.a = 0;
		GUI.backgroundColor = bg;
		GUILayout.Label("Enter Verification Code \"DESTRUCT\":", "Menu", new GUILayoutOption[] {GUILayout.Width(250)});
		Color bg1 = GUI.backgroundColor;
		bg1.a = 1;
		GUI.backgroundColor = bg1;
		GUI.SetNextControlName("VerifyErase");
		GUI.contentColor = Color.red;
		// The entry is upper-cased and stripped of whitespace, so typing "destruct" also matches.
		// The field holds at most 8 characters, exactly the length of the phrase.
		verifyString = (PurgeWhitespace(GUILayout.TextField(verifyString, 8, "UserText", new GUILayoutOption[] {GUILayout.Width(150)})) as string).ToUpper();
		GUI.contentColor = Color.white;
		GUI.FocusControl("VerifyErase");
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Abort", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    verifyObliteration = false;
		    verifyString = string.Empty;
		    drawConfirmSaveDialog = false;
		    drawConfirmLoadDialog = false;
		    drawSaveOrLoadDialog = false;
		}
		if (verifyString == "DESTRUCT") {
		    GUI.backgroundColor = Color.red;
		    if ((GUILayout.Button("Commit", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)}) || keyDown)) {
		        rslt = true;
		        verifyObliteration = false;
		        verifyString = string.Empty;
		        drawConfirmSaveDialog = false;
		        drawConfirmLoadDialog = false;
		        drawSaveOrLoadDialog = false;
		    }
		    GUI.backgroundColor = Color.white;
		} else {
		    GUI.color = Color.gray;
		    GUILayout.Label("Commit", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)});
		    GUI.color = Color.white;
		}
		GUILayout.Space(-4);
		GUILayout.EndHorizontal();
		EndDialog();
		return rslt;
	}

	public virtual void DrawFailedToLoadSteamDialog() {
		BeginDialog("Failed to load Steam...", Color.yellow);
		GUILayout.Label("Unable to load Steamworks!", "Document");
		GUILayout.Label("Please make sure that Steam is running. If it is running, try restarting the client and launching Zigfrak from your library.", "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Exit", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) Application.Quit();
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	public virtual void DrawLoadingErrorDialog() {
		BeginDialog("Failed to load game data...", Color.yellow);
		GUILayout.Label(loadingError, "Document");
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Exit", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) Application.Quit();
		GUILayout.EndHorizontal();
		EndDialog();
	}
	
	/// <summary>
	/// Draws nothing for the first five frames, until Init has finished, or while reloading. It
	/// also yields the screen while the options screen is shown (Options.drawGUI), so the menu and
	/// the options are never drawn together.
	/// </summary>
	public virtual void OnGUI() {
		if( !initialized || reloading || Time.frameCount < 5 ) return;
		
		if(Options.drawGUI) return;
		
		Zigfrak.UpdateGUIMatrix();
		
		GUI.skin = mySkin;
		
		// Places the logo centred around one third of the GUI width and slightly above the
		// vertical middle.
		var logoPos = new Rect( Zigfrak.guiWidth*0.333f - logoRect.width * 0.5f, Zigfrak.guiHeight*0.5f - logoRect.height*0.625f, logoRect.width, logoRect.height );
		GUI.DrawTexture( logoPos, logo );

		// Demo and Steam builds cannot continue without Steamworks, so every other dialog is
		// suppressed until SteamManager reports it is initialized.
		switch(distributor) {
			case Distributor.Demo:   if( !SteamManager.Initialized ) { DrawFailedToLoadSteamDialog(); return; } break;
			case Distributor.Steam:  if( !SteamManager.Initialized ) { DrawFailedToLoadSteamDialog(); return; } break;
		}

		if (loadingError != (string.Empty as string)) {
		    DrawLoadingErrorDialog();
		    return;
		}
		// The dialog priority chain: only the first true condition is drawn each frame. Loading
		// overrides everything, so a pending request or dialog stays hidden once a game launch
		// starts.
		if ((doLoad || didLoad)) {
		    PlaceboLoadingBar.Show();
		    PlaceboLoadingBar.ShowImage();
		}
		else if (hostWWW != null) DrawValidatingDialog("Contacting license server...");
		else if ((www != null || isValidating)) DrawValidatingDialog("Validating license code...");
		else if (error != string.Empty) DrawValidatingDialog(error);
		else if (pendingURL != string.Empty) DrawLinkDialog();
		else if (versionWWW != null) DrawVersionDialog();
		else if (enterSerial) DrawLicenseDialog();
		else if (enterName) DrawNameDialog();
		else if (enterDifficulty) DrawDifficultyDialog();
		else if (verifyObliteration) DrawObliterationDialog();
		else if (chooseSlot) DrawChooseSlot();
		else if (drawLootCode) DrawLootCodeDialog();
		else {
		    if ((!doLoad && !didLoad && !verifyObliteration)) {
		        // Worked example of the message of the day box size: a 1280-wide GUI gives 640 -
		        // 150 = 490, which is capped to 480; the height is capped to 240.
		        int width = (int)(Zigfrak.guiWidth * 0.5f - 150);
		        int height = Zigfrak.guiHeight - 150;
		        if (width > 480) width = 480;
		        if (height > 240) height = 240;
		        float alpha = motdAlpha;
		        Color color = GUI.color;
		        color.a = alpha;
		        GUI.color = color;
		        Rect rect = new Rect(((Zigfrak.guiWidth*0.5f) - (width * 0.5f)), (Zigfrak.guiHeight * 0.75f), width, height);
		        // The toggle's fade moves by Time.deltaTime per frame toward 1 while the mouse is
		        // inside the box and toward 0 otherwise, so a full fade takes about one second.
		        if( rect.Contains(Input.mousePosition) ) {
		        	if( showMOTDAlpha != 1 ) showMOTDAlpha = Mathf.Clamp01( showMOTDAlpha + Time.deltaTime );
		        } else if( showMOTDAlpha != 0) showMOTDAlpha = Mathf.Clamp01( showMOTDAlpha - Time.deltaTime );
		        GUILayout.BeginArea(rect);
		        // The message of the day fades in only after its download finishes; until then an
		        // empty label keeps the layout stable.
		        if ((!(motdWWW == null) && motdWWW.isDone)) {
		            if ((motdAlpha != 1f)) motdAlpha = Mathf.Clamp01((motdAlpha + Time.deltaTime));
		            GUILayout.Label(motdWWW.text, "Command");
		        }
		        else GUILayout.Label(string.Empty, "Command");
		        Color color2 = GUI.color;
		        color2.a = (GUI.color.a * showMOTDAlpha);
		        GUI.color = color2;
		        if( showMOTDAlpha != 0 ) {
			        GUILayout.FlexibleSpace();
			        bool wasShowMOTD = Options.showMOTD;
			        Options.showMOTD = GUILayout.Toggle(Options.showMOTD, "Show MOTD at startup");
			        // The startup preference is committed only when the toggle actually changes,
			        // so options are not rewritten every frame.
			        if (wasShowMOTD != Options.showMOTD) {
			            Options.prefs.SetBool(Options.showMOTDKey, Options.showMOTD);
			            Options.current.Commit();
			        }
		    	}
		        GUILayout.EndArea();
		        GUI.color = Color.white;
		        // "exists" means there is a current game to resume. Loading is also allowed when
		        // any player slot label is non-null, which LateUpdate uses when skipping menu
		        // entries.
		        bool exists = GhettoPrefs.HasKey("name");
		        bool canLoad = exists;
		        if (!canLoad) {
		            foreach ( string item in slots) {
		                if ((item != (string)null)) {
		                    canLoad = true;
		                    break;
		                }
		            }
		        }
		        int width1 = 300;
		        rect = new Rect(((Zigfrak.guiWidth*0.75f) - (width1 * 0.5f)), (float)0, width1, Zigfrak.guiHeight);
		        GUILayout.BeginArea(rect);
		        GUILayout.FlexibleSpace();
		        GUILayout.Label("Main Menu", "Section", new GUILayoutOption[] {GUILayout.ExpandWidth(true)});
		        GUILayout.Space(12);
		        string label = (!exists ? "New Game" : "Resume Game");
		        // The first entry is drawn as a plain faded label while the license is in a failed
		        // or half-validated state, so it cannot be clicked.
		        if ((failedToValidate || ((serial != string.Empty) && (hash == string.Empty)))) {
		            Color color3 = GUI.color;
		            color3.a = 0.4f;
		            GUI.color = color3;
		            GUILayout.Label(label, "Menu", new GUILayoutOption[] {GUILayout.Width(width1)});
		            Color color4 = GUI.color;
		            color4.a = 1;
		            GUI.color = color4;
		        }
		        else {
		            Color color5 = GUI.color;
		            color5.a = ((index != 0) ? MasterMenu.fadedAlpha : 1);
		            GUI.color = color5;
		            if ((index == 0)) label = (((">> " + label) + " <<"));
		            // The tooltip is set to the label itself, so GUI.tooltip equal to the label
		            // means the mouse is over this entry; that is how hovering moves the
		            // highlight. Clicking only raises keyDown, and LateUpdate performs the action.
		            GUIContent content = new GUIContent(label, label);
		            if (GUILayout.Button(content, "Menu", new GUILayoutOption[] {GUILayout.Width(width1)})) keyDown = true;
		            if ((!ignoreMouse && (((GUI.tooltip as string)) == label))) index = 0;
		        }
		        label = "Manage Saves";
		        Color color6 = GUI.color;
		        color6.a = ((index != 1) ? MasterMenu.fadedAlpha : 1);
		        GUI.color = color6;
		        if ((index == 1)) label = (((">> " + label) + " <<"));
		        GUIContent content1 = new GUIContent(label, label);
		        if (GUILayout.Button(content1, "Menu", new GUILayoutOption[] {GUILayout.Width(width1)})) keyDown = true;
		        if ((!ignoreMouse && (((GUI.tooltip as string)) == label))) index = 1;
		        // The separate New Game entry (index 2) appears only when a current game exists;
		        // otherwise the first entry is already labelled "New Game".
		        if (exists) {
		            label = "New Game";
		            Color color7 = GUI.color;
		            color7.a = ((index != 2) ? MasterMenu.fadedAlpha : 1);
		            GUI.color = color7;
		            if ((index == 2)) label = (((">> " + label) + " <<"));
		            GUIContent content2 = new GUIContent(label, label);
		            if (GUILayout.Button(content2, "Menu", new GUILayoutOption[] {GUILayout.Width(width1)})) keyDown = true;
		            if ((!ignoreMouse && (((GUI.tooltip as string)) == label))) index = 2;
		        }
		        Color color8 = GUI.color;
		        color8.a = ((index != 3) ? MasterMenu.fadedAlpha : 1);
		        GUI.color = color8;
		        label = "Game Options";
		        if ((index == 3)) label = (((">> " + label) + " <<"));
		        GUIContent content3 = new GUIContent(label, label);
		        if (GUILayout.Button(content3, "Menu", new GUILayoutOption[] {GUILayout.Width(width1)})) keyDown = true;
		        if ((!ignoreMouse && (((GUI.tooltip as string)) == label))) index = 3;
		        Color color9 = GUI.color;
		        color9.a = ((index != 4) ? MasterMenu.fadedAlpha : 1);
		        GUI.color = color9;
		        label = "Exit";
		        if ((index == 4)) label = (((">> " + label) + " <<"));
		        GUIContent content4 = new GUIContent(label, label);
		        if (GUILayout.Button(content4, "Menu", new GUILayoutOption[] {GUILayout.Width(width1)})) keyDown = true;
		        if ((!ignoreMouse && (((GUI.tooltip as string)) == label))) index = 4;
		        GUILayout.FlexibleSpace();
		        GUILayout.EndArea();
		        GUI.color = Color.white;
		        GUILayout.BeginArea(new Rect(15, (float)0, (Zigfrak.guiWidth - 30), Zigfrak.guiHeight));
		        GUILayout.FlexibleSpace();
		        Color color10 = GUI.color;
		        color10.a = 0.75f;
		        GUI.color = color10;
		        GUILayout.Label((((("Zigfrak v" + version) + " (") + distributor) + ")"), "Command", new GUILayoutOption[] {GUILayout.Width(500)});
		        GUILayout.Label("© Example Game Studio");
		        Color color11 = GUI.color;
		        color11.a = 1;
		        GUI.color = color11;
		        // The footer shows license state in priority order: contacting the host,
		        // validating, licensed, needing revalidation, and finally the unlicensed or error
		        // state.
		        if (hostWWW != null) {
		            GUI.contentColor = Color.cyan;
		            GUILayout.Label("Contacting license server...");
		            GUI.contentColor = Color.white;
		        }
		        else if (((www != null) || isValidating)) {
		            GUI.contentColor = Color.magenta;
		            GUILayout.Label("Validating license code...");
		            GUI.contentColor = Color.white;
		        }
		        else if (hash != string.Empty) {
		            Color color12 = GUI.color;
		            color12.a = 0.75f;
		            GUI.color = color12;
		            if ((distributor != Distributor.Steam)) GUILayout.Label("Licensed Copy (Thanks!)");
		            DrawTwitterLink();
		            Color color13 = GUI.color;
		            color13.a = 1;
		            GUI.color = color13;
		            GUILayout.Space(4);
		            GUILayout.BeginHorizontal();
		            DrawSupportButton();
		            DrawVersionButton();
		            GUILayout.FlexibleSpace();
		            if (GUILayout.Button("Loot Code!", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) drawLootCode = true;
		            if (GUILayout.Button("spacegame.example", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) SetPendingURL("http://www.spacegame.example/");
		            GUILayout.EndHorizontal();
		        }
		        else if (serial != string.Empty) {
		            GUI.contentColor = Color.yellow;
		            GUILayout.Label("Revalidation Needed");
		            GUI.contentColor = Color.gray;
		            GUILayout.Label("Normally this is automatic, but something went wrong.");
		            GUI.contentColor = Color.white;
		            GUILayout.Space(4);
		            // After two retries the serial is cleared, which moves the footer to the
		            // unlicensed branch and re-enables the first menu entry.
		            if (validateRetryCount < 2) {
		                if (GUILayout.Button("Try Again", "Menu", new GUILayoutOption[] {GUILayout.Width((buttonWidth * 1.5f)), GUILayout.Height(buttonHeight)})) {
		                    hostWWW = new WWW(hostURL);
		                    isValidating = true;
		                    validateRetryCount++;
		                }
		            }
		            else serial = string.Empty;
		        }
		        else {
		            if (error != string.Empty) {
		                GUI.contentColor = Color.yellow;
		                GUILayout.Label(error);
		                GUILayout.Label("Please try again.");
		                GUI.contentColor = Color.white;
		            }
		            else {
		                Color color14 = GUI.color;
		                color14.a = 0.75f;
		                GUI.color = color14;
		                GUILayout.Label("Unlicensed Demo");
		                Color color15 = GUI.color;
		                color15.a = 1;
		                GUI.color = color15;
		            }
		            GUILayout.Space(4);
		            DrawTwitterLink();
		            GUILayout.Space(4);
		            GUILayout.BeginHorizontal();
		            if (enterSerial) {
		                GUI.color = Color.gray;
		                GUILayout.Label("Register", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)});
		                GUI.color = Color.white;
		            }
		            else {
		                // Pulses the Register text between white and cyan once per second by using
		                // the fractional part of Time.time.
		                GUI.contentColor = Color.Lerp(Color.white, Color.cyan, (Time.time % 1));
		                string label1 = "Register";
		                if (distributor == Distributor.Demo) label1 = "Buy";
		                if (GUILayout.Button(label1, "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		                    error = string.Empty;
		                    switch (distributor) {
		                        // Demo builds open the store in the Steam overlay when the Steam
		                        // manager is active, and otherwise queue the store web page as a
		                        // pending link. Other builds open the license code dialog.
		                        case Distributor.Demo: var steamManager = SteamManager.Instance; if( steamManager == null || !steamManager.enabled ) SetPendingURL("http://store.steampowered.com/app/" + storeAppId + "/"); else Steamworks.SteamFriends.ActivateGameOverlayToStore( new Steamworks.AppId_t( storeAppId ), Steamworks.EOverlayToStoreFlag.k_EOverlayToStoreFlag_None ); break;
		                        default: enterSerial = true; break;
		                    }
		                }
		                GUI.contentColor = Color.white;
		            }
		            if ((error != string.Empty)) {
		                GUILayout.Space(4);
		                DrawSupportButton();
		            }
		            GUILayout.FlexibleSpace();
		            if (GUILayout.Button("spacegame.example", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) SetPendingURL("http://www.spacegame.example/");
		            DrawVersionButton();
		            GUILayout.EndHorizontal();
		        }
		        GUILayout.Space(17);
		        GUILayout.EndArea();
		    }
		}
		// A fullscreen button is offered in the top-right corner only while windowed and not
		// loading.
		if ((!doLoad && !didLoad && !Screen.fullScreen)) {
		    if (GUI.Button(new Rect((Zigfrak.guiWidth - (buttonHeight + 15)), 15, 24, 24), zoomTexture, "Button")) Zigfrak.SetFullscreenMode();
		}
		// A very low depth keeps this GUI drawn above other OnGUI sources.
		GUI.depth = -10000;
	}

	public virtual void DrawSupportButton() {
		if (GUILayout.Button("Support", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) SetPendingURL("http://forum.spacegame.example/?p=/categories/all");
		if (GUILayout.Button("Database", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) SetPendingURL("http://www.spacegame.example/db");
		if (GUILayout.Button("Manual", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) SetPendingURL("http://www.spacegame.example/manual.pdf");
	}
	
	/// <summary>
	/// Starts an update check tagged with the running platform and the escaped version string.
	/// Worked example: a 64-bit Linux player with is64Bit set reports "linux64"; any unlisted
	/// platform reports "unknown". Demo builds have no Update button.
	/// </summary>
	public virtual void DrawVersionButton() {
		if (distributor == Distributor.Demo) return;
		if (GUILayout.Button("Update", "Button", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) {
		    string platform = null;
		    switch (Application.platform) {
		        case RuntimePlatform.OSXEditor:
		            platform = "mac";
		            break;
		        case RuntimePlatform.OSXPlayer:
		            platform = "mac";
		            break;
		        case RuntimePlatform.WindowsEditor:
		            platform = "windows";
		            break;
		        case RuntimePlatform.WindowsPlayer:
		            platform = "windows";
		            break;
		        case RuntimePlatform.LinuxPlayer:
		            platform = "linux";
		            if (is64Bit) platform = (platform + "64");
		            break;
		        default:
		            platform = "unknown";
		            break;
		    }
		    string url = (((("http://spacegame-api.example/version?platform=" + platform) + ";version=") + WWW.EscapeURL(version)));
		    versionWWW = new WWW(url);
		}
	}

	/// <summary>
	/// Leaves slot management and resets every nested dialog flag together with the typed
	/// confirmation text.
	/// </summary>
	public virtual void ClearChooseSlot() {
		chooseSlot = false;
		drawSaveOrLoadDialog = false;
		drawConfirmSaveDialog = false;
		drawConfirmLoadDialog = false;
		verifyString = string.Empty;
	}

	/// <summary>
	/// The back button is drawn before the branch, so it stays available over the save-or-load
	/// dialogs too.
	/// </summary>
	public virtual void DrawChooseSlot () {
		if (GUI.Button(new Rect(15, (Zigfrak.guiHeight - (buttonHeight + 15)), (buttonWidth + 100), buttonHeight), "<< Main Menu", "Button")) ClearChooseSlot();
		if (drawSaveOrLoadDialog) DrawSaveOrLoadDialog();
		else {
		    int width = 350;
		    Rect rect = new Rect(((Zigfrak.guiWidth*0.75f) - (width * 0.5f)), 0, width, Zigfrak.guiHeight);
		    GUILayout.BeginArea(rect);
		    GUILayout.FlexibleSpace();
		    GUILayout.Label("Manage Saves", "Section", new GUILayoutOption[] {GUILayout.ExpandWidth(true)});
		    GUILayout.Space(12);
		    int i = 0;
		    foreach ( string s in useSlots) {
		        // Empty entries are labelled by their index, for example "Slot 3: Empty". Clicking
		        // sets pendingSlot and keyDown, and LateUpdate decides which dialog follows.
		        string label = (s != (string)null ? s : (("Slot " + i) + ": Empty"));
		        Color color = GUI.color;
		        color.a = ((pendingSlot != i) ? MasterMenu.fadedAlpha : 1);
		        GUI.color = color;
		        GUIContent content = new GUIContent(label, label);
		        if (GUILayout.Button(content, "Menu", new GUILayoutOption[] {GUILayout.Width(width)})) {
		            pendingSlot = i;
		            keyDown = true;
		        }
		        if ((!ignoreMouse && ((GUI.tooltip as string) == label))) pendingSlot = i;
		        GUI.color = Color.white;
		        i++;
		    }
		    GUILayout.BeginHorizontal();
		    Color color1 = GUI.color;
		    // Tabs swap useSlots to another list by reference and reset the highlight to slot 0.
		    // LateUpdate notices the new list and starts its populate coroutine if needed.
		    color1.a = ((slots != useSlots) ? 0.625f : 1);
		    GUI.color = color1;
		    if (GUILayout.Button("Player Slots", new GUILayoutOption[] {GUILayout.Width(100), GUILayout.Height(buttonHeight)})) {
		        pendingSlot = 0;
		        useSlots = slots;
		    }
		    Color color2 = GUI.color;
		    color2.a = ((snapshotSlots != useSlots) ? 0.625f : 1);
		    GUI.color = color2;
		    if (GUILayout.Button("Snapshots", new GUILayoutOption[] {GUILayout.Width(100), GUILayout.Height(buttonHeight)})) {
		        pendingSlot = 0;
		        useSlots = snapshotSlots;
		    }
		    Color color3 = GUI.color;
		    color3.a = ((tierSnapshotSlots != useSlots) ? 0.625f : 1);
		    GUI.color = color3;
		    if (GUILayout.Button("Tier Snapshots", new GUILayoutOption[] {GUILayout.Width(100), GUILayout.Height(buttonHeight)})) {
		        pendingSlot = 0;
		        useSlots = tierSnapshotSlots;
		    }
		    GUI.color = Color.white;
		    GUILayout.EndHorizontal();
		    GUILayout.FlexibleSpace();
		    GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Chooses between the nested confirm dialogs and the Save/Load choice for pendingSlot. The
	/// confirm flags are raised either here or directly by LateUpdate.
	/// </summary>
	public virtual void DrawSaveOrLoadDialog() {
		if (drawConfirmSaveDialog) DrawConfirmSaveDialog();
		else if (drawConfirmLoadDialog) DrawConfirmLoadDialog();
		else {
		    BeginDialog("Save or Load?", Color.cyan);
		    GUI.color = Color.cyan;
		    GUILayout.Label((((("Slot " + pendingSlot) + ": ") + useSlots[pendingSlot])), "Document");
		    GUI.color = Color.white;
		    GUILayout.Label("Saving to this slot will overwrite any existing data.", "Document");
		    GUILayout.Label("Loading from this slot will overwrite your current game -- you will lose any unsaved progress.", "Document");
		    GUILayout.FlexibleSpace();
		    GUILayout.BeginHorizontal();
		    if (GUILayout.Button("Cancel", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) drawSaveOrLoadDialog = false;
		    GUILayout.FlexibleSpace();
		    if (GUILayout.Button("Save", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) drawConfirmSaveDialog = true;
		    if (GUILayout.Button("Load", new GUILayoutOption[] {GUILayout.Width(buttonWidth), GUILayout.Height(buttonHeight)})) drawConfirmLoadDialog = true;
		    GUILayout.EndHorizontal();
		    EndDialog();
		}
	}

	public virtual void DrawConfirmSaveDialog() {
		// Saving reuses the DESTRUCT confirmation; once confirmed, the slot is written and slot
		// management is closed.
		if (ShouldObliterate("Confirm Save", (((("Saving will overwrite this slot\'s existing data. This can not be undone.\n\nWill overwrite slot " + pendingSlot) + ": ") + useSlots[pendingSlot])))) {
		    SaveSlot(pendingSlot);
		    ClearChooseSlot();
		}
	}

	public virtual void DrawConfirmLoadDialog() {
		if (ShouldObliterate("Confirm Load", (((("Loading from this slot will overwrite your current game. You will lose any unsaved progress. This can not be undone.\n\nWill load from slot " + pendingSlot) + ": ") + useSlots[pendingSlot])))) {
		    LoadSlot(pendingSlot);
		    ClearChooseSlot();
		}
	}

	/// <summary>
	/// Writes a copy of the current player prefs to "prefsFilename.N", uploads it to Steam Cloud
	/// when the manager and every cloud option allow it, then calls InitSlots so the labels are
	/// rebuilt. Cloud errors are only logged. InitSlots also switches the view back to player
	/// slots.
	/// </summary>
	public virtual void SaveSlot(int slot) {
		GhettoPrefsInstance prefs = new GhettoPrefsInstance((prefsFilename + ("." + slot)));
		prefs.LoadFromDict(GhettoPrefs.current.Dict());
		prefs.Save();
		if (((SteamManager.Instance != null) && SteamManager.Instance.enabled) && SteamManager.Initialized && Options.cloudEnabledForAccount && Options.cloudEnabledForApplication && Options.savePlayerInCloud) {
		    try {
		        bool rslt = SteamCloud.SavePrefs(prefs);
		        if (rslt) UnityEngine.Debug.Log(("Saved player data to cloud. Slot: " + slot));
		        else UnityEngine.Debug.LogError(("Could not save player data to cloud. Slot: " + slot));
		    } catch (System.Exception ex) {
		        UnityEngine.Debug.LogError((((("There was a problem syncing player data to cloud (Slot: " + slot) + "): ") + ex)));
		    }
		}
		InitSlots();
	}
	
	/// <summary>
	/// Maps the slot index to a file by the list in view. Worked example for index 3: player slot
	/// file "Player-BBQ.3", snapshot path suffix ".4", tier snapshot path suffix ".Tier_03". When
	/// the file is missing, nothing is loaded.
	/// </summary>
	public virtual void LoadSlot(int slot) {
		string filename = null;
		string path = null;
		if ((useSlots == slots)) {
		    filename = (prefsFilename + ("." + slot));
		    path = GhettoPrefsInstance.PathForName(filename);
		} else if ((useSlots == snapshotSlots)) {
		    filename = prefsFilename;
		    path = GhettoPrefsInstance.PathForName(filename);
		    path = (path + ("." + (slot + 1)));
		} else if ((useSlots == tierSnapshotSlots)) {
		    filename = prefsFilename;
		    path = GhettoPrefsInstance.PathForName(filename);
		    path = (path + (".Tier_0" + slot));
		}
		if (System.IO.File.Exists(path)) {
		    GhettoPrefs.current.Load(path);
		    GhettoPrefs.Save();
		}
	}
	
	/// <summary>
	/// Rebuilds all three lists as slotCount null entries and clears the loaded flags, so each list
	/// is repopulated from disk the next time it is shown.
	/// </summary>
	public virtual void InitSlots() {
		slots = new List<string>(slotCount);
		snapshotSlots = new List<string>(slotCount);
		tierSnapshotSlots = new List<string>(slotCount);
		for (int i = 0; i < slotCount; i++) {
		    slots.Add(null);
		    snapshotSlots.Add(null);
		    tierSnapshotSlots.Add(null);
		}
		useSlots = slots;
		loadedSlots = false;
		loadedSnapshotSlots = false;
		loadedTierSnapshotSlots = false;
	}

	/// <summary>
	/// Builds labels for snapshot files numbered from 1, one slot per frame, so opening the list
	/// does not stall a single frame. A single prefs instance is re-pointed at each file in turn.
	/// </summary>
	public virtual IEnumerator PopulateSnapshotSlots() {
		GhettoPrefsInstance prefs = new GhettoPrefsInstance();
		for (int p = 0; p < slotCount; p++) {
		    string iFilename = prefsFilename;
		    string iPath = GhettoPrefsInstance.PathForName(iFilename);
		    iPath = (iPath + ("." + (p + 1)));
		    if ((System.IO.File.Exists(iPath))) {
		        prefs.Filename(iPath);
		        prefs.Load();
		        var iFileInfo = new System.IO.FileInfo(iPath);
		        string _name = (!prefs.HasKey("name") ? "New Pilot" : prefs.GetString("name"));
		        int _level = (!prefs.HasKey("metric.Level") ? 1 : prefs.GetInt("metric.Level"));
		        string _location = (!prefs.HasKey("location") ? "Nautilus Galaxy" : prefs.GetString("location"));
		        // Label format: name, level and location, then file creation time and size in KiB.
		        // Worked example: 5120 bytes gives 5120 >> 10 = 5, shown as "(5K)". Missing keys
		        // fall back to "New Pilot", level 1 and "Nautilus Galaxy".
		        string label = (((((((((_name + " (L") + _level) + '/') + _location)
                		    + ")\n") + iFileInfo.CreationTime) + " (") + (iFileInfo.Length >> 10)) + "K)");
		        snapshotSlots[p] = label;
		    }
		    yield return null;
		}
	}

	public virtual IEnumerator PopulateTierSnapshotSlots() {
		GhettoPrefsInstance prefs = new GhettoPrefsInstance();
		for (int p = 0; p < slotCount; p++) {
		    string iFilename = prefsFilename;
		    string iPath = GhettoPrefsInstance.PathForName(iFilename);
		    iPath = (iPath + ((".Tier_0" + p)));
		    if ((System.IO.File.Exists(iPath))) {
		        prefs.Filename(iPath);
		        prefs.Load();
		        var iFileInfo = new System.IO.FileInfo(iPath);
		        string _name = (!prefs.HasKey("name") ? "New Pilot" : prefs.GetString("name"));
		        int _level = (!prefs.HasKey("metric.Level") ? 1 : prefs.GetInt("metric.Level"));
		        string _location = (!prefs.HasKey("location") ? "Nautilus Galaxy" : prefs.GetString("location"));
		        string label = (((((((((_name + " (L") + _level) + '/') + _location)
                		    + ")\n") + iFileInfo.CreationTime) + " (") + (iFileInfo.Length >> 10)) + "K)");
		        tierSnapshotSlots[p] = label;
		    }
		    yield return null;
		}
	}

	/// <summary>
	/// For each player slot, first pulls the cloud copy when it is newer than the local file, then
	/// labels the slot if a local file exists. One slot is handled per frame.
	/// </summary>
	public virtual IEnumerator PopulateSlots() {
		int i = 0;
		while ((i < slotCount)) {
		    string iFilename = (prefsFilename + ("." + i));
		    string iPath = GhettoPrefsInstance.PathForName(iFilename);
		    if ((SteamManager.Instance && SteamManager.Instance.enabled) && SteamManager.Initialized && Options.cloudEnabledForAccount && Options.cloudEnabledForApplication && Options.savePlayerInCloud && Steamworks.SteamRemoteStorage.FileExists(iFilename)) {
		        double cloudTime = System.Convert.ToDouble(Steamworks.SteamRemoteStorage.GetFileTimestamp(iFilename));
		        // Without a local file the local time stays 0, so any cloud copy counts as newer.
		        // Times compared are seconds since 1970 UTC: the cloud timestamp against the local
		        // creation time.
		        double localTime = (float)0;
		        if ((System.IO.File.Exists(iPath))) localTime =
                    		    System.IO.File.GetCreationTimeUtc(iPath).Subtract(new System.DateTime(1970,1,1,0,0,0)).TotalSeconds;
		        if ((cloudTime > localTime)) {
		            try {
		                GhettoPrefsInstance tempPrefs = new GhettoPrefsInstance(iFilename);
		                tempPrefs.DeleteAll();
		                tempPrefs.LoadFromString(SteamCloud.ReadFile(iFilename));
		                tempPrefs.Save();
		                UnityEngine.Debug.Log(("Synced save slot " + i + " from cloud."));
		            } catch (System.Exception ex) {
		                string error = "There was a problem using multiple save slots from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
		                UnityEngine.Debug.LogError(error + "\n" + ex);
		            }
		        }
		    }
		    if ((System.IO.File.Exists(iPath))) {
		        GhettoPrefsInstance prefs = new GhettoPrefsInstance(iFilename);
		        var iFileInfo = new System.IO.FileInfo(iPath);
		        string _name = (!prefs.HasKey("name") ? "New Pilot" : prefs.GetString("name"));
		        int _level = (!prefs.HasKey("metric.Level") ? 1 : prefs.GetInt("metric.Level"));
		        string _location = (!prefs.HasKey("location") ? "Nautilus Galaxy" : prefs.GetString("location"));
		        string label = (((((((((_name + " (L") + _level) + '/') + _location)
                		    + ")\n") + iFileInfo.CreationTime) + " (") + (iFileInfo.Length >> 10)) + "K)");
		        slots[i] = label;
		    }
		    yield return null;
		    i++;
		}
	}
	
	/// <summary>
	/// Runs once per process before the menu becomes usable. It may replace options, keybinds,
	/// player data and shared data with their Steam Cloud copies, sets the serial/hash marker,
	/// restores the window mode and prepares the slot lists. initialized is set last so OnGUI waits
	/// for all of this.
	/// </summary>
	public virtual IEnumerator Init() {
		bool loadFromCloud = false;
		string bypassCloudFilename = System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ) + "/Zigfrak/Import";
		if ((MasterMenu.loadingError == string.Empty) && ((bool)(SteamManager.Instance)) && SteamManager.Instance.enabled) {
			// The presence of an "Import" file in the user's application data folder skips the
			// cloud load for this launch only, because the file is deleted once seen.
			if (System.IO.File.Exists(bypassCloudFilename)) {
				System.IO.File.Delete(bypassCloudFilename);
				UnityEngine.Debug.Log((("Bypassing cloud load, because " + bypassCloudFilename) + " was present."));
			} else loadFromCloud = true;
		}
		if (loadFromCloud) {
			PlaceboLoadingBar.Show();
			yield return null;
			// All downloads happen before anything is applied, and each step runs only while
			// loadingError is still empty, so one failure keeps local data untouched by later
			// steps.
			if (Steamworks.SteamRemoteStorage.IsCloudEnabledForAccount() && Steamworks.SteamRemoteStorage.IsCloudEnabledForApp()) {
				string sharedData = string.Empty;
				string optionsData = string.Empty;
				string keybindsData = string.Empty;
				string playerData = string.Empty;
				if (Options.saveOptionsInCloud) {
					PlaceboLoadingBar.statusText = "Downloading options from Steam Cloud...";
					yield return null;
					try {
						if (Steamworks.SteamRemoteStorage.FileExists(Options.prefsFilename)) {
							optionsData = SteamCloud.ReadFile(Options.prefsFilename);
							UnityEngine.Debug.Log("Downloaded options data from cloud.");
						}
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem downloading options from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + optionsData));
					}
					yield return null;
				}
				if (Options.saveKeybindsInCloud && (MasterMenu.loadingError == string.Empty)) {
					PlaceboLoadingBar.statusText = "Downloading keybinds from Steam Cloud...";
					yield return null;
					try {
						if (Steamworks.SteamRemoteStorage.FileExists(InputManager.prefsFilename)) {
							keybindsData = SteamCloud.ReadFile(InputManager.prefsFilename);
							UnityEngine.Debug.Log("Downloaded keybinds data from cloud.");
						}
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem downloading keybinds from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + keybindsData));
					}
					yield return null;
				}
				if (Options.savePlayerInCloud && (MasterMenu.loadingError == string.Empty)) {
					PlaceboLoadingBar.statusText = "Downloading player data from Steam Cloud...";
					yield return null;
					try {
						if (Steamworks.SteamRemoteStorage.FileExists(MasterMenu.prefsFilename)) {
							playerData = SteamCloud.ReadFile(MasterMenu.prefsFilename);
							UnityEngine.Debug.Log("Downloaded player data from cloud.");
						}
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem downloading player data from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + playerData));
					}
					yield return null;
				}
				if (Options.savePlayerInCloud && (MasterMenu.loadingError == string.Empty)) {
					PlaceboLoadingBar.statusText = "Downloading shared data from Steam Cloud...";
					yield return null;
					try {
						if (Steamworks.SteamRemoteStorage.FileExists(MasterMenu.sharedPrefsFilename)) {
							sharedData = SteamCloud.ReadFile(MasterMenu.sharedPrefsFilename);
							UnityEngine.Debug.Log("Downloaded shared data from cloud.");
						}
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem downloading shared data from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + sharedData));
					}
					yield return null;
				}
				if (Options.saveOptionsInCloud && (optionsData != string.Empty) && (MasterMenu.loadingError == string.Empty)) {
					PlaceboLoadingBar.statusText = "Loading options...";
					yield return null;
					try {
						Options.prefs.DeleteAll();
						Options.prefs.LoadFromString(optionsData);
						UnityEngine.Debug.Log("Synced options from cloud.");
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem using options from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + optionsData));
					}
					yield return null;
				}
				if (Options.saveKeybindsInCloud && (keybindsData != string.Empty) && (MasterMenu.loadingError == string.Empty)) {
					PlaceboLoadingBar.statusText = "Loading keybinds...";
					yield return null;
					try {
						InputManager.prefs.DeleteAll();
						InputManager.prefs.LoadFromString(keybindsData);
						UnityEngine.Debug.Log("Synced keybinds from cloud.");
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem using keybinds from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + keybindsData));
					}
					yield return null;
				}
				if (Options.savePlayerInCloud && (playerData != string.Empty) && (MasterMenu.loadingError == string.Empty)) {
					PlaceboLoadingBar.statusText = "Loading player data...";
					yield return null;
					try {
						// Shared data is applied only together with player data, so the two are
						// never replaced one without the other.
						GhettoPrefs.DeleteAll();
						GhettoPrefs.current.LoadFromString(playerData);
						UnityEngine.Debug.Log("Synced player data from cloud.");
						if (sharedData != string.Empty) {
							Zigfrak.sharedPrefs.DeleteAll();
							Zigfrak.sharedPrefs.LoadFromString(sharedData);
						}
					} catch (System.Exception ex) {
						MasterMenu.loadingError = "There was a problem using player data from Steam Cloud. You might try restarting the Steam client, or temporarily disabling cloud saves. More information is available in the game\'s debug log.";
						UnityEngine.Debug.LogError(((MasterMenu.loadingError + "\n") + ex));
						UnityEngine.Debug.LogError(("Data was:\n" + playerData));
					}
					yield return null;
				}
			}
		}
		// Sets a non-empty serial and hash marker for every distributor, which lets the first menu
		// entry start a game. On other distributors Start may later overwrite them from
		// PlayerPrefs.
		MasterMenu.serial = "DRM Free";
		MasterMenu.hash = "DRM Free";
		if (distributor == Distributor.Steam) {
			MasterMenu.serial = "Steam Powered!";
			MasterMenu.hash = "Steam Powered!";
		}
		if ((Options.prefs.HasKey(Zigfrak.fullscreenModeKey) && Options.prefs.GetBool(Zigfrak.fullscreenModeKey))) Zigfrak.SetFullscreenMode(); else Zigfrak.SetWindowedMode();
		yield return null;
		InitSlots();
		MasterMenu.initialized = true;
	}
	
	/// <summary>
	/// Enables and initializes the Steam manager only for Demo and Steam. Prefs storage is set up
	/// and migrated once per process. Any exception becomes loadingError, which OnGUI then shows as
	/// a blocking dialog.
	/// </summary>
	public virtual void Awake() {
		switch (distributor) {
			case Distributor.Demo: case Distributor.Steam: 
				SteamManager.Instance.enabled = true;
				SteamManager.Instance.Initialize();
				break;
			default:
				SteamManager.Instance.enabled = false;
				break;
		}
		
		MasterMenu.loadingError = string.Empty;
		try {
			if (!initialized && (GhettoPrefs.current == null)) {
			    GhettoPrefs.Initialize("Zigfrak", prefsFilename);
			    GhettoPrefs.current.CreateBackup();
			    MigratePrefs.Migrate();
			    Zigfrak.sharedPrefs = new GhettoPrefsInstance(sharedPrefsFilename);
			    MigratePrefsBBQ.MigrateAll();
			}
			options.Init();
		} catch (System.Exception ex) {
			MasterMenu.loadingError = "There was a problem initializing game data. More information is available in the game\'s debug log.";
			UnityEngine.Debug.LogError(loadingError + "\n" + ex);
		}
		string key = "currentShip";
		// An existing "currentShip" key tells the character menu to skip itself.
		if (GhettoPrefs.HasKey(key)) CharacterMenu.skipMenu = true;
	}

	/// <summary>
	/// Waits for Init on first start, then makes this instance the surviving singleton across scene
	/// loads. For licensed builds it either requests revalidation (major version changed and a
	/// serial exists) or checks the stored serial and hash locally.
	/// </summary>
	public virtual IEnumerator Start() {
		if (!initialized) yield return StartCoroutine(Init());
	    PlaceboLoadingBar.Hide();
		if ((bool)(current)) Destroy((current as UnityEngine.Component).gameObject);
		current = this;
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(this);
		isValidating = false;
		switch (distributor) {
	        case Distributor.Demo: yield break;
	        case Distributor.Steam: yield break;
	    }
		// A missing or different stored major version forces a server round trip with the stored
		// serial, even when the hash is present.
		if ((!PlayerPrefs.HasKey(MasterMenu.majorVersionKey) || (PlayerPrefs.GetString(majorVersionKey) != majorVersion))) {
		    if (PlayerPrefs.HasKey(sKey)) {
		        serial = PlayerPrefs.GetString(sKey);
		        hostWWW = new WWW(hostURL);
		        isValidating = true;
		    }
		    yield break;
		}
		string oKey = "SALT_PART_1";
		// The expected hash is the Base64 SHA-256 of the serial followed by the two salt parts.
		// LateUpdate builds the same string when it stores a new pair, so the two must stay in
		// agreement or stored licenses will stop matching.
		if ((PlayerPrefs.HasKey(sKey) && PlayerPrefs.HasKey(hKey))) {
		    string s = PlayerPrefs.GetString(MasterMenu.sKey);
		    string h = PlayerPrefs.GetString(hKey);
		    oKey = (oKey + "SALT_PART_2");
		    byte[] stringbytes = System.Text.Encoding.UTF8.GetBytes((s + oKey));
		    System.Security.Cryptography.SHA256 sha = new System.Security.Cryptography.SHA256Managed();
		    byte[] wantHashBytes = sha.ComputeHash(stringbytes);
		    string wantHash = System.Convert.ToBase64String(wantHashBytes);
		    if ((wantHash == h)) {
		        serial = s;
		        hash = h;
		        failedToValidate = false;
		    }
		}
		yield break;
	}

	/// <summary>
	/// Runs after all Update calls. Order: cursor release, pending reload, lazy slot loading,
	/// polling of the web requests, hover sounds, then input handling. Steam builds without
	/// Steamworks skip everything after the reload check.
	/// </summary>
	public virtual void LateUpdate() {
		if(reloading || Time.frameCount < 5) return;
		
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		if( reload ) {
			reload = false;
			reloading = true;
			StartCoroutine( Reload() );
		} else {
			if(Options.drawGUI) return;
			if ((distributor == Distributor.Demo || distributor == Distributor.Steam) && !SteamManager.Initialized) return;
			
			if (chooseSlot) {
			    var useSlotsTmp = useSlots;
			    if (useSlotsTmp == slots) {
			        if (!loadedSlots) {
			            loadedSlots = true;
			            StartCoroutine(PopulateSlots());
			        }
			    }
			    else if (useSlotsTmp == snapshotSlots) {
			        if (!loadedSnapshotSlots) {
			            loadedSnapshotSlots = true;
			            StartCoroutine(PopulateSnapshotSlots());
			        }
			    }
			    else if (useSlotsTmp == tierSnapshotSlots) if (!loadedTierSnapshotSlots) {
			        loadedTierSnapshotSlots = true;
			        StartCoroutine(PopulateTierSnapshotSlots());
			    }
			}
			// The update reply is read once: only while the file name is still empty and the
			// request finished without error, with all whitespace removed.
			if (((versionWWW != null) && (versionFilename == string.Empty)) && (versionWWW.isDone && string.IsNullOrEmpty(versionWWW.error))) versionFilename = (PurgeWhitespace(versionWWW.text) as string);
			if ((lootWWW != null) && lootWWW.isDone) {
			    if (!string.IsNullOrEmpty(lootWWW.error)) LootCodeFailed(lootWWW.error);
			    else if (lootWWW.text == "n/a") LootCodeFailed(("Server rejected Loot Code: " + lootCode));
			    else {
			        try {
			            // A reply that is neither an error nor "n/a" must parse as a 16-bit
			            // integer amount; anything else is treated as a failed code.
			            int amount = System.Convert.ToInt16((PurgeWhitespace(lootWWW.text) as string));
			            LootCodeSucceeded(amount);
			        } catch (System.Exception ex) {
			            LootCodeFailed(ex.ToString());
			        }
			    }
			}
			// First stage of licensing: the host name reply becomes a license request carrying the
			// stored serial, or the three typed parts joined without hyphens. hostWWW is always
			// cleared, so this stage runs once.
			if ((hostWWW != null) && hostWWW.isDone) {
			    if (!string.IsNullOrEmpty(hostWWW.error)) {
			        error = ("Unable to lookup license server. Please try again, and contact support if the issue persists.\n" + hostWWW.error);
			        isValidating = false;
			    } else {
			        string thishost = (PurgeWhitespace(hostWWW.text) as string);
			        string key = ((serial == string.Empty) ? (((code1 + code2) + code3)) : (serial));
			        string keyurl = (((("http://" + thishost) + "/license?code=") + key));
			        www = new WWW(keyurl);
			    }
			    hostWWW = null;
			}
			else if ((www != null) && www.isDone) {
			    string key = ((serial == string.Empty) ? (((code1 + code2) + code3)) : (serial));
			    string oKey = (key + "SALT_PART_1");
			    if (!string.IsNullOrEmpty(www.error)) error = ("Failed to contact server. Please try again, and contact support if the issue persists." + "\n\n" + www.error);
			    else {
			        byte[] stringbytes = System.Text.Encoding.UTF8.GetBytes((oKey + "SALT_PART_2"));
			        System.Security.Cryptography.SHA256 sha = new System.Security.Cryptography.SHA256Managed();
			        byte[] wantHashBytes = sha.ComputeHash(stringbytes);
			        string wantHash = System.Convert.ToBase64String(wantHashBytes);
			        string givenHash = (PurgeWhitespace(www.text) as string);
			        if ((givenHash == wantHash)) {
			            PlayerPrefs.SetString(sKey, key);
			            PlayerPrefs.SetString(hKey, givenHash);
			            PlayerPrefs.SetString(majorVersionKey, this.majorVersion);
			            PlayerPrefs.SetString(versionKey, this.version);
			            error = string.Empty;
			            reload = true;
			            PlayerPrefs.Save();
			            GhettoPrefs.Save();
			        }
			        else error = "License code not recognized! Please double check the entered code, and contact support if the issue persists.";
			    }
			    www = null;
			    isValidating = false;
			}
			// At most one hover beep per frame; a change of menu index takes priority over a
			// change of slot highlight.
			if (index != prevIndex) {
			    GetComponent<AudioSource>().PlayOneShot(mouseOverBeep, (Options.uiVolume * 0.01f));
			    prevIndex = index;
			} else if ((pendingSlot != prevPendingSlot)) {
			    GetComponent<AudioSource>().PlayOneShot(mouseOverBeep, (Options.uiVolume * 0.01f));
			    prevPendingSlot = pendingSlot;
			}
			if (didLoad) return;
			// While doLoad is set, input is ignored. LaunchGame clears doLoad and sets didLoad,
			// after which this method returns early.
			if (doLoad) StartCoroutine( LaunchGame() );
			else {
			    InputDevice device = InControl.InputManager.ActiveDevice;
			    InputControl ctrl = null;
			    bool isEsc = false;
			    if (Input.GetKeyDown(UnityEngine.KeyCode.Escape)) isEsc = true;
			    else {
			        ctrl = device.GetControl(InputControlType.Action2);
			        if ((ctrl.WasPressed && ctrl.HasChanged)) isEsc = true;
			        if (!isEsc) {
			            ctrl = device.GetControl(InputControlType.System);
			            if ((ctrl.WasPressed && ctrl.HasChanged)) isEsc = true;
			        }
			    }
			    // Every branch of this chain runs only when Escape or a gamepad back/system button
			    // was pressed: leave slot management, cancel the wipe, leave fullscreen, or else
			    // select Exit and activate it.
			    if (isEsc) if (chooseSlot) ClearChooseSlot();
			    else if (verifyObliteration) {
			        index = 0;
			        verifyObliteration = false;
			        verifyString = string.Empty;
			        keyDown = false;
			    }
			    else if (Screen.fullScreen) Zigfrak.SetWindowedMode();
			    else {
			        index = 4;
			        keyDown = true;
			    }
			    bool exists = GhettoPrefs.HasKey("name");
			    bool canLoad = exists;
			    if (!canLoad) {
			        foreach ( string item in slots ?? new List<string>()) {
			            if ((item != (string)null)) {
			                canLoad = true;
			                break;
			            }
			        }
			    }
			    if (keyDown) {
			        GetComponent<AudioSource>().PlayOneShot(mouseDownBeep, (Options.uiVolume * 0.01f));
			        // Activating a slot: snapshot lists go straight to the load confirmation, but
			        // only for filled slots. An empty player slot goes straight to the save
			        // confirmation, and a filled one to the Save/Load choice.
			        if (chooseSlot) {
			            ClearChooseSlot();
			            chooseSlot = true;
			            if (useSlots != slots) {
			                if (useSlots[pendingSlot] != (string)null) {
			                    drawSaveOrLoadDialog = true;
			                    drawConfirmLoadDialog = true;
			                }
			            } else if (useSlots[pendingSlot] == (string)null) {
			                drawSaveOrLoadDialog = true;
			                drawConfirmSaveDialog = true;
			            } else drawSaveOrLoadDialog = true;
			        }
			        else switch (index) {
			        	case 0:
			                // Starting a game needs either no failed validation and no pending
			                // serial, or a stored hash. With a current game it launches; otherwise
			                // it asks for a call sign first.
			                if ((!failedToValidate && (serial == string.Empty)) || (hash != string.Empty)) {
			                    Options.drawGUI = false;
			                    if (exists) doLoad = true;
			                    else enterName = true;
			                }
			                break;
			            case 1:
			                chooseSlot = true;
			                break;
			            case 2:
			                Options.drawGUI = false;
			                verifyObliteration = true;
			                break;
			            case 3:
			                Options.drawGUI = !Options.drawGUI;
			                break;
			            case 4:
			                Application.Quit();
			                break;
			        }
			    }
			    keyDown = false;
			    // Enter or a gamepad confirm raises keyDown for the next OnGUI draw and the next
			    // LateUpdate; keyDown was cleared just above, so a press counts for one frame
			    // only.
			    if ((((Input.GetKeyDown(UnityEngine.KeyCode.Return) || Input.GetKeyDown(UnityEngine.KeyCode.KeypadEnter)) || (ctrl = device.GetControl(InputControlType.Action11)).WasPressed && ctrl.HasChanged) || (ctrl = device.GetControl(InputControlType.Action1)).WasPressed && ctrl.HasChanged)) keyDown = true;
			    if (ignoreMouse && (Input.mousePosition != prevMousePos)) ignoreMouse = false;
			    prevMousePos = Input.mousePosition;
			    var dLeft = device.GetControl(InputControlType.RightTrigger);
			    var dRight = device.GetControl(InputControlType.LeftTrigger);
			    // Moving down skips entries that cannot be used. Worked example with no name and
			    // no slots: from 0, index becomes 1, which is skipped to 2, which is skipped to 3.
			    // Moving up skips in reverse order.
			    if ((((Input.GetKeyDown(UnityEngine.KeyCode.DownArrow) || Input.GetKeyDown(UnityEngine.KeyCode.Tab)) || (dLeft.IsPressed && dLeft.HasChanged)))) {
			        if (chooseSlot) pendingSlot++;
			        else {
			            index++;
			            if ((index == 1) && !canLoad) index++;
			            if ((index == 2) && !exists) index++;
			        }
			        ignoreMouse = true;
			    }
			    else if ((Input.GetKeyDown(UnityEngine.KeyCode.UpArrow)) || (dRight.IsPressed && dRight.HasChanged)) {
			        if (chooseSlot) pendingSlot--;
			        else {
			            index--;
			            if ((index == 2) && !exists) index--;
			            if ((index == 1) && !canLoad) index--;
			        }
			        ignoreMouse = true;
			    }
			    // Wraps the highlight: pendingSlot -1 becomes 7 with 8 slots, and index -1 becomes
			    // 4 with 5 menu entries.
			    if (chooseSlot) {
			        if ((pendingSlot < 0)) pendingSlot = (pendingSlot + slotCount);
			        else if ((pendingSlot >= slotCount)) pendingSlot = (pendingSlot - slotCount);
			    } else {
			        int numItems = 5;
			        if ((index < 0)) index = (index + numItems);
			        else if ((index >= numItems)) index = (index - numItems);
			    }
			}
		}
	}

	/// <summary>
	/// Removes every whitespace character, including inner spaces and line breaks, so " ab c\n"
	/// becomes "abc".
	/// </summary>
	public static string PurgeWhitespace(string str) {
		return System.Text.RegularExpressions.Regex.Replace(str, @"\s", string.Empty);
	}

	/// <summary>
	/// Keeps the full link for opening and a display copy with everything after the first "?"
	/// replaced, so "page?id=5" is shown as "page?...".
	/// </summary>
	public virtual void SetPendingURL(string url) {
		pendingURL = url;
		shortPendingURL = System.Text.RegularExpressions.Regex.Replace(url, @"\?.*", "?...");
	}

	public virtual void ClearPendingURL() {
		pendingURL = string.Empty;
		shortPendingURL = string.Empty;
	}

	/// <summary>
	/// Shows loading status for a frame, stores the version (and the major version only when
	/// licensed), loads scene 2 additively, then destroys this menu once the new scene is in.
	/// </summary>
	public virtual IEnumerator LaunchGame() {
		PlaceboLoadingBar.statusText = "Loading Game...";
		yield return null;
		doLoad = false;
		didLoad = true;
		PlayerPrefs.SetString(versionKey, this.version);
		if (hash != string.Empty) PlayerPrefs.SetString(majorVersionKey, this.majorVersion);
		yield return null;
		AsyncOperation async = Application.LoadLevelAdditiveAsync(2);
		yield return async;
		PlaceboLoadingBar.Hide();
		Destroy((this as UnityEngine.Component).gameObject);
	}

	/// <summary>
	/// Shows the loading bar for a frame, then loads scene 1 in place of the current one. Start on
	/// the new instance replaces the old one.
	/// </summary>
	public virtual IEnumerator Reload() {
		PlaceboLoadingBar.Show();
		yield return null;
		
		AsyncOperation async = Application.LoadLevelAsync(1);
		yield return async;
	}

	/// <summary>
	/// The first quit request is cancelled so that options and the game can be saved.
	/// CleanupAndQuit then sets allowQuitting, so its own quit goes through.
	/// </summary>
	public virtual void OnApplicationQuit() {
		if (!allowQuitting) {
		    Application.CancelQuit();
		    StartCoroutine(CleanupAndQuit());
		}
	}

	/// <summary>
	/// Stores the current fullscreen state for the next launch, waits for the game save to finish,
	/// and drops to windowed mode before quitting for real.
	/// </summary>
	public virtual IEnumerator CleanupAndQuit() {
		UnityEngine.Debug.Log("Cleaning up...");
		Options.prefs.SetBool(Zigfrak.fullscreenModeKey, Screen.fullScreen);
		Options.prefs.Save();
		yield return StartCoroutine(SaveGame.Save());
		Zigfrak.SetWindowedMode();
		yield return null;
		allowQuitting = true;
		Application.Quit();
	}

	public virtual void DrawTwitterLink() {
		if (GUILayout.Button("Follow @spacegamedev on Twitter for Loot Codes and more.", "Label")) SetPendingURL("http://twitter.com/spacegamedev");
	}

	public virtual void Main() {
	}
}
