// Stand-in for UnityScript.Lang.Extensions (UnityScript runtime): the `length` property UnityScript gives built-in arrays.
namespace UnityScript.Lang
{
	public static class Extensions
	{
		public static int get_length(System.Array a) => a.Length;
	}
}
