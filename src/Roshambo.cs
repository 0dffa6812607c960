/*
 * Runs a rock-paper-scissors match of maxRounds rounds against a named computer opponent while the
 * player owns the item. OnGUI shows the round, both scores and one 64-pixel button per
 * RoshamboChoice value. A click picks a random computer choice, judges it, updates the tally and
 * starts the Announce coroutine. ready blocks further clicks until Announce has finished its timed
 * subtitles. After the last round the results are written, spawnItem is given and the alternate
 * toolbar is turned off, while inventory events and a 1.25 s coroutine keep that toolbar in step
 * with the toolbarSwitchedOff flag.
 */
using UnityEngine;
using System.Collections;

public class Roshambo : MonoBehaviour
{
	/// <summary>
	/// nouns, verbs and textures are indexed by the integer value of a RoshamboChoice, so their
	/// order must match the enum's.
	/// </summary>
	public string[] nouns = new string[] { "Rock", "Scissors", "Paper" };
	/// <summary>
	/// verbs[i] is written between the winner's noun and the loser's noun when option i wins.
	/// </summary>
	public string[] verbs = new string[] { "Breaks", "Cuts", "Covers" };
	public GUISkin mySkin;
	public Texture2D[] textures;
	public string computerName;
	public int maxRounds = 10;
	public Item spawnItem;
	/// <summary>
	/// True while the buttons accept a click; cleared by Judge and set again only at the end of
	/// Announce.
	/// </summary>
	private bool ready = true;
	private bool played;
	private int playerChoice;
	private int selfChoice;
	private RoshamboPlayer winner;
	private int round;
	private int humanScore;
	private int selfScore;
	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;
	public AudioClip tieSound;
	private Item item;
	/// <summary>
	/// Set when the toolbar is turned off by an aborted mission or the end of the match, so
	/// _SlowUpdate stops turning it back on.
	/// </summary>
	private bool toolbarSwitchedOff;

	public void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(1.25f);
			_SlowUpdate();
		}
	}

	private void _SlowUpdate()
	{
		// Keeps the alternate toolbar enabled while the player owns this item and it has not been
		// deliberately switched off, and repeats this every 1.25 s in case something else switches it off.
		if (!item || item.owner != Zigfrak.player || toolbarSwitchedOff) return;
		InventoryUI.drawingAlternateToolbar = true;
	}

	public void Awake()
	{
		item = GetComponent<Item>();
		// OnEvent reacts to these two events only when they concern this game object.
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
		Zigfrak.Sub(ZigEvent.AbortedMission, gameObject);
	}

	public void OnEvent(RegistrarEvent @event)
	{
		if (!item || item.owner != Zigfrak.player) return;
		GameObject obj = @event.obj1;
		if (!obj) return;
		if (obj != gameObject) return;
		// Aborting turns the toolbar off and keeps it off; adding the item to the inventory turns
		// it on again and clears the flag.
		if (@event.eventName == ZigEvent.AbortedMission) { InventoryUI.drawingAlternateToolbar = false; toolbarSwitchedOff = true; }
		else if (@event.eventName == ZigEvent.AddedItemToInventory) { InventoryUI.drawingAlternateToolbar = true; toolbarSwitchedOff = false; }
	}

	public RoshamboChoice ComputerChoice()
	{
		return ChooseRandom();
	}

	public RoshamboChoice ChooseRandom()
	{
		// Random.Range with ints excludes 3, giving 0, 1 or 2.
		return (RoshamboChoice)Random.Range(0, 3);
	}

	public RoshamboPlayer Judge(int thisSelfChoice, int thisPlayerChoice)
	{
		ready = false;
		played = true;
		RoshamboPlayer result;

		//tie?
		if (thisSelfChoice == thisPlayerChoice) result = RoshamboPlayer.None;
		else
		{
			//does first choice beat second, or second vs. first?
			System.Array options = System.Enum.GetValues(typeof(RoshamboChoice));
			int numOptions = options.Length;
			int lastChoice = numOptions - 1;
			int x = thisPlayerChoice;
			int y = thisSelfChoice;
			// Each option beats the one at the next index, and the last beats index 0. Moving the
			// last option below zero when it meets index 0 turns that wrap into a plain
			// comparison: player 2 against computer 0 gives x = -1, and -1 < 0 makes the human the
			// winner; player 0 against computer 1 wins directly since 0 < 1.
			if (x == lastChoice && y == 0) x -= numOptions;
			else if (y == lastChoice && x == 0) y -= numOptions;
			if (x < y) result = RoshamboPlayer.Human;
			else result = RoshamboPlayer.Computer;
		}
		return result;
	}

	public void Tally()
	{
		// round stops at maxRounds, which Announce checks to end the match.
		if (round < maxRounds) round++;
		if (winner == RoshamboPlayer.Human) humanScore++;
		else if (winner == RoshamboPlayer.Computer) selfScore++;
	}

	public void OnGUI()
	{
		if (!item || item.owner != Zigfrak.player) return;
		if (Time.timeScale == 0) return;
		if (LocationText.current) return;
		if (!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping()) return;
		if (Zigfrak.hideGUI) return;
		if (UnitPrespawner.refilling) return;
		if (!Zigfrak.game) return;
		if (!Zigfrak.playerInventory.drawGUI || !mySkin) return;

		Zigfrak.UpdateGUIMatrix();
		GUI.skin = mySkin;

		bool clicked = false;

		GUILayout.BeginArea(new Rect(0, 0, Zigfrak.guiWidth, Zigfrak.guiHeight));
		GUILayout.Space(25);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// The clamp keeps the label at maxRounds after the last round instead of showing one more.
		GUILayout.Label("Round: " + Mathf.Clamp(round + 1, 0, maxRounds));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Space(8);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(Zigfrak.playerName + ": " + humanScore);
		GUILayout.Space(8);
		GUILayout.Label("vs.");
		GUILayout.Space(8);
		GUILayout.Label(computerName + ": " + selfScore);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		int count = 0;
		foreach (RoshamboChoice choice in System.Enum.GetValues(typeof(RoshamboChoice)))
		{
			if (ready)
			{
				if (GUILayout.Button(textures[count], GUILayout.Width(64), GUILayout.Height(64)))
				{
					playerChoice = (int)choice;
					clicked = true;
				}
			}
			else
			{
				// While waiting, the buttons are drawn as half-transparent labels in the Button
				// style, so the layout stays the same but nothing can be clicked.
				Color color1 = GUI.color;
				color1.a = 0.5f;
				GUI.color = color1;
				GUILayout.Label(textures[count], "Button", GUILayout.Width(64), GUILayout.Height(64));
				Color color2 = GUI.color;
				color2.a = 1;
				GUI.color = color2;
			}
			count++;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(4);

		GUILayout.EndArea();

		// The result is handled after EndArea, with playerChoice already set by the clicked
		// button.
		if (clicked)
		{
			selfChoice = (int)ComputerChoice();
			winner = Judge(selfChoice, playerChoice);
			Tally();
			StartCoroutine(Announce());
		}

		GUI.depth = -100;
	}

	public IEnumerator Announce()
	{
		Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
		string playerNoun = nouns[playerChoice];
		string selfNoun = nouns[selfChoice];
		SubtitleConsole.Clear();
		SubtitleConsole.Write(computerName + " chooses " + selfNoun + "...");
		SubtitleConsole.Write(Zigfrak.playerName + " chooses " + playerNoun + "...");

		// The pauses make the subtitles appear one after another; a tie skips the verb line and
		// its pause.
		yield return new WaitForSeconds(0.75f);
		if (winner == RoshamboPlayer.None)
		{
			Zigfrak.PlayClip(tieSound);
			SubtitleConsole.Write("Tie!", Zigfrak.game.yellow);
		}
		else
		{
			string verb;
			if (winner == RoshamboPlayer.Human)
			{
				Zigfrak.PlayClip(playerWinsSound);
				verb = verbs[playerChoice];
				SubtitleConsole.Write(playerNoun + " " + verb + " " + selfNoun + "... ", Zigfrak.game.cyan);
			}
			else
			{
				Zigfrak.PlayClip(computerWinsSound);
				verb = verbs[selfChoice];
				SubtitleConsole.Write(selfNoun + " " + verb + " " + playerNoun + "... ", Zigfrak.game.cyan);
			}
			yield return new WaitForSeconds(0.75f);

			if (winner == RoshamboPlayer.Human) SubtitleConsole.Write(Zigfrak.playerName + " wins!", Zigfrak.game.green);
			else SubtitleConsole.Write(computerName + " wins!", Zigfrak.game.green);
		}
		yield return new WaitForSeconds(1.25f);
		// round equals maxRounds only after the last round's Tally, which ends the match.
		if (round == maxRounds)
		{
			SubtitleConsole.Write("Results -- " + Zigfrak.playerName + ": " + humanScore + " | " + computerName + ": " + selfScore);

			if (spawnItem)
			{
				Item spawnInstance = Item.Spawn(spawnItem.name);
				// If the inventory refuses the reward, the spawned item is recycled.
				if (!Zigfrak.playerInventory.AddItem(spawnInstance)) spawnInstance.Recycle();
			}

			InventoryUI.drawingAlternateToolbar = false;
			toolbarSwitchedOff = true;
		}
		else
		{
			Zigfrak.PlayClip(Zigfrak.game.mouseOverBeep);
			// Only here are the buttons enabled again, so a new round cannot start during an
			// announcement.
			ready = true;
		}
	}
}
