/*
 * Serializes with System.Text.Json defaults; null gives the text null.
 */
using System.Text.Json;

namespace QuaviNia.XTime.Helper;

public static class JsonHelper
{
    public static string SerializeObject(object? value)
    {
        return JsonSerializer.Serialize(value);
    }
}
