// Stands in for SimpleJSON. The parsing is done by System.Text.Json; these classes only give the game the
// lookups it uses: a missing key or a non-object gives an empty node (Value "", AsInt 0, AsArray null), Value is
// the text of a string or the literal of a number, and AsInt reads Value as a whole number.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        // Throws on text that is not JSON.
        public static JSONNode Parse(string aJSON)
        {
            using (var document = JsonDocument.Parse(aJSON))
            {
                return JSONNode.From(document.RootElement.Clone());
            }
        }
    }

    public class JSONNode
    {
        internal readonly JsonElement element;

        internal JSONNode(JsonElement element)
        {
            this.element = element;
        }

        internal static JSONNode From(JsonElement element)
        {
            return element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : new JSONNode(element);
        }

        public JSONNode this[string aKey]
        {
            get
            {
                JsonElement value;
                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out value)) return From(value);
                return new JSONNode(default(JsonElement));
            }
        }

        public string Value
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Number: return element.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return "";
                }
            }
        }

        public int AsInt
        {
            get
            {
                int whole;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)) return whole;
                double number;
                if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return (int)number;
                return 0;
            }
        }

        public JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator string(JSONNode d)
        {
            return ReferenceEquals(d, null) ? null : d.Value;
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement element) : base(element) { }

        public IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (var item in element.EnumerateArray()) yield return From(item);
            }
        }
    }
}
