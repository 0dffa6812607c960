// Stand-in for PropertyListSerializer (the Unify Community wiki plist reader): reads an XML property list's root dict
// into a Hashtable (dict -> Hashtable, array -> ArrayList, string, integer -> int, real -> float, true/false -> bool,
// date -> DateTime) and parses vector text such as "{x, y, z}".
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

public class PropertyListSerializer
{
	/// <summary>Adds the entries of the plist's root dict to dict; false if the text is not a plist with a root dict.</summary>
	public static bool LoadPlistFromText(string text, Hashtable dict)
	{
		XElement root;
		try { root = XDocument.Parse(text.TrimStart('\uFEFF')).Root; }
		catch (XmlException) { return false; }
		var top = root.Name.LocalName == "plist" ? root.Elements().FirstOrDefault() : null;
		if (top == null || top.Name.LocalName != "dict") return false;
		ReadDict(top, dict);
		return true;
	}

	static void ReadDict(XElement e, Hashtable dict)
	{
		string key = null;
		foreach (var child in e.Elements())
			if (child.Name.LocalName == "key") key = child.Value;
			else if (key != null) { dict[key] = ReadValue(child); key = null; }
	}

	static object ReadValue(XElement e)
	{
		switch (e.Name.LocalName)
		{
			case "dict": var h = new Hashtable(); ReadDict(e, h); return h;
			case "array": return new ArrayList(e.Elements().Select(ReadValue).ToList());
			case "integer": return int.Parse(e.Value.Trim(), CultureInfo.InvariantCulture);
			case "real": return float.Parse(e.Value.Trim(), CultureInfo.InvariantCulture);
			case "true": return true;
			case "false": return false;
			case "date": return DateTime.Parse(e.Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
			default: return e.Value;
		}
	}

	/// <summary>Parses "{x, y, z}" or "(x, y, z)" (brackets optional); missing or unreadable parts are 0.</summary>
	public static Vector3 Vector3FromString(string positionText)
	{
		var parts = positionText.Trim().Trim('{', '}', '(', ')', '[', ']').Split(',');
		float Part(int i) => i < parts.Length && float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
		return new Vector3(Part(0), Part(1), Part(2));
	}
}
