using System.Text;

/// <summary>
/// The string escaping ItemExport uses for the values it writes into JSON.
/// </summary>
public partial class ItemExporter
{
	/// <summary>Escapes quotes, backslashes and control characters for a JSON string.</summary>
	public virtual string Escape(string s)
	{
		if (s == null) return string.Empty;
		var sb = new StringBuilder();
		foreach (char c in s)
		{
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c == '\n') sb.Append("\\n");
			else if (c == '\r') sb.Append("\\r");
			else if (c == '\t') sb.Append("\\t");
			else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
			else sb.Append(c);
		}
		return sb.ToString();
	}
}
