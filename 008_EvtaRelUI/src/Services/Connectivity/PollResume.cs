namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// Runs a reload once polls stop being paused, so a room left open through an outage picks up again when the
/// service answers. Only on level zero.
/// </summary>
public sealed class PollResume : IDisposable
{
    readonly IConnectionState _connection;
    readonly Func<Task> _reload;
    readonly Lock _gate = new();
    bool _waiting;
    bool _disposed;

    public PollResume(IConnectionState connection, bool levelZero, Func<Task> reload)
    {
        _connection = connection;
        _reload = reload;
        IsOn = levelZero;
        if (!levelZero) return;
        // Starts from the present state, so a connection already paused at creation resumes on its
        // first unpause.
        _waiting = connection.PausesPolls;
        connection.Changed += OnChanged;
    }

    /// <summary>Whether this listens at all.</summary>
    public bool IsOn { get; }

    void OnChanged()
    {
        bool resume;
        lock (_gate)
        {
            if (_disposed) return;
            var paused = _connection.PausesPolls;
            // Reloads only on the paused-to-unpaused edge; repeated unpaused changes start nothing
            // more.
            resume = _waiting && !paused;
            _waiting = paused;
        }
        // Not awaited, so a slow reload does not hold up the other Changed subscribers.
        if (resume) _ = ReloadAsync();
    }

    async Task ReloadAsync()
    {
        try { await _reload(); }
        catch (Exception) { } // a failed reload waits for the next change
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
        }
        if (IsOn) _connection.Changed -= OnChanged;
    }
}

/// <summary>
/// The background polls, each skipped while the connection pauses polls, and each run in the background.
/// </summary>
public static class PollTurns
{
    /// <summary>
    /// The notification feed's refresh.
    /// </summary>
    public static Task NotificationsAsync(IConnectionState connection, EvtaRel.UI.Shell.NotificationFeed feed,
        Raldalio.Client.IRaldalioApiClient api)
        => connection.PausesPolls ? Task.CompletedTask : Behind(() => feed.RefreshAsync(api));

    /// <summary>
    /// The to-do list count, refreshed only where it was read before.
    /// </summary>
    public static Task ToDoListAsync(IConnectionState connection, EvtaRel.UI.Manager.ToDoListCount toDoList,
        Raldalio.Client.IRaldalioApiClient api, bool levelZero = false)
        // On level zero it counts as read once it was counted; otherwise once a count is held.
        => !(levelZero ? toDoList.Counted : toDoList.Count.HasValue) || connection.PausesPolls ? Task.CompletedTask
            : Behind(() => toDoList.RefreshAsync(api, levelZero, null, true));

    /// <summary>
    /// The mail inbox's unread count, refreshed only once it was counted.
    /// </summary>
    public static Task MailAsync(IConnectionState connection, EvtaRel.UI.Mail.MailUnread mail,
        Raldalio.Client.IRaldalioApiClient api)
        => mail.Counted && !connection.PausesPolls ? Behind(() => mail.RefreshAsync(api, true)) : Task.CompletedTask;

    /// <summary>
    /// The live fault count: cleared while polls are paused, otherwise updated from the current reading when
    /// there is one.
    /// </summary>
    public static async Task FaultsAsync(IConnectionState connection, EvtaRel.UI.Platform.FaultLiveCount live,
        Raldalio.Client.IRaldalioApiClient api)
    {
        // The scope is opened before the pause check, so clearing the count also runs inside it.
        using var _ = Raldalio.Client.InTheBackground.Begin();
        // Cleared rather than left, so a stale fault count is not shown through an outage.
        if (connection.PausesPolls) { live.Clear(); return; }
        var reading = await api.GetNowReadingAsync();
        // A null reading leaves the previous count unchanged.
        if (reading is not null) live.From(reading);
    }

    /// <summary>The broadcast feed's poll.</summary>
    public static Task BroadcastsAsync(IConnectionState connection, EvtaRel.UI.Comms.BroadcastFeed feed,
        Raldalio.Client.IRaldalioApiClient api)
        => connection.PausesPolls ? Task.CompletedTask : Behind(() => feed.LoadAsync(api, false));

    /// <summary>
    /// An open assessment's heartbeat; a failed heartbeat is ignored.
    /// </summary>
    public static async Task HeartbeatAsync(IConnectionState connection, Raldalio.Client.IRaldalioApiClient api, int assessmentId)
    {
        if (connection.PausesPolls) return;
        using var _ = Raldalio.Client.InTheBackground.Begin();
        try
        {
            await api.HeartbeatPlanAssessmentAsync(assessmentId);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Asks Raldalio where a send stands. Paused polls and a failed ask both come back as unreachable.
    /// </summary>
    public static async Task<(bool Unreachable, Raldalio.Application.DTOs.Comms.CommsSendResultDto? Result)> SendProgressAsync(
        IConnectionState connection, Raldalio.Client.IRaldalioApiClient api, int sendId)
    {
        // The same answer as a failed ask, so the caller treats a pause and an error alike.
        if (connection.PausesPolls) return (Unreachable: true, Result: null);
        using var _ = Raldalio.Client.InTheBackground.Begin();
        try
        {
            var reported = await api.GetCommsSendProgressAsync(sendId);
            return (Unreachable: false, Result: reported);
        }
        catch (Exception)
        {
            return (Unreachable: true, Result: null);
        }
    }

    /// <summary>
    /// The shell's own counts: the to-do list, forms owed, pharmacy requests waiting, unread mail, the
    /// notification feed and the live fault count, each only where it was counted or is available, all
    /// refreshed together.
    /// </summary>
    public static async Task ShellCountsAsync(IConnectionState connection, Raldalio.Client.IRaldalioApiClient api,
        EvtaRel.UI.Manager.ToDoListCount toDoList, EvtaRel.UI.Forms.FormsOwed owed,
        EvtaRel.UI.Shell.NotificationFeed? feed,
        EvtaRel.UI.Platform.FaultLiveCount? faults,
        EvtaRel.UI.Residential.PharmacyRequestsWaiting? pharmacy = null,
        EvtaRel.UI.Mail.MailUnread? mail = null)
    {
        // Checked once for the whole batch; reads already started are not stopped if polls pause
        // midway.
        if (connection.PausesPolls) return;
        using var _ = Raldalio.Client.InTheBackground.Begin();
        var reads = new List<Task>();
        if (toDoList.Counted) reads.Add(toDoList.RefreshAsync(api, true, null, false));
        if (owed.Counted) reads.Add(owed.RefreshAsync(api, true, null));
        if (pharmacy is not null && pharmacy.Counted) reads.Add(pharmacy.RefreshAsync(api, true));
        if (mail is not null && mail.Counted) reads.Add(mail.RefreshAsync(api, true));
        if (feed is not null && feed.Available) reads.Add(feed.RefreshAsync(api));
        // Wrapped so a fault read failure clears that count instead of faulting the whole WhenAll.
        if (faults is not null) reads.Add(FaultsOnReturnAsync(connection, faults, api));
        // Each other read's failure propagates here; WhenAll still waits for all before throwing.
        await Task.WhenAll(reads);
    }

    /// <summary>
    /// The live fault count's refresh for the shell counts; a failure clears the count.
    /// </summary>
    static async Task FaultsOnReturnAsync(IConnectionState connection, EvtaRel.UI.Platform.FaultLiveCount faults,
        Raldalio.Client.IRaldalioApiClient api)
    {
        try { await FaultsAsync(connection, faults, api); }
        catch (Exception) { faults.Clear(); }
    }

    /// <summary>
    /// Runs the caller's read in the background, unless polls are paused.
    /// </summary>
    public static Task WhenReachableAsync(this IConnectionState connection, Func<Task> read)
        => connection.PausesPolls ? Task.CompletedTask : Behind(read);

    /// <summary>
    /// Starts a read inside a background scope.
    /// </summary>
    static Task Behind(Func<Task> read)
    {
        // The scope covers only the synchronous start of the read; it is disposed as soon as read
        // returns its task.
        using var _ = Raldalio.Client.InTheBackground.Begin();
        return read();
    }
}
