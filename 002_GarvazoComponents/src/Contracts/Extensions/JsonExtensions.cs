using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvazo.Contracts.Extensions;

public static class JsonExtensions
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    /// <summary>
    /// Returns the JSON indented, with string values that themselves hold a JSON object or array
    /// expanded in place; text that is not JSON comes back unchanged.
    /// </summary>
    public static string ParseNestedJson(this string json)
    {
        try
        {
            return Expand(JsonNode.Parse(json))?.ToJsonString(Indented) ?? "null";
        }
        catch (JsonException)
        {
            return json;
        }
    }

    private static JsonNode? Expand(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                foreach (var key in obj.Select(member => member.Key).ToList())
                    Replace(obj[key], expanded => obj[key] = expanded);
                return obj;
            case JsonArray array:
                for (var i = 0; i < array.Count; i++)
                {
                    var index = i;
                    Replace(array[i], expanded => array[index] = expanded);
                }
                return array;
            case JsonValue value when value.TryGetValue<string>(out var text) && text.TrimStart() is ['{', ..] or ['[', ..]:
                try
                {
                    return Expand(JsonNode.Parse(text));
                }
                catch (JsonException)
                {
                    return value;
                }
            default:
                return node;
        }
    }

    private static void Replace(JsonNode? node, Action<JsonNode?> set)
    {
        var expanded = Expand(node);
        if (!ReferenceEquals(expanded, node))
            set(expanded);
    }
}
