namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// Decides what a screen reader is told as the connection comes and goes.
/// Only some changes are announced: a change to <c>Slow</c>, a change to
/// <c>NotConnected</c>, and a return to <c>Online</c> from <c>NotConnected</c>.
/// While saves are still being held back, the return to <c>Online</c> is
/// announced again once those saves have finished.
/// </summary>
public sealed class ConnectionAnnouncements
{
    /// <summary>Told when the connection turns slow.</summary>
    public const string Slow = "Raldalio is slow to answer";

    /// <summary>Told when Raldalio is back while saves are still being held back.</summary>
    public const string AnsweringAgain = "Raldalio is answering again. Saving your changes…";

    /// <summary>Told when Raldalio is back, either at once or after the held saves have landed.</summary>
    public const string BackOnline = "Back online";

    /// <summary>Returns the announcement one change calls for, or none. It remembers the last state it saw.</summary>
    public string On(ConnectionStatus status, ConnectionSide side, int savingItself)
    {
        // The last state is updated before any return, so each call compares against the call
        // before it, announced or not.
        var from = _last;
        _last = status;
        if (status == from)
        {
            // A repeat of the same state only matters while held saves are pending; it finishes
            // once the count reaches zero, even while slow.
            return _awaitingSaves && status is ConnectionStatus.Online or ConnectionStatus.Slow
                && savingItself == 0
                    ? Finish()
                    : null;
        }

        switch (status)
        {
            case ConnectionStatus.Slow:
                return Slow;
            case ConnectionStatus.NotConnected:
                // Going offline again drops any pending wait, so no stale "Back online" follows
                // the next return.
                _awaitingSaves = false;
                return NotConnected(side);
            case ConnectionStatus.Online:
                // Only a return from offline is announced; Slow back to Online stays quiet unless
                // saves are pending.
                if (from == ConnectionStatus.NotConnected)
                {
                    if (savingItself > 0)
                    {
                        _awaitingSaves = true;
                        return AnsweringAgain;
                    }
                    return BackOnline;
                }
                if (_awaitingSaves)
                {
                    if (savingItself > 0)
                    {
                        // Still waiting; null here and the empty string below both mean nothing is
                        // told.
                        return null;
                    }
                    return Finish();
                }
                break;
        }

        // Any other change, such as Online after Slow with nothing pending, clears the wait and is
        // not announced.
        _awaitingSaves = false;
        return string.Empty;
    }

    /// <summary>
    /// Told when Raldalio cannot be reached. It adds the words for the failing
    /// side when there are any.
    /// </summary>
    public static string NotConnected(ConnectionSide side)
    {
        var them = ConnectionWords.For(side);
        // With no words for the side the text is just "Offline."; otherwise the side words follow
        // with their own full stop.
        return string.IsNullOrEmpty(them) ? "Offline." : $"Offline. {them}.";
    }

    /// <summary>
    /// Starting Online means the first Slow or NotConnected report is announced as a change.
    /// </summary>
    public ConnectionAnnouncements(ConnectionStatus start = ConnectionStatus.Online)
    {
        _last = start;
    }

    /// <summary>Ends the wait for held saves and announces that the connection is back.</summary>
    private string Finish()
    {
        _awaitingSaves = false;
        return BackOnline;
    }

    private ConnectionStatus _last;
    private bool _awaitingSaves;
}
