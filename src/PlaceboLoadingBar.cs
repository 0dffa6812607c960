/*
 * Draws a loading overlay from static state, so other code can drive it without a reference. Show
 * and Hide switch drawing on and off, SetHint picks a random tip and restarts the image fade,
 * ShowImage and HideImage switch the backdrop and image, and statusText is set directly. Awake
 * keeps one instance in current across scene loads and destroys any later copy. OnGUI keeps
 * drawing for 1.25 seconds of game time after Hide, paints the backdrop and faded image on repaint
 * events, then a row of flickering dots, the hint and the status line. Nothing is drawn while time
 * is paused or a LocationText is current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlaceboLoadingBar : MonoBehaviour
{
	/// <summary>
	/// The instance kept by Awake and preserved across scene loads.
	/// </summary>
	[NonSerialized]
	public static PlaceboLoadingBar current;

	/// <summary>
	/// Assigned as GUI.skin before the labels, so it supplies the Attention and Small styles that
	/// the hint and status labels name.
	/// </summary>
	public GUISkin mySkin;

	public Texture2D loadingBar;

	public Texture2D loadingBar2;

	public Texture2D dot;

	/// <summary>
	/// Assigned to GUI.depth at the end of each OnGUI pass that reaches the labels.
	/// </summary>
	public int depth;

	/// <summary>
	/// Drawn only while showLoadingImage is set and SetHint has run at least once, tinted gray at
	/// no more than half alpha.
	/// </summary>
	public Texture2D loadingImage;

	[NonSerialized]
	private static bool showLoadingImage;

	/// <summary>
	/// Backdrop drawn centred at 2560x1440 while its flag is set; that flag also lets the dots and
	/// labels keep drawing after the game has started.
	/// </summary>
	public Texture2D loadingImageBackground;

	[NonSerialized]
	private static bool showLoadingImageBackground;

	/// <summary>
	/// Drawn under the dots at half alpha. Hide clears it but HideImage does not.
	/// </summary>
	[NonSerialized]
	public static string statusText = string.Empty;

	/// <summary>
	/// Set by SetHint. HideImage clears it but Hide does not, so a hint can survive a Hide and Show
	/// pair.
	/// </summary>
	[NonSerialized]
	public static string hint = string.Empty;

	/// <summary>
	/// Set by Show and cleared by Hide; while it is set, each OnGUI call pushes drawCutoff forward.
	/// </summary>
	[NonSerialized]
	private static bool drawing;

	/// <summary>
	/// Game-time deadline for drawing. Because OnGUI keeps moving it 1.25 seconds ahead while
	/// drawing is set, the overlay lingers up to 1.25 seconds after Hide.
	/// </summary>
	[NonSerialized]
	private static float drawCutoff;

	/// <summary>
	/// Real-time moment after which the dot colours are rerolled. It starts at 0, so the first
	/// frame that reaches the dots builds the list.
	/// </summary>
	[NonSerialized]
	private static float dotSwitchTime;

	/// <summary>
	/// Holds one colour per dot, read by index in the draw loop and rebuilt every quarter second of
	/// real time.
	/// </summary>
	[NonSerialized]
	private static List<Color> dotSwitches = new List<Color>();

	public int dotCount;

	/// <summary>
	/// Spacing between dot positions; each dot is still drawn 16 units square whatever this value
	/// is.
	/// </summary>
	public int dotSize;

	/// <summary>
	/// Time.time of the last SetHint call. The loading image fades in from this moment, and the
	/// value 0 keeps the image hidden.
	/// </summary>
	[NonSerialized]
	private static float alphaTime;

	/// <summary>
	/// Tips that SetHint picks from at random; a newline inside an entry splits it over two label
	/// lines.
	/// </summary>
	[NonSerialized]
	public static string[] hints = new string[]
	{
		"For a new challenge, set difficulty to Brutal and start a New Game!",
		"If you enjoy Zigfrak, please share a positive review!",
		"Connect with us on Facebook! Just kidding, Facebook sucks!",
		"Duct tape can repair your hull and equipped items, and even cancel\nthe Last Chance effect. Is there anything it can't do?",
		"Duct tape. Now, more than ever.",
		"Hate auto-equip? You can disable it from the Game Options menu.",
		"Clicking a mission's icon will set the appropriate jump target,\nwithout needing to bring up the map.",
		"Many missions can be handed in remotely, no need to dock.",
		"Having a hard time killing an enemy? Check nearby space for powerups!",
		"Most followup missions will automatically set the appropriate jump target.",
		"Many of the game's best items are available only by crafting.",
		"Collect alien loot for Research Points to unlock access to those items.",
		"Some places are too distant for a direct jump. Make multiple smaller jumps,\nor use a wormhole generator!",
		"Many stations have supply substations located just outside.",
		"Disruptors deal percent-based damage. Use them to take down hard-to-kill targets!",
		"Some weapons powerups also increase disruptor damage.\nTime it just right for a crazy damage boost!",
		"Gamma Station is usually a nice, quiet place to do some crafting.",
		"The 'Reaper' ship is armed to the teeth, and obtainable exclusively\nthrough the crafting system.",
		"Crafting templates are available from Crafting Supply Stations.\nThey may be found in various places, including outside Gamma Station.",
		"Don't like having to obtain a weapons lock? You can turn this off\nin the Game Options menu.",
		"Even with auto-targeting weapons, you should still try to closely track\ntargets with your crosshairs to increase your hit chance.",
		"There's a database of all items in Zigfrak.\nClick 'Database' from the main menu!",
		"To view your current level, threat level, and other stats,\nclick the 'Stats' tab on the inventory window.",
		"Pick up a Snap Drive from a friendly station, and use it for an\ninstant jump home from any distance.",
		"Most friendly stations offer bounty missions. Turn in rare items\nto collect bags of epic loot!",
		"Complete 'Raise the Fist' endgame scenarios to reshape\nthe balance of power across the galactic map.",
		"Hold the Shift key while thrusting to boost your speed!",
		"Most of the game's keybinds can be remapped from the Game Options menu.",
		"Most of your equipped items can be damaged or destroyed in combat.\nRepair them at a friendly station, early and often!",
		"Many items can be Discombobulated to reclaim their resources.\nLook for the 'Discombobulate' option when inspecting the item!",
		"You can also gain experience through crafting, exploring, mining,\nsalvaging, and resource gathering.",
		"Look for randomly appearing 'Microfission Holes' which spew valuable resources.",
		"Your 'threat level' will increase as you upgrade your equipped items.\nAs your threat level increases, enemies become more brutal.",
		"You can adjust the game's difficulty setting at any time,\nvia the Game Options menu.",
		"About to kill an enemy? Board them first, you'll get more loot that way!",
		"All inventories are searchable. Enter some text in the 'Filter' box to\nfilter by name, quality level, and other attributes.",
		"Many commands do not appear on the toolbar by default.\nCheck out the Commands Menu to see if any of them look useful.",
		"Kinetic damage is linked to impact force. Faster bullets = more damage.\nPay attention to the \"force\" stat and boost often!",
		"Thermal damage is capable of 'bleeding' directly through shields.",
		"Electro damage is attuned to quickly wear down a target's shields.",
		"Nuclear damage is volatile, capable of spiking hard (or fizzling out).",
		"Strange damage can trigger effects which siphon health from target to dealer.",
		"Many items can be 'reverse looted' to an enemy while docked.\nWhy not leave them a little something to remember you by?",
		"Pirates can dock with you and take your stuff. Don't let them!",
		"You can scan, mine, and tractor different targets at the same time.",
		"There are many specialized tractor devices available,\nif you know where to look.",
		"Different locations in the galaxy offer different random scenarios.\nHave you completed them all yet?",
		"Salvage Saul now wanders Consortium space, offering upgrades for\nshield disruptors, mining lasers, tractors, and wormhole generators.",
		"Tired of tractoring loot the old-fashioned way? Track down Salvage Saul\nin Consortium space, and invest in a loot teleporter!",
		"With six save slots, you can make six different characters\nand give them each a special, distinctive voice in your head.",
		"Unopened items will show up prominently in the UI.\nYou should open them.",
		"You can bulk-sell or bulk-discombobulate at most friendly vendor stations.",
		"Many pets have hidden abilities that you'll just have to discover on your own.",
		"BEEP! BEEP! BEEP! You can adjust interface volume and more,\nin the Audio Options section of the Game Options menu.",
		"Some tractors and disruptors can chain to multiple targets. Neat!",
		"Obtain unique rewards with Flax. Obtain Flax via Loot Codes.\nObtain Loot Codes by following @zigfrak on Twitter!",
		"Are you following @zigfrak on Twitter? No? How about now? How about now?\nNo? Guess we'll just keep all these Loot Codes for other people.",
		"Follow @zigfrak on Twitter for Loot Codes, Poot Codes, and \"more\"!\n(Emphasis on the ominous quotes.)",
		"Play Zigfrak every day and think about it often for maximum\nlootshooting shootlooting satisfaction that you can really feel. Inside.",
		"Don't settle for pre-chewed second-hand Flax.\nFollow @zigfrak on Twitter for Loot Codes!",
		"Loot Codes expire fast. If you see one get tweeted,\nhop in the game and claim it!",
		"1) Follow @zigfrak on Twitter  2) Get Loot Codes\n3) ???  4) Profit!",
		"Startup hints never lie, right? Startup hints never lie.",
		"Lick this spot! >> X << You may be one of the lucky 25!",
		"Tap your Forward Thrust control twice quickly to engage Cruise."
	};

	/// <summary>
	/// Defaults only; values saved on the component replace them when Unity deserializes it.
	/// </summary>
	public PlaceboLoadingBar()
	{
		this.dotCount = 5;
		this.dotSize = 16;
	}

	public static void SetHint()
	{
		// Random.Range with int arguments excludes the upper bound, so any index from 0 to
		// Length-1 can be chosen.
		PlaceboLoadingBar.hint = PlaceboLoadingBar.hints[UnityEngine.Random.Range(0, PlaceboLoadingBar.hints.Length)];
		// Restarts the loading image fade-in from zero alpha.
		PlaceboLoadingBar.alphaTime = UnityEngine.Time.time;
	}

	public static void ShowImage()
	{
		PlaceboLoadingBar.showLoadingImage = true;
		PlaceboLoadingBar.showLoadingImageBackground = true;
	}

	/// <summary>
	/// Clears the hint along with both image flags but leaves drawing and statusText as they are.
	/// </summary>
	public static void HideImage()
	{
		PlaceboLoadingBar.hint = string.Empty;
		PlaceboLoadingBar.showLoadingImage = false;
		PlaceboLoadingBar.showLoadingImageBackground = false;
	}

	public static void Show()
	{
		PlaceboLoadingBar.drawing = true;
	}

	public static void Hide()
	{
		// The flags are cleared here, but OnGUI still draws until drawCutoff passes, so the dots
		// and hint fade out late rather than instantly.
		PlaceboLoadingBar.drawing = false;
		PlaceboLoadingBar.statusText = string.Empty;
		PlaceboLoadingBar.showLoadingImage = false;
		PlaceboLoadingBar.showLoadingImageBackground = false;
	}

	public virtual void Awake()
	{
		// A second instance destroys its own GameObject, so current always refers to the first one
		// that woke.
		if (PlaceboLoadingBar.current)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			PlaceboLoadingBar.current = this;
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			UnityEngine.Object.DontDestroyOnLoad(this);
			PlaceboLoadingBar.current = this;
		}
	}

	public virtual void OnGUI()
	{
		// A paused game draws nothing, even while drawing is set.
		if (UnityEngine.Time.timeScale == 0)
		{
			return;
		}
		// The overlay gives way whenever a LocationText instance is current.
		if ((UnityEngine.Object)LocationText.current != (UnityEngine.Object)null)
		{
			return;
		}
		if (PlaceboLoadingBar.drawing)
		{
			// Refreshed on every GUI event while drawing, so the 1.25 second grace period only
			// starts counting once Hide is called.
			PlaceboLoadingBar.drawCutoff = UnityEngine.Time.time + 1.25f;
		}
		if (!(UnityEngine.Time.time <= PlaceboLoadingBar.drawCutoff))
		{
			return;
		}
		Zigfrak.UpdateGUIMatrix();
		Color color = default(Color);
		// Graphics.DrawTexture is only issued on Repaint events; the dots and labels below use GUI
		// calls on every event.
		if (UnityEngine.Event.current.type.Equals(UnityEngine.EventType.Repaint))
		{
			if (PlaceboLoadingBar.showLoadingImageBackground)
			{
				// The origin is half the size back from the centre, so the 2560x1440 backdrop is
				// centred on the GUI area.
				Graphics.DrawTexture(new Rect(Zigfrak.guiWidth * 0.5f - (float)1280, Zigfrak.guiHeight * 0.5f - (float)720, (float)2560, (float)1440), this.loadingImageBackground, new Rect((float)0, (float)0, (float)1, (float)1), 0, 0, 0, 0);
			}
			if (PlaceboLoadingBar.showLoadingImage && PlaceboLoadingBar.alphaTime != 0f)
			{
				color = UnityEngine.Color.gray;
				// Alpha climbs with the seconds since SetHint and is halved. For example, 0.4 s
				// after SetHint the alpha is 0.2, and from one second onward it stays at 0.5.
				color.a = UnityEngine.Mathf.Clamp01(UnityEngine.Time.time - PlaceboLoadingBar.alphaTime) * 0.5f;
				Graphics.DrawTexture(new Rect(Zigfrak.guiWidth * 0.5f - (float)768, Zigfrak.guiHeight * 0.5f - (float)500, (float)1536, (float)812), this.loadingImage, new Rect((float)0, (float)0, (float)1, (float)1), 0, 0, 0, 0, color);
			}
		}
		// Once the game has started, the dots and text only appear together with the backdrop.
		if (Zigfrak.started)
		{
			if (!PlaceboLoadingBar.showLoadingImageBackground)
			{
				return;
			}
		}
		int index = 0;
		float num = default(float);
		Color color2 = default(Color);
		// Colours change at most every 0.25 s of real time, not on every GUI event.
		if (!(UnityEngine.Time.realtimeSinceStartup <= PlaceboLoadingBar.dotSwitchTime))
		{
			PlaceboLoadingBar.dotSwitches.Clear();
			PlaceboLoadingBar.dotSwitchTime = UnityEngine.Time.realtimeSinceStartup + 0.25f;
			for (index = 0; index < this.dotCount; index++)
			{
				num = UnityEngine.Random.value;
				color2 = UnityEngine.Color.gray;
				// The white dot moves one place each second. At realtime 7.3 with 5 dots,
				// floor(7.3 + i) is 7 + i, which is a multiple of 5 only when i is 3.
				if (UnityEngine.Mathf.Floor(UnityEngine.Time.realtimeSinceStartup + (float)index) % this.dotCount == 0)
				{
					color2 = UnityEngine.Color.white;
				}
				else if (!(num > 0.35f))
				{
					color2 = UnityEngine.Color.black;
				}
				else if (!(num > 0.5f))
				{
					color2 = UnityEngine.Color.red;
				}
				PlaceboLoadingBar.dotSwitches.Add(color2);
			}
		}
		for (index = 0; index < this.dotCount; index++)
		{
			UnityEngine.GUI.color = PlaceboLoadingBar.dotSwitches[index];
			// Offsets centre the row on the screen. With the default size 16 and count 5 they are
			// -40, -24, -8, 8 and 24, so the dots span -40 to +40.
			int num2 = (int)((float)this.dotSize * (float)index - (float)this.dotSize * (float)this.dotCount * 0.5f);
			Rect position = new Rect(Zigfrak.guiWidth * 0.5f + (float)num2, (float)(Zigfrak.guiHeight - (float)75), (float)16, (float)16);
			UnityEngine.GUI.DrawTexture(position, this.dot);
		}
		UnityEngine.GUI.color = UnityEngine.Color.white;
		UnityEngine.GUI.skin = this.mySkin;
		UnityEngine.GUI.Label(new Rect((float)0, (float)(Zigfrak.guiHeight - (float)185), (float)Zigfrak.guiWidth, (float)75), PlaceboLoadingBar.hint, "Attention");
		// GUI.color was set to white just above, so the status line is drawn at alpha 0.5.
		float a = UnityEngine.GUI.color.a * 0.5f;
		Color color3 = UnityEngine.GUI.color;
		color3.a = a;
		UnityEngine.GUI.color = color3;
		UnityEngine.GUI.Label(new Rect((float)0, (float)(Zigfrak.guiHeight - (float)50), (float)Zigfrak.guiWidth, (float)75), PlaceboLoadingBar.statusText, "Small");
		UnityEngine.GUI.depth = this.depth;
	}

	public virtual void Main()
	{
	}
}
