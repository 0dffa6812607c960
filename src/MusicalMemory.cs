/*
 * Runs a repeat-the-tune game on a 3 by 3 grid of coloured squares for the item's owner. A
 * coroutine calls _SlowUpdate every speed seconds. It plays the stored sequence one note per call,
 * hands the turn to the player one second after the last note, and calls Judge one second after
 * the player has entered as many notes as the sequence holds. OnGUI draws the grid, records
 * presses into playerSequence and offers a Repeat button. A correct answer raises round and
 * appends one more random note, a wrong one replays the same sequence, and playback stops once
 * round reaches maxRounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicalMemory : MonoBehaviour
{
	public GUISkin mySkin;
	public Texture2D gridTexture;
	public Texture2D markerTexture;
	public AudioClip[] sounds;
	public Color[] colors;
	public string computerName;
	/// <summary>
	/// Number of correct answers needed; once round equals it, playback stops and AnnounceWin hands
	/// out spawnItem.
	/// </summary>
	public int maxRounds = 6;
	public Item spawnItem;
	private int round;
	private int gridLength;
	private int squareLength;
	private bool isPlayerTurn;
	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;
	/// <summary>
	/// Notes the computer plays, each an index 0 to 8 into sounds and colors; grows by one per won
	/// round.
	/// </summary>
	private List<int> sequence = new List<int>();
	private List<int> playerSequence = new List<int>();
	/// <summary>
	/// Index of the next note to play; equals sequence.Count once playback has finished.
	/// </summary>
	private int sequenceIndex;
	/// <summary>
	/// Square the player pressed last, which keeps showing the marker texture.
	/// </summary>
	private int pressingIndex;
	private Item item;
	/// <summary>
	/// Time of the last note played or pressed; drives the one-second delays and the fading of the
	/// squares.
	/// </summary>
	private float playTime;
	public float speed = 0.5f;

	public void Awake()
	{
		item = GetComponent<Item>();
		// Grid side is 35% of the GUI height, split into three squares; a height of 600 gives 210
		// and 70.
		gridLength = (int)(Zigfrak.guiHeight * 0.35f);
		squareLength = (int)(gridLength / 3.0f);
	}

	public void OnEnable()
	{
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
		if (sequence.Count == 0) InitializeSequence();
		// Recomputed on each call so the grid follows changes to the GUI height.
		gridLength = (int)(Zigfrak.guiHeight * 0.35f);
		squareLength = (int)(gridLength / 3.0f);

		// Judge only once the player has entered exactly as many notes as the sequence, and only
		// one second after the last press so its flash can fade first.
		if (isPlayerTurn && sequence.Count != 0 && playerSequence.Count == sequence.Count)
		{
			if (Time.time > playTime + 1)
			{
				isPlayerTurn = false;
				Judge();
			}
		}
		// Playback finished: wait one second after the last note, then give the turn to the
		// player.
		if (sequenceIndex == sequence.Count)
		{
			if (Time.time < playTime + 1) return;
			isPlayerTurn = true;
		}
		if (isPlayerTurn) return;
		// After the final round nothing more is played.
		if (round == maxRounds) return;
		Zigfrak.PlayClip(sounds[sequence[sequenceIndex]]);
		playTime = Time.time;
		sequenceIndex++;
	}

	public void InitializeSequence()
	{
		if (!item || item.owner != Zigfrak.player) return;
		playerSequence.Clear();
		// Appends one note instead of rebuilding the list, so each round repeats the previous
		// notes plus one; Random.Range with ints excludes 9, giving squares 0 to 8.
		sequence.Add(Random.Range(0, 9));
	}

	public bool Judge()
	{
		bool result = true;
		// Compares note by note; playerSequence has the same length here because _SlowUpdate calls
		// this only when the counts match.
		for (int n = 0; n < sequence.Count; n++)
		{
			if (playerSequence[n] != sequence[n])
			{
				result = false;
				break;
			}
		}
		if (result)
		{
			Tally();
			AnnounceWin();
		}
		else
		{
			AnnounceLoss();
			// On a loss the sequence is kept and playback restarts from its first note.
			playerSequence.Clear();
			sequenceIndex = 0;
		}
		return result;
	}

	public void Reset()
	{
		InitializeSequence();
		sequenceIndex = 0;
	}

	public void Tally()
	{
		round++;
		Reset();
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

		GUILayout.BeginArea(new Rect(0, 0, Zigfrak.guiWidth, Zigfrak.guiHeight));
		GUILayout.Space(25);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label("Round: " + (round + 1));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		if (isPlayerTurn)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUI.color = Zigfrak.game.green;
			GUILayout.Label("Turn: " + Zigfrak.playerName);
			GUI.color = Color.white;
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		else
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUI.color = Zigfrak.game.yellow;
			GUILayout.Label("Turn: " + computerName);
			GUI.color = Color.white;
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndArea();

		GUI.DrawTexture(new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f, Zigfrak.guiHeight * 0.5f - gridLength * 0.5f, gridLength, gridLength), gridTexture);
		int count = 0;
		// Rows run from 2 down to 0, so count 0 to 2 is the bottom row and 6 to 8 the top, and
		// count indexes sounds and colors.
		for (int row = 2; row >= 0; row--)
		{
			for (int column = 0; column < 3; column++)
			{
				Rect rect = new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f + column * squareLength, Zigfrak.guiHeight * 0.5f - gridLength * 0.5f + row * squareLength, squareLength, squareLength);
				GUI.color = colors[count];
				bool pressed;
				Color color = GUI.color;
				// Alpha falls from 1 to 0 over the second after playTime, e.g. 0.75 at 0.25 s, so
				// the squares flash on each note and then fade.
				color.a = Mathf.Clamp(Mathf.Lerp(1, 0, Time.time - playTime), 0, 1);
				GUI.color = color;
				if (isPlayerTurn)
				{
					pressed = false;
					if (pressingIndex == count)
					{
						if (GUI.Button(rect, markerTexture, "Label")) pressed = true;
					}
					else if (GUI.Button(rect, "", "Label")) pressed = true;
					// Presses beyond the sequence length are ignored.
					if (pressed && playerSequence.Count < sequence.Count)
					{
						Zigfrak.PlayClip(sounds[count]);
						pressingIndex = count;
						playerSequence.Add(count);
						playTime = Time.time;
					}
				}
				else
				{
					// During playback the marker sits on the square of the note just played.
					if (sequenceIndex != 0 && sequenceIndex <= sequence.Count && count == sequence[sequenceIndex - 1]) GUI.Label(rect, markerTexture);
				}
				GUI.color = Color.white;
				count++;
			}
		}

		if (isPlayerTurn)
		{
			// Repeat drops the player's input and hands the turn back, so the whole sequence plays
			// again.
			if (GUI.Button(new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f, Zigfrak.guiHeight * 0.5f + gridLength * 0.5f + 12, gridLength, 64), "Repeat?"))
			{
				playerSequence.Clear();
				sequenceIndex = 0;
				isPlayerTurn = false;
			}
		}

		GUI.depth = -100;
	}

	public void AnnounceLoss()
	{
		SubtitleConsole.Write("Try again!", Zigfrak.game.yellow);
	}

	public void AnnounceWin()
	{
		SubtitleConsole.Write("Good job!", Zigfrak.game.green);
		// round was already raised by Tally, so the reward comes with the win that reaches
		// maxRounds; if the inventory refuses it, the spawned item is recycled.
		if (round == maxRounds && spawnItem)
		{
			Item spawnInstance = Item.Spawn(spawnItem.name);
			if (!Zigfrak.playerInventory.AddItem(spawnInstance)) spawnInstance.Recycle();
		}
	}
}
