namespace Raldalio.Client.Offline.Items;

/// <summary>What this computer's surfaces ask of held work, decided once so they cannot ask
/// differently.</summary>
public static class HeldItemCounting
{
    /// <summary>What held files are worth to the surfaces that ask, drawn from their states.
    /// <paramref name="notReadNow"/>: how many held files there are whose states this cannot see.
    /// <paramref name="newer"/>: how many are to send but counted apart from their states.</summary>
    public static HeldWorkCounts Count(IEnumerable<HeldItemState> states, int notReadNow = 0, int newer = 0)
    {
        // Negative extras are refused, since they would silently lower the totals.
        ArgumentNullException.ThrowIfNull(states);
        if (notReadNow < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(notReadNow));
        }
        if (newer < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(newer));
        }
        // Unread files and newer items count as waiting without being seen, so waiting can exceed
        // the number of states passed in.
        int waiting = notReadNow + newer;
        int needsYou = 0;
        // An unread file's key cannot be known, so it is counted as on the old key.
        int onOldKey = notReadNow;
        foreach (HeldItemState state in states)
        {
            if (HeldItemStates.IsToSend(state))
            {
                waiting++;
            }
            if (state is HeldItemState.NeedsYou)
            {
                needsYou++;
            }
            // NeedsYou is not among these states, so an item that needs this computer never counts
            // toward onOldKey.
            if (HeldItemStates.CanSendItself(state))
            {
                onOldKey++;
            }
        }
        // The third count is always 0 here; nothing computed in this method feeds it.
        return new HeldWorkCounts(waiting, needsYou, 0, onOldKey);
    }

    /// <summary>The same count from the records themselves: a record that is
    /// <see cref="HeldItemStates.KeyedApart"/> and still to send counts as newer.</summary>
    public static HeldWorkCounts Count(IEnumerable<HeldItemRecord> records, int notReadNow = 0, int newer = 0)
    {
        ArgumentNullException.ThrowIfNull(records);
        List<HeldItemState> decided = new();
        foreach (HeldItemRecord record in records)
        {
            // Keyed-apart items still to send go to newer and skip the state count, so none counts
            // twice and none adds to onOldKey.
            if (HeldItemStates.KeyedApart(record) && HeldItemStates.IsToSend(record.State))
            {
                // newer is the caller's value plus these, so a passed-in count is kept.
                newer++;
                continue;
            }
            decided.Add(record.State);
        }
        return Count(decided, notReadNow, newer);
    }
}
