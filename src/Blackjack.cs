/*
 * Runs a small blackjack-style card game on the item this component sits on, while the player owns
 * it. A coroutine ticks every 1.25 seconds to start a new hand when the hands are empty and to
 * play the dealer's turn. OnGUI draws the board and the Hit and Stand buttons for the player's
 * turn. Deal ends a hand through Judge once a hand reaches breakLimit. Judge picks a winner, Tally
 * counts the round, and Announce reports the result, then clears both hands three seconds later,
 * which makes the next tick reshuffle. Play stops once round reaches maxRounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Blackjack : MonoBehaviour
{
	public GUISkin mySkin;
	public string dealerName;
	/// <summary>
	/// Target total that replaces 21: reaching it exactly wins, and going over it busts.
	/// </summary>
	public int breakLimit = 13;
	public int startingCards = 1;
	/// <summary>
	/// Card faces, indexed by deck entry; a card's rank and value come from its index modulo 13.
	/// </summary>
	public Texture2D[] images;
	public Texture2D background;
	public Item spawnItem;
	
	/// <summary>
	/// Shuffled image indices; Deal always takes the front entry.
	/// </summary>
	private List<int> deck;
	private List<int> playerHand;
	private List<int> dealerHand;
	private BlackjackPlayer turn;
	private BlackjackPlayer winner;
	
	private int playerScore;
	private int dealerScore;
	private int round;
	public int maxRounds = 10;
	
	public AudioClip playerWinsSound;
	public AudioClip dealerWinsSound;
	public AudioClip tieSound;
	
	/// <summary>
	/// Both tint arrays need at least two entries, because OnGUI indexes [0] and [1].
	/// </summary>
	public Color[] playerColors;
	public Color[] dealerColors;
	
	private Item item;
	private int cardWidth = 75;
	private int cardHeight = 105;
	
	/// <summary>
	/// Time of the last Judge; the dealer does not act until four seconds after it.
	/// </summary>
	private float lastGame;
	
	public virtual void OnEnable ()
	{
		StartCoroutine (SlowUpdate ());
	}

	/// <summary>
	/// Runs for as long as the component stays enabled; each OnEnable starts another copy.
	/// </summary>
	IEnumerator SlowUpdate ()
	{
		while (true) {
			yield return new WaitForSeconds (1.25f);
			_SlowUpdate ();
		}
	}
	
	void _SlowUpdate ()
	{
		// Nothing runs after the final round is tallied, or while another player holds the item.
		if (!item || item.owner != Zigfrak.player || round == maxRounds)
			return;
		
		InventoryUI.drawingAlternateToolbar = true;

		// Empty hands mean Announce has cleared the last hand or no hand has been played yet, so a
		// new hand is dealt.
		if (playerHand.Count == 0) {
			ShuffleDeck ();
			turn = BlackjackPlayer.Player;
		}
		
		if (Time.time < lastGame + 4)
			return;
		
		if (turn != BlackjackPlayer.Dealer)
			return;
		
		var dealerValue = HandValue (BlackjackPlayer.Dealer);
		var playerValue = HandValue (BlackjackPlayer.Player);
		
		// The dealer draws while behind the player. Otherwise it keeps drawing while more than 5
		// below the limit. For example, with limit 13 the dealer stands at 8 or more once it is
		// level or ahead.
		if (dealerValue < playerValue) {
			Deal (BlackjackPlayer.Dealer);
		} else if ((breakLimit - dealerValue) > 5) {
			Deal (BlackjackPlayer.Dealer);
		} else {
			SubtitleConsole.Write (dealerName + " stands with " + HandValue (BlackjackPlayer.Dealer) + ".", Zigfrak.game.red);
			Judge ();
		}
	}
	
	public virtual void ShuffleDeck ()
	{
		var i = 0;

		var fullSet = new List<int> ();
		for (i=0; i<images.Length; i++)
			fullSet.Add (i);

		deck = new List<int> ();
		
		// Each pass moves a random remaining index into the deck, so the deck ends as a
		// permutation of every image index.
		for (i=0; i<images.Length; i++) {
			var rand = UnityEngine.Random.Range (0, fullSet.Count);
			var card = fullSet [rand];
			fullSet.RemoveAt (rand);
			deck.Add (card);
		}
		
		for (i=0; i<startingCards; i++) {
			Deal (BlackjackPlayer.Dealer);
			Deal (BlackjackPlayer.Player);
		}
			
		turn = BlackjackPlayer.Player;
	}
	
	public virtual void Deal (BlackjackPlayer player)
	{
		var dealt = deck [0];
		deck.RemoveAt (0);
		// The enum value is only used to name the card in the subtitle.
		var card = (BlackjackCard)(dealt % 13);
		
		if (player == BlackjackPlayer.Player) {
			playerHand.Add (dealt);
			SubtitleConsole.Write (Zigfrak.playerName + " draws " + card + ", holds " + HandValue (player));
		} else {
			dealerHand.Add (dealt);
			SubtitleConsole.Write (dealerName + " draws " + card + ", holds " + HandValue (player));
		}

		// Reaching the limit exactly also ends the hand at once, as a win, without waiting for a
		// stand.
		if (HandValue (player) >= breakLimit)
			Judge ();
		else
			Zigfrak.PlayClip (Zigfrak.game.mouseOverBeep);
	}
		
	public virtual void Awake ()
	{
		item = GetComponent<Item> ();
		playerHand = new List<int> ();
		dealerHand = new List<int> ();
		
		Zigfrak.Sub (ZigEvent.AddedItemToInventory, gameObject);
		Zigfrak.Sub (ZigEvent.AbortedMission, gameObject);
	}

	public virtual void OnEvent (RegistrarEvent @event)
	{
		if (!item || item.owner != Zigfrak.player)
			return;
			
		var emitter = @event.obj1;
		if (!emitter)
			return;
		
		// Only events emitted by this object toggle the alternate toolbar.
		if (emitter != gameObject)
			return;

		if (@event.eventName == ZigEvent.AbortedMission)
			InventoryUI.drawingAlternateToolbar = false;
		else if (@event.eventName == ZigEvent.AddedItemToInventory)
			InventoryUI.drawingAlternateToolbar = true;
	}
	
	public virtual void Judge ()
	{
		turn = BlackjackPlayer.None;
		
		lastGame = Time.time;
		
		var playerValue = HandValue (BlackjackPlayer.Player);
		var dealerValue = HandValue (BlackjackPlayer.Dealer);
		
		// Checks run in order, so an exact hit by the player wins even if the dealer also holds
		// the limit. A tie below the limit goes to the dealer.
		if (playerValue == breakLimit) {
			winner = BlackjackPlayer.Player;
			if (playerHand.Count == startingCards)
				SubtitleConsole.Write (Zigfrak.playerName + " gets a Blackjack!", Zigfrak.game.yellow);
		} else if (dealerValue == breakLimit) {
			winner = BlackjackPlayer.Dealer;
			if (dealerHand.Count == startingCards)
				SubtitleConsole.Write (dealerName + " gets a Blackjack!", Zigfrak.game.yellow);
		} else if (playerValue > breakLimit) {
			winner = BlackjackPlayer.Dealer;
		} else if (dealerValue > breakLimit) {
			winner = BlackjackPlayer.Player;
		} else if (playerValue > dealerValue) {
			winner = BlackjackPlayer.Player;
		} else {
			winner = BlackjackPlayer.Dealer;
		}
		
		Tally ();
		StartCoroutine (Announce ());
	}
	
	public virtual int HandValue (BlackjackPlayer player)
	{
		List<int> hand = null;
	
		if (player == BlackjackPlayer.Player) 
			hand = playerHand;
		else if (player == BlackjackPlayer.Dealer) 
			hand = dealerHand;
		
		var val = 0;
		var aces = 0;
		
		for (var i=0; i<hand.Count; i++) {
			var card = hand [i];
			// Index modulo 13 plus one, capped at 10: remainder 0 is an ace worth 1, and
			// remainders 9 to 12 are worth 10.
			var cardVal = Mathf.Clamp ((int)(card % 13 + 1), 1, 10);
			val += cardVal;
			
			if (cardVal == 1)
				aces++;
		}
		
		// Each ace is raised to 11 while that does not pass the limit. For example, cards 0 and 14
		// give 1 + 2 = 3, then 3 + 10 = 13 ≤ 13, so the hand is worth 13.
		for (var i=0; i<aces; i++) 
			if ((val + 10) <= breakLimit) 
				val += 10;
		
		return val;
	}
	
	public virtual void Tally ()
	{
		// The round is capped at maxRounds, which is the value _SlowUpdate and Announce compare
		// against.
		if (round < maxRounds)
			round++;

		if (winner == BlackjackPlayer.Player)
			playerScore++;
		else if (winner == BlackjackPlayer.Dealer)
			dealerScore++;
	}
	
	public virtual void OnGUI ()
	{
		if (!item || item.owner != Zigfrak.player)
			return;
	
		if (Time.timeScale == 0)
			return;
		
		if (LocationText.current)
			return;
		
		if (!PositionManager.madeFirstJump || PositionManager.current.WasRecentlyJumping ())
			return;
		
		if (Zigfrak.hideGUI)
			return;
		
		if (UnitPrespawner.refilling)
			return;
		
		if (!Zigfrak.game)
			return;

		if (!Zigfrak.playerInventory.drawGUI || !mySkin)
			return;
		
		Zigfrak.UpdateGUIMatrix ();
		GUI.skin = mySkin;
		
		GUILayout.BeginArea (new Rect (0, 0, Zigfrak.guiWidth, Zigfrak.guiHeight));
		
		GUILayout.Space (25);
		GUILayout.BeginHorizontal ();
		GUILayout.FlexibleSpace ();
		// Shows the round in progress, counting from 1. After the last tally it stays at
		// maxRounds.
		GUILayout.Label ("Round: " + Mathf.Clamp (round + 1, 0, maxRounds));
		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal ();
		
		GUILayout.Space (8);
		
		GUILayout.BeginHorizontal ();
		GUILayout.FlexibleSpace ();
		GUILayout.Label ("Break Limit: " + breakLimit);
		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal ();
		
		if (turn != BlackjackPlayer.None) {
			GUILayout.Space (8); 

			GUILayout.BeginHorizontal ();
			GUILayout.FlexibleSpace ();
			
			if (turn == BlackjackPlayer.Player) {
				GUI.color = Zigfrak.game.green;
				GUILayout.Label ("Turn: " + Zigfrak.playerName);
			} else {
				GUI.color = Zigfrak.game.red;
				GUILayout.Label ("Turn: " + dealerName);
			}

			GUI.color = Color.white;
			
			GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
		}
		
		GUILayout.FlexibleSpace ();
		
		GUILayout.BeginHorizontal ();
		GUILayout.Space (425);
		
		GUILayout.BeginVertical ();
		if (turn == BlackjackPlayer.Player) {

			// The buttons use cardHeight as their width.
			if (GUILayout.Button ("Hit", GUILayout.Width (cardHeight), GUILayout.ExpandHeight (true)))
				Deal (BlackjackPlayer.Player);
			
			if (GUILayout.Button ("Stand", GUILayout.Width (cardHeight), GUILayout.ExpandHeight (true))) {
				turn = BlackjackPlayer.Dealer;
				SubtitleConsole.Write (Zigfrak.playerName + " stands with " + HandValue (BlackjackPlayer.Player) + ".", Zigfrak.game.green);
			}
		}
		GUILayout.EndVertical ();
		
		GUILayout.Space (4);
		
		foreach (var cardIndex in playerHand) {
			GUILayout.Label (background, GUILayout.Width (cardWidth), GUILayout.Height (cardHeight));
			// The negative space steps back over the background, so the face image is drawn on top
			// of it.
			GUILayout.Space (-cardWidth);
			
			// Indices 26 and above get the second tint.
			if (cardIndex > 25)
				GUI.color = playerColors [1];
			else
				GUI.color = playerColors [0];
			
			GUILayout.Label (images [cardIndex], GUILayout.Width (cardWidth), GUILayout.Height (cardHeight));
			GUI.color = Color.white;
			
			// Pulls the next card back by 60% of a card width, so each card leaves 30 of its 75
			// pixels visible.
			GUILayout.Space (-cardWidth * 0.6f);
		}
		
		GUILayout.FlexibleSpace ();
		
		foreach (var cardIndex in dealerHand) {
			GUILayout.Label (background, GUILayout.Width (cardWidth), GUILayout.Height (cardHeight));
			GUILayout.Space (-cardWidth);
			
			if (cardIndex > 25)
				GUI.color = dealerColors [1];
			else
				GUI.color = dealerColors [0];
			
			GUILayout.Label (images [cardIndex], GUILayout.Width (cardWidth), GUILayout.Height (cardHeight));
			GUI.color = Color.white;
			
			GUILayout.Space (-cardWidth * 0.6f);
		}
		
		GUILayout.Space (525);
		GUILayout.EndHorizontal ();
		
		GUILayout.Space (25);
		
		GUILayout.EndArea ();
		GUI.depth = -100;
	}
	
	public virtual IEnumerator Announce ()
	{
		Zigfrak.PlayClip (Zigfrak.game.mouseDownBeep);
		yield return new WaitForSeconds (0.5f);
		
		if (winner == BlackjackPlayer.None) {
			Zigfrak.PlayClip (tieSound);
			SubtitleConsole.Write ("Tie!", Zigfrak.game.yellow);
		} else if (winner == BlackjackPlayer.Player) {
			Zigfrak.PlayClip (playerWinsSound);
			SubtitleConsole.Write (Zigfrak.playerName + " wins with " + HandValue (BlackjackPlayer.Player) + "!", Zigfrak.game.green);
		} else {
			Zigfrak.PlayClip (dealerWinsSound);
			SubtitleConsole.Write (dealerName + " wins with " + HandValue (BlackjackPlayer.Dealer) + "!", Zigfrak.game.red);
		}			
		
		yield return new WaitForSeconds (2.5f);
		
		// Clearing the hands is what makes the next SlowUpdate tick shuffle and deal again.
		playerHand.Clear ();
		dealerHand.Clear ();
		
		if (round == maxRounds) {
			SubtitleConsole.Write ("Results -- " + Zigfrak.playerName + ": " + playerScore + " | " + dealerName + ": " + dealerScore);
			
			if (spawnItem)
			{
				var spawnInstance = Item.Spawn (spawnItem.name);
				// The reward is recycled if the inventory refuses it.
				if (!Zigfrak.playerInventory.AddItem (spawnInstance)) spawnInstance.Recycle ();
			}
			InventoryUI.drawingAlternateToolbar = false;
		}
	}
}
