using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Client.Modules;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The copy's refresh while someone is signed in: a refresh asked for now, after a new pick and
/// after sign-in, then the next one on the copy's own clock (<see cref="CopyTiming"/>): the regular
/// full refresh a day after the copy was built, at once when the copy's horizon is near, and
/// backing off after failures. Nothing runs while viewing as someone else.
/// </summary>
public sealed class CopyRefreshSchedule : ICopySync, IDisposable
{
    private readonly ICopyRefresh _refresh;
    private readonly ICopyMetaStore _meta;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly ICopyRefreshPacer _pacer;
    private readonly TimeProvider _clock;
    private readonly ILogger<CopyRefreshSchedule>? _logger;
    private readonly ModuleStampWatch? _stamps;
    private readonly object _gate = new();
    private ITimer? _timer;
    private int _failures;
    private bool _disposed;

    public CopyRefreshSchedule(ICopyRefresh refresh, ICopyMetaStore meta, ISessionStorage session, IViewingAs viewingAs,
        ICopyRefreshPacer pacer, TimeProvider clock, ILogger<CopyRefreshSchedule>? logger = null,
        ModuleStampWatch? stamps = null)
    {
        _refresh = refresh ?? throw new ArgumentNullException(nameof(refresh));
        _meta = meta ?? throw new ArgumentNullException(nameof(meta));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _pacer = pacer ?? throw new ArgumentNullException(nameof(pacer));
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        _stamps = stamps;
        // A change of the organisation's modules can change what the copy holds.
        if (_stamps is not null)
        {
            _stamps.Changed += OnStampChanged;
        }
    }

    /// <inheritdoc />
    public Task<CopyRefreshOutcome> SyncNowAsync(CancellationToken cancellationToken = default) =>
        RunAsync(mode: null, cancellationToken);

    /// <inheritdoc />
    public Task<CopyRefreshOutcome> AfterNewPickAsync(CancellationToken cancellationToken = default) =>
        RunAsync(CopySyncModes.Narrow, cancellationToken);

    /// <summary>
    /// Runs one refresh for the account signed in, full when one is due and narrow otherwise unless
    /// <paramref name="mode"/> says, and sets the next.
    /// </summary>
    private async Task<CopyRefreshOutcome> RunAsync(string? mode, CancellationToken cancellationToken)
    {
        if (OfflineAccount.Of(_session) is not { } account)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotEnrolled);
        }

        if (_viewingAs.IsViewingAs)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ViewingAs);
        }

        var meta = await ReadMetaAsync(account, cancellationToken).ConfigureAwait(false);
        mode ??= CopyTiming.FullDue(meta, Now) ? CopySyncModes.Full : CopySyncModes.Narrow;
        await _pacer.WaitForTurnAsync(cancellationToken).ConfigureAwait(false);
        var outcome = await _refresh.RunAsync(account, mode, cancellationToken).ConfigureAwait(false);

        if (outcome.Succeeded)
        {
            _failures = 0;
            meta = await ReadMetaAsync(account, cancellationToken).ConfigureAwait(false);
        }
        else if (outcome.Ending is CopyRefreshEnding.Failed or CopyRefreshEnding.Busy or CopyRefreshEnding.NotKept)
        {
            _failures++;
        }

        Arm(account, meta, outcome);
        return outcome;
    }

    /// <summary>Sets the timer for the next refresh.</summary>
    private void Arm(OfflineAccount account, CopyMeta? meta, CopyRefreshOutcome outcome)
    {
        var now = Now;
        DateTime next;
        if (outcome.Ending is CopyRefreshEnding.Busy && outcome.RetryAfter is { } wait)
        {
            next = now + wait;
        }
        else if (_failures > 0)
        {
            next = now + CopyTiming.BackOff(_failures);
        }
        else if (CopyTiming.OffersDeparture(meta, now) || meta?.BuiltAtUtc is not { } built)
        {
            next = CopyTiming.AfterQuietBand(now + CopyTiming.FirstBackOff);
        }
        else
        {
            next = CopyTiming.NextRegular(built, account);
        }

        var due = next - now;
        if (due < TimeSpan.Zero)
        {
            due = TimeSpan.Zero;
        }

        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            _timer?.Dispose();
            _timer = _clock.CreateTimer(_ => _ = OnTimerAsync(), null, due, Timeout.InfiniteTimeSpan);
        }
    }

    private async Task OnTimerAsync()
    {
        try
        {
            await RunAsync(mode: null, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("The copy's scheduled refresh failed ({Exception})", ex.GetType().Name);
        }
    }

    private void OnStampChanged() => _ = OnTimerAsync();

    private async Task<CopyMeta?> ReadMetaAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var read = await _meta.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        return read.Found ? read.Value : null;
    }

    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    public void Dispose()
    {
        if (_stamps is not null)
        {
            _stamps.Changed -= OnStampChanged;
        }

        lock (_gate)
        {
            _disposed = true;
            _timer?.Dispose();
            _timer = null;
        }
    }
}
