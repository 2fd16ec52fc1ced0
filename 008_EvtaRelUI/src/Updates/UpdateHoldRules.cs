namespace EvtaRel.UI.Updates;

/// <summary>
/// Decides what, if anything, keeps an install back, apart from any
/// storage connection.
/// </summary>
public static class UpdateHoldRules
{
    /// <summary>
    /// How long waiting changes may keep an optional install back.
    /// </summary>
    public static readonly TimeSpan ItemWaitLimit = TimeSpan.FromHours(24);

    /// <summary>
    /// The hold for a reading: unconfirmed writes first, then open
    /// forms, then waiting changes for at most <see cref="ItemWaitLimit"/>
    /// from when the wait began, unless the update is required.
    /// </summary>
    public static UpdateHold Decide(int unconfirmedWrites, int openForms, int itemsWaiting,
        bool required, DateTime? waitingSinceUtc, DateTime nowUtc)
    {
        // Order sets priority: unconfirmed writes outrank open forms, which outrank waiting
        // changes, and even a required update waits on the first two.
        if (unconfirmedWrites > 0)
            return new UpdateHold(UpdateHoldReason.UnconfirmedWrite, unconfirmedWrites, null);

        if (openForms > 0)
            return new UpdateHold(UpdateHoldReason.OpenForms, openForms, null);

        // a required update is not kept back by waiting changes
        if (required || itemsWaiting <= 0)
            return UpdateHold.None;

        // a missing start of the wait, or one in the future, is taken
        // as now
        var since = waitingSinceUtc <= nowUtc ? waitingSinceUtc.Value : nowUtc;
        // E.g. waiting since 09:00 UTC holds until 09:00 UTC next day; at or after that, no hold.
        var until = since + ItemWaitLimit;

        return nowUtc < until
            ? new UpdateHold(UpdateHoldReason.WaitingItems, itemsWaiting, until)
            : UpdateHold.None;
    }
}
