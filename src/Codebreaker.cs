/*
 * Runs a code-guessing minigame drawn over the game view while its Item is held by the player. A
 * hidden list of difficulty digits is picked at random, the player steps each digit with buttons
 * and presses Enter, and each guess is scored by how many positions match. OnGUI only takes input
 * and sets player to Computer. The SlowUpdate coroutine, ticking every speed seconds, then scores
 * the guess, keeps the history shown in the grid, counts turns and rounds, and hands control back.
 * Cracking maxRounds codes ends play and may award spawnItem.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Codebreaker : MonoBehaviour
{
	public GUISkin mySkin;
	public string computerName;

	/// <summary>
	/// Codes to crack; once reached, player becomes None and play stops.
	/// </summary>
	public int maxRounds = 6;
	/// <summary>
	/// Guesses allowed per code; it also sets the number of grid rows and their height.
	/// </summary>
	public int maxTurns = 6;

	public string[] labels;

	/// <summary>
	/// Guesses made on the current code, reset to 0 when the code is cracked or guesses run out.
	/// </summary>
	private int turn;
	public Item spawnItem;
	/// <summary>
	/// Codes cracked so far; it only grows on a full match.
	/// </summary>
	private int round;
	public int difficulty = 3;
	private int gridLength;
	private int squareHeight;
	private int squareWidth;
	/// <summary>
	/// Whose move it is: None before setup and after the last code, Human while input is taken,
	/// Computer when a guess waits to be scored on the next tick.
	/// </summary>
	private CodeBreakerPlayer player;

	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;

	/// <summary>
	/// Hidden code, one index into labels per position; it is cleared after each finished code so
	/// the next tick builds a new one.
	/// </summary>
	private List<int> sequence = new List<int>();
	private List<int> playerSequence = new List<int>();
	private Item item;
	private float playTime;
	[System.NonSerialized]
	public static string buttonStyle = "Digital";
	public float speed = 0.5f;

	/// <summary>
	/// Past guesses and their scores for the current code, kept index-aligned and cleared together
	/// when a code ends.
	/// </summary>
	private List<List<int>> history = new List<List<int>>();
	private List<int> resultHistory = new List<int>();

	public void Awake()
	{
		item = GetComponent<Item>();
	}

	public void OnEnable()
	{
		// Guesses are scored in this loop rather than in OnGUI, so a submitted guess waits up to
		// speed seconds.
		StartCoroutine(SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(speed);
			_SlowUpdate();
		}
	}

	private void _SlowUpdate()
	{
		if (!item || item.owner != Zigfrak.player) return;
		if (LocationText.current) return;
		if (!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping()) return;
		if (Zigfrak.hideGUI) return;
		if (UnitPrespawner.refilling) return;
		if (!Zigfrak.game) return;
		if (!Zigfrak.playerInventory.drawGUI) return;

		// A row holds difficulty digit cells plus one cell for Enter or the score, hence
		// difficulty + 1. With guiHeight 720, maxTurns 6 and difficulty 3, gridLength is 360,
		// squareHeight 60 and squareWidth 90.
		gridLength = (int)(Zigfrak.guiHeight * 0.5f);
		squareHeight = gridLength / maxTurns;
		squareWidth = (int)(gridLength / (difficulty + 1f));

		if (round == maxRounds) return;
		if (sequence.Count == 0)
		{
			InitializeSequence();
		}
		if (player == CodeBreakerPlayer.None)
		{
			return;
		}
		if (player == CodeBreakerPlayer.Computer)
		{
			int result = Judge(playerSequence);
			// The guess goes into history and a copy replaces playerSequence, so later button
			// presses do not change the stored row.
			history.Add(playerSequence);
			resultHistory.Add(result);
			if (result == 1) SubtitleConsole.Write("One digit was correct.");
			else SubtitleConsole.Write(result + " digits were correct.");

			playerSequence = new List<int>(playerSequence);
			turn++;
			if (turn == maxTurns && round < maxRounds) AnnounceLoss();
			// A code ends when every position matches or the last guess is used; only the first
			// case counts as a round.
			bool codeDone = result == difficulty || turn == maxTurns;
			if (codeDone)
			{
				turn = 0;
				if (result == difficulty) round++;
				history.Clear();
				resultHistory.Clear();
			}
			if (round == maxRounds)
			{
				player = CodeBreakerPlayer.None;
			}
			else if (turn < maxTurns)
			{
				// After a finished code turn is back to 0, so this also hands the first guess on
				// the new code to the player.
				player = CodeBreakerPlayer.Human;
			}
			// AnnounceWin prints the digits of sequence, so it must run before the clear below.
			if (result == difficulty) AnnounceWin();
			if (codeDone)
			{
				sequence.Clear();
			}
		}
	}

	public void InitializeSequence()
	{
		if (!item || item.owner != Zigfrak.player) return;
		sequence.Clear();
		playerSequence.Clear();
		// The player's guess starts as all zeros; each secret digit is drawn from 0 to
		// labels.Length - 1.
		for (int i = 0; i < difficulty; i++)
		{
			playerSequence.Add(0);
			sequence.Add(Random.Range(0, labels.Length));
		}
		SubtitleConsole.Write(">> " + name + " Cyber Hacking Grid Initialized <<", Color.green);
		player = CodeBreakerPlayer.Human;
	}

	/// <summary>
	/// Counts positions where the guess equals the code, looping over the guess length; code 2,0,1
	/// against guess 2,1,1 gives 2, and a score equal to difficulty is a crack.
	/// </summary>
	public int Judge(List<int> thisSequence)
	{
		int result = 0;
		for (int i = 0; i < thisSequence.Count; i++)
		{
			if (thisSequence[i] == sequence[i]) result++;
		}
		return result;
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

		GUILayout.BeginArea(new Rect(0, 0, Zigfrak.guiWidth, 250));

		GUILayout.Space(25);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		GUI.color = Zigfrak.game.cyan;
		GUILayout.Label("Codes remaining: " + Mathf.Clamp(maxRounds - round, 0, maxRounds));

		GUILayout.Space(32);
		GUI.color = Zigfrak.game.yellow;
		GUILayout.Label("Attempts remaining: " + Mathf.Clamp(maxTurns - turn, 0, maxTurns));
		GUI.color = Color.white;
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.EndArea();

		// gridLength stays 0 until the first SlowUpdate tick, so the grid is not drawn before
		// then.
		if (gridLength == 0) return;

		Rect gridRect;

		gridRect = new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f, Zigfrak.guiHeight * 0.5f - gridLength * 0.5f, gridLength, gridLength);
		GUI.Box(new Rect(gridRect.x, gridRect.y - 32, gridRect.width + 16, 32), name);
		GUI.Box(gridRect, "");

		GUILayout.BeginArea(gridRect);

		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();

		GUI.backgroundColor = Color.Lerp(Color.white, Zigfrak.game.green, Mathf.PingPong(Time.realtimeSinceStartup, 1));
		GUI.contentColor = Zigfrak.game.green;
		for (int i = 0; i < difficulty; i++)
		{
			int display = 0;
			if (playerSequence.Count > i) display = playerSequence[i];
			// Each press steps the digit and wraps it with modulo labels.Length; with 3 labels, 2
			// becomes 0.
			if (GUILayout.Button(display.ToString(), buttonStyle, GUILayout.Height(squareHeight), GUILayout.Width(squareWidth)))
			{
				display++;
				playerSequence[i] = display % labels.Length;
				Zigfrak.PlayClip(Zigfrak.game.mouseOverBeep);
			}
		}

		GUI.backgroundColor = Zigfrak.game.cyan;
		GUI.contentColor = Color.white;
		if (GUILayout.Button("Enter", buttonStyle, GUILayout.Height(squareHeight), GUILayout.Width(squareWidth)))
		{
			player = CodeBreakerPlayer.Computer;
			Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
		}
		GUI.backgroundColor = Color.white;
		GUILayout.EndHorizontal();

		// Past guesses are drawn newest first, with the score in the last cell of each row.
		for (int i = history.Count - 1; i >= 0; i--)
		{
			List<int> thisSequence = history[i];
			GUILayout.BeginHorizontal();
			GUI.backgroundColor = Color.gray;
			GUI.contentColor = Color.white * 0.75f;
			for (int j = 0; j < difficulty; j++)
			{
				GUILayout.Label(labels[thisSequence[j]], buttonStyle, GUILayout.Height(squareHeight), GUILayout.Width(squareWidth));
			}

			int res = resultHistory[i];
			GUI.backgroundColor = Zigfrak.game.red;
			GUI.contentColor = Zigfrak.game.yellow;
			GUILayout.Label(res.ToString(), buttonStyle, GUILayout.Height(squareHeight), GUILayout.Width(squareWidth));

			GUI.contentColor = Color.white;
			GUILayout.EndHorizontal();
		}

		// Starting at 1 leaves room for the input row, so input, history and blank rows add up to
		// maxTurns rows.
		for (int i = 1; i < maxTurns - history.Count; i++)
		{
			GUILayout.BeginHorizontal();
			GUI.backgroundColor = Color.gray;
			Color fadedColor = GUI.backgroundColor;
			fadedColor.a = 0.75f;
			GUI.backgroundColor = fadedColor;
			for (int j = 0; j < difficulty; j++)
			{
				GUILayout.Label("", buttonStyle, GUILayout.Height(squareHeight), GUILayout.Width(squareWidth));
			}
			GUI.backgroundColor = Zigfrak.game.red;
			GUILayout.Label("", buttonStyle, GUILayout.Height(squareHeight), GUILayout.Width(squareWidth));

			GUI.backgroundColor = Color.white;
			GUI.contentColor = Color.white;
			GUILayout.EndHorizontal();
		}

		GUILayout.EndArea();
		GUI.depth = -100;
	}

	public void AnnounceLoss()
	{
		SubtitleConsole.Write("Failed to crack code", Zigfrak.game.orange);
		Zigfrak.PlayClip(computerWinsSound);
	}

	public void AnnounceWin()
	{
		// Joins the raw digits, so code 2,0,1 is shown as 201.
		string winText = "";
		foreach (int i in sequence)
		{
			winText += i;
		}
		SubtitleConsole.Write(winText + ": Access code accepted!", Zigfrak.game.green);
		Zigfrak.PlayClip(playerWinsSound);
		// The reward comes only with the final code; if the inventory refuses it, the spawned item
		// is recycled.
		if (round == maxRounds && spawnItem)
		{
			Item spawned = Item.Spawn(spawnItem.name);
			if (!Zigfrak.playerInventory.AddItem(spawned)) spawned.Recycle();
		}
	}
}
