using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// Which way a copy sync is refused, or none.
/// </summary>
/// <remarks>
/// Order: COPY_FORMAT first, then NAMING_KEY_MISSING, then STALE_PIN_KEY: the naming key is checked
/// before the pin key.
/// </remarks>
public static class CopySyncRules
{
    /// <summary>
    /// The refusal to give a sync, or null to proceed.
    /// </summary>
    public static string? Refusal(int copyFormat, int copySchema, string? namingKeyId, string registerNamingKeyId, string? pinKeyId, string registerPinKeyId)
    {
        // Only format 1 is accepted; any schema from 1 upward passes here.
        if (copyFormat != 1 || copySchema < 1)
        {
            return "COPY_FORMAT";
        }
        if (!Same(namingKeyId, registerNamingKeyId))
        {
            return "NAMING_KEY_MISSING";
        }
        // Reached only once the naming key matches, so a client with both keys wrong is told
        // NAMING_KEY_MISSING.
        if (!Same(pinKeyId, registerPinKeyId))
        {
            return "STALE_PIN_KEY";
        }
        return null;
    }

    /// <summary>
    /// True when a sync replaces the copy whole: no committed generation, an empty manifest, or more
    /// pending wraps than eight.
    /// </summary>
    public static bool ReplaceWhole(int committedGeneration, int manifestEntries, int pendingWraps) =>
        committedGeneration <= 0 || manifestEntries <= 0 || pendingWraps > 8;

    /// <summary>
    /// What a client proves about its own acknowledgment: the device's current pin key id against the
    /// server's, then the manifest hash the ack names against the one computed.
    /// </summary>
    public static string? AckRefusal(string? pinKeyId, string registerPinKeyId, string? manifestHash, string computedManifestHash)
    {
        if (!Same(pinKeyId, registerPinKeyId))
        {
            return "STALE_PIN_KEY";
        }
        if (!Same(manifestHash, computedManifestHash))
        {
            return "MANIFEST_MISMATCH";
        }
        return null;
    }

    /// <summary>
    /// Null or empty on either side is never a match, so two missing keys do not agree with each
    /// other.
    /// </summary>
    private static bool Same(string? sent, string held) =>
        !string.IsNullOrEmpty(sent) && !string.IsNullOrEmpty(held) && string.Equals(sent, held, StringComparison.Ordinal);
}

/// <summary>
/// A UTC instant on the wire: a string that says its zone, read as UTC, and written only from a
/// UTC-kind value.
/// </summary>
/// <remarks>
/// The zone is required, not supposed, because an instant without one asserts the reader's zone is
/// the writer's.
/// </remarks>
public sealed class CopyUtcConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException("A UTC time is written as a string.");
        }
        // Checked before parsing because TryGetDateTimeOffset would also accept a time with no
        // zone.
        if (!HasZone(reader.GetString()))
        {
            throw new JsonException("A UTC time must say its zone: Z, or an offset such as +13:00. A time with none is refused.");
        }
        if (!reader.TryGetDateTimeOffset(out var instant))
        {
            throw new JsonException("A UTC time is an ISO 8601 date and time.");
        }
        // "2024-01-01T13:00+13:00" is read as midnight UTC.
        return instant.UtcDateTime;
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);
        if (value.Kind != DateTimeKind.Utc)
        {
            throw new JsonException("A UTC time must be of UTC kind before it is written (DateTime.SpecifyKind for one read from a database).");
        }
        // Utf8JsonWriter writes a UTC-kind value with a trailing Z, so what this writes is what
        // Read accepts.
        writer.WriteStringValue(value);
    }

    /// <summary>True when a text has a time and ends in Z or a numeric offset.</summary>
    public static bool HasZone(string? text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('T') < 0)
        {
            return false;
        }
        if (text[^1] == 'Z')
        {
            return true;
        }
        // Only ±hh:mm is accepted; "+1300" and "+13" are refused.
        return text.Length > 6
            && text[^6] is '+' or '-'
            && char.IsAsciiDigit(text[^5]) && char.IsAsciiDigit(text[^4]) && text[^3] == ':'
            && char.IsAsciiDigit(text[^2]) && char.IsAsciiDigit(text[^1]);
    }
}
