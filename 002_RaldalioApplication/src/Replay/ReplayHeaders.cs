using System.Text.Json;
using Raldalio.Application.Interfaces;

namespace Raldalio.Application.Replay;

/// <summary>
/// Which request headers a change carries and how they are read.
/// </summary>
public static class ReplayHeaders
{
    /// <summary>
    /// Identifies an attempt, so that a change sent more than once can be recognised as the same attempt.
    /// </summary>
    public const string IdempotencyKey = "Idempotency-Key";

    /// <summary>
    /// The plan's content token as last seen by the calling device or user.
    /// </summary>
    public const string Base = "X-Raldalio-Base";

    /// <summary>
    /// The plan's token as last sent to the calling device.
    /// </summary>
    public const string Sent = "X-Raldalio-Sent";

    /// <summary>
    /// The <see cref="ReplayStamp"/> of a replayed change, as JSON: the item, the version that wrote it and that
    /// writer's schema.
    /// </summary>
    public const string Replay = "X-Raldalio-Replay";

    /// <summary>
    /// The time the device held the change. The format is one UTC instant with its offset, such as
    /// 2026-10-04T15:04:00Z, optionally followed by <c>; seen=</c> and a second instant in the same form.
    /// </summary>
    public const string DeviceTime = "X-Raldalio-Device-Time";

    /// <summary>
    /// The version the client runs, such as <c>0.34.0</c>. A missing or malformed one is read as no client version.
    /// </summary>
    public const string ClientVersion = "X-Client-Version";

    /// <summary>What the client is. Optional.</summary>
    public const string ClientApp = "X-Client-App";

    /// <summary>
    /// The id of the phone a held change was kept on.
    /// </summary>
    public const string KeptOn = "X-Raldalio-Kept-On";

    /// <summary>On a verify answer: the server lost track of the session.</summary>
    public const string Drift = "X-Raldalio-Drift";

    /// <summary>On a verify answer: the server dropped its receipts.</summary>
    public const string Dropped = "X-Raldalio-Dropped";

    /// <summary>On a verify answer: the server answered from a snapshot.</summary>
    public const string Snapshot = "X-Raldalio-Snapshot";

    /// <summary>The first value of a response header, trimmed; null when it is absent or blank.</summary>
    public static string? Header(System.Net.Http.Headers.HttpResponseHeaders headers, string name) =>
        headers.TryGetValues(name, out var values) && values.FirstOrDefault()?.Trim() is { Length: > 0 } value ? value : null;

    /// <summary>How long an attempt's key may be.</summary>
    public const int MaxKeyLength = 36;

    /// <summary>How long a content token or a sent token is allowed to be.</summary>
    public const int MaxTokenLength = 100;

    /// <summary>
    /// The headers of one change as read; every value is absent where its header was absent or
    /// blank.
    /// </summary>
    public sealed record Read(
        string? RequestKey,
        string? BaseToken,
        string? SentToken,
        ReplayStamp? Replay,
        DateTime? DeviceTimeUtc,
        DateTime? DeviceSeenUtc,
        string? ClientVersion,
        string? ClientApp = null,
        Guid? KeptOn = null)
    {
        /// <summary>
        /// The value returned alongside an error, so a caller never sees partly read headers.
        /// </summary>
        public static readonly Read None = new(null, null, null, null, null, null, null);
    }

    /// <summary>
    /// Reads the headers of a change through the given header lookup, or reports the first one that is
    /// malformed: a key too long or with other characters, an unreadable token, a replay stamp that does not
    /// name the item, the version that wrote it and its schema, an unreadable device time or phone id.
    ///
    /// A malformed header is refused with the error rather than read as absent. A client version or client app
    /// that cannot be read is treated as absent.
    /// </summary>
    public static (Read Headers, string? Error) ReadFrom(Func<string, string?> header)
    {
        // Each header is read in a fixed order and the first malformed one ends the read, so the
        // error always names the earliest bad header in this order.
        var requestKey = Trimmed(header(IdempotencyKey));
        if (requestKey is not null && !IsKey(requestKey))
            return Fail($"The {IdempotencyKey} header must be up to {MaxKeyLength} letters, digits or dashes.");

        var baseToken = Trimmed(header(Base));
        if (baseToken is not null && !IsToken(baseToken))
            return Fail($"The {Base} header must be up to {MaxTokenLength} visible characters.");

        var sentToken = Trimmed(header(Sent));
        if (sentToken is not null && !IsToken(sentToken))
            return Fail($"The {Sent} header must be up to {MaxTokenLength} visible characters.");

        ReplayStamp? replay = null;
        var replayHeader = Trimmed(header(Replay));
        if (replayHeader is not null)
        {
            // A replay header that is present but unreadable is refused rather than ignored, so a
            // replay is never mistaken for a fresh change.
            replay = Stamp(replayHeader);
            if (replay is null)
                return Fail("The X-Raldalio-Replay header must name the item, the version that wrote it and its schema.");
        }

        DateTime? deviceTime = null;
        DateTime? kept = null;
        var deviceTimeHeader = Trimmed(header(DeviceTime));
        if (deviceTimeHeader is not null
            && !TryDeviceTime(deviceTimeHeader, out deviceTime, out kept))
        {
            return Fail("The X-Raldalio-Device-Time header must be a time with its offset, such as 2026-10-04T03:05:00Z.");
        }

        Guid? keptOn = null;
        var keptOnHeader = Trimmed(header(KeptOn));
        if (keptOnHeader is not null)
        {
            // Only the hyphenated form is accepted, and the all-zero id counts as no phone.
            if (!Guid.TryParseExact(keptOnHeader, "D", out var parsed)
                || parsed == Guid.Empty)
            {
                return Fail($"The {KeptOn} header must be the id of the phone the change was kept on.");
            }

            keptOn = parsed;
        }

        var clientVersionHeader = Trimmed(header(ClientVersion));
        // The raw header text is kept, not a normalised form, but only when it parses as a
        // version.
        var clientVersion = clientVersionHeader is not null && Core.Replay.ClientVersions.Parse(clientVersionHeader) is not null
            ? clientVersionHeader
            : null;

        var clientApp = Core.Replay.ClientApps.Read(header(ClientApp));

        return (new Read(requestKey, baseToken, sentToken, replay, deviceTime, kept, clientVersion, clientApp, keptOn), null);
    }

    private static (Read, string?) Fail(string error) => (Read.None, error);

    /// <summary>
    /// Blank and whitespace-only headers count as absent, and surrounding spaces are never part of
    /// a value.
    /// </summary>
    private static string? Trimmed(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// The error text for the idempotency key names only dashes, but dots, colons and underscores
    /// are accepted here as well.
    /// </summary>
    public static bool IsKey(string? key) =>
        key is not null
        && key.Length is > 0 and <= MaxKeyLength
        && key.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or ':' or '_');

    /// <summary>
    /// Characters from 33 to 126 only: spaces, control characters and anything outside ASCII make
    /// the token unreadable.
    /// </summary>
    private static bool IsToken(string token) =>
        // Visible ASCII, nothing else.
        token.Length <= MaxTokenLength && token.All(c => c > ' ' && c < 127);

    /// <summary>
    /// Reads a <see cref="ReplayStamp"/> out of its header value: the item, the version that wrote it, and that
    /// writer's schema. A value that is not a JSON object, or lacks any of the three, is not read.
    /// </summary>
    private static ReplayStamp? Stamp(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return null;

            string? itemId = null;
            string? writer = null;
            int? schema = null;
            // Unknown members and members of the wrong JSON kind are skipped; a repeated name
            // leaves the last matching value.
            foreach (var member in document.RootElement.EnumerateObject())
            {
                if (member.NameEquals("itemId") && member.Value.ValueKind == JsonValueKind.String)
                {
                    itemId = member.Value.GetString();
                }
                else if (member.NameEquals("writerVersion") && member.Value.ValueKind == JsonValueKind.String)
                {
                    writer = member.Value.GetString();
                }
                else if (member.NameEquals("schemaVersion") && member.Value.ValueKind == JsonValueKind.Number)
                {
                    // A schema that is fractional or out of the Int32 range stays unset, so the
                    // stamp is refused.
                    if (member.Value.TryGetInt32(out var number))
                        schema = number;
                }
            }

            // The writer is trimmed only after it parses, so a version with surrounding spaces is
            // still accepted.
            return IsKey(itemId) && Core.Replay.ClientVersions.Parse(writer) is not null && schema is { } value && value > 0
                ? new ReplayStamp(itemId!, writer!.Trim(), value)
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Reads a device time: one instant, optionally followed by a second one marked by its label: <c>&lt;utc&gt;; seen=&lt;utc&gt;</c>.</summary>
    private static bool TryDeviceTime(string text, out DateTime? written, out DateTime? seen)
    {
        written = null;
        seen = null;

        var parts = text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // At most one seen part: a third part, or a first part that is not an instant, fails the
        // whole header.
        if (parts.Length is 0 or > 2 || !TryInstant(parts[0], out var when))
            return false;

        written = when;
        if (parts.Length is 2)
        {
            // The label is matched case-insensitively, so "SEEN=" reads the same as "seen=".
            if (!parts[1].StartsWith("seen=", StringComparison.OrdinalIgnoreCase)
                || !TryInstant(parts[1]["seen=".Length..], out var last))
            {
                return false;
            }

            seen = last;
        }

        return true;
    }

    /// <summary>
    /// Reads one instant as UTC. An offset is required, either <c>Z</c> or <c>±hh:mm</c>: a time without one
    /// names no instant.
    /// </summary>
    private static bool TryInstant(string text, out DateTime utc)
    {
        utc = default;
        var value = text.Trim();
        // Checks the shape of the offset before parsing, because DateTimeOffset parsing would read
        // a time without one as local time.
        if (!value.EndsWith('Z') && !value.EndsWith('z')
            && (value.Length <= 6 || value[^6] is not ('+' or '-') || value[^3] is not ':'))
        {
            return false;
        }

        if (!DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var when))
        {
            return false;
        }

        // Converted to UTC, so 2026-10-04T17:04:00+02:00 reads as 15:04 UTC.
        utc = when.UtcDateTime;
        return true;
    }
}
