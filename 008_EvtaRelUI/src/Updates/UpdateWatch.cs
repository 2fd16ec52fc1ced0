using System.Timers;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Updates;

/// <summary>
/// Keeps the running client's knowledge of an available update fresh, checking
/// the update service every <see cref="PollInterval"/>, and fetches an available
/// update quietly ahead of install.
/// </summary>
public sealed class UpdateWatch : IDisposable
{
    public static readonly TimeSpan PollInterval = TimeSpan.FromHours(1);
    private readonly IUpdateService _updates;
    private readonly QuietDownload? _quiet;
    private readonly System.Timers.Timer _timer;
    private bool _started;
    private bool _installAsked;
    private readonly Lock _gate = new();

    /// <summary>Takes the cached service for a test.</summary>
    public UpdateWatch(IUpdateService updates) : this(updates, null) { }

    /// <param name="services">
    /// For the quiet download, looked up rather than constructor-injected so a host without
    /// one keeps constructing. The download simply does not fire without it.
    /// </param>
    public UpdateWatch(IUpdateService updates, IServiceProvider? services)
    {
        _updates = updates;
        _quiet = services?.GetService(typeof(QuietDownload)) as QuietDownload;
        // AutoReset repeats the poll every hour until Stop or Dispose.
        _timer = new System.Timers.Timer(PollInterval.TotalMilliseconds) { AutoReset = true };
        // The check catches its own failures.
        _timer.Elapsed += async (_, _) => await PollAsync();
    }

    /// <summary>
    /// The version the running client knows is waiting, or null.
    /// </summary>
    public string? AvailableVersion { get; private set; }

    /// <summary>Raised when the available version changes.</summary>
    public event Action<string?>? AvailableChanged;

    public void Start()
    {
        string? offering;
        lock (_gate)
        {
            // Start is idempotent and does nothing while the service is disabled, so no timer runs
            // for a disabled service.
            if (_started || !_updates.IsEnabled) return;
            _started = true;
            // One read from the cache, before any check can change what it holds.
            offering = AvailableVersion is null ? _updates.AvailableVersion : null;
            if (offering is not null) AvailableVersion = offering;
        }
        // The event and the fetch run outside the lock so a listener cannot block or re-enter
        // under it.
        if (offering is not null)
        {
            AvailableChanged?.Invoke(offering);
            FetchQuietly(new UpdateCheckResult(UpdateCheckOutcome.Available, offering));
        }
        _timer.Start();
    }

    public void Stop()
    {
        _timer.Stop();
        // Stop clears the flag so a later Start reads the cache and starts the timer again.
        lock (_gate) _started = false;
    }

    /// <summary>Checks now rather than at the next interval; an unanswered check reads as unreachable.</summary>
    public async Task<UpdateCheckResult> CheckNowAsync()
        => await PollAsync() ?? new UpdateCheckResult(UpdateCheckOutcome.Unreachable, null);

    /// <summary>
    /// Records that the caller asked to install, for <see cref="TakeInstallRequest"/>.
    /// </summary>
    public void AskToInstall()
    {
        lock (_gate) _installAsked = true;
    }

    /// <summary>
    /// Whether the caller asked to install, clearing the ask once read.
    /// </summary>
    public bool TakeInstallRequest()
    {
        lock (_gate)
        {
            bool asked = _installAsked;
            _installAsked = false;
            return asked;
        }
    }

    /// <summary>Checks the update service now and raises <see cref="AvailableChanged"/> when the answer moves.</summary>
    private async Task<UpdateCheckResult?> PollAsync()
    {
        // Disabled gets a name rather than the null an unreachable service gets.
        if (!_updates.IsEnabled) return new UpdateCheckResult(UpdateCheckOutcome.Disabled, null);
        try
        {
            var answer = await _updates.CheckAsync(default);
            // Any outcome but Available clears the known version, so an unreachable check also
            // raises AvailableChanged with null.
            string? now = answer.Outcome == UpdateCheckOutcome.Available ? answer.Version : null;
            if (now != AvailableVersion)
            {
                AvailableVersion = now;
                AvailableChanged?.Invoke(now);
            }
            FetchQuietly(answer);
            return answer;
        }
        catch
        {
            // Null marks an unanswered check; CheckNowAsync turns it into Unreachable, and the
            // timer drops it.
            return null;
        }
    }

    /// <summary>
    /// Fetches an available update's contents ahead of install, off the caller's thread.
    /// </summary>
    private void FetchQuietly(UpdateCheckResult result)
    {
        // Without QuietDownload registered, or with nothing available, nothing is fetched.
        if (_quiet is null || result.Outcome != UpdateCheckOutcome.Available) return;
        // Not awaited: the next check tries again.
        _ = System.Threading.Tasks.Task.Run(() => _quiet.TryAsync(result));
    }

    public void Dispose()
    {
        _timer.Stop();
        _timer.Dispose();
    }
}
