// Stand-in for UnityEngine.WWW without a network: a file:// address is read; any other address
// finishes at once with the error a failed host lookup gives.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW
	{
		string textField = "", errorField;

		public WWW(string url)
		{
			Uri uri;
			bool parsed = Uri.TryCreate(url, UriKind.Absolute, out uri);
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) && parsed)
			{
				try { textField = File.ReadAllText(uri.LocalPath); }
				catch (Exception e) { errorField = e.Message; }
			}
			else errorField = "Could not resolve host: " + (parsed && uri.Host != "" ? uri.Host : url);
		}

		public bool isDone { get { return true; } }
		public string error { get { return errorField; } }
		public string text { get { return textField; } }

		/// <summary>Percent-encoding, with spaces as '+'.</summary>
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}
