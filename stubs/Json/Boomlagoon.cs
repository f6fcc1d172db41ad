// Stands in for Boomlagoon.JSON. The parsing is done by System.Text.Json; these classes only give the game the
// lookups it uses, with the library's rules: GetString gives the text of a string value, null for any other
// value and "" for a missing key; GetNumber gives a number value, 0 for any other value and NaN for a missing
// key; GetArray gives null unless the value is an array; Parse gives null unless the text is a JSON object.
using System.Text.Json;

namespace Boomlagoon.JSON
{
    public class JSONObject
    {
        private readonly JsonElement element;

        internal JSONObject(JsonElement element)
        {
            this.element = element;
        }

        public static JSONObject Parse(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return null;
            try
            {
                using (var document = JsonDocument.Parse(jsonString))
                {
                    var root = document.RootElement;
                    return root.ValueKind == JsonValueKind.Object ? new JSONObject(root.Clone()) : null;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public string GetString(string key)
        {
            JsonElement value;
            if (!element.TryGetProperty(key, out value)) return "";
            return value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        public double GetNumber(string key)
        {
            JsonElement value;
            if (!element.TryGetProperty(key, out value)) return double.NaN;
            return value.ValueKind == JsonValueKind.Number ? value.GetDouble() : 0;
        }

        public JSONArray GetArray(string key)
        {
            JsonElement value;
            if (!element.TryGetProperty(key, out value) || value.ValueKind != JsonValueKind.Array) return null;
            return new JSONArray(value);
        }
    }

    public class JSONArray
    {
        private readonly JsonElement element;

        internal JSONArray(JsonElement element)
        {
            this.element = element;
        }

        public int Length { get { return element.GetArrayLength(); } }

        public JSONValue this[int index] { get { return new JSONValue(element[index]); } }
    }

    public class JSONValue
    {
        private readonly JsonElement element;

        internal JSONValue(JsonElement element)
        {
            this.element = element;
        }

        // The value as an object, or null when it is not one.
        public JSONObject Obj { get { return element.ValueKind == JsonValueKind.Object ? new JSONObject(element) : null; } }
    }
}
