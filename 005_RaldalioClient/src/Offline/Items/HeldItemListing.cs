
/*
 * Records carry the outcome of reading held items: a success flag, the entries read, per-item
 * faults and an optional reason for failure, plus listing forms that pair each entry with note or
 * journal parts. Fault tallies come from the fault list and go, with the entry records, to
 * HeldItemCounting.
 */
namespace Raldalio.Client.Offline.Items;

public sealed record HeldItemsRead(bool Read, IReadOnlyList<HeldItemEntry> Items,
    IReadOnlyList<HeldItemFault> Faults,
    string? Why)
{
    /// <summary>
    /// None is a successful read with nothing held, unlike Failed, which sets Read to false and
    /// keeps the reason.
    /// </summary>
    public static HeldItemsRead None { get; } = new(true, Array.Empty<HeldItemEntry>(), Array.Empty<HeldItemFault>(), null);

    public static HeldItemsRead Failed(string why) => new(false, Array.Empty<HeldItemEntry>(), Array.Empty<HeldItemFault>(), why);

    public int NotReadNow => Faults.Count(fault => fault.Kind == HeldItemFaultKind.NotNow);

    public int Newer => Faults.Count(fault => fault.Kind == HeldItemFaultKind.NewerFormat);

    /// <summary>
    /// The cast to long? makes Min return null when there are no NotNow faults, instead of
    /// throwing.
    /// </summary>
    public long? FirstNotReadNow => Faults.Where(fault => fault.Kind == HeldItemFaultKind.NotNow).Select(fault => (long?)fault.Sequence).Min();

    public HeldWorkCounts Counts()
    {
        return HeldItemCounting.Count(Items.Select(entry => entry.Record), NotReadNow, Newer);
    }
}

public sealed record HeldNoteParts(HeldNoteTyped Typed, HeldNoteContext Context, HeldItemSummary Summary);

public sealed record HeldJournalParts(HeldJournalTyped Typed, HeldJournalContext Context, HeldItemSummary Summary);

public sealed record HeldItemListed(HeldItemEntry Entry, HeldNoteParts? Parts, HeldJournalParts? Journal = null);

public sealed record HeldItemsListing(bool Read, IReadOnlyList<HeldItemListed> Items,
    IReadOnlyList<HeldItemFault> Faults,
    int Unread = 0)
{
    public static HeldItemsListing None { get; } = new(true, Array.Empty<HeldItemListed>(), Array.Empty<HeldItemFault>());

    public static HeldItemsListing NotRead { get; } = new(false, Array.Empty<HeldItemListed>(), Array.Empty<HeldItemFault>());

    /// <summary>
    /// Gives an otherwise empty failed listing an unread count.
    /// </summary>
    public static HeldItemsListing NotReadOf(int unread) => new(false, Array.Empty<HeldItemListed>(), Array.Empty<HeldItemFault>(), unread);
}
