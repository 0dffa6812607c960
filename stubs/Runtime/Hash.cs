// Stand-in for Boo.Lang.Hash (Boo runtime): the hashtable type UnityScript's `{}` literals and `new Hash()` create.
using System.Collections;

namespace Boo.Lang
{
	/// <summary>A Hashtable under the name the converted UnityScript code uses.</summary>
	public class Hash : Hashtable { }
}
