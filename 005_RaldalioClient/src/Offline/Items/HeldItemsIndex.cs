namespace Raldalio.Client.Offline.Items;

/// <summary>
/// The counts of held work as stored in one index file: how many wait, how many need something
/// from this computer, how many are on an old key, and how many could still be sent now.
/// </summary>
public sealed record HeldItemsIndex(int Waiting, int NeedsYou, int OnOldKey, int CanStillSend)
{
    /// <summary>
    /// The path this file is written to.
    /// </summary>
    public const string Path = "items/index.bin";

    /// <summary>
    /// The kind key this file is stored under.
    /// </summary>
    public const string Kind = "item.index";

    /// <summary>The layout version this file is written with.</summary>
    public const int Schema = 1;

    /// <summary>Builds the index from counts.</summary>
    public static HeldItemsIndex From(HeldWorkCounts counts)
    {
        ArgumentNullException.ThrowIfNull(counts);
        // Arguments go in the record's own order, with OnOldKey third, and ToCounts reverses it in
        // that same order; reordering one side alone would swap counts through a save and load.
        return new HeldItemsIndex(counts.Waiting, counts.NeedsYou, counts.OnOldKey, counts.CanStillSend);
    }

    /// <summary>Turns the index back into the counts the rest of the program works in.</summary>
    public HeldWorkCounts ToCounts() => new(Waiting, NeedsYou, OnOldKey, CanStillSend);
}
