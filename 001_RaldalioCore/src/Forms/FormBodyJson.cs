/*
 * Writes a form definition body to JSON and reads it back, with camel-case names, enums as
 * camel-case strings and null properties left out when writing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raldalio.Core.Forms;

public static class FormBodyJson
{
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
    };

    public static string Write(FormDefinitionBody body) => JsonSerializer.Serialize(body, Options);
    /// <summary>
    /// Blank text or the JSON literal null gives an empty body rather than null; malformed JSON
    /// still throws.
    /// </summary>
    public static FormDefinitionBody Read(string json) => string.IsNullOrWhiteSpace(json) ? new() : JsonSerializer.Deserialize<FormDefinitionBody>(json, Options) ?? new();
}
