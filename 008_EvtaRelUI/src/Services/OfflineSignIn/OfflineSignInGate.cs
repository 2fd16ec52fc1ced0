/*
 * Decides what the sign-in screen offers for an account that may sign in offline: password only,
 * offline sign-in switched off, a prompt to the user, or a PIN. DecideAsync finds the enrolment by
 * matching a hashed username, and DecideAtCoverAsync reads it directly by account. Both hand the
 * record to DecideForAsync, which runs the device check first, then the sitting option, an
 * optional revocation check and the sitting preflight before it offers a PIN. For the signed-out
 * cover, a per-account outage start time is kept under a lock, so the PIN is held back until the
 * outage has lasted long enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.Extensions.Logging;

#nullable enable

namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed class OfflineSignInGate : IOfflineSignInGate
{
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IOfflineLocalKeys _keys;
    private readonly DeviceCheckClient _checks;
    private readonly OfflineCopyHousekeeping _housekeeping;
    private readonly OfflineSittingChecks _sittingChecks;
    private readonly IConnectionState _connection;
    private readonly OfflineSittingOptions _options;
    private readonly TimeProvider _clock;
    private readonly object _coverGate = new();
    /// <summary>
    /// Per account, the timestamp when the current signed-out outage began and when the cover last
    /// asked. These are TimeProvider timestamps, compared only through GetElapsedTime, and are
    /// guarded by _coverGate.
    /// </summary>
    private readonly Dictionary<OfflineAccount, (long Began, long LastAsk)> _coverOutage = new();
    private readonly ILogger<OfflineSignInGate>? _logger;
    private readonly IRevocationGate? _revocation;

    public OfflineSignInGate(
        IOfflineEnrolmentStore enrolments, IOfflineLocalKeys keys, DeviceCheckClient checks,
        OfflineCopyHousekeeping housekeeping, OfflineSittingChecks sittingChecks,
        IConnectionState connection, OfflineSittingOptions options,
        TimeProvider? clock = null, ILogger<OfflineSignInGate>? logger = null,
        IRevocationGate? revocation = null)
    {
        _enrolments = enrolments;
        _keys = keys;
        _checks = checks;
        _housekeeping = housekeeping;
        _sittingChecks = sittingChecks;
        _connection = connection;
        _options = options;
        _logger = logger;
        _revocation = revocation;
        // With no clock passed in, the system clock supplies both the wall time and the
        // elapsed-time timestamps.
        _clock = clock ?? TimeProvider.System;
    }

    public async Task<OfflineSignInDecision> DecideAsync(
        string username, Guid? tenantId = null, CancellationToken cancellationToken = default)
    {
        // A username that fails normalisation skips the enrolment search entirely; the normalised
        // value is discarded, and FindAsync works with the raw input.
        if (!OfflineUsername.TryNormalise(username, out _))
        {
            return OfflineSignInDecision.PasswordOnly;
        }

        OfflineEnrolmentRecord? enrolment = await FindAsync(username, tenantId, cancellationToken)
                .ConfigureAwait(false);
        return enrolment is null
            ? OfflineSignInDecision.PasswordOnly
            : await DecideForAsync(enrolment, false, cancellationToken).ConfigureAwait(false);
    }

    public async Task<OfflineSignInDecision> DecideAtCoverAsync(
        OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // The status is read once, so the same value drives forgetting the outage, the ask check
        // and the signedOutCover flag.
        ConnectionStatus seen = _connection.Status;
        // Any status other than a sign-out by Raldalio ends the outage being tracked, so a later
        // sign-out starts timing from zero.
        if (seen != ConnectionStatus.SignedOutByRaldalio)
        {
            ForgetCoverOutage(account);
        }

        if (!SittingRules.CoverMayAsk(seen, _connection.Since, _clock.GetUtcNow()))
        {
            return OfflineSignInDecision.PasswordOnly;
        }

        // The record is looked up by account, with no username matching.
        OfflineRecordRead<OfflineEnrolmentRecord> read = await _enrolments.ReadAsync(account, cancellationToken)
                .ConfigureAwait(false);
        return read.Found
            ? await DecideForAsync(
                    read.Value!, seen == ConnectionStatus.SignedOutByRaldalio, cancellationToken)
                .ConfigureAwait(false)
            : OfflineSignInDecision.PasswordOnly;
    }

    private async Task<OfflineSignInDecision> DecideForAsync(
        OfflineEnrolmentRecord enrolment, bool signedOutCover, CancellationToken cancellationToken)
    {
        OfflineAccount account = enrolment.Account;
        // The device check runs before the outage test because CoverOutageLongEnough needs its
        // ending.
        DeviceCheckOutcome check = await _checks.CheckAsync(enrolment, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

        // While the cover shows a sign-out by Raldalio, the PIN is held back until the outage has
        // lasted long enough, so a brief drop does not offer offline sign-in at once.
        if (signedOutCover && !CoverOutageLongEnough(account, check))
        {
            // The password-only result still carries the account and the check ending.
            return OfflineSignInDecision.PasswordOnly with { Account = account, Check = check.Ending };
        }

        // Each listed ending returns here; any other ending, such as NotComplete, falls through to
        // the sitting checks below.
        switch (check.Ending)
        {
            // The guarded case must come before the plain Answered case, because the first
            // matching case wins.
            case DeviceCheckEnding.Answered when check.Status is OfflineDeviceStatus.Suspended
                                                     or OfflineDeviceStatus.Retired
                                                     or OfflineDeviceStatus.Withdrawn:
                await _housekeeping.RunAsync(account, cancellationToken).ConfigureAwait(false);
                return new OfflineSignInDecision(OfflineSignInChoice.Off,
                                                 "Offline sign-in is off on this computer. Sign in online to see why.",
                                                 account, null, null, check.Status,
                                                 SittingRefusal.None, check.Ending);
            // Any other answered status, a refusal or a missing route sends the user to their
            // password, and housekeeping still runs first.
            case DeviceCheckEnding.Answered:
            case DeviceCheckEnding.Refused:
            case DeviceCheckEnding.NoSuchRoute:
                await _housekeeping.RunAsync(account, cancellationToken).ConfigureAwait(false);
                return new OfflineSignInDecision(OfflineSignInChoice.AskUser,
                                                 "Raldalio is answering. Sign in with your password.",
                                                 account, null, null, null,
                                                 SittingRefusal.None, check.Ending);
            // Neither this case nor NotSigned runs housekeeping.
            case DeviceCheckEnding.NoDeviceKey:
                return new OfflineSignInDecision(OfflineSignInChoice.AskUser,
                                                 "Offline sign-in is not set up on this computer. Sign in online to set a PIN.",
                                                 account, null, null, null,
                                                 SittingRefusal.NotSetUp, check.Ending);
            case DeviceCheckEnding.NotSigned:
                return new OfflineSignInDecision(OfflineSignInChoice.AskUser,
                                                 "The offline copy could not be read just now. Try again.",
                                                 account, null, null, null,
                                                 SittingRefusal.CouldNotRead, check.Ending);
        }

        // This point is reached only for endings the switch did not handle.
        if (!_options.SittingEnabled)
        {
            return OfflineSignInDecision.PasswordOnly with { Account = account, Check = check.Ending };
        }

        // With no revocation gate supplied, this check is skipped and counts as not stopped.
        bool stopped = _revocation is not null
                       && await _revocation.StopsAsync(enrolment, cancellationToken).ConfigureAwait(false);
        if (stopped)
        {
            // A stop from the revocation gate is reported with the Withdrawn status.
            return new OfflineSignInDecision(OfflineSignInChoice.Off,
                                             "Offline sign-in is off on this computer. Sign in online to see why.",
                                             account, null, null, OfflineDeviceStatus.Withdrawn,
                                             SittingRefusal.None, check.Ending);
        }

        // Housekeeping runs before the preflight, so the preflight sees the account after it.
        await _housekeeping.RunAsync(account, cancellationToken).ConfigureAwait(false);
        SittingPreflight preflight = await _sittingChecks.BeforePinAsync(account, false, cancellationToken)
                .ConfigureAwait(false);
        if (!preflight.Allowed)
        {
            return new OfflineSignInDecision(OfflineSignInChoice.AskUser, preflight.Sentence, account,
                                             preflight.AsOfUtc, preflight.UsableUntilUtc, null,
                                             preflight.Refusal, check.Ending);
        }

        // The offer shows the as-of time, or the usable-until time when the preflight gives none;
        // both uses of ! assume an allowed preflight carries UsableUntilUtc.
        DateTime asOf = preflight.AsOfUtc ?? preflight.UsableUntilUtc!.Value;
        return new OfflineSignInDecision(OfflineSignInChoice.OfferPin,
                                         OfflineSittingWording.OfferPin(asOf, preflight.UsableUntilUtc!.Value,
                                                                        _clock.GetUtcNow()),
                                         account, asOf, preflight.UsableUntilUtc, null,
                                         SittingRefusal.None, check.Ending);
    }

    /// <summary>
    /// Returns whether the signed-out cover may go on to the normal decision. If asks come at 0 s
    /// and 10 s and each arrives within CoverAskGap of the one before, began stays at 0 and 10 s is
    /// judged. If the second ask comes later than CoverAskGap, began resets to that ask and zero is
    /// judged.
    /// </summary>
    private bool CoverOutageLongEnough(OfflineAccount account, DeviceCheckOutcome check)
    {
        // The timestamp is taken before the lock, so time spent waiting for it does not count
        // toward the outage.
        long now = _clock.GetTimestamp();
        lock (_coverGate)
        {
            // Only an unfinished device check counts toward the signed-out outage; any finished
            // check lets the decision go ahead, and a reply from Raldalio also ends the outage
            // being tracked.
            if (check.Ending != DeviceCheckEnding.NotComplete)
            {
                if (check.RaldalioAnswered)
                {
                    _coverOutage.Remove(account);
                }

                return true;
            }

            (long began, long lastAsk) = _coverOutage.TryGetValue(account, out (long Began, long LastAsk) seen)
                    && _clock.GetElapsedTime(seen.LastAsk, now) <= SittingRules.CoverAskGap
                ? (seen.Began, now)
                : (now, now);
            // LastAsk is refreshed on every unfinished check, so a steady run of asks keeps the
            // same outage alive.
            _coverOutage[account] = (began, now);
            return SittingRules.CoverOutageLongEnough(_clock.GetElapsedTime(began, now));
        }
    }

    private void ForgetCoverOutage(OfflineAccount account)
    {
        // The lock is needed because cover decisions for accounts can overlap and share one
        // dictionary.
        lock (_coverGate)
        {
            _coverOutage.Remove(account);
        }
    }

    /// <summary>
    /// Returns the matching enrolment, preferring the tenant match and otherwise the newest;
    /// returns null when nothing matches.
    /// </summary>
    private async Task<OfflineEnrolmentRecord?> FindAsync(
        string username, Guid? tenantId, CancellationToken cancellationToken)
    {
        List<OfflineEnrolmentRecord> matches = new();
        IReadOnlyList<OfflineEnrolmentRecord> enrolments = await _enrolments.ListAsync(cancellationToken)
                .ConfigureAwait(false);
        foreach (OfflineEnrolmentRecord record in enrolments)
        {
            byte[]? naming = await _keys.NamingKeyAsync(record.Account, OfflineKeyUse.Signing,
                                                       cancellationToken).ConfigureAwait(false);
            if (naming is null)
            {
                // An account without a naming key cannot be matched and is skipped.
                continue;
            }

            try
            {
                using NamingHasher hasher = new(naming);
                if (OfflineUsername.Matches(hasher, username, record.UsernameHash))
                {
                    matches.Add(record);
                }
            }
            finally
            {
                // The key bytes are zeroed in finally, so they are cleared even when hashing
                // throws.
                CryptographicOperations.ZeroMemory(naming);
            }
        }

        if (matches.Count > 1)
        {
            // Only the count is logged, not the username.
            _logger?.LogInformation("{Count} offline enrolments on this computer share a username", matches.Count);
        }

        // A tenant match is tried first, and only when tenantId is given. Otherwise the latest
        // EnrolledAtUtc wins: with two matches and a null tenantId, the record enrolled later is
        // returned.
        return matches.FirstOrDefault(record => tenantId is not null && record.TenantId == tenantId)
               ?? matches.OrderByDescending(record => record.EnrolledAtUtc).FirstOrDefault();
    }
}
