namespace Raldalio.Client.Offline.Items;

/// <summary>
/// One held item file as listed: its path, its sequence number and the record read from it.
/// </summary>
public sealed record HeldItemEntry(string Path, long Sequence, HeldItemRecord Record);

/// <summary>
/// A held item file that could not be used: its path, what kind of fault it is, and the reason
/// in human words.
/// <para>
/// <see cref="NeverOpens"/> says the fault is of the kind that can never be overcome on this drive.
/// </para>
/// </summary>
public sealed record HeldItemFault(string Path, HeldItemFaultKind Kind, string Why)
{
    /// <summary>
    /// Only NeverOpens faults are final; every other kind may yet open on a later try.
    /// </summary>
    public bool NeverOpens => Kind == HeldItemFaultKind.NeverOpens;

    /// <summary>The sequence number named by <see cref="Path"/>, or 0 when the path is not a held
    /// item's name.</summary>
    public long Sequence => HeldItemStore.TryItemPath(Path, out long sequence, out _) ? sequence : 0;
}
