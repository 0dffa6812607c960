// Stand-in for Boomlagoon.JSON (the Boomlagoon JSON library): JSONObject / JSONArray / JSONValue built up in code,
// whose ToString() writes them out as JSON text (through System.Text.Json).
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Boomlagoon.JSON
{
	/// <summary>One JSON value: a string, an object or an array.</summary>
	public class JSONValue
	{
		readonly object value;

		JSONValue(object value) { this.value = value; }

		public static implicit operator JSONValue(string str) => new JSONValue(str);
		public static implicit operator JSONValue(JSONObject obj) => new JSONValue(obj);
		public static implicit operator JSONValue(JSONArray array) => new JSONValue(array);

		internal JsonNode ToNode() => value switch { JSONObject o => o.ToNode(), JSONArray a => a.ToNode(), string s => StringNode(s), _ => null };

		/// <summary>A string is written as given, between quotes, so text the caller escaped is read back once.</summary>
		static JsonNode StringNode(string s)
		{
			try { return JsonNode.Parse("\"" + s + "\""); }
			catch (JsonException) { return JsonValue.Create(s); }
		}

		public override string ToString() => ToNode()?.ToJsonString(Options) ?? "null";

		/// <summary>Escapes only what JSON requires.</summary>
		internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	}

	/// <summary>A JSON object: named values in the order they were added (adding a name again replaces its value).</summary>
	public class JSONObject
	{
		readonly OrderedDictionary<string, JSONValue> values = new OrderedDictionary<string, JSONValue>();

		public JSONObject() { }

		/// <summary>A copy holding the same entries as other.</summary>
		public JSONObject(JSONObject other) { foreach (var pair in other.values) values[pair.Key] = pair.Value; }

		public void Add(string key, JSONValue value) { values[key] = value; }

		internal JsonNode ToNode()
		{
			var node = new JsonObject();
			foreach (var pair in values) node[pair.Key] = pair.Value?.ToNode();
			return node;
		}

		public override string ToString() => ToNode().ToJsonString(JSONValue.Options);
	}

	/// <summary>A JSON array of values.</summary>
	public class JSONArray
	{
		readonly List<JSONValue> values = new List<JSONValue>();

		public void Add(JSONValue value) { values.Add(value); }

		internal JsonNode ToNode() => new JsonArray(values.Select(v => v?.ToNode()).ToArray());

		public override string ToString() => ToNode().ToJsonString(JSONValue.Options);
	}
}
