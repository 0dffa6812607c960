/*
 * Runs a hidden-star grid puzzle in the GUI while the attached Item belongs to the player.
 * InitializeSequence fills three parallel difficulty-by-difficulty grids. sequence holds -1 for a
 * star, or else the count of adjacent stars. playerSequence holds each cell's marker.
 * sequencePressTimes drives a one-second colour fade after a cell changes. OnGUI turns clicks into
 * Uncover calls on the human's turn, and uncovering a star or the last square hands the turn to
 * the computer. The SlowUpdate loop then calls Judge, announces the result and clears the grids,
 * which makes its next tick build a new grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StarFinder : MonoBehaviour {

	public GUISkin mySkin;
	public string computerName;
	/// <summary>
	/// Name of the GUI style used for every grid cell, looked up in the active skin.
	/// </summary>
	[NonSerialized]
	public static string buttonStyle = "Digital";
	
	int turn;

	public Item spawnItem;
	public int difficulty = 3;
	
	int gridLength;
	int squareHeight;
	int squareWidth;
	
	StarFinderPlayer player;

	public AudioClip playerWinsSound;
	public AudioClip computerWinsSound;
	
	List<List<int>> sequence = new List<List<int>>();
	List<List<float>> sequencePressTimes = new List<List<float>>();
	List<List<StarFinderMarker>> playerSequence = new List<List<StarFinderMarker>>();
	
	/// <summary>
	/// Marker the next grid click applies. Uncover resets it to Uncover at its end, so flag mode
	/// lasts for one click.
	/// </summary>
	StarFinderMarker markerMode = StarFinderMarker.Uncover;
	
	Item item;
	
	float playTime;
	
	public float speed = 0.5f;
	
	int humanScore;
	int flags;
	/// <summary>
	/// Counts cells still without a marker. When a click brings it to zero, the turn passes to the
	/// computer.
	/// </summary>
	int squaresRemaining;

	int numStars;
		
	public virtual void Awake(){
		float minStars = 1f;
		
		item = (Item)GetComponent(typeof(Item));
		
		// For difficulty 7 this gives (10/49)*49 - 1 = 9 stars. For difficulty 3 it gives 0.836,
		// which truncates to 0 and is raised to the minimum of 1.
		numStars = (int)((10f / 49f) * (difficulty * difficulty * 1f) - 1f);
		if (numStars < 1)
			numStars = (int)minStars;
	}

	public virtual void OnEnable (){
		StartCoroutine(SlowUpdate());
	}
	
	/// <summary>
	/// Ticks _SlowUpdate once every speed seconds instead of once per frame, for as long as the
	/// coroutine runs.
	/// </summary>
	IEnumerator SlowUpdate(){
		while(true){
			yield return new WaitForSeconds(speed);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate(){
		if(!item || item.owner != Zigfrak.player)
			return;
		if(LocationText.current)
			return;
		if(!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping())
			return;
		if(Zigfrak.hideGUI)
			return;
		if(UnitPrespawner.refilling)
			return;
		if(!Zigfrak.game)
			return;
		
		if(!Zigfrak.playerInventory.drawGUI)
			return;
		
		// The grid side is 40% of the GUI height. Integer division, as in 300/7 = 42, can leave a
		// few pixels of the grid unused.
		gridLength = Mathf.RoundToInt(Zigfrak.guiHeight * 0.4f);
	
		squareWidth = gridLength / difficulty;
		squareHeight = squareWidth;
	
		// An empty grid, at the start or after an outcome cleared it, is rebuilt here. The rebuild
		// hands the turn to the human.
		if(sequence.Count == 0)
			InitializeSequence();
		
		if(player == StarFinderPlayer.None)
			return;
		
		if(player == StarFinderPlayer.Computer){
			var state = Judge();
		
			++turn;
			
			// Clearing the grids here leads the next tick to call InitializeSequence.
			if(state == StarFinderState.Fail || state == StarFinderState.Success){
				turn = 0;
				sequence.Clear();
				playerSequence.Clear();
				sequencePressTimes.Clear();
			}
			
			if(state == StarFinderState.Success){
				++humanScore;
				AnnounceWin();
			}
			else if(state == StarFinderState.Fail)
				AnnounceFail();
		}
	}
	
	/// <summary>
	/// Builds a fresh grid: it resets the counters, places numStars stars at distinct random cells,
	/// counts neighbouring stars, and pre-reveals some empty area.
	/// </summary>
	public virtual void InitializeSequence(){
		if(!item || item.owner != Zigfrak.player)
			return;
		
		squaresRemaining = 0;
		flags = 0;
	
		sequence.Clear();
		playerSequence.Clear();
		sequencePressTimes.Clear();
	
		// Cells are numbered row-major as i*difficulty+j. Removing each chosen number keeps any
		// cell from receiving two stars.
		List<int> indices = new List<int>();
		
		int index = 0;
	
		for(int i = 0; i < difficulty; ++i){
			List<int> line = new List<int>();
			List<StarFinderMarker> playerLine = new List<StarFinderMarker>();
			List<float> pressTimes = new List<float>();
			for(int j = 0; j < difficulty; ++j){
				line.Add(0);
				playerLine.Add(StarFinderMarker.None);
				pressTimes.Add(0);
				indices.Add(index);
				++index;
				++squaresRemaining;
			}
			
			sequence.Add(line);
			playerSequence.Add(playerLine);
			sequencePressTimes.Add(pressTimes);
		}
		
		for(int i = 0; i < numStars; ++i){
			int whichIndex = UnityEngine.Random.Range(0, indices.Count);
			index = indices[whichIndex];
			indices.RemoveAt(whichIndex);
			
			// For example, index 5 with difficulty 3 gives row 1, column 2.
			int tempI = Mathf.FloorToInt(index / difficulty);
			int tempJ = index % difficulty;
			sequence[tempI][tempJ] = -1;
		}
			
		// Every non-star cell in a star's 3x3 neighbourhood gains 1 per adjacent star. The whole
		// neighbourhood is stamped with the current time, so it flashes when first shown.
		for(int i = 0; i < difficulty; ++i){
			for(int j = 0; j < difficulty; ++j){
				if(sequence[i][j] == -1){
					for(int neighborX = -1; neighborX <= 1; ++neighborX){
						int multipliedX = i + neighborX;
						if(multipliedX < 0 || multipliedX >= difficulty){
	                        continue;
						}
						
						for(int neighborY = -1; neighborY <= 1; ++neighborY){
							int multipliedY = j + neighborY;
							if(multipliedY < 0 || multipliedY >= difficulty){
		                        continue;
							}
							
							if(sequence[multipliedX][multipliedY] != -1){
								++sequence[multipliedX][multipliedY];
							}
							sequencePressTimes[multipliedX][multipliedY] = Time.time;
						}
					}
				}
			}
		}
		
		// Runs ceil(difficulty/4) passes. Difficulty 3 gives 1 pass and difficulty 7 gives 2. Each
		// pass uncovers the first unmarked zero cell in row-major order, and Uncover floods out
		// from it.
		for(int a = 0; a < difficulty * 0.25f; ++a){
			for(int i = 0; i < difficulty; ++i){
				bool hadOpen = false;
				for(int j = 0; j < difficulty; ++j){
					if(sequence[i][j] == 0 && playerSequence[i][j] == StarFinderMarker.None){
						Uncover(i, j, StarFinderMarker.Uncover);
						hadOpen = true;
						break;
					}
				}
				
				if(hadOpen)
					break;
			}
		}
		
		SubtitleConsole.Write(">> "+name+" Cyber Hacking Grid Initialized <<", Color.green);
		
		player = StarFinderPlayer.Human;
	}
	
	/// <summary>
	/// Applies a marker to one cell and updates squaresRemaining and flags. In uncover mode it then
	/// recursively reveals unmarked zero-valued neighbours.
	/// </summary>
	public virtual void Uncover(int x, int y, StarFinderMarker mode){
		// Placing a new flag is refused once every star has a flag. Clicking an existing flag
		// still clears it.
		if(markerMode == StarFinderMarker.Flag && flags == numStars && playerSequence[x][y] != StarFinderMarker.Flag){
			SubtitleConsole.Write("No more flags available. Unflag some squares and try again.");
			Zigfrak.PlayClip(Zigfrak.game.errorSound);
			return;
		}
		
		if(playerSequence[x][y] == StarFinderMarker.None){
			--squaresRemaining;
			playerSequence[x][y] = mode;
			
			if(mode == StarFinderMarker.Flag){
				++flags;
			}
			else{
				if(sequence[x][y] == -1){ // Star Detected
					player = StarFinderPlayer.Computer;
				}
			}
		}
		else if(playerSequence[x][y] == StarFinderMarker.Flag){
			++squaresRemaining;
			--flags;
			playerSequence[x][y] = StarFinderMarker.None;
			return;
		}
		
		sequencePressTimes[x][y] = Time.time;
		
		// The recursion enters only unmarked zero cells. Each call marks its cell first, so no
		// cell is visited twice.
		for(int neighborX = -1; neighborX <= 1; ++neighborX){
			int multipliedX = x + neighborX;
			if(multipliedX < 0 || multipliedX >= difficulty){
	            continue;
			}
			
			for(int neighborY = -1; neighborY <= 1; ++neighborY){
				int multipliedY = y + neighborY;
				if(multipliedY < 0 || multipliedY >= difficulty){
	                continue;
				}
				
				if (multipliedX == x && multipliedY == y) // Is mine
	                continue;
					
	            if (playerSequence[multipliedX][multipliedY] != StarFinderMarker.None)
	                continue;
				
	            if (sequence[multipliedX][multipliedY] != 0)
	                continue;

				if(markerMode != StarFinderMarker.Flag)
					Uncover(multipliedX, multipliedY, StarFinderMarker.Uncover);
			}
		}
		
		markerMode = StarFinderMarker.Uncover;
	}
	
	/// <summary>
	/// Checks only the star cells. The result is Fail if any star is uncovered, Success if every
	/// star carries a marker, and Inconclusive otherwise.
	/// </summary>
	public virtual StarFinderState Judge(){
		bool hadNoneMarkers = true;
		for(int i = 0; i < difficulty; ++i){
			for(int j = 0; j < difficulty; ++j){
				if(sequence[i][j] == -1){
					StarFinderMarker marker = playerSequence[i][j];
					if(marker == StarFinderMarker.None){
						hadNoneMarkers = false;
					}
					else if(marker == StarFinderMarker.Uncover){
						return StarFinderState.Fail;
					}
				}
			}
		}
		
		return hadNoneMarkers ? StarFinderState.Success : StarFinderState.Inconclusive;
	}
	
	public virtual void OnGUI(){
		if(!item || item.owner != Zigfrak.player)
			return;
		if(Time.timeScale == 0) // interaction mode
			return;
		if(LocationText.current)
			return;
		if(!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping())
			return;
		if(Zigfrak.hideGUI)
			return;
		if(UnitPrespawner.refilling)
			return;
		if(!Zigfrak.game)
			return;
		if(!Zigfrak.playerInventory.drawGUI || !mySkin)
			return;
			
		Zigfrak.UpdateGUIMatrix();
		
		GUI.skin = mySkin;
		
		// The header shows the flags left, numStars minus flags, and whose turn it is.
		GUILayout.BeginArea(new Rect(0, 0, Zigfrak.guiWidth, 250));
		GUILayout.Space(25);
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				GUI.color = Zigfrak.game.cyan;
				GUILayout.Label("Flags remaining: "+(numStars - flags));
				GUI.color = Color.white;
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(8);
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				GUILayout.Label("Turn: "+player);
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.EndArea();
		
		// gridLength stays zero until the first SlowUpdate tick has measured the layout.
		if(gridLength == 0)
			return;
			
		if(sequence.Count == 0)
			return;
		
		// A square of side gridLength, centred in the GUI area.
		Rect r = new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f, Zigfrak.guiHeight * 0.5f - gridLength * 0.5f, gridLength, gridLength);
			
		GUI.Box(new Rect(r.x, r.y - 32, r.width + 16, 32), name);
		GUI.Box(r, "");
		
		GUILayout.BeginArea(r);
		for(int i = 0; i < difficulty; ++i){
			GUILayout.BeginHorizontal();
			for(int j = 0; j < difficulty; ++j){
				string disp = null;
				StarFinderMarker marker = playerSequence[i][j];
				
				if(marker == StarFinderMarker.None){
					GUI.backgroundColor = Color.gray;
					disp = "";
				}
				else if(marker == StarFinderMarker.Flag){	
					GUI.backgroundColor = Color.white;
					GUI.contentColor = Zigfrak.game.yellow;
					disp = "*";
				}
				else if(marker == StarFinderMarker.Uncover){
					var val = sequence[i][j];
					// For example, with difficulty 4 a value of 1 gives 0.25, halfway from cyan to
					// yellow. A value of 3 gives 0.75, halfway from yellow to red.
					var valFloat = val/(difficulty*1f);
					if(valFloat < 0.5f){
						// cyan to yellow with zero through half
						GUI.backgroundColor = Color.Lerp(Zigfrak.game.cyan, Zigfrak.game.yellow, valFloat*2f);
						GUI.contentColor = (GUI.backgroundColor + Zigfrak.game.cyan)*0.5f;
					}
					else{
						//yellow to red with half through one
						GUI.backgroundColor = Color.Lerp(Zigfrak.game.yellow, Zigfrak.game.red, (valFloat-0.5f)*2f);
						GUI.contentColor = (GUI.backgroundColor + Zigfrak.game.red)*0.5f;
					}
					
					// Blends from white to the value colour over the first second after the cell's
					// press time.
					GUI.backgroundColor = Color.Lerp(Color.white, GUI.backgroundColor, Mathf.Clamp(Time.time - sequencePressTimes[i][j], 0f, 1f));
					GUI.contentColor = Color.Lerp(Zigfrak.game.cyan, GUI.backgroundColor, Mathf.Clamp(Time.time - sequencePressTimes[i][j], 0f, 1f));
					
					// Appending the int to the empty string gives its digits, such as "2".
					disp += sequence[i][j];
				}
				
				// Only unrevealed cells on the human's turn are clickable. Every other cell is
				// drawn as a label of the same size.
				if(player == StarFinderPlayer.Human && playerSequence[i][j] != StarFinderMarker.Uncover){
					if(GUILayout.Button(disp, buttonStyle, GUILayout.Width(squareWidth), GUILayout.Height(squareHeight))){
						Uncover(i, j, markerMode);
						
						Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
						
						if(squaresRemaining == 0)
							player = StarFinderPlayer.Computer;
					}
				}
				else {
					GUILayout.Label(disp, buttonStyle, GUILayout.Width(squareWidth), GUILayout.Height(squareHeight));
				}
				
				GUI.backgroundColor = Color.white;
				GUI.contentColor = Color.white;
			}
			GUILayout.EndHorizontal();
		}
		
		GUI.backgroundColor = Color.white;
		GUI.contentColor = Color.white;
		GUILayout.EndArea();
	
		// Flag and Reveal toggle. The active mode is drawn as a button-styled label, and the other
		// mode as a dimmed button that switches to it.
		r = new Rect(Zigfrak.guiWidth * 0.5f - gridLength * 0.5f, Zigfrak.guiHeight * 0.5f + gridLength * 0.5f + 8, gridLength, 64);	
		GUILayout.BeginArea(r);
			GUILayout.BeginHorizontal();
				int w = Mathf.RoundToInt(gridLength * 0.5f - 4f);
				GUI.color = Color.white;
				if(markerMode == StarFinderMarker.Flag){
					GUILayout.Label("Flag", "Button", GUILayout.Width(w), GUILayout.Height(48));
					GUILayout.Space(4);
					
					var disabledAlpha = 0.25f;
					var updateColor = GUI.color;
					updateColor.a = disabledAlpha;
					GUI.color = updateColor;
					if(GUILayout.Button("Reveal", GUILayout.Width(w), GUILayout.Height(48)))
						markerMode = StarFinderMarker.Uncover;
						
					var enabledAlpha = 1f;
					updateColor = GUI.color;
					updateColor.a = enabledAlpha;
					GUI.color = updateColor;
				}
				else{
					var disabledAlpha = 0.25f;
					var updateColor = GUI.color;
					updateColor.a = disabledAlpha;
					GUI.color = updateColor;
					
					if(GUILayout.Button("Flag", GUILayout.Width(w), GUILayout.Height(48)))
						markerMode = StarFinderMarker.Flag;
					
					var enabledAlpha = 1f;
					updateColor = GUI.color;
					updateColor.a = enabledAlpha;
					GUI.color = updateColor;
					GUILayout.Space(4);
					
					GUILayout.Label("Reveal", "Button", GUILayout.Width(w), GUILayout.Height(48));
				}
			GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		GUI.depth = -100;
	}
	
	public virtual void AnnounceWin(){
		SubtitleConsole.Write("All sectors correctly identified!", Zigfrak.game.green);
		Zigfrak.PlayClip(playerWinsSound);
		
		// The reward item is recycled if the inventory does not accept it.
		if(spawnItem){
			var it = Item.Spawn(spawnItem.name);
			if(!Zigfrak.playerInventory.AddItem(it)) it.Recycle();
		}
		
		// Clearing sequence sends the next SlowUpdate tick back to InitializeSequence.
		sequence.Clear();
	}
	
	public virtual void AnnounceFail(){
		SubtitleConsole.Write("Access violation! Abort or retry.", Zigfrak.game.red);
		Zigfrak.PlayClip(computerWinsSound);
		sequence.Clear();
	}
	
	public virtual void Main(){}
}
