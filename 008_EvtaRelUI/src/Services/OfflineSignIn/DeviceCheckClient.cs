using System.Text.Json;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// <para>
/// The device check's one round trip: ask a host whether this device may keep its offline copy,
/// sign the question with the device's key, and record what comes back against the copy.
/// It touches no UI. <see cref="AskAsync"/> asks and records; the caller decides what to show and
/// runs <see cref="ActAsync"/> with what it showed.
/// </para>
/// <para>
/// A reply that carries an unknown status is treated as refused and decides nothing — the copy,
/// the flags and the entries keep their state. The answer's server time is recorded beside the
/// copy's other facts.
/// </para>
/// </summary>
public sealed class DeviceCheckClient
{
    /// <summary>
    /// The whole time this device waits for an answer: the challenge and the check share it.
    /// </summary>
    public static readonly TimeSpan Budget = TimeSpan.FromSeconds(4);

    /// <summary>
    /// How close together two checks' answers land and still count as one outing whose order the
    /// times cannot settle: an answer inside this window behind one already recorded is not
    /// recorded over it (<see cref="Superseded"/>).
    /// </summary>
    public static readonly TimeSpan OverlapWindow = TimeSpan.FromMinutes(2);

    /// <summary>The code the application sends when a device check could not be completed; this client
    /// files it as not complete.</summary>
    internal const string CheckIncompleteCode = "CHECK_INCOMPLETE";

    private readonly IOfflineDeviceClient _client;
    private readonly IDeviceSignerSource _signers;
    private readonly IDevicePostureReader _posture;
    private readonly IHeldWorkCounts _counts;
    private readonly ICopyStore _copies;
    private readonly ICopyMetaStore _meta;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly IKeyVault _vault;
    private readonly IOfflineCopyEraser _eraser;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly OfflineBuild _build;
    private readonly TimeProvider _clock;
    private readonly ILogger<DeviceCheckClient> _logger;
    private readonly IOfflineEpochObserver _epochs;
    /// <summary>
    /// This is a single slot, so only one RecordAsync runs at a time on this instance.
    /// </summary>
    private readonly SemaphoreSlim _recording = new(1, 1);

    /// <summary>Raised when an answer was NOT recorded against the enrolment although the write should
    /// have changed its status, so a screen can re-read and decide again. Listeners are called one by one:
    /// one that fails is logged and never stops the rest, and never the check either.</summary>
    public event Action<OfflineAccount> AnswerNotRecorded;

    /// <summary>Raised when a recorded answer left the device active and did not say to erase the copy,
    /// carrying whether the host asked for the copy to be refreshed now. Listeners are called one by one:
    /// one that fails is logged and never stops the rest, and never the check either.</summary>
    public event Action<OfflineAccount, bool> RefreshNowHeard;

    /// <summary>
    /// <param name="copies">Supplies the copy's status for the question's body.</param>
    /// <param name="meta">Keeps the answer's server time and cap beside the copy's other facts. Best-effort.</param>
    /// <param name="enrolments">Records the status the answer gives and the moment it was given, unless the
    /// answer is superseded (<see cref="Superseded"/>).</param>
    /// <param name="files">Together with <paramref name="keys"/>, reads and writes this computer's own record of
    /// the answer's floors. Best-effort.</param>
    /// <param name="keys">See <paramref name="files"/>.</param>
    /// <param name="eraser">Erases the copy when the answer says to (<see cref="ActAsync"/>).</param>
    /// <param name="session">Supplies the session the check may ride on.</param>
    /// <param name="viewingAs">While viewing as another, the check does not ride on the session.</param>
    /// <param name="clock">Supplies the time the request carries and the budget the round trips are
    /// measured in; the system clock unless a test supplies its own.</param>
    /// <param name="build">The version named to the host in every request; defaults to the current build.</param>
    /// <param name="signers">Supplies the device's signer in effect at the moment of the ask.</param>
    /// <param name="vault">Deletes the PIN key on an erase verdict, and reads the device's public key when no
    /// signer can be had.</param>
    /// <param name="epochs">Passes the answer's epoch on. Best-effort: a reply without an epoch, or an
    /// observer that fails, changes nothing.</param>
    /// </summary>
    public DeviceCheckClient(
        IOfflineDeviceClient client,
        IDeviceSignerSource signers,
        IDevicePostureReader posture,
        IHeldWorkCounts counts,
        ICopyStore copies,
        ICopyMetaStore meta,
        IOfflineEnrolmentStore enrolments,
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        IKeyVault vault,
        IOfflineCopyEraser eraser,
        ISessionStorage session,
        IViewingAs viewingAs,
        OfflineBuild build = null,
        TimeProvider clock = null,
        ILogger<DeviceCheckClient> logger = null,
        IOfflineEpochObserver epochs = null)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _signers = signers ?? throw new ArgumentNullException(nameof(signers));
        _posture = posture ?? throw new ArgumentNullException(nameof(posture));
        _counts = counts ?? throw new ArgumentNullException(nameof(counts));
        _copies = copies ?? throw new ArgumentNullException(nameof(copies));
        _meta = meta ?? throw new ArgumentNullException(nameof(meta));
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _vault = vault ?? throw new ArgumentNullException(nameof(vault));
        _eraser = eraser ?? throw new ArgumentNullException(nameof(eraser));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _build = build ?? OfflineBuild.Current;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        _epochs = epochs;
    }

    /// <summary>
    /// One round trip and its action: ask the check and act on the answer in one go.
    /// </summary>
    public async Task<DeviceCheckOutcome> CheckAsync(
        OfflineEnrolmentRecord enrolment,
        bool withSession = false,
        CancellationToken cancellationToken = default)
    {
        // ActAsync only acts on an Answered outcome that says to erase. Every other ending passes
        // through unchanged.
        DeviceCheckOutcome outcome = await AskAsync(enrolment, withSession, cancellationToken).ConfigureAwait(false);
        return await ActAsync(enrolment, outcome, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Asks the host whether this device may keep the copy, records the answer against the enrolment, and
    /// returns it — <see cref="DeviceCheckEnding.Answered"/> with the verdict, else the ending that says why
    /// no answer was heard. <paramref name="withSession"/> is whether the request may ride on the session;
    /// running over <see cref="Budget"/> counts as not complete.
    /// </summary>
    public async Task<DeviceCheckOutcome> AskAsync(
        OfflineEnrolmentRecord enrolment,
        bool withSession,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(enrolment);
        OfflineAccount account = enrolment.Account;

        byte[] body = await BodyAsync(account, cancellationToken).ConfigureAwait(false);

        ISigner signer = await _signers.CurrentAsync(cancellationToken).ConfigureAwait(false);
        if (signer is null)
        {
            return DeviceCheckOutcome.Of(await NoSignerAsync(cancellationToken).ConfigureAwait(false));
        }

        // A signer whose key is not the one the enrolment names cannot be answered for this enrolment.
        if (!string.Equals(
            signer.PublicKeyId.ToString(), enrolment.DeviceKeyId, System.StringComparison.Ordinal))
        {
            return DeviceCheckOutcome.Of(DeviceCheckEnding.NoDeviceKey);
        }

        // The request rides on the session only when asked to, while no one is viewing as another, and
        // when the session belongs to the enrolment's own account.
        Guid? session = withSession && !_viewingAs.IsViewingAs
            && OfflineAccount.Of(_session) == account ? _session.SessionId : null;

        long started = _clock.GetTimestamp();
        DeviceCall<DeviceChallengeResponse> challenge =
            await _client.ChallengeAsync(enrolment.DeviceId, Budget, cancellationToken).ConfigureAwait(false);
        // The budget left for the check is measured from before the challenge, whether or not the
        // challenge succeeded. For example, a challenge that took 3.2 s leaves 0.8 s of the 4 s
        // budget for the check itself.
        TimeSpan left = Budget - _clock.GetElapsedTime(started);
        if (!challenge.Succeeded)
        {
            return FromCall(challenge);
        }

        (DeviceRequestSignature signed, DeviceCheckEnding refusal) =
            await DeviceRequestSigning.SignAsync(
                DeviceRoutes.Check(enrolment.DeviceId),
                enrolment.DeviceId,
                challenge.Value.Nonce,
                body,
                signer,
                _clock.GetUtcNow().UtcDateTime,
                cancellationToken).ConfigureAwait(false);
        if (signed is null)
        {
            if (refusal == DeviceCheckEnding.NotSigned)
            {
                _logger?.LogWarning("The device key could not sign the device check just now");
            }

            // Refused keeps a code a caller can read; any other refusal has none.
            return DeviceCheckOutcome.Of(refusal, refusal == DeviceCheckEnding.Refused ? "BAD_NONCE" : null);
        }

        // The challenge may already have spent the budget.
        if (left <= TimeSpan.Zero)
        {
            return DeviceCheckOutcome.Of(DeviceCheckEnding.NotComplete);
        }

        DeviceCall<DeviceCheckResponse> call =
            await _client.CheckAsync(enrolment.DeviceId, body, signed, session, left, cancellationToken).ConfigureAwait(false);
        if (!call.Succeeded)
        {
            return FromCall(call);
        }

        DeviceCheckOutcome outcome = Read(call.Value);
        if (outcome.Ending != DeviceCheckEnding.Answered)
        {
            return outcome;
        }

        bool notRecorded = await RecordAsync(enrolment, outcome, cancellationToken).ConfigureAwait(false);
        // The epoch is passed on after recording, whether or not the answer was superseded or
        // written.
        await EpochSeenAsync(account, outcome, cancellationToken).ConfigureAwait(false);

        // Only an active device whose copy stays is told about a refresh.
        if (outcome.Status == OfflineDeviceStatus.Active && !outcome.EraseCopy)
        {
            RaiseRefreshNow(account, outcome.RefreshNow);
        }

        if (!notRecorded)
        {
            return outcome;
        }

        RaiseNotRecorded(account);
        // The outcome still carries the answer's verdict; NotRecorded only flags that the
        // enrolment did not take it.
        return outcome with { NotRecorded = true };
    }

    /// <summary>
    /// Acts on the answer of <see cref="AskAsync"/>: an erase verdict deletes the held PIN key for the
    /// account AND the copy itself, and the outcome records what was done (<c>false</c> where a removal
    /// failed). Any other verdict, or no answer at all, changes nothing and returns the same outcome.
    /// </summary>
    public async Task<DeviceCheckOutcome> ActAsync(
        OfflineEnrolmentRecord enrolment,
        DeviceCheckOutcome outcome,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(enrolment);
        ArgumentNullException.ThrowIfNull(outcome);

        if (outcome.Ending != DeviceCheckEnding.Answered || !outcome.EraseCopy)
        {
            return outcome;
        }

        // The vault's account is built from the enrolment's tenant and account ids, not from the
        // outcome.
        VaultAccount account = new(enrolment.TenantId, enrolment.AccountId);

        // Only Rejected, which includes the lost-or-stolen override, erases as LostOrStolen.
        // Terminated, or an Active answer that said to erase the copy, erases as Terminated.
        OfflineEraseReason reason = outcome.Status == OfflineDeviceStatus.Rejected
            ? OfflineEraseReason.LostOrStolen
            : OfflineEraseReason.Terminated;

        // Both removals run regardless, and a failing erase of the copy does not escape.
        VaultResult key = await _vault.DeletePinKeyAsync(account, cancellationToken).ConfigureAwait(false);

        bool copy = false;
        try
        {
            copy = await _eraser.EraseCopyAsync(account, reason, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger?.LogWarning(
                "The offline copy could not be erased after the device check answered {Status} ({Exception})",
                outcome.Status, exception.GetType().Name);
        }

        if (!key.Succeeded || !copy)
        {
            _logger?.LogWarning(
                "The device check answered {Status}; the erase did not finish (PIN key deleted: {Key}, copy erased: {Copy}) and runs again at the next check",
                outcome.Status, key.Succeeded, copy);
        }
        else
        {
            _logger?.LogInformation(
                "The device check answered {Status}: the PIN key and the offline copy are erased; held work is kept",
                outcome.Status);
        }

        // Both flags are set on every erase verdict, so a caller can tell a partial erase from a
        // full one.
        return outcome with { PinKeyDeleted = key.Succeeded, CopyErased = copy };
    }

    /// <summary>
    /// Passes the answer's epoch on to the observer, unless there is no observer or no epoch, or the
    /// answer erases the copy or ends the device. Best-effort: a failing observer is logged.
    /// </summary>
    private async Task EpochSeenAsync(OfflineAccount account, DeviceCheckOutcome outcome, CancellationToken cancellationToken)
    {
        if (_epochs is null || outcome.Epoch is null || outcome.EraseCopy || outcome.Status is OfflineDeviceStatus.Rejected or OfflineDeviceStatus.Terminated)
        {
            return;
        }

        try
        {
            await _epochs.SeenAsync(account, EpochSaid.Of(outcome.Epoch, outcome.EpochReason, outcome.ServerStart), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger?.LogWarning("The data set's epoch from the device check was not passed on ({Exception})", exception.GetType().Name);
        }
    }

    /// <summary>The check's body, built fresh per ask: the build's version, the device's posture, the
    /// held work counts and the copy's committed generation with its PIN key id. An input that cannot be
    /// read degrades: uncounted work counts as none, and an unreadable copy reports none.</summary>
    private async Task<byte[]> BodyAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        // The posture read is not guarded. A failure here ends the ask before any signer or
        // network call.
        DevicePosture posture = await _posture.ReadAsync(cancellationToken).ConfigureAwait(false);

        HeldWorkCounts counts;
        try
        {
            counts = await _counts.CountsAsync(account, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger?.LogWarning("The held work could not be counted for the device check ({Exception})", exception.GetType().Name);
            counts = HeldWorkCounts.None;
        }

        CopyStatus status;
        try
        {
            status = await _copies.StatusAsync(account, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger?.LogWarning("The offline copy's status could not be read for the device check ({Exception})", exception.GetType().Name);
            status = CopyStatus.None;
        }

        // A zero or negative committed generation is sent as 0. That also covers CopyStatus.None
        // after a failed read.
        int generation = status.CommittedGeneration > 0 ? status.CommittedGeneration : 0;

        // The PIN key id is only sent where a committed copy exists.
        string pinKeyId = generation > 0 ? status.Meta?.PinKeyId : null;

        var dto = new DeviceCheckRequest(
            _build.Version,
            OfflinePostureWire.From(posture),
            new DeviceCountsDto(counts.Waiting, counts.NeedsYou, 0, counts.OnOldKey),
            generation,
            pinKeyId);
        return OfflineCopyJson.Serialize(dto);
    }

    /// <summary>The ending when no signer can be had: no device key at all, or a key that could not be
    /// read just now.</summary>
    private async Task<DeviceCheckEnding> NoSignerAsync(CancellationToken cancellationToken)
    {
        // Only a missing key means the device has none. Any other vault error is treated as a key
        // that could not be read just now and may be tried again.
        VaultResult<byte[]> key = await _vault.GetDevicePublicKeyAsync(cancellationToken).ConfigureAwait(false);
        if (key.Error == VaultError.KeyMissing)
        {
            return DeviceCheckEnding.NoDeviceKey;
        }

        _logger?.LogWarning("The device key could not be read for the device check just now ({Error})", key.Error);
        return DeviceCheckEnding.NotSigned;
    }

    /// <summary>Maps the transport's ending (<see cref="DeviceCallEnding"/>): an unknown route stays that,
    /// no response and a reply the host could not complete are not complete, and everything else is a
    /// refusal carrying the host's code.</summary>
    private static DeviceCheckOutcome FromCall<T>(DeviceCall<T> call) where T : class => call.Ending switch
    {
        DeviceCallEnding.NoSuchRoute => DeviceCheckOutcome.Of(DeviceCheckEnding.NoSuchRoute),
        DeviceCallEnding.NoResponse => DeviceCheckOutcome.Of(DeviceCheckEnding.NotComplete),
        _ when CouldNotComplete(call) => DeviceCheckOutcome.Of(DeviceCheckEnding.NotComplete, call.Code),
        _ => DeviceCheckOutcome.Of(DeviceCheckEnding.Refused, call.Code),
    };

    /// <summary>A reply the host could not complete: its code is CHECK_INCOMPLETE, or its status is 500
    /// or above.</summary>
    private static bool CouldNotComplete<T>(DeviceCall<T> call) where T : class =>
        string.Equals(call.Code, CheckIncompleteCode, StringComparison.Ordinal)
        || call.Status is >= 500;

    /// <summary>
    /// Reads the reply body: the status token must be a known one, or the whole answer is discarded
    /// as refused; the floors and the epoch ride along untouched.
    /// </summary>
    private static DeviceCheckOutcome Read(DeviceCheckResponse answer)
    {
        // An unknown token returns before any field is read, so nothing in this answer reaches the
        // records, the epoch observer or the listeners.
        if (!DeviceRequestSigning.TryStatus(answer.Status, out OfflineDeviceStatus status))
        {
            return DeviceCheckOutcome.Of(DeviceCheckEnding.Refused, "UNKNOWN_STATUS");
        }

        // A device reported lost or stolen is rejected.
        if (string.Equals(answer.Reason, "LostOrStolen", StringComparison.OrdinalIgnoreCase))
        {
            // A LostOrStolen reason overrides whatever status token came back, including Active.
            status = OfflineDeviceStatus.Rejected;
        }

        // A terminated or rejected device loses its copy, as does an answer that says to erase it.
        bool eraseCopy = status is OfflineDeviceStatus.Terminated or OfflineDeviceStatus.Rejected
            || string.Equals(answer.Erase, "Copy", StringComparison.OrdinalIgnoreCase);

        // RefreshNow is forced to false unless the final status is Active, so a lost-or-stolen
        // override also cancels any refresh request.
        return new DeviceCheckOutcome(
            DeviceCheckEnding.Answered,
            status,
            answer.Reason,
            DeviceRequestSigning.Utc(answer.ServerUtc),
            answer.UsableUntilCapUtc is { } until ? DeviceRequestSigning.Utc(until) : null,
            eraseCopy,
            null,
            answer.CopyReaderFloor,
            answer.CopyFormat,
            answer.MinimumVersion,
            answer.EpochId,
            answer.EpochReason,
            answer.ServerStartId,
            answer.RefreshNow == true && status == OfflineDeviceStatus.Active);
    }

    /// <summary>
    /// Whether an answer's server time sits behind one already recorded, and within
    /// <see cref="OverlapWindow"/> of it — then it is the same outing's stale reply and is not recorded.
    /// </summary>
    public static bool Superseded(DateTime? recordedUtc, DateTime answerUtc) =>
        recordedUtc is { } recorded && answerUtc < recorded && recorded - answerUtc <= OverlapWindow;

    /// <summary>
    /// Records what the answer says about the account's device on this host, and keeps the answer's
    /// server time beside the copy's other facts. Returns whether the answer should have changed the
    /// enrolment's status but could not be written.
    /// <para>
    /// The write goes through <see cref="IOfflineEnrolmentStore.UpdateAsync"/>, and the freshest-first rule
    /// is applied to the fresh record inside that same write; writes are serialised here. Where there was no
    /// enrolment record to test, this computer's own check record decides whether the answer is superseded.
    /// </para>
    /// </summary>
    private async Task<bool> RecordAsync(
        OfflineEnrolmentRecord enrolment, DeviceCheckOutcome outcome, CancellationToken cancellationToken)
    {
        OfflineAccount account = enrolment.Account;

        // RecordAsync is only reached with an Answered outcome, and Read always sets the server
        // time and status on one. So these .Value reads hold.
        DateTime serverUtc = outcome.ServerUtc.Value;
        OfflineDeviceStatus status = outcome.Status.Value;

        // Writes for all accounts go through this one gate, so two overlapping checks cannot
        // interleave their reads and writes. A cancellation while waiting throws before the gate
        // is taken, so the finally below never releases a gate it does not hold.
        await _recording.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            DateTimeOffset heard = _clock.GetUtcNow();
            DateTime heardUtc = heard.UtcDateTime;
            var (kept, superseded) = await RecordStatusAsync(account, status, serverUtc, heardUtc, cancellationToken).ConfigureAwait(false);

            // A write not made, where the record would have changed, is tried once more and marked
            // as not recorded only when that write cannot land either.
            bool notRecorded = false;
            // No retry is made for a superseded answer, or when the record already holds this
            // status or is missing. Those writes could not change anything.
            if (kept is null && !(superseded ?? false) && await StatusWouldChangeAsync(account, status, cancellationToken).ConfigureAwait(false))
            {
                _logger?.LogInformation(
                    "The device check answered {Status}, but the enrolment could not record it; it is tried once more", status);
                (kept, bool? retried) = await RecordStatusAsync(account, status, serverUtc, heardUtc, cancellationToken).ConfigureAwait(false);
                // If the retry found no record to test, the first attempt's verdict on superseded
                // is kept rather than lost.
                superseded = retried ?? superseded;
                // The answer counts as not recorded only when the retry wrote nothing and did not
                // find it superseded.
                notRecorded = kept is null && !(retried ?? false);
            }

            // Reaching here with null means neither write had an enrolment record to test. This
            // computer's own check record then stands in for the freshest-first rule.
            if (superseded is null)
            {
                OfflineRecordRead<OfflineCheckRecord> recorded = await OfflineHostRecords.ReadAsync<OfflineCheckRecord>(
                    _files, _keys, account, OfflineCheckRecord.File, cancellationToken).ConfigureAwait(false);
                // A missing check record means nothing is recorded yet, so the answer is not
                // superseded.
                superseded = recorded.Found && Superseded(recorded.Value.ServerUtc, serverUtc);
            }

            // A superseded answer skips the meta and floor writes below, so an older reply never
            // overwrites a newer one's server time or floors. It also returns false, so
            // AnswerNotRecorded is not raised for it.
            if (superseded.Value)
            {
                _logger?.LogInformation(
                    "A device check answered {Status} before the answer already recorded, so it was not recorded over it", status);
                return false;
            }

            if (notRecorded)
            {
                _logger?.LogWarning(
                    "The device check answered {Status}, but the enrolment could not record it; the check is asked again within a minute", status);
            }
            else if (kept is null)
            {
                _logger?.LogInformation(
                    "The device check answered {Status}, and the enrolment was not written: it holds that status already, or there is none", status);
            }

            // A null result means the meta record was not written. That is logged and nothing else
            // changes.
            if (await _meta.UpdateAsync(account, current => CopyMetaRules.SawServerTime(
                current with { ServerCapUtc = outcome.UsableUntilCapUtc }, serverUtc), cancellationToken).ConfigureAwait(false) is null)
            {
                _logger?.LogDebug("The device check's server time was not kept in the copy's record");
            }

            OfflineCheckRecord answer = new(
                outcome.CopyReaderFloor ?? "0.0.0",
                outcome.CopyFormat,
                outcome.MinimumVersion ?? "0.0.0",
                serverUtc)
            {
                UsableUntilCapUtc = outcome.UsableUntilCapUtc,
            };
            // The check record is replaced whole by this answer. Any earlier content is ignored.
            if (await OfflineHostRecords.UpdateAsync<OfflineCheckRecord>(_files, _keys, account, OfflineCheckRecord.File, _build.Version, _ => answer, cancellationToken).ConfigureAwait(false) is null)
            {
                _logger?.LogDebug("The device check's floors were not kept on this computer");
            }

            return notRecorded;
        }
        finally
        {
            _recording.Release();
        }
    }

    /// <summary>
    /// Writes the answer's status into the enrolment record unless it is superseded by the one recorded;
    /// a superseded answer only moves the checked time forward. Returns the record written (or null) and
    /// whether the answer was superseded (null when there was no record to test).
    /// </summary>
    private async Task<(OfflineEnrolmentRecord Kept, bool? Superseded)> RecordStatusAsync(
        OfflineAccount account, OfflineDeviceStatus status, DateTime serverUtc, DateTime heardUtc, CancellationToken cancellationToken)
    {
        bool? superseded = null;
        OfflineEnrolmentRecord kept = await _enrolments.UpdateAsync(account, record =>
        {
            // This runs inside the store's own write, against the freshest record. If the store
            // holds no record and never calls this delegate, superseded stays null, and the caller
            // reads that as "nothing to test against".
            superseded = Superseded(record.StatusServerUtc, serverUtc);
            if (!superseded.Value)
            {
                return record with
                {
                    Status = status,
                    StatusServerUtc = serverUtc,
                    CheckedAtUtc = heardUtc,
                };
            }

            return record with
            {
                CheckedAtUtc = record.CheckedAtUtc is { } heardBefore && heardBefore > heardUtc ? heardBefore : heardUtc,
            };
        }, cancellationToken).ConfigureAwait(false);

        return (kept, superseded);
    }

    /// <summary>
    /// Whether a second write could change what is recorded: true when the record read back is a forgery,
    /// or when it names another status than the answer's. False when there is no record or it already agrees.
    /// </summary>
    private async Task<bool> StatusWouldChangeAsync(OfflineAccount account, OfflineDeviceStatus status, CancellationToken cancellationToken)
    {
        OfflineRecordRead<OfflineEnrolmentRecord> recorded = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);

        return recorded.Outcome == OfflineReadOutcome.Forgery
            || (recorded.Found && recorded.Value.Status != status);
    }

    /// <summary>Tells the listeners of <see cref="RefreshNowHeard"/> whether the host asked for a refresh now;
    /// each one alone, and a listener that fails is logged and never stops the rest.</summary>
    private void RaiseRefreshNow(OfflineAccount account, bool refreshNow)
    {
        if (RefreshNowHeard is not { } invoke)
        {
            return;
        }

        // Each listener is invoked separately, so one that throws cannot stop the rest. Raising
        // the multicast delegate directly would stop at the first exception.
        foreach (Action<OfflineAccount, bool> listener in invoke.GetInvocationList().Cast<Action<OfflineAccount, bool>>())
        {
            try
            {
                listener(account, refreshNow);
            }
            catch (Exception exception)
            {
                _logger?.LogWarning("A listener for a device check that said to refresh now failed ({Exception})", exception.GetType().Name);
            }
        }
    }

    /// <summary>Tells the account's listeners the answer was not recorded (the <see cref="AnswerNotRecorded"/>
    /// rule): each one alone, and a listener that fails is logged where a logger exists and never stops
    /// the rest — and never the check.</summary>
    private void RaiseNotRecorded(OfflineAccount account)
    {
        if (AnswerNotRecorded is not { } invoke)
        {
            return;
        }

        // Listeners run synchronously on the checking thread, inside AskAsync, before it returns.
        foreach (Action<OfflineAccount> listener in invoke.GetInvocationList().Cast<Action<OfflineAccount>>())
        {
            try
            {
                listener(account);
            }
            catch (Exception exception)
            {
                _logger?.LogWarning(
                    "A listener for a device check answer that was not recorded failed ({Exception})", exception.GetType().Name);
            }
        }
    }
}
