using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Changing the PIN for a computer already allowed to work for this person.
///
/// <para>
/// The new PIN key is set on this computer, and copies committed under the old key are reset. When the
/// computer is enrolled, the register is told about the new key. If the register cannot be reached, the
/// enrolment is marked and the replacement is sent again at the next online sign-in.
/// </para>
/// </summary>
public sealed class OfflinePinChange
{
    private OfflinePin _offlinePin;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly ICopyStore _copies;
    private readonly IPinKeySource _pinKeys;
    private readonly IOfflineDeviceClient _client;
    private readonly IDeviceSignerSource _signers;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly IOfflineSitting _sitting;
    private readonly TimeProvider _clock;
    private readonly ILogger<OfflinePinChange>? _logger;

    public OfflinePinChange(
        OfflinePin offlinePin,
        IOfflineEnrolmentStore enrolments,
        ICopyStore copies,
        IPinKeySource pinKeys,
        IOfflineDeviceClient client,
        IDeviceSignerSource signers,
        ISessionStorage session,
        IViewingAs viewingAs,
        IOfflineSitting sitting,
        TimeProvider? clock = null,
        ILogger<OfflinePinChange>? logger = null)
    {
        _offlinePin = offlinePin;
        _enrolments = enrolments;
        _copies = copies;
        _pinKeys = pinKeys;
        _client = client;
        _signers = signers;
        _session = session;
        _viewingAs = viewingAs;
        _sitting = sitting;
        _logger = logger;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Changes the PIN for <paramref name="account"/>. <paramref name="holder"/> is passed on to the PIN
    /// step as the facts about who the PIN is set for.
    /// </summary>
    public async Task<PinChangeOutcome> ChangeAsync(
        OfflineAccount account,
        PinSecret pin,
        PinSecret repeated,
        PinHolderFacts? holder,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pin);
        ArgumentNullException.ThrowIfNull(repeated);

        if (_viewingAs.IsViewingAs)
            return new PinChangeOutcome(PinChangeEnding.ViewingAs,
                "The PIN cannot be changed while you are viewing as someone else.", null);

        // Only the account signed in here, with a session and a current sitting, may change its own PIN.
        OfflineAccount? signedIn = OfflineAccount.Of(_session);
        // The signed-in account is compared with the one asked for, and the session id is captured
        // here for the later signed request.
        if (signedIn != account || _session.SessionId is not Guid sessionId || _sitting.Phase != OfflineSittingPhase.Current)
            return new PinChangeOutcome(PinChangeEnding.NotSignedIn,
                "Sign in online to change the PIN on this computer.", null);

        OfflineRecordRead<OfflineEnrolmentRecord> read = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (read.Outcome == OfflineReadOutcome.CouldNotRead)
            return new PinChangeOutcome(PinChangeEnding.CouldNotRead,
                "The PIN could not be changed just now. Try again.", null);

        // A read that found no enrolment has a null value and falls through; only a found, barred
        // enrolment stops the change.
        if (read.Value is { Status: OfflineDeviceStatus.Barred })
            return new PinChangeOutcome(PinChangeEnding.Barred,
                "Offline sign-in is off on this computer, so its PIN cannot be changed.", null);

        // If the PIN step does not end in Set, nothing after it runs: the copy is not reset and no
        // mark is made, and its own outcome is passed back.
        PinSetOutcome setOutcome = await _offlinePin.SetAsync(new VaultAccount(account.TenantId, account.AccountId), pin, repeated, holder, cancellationToken).ConfigureAwait(false);
        if (setOutcome.Kind != PinSetKind.Set)
            return new PinChangeOutcome(PinChangeEnding.PinNotSet, setOutcome.Sentence, setOutcome);

        // Copies committed under the old PIN key cannot be opened under the new one, so they are reset
        // whether or not the register is reached.
        OfflineWrite reset = await _copies.ResetForNewPinKeyAsync(account, cancellationToken).ConfigureAwait(false);
        // A failed reset does not stop the change, because the new key is already set; it is only
        // logged.
        if (!reset.Kept)
            _logger?.LogWarning("The offline copy was not reset after a new PIN key ({Why})", reset.Why);

        // No enrolment on this computer yet: there is no register entry to tell.
        if (!read.Found)
            return new PinChangeOutcome(PinChangeEnding.Changed, "Your new PIN is set.", setOutcome);

        // Marked before asking, so a replacement the register never took is sent again at the next
        // online sign-in.
        OfflineEnrolmentRecord? marked = await MarkAsync(account, cancellationToken).ConfigureAwait(false);
        // A single retry of the mark. If both attempts fail, the register is still told, but a
        // failure then leaves nothing queued for the next sign-in.
        if (marked == null)
            marked = await MarkAsync(account, cancellationToken).ConfigureAwait(false);
        if (marked == null)
            _logger?.LogWarning("The new PIN key's mark was not kept on this computer; the register is told now");

        (bool sent, _) = await TellAsync(account, marked ?? read.Value, sessionId, cancellationToken).ConfigureAwait(false);
        // Only Sent decides the ending here. A send the register took, whose local record then
        // failed to update, still reports Changed.
        return sent ? new PinChangeOutcome(PinChangeEnding.Changed, "Your new PIN is set.", setOutcome) : new PinChangeOutcome(PinChangeEnding.ChangedPending, "Your new PIN is set on this computer. Raldalio is told about it the next time you sign in online.", setOutcome);
    }

    /// <summary>
    /// Sends a PIN key replacement the register has not yet agreed to, if there is one.
    ///
    /// <para>
    /// Returns <c>true</c> when nothing was pending, or when the replacement was sent and recorded here;
    /// <c>false</c> when the computer is barred, the replacement cannot be sent now, or it was not
    /// completed.
    /// </para>
    /// </summary>
    public async Task<bool> SendPendingAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        OfflineRecordRead<OfflineEnrolmentRecord> read = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (!read.Found)
            return true;

        OfflineEnrolmentRecord enrolment = read.Value;
        if (!enrolment.PinKeyReplacePending)
            return true;
        if (enrolment.Status == OfflineDeviceStatus.Barred)
            return false;

        // As when changing the PIN: only the account signed in here, with a session and a current sitting.
        if (_viewingAs.IsViewingAs)
            return false;
        OfflineAccount? signedIn = OfflineAccount.Of(_session);
        if (signedIn != account || _session.SessionId is not Guid sessionId || _sitting.Phase != OfflineSittingPhase.Current)
            return false;

        (bool sent, bool stored) = await TellAsync(account, enrolment, sessionId, cancellationToken).ConfigureAwait(false);
        // Both must hold. A replacement the register took but this computer did not record stays
        // pending and is sent again.
        return sent & stored;
    }

    /// <summary>
    /// Marks the enrolment as one whose new PIN key the register has not been told about yet.
    /// <c>Null</c> when the record could not be updated.
    /// </summary>
    private Task<OfflineEnrolmentRecord?> MarkAsync(OfflineAccount account, CancellationToken cancellationToken) =>
        _enrolments.UpdateAsync(
            account,
            record => record with { PinKeyReplacePending = true },
            cancellationToken);

    /// <summary>
    /// Tells the register about the PIN key this computer now holds. <c>Sent</c> is whether the register
    /// took it; <c>Stored</c> is whether this computer's enrolment was updated to match.
    /// </summary>
    private async Task<(bool Sent, bool Stored)> TellAsync(
        OfflineAccount account,
        OfflineEnrolmentRecord enrolment,
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        RsaPublicKey pinKey = await _pinKeys.CurrentAsync(account, cancellationToken).ConfigureAwait(false);

        // With no PIN key on this computer there is nothing to report, so the pending mark stays
        // as it is.
        if (pinKey == null)
            return (Sent: false, Stored: false);

        ISigner signer = await _signers.CurrentAsync(cancellationToken).ConfigureAwait(false);
        // The request must be signed by the same device key the enrolment was made with; any other
        // signer ends the attempt without a call.
        if (signer == null || !string.Equals(signer.PublicKeyId.ToString(), enrolment.DeviceKeyId, StringComparison.Ordinal))
            return (Sent: false, Stored: false);

        byte[] body = OfflineCopyJson.Serialize(new ReplacePinKeyRequest(
            Convert.ToBase64String(pinKey.SubjectPublicKeyInfo.Span, Base64FormattingOptions.None)));

        // One Budget covers both round trips. For example, if the challenge takes 12 s, the
        // replacement call gets the remaining 18 s.
        long started = _clock.GetTimestamp();
        DeviceCall<DeviceChallengeResponse> challenge = await _client
            .ChallengeAsync(enrolment.DeviceId, Budget, cancellationToken)
            .ConfigureAwait(false);
        // Measured before checking success, and used only for the second call; it can be negative
        // if the challenge ran past the Budget.
        TimeSpan left = Budget - _clock.GetElapsedTime(started);
        if (!challenge.Succeeded)
            return (Sent: false, Stored: false);

        (DeviceRequestSignature? signature, _) = await DeviceRequestSigning.SignAsync(
                DeviceRoutes.PinKey(enrolment.DeviceId), enrolment.DeviceId, challenge.Value.Nonce, body,
                signer, _clock.GetUtcNow().UtcDateTime, cancellationToken)
            .ConfigureAwait(false);
        // The signature covers the route, the device, the server's nonce, the exact body bytes and
        // the current time, so the body must not change after signing.
        if (signature == null)
            return (Sent: false, Stored: false);

        DeviceCall<PinKeyReplacedResponse> sent = await _client
            .ReplacePinKeyAsync(enrolment.DeviceId, body, signature, sessionId, left, cancellationToken)
            .ConfigureAwait(false);
        if (!sent.Succeeded)
        {
            _logger?.LogInformation(
                "The register did not take the new PIN key yet ({Code}); it is sent again at the next online sign-in",
                sent.Code ?? sent.Ending.ToString());
            return (Sent: false, Stored: false);
        }

        string pinKeyId = pinKey.Id.ToString();
        // The pending flag is cleared only after the register took the key, so any earlier failure
        // leaves the replacement queued.
        OfflineEnrolmentRecord? kept = await this._enrolments.UpdateAsync(account, record => record with
        {
            PinKeyId = pinKeyId,
            PinKeyReplacePending = false
        }, cancellationToken).ConfigureAwait(false);

        // A copy committed under a different PIN key cannot be opened under this one, so it is reset.
        CopyStatus status = await _copies.StatusAsync(account, cancellationToken).ConfigureAwait(false);
        // Generation 0 means nothing has been committed yet, so there is no copy to compare
        // against and no reset is needed.
        string? currentPinKeyId = status.CommittedGeneration > 0 ? status.Meta?.PinKeyId : null;
        if (currentPinKeyId != null && !string.Equals(currentPinKeyId, pinKeyId, StringComparison.Ordinal))
            await _copies.ResetForNewPinKeyAsync(account, cancellationToken).ConfigureAwait(false);

        return (Sent: true, Stored: kept != null);
    }

    /// <summary>
    /// How long the replacement's round trips together may take.
    /// </summary>
    public static readonly TimeSpan Budget = TimeSpan.FromSeconds(30);
}
