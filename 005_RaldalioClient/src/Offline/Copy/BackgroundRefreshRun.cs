using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// One pass of the background refresh: every enrolment the app has on this device
/// refreshed within a time limit. The run is idle work - nobody is waiting on it -
/// so anything it cannot do now is left for the next time; it is never a reason
/// to give up.
/// </summary>
public sealed class BackgroundRefreshRun
{
    /// <summary>
    /// The budget of one run when the caller gives none. Work the run does not
    /// finish is left for the next run.
    /// </summary>
    public static readonly TimeSpan Limit = TimeSpan.FromSeconds(50);

    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly ICopySignedRefresh _refresh;
    private readonly ICopyMetaStore _meta;
    private readonly TimeProvider _clock;
    private readonly ILogger<BackgroundRefreshRun>? _logger;
    private readonly ICopyRefreshStop? _stop;

    public BackgroundRefreshRun(
        IOfflineEnrolmentStore enrolments,
        ICopySignedRefresh refresh,
        ICopyMetaStore meta,
        TimeProvider? clock = null,
        ILogger<BackgroundRefreshRun>? logger = null,
        ICopyRefreshStop? stop = null)
    {
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _refresh = refresh ?? throw new ArgumentNullException(nameof(refresh));
        _meta = meta ?? throw new ArgumentNullException(nameof(meta));
        _clock = clock ?? TimeProvider.System;
        _stop = stop;
        _logger = logger;
    }

    /// <summary>The stop record whose covered enrolments the run leaves alone, if any.</summary>
    public ICopyRefreshStop? Stop => _stop;

    /// <summary>
    /// Refreshes the enrolments, stopping when the time is up and saying how
    /// far it got. Narrow when <c>narrowOnly</c> is set; otherwise the given
    /// <c>mode</c>, or the mode that is due for each enrolment.
    /// <c>standAside</c> is handed to each enrolment's refresh.
    /// </summary>
    public async Task<BackgroundRefreshSummary> RunAsync(
        TimeSpan? limit = null,
        bool narrowOnly = false,
        CancellationToken cancellationToken = default,
        Func<bool>? standAside = null,
        OfflineAccount? only = null,
        string? mode = null)
    {
        // A mode given here overrides the per-enrolment choice for every enrolment, so anything
        // but a known mode name is refused before any work starts.
        if (mode is not null && !CopySyncModes.IsMode(mode))
            throw new ArgumentException("A refresh is narrow or full.", nameof(mode));

        // A run must stop at its own limit, and the caller is told it did;
        // cancelling the run cancels the current attempt too.
        // The caller's budget, when it gave one; a run given no budget keeps Limit.
        using var timeBox = new CancellationTokenSource(limit ?? Limit, _clock);
        // One token carries both stops; the catches below tell them apart by asking timeBox and
        // the caller's token directly, since the linked token alone cannot say which fired.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeBox.Token);
        var token = linked.Token;

        IReadOnlyList<OfflineEnrolmentRecord> listed;
        try
        {
            // Filtering happens after listing, so an account with no enrolment gives an empty list
            // and a summary of all zeros that is not out of time.
            listed = await _enrolments.ListAsync(token).ConfigureAwait(false);

            // Only the one account's enrolment when asked for.
            if (only is { } one)
                listed = listed.Where(enrolment => enrolment.Account == one).ToList();
        }
        catch (OperationCanceledException) when (timeBox.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // Too slow to ask the store what it holds: nothing is known, and the
            // run says it ran out of time rather than pretending it finished.
            return new BackgroundRefreshSummary(0, 0, 0, 0, true);
        }

        var refreshed = 0;
        var skipped = 0;
        var failed = 0;

        foreach (var enrolment in listed)
        {
            // Checked only between enrolments; an enrolment already under way is stopped by the
            // token passed into its own refresh instead.
            if (token.IsCancellationRequested)
            {
                // The caller's own stop reads as one; running out of time does
                // not - whatever is still to be done stays on the device.
                cancellationToken.ThrowIfCancellationRequested();
                // Enrolled is the full listed count, so enrolled minus refreshed, skipped and
                // failed is how many were never reached, e.g. 5 listed, 2 refreshed, 0 skipped, 0
                // failed leaves 3 untouched.
                return Done(listed.Count, refreshed, skipped, failed, outOfTime: true);
            }

            // Only an active device is refreshed.
            if (enrolment.Status != OfflineDeviceStatus.Active)
            {
                skipped++;
                continue;
            }

            // A copy the stop record covers is not refreshed here.
            if (_stop?.Covers(enrolment) == true)
            {
                skipped++;
                continue;
            }

            try
            {
                // narrowOnly wins over an explicit mode, and only when both are absent is the meta
                // store read, so a metered run never reads meta.
                var refreshMode = narrowOnly
                    ? "narrow"
                    : mode ?? await ModeAsync(enrolment.Account, token).ConfigureAwait(false);

                var outcome = await _refresh.RunSignedAsync(enrolment.Account, refreshMode, token, standAside)
                    .ConfigureAwait(false);
                switch (outcome.Ending)
                {
                    case CopyRefreshEnding.Done: refreshed++; break;
                    case CopyRefreshEnding.Skipped: skipped++; break;
                    // Any ending other than Done or Skipped counts as not refreshed, including
                    // endings added later.
                    default: failed++; break;
                }
            }
            catch (OperationCanceledException) when (timeBox.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                // Out of time in the middle of an enrolment's refresh.
                failed++;
                // The interrupted enrolment counts as failed, not skipped, so the counts still add
                // up to those reached.
                return Done(listed.Count, refreshed, skipped, failed, outOfTime: true);
            }
        }

        return Done(listed.Count, refreshed, skipped, failed, outOfTime: false);
    }

    private BackgroundRefreshSummary Done(int enrolled, int refreshed, int skipped, int failed, bool outOfTime)
    {
        _logger?.LogInformation(
            "Background refresh: {Enrolled} enrolled, {Refreshed} refreshed, {Skipped} skipped, {Failed} not refreshed, out of time {OutOfTime}",
            enrolled, refreshed, skipped, failed, outOfTime);
        return new BackgroundRefreshSummary(enrolled, refreshed, skipped, failed, outOfTime);
    }

    /// <summary>
    /// Which refresh an enrolment gets on this turn: narrow inside the quiet
    /// band; otherwise full when the meta record (or its absence) says a full
    /// refresh is due, else narrow.
    /// </summary>
    private async Task<string> ModeAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        // The same instant drives both the quiet-band check and the full-due check, so they cannot
        // disagree across a band edge.
        var now = _clock.GetUtcNow().UtcDateTime;
        if (CopyTiming.InQuietBand(now))
            return "narrow";
        var meta = await _meta.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        // A missing meta record is passed on as null and left to FullDue to judge, rather than
        // being treated as "not due".
        var metaValue = meta.Found ? meta.Value : null;
        return CopyTiming.FullDue(metaValue, now) ? "full" : "narrow";
    }
}
