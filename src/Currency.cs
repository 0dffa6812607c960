/*
 * Randomizes the stack size of the Item on the same GameObject on Awake and on each ResetStates.
 */
using System;
using UnityEngine;
[Serializable]
public class Currency : MonoBehaviour
{
	private Item item;
	public int baseAmount;
	public int multiplier;
	public Currency()
	{
		baseAmount = 1000;
		multiplier = 8;
	}
	public virtual void Awake()
	{
		ResetStates();
	}
	public virtual void ResetStates()
	{
		if (!item)
		{
			item = (Item)GetComponent(typeof(Item));
		}
		if (!item)
		{
			return;
		}
		// With baseAmount 1000 and multiplier 8: lower is 250, so stackIndex falls between 250 and
		// 2250.
		int lower = (int)Mathf.Clamp(baseAmount * 0.25f, 1, baseAmount);
		item.stackIndex = (int)(lower + lower * UnityEngine.Random.value * multiplier);
	}
	public virtual void Main()
	{
	}
}
