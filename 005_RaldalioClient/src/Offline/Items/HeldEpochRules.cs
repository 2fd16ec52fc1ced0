using Raldalio.Core.Replay;

namespace Raldalio.Client.Offline.Items;

/// <summary>What a change of epoch does to the things an account is holding — decided once, in one
/// place.</summary>
public static class HeldEpochRules
{
    /// <summary>The code the server gives when the epoch has moved.</summary>
    public const string EpochMovedCode = "EPOCH_MOVED";

    /// <summary>Nothing this build carries across two epochs yet.</summary>
    public static IReadOnlyList<string> CarriedAcross { get; } = Array.Empty<string>();

    /// <summary>The epoch a name kept against a place falls under.</summary>
    /// <param name="lastEpoch">The one the record last knew this place as — absent where a place never
    /// was.</param>
    /// <param name="lastReason">The reason that epoch was named by.</param>
    /// <param name="carried">The epochs carried across a change — <see cref="CarriedAcross"/> where
    /// absent.</param>
    /// <returns>The last carried epoch where any is carried; else the one it was known in, unless its
    /// reason holds held work.</returns>
    public static string? KeptUnder(string? lastEpoch, string? lastReason,
        IReadOnlyList<string>? carried = null)
    {
        // Any carried epoch wins over what the record last knew; with none carried, an epoch whose
        // reason holds held work is not kept.
        var facts = carried ?? CarriedAcross;
        if (facts.Count > 0)
            return facts[^1];
        return lastEpoch != null && !OfflineEpochReasons.HoldsHeldWork(lastReason) ? lastEpoch : null;
    }

    /// <summary>Whether a name waits until the place's epoch is known again: there is an epoch, the
    /// reason it was named by holds held work, and it is not one that is carried across.</summary>
    /// <param name="epoch">The epoch being relied on now — absent with no place to name it by.</param>
    /// <param name="reason">The reason that epoch was named by — absent where none was given.</param>
    /// <param name="carried">The epochs carried across a change — <see cref="CarriedAcross"/> where
    /// absent.</param>
    public static bool Waits(string? epoch, string? reason, IReadOnlyList<string>? carried = null)
        => epoch != null && OfflineEpochReasons.HoldsHeldWork(reason) && !Carries(epoch, carried);

    /// <summary>Whether an epoch is one that is carried across a change, ignoring case.</summary>
    public static bool Carries(string? epoch, IReadOnlyList<string>? carried = null)
        => (carried ?? CarriedAcross).Contains(epoch!, StringComparer.OrdinalIgnoreCase);

    /// <summary>Whether a record is an update waiting to be sent whose last word from the server was
    /// that the epoch moved.</summary>
    public static bool IsHeldForMove(HeldItemRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        // Only updates still to send are held for a move; other states with the same code are not.
        return record.State == HeldItemState.UpdateToSend && record.LastServerSaid?.Code == EpochMovedCode;
    }
}
