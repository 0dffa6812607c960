/*
 * Wraps Item.Compare as a non-generic IComparer for sorting item collections.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using System.Collections;

[System.Serializable]
public class CompareItemType : IComparer
{
	public CompareItemType()
	{
	}

	public virtual int Compare(object a, object b)
	{
		return Item.Compare(a, b);
	}

}
