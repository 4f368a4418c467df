// MiniJSON replacement: the same two calls, with the JSON work handed to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    /// <summary>
    /// Parses and writes JSON through System.Text.Json; unlike MiniJSON, which escapes every
    /// character outside printable ASCII, Serialize leaves non-ASCII text unescaped.
    /// </summary>
    public static class Json
    {
        /// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long and other numbers double.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { using (JsonDocument d = JsonDocument.Parse(json)) return Convert(d.RootElement); }
            catch (JsonException) { return null; }
        }
        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
        public static string Serialize(object obj) => JsonSerializer.Serialize(obj, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}
