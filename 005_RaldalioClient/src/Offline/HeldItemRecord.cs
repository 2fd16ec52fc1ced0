/*
 * Defines the JSON shape of an item held offline: its identity and schema version, the tenant,
 * account and author, an idempotency key, UTC timestamps that bound its band, its lifecycle state
 * with attempt count and last server reply, keep bookkeeping, and the payload text with its keys.
 * Date fields are serialized through CopyUtcConverter, and some fields are left out of the written
 * JSON while null.
 */
using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline;

public sealed record HeldItemRecord
{
    // Identity:

    public Guid ItemId { get; init; }
    public string Family { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string ScopeName { get; init; } = string.Empty;
    /// <summary>
    /// Stays 1 when a constructor call or the JSON leaves it out, so stored records that lack this
    /// property read as version 1.
    /// </summary>
    public int SchemaVersion { get; init; } = 1;
    public string WriterVersion { get; init; } = string.Empty;

    // Who wrote it:

    public Guid TenantId { get; init; }
    public Guid AccountId { get; init; }
    public int AuthorUserId { get; init; }

    // The idempotency key.

    public string IdempotencyKey { get; init; } = string.Empty;

    // When it was written, and the band it falls in:

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime WrittenAtUtc { get; init; }
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? ClampLowUtc { get; init; }
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime OldAtUtc { get; init; }
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime EndsAtUtc { get; init; }

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? ToldAtUtc { get; init; }

    // The lifecycle, and the attempts so far:

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public HeldItemState State { get; init; }
    public int Attempts { get; init; }
    public HeldServerSaid? LastServerSaid { get; init; }

    // Keep settlement bookkeeping:

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? KeptUnderEpoch { get; init; }
    /// <summary>
    /// Like KeptUnderEpoch, this is left out of the JSON while it is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? KeptOnDevice { get; init; }

    // The payload, and its keys:

    public HeldItemKeys Keys { get; init; }
    public string Typed { get; init; } = string.Empty;
    public string Context { get; init; } = string.Empty;

    public string Summary { get; init; } = string.Empty;
}

public sealed record HeldItemKeys(string Typed, string Context);

public sealed record HeldServerSaid(
    int? Status,
    string Code,
    string Message,
    string Reference)
{
    /// <summary>
    /// Only Module is dropped when null; the four positional values are always written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Module { get; init; }
}

public sealed record HeldNoteTyped(
    string Title,
    string Body,
    int CategoryId,
    int? NoteTierId);
