namespace Raldalio.Client.Offline.Items;

/// <summary>
/// The barred-items switch as read for one answer: whether it could be read, and which
/// kept items it bars.
/// </summary>
/// <remarks>
/// <see cref="None"/> is the disarmed value: the switch read and bars nothing.
/// <see cref="CannotTell"/> is the switch failing: it could not be read, so every item
/// kept on the device is held back.
/// </remarks>
public sealed record HeldBarsRead(bool Read, IReadOnlySet<Guid> Barred)
{
    /// <summary>The switch read and bars nothing.</summary>
    public static HeldBarsRead None { get; } = new(true, new HashSet<Guid>());

    /// <summary>The switch could not be read.</summary>
    public static HeldBarsRead CannotTell { get; } = new(false, new HashSet<Guid>());

    /// <summary>
    /// Whether the item <paramref name="record"/> accounts for is held back: any item kept
    /// on the device when the switch could not be read, otherwise only a barred one. An
    /// item not kept on the device never is.
    /// </summary>
    public bool Holds(HeldItemRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        // An item not kept on the device is never held; one that is, is held whenever the switch
        // could not be read, so CannotTell holds every kept item despite its empty set.
        return record.KeptOnDevice is { } id && (!Read || Barred.Contains(id));
    }

    /// <summary>
    /// Whether the switch did read and names the item <paramref name="record"/> accounts
    /// for as barred. An item not kept on the device never is.
    /// </summary>
    public bool KnownBarred(HeldItemRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        // Unlike Holds, a failed read names nothing barred, so CannotTell answers false for every
        // item.
        return Read && record.KeptOnDevice is { } id && Barred.Contains(id);
    }
}
