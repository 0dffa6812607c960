// Stand-in for UnityScript.Lang.UnityRuntimeServices (UnityScript runtime): what the `for (x in y)` lowering calls
// (GetEnumerator, and Update to write the loop variable back into the element) plus `typeof` on a value.
using System;
using System.Collections;

namespace UnityScript.Lang
{
	public static class UnityRuntimeServices
	{
		/// <summary>Enumerates obj: null as empty, an enumerator as itself, a list or array by index (so Update can write
		/// back), any other IEnumerable (a Hashtable gives DictionaryEntry items) by its own enumerator.</summary>
		public static IEnumerator GetEnumerator(object obj)
		{
			switch (obj)
			{
				case null: return System.Array.Empty<object>().GetEnumerator();
				case IEnumerator e: return e;
				case IList list: return new ListEnumerator(list);
				case IEnumerable en: return en.GetEnumerator();
			}
			throw new ArgumentException("Cannot iterate over a " + obj.GetType() + ".");
		}

		/// <summary>Stores newValue into the list element the enumerator is at (only for lists and arrays).</summary>
		public static void Update(IEnumerator e, object newValue) => (e as ListEnumerator)?.Update(newValue);

		public static Type GetTypeOf(object o) => o?.GetType();

		sealed class ListEnumerator : IEnumerator
		{
			readonly IList list;
			int index = -1;
			object current;

			public ListEnumerator(IList list) { this.list = list; }

			public object Current => current;

			public bool MoveNext()
			{
				if (++index >= list.Count) { index = list.Count; current = null; return false; }
				current = list[index];
				return true;
			}

			public void Reset() { index = -1; current = null; }

			/// <summary>Writes value at the current index, unless the loop body already replaced or removed that element.</summary>
			public void Update(object value)
			{
				if (list.IsReadOnly || index < 0 || index >= list.Count || !Equals(list[index], current) || Equals(value, current)) return;
				list[index] = current = value;
			}
		}
	}
}
