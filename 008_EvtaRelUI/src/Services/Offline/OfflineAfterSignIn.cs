using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Runs the steps registered to follow a sign-in, in their Order, once for each session that
/// resolves this browser to a whole account. A step that answers StartOver ends the run: the
/// rest waits for the next sign-in. Nothing runs while another profile is being viewed.
/// </summary>
public sealed class OfflineAfterSignIn : IDisposable
{
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly IReadOnlyList<IAfterSignInStep> _steps;
    private readonly TimeProvider _clock;
    private readonly ILogger<OfflineAfterSignIn>? _logger;
    /// <summary>
    /// 0 until Start runs, then 1; exchanged so Start subscribes only once.
    /// </summary>
    private int _started;
    /// <summary>The session the last run was for, so one session runs the steps once.</summary>
    private Guid? _ranFor;
    private readonly object _gate = new();

    public OfflineAfterSignIn(ISessionStorage session, IViewingAs viewingAs, IEnumerable<IAfterSignInStep> steps,
        TimeProvider? timeProvider = null, ILogger<OfflineAfterSignIn>? logger = null)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _steps = (steps ?? []).OrderBy(s => s.Order).ToList();
        _clock = timeProvider ?? TimeProvider.System;
        _logger = logger;
    }

    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 1) { return; }
        _session.SessionChanged += OnSessionChanged;
        // A session already present when the start comes is the sign-in to follow.
        OnSessionChanged();
    }

    public void Dispose()
    {
        if (Volatile.Read(ref _started) == 1) { _session.SessionChanged -= OnSessionChanged; }
    }

    private void OnSessionChanged()
    {
        var sessionId = _session.SessionId;
        if (sessionId is null || _viewingAs.IsViewingAs
            || OfflineAccount.Of(_session) is not { IsComplete: true } account) { return; }
        lock (_gate)
        {
            if (_ranFor == sessionId) { return; }
            _ranFor = sessionId;
        }
        // Not awaited: the steps run on while sign-in carries on.
        _ = RunAsync(account, CancellationToken.None);
    }

    /// <summary>Runs the steps for one account; true when every step let the run go on.</summary>
    private async Task<bool> RunAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var began = _clock.GetTimestamp();
        foreach (var step in _steps)
        {
            AfterSignInResult result;
            try
            {
                result = await step.RunAsync(account, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // One step failing does not stop the others.
                _logger?.LogWarning("The step after sign-in {Step} failed ({Exception})", step.Name, exception.GetType().Name);
                continue;
            }
            if (result == AfterSignInResult.StartOver)
            {
                _logger?.LogInformation("The step after sign-in {Step} asked to start over at the next sign-in", step.Name);
                return false;
            }
        }
        _logger?.LogInformation("The steps after sign-in ran in {Ms} ms", (long)_clock.GetElapsedTime(began).TotalMilliseconds);
        return true;
    }
}
