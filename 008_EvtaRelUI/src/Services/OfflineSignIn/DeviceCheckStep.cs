using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Offline;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Runs the device check during the catch-up after sign-in. It reads the offline enrolment and records it in the index of
/// offline enrolments, then asks the device check. A lost answer is asked again after a short wait, up to
/// <see cref="Attempts"/> tries. When the check completes, the step runs the copy's housekeeping and sends any pending PIN key
/// replacement.
/// </summary>
public sealed class DeviceCheckStep : IAfterSignInStep
{
    /// <summary>How long to wait before asking again when the answer did not come.</summary>
    public static readonly TimeSpan RetryAfter = TimeSpan.FromSeconds(60);

    /// <summary>How much the retry is held back in the quiet band, <i>after</i> the stall clears - each copy's own draw over
    /// the minute from that clearing, so the retries that stacked on the same boundary fall apart rather than arriving at the
    /// server together.</summary>
    public static readonly TimeSpan BandSpread = TimeSpan.FromMinutes(1);

    /// <summary>How many times the check is asked: one try and two retries. Only an answer that did not complete is asked
    /// again.</summary>
    public const int Attempts = 3;
    private readonly TimeProvider _clock;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IOfflineEnrolmentIndex _index;
    private readonly DeviceCheckClient _checks;
    private readonly OfflineCopyHousekeeping _housekeeping;
    private readonly OfflinePinChange _pinChange;
    private readonly Func<double> _random;
    private readonly ILogger<DeviceCheckStep>? _logger;
    private readonly Outbox? _outbox;

    public DeviceCheckStep(IOfflineEnrolmentStore enrolments, IOfflineEnrolmentIndex index, DeviceCheckClient checks,
        OfflineCopyHousekeeping housekeeping, OfflinePinChange pinChange, ILogger<DeviceCheckStep>? logger = null,
        TimeProvider? clock = null, Func<double>? random = null, Outbox? outbox = null)
    {
        _enrolments = enrolments;
        _index = index;
        _checks = checks;
        _housekeeping = housekeeping;
        _pinChange = pinChange;
        _logger = logger;
        _outbox = outbox;
        _clock = clock ?? TimeProvider.System;
        _random = random ?? Random.Shared.NextDouble;
    }

    /// <summary>Three to nine minutes past the hour - the band retries are kept out of.</summary>
    public static bool InStallBand(DateTimeOffset at)
    {
        // The minute is taken in UTC, so the band is the same for every copy whatever its local
        // offset. A zone with a half-hour offset would otherwise see the band at a different local
        // minute.
        var minute = at.ToUniversalTime().Minute;
        return minute is >= 3 and <= 9;
    }

    /// <summary>
    /// The wait before the next try: a minute normally, or until the 10-minute boundary plus up to a minute - always at
    /// least the minute, so a check that fails just before the boundary is not retried into the band it was deferred out of.
    /// </summary>
    public static TimeSpan WaitBeforeNextTry(DateTimeOffset failedAt, double random)
    {
        // Outside minutes 3 to 9 the wait is always the plain minute, whatever the draw.
        if (!InStallBand(failedAt)) return RetryAfter;
        var at = failedAt.ToUniversalTime();
        // This is the 10-minute mark of the same UTC hour. Since the band ends at minute 9, it is
        // always ahead of the failure.
        var boundary = new DateTimeOffset(at.Year, at.Month, at.Day, at.Hour, 10, 0, TimeSpan.Zero);
        // A failure at 12:05:30 with a draw of 0.5 waits 4:30 plus 0:30, which is 5:00. The clamp
        // keeps the spread within 0 to one minute even if the random source strays.
        var wait = boundary - at + BandSpread * Math.Clamp(random, 0, 1);
        // A failure at 12:09:50 with a draw of 0 would wait only 10 s. The floor lifts that to 60
        // s, so no try comes sooner than RetryAfter.
        return wait > RetryAfter ? wait : RetryAfter;
    }

    public int Order => 10;

    public string Name => "device-check";

    public async Task<AfterSignInResult> RunAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        var read = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (read.Outcome == OfflineReadOutcome.Damaged)
        {
            //Damaged is retried at the next sign-in
            _logger?.LogInformation("The offline enrolment could not be read after sign-in; the rest of the run waits for the next sign-in");
            return AfterSignInResult.StartOver;
        }
        // With no enrolment there is nothing to check, so the index, housekeeping and PIN steps
        // are skipped and sign-in carries on.
        if (!read.Found) return AfterSignInResult.Proceed;

        //The index of offline enrolments is kept up to date before the check asks. A failure is only logged.
        var index = await _index.AddAsync(account, cancellationToken).ConfigureAwait(false);
        if (!index.Kept) _logger?.LogInformation("The index of offline enrolments was not kept ({Why})", index.Why);

        var outcome = await _checks.CheckAsync(read.Value, withSession: true, cancellationToken).ConfigureAwait(false);
        // The first try has already been made, so counting starts at 2. With Attempts = 3 that
        // gives at most two retries, and only a NotComplete ending retries.
        for (var attempt = 2; outcome.Ending == DeviceCheckEnding.NotComplete && attempt <= Attempts; attempt++)
        {
            //The wait is a minute when the failure was outside the stall band, or - when it was inside - until just past the
            //stall clears plus a draw over the following minute (see WaitBeforeNextTry).
            await Task.Delay(WaitBeforeNextTry(_clock.GetUtcNow(), _random()), _clock, cancellationToken).ConfigureAwait(false);
            outcome = await _checks.CheckAsync(read.Value, withSession: true, cancellationToken).ConfigureAwait(false);
        }
        if (outcome.Ending == DeviceCheckEnding.NotComplete)
        {
            _logger?.LogInformation("The device check after sign-in could not complete in {Attempts} tries; the rest of the run waits for the next sign-in", Attempts);
            return AfterSignInResult.StartOver;
        }

        //Compare the copy before the answer was acted on with after, and tell the sends when re-association changed.
        var status = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        var wasReAssociated = read.Value.Status == OfflineDeviceStatus.ReAssociated;
        var isReAssociated = status.Found && status.Value?.Status == OfflineDeviceStatus.ReAssociated;
        if (wasReAssociated != isReAssociated) _outbox?.SendsMayHaveChanged();
        // A re-associated or unreadable copy makes the next sign-in start over. Housekeeping and
        // the PIN key send are then never run against it.
        if (outcome is { Ending: DeviceCheckEnding.Answered, Status: OfflineDeviceStatus.ReAssociated }
            || status.Outcome == OfflineReadOutcome.Damaged || isReAssociated) return AfterSignInResult.StartOver;

        await _housekeeping.RunAsync(account, cancellationToken).ConfigureAwait(false);

        //The pin-key-replace runs after the housekeeping.
        if (status.Found && status.Value.PinKeyReplacePending)
            await _pinChange.SendPendingAsync(account, cancellationToken).ConfigureAwait(false);
        return AfterSignInResult.Proceed;
    }
}
