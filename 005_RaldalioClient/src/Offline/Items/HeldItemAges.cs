
namespace Raldalio.Client.Offline.Items;

/// <summary>
/// When a held item stops counting and when it can be gone, decided once.
/// <para>
/// An item is counted from the later of when it was written and when this computer saw it, so an
/// item written with a clock running ahead of ours still ages here. If the writer's clock agrees
/// with ours the write time wins, because it is the earliest thing known about the item.
/// </para>
/// </summary>
public static class HeldItemAges
{
    /// <summary>
    /// How long after an item has been told about it is kept before it may be taken away.
    /// </summary>
    public static readonly TimeSpan ToldGrace = TimeSpan.FromDays(7);

    /// <summary>
    /// When an item that was written at <paramref name="writtenUtc"/> stops counting toward how
    /// much we hold, and when it ends. UTC in, UTC out.
    /// </summary>
    public static (DateTime OldAtUtc, DateTime EndsAtUtc) For(DateTime writtenUtc, DateTime? seenUtc = null)
    {
        // Refusing Local or Unspecified here keeps every sum below in one clock; a local time
        // would shift both ends by the zone offset.
        if (writtenUtc.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("A held item's times are UTC.", nameof(writtenUtc));
        }
        // A seen time only wins when it is UTC and later, so a writer whose clock runs ahead still
        // ages from its own write time here.
        DateTime seen = Later(writtenUtc, seenUtc);
        // Both ends count from the same start: written 09:00 and seen 12:00 UTC put both the old
        // and the end times three hours later than the write time alone would.
        return (seen + HeldItemFormat.OldAfter, seen + HeldItemFormat.EndAfter);
    }

    /// <summary>When this waiter began counting: when this computer first saw it, or its own
    /// write time if that is later.</summary>
    public static DateTime CountedFrom(HeldItemRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        // A missing or non-UTC ClampLowUtc falls back to the write time.
        return Later(record.WrittenAtUtc, record.ClampLowUtc);
    }

    /// <summary>When this record stops counting toward how much is held: its declared time, but
    /// never sooner than this computer's own count allows.</summary>
    public static DateTime OldAt(HeldItemRecord record) => Max(record.OldAtUtc, CountedFrom(record) + HeldItemFormat.OldAfter);

    /// <summary>
    /// When a reply to this waiter is fair: its own grace from when it began counting.
    /// </summary>
    public static DateTime TellFrom(HeldItemRecord record) => CountedFrom(record) + HeldItemFormat.TellFrom;

    /// <summary>When the waiter itself lapses: its declared time, but never sooner than this
    /// computer's own count allows.</summary>
    public static DateTime EndsAt(HeldItemRecord record) => Max(record.EndsAtUtc, CountedFrom(record) + HeldItemFormat.EndAfter);

    /// <summary>Whether <paramref name="nowUtc"/> is past when this item stops counting toward how
    /// much we hold.</summary>
    public static bool IsOld(HeldItemRecord record, DateTime nowUtc) => nowUtc >= OldAt(record);

    /// <summary>
    /// Whether a reply to this item is due now: its own grace has passed, and if it has lapsed,
    /// it has not been told about yet.
    /// </summary>
    public static bool IsDueToTell(HeldItemRecord record, DateTime nowUtc)
    {
        // Before its own grace has passed, no reply is due, whatever else holds.
        if (nowUtc < TellFrom(record))
        {
            return false;
        }
        // Until it lapses an item is due every time it is asked; once lapsed, only while it has
        // not yet been told about.
        return HasEnded(record, nowUtc) ? record.ToldAtUtc is null : true;
    }

    /// <summary>Whether this item has lapsed: past when it ends as counted by <see cref="EndsAt"/>.</summary>
    public static bool HasEnded(HeldItemRecord record, DateTime nowUtc) => nowUtc >= EndsAt(record);

    /// <summary>
    /// When this item may be taken off the shelf: not before it ends, and not before a grace has
    /// passed since it was told about, or since now if it never was.
    /// </summary>
    public static DateTime ErasesAt(HeldItemRecord record, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(record);
        // With no told time, now stands in, so the answer moves later on each call until the item
        // is told about.
        return Max(EndsAt(record), (record.ToldAtUtc ?? nowUtc) + ToldGrace);
    }

    /// <summary>
    /// Whether this item may go now: it has lapsed, it was told about, and a grace has passed
    /// since then.
    /// </summary>
    public static bool MayErase(HeldItemRecord record, DateTime nowUtc)
    {
        // An item never told about never qualifies, however long ago it ended.
        return HasEnded(record, nowUtc) && record.ToldAtUtc is { } at && nowUtc >= at + ToldGrace;
    }

    /// <summary>The later of the write time and the seen time, the seen time counting only
    /// when it is UTC.</summary>
    private static DateTime Later(DateTime written, DateTime? seen)
    {
        // An equal seen time keeps the write time, the earliest thing known.
        return seen is { Kind: DateTimeKind.Utc } at && at > written ? at : written;
    }

    /// <summary>
    /// On a tie the second argument is returned; equal times make that indistinguishable.
    /// </summary>
    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;
}
