using System.Globalization;

namespace Raldalio.Application.Replay;

/// <summary>
/// Produces the header values that <see cref="ReplayHeaders"/> reads.
/// </summary>
public static class ReplayHeaderWriter
{
    /// <summary>
    /// The literal Z is only correct because Format refuses any DateTime that is not UTC.
    /// </summary>
    private const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

    /// <summary>
    /// The replay stamp: what was written, the version that wrote it, and the schema it was written in.
    /// </summary>
    public static string Replay(string itemId, string writerVersion, int schemaVersion)
    {
        if (!ReplayHeaders.IsKey(itemId))
        {
            throw new ArgumentException(
                $"An item id is up to {ReplayHeaders.MaxKeyLength} letters, digits, dashes, dots, colons or underscores.",
                nameof(itemId));
        }

        // ASCII characters and nothing else: a version is refused before it is written, rather than by
        // the back end.
        if (string.IsNullOrEmpty(writerVersion)
            || writerVersion != writerVersion.Trim()
            || Core.Replay.ClientVersions.Parse(writerVersion) is null
            || !writerVersion.All(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '+' or '-' or '_'))
        {
            throw new ArgumentException(
                "A writer version is a version such as 0.43.5, in ASCII letters, digits, dots, plus, underscore and hyphen.",
                nameof(writerVersion));
        }

        if (schemaVersion < 1)
            throw new ArgumentOutOfRangeException(nameof(schemaVersion), "Schema versions start at 1.");

        // No escaping needed: both values were checked above to hold only characters JSON leaves as they are.
        return string.Create(CultureInfo.InvariantCulture,
            $$"""{"itemId":"{{itemId}}","writerVersion":"{{writerVersion}}","schemaVersion":{{schemaVersion}}}""");
    }

    /// <summary>The replay stamp for an item identified by a GUID.</summary>
    public static string Replay(Guid itemId, string writerVersion, int schemaVersion) =>
        Replay(itemId.ToString("D"), writerVersion, schemaVersion);

    /// <summary>The id of the phone a held change was kept on.</summary>
    public static string KeptOn(Guid phoneId)
    {
        if (phoneId == Guid.Empty)
        {
            throw new ArgumentException("A held item is kept on a phone with an id.", nameof(phoneId));
        }

        // The hyphenated form, the only form the reader accepts.
        return phoneId.ToString("D");
    }

    /// <summary>
    /// <inheritdoc cref="ReplayHeaders.DeviceTime"/>
    ///
    /// <paramref name="seenUtc"/> is added as the <c>seen=</c> part when given. Both times must be UTC.
    /// </summary>
    public static string DeviceTime(DateTime writtenUtc, DateTime? seenUtc = null)
    {
        var written = Format(writtenUtc, nameof(writtenUtc));
        // Without a seen time the value is the written instant alone, which the reader takes as
        // one part.
        return seenUtc is { } seen
            ? $"{written}; seen={Format(seen, nameof(seenUtc))}"
            : written;
    }

    private static string Format(DateTime utc, string name)
    {
        if (utc.Kind != DateTimeKind.Utc)
            throw new ArgumentException("A device time is UTC.", name);

        // Whole seconds: any fraction is dropped.
        return utc.ToString(TimeFormat, CultureInfo.InvariantCulture);
    }
}
