// Stand-in for UnityScript.Lang.Array (UnityScript runtime): the growable, untyped JavaScript-style Array.
using System;
using System.Collections;
using Boo.Lang.Runtime;

namespace UnityScript.Lang
{
	public class Array : CollectionBase
	{
		public object this[int index] { get => InnerList[index]; set => InnerList[index] = value; }

		/// <summary>Appends value; returns its index.</summary>
		public int Add(object value) => InnerList.Add(value);

		/// <summary>Copies the elements into a new built-in array of the given element type, coercing each.</summary>
		public System.Array ToBuiltin(Type type)
		{
			var result = System.Array.CreateInstance(type, Count);
			for (int i = 0; i < Count; i++) result.SetValue(RuntimeServices.Coerce(InnerList[i], type), i);
			return result;
		}

		/// <summary>Wraps the elements of a built-in array (copied).</summary>
		public static implicit operator Array(System.Array a)
		{
			if (a == null) return null;
			var result = new Array();
			result.InnerList.AddRange(a);
			return result;
		}
	}
}
