// Stands in for UnityEngine.GUIElement and GUIText: a screen text component; its text is shown on the TextScreen.
namespace UnityEngine
{
	public class GUIElement : Behaviour { }

	public class GUIText : GUIElement
	{
		public string text { get; set; }
	}
}
