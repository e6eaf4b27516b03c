using System.Text.Json;

namespace GALREVAN.Dictionary.Entities;

// Reads and writes a list kept as JSON text in one column.
internal static class JsonListView
{
    public static List<T> Read<T>(string json)
    {
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<T>>(json);
    }

    public static string Write<T>(List<T> list)
    {
        return list == null ? null : JsonSerializer.Serialize(list);
    }
}
