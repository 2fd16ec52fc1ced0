namespace Raldalio.Client.Offline.Items;

/// <summary>
/// How much work is held: how many wait to be sent, how many need something from this computer,
/// how many are on an old key, and how many could still be sent now (the order
/// <see cref="HeldItemsIndex"/> stores them in).
/// </summary>
public sealed record HeldWorkCounts(int Waiting, int NeedsYou, int OnOldKey, int CanStillSend)
{
    /// <summary>Nothing held.</summary>
    public static HeldWorkCounts None { get; } = new(0, 0, 0, 0);
}
