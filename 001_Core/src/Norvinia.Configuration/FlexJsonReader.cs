using System.Collections;
using System.Text.Json;

namespace Norvinia.Configuration
{
    /// <summary>
    /// Reads a JSON settings file into the forms FlexSettings walks: objects as Hashtable, arrays as ArrayList,
    /// numbers as double, true/false as bool (System.Text.Json does the parsing).
    /// </summary>
    public static class FlexJsonReader
    {
        public static object JsonDecode(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return Decode(document.RootElement);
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
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(Decode(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
