namespace Raldalio.Client.Offline.Items;

/// <summary>
/// What the states of held work mean, decided once so the sender and the counting cannot draw
/// the line differently.
/// </summary>
public static class HeldItemStates
{
    /// <summary>
    /// Whether this item is still to be sent: what <see cref="HeldWorkCounts.Waiting"/> counts.
    /// </summary>
    public static bool IsToSend(HeldItemState state) => state is
        HeldItemState.Held or HeldItemState.Expired or HeldItemState.WaitingForHand
        or HeldItemState.WaitingForRaldalio;

    /// <summary>
    /// Whether the sender has what it needs to send an item it holds by itself.
    /// </summary>
    public static bool CanSendItself(HeldItemState state) => state is
        HeldItemState.Held or HeldItemState.Expired
        or HeldItemState.WaitingForRaldalio;

    /// <summary>Whether this record carries keys of its own.</summary>
    public static bool KeyedApart(HeldItemRecord record)
    {
        // Only the presence of keys counts; an empty key set still counts as keyed apart.
        ArgumentNullException.ThrowIfNull(record);
        return record.Keys is not null;
    }
}
