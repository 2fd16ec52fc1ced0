using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// The journal of what this device sent, kept so that an answer lost to a bad connection
/// can still be matched to its item. A receipt is kept for three days; an item that needs
/// the person is kept as long as a held item is.
/// </summary>
public static class SentJournalFormat
{
    /// <summary>
    /// The path of the journal file.
    /// </summary>
    public const string Path = "items/sent.bin";

    /// <summary>
    /// The kind written with the journal, naming what the file holds.
    /// </summary>
    public const string Kind = "item.sent-journal";

    /// <summary>
    /// The schema version of this layout, currently 1.
    /// </summary>
    public const int Schema = 1;

    /// <summary>
    /// How long a receipt is kept. Past this the entry is dropped.
    /// </summary>
    public static readonly TimeSpan KeptFor = TimeSpan.FromHours(72);

    /// <summary>
    /// How long an entry that needs the person is kept: the same span a held item uses.
    /// </summary>
    public static readonly TimeSpan NeedsYouKeptFor = HeldItemFormat.EndAfter;

    /// <summary>
    /// The stable code for a receipt that is no longer kept. It is the same for every item
    /// and says nothing about what the item was.
    /// </summary>
    public const string MissingCode = "RECEIPT_MISSING";

    /// <summary>The sentence shown to the person for a receipt that is no longer kept.</summary>
    public const string MissingReason = "Raldalio no longer has this. It may need to be sent again.";

    /// <summary>
    /// What is left of a file once every entry whose own keeping span has passed is dropped.
    /// The same file comes back when nothing was dropped.
    /// </summary>
    public static SentJournalFile Pruned(SentJournalFile file, DateTime nowUtc)
    {
        // Only the file is checked; nowUtc is taken as given.
        System.ArgumentNullException.ThrowIfNull(file, nameof(file));

        // An entry is kept only while its age is strictly under its span. A receipt sent exactly
        // 72 hours before nowUtc is dropped; one sent 71h59m before is kept. NeedsYou entries use
        // the held-item span instead. A SentAtUtc later than nowUtc gives a negative age and is
        // always kept. DateTime subtraction ignores Kind, so nowUtc must be UTC, as SentAtUtc is.
        var kept = file.Entries
            .Where(entry => nowUtc - entry.SentAtUtc
                < (entry.State == SentJournalState.NeedsYou ? NeedsYouKeptFor : KeptFor))
            .ToList();

        // Handing back the same instance when nothing was dropped lets a reference check tell
        // whether the file changed. A new list would also make record equality false, since it
        // compares Entries by reference.
        return kept.Count == file.Entries.Count ? file : file with { Entries = kept };
    }
}

/// <summary>The journal as read, on the non-throwing path.</summary>
public sealed record SentJournalRead(
    bool Read,
    SentJournalFile File,
    bool NeverOpens = false,
    bool NotThisBuilds = false)
{
    /// <summary>No journal came back; the caller must not act on the file it has kept.</summary>
    public static SentJournalRead NotRead { get; } = new(false, SentJournalFile.Empty);
}
