/*
 * Runs a grid puzzle over the game view while its Item is held by the player: a difficulty by
 * difficulty grid of random on/off cells, where pressing a cell flips it and its up, down, left
 * and right neighbours. OnGUI applies a press and sets player to Computer. The SlowUpdate
 * coroutine checks on its next tick whether every cell is off, counts turns and rounds, and builds
 * a new grid after each solve. Solving maxRounds grids ends play and may award spawnItem, and a
 * failed mission stops both the coroutine and the drawing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class MagicSquares : MonoBehaviour
{
	public GUISkin mySkin;
	public string computerName;
	public int maxRounds = 6;
	public string[] labels;

	private int turn;
	public Item spawnItem;
	private int round;
	public int difficulty = 3;
	private int gridLength;
	private int squareHeight;
	private int squareWidth;
	private MagicSquaresPlayer player;

	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;

	private List<List<bool>> sequence = new List<List<bool>>();
	/// <summary>
	/// Time.time of the last flip of each cell, shaped like sequence; OnGUI uses it to fade the
	/// cell from white to its colour over one second.
	/// </summary>
	private List<List<float>> sequencePressTimes = new List<List<float>>();
	private Item item;
	private Mission mission;
	private float playTime;
	[System.NonSerialized]
	public static string buttonStyle = "Digital";
	public float speed = 0.5f;

	public void Start()
	{
		// OnEnable, which starts the coroutine, runs before Start, so item and mission can be
		// unset at first; the !item checks cover that.
		item = GetComponent<Item>();
		mission = item.MissionReference();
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
			if (mission != null && mission.missionState == MissionState.Failed)
			{
				// Leaving the loop stops all scoring until the component is enabled again.
				break;
			}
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

		gridLength = (int)(Zigfrak.guiHeight * 0.4f);

		// Cells are square; with guiHeight 720 and difficulty 3, gridLength is 288 and each cell
		// 96.
		squareWidth = gridLength / difficulty;
		squareHeight = squareWidth;

		// The round check keeps a new grid from being built after the last solve.
		if (sequence.Count == 0 && round < maxRounds)
		{
			InitializeSequence();
		}
		if (player == MagicSquaresPlayer.None)
		{
			return;
		}
		if (player == MagicSquaresPlayer.Computer)
		{
			bool result = Judge(sequence);
			// Each press counts as a turn; turn goes back to 0 only on a solve, so it shows
			// presses spent on the current grid.
			turn++;
			if (result)
			{
				turn = 0;
				round++;

				// Clearing the grid here makes the next tick build a fresh one.
				sequence.Clear();
				sequencePressTimes.Clear();
			}

			if (round == maxRounds)
			{
				player = MagicSquaresPlayer.None;
			}
			else
			{
				player = MagicSquaresPlayer.Human;
			}
			if (result) AnnounceWin();
		}
	}

	public void InitializeSequence()
	{
		if (!item || item.owner != Zigfrak.player) return;
		sequence.Clear();
		sequencePressTimes.Clear();
		for (int i = 0; i < difficulty; i++)
		{
			List<bool> thisSequence = new List<bool>();
			List<float> thisSequencePressTimes = new List<float>();
			for (int j = 0; j < difficulty; j++)
			{
				// Each cell is on with chance one half; press times start at 0, so cells show full
				// colour at once.
				bool thisBool = Random.value < 0.5f;
				thisSequence.Add(thisBool);
				thisSequencePressTimes.Add(0);
			}
			sequence.Add(thisSequence);
			sequencePressTimes.Add(thisSequencePressTimes);
		}
		SubtitleConsole.Write(">> " + name + " Cyber Hacking Grid Initialized <<", Color.green);
		player = MagicSquaresPlayer.Human;
	}

	/// <summary>
	/// Passes only when every cell is false, stopping at the first true one; a 3 by 3 grid with one
	/// true cell fails.
	/// </summary>
	public bool Judge(List<List<bool>> thisSequence)
	{
		bool success = true;
		for (int i = 0; i < difficulty; i++)
		{
			for (int j = 0; j < difficulty; j++)
			{
				if (thisSequence[i][j])
				{
					success = false;
					break;
				}
			}
			if (!success)
			{
				break;
			}
		}

		return success;
	}

	public void OnGUI()
	{
		if (mission != null && mission.missionState == MissionState.Failed) return;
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
		GUILayout.Label("Turns made: " + turn);
		GUI.color = Color.white;
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.EndArea();

		if (gridLength == 0) return;
		// Between a solve and the next tick the grid is empty, so nothing is drawn.
		if (sequence.Count == 0) return;
		Rect gridRect;

		gridRect = new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f, Zigfrak.guiHeight * 0.5f - gridLength * 0.5f, gridLength, gridLength);
		GUI.Box(new Rect(gridRect.x, gridRect.y - 32, gridRect.width + 16, 32), name);
		GUI.Box(gridRect, "");

		GUILayout.BeginArea(gridRect);

		for (int i = 0; i < difficulty; i++)
		{
			GUILayout.BeginHorizontal();
			for (int j = 0; j < difficulty; j++)
			{
				string display = null;
				if (sequence[i][j])
				{
					// On cells pulse green to cyan and show 1; off cells pulse orange to red and
					// show 0.
					GUI.backgroundColor = Color.Lerp(Zigfrak.game.green, Zigfrak.game.cyan, Mathf.PingPong(Time.realtimeSinceStartup * 2, 1));
					GUI.contentColor = Zigfrak.game.green;
					display = "1";
				}
				else
				{
					GUI.backgroundColor = Color.Lerp(Zigfrak.game.orange, Zigfrak.game.red, Mathf.PingPong(Time.realtimeSinceStartup, 1));
					GUI.contentColor = Zigfrak.game.red;
					display = "0";
				}

				// Just after a flip the colour starts at white; 0.25 seconds after a press it is a
				// quarter of the way to the cell colour.
				GUI.backgroundColor = Color.Lerp(Color.white, GUI.backgroundColor, Mathf.Clamp(Time.time - sequencePressTimes[i][j], 0f, 1f));
				GUI.contentColor = Color.Lerp(Color.white, GUI.contentColor, Mathf.Clamp(Time.time - sequencePressTimes[i][j], 0f, 1f));
				// Buttons exist only on the player's move; after a press the grid shows labels
				// until the next tick scores it, so one press counts per tick.
				if (player == MagicSquaresPlayer.Human)
				{
					if (GUILayout.Button(display, "Digital", GUILayout.Width(squareWidth), GUILayout.Height(squareHeight)))
					{
						for (int y1 = -1; y1 <= 1; y1++)
						{
							int y2 = i + y1;
							if (y2 < 0 || y2 >= difficulty)
							{
								continue;
							}
							for (int x1 = -1; x1 <= 1; x1++)
							{
								// Skipping the four diagonals leaves the pressed cell and its
								// orthogonal neighbours; cells outside the grid are skipped too,
								// so a corner press flips three cells.
								if ((y1 == -1 || y1 == 1) && (x1 == -1 || x1 == 1))
								{
									continue;
								}
								else
								{
									int x2 = j + x1;
									if (x2 < 0 || x2 >= difficulty)
									{
										continue;
									}

									sequence[y2][x2] = !sequence[y2][x2];
									sequencePressTimes[y2][x2] = Time.time;
								}
							}
						}
						player = MagicSquaresPlayer.Computer;
						Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
					}
				}
				else
				{
					GUILayout.Label(display, "Digital", GUILayout.Width(squareWidth), GUILayout.Height(squareHeight));
				}
			}
			GUILayout.EndHorizontal();
		}

		GUI.backgroundColor = Color.white;
		GUI.contentColor = Color.white;

		GUILayout.EndArea();
		GUI.depth = -100;
	}

	public void AnnounceWin()
	{
		SubtitleConsole.Write("Code cracked!", Zigfrak.game.green);
		Zigfrak.PlayClip(playerWinsSound);
		// The reward comes only with the final grid; if the inventory refuses it, the spawned item
		// is recycled.
		if (round == maxRounds && spawnItem)
		{
			Item spawned = Item.Spawn(spawnItem.name);
			if (!Zigfrak.playerInventory.AddItem(spawned)) spawned.Recycle();
		}
	}
}
