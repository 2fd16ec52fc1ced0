namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Whether this page is in sight of the operator, kept up by the page
/// as it is hidden and shown again.</summary>
public sealed class AppSight
{
    readonly object _gate = new();
    /// <summary>
    /// Completed while in sight. Away swaps in a pending one, and Back completes it, releasing
    /// everyone waiting.
    /// </summary>
    TaskCompletionSource _back = NewBack(inSight: true);
    CancellationTokenSource _away = new();

    /// <summary>Starts the page in sight.</summary>
    public bool InSight { get; private set; } = true;

    /// <summary>Cancelled when the page goes out of sight.</summary>
    public CancellationToken AwayToken { get { lock (_gate) return _away.Token; } }

    /// <summary>Called by the page when it stops being visible; repeats do nothing.</summary>
    public void Away()
    {
        // Cancelled outside the lock, so callbacks registered on the token never run while the
        // gate is held.
        CancellationTokenSource away;
        lock (_gate)
        {
            if (!InSight)
                return;
            InSight = false;
            _back = NewBack(inSight: false);
            away = _away;
        }
        try { away.Cancel(); } catch { /* already disposed or cancelled */ }
    }

    /// <summary>Called by the page when it is seen again; repeats do nothing.</summary>
    public void Back()
    {
        TaskCompletionSource back;
        lock (_gate)
        {
            if (InSight)
                return;
            InSight = true;
            // Tokens handed out before this stay cancelled. Tokens taken from now on belong to the
            // new source and start uncancelled.
            _away.Dispose();
            _away = new CancellationTokenSource();
            back = _back;
        }
        back.TrySetResult();
    }

    /// <summary>Completes when the page is seen again; at once when it is.</summary>
    public Task WhenInSightAsync(CancellationToken stop)
    {
        Task back;
        lock (_gate) back = _back.Task;
        // The task is read under the lock so a concurrent Away or Back cannot swap it halfway.
        return back.IsCompleted ? Task.CompletedTask : back.WaitAsync(stop);
    }

    /// <summary>Waits until the page is in sight, then delays the span. Returns
    /// true when the span passed, false when the page went away meanwhile.
    /// Without a sight it simply delays the span.</summary>
    public static async Task<bool> DelayInSightAsync(AppSight? sight, TimeSpan span,
        CancellationToken stop)
    {
        if (sight is null)
        {
            await Task.Delay(span, stop);
            return true;
        }
        await sight.WhenInSightAsync(stop);
        // The delay ends early on either the caller's stop or the page going away.
        using var both = CancellationTokenSource.CreateLinkedTokenSource(stop, sight.AwayToken);
        try
        {
            await Task.Delay(span, both.Token);
            return true;
        }
        catch (OperationCanceledException) when (!stop.IsCancellationRequested)
        {
            return false;   // the window went away; ask again from there
        }
    }

    static TaskCompletionSource NewBack(bool inSight)
    {
        // Continuations run asynchronously, so the waiters released by Back never run inline
        // inside Back.
        var back = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (inSight)
            back.TrySetResult();
        return back;
    }
}
