/*
 * JSON converters for keyed names, one for a single name and one for a list of them. Both read and
 * write only text that CopyPaths.IsName accepts, which is exactly 32 lower-case hex characters,
 * and anything else throws JsonException. The list converter handles each element through the
 * single converter's ReadName and WriteName, so the two share one rule.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raldalio.Core.Offline.Copy;

public sealed class CopyNameConverter : JsonConverter<string>
{
    private const string NotAName = "A pick or a recent open is a person's keyed name: 32 lower-case hex (CopyPaths.PersonName), never an id.";

    /// <summary>
    /// With this set, a JSON null reaches Read instead of becoming a null string, and Read then
    /// throws because null is not a String token.
    /// </summary>
    public override bool HandleNull => true;

    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => ReadName(ref reader);

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);
        WriteName(writer, value);
    }

    /// <summary>
    /// The reader must already sit on the value token. An upper-case or 31-character string throws,
    /// so does a number or a null.
    /// </summary>
    internal static string ReadName(ref Utf8JsonReader reader)
    {
        if (reader.TokenType == JsonTokenType.String
            && reader.GetString() is { } name
            && CopyPaths.IsName(name))
        {
            return name;
        }
        throw new JsonException(NotAName);
    }

    internal static void WriteName(Utf8JsonWriter writer, string name)
    {
        if (!CopyPaths.IsName(name))
        {
            throw new JsonException(NotAName);
        }
        writer.WriteStringValue(name);
    }
}

public sealed class CopyNameListConverter : JsonConverter<IReadOnlyList<string>>
{
    private const string NotAList = "A list of keyed names is a JSON array of them, [] when there are none.";

    public override bool HandleNull => true;

    public override IReadOnlyList<string> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartArray)
        {
            throw new JsonException(NotAList);
        }
        var names = new List<string>();
        // The first Read moves past StartArray. An element that is not a string, such as a nested
        // array, throws in ReadName.
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            names.Add(CopyNameConverter.ReadName(ref reader));
        }
        // Input that ends before the closing bracket leaves the last token as a string, so it
        // throws here.
        if (reader.TokenType != JsonTokenType.EndArray)
        {
            throw new JsonException(NotAList);
        }
        return names;
    }

    public override void Write(Utf8JsonWriter writer, IReadOnlyList<string> value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);
        // A null list throws instead of being written as JSON null, and an empty list is written
        // as [].
        if (value is null)
        {
            throw new JsonException(NotAList);
        }
        writer.WriteStartArray();
        foreach (var name in value)
        {
            CopyNameConverter.WriteName(writer, name);
        }
        writer.WriteEndArray();
    }
}
