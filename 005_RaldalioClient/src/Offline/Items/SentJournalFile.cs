using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// One device's record of what it sent, tied to the server epoch in <see cref="Epoch"/>
/// and the run in <see cref="Start"/>. <see cref="Heard"/> and <see cref="HeardReason"/>
/// hold the last epoch and reason the server was heard to say.
/// </summary>
public sealed record SentJournalFile
{
    /// <summary>A journal over nothing: what a device that has not met one yet always holds.</summary>
    public static SentJournalFile Empty { get; } = new();

    /// <summary>
    /// Empty and every file built without an Entries initializer start from this constructor. So a
    /// fresh journal holds a non-null, zero-length list rather than null, and Pruned and the epoch
    /// checks can read Entries without a null test.
    /// </summary>
    public SentJournalFile()
    {
        // An init of Entries, whether in a with expression or from JSON that carries the property,
        // replaces this default. JSON that leaves Entries out keeps the empty array. An explicit
        // null in JSON or an initializer would still set Entries to null, because the property
        // does not guard against it.
        Entries = Array.Empty<SentJournalEntry>();
    }

    /// <summary>The epoch the journal belongs to.</summary>
    public string? Epoch { get; init; }

    /// <summary>The run within <see cref="Epoch"/> the journal belongs to, where one was named.</summary>
    public string? Start { get; init; }

    /// <summary>The epoch last heard from the server.</summary>
    public string? Heard { get; init; }

    /// <summary>The reason given with the epoch last heard.</summary>
    public string? HeardReason { get; init; }

    /// <summary>
    /// Notes the epoch and reason the server said. Without an answer the file stays as it is.
    /// </summary>
    public SentJournalFile Hearing(EpochSaid? said) => said is null
        ? this
        : this with { Heard = said.EpochId, HeardReason = said.Reason };

    /// <summary>
    /// Whether this epoch (compared without regard to case) and this reason were already heard.
    /// </summary>
    public bool HasHeard(EpochSaid? said) =>
        said is not null
        && string.Equals(Heard, said.EpochId, StringComparison.OrdinalIgnoreCase)
        && HeardReason == said.Reason;

    /// <summary>
    /// Whether the journal belongs to the epoch the server named. The run is compared only
    /// where both sides name one; where either names none, the epoch alone decides.
    /// </summary>
    public bool CheckedAgainst(EpochSaid said) => said is not null && string.Equals(Epoch, said.EpochId, StringComparison.OrdinalIgnoreCase) && (said.StartId is null || Start is null || string.Equals(Start, said.StartId, StringComparison.OrdinalIgnoreCase));

    /// <summary>The sends the journal remembers.</summary>
    public IReadOnlyList<SentJournalEntry> Entries { get; init; }
}

/// <summary>One send, as the device saw it.</summary>
public sealed record SentJournalEntry
{
    /// <summary>The item a message is in, once Raldalio has given one.</summary>
    public Guid ItemId { get; init; }

    /// <summary>Which family it was written for.</summary>
    public string Family { get; init; } = string.Empty;

    /// <summary>Which of the family's forms it wrote.</summary>
    public string Kind { get; init; } = string.Empty;

    /// <summary>The wire subject id, as Raldalio spelled it.</summary>
    public int SubjectId { get; init; }

    /// <summary>The key of the request the message was.</summary>
    public string RequestKey { get; init; } = string.Empty;

    /// <summary>
    /// When the device sent it, in UTC; the keeping span is measured from this.
    /// </summary>
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime SentAtUtc { get; init; }

    /// <summary>
    /// The server's outcome for it. Empty until Raldalio has said.
    /// </summary>
    public string Outcome { get; init; } = string.Empty;

    /// <summary>
    /// The epoch the outcome was given for, where the outcome named one.
    /// </summary>
    public string? Epoch { get; init; }

    /// <summary>
    /// The run <see cref="Epoch"/> refers to, where the outcome named one.
    /// </summary>
    public string? Start { get; init; }

    /// <summary>
    /// Where the item stands.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SentJournalState State { get; init; } = SentJournalState.Sent;

    /// <summary>
    /// The stable code Raldalio gave for the item, where it gave one.
    /// </summary>
    public string? Code { get; init; }
}
