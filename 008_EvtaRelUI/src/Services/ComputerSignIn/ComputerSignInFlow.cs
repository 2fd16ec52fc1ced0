using EvtaRel.UI.Services.OfflineSignIn;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Entities.Master;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>
/// Signing in on this computer with Windows Hello or a PIN, and setting those ways up shortly
/// after a password sign-in. The ways set up are kept on this computer's own records, per
/// account and tenant.
/// </summary>
public sealed class ComputerSignInFlow
{
    private readonly IRaldalioApiClient _api;
    private readonly IComputerSignInRecords _records;
    private readonly IHelloKeys _hello;
    private readonly IComputerPinKey _pinKey;
    private readonly IPinPrompt _prompt;
    private readonly ISessionStorage _session;
    private readonly TimeProvider _clock;
    private readonly ILogger<ComputerSignInFlow>? _logger;

    public ComputerSignInFlow(IRaldalioApiClient api, IComputerSignInRecords records, IHelloKeys hello,
        IComputerPinKey pinKey, IPinPrompt prompt, ISessionStorage session, TimeProvider? clock = null,
        ILogger<ComputerSignInFlow>? logger = null)
    {
        _api = api;
        _records = records;
        _hello = hello;
        _pinKey = pinKey;
        _prompt = prompt;
        _session = session;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    /// <summary>
    /// Time is read through the injected clock as UTC, so lease and set-up windows can be tested by
    /// moving the clock rather than waiting.
    /// </summary>
    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    /// <summary>
    /// When someone last signed in with their password in this window; none means the last
    /// sign-in was some other way.
    /// </summary>
    public DateTime? PasswordSignedInAt { get; private set; }

    /// <summary>
    /// Whether this computer keeps sign-in records at all.
    /// </summary>
    public bool IsOn => _records.IsAvailable;

    /// <summary>
    /// Whether this computer can be taught a PIN: records, the security chip's key and a way of
    /// asking a PIN are all available.
    /// </summary>
    public bool PinWorks => _records.IsAvailable && _pinKey.IsAvailable && _prompt.IsAvailable;

    /// <summary>
    /// Whether Windows Hello works here, asked afresh each time. No answer reads as no.
    /// </summary>
    public async Task<bool> HelloWorksAsync(CancellationToken cancellationToken = default)
    {
        if (!_records.IsAvailable)
        {
            return false;
        }

        // Once Windows Hello was found shared by more than one account here, it is off for everyone.
        if (_records.HelloShared)
        {
            return false;
        }
        try
        {
            // Cancellation still propagates. Any other failure to ask Windows counts as no.
            return await _hello.IsAvailableAsync(cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger?.LogInformation(exception, "Could not read whether Windows Hello works here");
            return false;
        }
    }

    /// <summary>
    /// The ways set up on this computer for the given account and tenant.
    /// </summary>
    public IReadOnlyList<ComputerSignInRecord> SetUpsFor(Guid accountId, Guid tenantId)
    {
        // When records are off, this gives an empty list rather than failing.
        return _records.IsAvailable
            ? _records.All().Where(r => r.UserAccountId == accountId && r.TenantId == tenantId).ToList()
            : [];
    }

    /// <summary>
    /// The ways this computer offers to sign <paramref name="signInName"/> in with.
    /// </summary>
    public async Task<ComputerSignInChoices> ChoicesAsync(string signInName, CancellationToken cancellationToken = default)
    {
        if (!_records.IsAvailable || string.IsNullOrWhiteSpace(signInName))
        {
            return ComputerSignInChoices.None;
        }

        var records = _records.All();
        if (records.Count == 0)
        {
            return ComputerSignInChoices.None;
        }

        // Windows is only asked about Hello when a Hello way is on the list at all.
        var hello = records.Any(r => r.Kind == ComputerSignInKind.Windows) && await HelloWorksAsync(cancellationToken);

        return ComputerSignInOffers.ForSignIn(signInName, records, hello, PinWorks, Now);
    }

    /// <summary>
    /// The ways offered to unlock for one account and tenant only, so a computer holding two
    /// people's ways never offers the wrong person's.
    /// </summary>
    public async Task<ComputerSignInChoices> UnlockChoicesAsync(Guid? accountId, Guid? tenantId, CancellationToken cancellationToken = default)
    {
        // Both ids are required. Unlocking never falls back to every account's ways.
        if (!_records.IsAvailable || accountId is not { } account || tenantId is not { } tenant)
        {
            return ComputerSignInChoices.None;
        }

        var records = SetUpsFor(account, tenant);
        if (records.Count == 0)
        {
            return ComputerSignInChoices.None;
        }

        var hello = records.Any(r => r.Kind == ComputerSignInKind.Windows) && await HelloWorksAsync(cancellationToken);

        return ComputerSignInOffers.ForUnlock(accountId, tenantId, records, hello, PinWorks, Now);
    }

    /// <summary>
    /// Someone just signed in with a password. Their PIN leases on this computer are renewed.
    /// </summary>
    public void PasswordSignedIn(Guid accountId, Guid tenantId)
    {
        PasswordSignedInAt = Now;
        // The account and tenant are stored before the records check. This lets CanSetUpNow match
        // the session even on a computer that keeps no records.
        mostRecentSignInAccount = (accountId, tenantId);
        if (!_records.IsAvailable)
        {
            return;
        }

        foreach (var pin in SetUpsFor(accountId, tenantId).Where(r => r.Kind == ComputerSignInKind.Pin))
        {
            // Quietly, in the background: a failed renewal leaves the date before standing.
            _ = RenewQuietlyAsync(pin);
        }
    }

    /// <summary>
    /// Someone signed in some other way: the earlier password sign-in no longer allows setting
    /// up a way in on this computer.
    /// </summary>
    public void SignedInOtherwise()
    {
        PasswordSignedInAt = null;
        mostRecentSignInAccount = null;
    }

    /// <summary>
    /// The account and tenant <see cref="PasswordSignedIn"/> was last told about.
    /// </summary>
    private (Guid AccountId, Guid TenantId)? mostRecentSignInAccount;

    /// <summary>
    /// True when the latest password sign-in belongs to the current session's account and tenant
    /// and is recent enough to set up a way in.
    /// </summary>
    public bool CanSetUpNow
    {
        get
        {
            // A recent password sign-in only allows setting up when it was for the account and
            // tenant the session now holds. A password sign-in by someone else in this window does
            // not count.
            if (mostRecentSignInAccount is { } account
                && account.AccountId == _session.UserAccountId && account.TenantId == _session.TenantId)
            {
                return ComputerSignInOffers.CanSetUpNow(PasswordSignedInAt, Now);
            }

            return false;
        }
    }

    /// <summary>
    /// Starts a PIN's 30 days again after a password sign-in. Every failure of this is
    /// swallowed: the date already on the list stays.
    /// </summary>
    private async Task RenewQuietlyAsync(ComputerSignInRecord pin)
    {
        try
        {
            var challenge = await _api.GetComputerChallengeAsync(pin.Id);
            // If the challenge was not given, the way is forgotten only when the server says it is
            // gone. Otherwise the date before stays.
            if (challenge.Ending != PhoneCallEnding.Answered || challenge.Value is not { } envelope)
            {
                ForgetIfGone(pin, challenge.Ending);
                return;
            }

            var signed = ComputerSignedRequest.Renew(pin.Id, envelope.Nonce, Now);
            var answer = await _pinKey.SignDigestAsync(signed.Digest);
            // The security chip gave no answer, so nothing is sent and the lease date stays as it
            // was.
            if (answer is null)
            {
                return;
            }

            var renewed = await _api.RenewComputerSignInAsync(pin.Id, signed.Signed(answer));
            if (renewed.Ending == PhoneCallEnding.Answered && renewed.Value is { } reply)
            {
                // Only the lease end is replaced. The rest of the record stays as it was when
                // read.
                _records.Save(pin with { PinLeaseEndsAt = reply.PinLeaseEndsAt });
            }
            else
            {
                ForgetIfGone(pin, renewed.Ending);
            }
        }
        catch (Exception exception)
        {
            _logger?.LogInformation(exception, "The PIN's 30 days were not started again; the date before stands");
        }
    }

    /// <summary>
    /// Signs in with one way this computer offers, through the server's computer challenge.
    /// <paramref name="unlocking"/> says this is coming back from an idle screen rather than a
    /// signed-out app, and changes nothing but the words.
    /// </summary>
    public async Task<ComputerSignInResult> SignInAsync(ComputerSignInRecord record, CancellationToken cancellationToken = default, bool unlocking = false)
    {
        // The PIN is asked before the challenge is fetched, so cancelling the prompt never asks
        // the server for a nonce.
        string? pin = null;
        if (record.Kind == ComputerSignInKind.Pin)
        {
            using var prompted = await _prompt.AskAsync(
                new PinPromptRequest(PinPromptKind.Unlock,
                    unlocking ? "Unlock with your PIN" : "Sign in with your PIN",
                    "Type the PIN you set for Raldalio on this computer.",
                    null,
                    null,
                    null,
                    unlocking ? "Unlock" : "Sign in"),
                cancellationToken);
            if (prompted is null)
            {
                return ComputerSignInResult.Cancelled;
            }

            // The digits are copied out before the prompt result is disposed at the end of this
            // using scope.
            pin = new string(prompted.Pin.Digits);
        }

        var envelope = await _api.GetComputerChallengeAsync(record.Id, cancellationToken);
        if (envelope.Ending != PhoneCallEnding.Answered || envelope.Value is not { } challenge)
        {
            return Ended(record, envelope);
        }

        var signed = ComputerSignedRequest.SignIn(record.Id, challenge.Nonce,
            new ComputerSignInRequest(pin), Now);

        var (answer, refused) = await SignAsync(record, signed, cancellationToken);
        if (answer is null)
        {
            // SignAsync always returns a refusal whenever it returns no answer.
            return refused!;
        }

        var reply = await _api.SignInOnComputerAsync(record.Id, signed.Signed(answer), cancellationToken);
        if (reply.Ending == PhoneCallEnding.Answered && reply.Value is { } response)
        {
            // A sign-in on this computer is not a password sign-in, so it must not allow setting up.
            SignedInOtherwise();
            // A field the server leaves null keeps the value already on the record.
            _records.Save(record with
            {
                SignInName = response.SignInName ?? record.SignInName,
                TenantName = response.TenantName ?? record.TenantName,
                PinLeaseEndsAt = response.PinLeaseEndsAt ?? record.PinLeaseEndsAt,
            });
            return new ComputerSignInResult(ComputerSignInEnding.Done, null, response);
        }

        return Ended(record, reply);
    }

    /// <summary>
    /// Answers the server's challenge with this computer's security chip (PIN) or Windows Hello.
    /// </summary>
    private async Task<(byte[]? Answer, ComputerSignInResult? Refused)> SignAsync(ComputerSignInRecord record,
        ComputerSignedRequest request, CancellationToken cancellationToken)
    {
        if (record.Kind == ComputerSignInKind.Pin)
        {
            var answer = await _pinKey.SignDigestAsync(request.Digest, cancellationToken);
            return answer is null
                ? (null, new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "This computer's security chip did not answer. Sign in with your password.", null))
                : (answer, null);
        }

        // Records without a stored key name use the name derived from the record id, the same name
        // set-up gives a new key.
        var helloKeyName = record.HelloKeyName ?? ComputerSignInOffers.HelloKeyName(record.Id);
        var reading = await _hello.SignAsync(helloKeyName, request.ToSign, cancellationToken);
        switch (reading.Ending)
        {
            case HelloEnding.Done when reading.Value is { } sig:
                return (sig, null);
            case HelloEnding.Cancelled:
                return (null, ComputerSignInResult.Cancelled);
            case HelloEnding.KeyMissing:
                // The key is gone from Windows Hello: take the way off this computer's own list.
                _records.Forget(record.Id);
                return (null, new ComputerSignInResult(ComputerSignInEnding.Forgotten,
                    "Windows Hello was reset on this computer, so it no longer signs in to Raldalio. "
                    + "Sign in with your password, then set it up again in Settings, This computer.", null));
            case HelloEnding.NotSetUp:
                return (null, new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "Windows Hello is not set up for your Windows account on this computer. "
                    + "Set it up in Windows Settings, Accounts, Sign-in options.", null));
            default:
                return (null, new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "Windows Hello did not answer. Sign in with your password.", null));
        }
    }

    private ComputerSignInResult Ended<T>(ComputerSignInRecord record, PhoneCall<T> call) where T : class
    {
        if (ForgetIfGone(record, call.Ending))
        {
            return new ComputerSignInResult(ComputerSignInEnding.Forgotten, call.Message
                ?? "Windows Hello was reset on this computer, so it no longer signs in to Raldalio. Sign in with your password, then set it up again in Settings, This computer.");
        }

        return call.Ending switch
        {
            PhoneCallEnding.Invalid => new ComputerSignInResult(ComputerSignInEnding.WrongPin, call.Message),
            PhoneCallEnding.Failed => new ComputerSignInResult(ComputerSignInEnding.Stopped,
                "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password."),
            _ => new ComputerSignInResult(ComputerSignInEnding.Stopped, call.Message
                ?? "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password."),
        };
    }

    /// <summary>
    /// Takes a way off this computer's own list once the server said it is gone for good, so it
    /// is no longer offered at the next sign-in.
    /// </summary>
    private bool ForgetIfGone(ComputerSignInRecord record, PhoneCallEnding ending)
    {
        // Only Expired and NotFound mean gone for good. Any other ending, including a failed call,
        // keeps the way on the list so a later try can still use it.
        var gone = ending is PhoneCallEnding.Expired or PhoneCallEnding.NotFound;
        if (!gone)
        {
            return false;
        }

        _records.Forget(record.Id);
        if (record.Kind == ComputerSignInKind.Windows)
        {
            // The Hello key is deleted in the background so the caller is not held up. A failure
            // only leaves an unused key behind.
            _ = DeleteHelloKeyQuietlyAsync(record);
        }
        return true;
    }

    /// <summary>
    /// Deletes the way's key from Windows Hello too, quietly: a failure leaves the key there.
    /// </summary>
    private async Task DeleteHelloKeyQuietlyAsync(ComputerSignInRecord record)
    {
        try
        {
            await _hello.DeleteAsync(record.HelloKeyName ?? ComputerSignInOffers.HelloKeyName(record.Id));
        }
        catch (Exception exception)
        {
            _logger?.LogInformation(exception, "A Windows Hello key no longer used was not deleted");
        }
    }

    /// <summary>
    /// Sets this computer up to sign in with Windows Hello, using a recent password sign-in.
    /// Windows Hello cannot tell people apart, so if another account already used it here it is
    /// turned off for everyone on this Windows sign-in.
    /// </summary>
    public async Task<ComputerSignInResult> SetUpHelloAsync(CancellationToken cancellationToken = default)
    {
        if (Signed() is not { } who)
        {
            return new ComputerSignInResult(ComputerSignInEnding.Stopped,
                "To set this up, sign out and sign in with your password, then come back here within ten minutes.");
        }

        if (_records.HelloShared)
        {
            return new ComputerSignInResult(ComputerSignInEnding.Forgotten,
                "Somebody else already used Windows Hello for Raldalio on this Windows sign-in, so more than one person uses it. Windows Hello only knows that someone set up on it is there, not who, so it is now turned off for Raldalio on this Windows sign-in, for everyone. Set a PIN for Raldalio instead: it is yours alone.");
        }

        // Other accounts are matched by account only, not tenant. The same account's Hello way in
        // another tenant is not counted as another person.
        var others = _records.All()
            .Where(r => r.Kind == ComputerSignInKind.Windows && r.UserAccountId != who.Id)
            .ToList();
        if (others.Count > 0)
        {
            // Marked shared before the other accounts' ways are removed.
            _records.MarkHelloShared();
            foreach (var other in others)
            {
                _records.Forget(other.Id);
                await DeleteHelloKeyQuietlyAsync(other);
            }
            _logger?.LogWarning("Windows Hello refused: {Count} other account(s) already used it on this Windows sign-in, now marked shared", others.Count);
            return new ComputerSignInResult(ComputerSignInEnding.Forgotten,
                "Somebody else already used Windows Hello for Raldalio on this Windows sign-in, so more than one person uses it. Windows Hello only knows that someone set up on it is there, not who, so it is now turned off for Raldalio on this Windows sign-in, for everyone. Set a PIN for Raldalio instead: it is yours alone.");
        }

        // The id comes first because the Hello key name is derived from it. The same id then names
        // the record, the challenge and the server call.
        var id = Guid.NewGuid();
        var keyName = ComputerSignInOffers.HelloKeyName(id);
        var created = await _hello.CreateAsync(keyName, cancellationToken);
        switch (created.Ending)
        {
            case HelloEnding.Done when created.Value is { } publicKey:
                var record = new ComputerSignInRecord(id, ComputerSignInKind.Windows,
                    who.Id, who.Name, who.Tenant, null, Now, keyName, null);
                var result = await SetUpAsync(record, publicKey, null, cancellationToken);
                // When the server set-up did not finish, the Hello key just created is deleted so
                // no key is left without a record.
                if (result.Ending != ComputerSignInEnding.Done)
                {
                    await DeleteHelloKeyQuietlyAsync(record);
                }
                return result;
            case HelloEnding.Cancelled:
                return ComputerSignInResult.Cancelled;
            case HelloEnding.NotSetUp:
                return new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "Windows Hello is not set up for your Windows account on this computer. "
                    + "Set it up in Windows Settings, Accounts, Sign-in options.");
            default:
                return new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "Windows Hello did not answer. Sign in with your password.");
        }
    }

    /// <summary>
    /// Sets this computer up to sign in with a PIN: asks for one twice, takes the security
    /// chip's public key and tells the server both.
    /// </summary>
    public async Task<ComputerSignInResult> SetUpPinAsync(CancellationToken cancellationToken = default)
    {
        if (Signed() is not { } who)
        {
            return new ComputerSignInResult(ComputerSignInEnding.Stopped,
                "To set this up, sign out and sign in with your password, then come back here within ten minutes.");
        }

        string pin;
        // The prompt result is disposed as soon as its digits are copied out.
        using (var answer = await _prompt.AskAsync(
            new PinPromptRequest(PinPromptKind.Choose, "Set a PIN for Raldalio",
                "Choose a PIN of 5 digits to sign in to Raldalio on this computer. Type it twice. It can be the same as your offline PIN, or different.",
                null,
                null,
                CheckPin,
                "Set PIN"),
            cancellationToken))
        {
            if (answer is null)
            {
                return ComputerSignInResult.Cancelled;
            }

            pin = new string(answer.Pin.Digits);
        }

        // The chip's public key is read only after the PIN is chosen. A missing key stops set-up
        // before the server is asked.
        var publicKey = await _pinKey.EnsurePublicKeyAsync(cancellationToken);
        if (publicKey is null)
        {
            return new ComputerSignInResult(ComputerSignInEnding.Stopped,
                "This computer's security chip did not answer. Sign in with your password.");
        }

        var record = new ComputerSignInRecord(Guid.NewGuid(), ComputerSignInKind.Pin,
            who.Id, who.Name, who.Tenant, null, Now);
        return await SetUpAsync(record, publicKey, pin, cancellationToken);
    }

    /// <summary>
    /// The same digit rules as the phone PIN apply, without the filter step.
    /// </summary>
    internal static string? CheckPin(ReadOnlySpan<char> pin) =>
        PhonePinRules.Says(PhonePinRules.Check(new string(pin)));

    /// <summary>
    /// The current session's account, tenant and user name, when a recent password sign-in
    /// allows setting up a way in.
    /// </summary>
    private (Guid Id, Guid Tenant, string Name)? Signed()
    {
        // A session without a user name still allows set-up. The name is then empty.
        return CanSetUpNow && _session is { UserAccountId: { } accountId, TenantId: { } tenantId }
            ? (accountId, tenantId, _session.UserName ?? string.Empty)
            : null;
    }

    private async Task<ComputerSignInResult> SetUpAsync(ComputerSignInRecord record, byte[] publicKey, string? pin,
        CancellationToken cancellationToken)
    {
        // The newest way of the same kind for this account and tenant is replaced.
        var prior = SetUpsFor(record.UserAccountId, record.TenantId)
            .Where(r => r.Kind == record.Kind)
            .OrderByDescending(r => r.SetUpAt)
            .FirstOrDefault();

        var envelope = await _api.GetComputerChallengeAsync(record.Id, cancellationToken);
        if (envelope.Ending != PhoneCallEnding.Answered || envelope.Value is not { } challenge)
        {
            return Ended(record, envelope);
        }

        var request = new ComputerSetUpRequest(record.Kind, Convert.ToBase64String(publicKey),
            Environment.MachineName, pin, prior?.Id);
        var signed = ComputerSignedRequest.SetUp(record.Id, challenge.Nonce, request, Now);

        var (answer, refused) = await SignAsync(record, signed, cancellationToken);
        if (answer is null)
        {
            return refused!;
        }

        var reply = await _api.SetUpComputerSignInAsync(record.Id, signed.Signed(answer), cancellationToken);
        // On any failure here the prior way is left untouched and the new record is never saved,
        // so the earlier way still works.
        if (reply.Ending != PhoneCallEnding.Answered || reply.Value is not { } set)
        {
            return reply.Ending == PhoneCallEnding.Failed
                ? new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.")
                : new ComputerSignInResult(ComputerSignInEnding.Stopped, reply.Message
                    ?? "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.");
        }

        // What the server says wins over what was assumed here.
        _records.Save(record with
        {
            SignInName = set.SignInName ?? record.SignInName,
            TenantName = set.TenantName,
            SetUpAt = set.SetUpAt,
            PinLeaseEndsAt = set.PinLeaseDays is { } days ? set.SetUpAt.AddDays(days) : null,
        });
        // The old way is removed only after the new one is saved. This means there is never a
        // moment with neither way on the list.
        if (prior is not null)
        {
            _records.Forget(prior.Id);
            if (prior.Kind == ComputerSignInKind.Windows)
            {
                await DeleteHelloKeyQuietlyAsync(prior);
            }
        }

        return new ComputerSignInResult(ComputerSignInEnding.Done, ComputerSignInWording.SetUpDone(record.Kind));
    }

    /// <summary>
    /// Switches a way off at the server and takes it off this computer's own list (and off
    /// Windows Hello for a Hello way). When the server cannot be reached, it stays on.
    /// </summary>
    public async Task<ComputerSignInResult> RemoveAsync(ComputerSignInRecord record, CancellationToken cancellationToken = default)
    {
        var envelope = await _api.GetComputerChallengeAsync(record.Id, cancellationToken);
        if (envelope.Ending != PhoneCallEnding.Answered || envelope.Value is not { } challenge)
        {
            // The server saying the way expired or is unknown counts as removed. Any other failure
            // leaves it on both sides.
            return ForgetIfGone(record, envelope.Ending)
                ? new ComputerSignInResult(ComputerSignInEnding.Done, null)
                : new ComputerSignInResult(ComputerSignInEnding.Stopped,
                    "Raldalio could not be reached, so it is still on. Try again in a moment.");
        }

        var signed = ComputerSignedRequest.Remove(record.Id, challenge.Nonce, Now);
        var (answer, refused) = await SignAsync(record, signed, cancellationToken);
        if (answer is null)
        {
            // A Forgotten refusal means SignAsync already took the way off this computer's list,
            // so the removal counts as done.
            return refused!.Ending == ComputerSignInEnding.Forgotten
                ? new ComputerSignInResult(ComputerSignInEnding.Done, null)
                : refused;
        }

        var reply = await _api.RemoveComputerSignInAsync(record.Id, signed.Signed(answer), cancellationToken);
        // Both a server answer and a way the server says is gone end in removing it here.
        if (reply.Ending == PhoneCallEnding.Answered || ForgetIfGone(record, reply.Ending))
        {
            _records.Forget(record.Id);
            if (record.Kind == ComputerSignInKind.Windows)
            {
                await DeleteHelloKeyQuietlyAsync(record);
            }
            return new ComputerSignInResult(ComputerSignInEnding.Done, null);
        }

        return new ComputerSignInResult(ComputerSignInEnding.Stopped,
            "Raldalio could not be reached, so it is still on. Try again in a moment.");
    }
}
