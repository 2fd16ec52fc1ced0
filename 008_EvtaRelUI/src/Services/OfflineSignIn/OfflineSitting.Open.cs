using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed partial class OfflineSitting
{
    /// <summary>
    /// The last step of an open, once the PIN has opened the key ring: opens the copy with the
    /// ring and makes the sitting this copy's. A lock that came during the open leaves the
    /// sitting locked; a close that came during it drops the copy.
    /// </summary>
    private async Task<SittingOpenOutcome> OpenCopyAsync(
        OfflineAccount account, OfflineEnrolmentRecord enrolment, SittingPreflight preflight,
        UnlockOutcome unlock, OfflineSittingPhase startPhase, int epoch, int closeEpoch,
        CancellationToken cancellationToken)
    {
        var opened = await _copies.OpenAsync(account, unlock.Ring!, cancellationToken).ConfigureAwait(false);
        if (!opened.Succeeded || opened.Value is not { } copy)
        {
            if (opened.Failure is { } failure && NeverOpens.Contains(failure))
            {
                await SetRingAsideAsync(account, failure, cancellationToken).ConfigureAwait(false);
            }

            _logger?.LogWarning("The offline copy did not open ({Failure})", opened.Failure);
            return new SittingOpenOutcome(SittingOpenEnding.Refused,
                OfflineSittingChecks.SentenceFor(SittingRefusal.CopyNotReadable), SittingRefusal.CopyNotReadable);
        }

        bool lockedMeanwhile;
        lock (_gate)
        {
            // Closed while opening: the copy is not kept, and the sitting stays as the close left it.
            if (_closeEpoch != closeEpoch || _disposed)
            {
                copy.Dispose();
                return new SittingOpenOutcome(SittingOpenEnding.Ended, null);
            }

            lockedMeanwhile = _lockEpoch != epoch;
            _account = account;
            _enrolment = enrolment;
            _meta = preflight.Meta;
            _usableUntil = preflight.UsableUntilUtc;
            _asOf = copy.AsOf;
            _lastActivity = _clock.GetTimestamp();
            if (lockedMeanwhile)
            {
                // The account and meta stay so the same PIN can re-enter; the copy does not.
                _phase = OfflineSittingPhase.Locked;
            }
            else
            {
                _copy = copy;
                _phase = OfflineSittingPhase.Unlocked;
            }
        }

        if (lockedMeanwhile) copy.Dispose();
        // A re-entry keeps the listening it already had.
        if (startPhase == OfflineSittingPhase.None) StartListening();
        RaiseChanged();
        _logger?.LogInformation("The offline sitting opened{Locked}", lockedMeanwhile ? " and locked meanwhile" : string.Empty);
        return new SittingOpenOutcome(
            lockedMeanwhile ? SittingOpenEnding.LockedMeanwhile : SittingOpenEnding.Opened, string.Empty,
            SittingRefusal.None, unlock);
    }
}
