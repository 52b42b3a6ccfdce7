// Stand-in for the SimpleJSON library, handing on to System.Text.Json. A missing key or index reads
// as null.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string json) => new JSONNode(JsonDocument.Parse(json).RootElement);
	}

	public class JSONNode
	{
		protected readonly JsonElement element;
		internal JSONNode(JsonElement element) { this.element = element; }

		public JSONNode this[string key] => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement e) ? new JSONNode(e) : null;
		public JSONNode this[int index] => element.ValueKind == JsonValueKind.Array && index >= 0 && index < element.GetArrayLength() ? new JSONNode(element[index]) : null;

		/// <summary>A string's text, a number's or a literal's digits, and empty for an object or an array.</summary>
		public string Value => element.ValueKind switch
		{
			JsonValueKind.String => element.GetString(),
			JsonValueKind.Object or JsonValueKind.Array or JsonValueKind.Null => "",
			_ => element.GetRawText()
		};

		public int Count => element.ValueKind switch
		{
			JsonValueKind.Array => element.GetArrayLength(),
			JsonValueKind.Object => element.EnumerateObject().Count(),
			_ => 0
		};

		public IEnumerable<JSONNode> Children => element.ValueKind switch
		{
			JsonValueKind.Array => element.EnumerateArray().Select(e => new JSONNode(e)),
			JsonValueKind.Object => element.EnumerateObject().Select(p => new JSONNode(p.Value)),
			_ => Enumerable.Empty<JSONNode>()
		};

		public JSONArray AsArray => element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : null;
	}

	public class JSONArray : JSONNode
	{
		internal JSONArray(JsonElement element) : base(element) { }
	}
}
