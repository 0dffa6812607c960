/*
 * Keeps an on-screen log of status lines in static lists, so any code can write without holding an
 * instance. Write appends to messages and folds an exact repeat of the previous text into a
 * counter on the last entry. WriteBuffered gathers quantities in buffer, which LateUpdate flushes
 * through Write once it has been non-empty for about 1.25 s. LateUpdate then prunes expired and
 * surplus messages and copies the rest into m, which OnGUI draws twice: a black shadow, then the
 * coloured text, each fading out over the last second. Awake must run before LateUpdate, because
 * it creates m and removeMessages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class StatusConsole : MonoBehaviour
{
	[NonSerialized]
	public static List<StatusMessage> messages;

	[NonSerialized]
	public static List<StatusMessage> buffer;

	[NonSerialized]
	private static List<StatusMessage> m;

	/// <summary>
	/// Scratch list, so messages is not changed while it is being iterated.
	/// </summary>
	[NonSerialized]
	private static List<StatusMessage> removeMessages;

	/// <summary>
	/// Seconds of real time a message stays on screen.
	/// </summary>
	public float ttl;

	public bool drawGUI;

	public GUISkin mySkin;

	public int numMessages;

	private int lineWidth;

	private int lowerMargin;

	[NonSerialized]
	public static bool isAlert;

	/// <summary>
	/// While buffer is empty this is pushed forward to now + 1.25 s every frame, so a flush comes
	/// about 1.25 s after the last empty frame. Writes made in that window are flushed together.
	/// </summary>
	private float bufferFlushTime;

	[NonSerialized]
	private static string[] annoyMessages = new string[28]
	{
		"Your support will help further the game's development!", "Register Zigfrak, or I will release the marmosets!", "Register Zigfrak, or walk the plank! Yarrrr!", "Registering will make you cool! All the kids are doing it.", "The first hit is free, but then you gotta pay.", "Register Zigfrak and enjoy an increased level cap!", "Register Zigfrak for access to additional ships and missions!", "I don't always register games, but when I do, it's Zigfrak!", "I'd walk a mile for a Zigfrak...", "Can't tell if freeloading... or legitimately evaluating.",
		"Not paying for Zigfrak makes polar bears cry!", "You feel strangely compelled to pay for Zigfrak...", "Please register Zigfrak... I'm so hungry... Think of the children...", "Register Zigfrak - for great karma!", "Register Zigfrak - your only hope for a future!", "Registered Zigfrak for some... flogging for others!", "Register Zigfrak to appease your future Xenoid overlords!", "Register Zigfrak, or I will be forced to endure crippling sobriety!", "I don't wanna live in a world without Zigfrak!", "Register Zigfrak - help defend me against future lawsuits!",
		"Register in the next five minutes to receive free bonus karma!", "Register Zigfrak, or I will be forced to declare Martian Law!", "Register Zigfrak! Marduk commands it!", "Last week, five people didn't register. Their bodies were never found.", "Zigfrak: For shinier, bouncier hair!", "Register Zigfrak today to beat the holiday rush!", "In Soviet Russia, Zigfrak register *you*!", "Register Zigfrak, and gain access to high-level items!"
	};

	[NonSerialized]
	private static string lastMessage = string.Empty;

	[NonSerialized]
	public static Color defaultColor = new Color(0.75f, 0.75f, 0.75f);

	public StatusConsole()
	{
		ttl = 30f;
		drawGUI = true;
		numMessages = 4;
		lineWidth = 600;
		lowerMargin = 4;
	}

	public static void Annoy()
	{
		string str = annoyMessages[UnityEngine.Random.Range(0, annoyMessages.Length)];
		Write(str, Color.cyan);
	}

	/// <summary>
	/// m keeps its last snapshot until the next LateUpdate rebuilds it.
	/// </summary>
	public static void Clear()
	{
		messages = new List<StatusMessage>();
		buffer = new List<StatusMessage>();
	}

	public virtual void Awake()
	{
		m = new List<StatusMessage>();
		messages = new List<StatusMessage>();
		buffer = new List<StatusMessage>();
		removeMessages = new List<StatusMessage>();
	}

	public virtual void LateUpdate()
	{
		if (buffer == null || buffer.Count == 0)
		{
			bufferFlushTime = Time.realtimeSinceStartup + 1.25f;
		}
		else if (!(Time.realtimeSinceStartup <= bufferFlushTime))
		{
			bufferFlushTime = Time.realtimeSinceStartup + 1.25f;
			FlushBuffer();
		}
		// Messages stamped at or before this cutoff have expired.
		float num = Time.realtimeSinceStartup - ttl;
		m.Clear();
		StatusMessage statusMessage = default(StatusMessage);
		// Number of oldest messages beyond the newest numMessages. Example: 6 messages with
		// numMessages 4 gives 2, so indexes 0 and 1 are dropped whatever their age.
		int num2 = messages.Count - numMessages;
		removeMessages.Clear();
		for (int i = 0; i < messages.Count; i++)
		{
			statusMessage = messages[i];
			if (i < num2 || !(statusMessage.time > num))
			{
				removeMessages.Add(statusMessage);
			}
			else
			{
				// While the GUI is hidden, a location text is up or an active cutscene is present,
				// each visible message's timestamp moves forward by the frame's delta time, which
				// slows its ageing.
				if (Zigfrak.hideGUI || (bool)LocationText.current || ((UnityEngine.Object)CutScene.current != (UnityEngine.Object)null && CutScene.current.gameObject.activeInHierarchy))
				{
					// StatusMessage is a struct, so the changed copy is written back to messages.
					statusMessage.time = statusMessage.time + Time.deltaTime;
					messages[i] = statusMessage;
				}
				m.Add(statusMessage);
			}
		}
		// List.Remove matches a struct by field-wise equality and removes the first equal entry.
		foreach (StatusMessage removeMessage in removeMessages)
		{
			statusMessage = removeMessage;
			messages.Remove(statusMessage);
		}
	}

	/// <summary>
	/// Returns 1 until the final second of ttl, then falls linearly to 0. Example: ttl 30 and time
	/// 100 give 1 up to 129, 0.5 at 129.5 and 0 from 130.
	/// </summary>
	public virtual float AlphaForMessageTime(float mtime)
	{
		float num = Time.realtimeSinceStartup - (mtime + ttl - 1f);
		num = 1f - Mathf.Clamp(num, 0, 1f);
		return num;
	}

	public virtual void OnGUI()
	{
		// Only these event types draw; any other event leaves the console undrawn.
		switch (Event.current.type)
		{
		case EventType.Repaint:
		case EventType.Layout:
		case EventType.MouseDown:
		case EventType.MouseUp:
			if ((bool)InventoryUI.captureShip || InventoryUI.escapeToShipyard)
			{
				break;
			}
			if ((bool)LocationText.current)
			{
				break;
			}
			if (Zigfrak.game.cameraController.cameraMode == CameraMode.Cinema)
			{
				break;
			}
			if (!Zigfrak.player)
			{
				break;
			}
			if (Zigfrak.hideGUI)
			{
				break;
			}
			if (!drawGUI)
			{
				break;
			}
			if (m == null)
			{
				break;
			}
			Zigfrak.UpdateGUIMatrix();
			GUI.skin = mySkin;
			// The area is 90 high, and FlexibleSpace pushes the lines to its bottom, so the newest
			// line sits lowest.
			int num = 90;
			// Shadow pass: one pixel right of and below the text pass that follows, at x offset 0
			// and y 19.
			GUILayout.BeginArea(new Rect(Zigfrak.guiWidth * 0.5f - (float)lineWidth * 0.5f + 1, (float)20, (float)lineWidth, (float)num));
			GUILayout.FlexibleSpace();
			foreach (StatusMessage item in m)
			{
				GUI.color = Color.black;
				float num2 = AlphaForMessageTime(item.time) * 0.875f;
				float num3 = num2;
				Color color = GUI.color;
				float a = (color.a = num3);
				Color color2 = (GUI.color = color);
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				if (item.isAlert)
				{
					GUILayout.Label(Zigfrak.game.warningIcon, GUILayout.Width(12), GUILayout.Height(12));
				}
				GUILayout.Label(item.text, "Header", GUILayout.ExpandWidth(false));
				// The clickable item name appears only if the item still exists and still has the
				// recorded name; otherwise the stored name is shown as plain text.
				if ((bool)item.item && item.item.name == item.itemName)
				{
					GUI.color = item.item.ShadowColor();
					float num4 = num2 * 0.5f;
					Color color3 = GUI.color;
					float a2 = (color3.a = num4);
					Color color4 = (GUI.color = color3);
					GUILayout.Label(" [", "Header", GUILayout.ExpandWidth(false));
					float num5 = num2;
					Color color5 = GUI.color;
					float a3 = (color5.a = num5);
					Color color6 = (GUI.color = color5);
					if (GUILayout.Button(item.item.name, "Header", GUILayout.ExpandWidth(false)))
					{
						// Clicking an item name sets it as the item for the inventory to inspect.
						Inventory.inspectItem = item.item;
					}
					float num6 = num2 * 0.5f;
					Color color7 = GUI.color;
					float a4 = (color7.a = num6);
					Color color8 = (GUI.color = color7);
					GUILayout.Label("]", "Header", GUILayout.ExpandWidth(false));
				}
				else if (!string.IsNullOrEmpty(item.itemName))
				{
					GUILayout.Label(RuntimeServices.op_Addition(RuntimeServices.op_Addition(" [", item.itemName), "]"), "Header", GUILayout.ExpandWidth(false));
				}
				// Shows the total number of writes: repeated 2 displays "(x3)".
				if (item.repeated != 0)
				{
					GUI.color = Color.black;
					float num7 = num2;
					Color color9 = GUI.color;
					float a5 = (color9.a = num7);
					Color color10 = (GUI.color = color9);
					GUILayout.Label(RuntimeServices.op_Addition(RuntimeServices.op_Addition(" (x", item.repeated + 1), ")"), "Header", GUILayout.ExpandWidth(false));
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
			}
			GUILayout.EndArea();
			GUI.color = Color.white;
			float num8 = 1f;
			Color color11 = GUI.color;
			float a6 = (color11.a = num8);
			Color color12 = (GUI.color = color11);
			GUILayout.BeginArea(new Rect(Zigfrak.guiWidth * 0.5f - (float)lineWidth * 0.5f, (float)19, (float)lineWidth, (float)num));
			GUILayout.FlexibleSpace();
			{
				foreach (StatusMessage item2 in m)
				{
					// Over the first second after its timestamp, a message's colour blends from
					// white to its own colour.
					float t = Mathf.Clamp(Time.realtimeSinceStartup - item2.time, 0, 1f);
					GUI.color = Color.Lerp(Color.white, item2.color, t);
					float num9 = AlphaForMessageTime(item2.time) * 0.875f;
					float num10 = num9;
					Color color13 = GUI.color;
					float a7 = (color13.a = num10);
					Color color14 = (GUI.color = color13);
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					if (item2.isAlert)
					{
						// The current colour is saved and restored so the alert icon draws in
						// white, at the same alpha.
						Color color15 = GUI.color;
						GUI.color = Color.white;
						float num11 = num9;
						Color color16 = GUI.color;
						float a8 = (color16.a = num11);
						Color color17 = (GUI.color = color16);
						GUILayout.Label(Zigfrak.game.warningIcon, GUILayout.Width(12), GUILayout.Height(12));
						GUI.color = color15;
					}
					GUILayout.Label(item2.text, "Header", GUILayout.ExpandWidth(false));
					if ((bool)item2.item && item2.item.name == item2.itemName)
					{
						GUI.color = Color.Lerp(Color.white, item2.item.GUIColor(), t);
						float num12 = num9 * 0.5f;
						Color color18 = GUI.color;
						float a9 = (color18.a = num12);
						Color color19 = (GUI.color = color18);
						GUILayout.Label(" [", "Header", GUILayout.ExpandWidth(false));
						float num13 = num9;
						Color color20 = GUI.color;
						float a10 = (color20.a = num13);
						Color color21 = (GUI.color = color20);
						if (GUILayout.Button(item2.item.name, "Header", GUILayout.ExpandWidth(false)))
						{
							Inventory.inspectItem = item2.item;
						}
						float num14 = num9 * 0.5f;
						Color color22 = GUI.color;
						float a11 = (color22.a = num14);
						Color color23 = (GUI.color = color22);
						GUILayout.Label("]", "Header", GUILayout.ExpandWidth(false));
					}
					else if (!string.IsNullOrEmpty(item2.itemName))
					{
						GUILayout.Label(RuntimeServices.op_Addition(RuntimeServices.op_Addition(" [", item2.itemName), "]"), "Header", GUILayout.ExpandWidth(false));
					}
					if (item2.repeated != 0)
					{
						GUI.color = defaultColor;
						float num15 = num9;
						Color color24 = GUI.color;
						float a12 = (color24.a = num15);
						Color color25 = (GUI.color = color24);
						GUILayout.Label(RuntimeServices.op_Addition(RuntimeServices.op_Addition(" (x", item2.repeated + 1), ")"), "Header", GUILayout.ExpandWidth(false));
					}
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
					GUI.color = Color.white;
					float num16 = 1f;
					Color color26 = GUI.color;
					float a13 = (color26.a = num16);
					Color color27 = (GUI.color = color26);
				}
			}
			GUI.color = Color.white;
			GUILayout.EndArea();
			GUI.depth = -90;
			break;
		}
	}

	/// <summary>
	/// A null or destroyed item drops the message entirely.
	/// </summary>
	public static void Write(string text, Item item)
	{
		if (!item)
		{
			return;
		}
		Write(text, defaultColor, item);
	}

	public static void Write(string text)
	{
		Write(text, defaultColor, null);
	}

	public static void Write(string text, Color color, Item item)
	{
		if (messages == null)
		{
			messages = new List<StatusMessage>();
		}
		// Hidden items produce no message and leave lastMessage unchanged.
		if ((bool)item && item.hidden)
		{
			return;
		}
		bool flag = false;
		if ((bool)item)
		{
			// The repeat key includes the item name, so the same text with a different item starts
			// a new entry.
			string text2 = RuntimeServices.op_Addition(text, item.name);
			if (text2 == lastMessage)
			{
				flag = true;
			}
			lastMessage = text2;
		}
		else
		{
			if (text == lastMessage)
			{
				flag = true;
			}
			lastMessage = text;
		}
		// A repeat restamps the last entry, giving it a fresh ttl, and raises its counter. If
		// messages is empty, a new entry is added instead.
		if (flag && messages.Count != 0)
		{
			StatusMessage value = messages[messages.Count - 1];
			value.time = Time.realtimeSinceStartup;
			value.repeated = value.repeated + 1;
			messages[messages.Count - 1] = value;
		}
		else
		{
			StatusMessage item2 = new StatusMessage(text);
			item2.time = Time.realtimeSinceStartup;
			item2.color = color;
			if (isAlert)
			{
				isAlert = false;
				item2.isAlert = true;
				if ((UnityEngine.Object)Fader.current != (UnityEngine.Object)null)
				{
					Fader.current.FlashColor(Zigfrak.game.red);
				}
			}
			if ((bool)item)
			{
				item2.item = item;
				item2.itemName = item.name;
				// Debuff items always mark their entry as an alert.
				if (item.isDebuff)
				{
					item2.isAlert = true;
				}
			}
			messages.Add(item2);
		}
	}

	public static void Write(string text, Color color)
	{
		Write(text, color, null);
	}

	public static void WriteBuffered(string text, int quantity, Item item, Color color)
	{
		WriteBuffered(text, quantity, 0, item, color);
	}

	/// <summary>
	/// An entry already in buffer with the same text (and item name) takes the added quantities and
	/// the latest item; otherwise a new entry is appended.
	/// </summary>
	public static void WriteBuffered(string text, int quantity, int quantity2, Item item, Color color)
	{
		if (buffer == null)
		{
			buffer = new List<StatusMessage>();
		}
		bool flag = false;
		string text2 = null;
		if ((bool)item)
		{
			text2 = RuntimeServices.op_Addition(text, item.name);
		}
		for (int i = 0; i < buffer.Count; i++)
		{
			StatusMessage value = buffer[i];
			// Names join the comparison only when both the call and the buffered entry have an
			// item; otherwise only the texts are compared.
			if ((bool)item && !string.IsNullOrEmpty(value.itemName))
			{
				string text3 = RuntimeServices.op_Addition(value.text, value.itemName);
				flag = text3 == text2;
			}
			else
			{
				flag = value.text == text;
			}
			if (flag)
			{
				value.quantity = value.quantity + quantity;
				value.quantity2 = value.quantity2 + quantity2;
				value.item = item;
				buffer[i] = value;
				break;
			}
		}
		if (!flag)
		{
			StatusMessage item2 = new StatusMessage(text);
			item2.time = Time.realtimeSinceStartup;
			item2.color = color;
			item2.quantity = quantity;
			item2.quantity2 = quantity2;
			if ((bool)item)
			{
				item2.item = item;
				item2.itemName = item.name;
			}
			buffer.Add(item2);
		}
	}

	/// <summary>
	/// Example: two buffered writes of "Got {0}" with quantities 3 and 2 flush as "Got 5". Output
	/// goes through Write, so repeat merging still applies.
	/// </summary>
	public static void FlushBuffer()
	{
		foreach (StatusMessage item in buffer)
		{
			Write(string.Format(item.text, item.quantity, item.quantity2), item.color, item.item);
		}
		buffer.Clear();
	}
}
