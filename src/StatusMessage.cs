/*
 * Holds one console line as a value type, so changing a copy means writing it back into its list.
 * The constructor starts it white, non-alert, with an empty itemName for the IsNullOrEmpty checks.
 */
using System;
using UnityEngine;

[Serializable]
public struct StatusMessage
{
	public float time;

	public string text;

	public Color color;

	public Item item;

	public string itemName;

	public bool isAlert;

	public int quantity;

	public int quantity2;

	public int repeated;

	public StatusMessage(string message) : this()
	{
		text = message;
		color = Color.white;
		itemName = string.Empty;
		isAlert = false;
	}
}
