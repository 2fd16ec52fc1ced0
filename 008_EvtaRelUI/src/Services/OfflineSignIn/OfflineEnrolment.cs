using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Set up offline access on this computer — sets the PIN, reads the computer's own postures, registers the computer, keeps the record of it on this computer.</summary>
/// <remarks>
/// <para><b>The request body is produced once.</b> A pending registration kept from an earlier attempt is sent again as it is, as long as its device key and naming key still match, so the register sees one request rather than two.</para>
/// <para><b>Retried only on a silence or a 5xx.</b> A silence or a 5xx may mean a register that did not get to answer, so the enrolment is sent again after 2 seconds and then after 4 — three attempts in all. Other outcomes are not repeated.</para>
/// <para><b>Keys are made where they are used.</b> The computer's public keys travel in the request; the PIN key id comes from the PIN. The record of the answer is kept on this computer and the pending record is set aside.</para>
/// </remarks>
public sealed class OfflineEnrolment
{
    /// <summary>The longest one attempt at the enrolment waits for an answer.</summary>
    public static readonly TimeSpan Budget = TimeSpan.FromSeconds(30);

    /// <summary>How long it waits before sending the enrolment again after one whose answer did not come — doubled after each wait, 2 then 4 seconds — at most <see cref="Attempts"/> in all.</summary>
    public static readonly TimeSpan RetryAfter = TimeSpan.FromSeconds(2);

    /// <summary>The most times the enrolment is sent — once, and twice more on a silence or a 5xx.</summary>
    public const int Attempts = 3;

    private readonly OfflinePin _offlinePin;
    private readonly IKeyVault _vault;
    private readonly IDevicePostureReader _posture;
    private readonly IOfflineLocalKeys _keys;
    private readonly IOfflineFiles _files;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly ICopyStore _copies;
    private readonly ICopyMetaStore _meta;
    private readonly IOfflineDeviceClient _client;
    private readonly OfflinePinChange _pinChange;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly OfflineBuild _build;
    private readonly TimeProvider _clock;
    private readonly Func<string> _machineName;
    private readonly ILogger<OfflineEnrolment>? _logger;

    public OfflineEnrolment(
        OfflinePin offlinePin, IKeyVault vault, IDevicePostureReader posture,
        IOfflineLocalKeys keys, IOfflineFiles files, IOfflineEnrolmentStore enrolments,
        ICopyStore copies, ICopyMetaStore meta, IOfflineDeviceClient client,
        OfflinePinChange pinChange, ISessionStorage session, IViewingAs viewingAs,
        OfflineBuild? build = null, TimeProvider? clock = null, Func<string>? machineName = null,
        ILogger<OfflineEnrolment>? logger = null)
    {
        _offlinePin = offlinePin;
        _vault = vault;
        _posture = posture;
        _keys = keys;
        _files = files;
        _enrolments = enrolments;
        _copies = copies;
        _meta = meta;
        _client = client;
        _pinChange = pinChange;
        _session = session;
        _viewingAs = viewingAs;
        _logger = logger;
        _build = build ?? OfflineBuild.Current;
        _clock = clock ?? TimeProvider.System;
        _machineName = machineName ?? (static () => Environment.MachineName);
    }

    /// <summary>Set up offline access here, with the PIN the joiner typed.</summary>
    /// <param name="pin">The PIN.</param>
    /// <param name="repeated">The PIN typed a second time.</param>
    /// <param name="holder">The facts the PIN is sealed against.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    public async Task<EnrolOutcome> EnrolAsync(PinSecret pin, PinSecret repeated, PinHolderFacts holder, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pin);
        ArgumentNullException.ThrowIfNull(repeated);
        ArgumentNullException.ThrowIfNull(holder);

        if (_viewingAs.IsViewingAs)
            return new EnrolOutcome(
                EnrolEnding.ViewingAs,
                "Offline access cannot be set up while you are viewing as someone else.");

        // Both an account and a session id are required, because the session id is sent with every
        // attempt.
        if (OfflineAccount.Of(_session) is not { } account || _session.SessionId is not { } sessionId)
            return new EnrolOutcome(
                EnrolEnding.NotSignedIn,
                "Sign in online to set up offline access on this computer.");
        // The normalised name is thrown away; the check only rejects a user name that cannot be
        // normalised, and the name is hashed below as the session holds it.
        if (!OfflineUsername.TryNormalise(_session.UserName, out _))
            return new EnrolOutcome(
                EnrolEnding.NotSignedIn,
                "Sign in online to set up offline access on this computer.");
        var username = _session.UserName;

        // A computer that already holds an enrolment is not enrolled again; a record the read could not finish is `CouldNotRead`, never taken for no record.
        var reading = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (reading.Found)
            return new EnrolOutcome(
                EnrolEnding.AlreadyEnrolled,
                "This computer is already registered for offline access.", reading.Value);
        // A record that could not be read stops the enrolment, so an unreadable enrolment is never
        // overwritten by a second registration.
        if (reading.Outcome == OfflineReadOutcome.CouldNotRead)
            return new EnrolOutcome(
                EnrolEnding.CouldNotRead,
                "The offline copy could not be read just now. Try again.");

        var alreadyHeld = await OfflineHostRecords.ReadAsync<OfflinePendingRegistration>(
            _files, _keys, account, OfflinePendingRegistration.File, cancellationToken).ConfigureAwait(false);
        // The same holds for the pending request: an unreadable one stops here instead of being
        // replaced, so a request the register may already hold is not followed by a different one.
        if (alreadyHeld.Outcome == OfflineReadOutcome.CouldNotRead)
            return new EnrolOutcome(
                EnrolEnding.CouldNotRead,
                "The offline copy could not be read just now. Try again.");

        var posture = await _posture.ReadAsync(cancellationToken).ConfigureAwait(false);

        // The PIN is set before any key checks, so every outcome after this point carries the set
        // result.
        var set = await _offlinePin.SetAsync(new VaultAccount(account.TenantId, account.AccountId), pin, repeated, holder, cancellationToken).ConfigureAwait(false);
        if (set.Kind != PinSetKind.Set || set.PublicKey is null)
            return new EnrolOutcome(EnrolEnding.PinNotSet, set.Sentence, Pin: set);

        // The device key — the public half travels, the private never.
        var vault = await _vault.EnsureDeviceKeyAsync(cancellationToken).ConfigureAwait(false);
        if (!vault.Succeeded || vault.Value is null)
            return new EnrolOutcome(
                EnrolEnding.NoDeviceKey,
                "This computer's security chip could not make its key, so offline access cannot be set up here.", Pin: set);

        string deviceKeyId;
        string pinKeyId;
        try
        {
            deviceKeyId = RsaPublicKey.FromSubjectPublicKeyInfo(vault.Value).Id.ToString();
            pinKeyId = RsaPublicKey.FromSubjectPublicKeyInfo(set.PublicKey).Id.ToString();
        }
        catch (ArgumentException)
        {
            return new EnrolOutcome(
                EnrolEnding.NoDeviceKey,
                "This computer's security chip could not make its key, so offline access cannot be set up here.", Pin: set);
        }

        var namingKey = await _keys.NamingKeyAsync(account, OfflineKeyUse.Operational, cancellationToken).ConfigureAwait(false);
        // A missing naming key is reported with the not-kept sentence, although nothing has been
        // sent yet.
        if (namingKey is null)
            return new EnrolOutcome(
                EnrolEnding.NotKept,
                "This computer was registered, but the record of it was not kept on this computer. Try again.", Pin: set);

        OfflinePendingRegistration pending;
        string namingKeyId;
        string usernameHash;
        byte[] body;
        try
        {
            // The name the server stores against the account, under the naming key this computer holds. A kept request is reused only when it was made under the same device key and naming key.
            using var keyringHasher = new NamingHasher(namingKey);
            namingKeyId = OfflineNamingKeys.Id(keyringHasher);
            usernameHash = OfflineUsername.Hash(keyringHasher, username);

            var signingPublicKey = Convert.ToBase64String(vault.Value);
            var sealingPublicKey = Convert.ToBase64String(set.PublicKey);

            var hasRecord = alreadyHeld.Value;
            // Both checks are ordinal: a kept request made under another device key or another
            // naming key would name a key this computer no longer presents, so a new request is
            // made instead. Its sealing key and PIN key id are taken as kept, not from the PIN
            // just set.
            pending = hasRecord is not null &&
                      string.Equals(hasRecord.DeviceSigningKey, signingPublicKey, StringComparison.Ordinal) &&
                      string.Equals(hasRecord.NamingKeyId, namingKeyId, StringComparison.Ordinal)
                ? hasRecord
                : new OfflinePendingRegistration(
                    signingPublicKey, sealingPublicKey, pinKeyId, _machineName(),
                    OfflinePostureWire.From(posture), _build.Version,
                    namingKeyId, _clock.GetUtcNow().UtcDateTime);
            body = OfflineCopyJson.Serialize(
                pending.Request(Convert.ToBase64String(namingKey)));
        }
        finally
        {
            // The naming key is wiped even when hashing or serialising throws, and before any
            // network call, so only the body still carries it from here.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(namingKey);
        }

        // The request about to be sent is kept first, so a lost answer can be followed by the same request.
        if (!ReferenceEquals(pending, alreadyHeld.Value))
            await KeepUnansweredAsync(account, pending, cancellationToken).ConfigureAwait(false);

        // The offline copy is reset for the new PIN key before the request goes out, so this
        // happens even when the register then refuses or does not answer.
        await _copies.ResetForNewPinKeyAsync(account, cancellationToken).ConfigureAwait(false);

        DeviceCall<EnrolDeviceResponse> delivered;
        try
        {
            delivered = await PostAsync(body, sessionId, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The body carries the naming key, so the wipe is owed on every exit, success or failure.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(body);
        }
        // A silence or 5xx after the last attempt keeps the pending record on purpose, unlike the
        // refusal and off paths below, which forget it.
        if (MayHaveRegistered(delivered))
        {
            // The register may have answered after all; the kept request stays, so the next try sends the same request.
            return new EnrolOutcome(
                EnrolEnding.NotComplete,
                "Raldalio did not answer in time, so this computer may or may not be registered. Try again when Raldalio answers.", Pin: set, Code: delivered.Code);
        }
        // Offline access is off at the register; the kept request is set aside.
        if (delivered.Ending == DeviceCallEnding.Off)
        {
            await ForgetUnansweredAsync(account, cancellationToken).ConfigureAwait(false);
            return new EnrolOutcome(
                EnrolEnding.Off,
                "Offline access is not available.", Pin: set);
        }
        // A refusal or a broken answer — the register's message where it gave one, otherwise a sentence of the client's own.
        if (!delivered.Succeeded)
        {
            await ForgetUnansweredAsync(account, cancellationToken).ConfigureAwait(false);
            return new EnrolOutcome(
                EnrolEnding.Refused,
                string.IsNullOrWhiteSpace(delivered.Message) ? "Offline access could not be set up on this computer." : delivered.Message,
                Pin: set,
                Code: delivered.Code);
        }
        var response = delivered.Value!;
        // The one clock is the register's — written into the record as the registration time.
        var serverUtc = DeviceRequestSigning.Utc(response.ServerUtc);

        // A status the client cannot parse is taken as pending rather than failing the enrolment.
        var status = DeviceRequestSigning.TryStatus(response.Status, out var parsedStatus)
            ? parsedStatus
            : OfflineDeviceStatus.Pending;
        // The PIN key id and naming key id come from the request actually sent, which may be a
        // reused one, while the device key id comes from the key held now; the reuse check above
        // keeps the signing key equal to it.
        var record = new OfflineEnrolmentRecord(
            response.DeviceId, account.TenantId, account.AccountId, usernameHash, serverUtc,
            status, response.SealingKeyPublic, deviceKeyId, pending.PinKeyId, pending.NamingKeyId, true);
        var kept = await _enrolments.WriteAsync(record, cancellationToken).ConfigureAwait(false);
        if (!kept.Kept)
        {
            _logger?.LogWarning("This computer was registered for offline access, but its enrolment was not kept ({Why})", kept.Why);
            return new EnrolOutcome(
                EnrolEnding.NotKept,
                "This computer was registered, but the record of it was not kept on this computer. Try again.", Record: record, Pin: set);
        }
        // The pending record is forgotten only after the enrolment is written; if the write failed
        // it stays, and the next try finds no enrolment and sends the same request again.
        await ForgetUnansweredAsync(account, cancellationToken).ConfigureAwait(false);

        // The register's clock is noted for the offline copy.
        await _meta.UpdateAsync(account, current => CopyMetaRules.SawServerTime(current, serverUtc), cancellationToken).ConfigureAwait(false);

        // A PIN change waiting for the key just registered is sent now.
        var pendingChange = await _pinChange.SendPendingAsync(account, cancellationToken).ConfigureAwait(false);
        // The enrolment is read back after the PIN change, which may have updated it; if the read
        // finds nothing, the record just written is returned instead.
        var holderRecord = (await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false)).Value ?? record;
        _logger?.LogInformation("This computer is registered for offline access and waits for approval (PIN key confirmed: {Confirmed})", pendingChange);
        return new EnrolOutcome(
            EnrolEnding.Enrolled,
            "This computer is registered for offline access. An administrator needs to approve it before the offline copy is made.", holderRecord, Pin: set, PinKeyConfirmed: pendingChange);
    }

    /// <summary>Send the enrolment, sending it again after the wait on an outcome that may have registered without an answer — up to <see cref="Attempts"/> in all.</summary>
    private async Task<DeviceCall<EnrolDeviceResponse>> PostAsync(byte[] body, Guid sessionId, CancellationToken cancellationToken)
    {
        var wait = RetryAfter;
        for (var attempt = 1; ; attempt++)
        {
            var delivered = await _client.EnrolAsync(body, sessionId, Budget, cancellationToken)
                .ConfigureAwait(false);
            // The loop has no exit of its own: it ends only here, on an outcome that cannot have
            // registered silently or on the third attempt, whose outcome is returned as it stands,
            // 5xx or silence included.
            if (!MayHaveRegistered(delivered) || attempt == Attempts)
                return delivered;
            // The delay runs on the injected clock, so a test clock can move past the waits
            // without real time passing.
            await Task.Delay(wait, _clock, cancellationToken).ConfigureAwait(false);
            // Doubling happens only after a wait, so with three attempts the waits are 2 then 4
            // seconds; a cancelled token ends the delay by throwing rather than returning.
            wait *= 2; // 2 · 4
        }
    }

    /// <summary>Whether the register may have registered the computer without an answer being read — no answer came, or the answer was a 5xx.</summary>
    /// <remarks>A 5xx is an answer still, and the register may have written its record before whatever failed, so the same body is sent again for it.</remarks>
    private static bool MayHaveRegistered(DeviceCall<EnrolDeviceResponse> answer) =>
        answer.Ending == DeviceCallEnding.NeedsReconnect ||
        (answer.Ending == DeviceCallEnding.Answered && answer.Status >= 500);

    /// <summary>Delete the kept request, under the records lock, once it is no longer waiting for an answer.</summary>
    private async Task ForgetUnansweredAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        using var held = await _files.TryLockAsync(account, OfflineLock.Records, OfflineLocks.RecordsWait, cancellationToken).ConfigureAwait(false);
        // A lock that could not be taken within the wait skips the delete; the record stays and is
        // sent again on the next try.
        if (held is null || !await _files.DeleteAsync(account, OfflinePendingRegistration.File.Path, cancellationToken).ConfigureAwait(false))
            _logger?.LogInformation("A registration the register has answered could not be forgotten; the next try sends it again");
    }

    /// <summary>Keep the request about to be sent on this computer.</summary>
    private async Task KeepUnansweredAsync(OfflineAccount account, OfflinePendingRegistration sending, CancellationToken cancellationToken)
    {
        var kept = await OfflineHostRecords.UpdateAsync<OfflinePendingRegistration>(
            _files, _keys, account, OfflinePendingRegistration.File, _build.Version,
            _ => sending, cancellationToken).ConfigureAwait(false);
        // When the request could not be kept, sending still goes ahead; only a later retry after a
        // lost answer loses the guarantee of the same request.
        if (kept is null)
            _logger?.LogInformation("The registration about to be sent was not kept on this computer; a lost answer is not sent again");
    }
}
