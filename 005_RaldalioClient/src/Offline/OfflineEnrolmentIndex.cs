using System.Text.Json.Serialization;
using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline;

/// <summary>One account's two identifiers, as the index of enrolments keeps them.</summary>
public sealed record OfflineIndexEntry(
    [property: JsonPropertyName("tenant")] Guid TenantId,
    [property: JsonPropertyName("account")] Guid AccountId)
{
    /// <summary>The account this names.</summary>
    public OfflineAccount ToAccount() => new(TenantId, AccountId);
}

/// <summary>Every account kept on this machine, in their own words.</summary>
public sealed record OfflineEnrolmentIndexBody
{
    /// <summary>The format this writer produces.</summary>
    public const int CurrentFormat = 1;

    /// <summary>Which version of the layout this file is, so a future writer can change
    /// it without an older client mistaking it for another file.</summary>
    [JsonPropertyName("format")]
    public int Format { get; init; }

    /// <summary>One per account, ordered by tenant and then by account.</summary>
    [JsonPropertyName("accounts")]
    public IReadOnlyList<OfflineIndexEntry> Accounts { get; init; }

    public OfflineEnrolmentIndexBody()
    {
        // A body built in code starts at the current format, so With and Without carry it into
        // every file this writer produces.
        Format = CurrentFormat;
        // Starts empty rather than null, so a new index can be added to straight away.
        Accounts = Array.Empty<OfflineIndexEntry>();
    }

    /// <summary>This index with <paramref name="account"/> added —
    /// or, if it is already here, unchanged, so an add every sign-in makes is free.</summary>
    public OfflineEnrolmentIndexBody With(OfflineAccount account) => this with
    {
        Accounts = Ordered(Accounts.Append(new OfflineIndexEntry(account.TenantId, account.AccountId))),
    };

    /// <summary>This index with <paramref name="account"/> taken out —
    /// or, if it is not here, unchanged.</summary>
    public OfflineEnrolmentIndexBody Without(OfflineAccount account) => this with
    {
        Accounts = Ordered(Accounts.Where(entry =>
            entry.TenantId != account.TenantId || entry.AccountId != account.AccountId)),
    };

    /// <summary>Copied so nothing else still holds the list a new index was built over,
    /// and ordered, so the same accounts always make the same file.</summary>
    private static List<OfflineIndexEntry> Ordered(IEnumerable<OfflineIndexEntry> entries) =>
        [.. entries.Distinct().OrderBy(entry => entry.TenantId).ThenBy(entry => entry.AccountId)];
}

/// <summary>The bytes that make up the index of enrolments.</summary>
public static class OfflineEnrolmentIndexFormat
{
    /// <summary>The bytes that make up the file for <paramref name="body"/>.</summary>
    public static byte[] Write(OfflineEnrolmentIndexBody body)
    {
        // Refused before serializing, so a null never becomes a file on disk.
        ArgumentNullException.ThrowIfNull(body);
        return OfflineCopyJson.Serialize(body);
    }

    /// <summary>What the file's bytes are.
    ///
    /// <para>A future format reads as <see cref="OfflineReadOutcome.Failed"/> rather than
    /// <see cref="OfflineReadOutcome.Absent"/>: it is not a missing file but one written by
    /// something this build does not understand.</para></summary>
    public static (OfflineReadOutcome Outcome, OfflineEnrolmentIndexBody? Body) Read(
        ReadOnlySpan<byte> json)
    {
        try
        {
            var body = OfflineCopyJson.Deserialize<OfflineEnrolmentIndexBody>(json);

            // A JSON null, or a format of zero or below, is read as no index at all, not as a
            // failure.
            if (body is null || body.Format < 1)
                return (OfflineReadOutcome.Absent, null);

            // A format newer than this build's is Failed, so an older client never takes it to
            // mean that no account is kept.
            if (body.Format > OfflineEnrolmentIndexBody.CurrentFormat)
                return (OfflineReadOutcome.Failed, null);

            // A body with no list names no account.
            if (body.Accounts is null)
                return (OfflineReadOutcome.Absent, null);

            // An entry that names nothing cannot be enrolled against, so it is left out and the
            // accounts the body names are kept. Entries are not re-ordered or de-duplicated here;
            // With and Without put them in order on the next change.
            return (OfflineReadOutcome.Found, body with { Accounts = [.. body.Accounts.Where(entry =>
                    entry is not null && entry.TenantId != Guid.Empty && entry.AccountId != Guid.Empty)] });
        }
        catch (System.Text.Json.JsonException)
        {
            // Bytes that are not valid JSON are Failed, as a newer format is: the file is there
            // but cannot say which accounts are kept.
            return (OfflineReadOutcome.Failed, null);
        }
    }
}
