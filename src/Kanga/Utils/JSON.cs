using System.Collections;
using System.Linq;
using System.Text.Json;

namespace Kanga.Utils
{
    /// <summary>
    /// JSON text to and from plain objects: objects decode to Hashtable, arrays to ArrayList, whole
    /// numbers to int, other numbers to double, true/false to bool. Text that is not JSON decodes
    /// to null.
    /// </summary>
    public static class JSON
    {
        public static string JsonEncode(object json)
        {
            return JsonSerializer.Serialize(json);
        }

        public static object JsonDecode(string json)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return Decode(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Decode(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        table[property.Name] = Decode(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    return new ArrayList(element.EnumerateArray().Select(Decode).ToList());
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt32(out int whole) ? whole : (object)element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
