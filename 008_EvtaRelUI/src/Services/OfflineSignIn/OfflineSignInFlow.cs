using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Puts the offline sign-in machinery together for the sign-in screen and the shell. When anything is less than certain, the
/// answer is the online password sign-in.
///
/// <see cref="DecideAsync"/> is asked at the sign-in boundary before anything else runs. <see cref="SignInAsync"/> acts on a
/// decision, <see cref="UnlockAsync"/> unlocks a locked offline session. All of them are safe to call when offline sign-in is
/// switched off.
/// </summary>
public sealed class OfflineSignInFlow
{
    private readonly IServiceProvider _services;
    private readonly IOfflineSignInGate _gate;
    private readonly IPinPrompt _prompt;
    private readonly OfflinePin _pin;
    private readonly AuthFlow _auth;
    private readonly IOfflineSitting _sitting;
    private readonly TimeProvider _clock;

    private string? _ended;
    private OfflineSittingPhase _lastPhase;

    public OfflineSignInFlow(
        IServiceProvider services,
        IOfflineSignInGate gate,
        IPinPrompt prompt,
        OfflinePin pin,
        AuthFlow auth,
        IOfflineSitting sitting,
        TimeProvider? clock = null)
    {
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _gate = gate ?? throw new ArgumentNullException(nameof(gate));
        _prompt = prompt ?? throw new ArgumentNullException(nameof(prompt));
        _pin = pin ?? throw new ArgumentNullException(nameof(pin));
        _auth = auth ?? throw new ArgumentNullException(nameof(auth));
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        _clock = clock ?? TimeProvider.System;

        // The handler is attached for the life of this object and never detached, so the flow
        // lives as long as the sitting it listens to.
        _sitting.Changed += OnSittingChanged;
    }

    /// <summary>
    /// The machinery itself, resolved on each use; null when it is not registered.
    /// </summary>
    private OfflineSitting? Sitting
        => _services.GetService<OfflineSitting>();

    /// <summary>
    /// Whether offline sign-in is switched on on this computer: the machinery is there and a PIN can be asked for.
    /// </summary>
    public bool IsOn
        => Sitting is not null && _prompt.IsAvailable;

    /// <summary>
    /// Where this computer stands. This, not <see cref="IsOn"/>, is what the screen keys off.
    /// </summary>
    public OfflineSittingPhase Phase
        => _sitting.Phase;

    /// <summary>
    /// Whether there is a session at all, in any phase other than signed out.
    /// </summary>
    public bool InSitting
        => _sitting.Phase != OfflineSittingPhase.SignedOut;

    /// <summary>
    /// The state this session is being shown.
    /// </summary>
    public IOfflineSitting View
        => _sitting;

    /// <summary>
    /// A state change worth redrawing for, including while signed out.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// One question, asked before anything of the account has been unlocked: should there be an offline copy here for this username.
    ///
    /// Answers <see cref="OfflineSignInDecision.PasswordOnly"/> when offline sign-in is off, when there is no username yet, or when
    /// the gate fails. Only cancellation is passed on.
    /// </summary>
    public async Task<OfflineSignInDecision> DecideAsync(string username, CancellationToken cancellationToken = default)
    {
        if (!IsOn || string.IsNullOrWhiteSpace(username))
        {
            return OfflineSignInDecision.PasswordOnly;
        }

        try
        {
            // The username is trimmed here and again when signing in, so the gate and the
            // signed-in name see the same text.
            return await _gate.DecideAsync(username.Trim(), cancellationToken: cancellationToken).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return OfflineSignInDecision.PasswordOnly;
        }
    }

    /// <summary>
    /// Acts on a decision: asks for the PIN, opens the offline copy, and signs in to the tenant the copy belongs to.
    /// </summary>
    public async Task<OfflineSignInResult> SignInAsync(OfflineSignInDecision decision, string username, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(decision);

        // A decision that offers no PIN or carries no account is treated the same as offline
        // sign-in being switched off.
        if (Sitting is not { } sitting || decision.Choice != OfflineSignInChoice.OfferPin || decision.Account is not { } account)
        {
            return new OfflineSignInResult(OfflineSignInEnding.Stopped,
                "Offline sign-in is off on this computer. Sign in online to see why.");
        }

        OfflineSignInResult opened = await TryPinAsync(
            account,
            "Sign in on this computer",
            decision.Sentence,
            "Sign in",
            pin => sitting.OpenAtSignInAsync(account, pin, cancellationToken),
            cancellationToken).ConfigureAwait(true);

        if (opened.Ending != OfflineSignInEnding.SignedIn)
        {
            return opened;
        }

        // The tenant's name is read from the opened copy.
        IOpenedCopy? copy = sitting.Copy;
        CopyRead<CopyHolder>? holder = copy is null ? null : await copy.HolderAsync(cancellationToken).ConfigureAwait(true);
        // The copy is closed again when its holder cannot be read, so no session stays open
        // without a tenant to sign in to.
        if (holder is not { Found: true, Value: { } name })
        {
            await sitting.CloseAsync(SittingCloseReason.Ended).ConfigureAwait(true);
            return new OfflineSignInResult(OfflineSignInEnding.Stopped,
                "The offline copy opened, but it could not be read. Sign in online when Raldalio answers.");
        }

        // A successful sign-in clears any remembered ending so a stale reason is not shown later.
        _ended = null;
        // The tenant list holds only the copy's own tenant, with empty strings for the fields the
        // copy does not provide.
        _auth.Authenticated(account.AccountId, username.Trim(), [new TenantDto(account.TenantId, name.TenantName, string.Empty, string.Empty, IsBuyer: false)]);
        _auth.EnteredTenant(name.TenantName, valraNix: false);

        return opened;
    }

    /// <summary>
    /// Unlocks a session left in the <see cref="OfflineSittingPhase.Locked"/> phase by asking for the PIN of its copy.
    /// </summary>
    public async Task<OfflineSignInResult> UnlockAsync(CancellationToken cancellationToken = default)
    {
        // Only a session that is both resolved and in the Locked phase with an account can be
        // unlocked; anything else gets the switched-off answer.
        if (Sitting is not { Phase: OfflineSittingPhase.Locked, Account: { } account } sitting)
        {
            return new OfflineSignInResult(OfflineSignInEnding.Stopped,
                "Offline sign-in is off on this computer. Sign in online to see why.");
        }

        OfflineSignInResult unlocked = await TryPinAsync(
            account,
            "Unlock",
            "Enter your offline PIN to carry on where you were.",
            "Unlock",
            pin => sitting.UnlockAsync(pin, cancellationToken),
            cancellationToken).ConfigureAwait(true);

        // TryPinAsync reports success as SignedIn; here it is turned into Unlocked so the caller
        // can tell the two apart.
        return unlocked.Ending == OfflineSignInEnding.SignedIn
            ? new OfflineSignInResult(OfflineSignInEnding.Unlocked, "")
            : unlocked;
    }

    /// <summary>
    /// Ending the session.
    /// </summary>
    public async Task SignOutAsync()
    {
        // Cleared before closing, because closing raises Changed and notes the ending afresh.
        _ended = null;
        if (Sitting is { } sitting)
        {
            await sitting.CloseAsync(SittingCloseReason.Ended).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Putting the copy back now.
    /// </summary>
    public Task ReturnNowAsync()
        => Sitting?.ReturnNowAsync()
           ?? Task.CompletedTask;

    /// <summary>
    /// Reports that the user is active.
    /// </summary>
    public void ReportActivity()
        => Sitting?.ReportActivity();

    /// <summary>
    /// Locks the offline session at the user's request.
    /// </summary>
    public void LockNow()
        => Sitting?.Lock(SittingLockCause.Asked);

    /// <summary>
    /// The reason this computer let go of an offline session, given once and then gone. The sentences are in
    /// <see cref="SittingShellWording"/>.
    /// </summary>
    public string? TakeEnded()
    {
        // Read and cleared together so each ending is handed out at most once.
        string? ended = _ended;
        _ended = null;
        return ended;
    }

    /// <summary>
    /// Asking for the PIN until it is taken, tries are paused, asking is cancelled, or the copy refuses for another reason than a
    /// wrong PIN.
    /// </summary>
    private async Task<OfflineSignInResult> TryPinAsync(
        OfflineAccount account,
        string title,
        string lead,
        string accept,
        Func<PinSecret, Task<SittingOpenOutcome>> open,
        CancellationToken cancellationToken)
    {
        string? sentence = null;

        while (true)
        {
            PinTryStatus status = _pin.Status(new VaultAccount(account.TenantId, account.AccountId));
            // A pause only stops asking while it lies ahead of the injected clock; once it has
            // passed, the PIN is asked for again even if PausedUntil is still set.
            if (status.PausedUntil is { } pausedUntil && pausedUntil > _clock.GetUtcNow())
            {
                return new OfflineSignInResult(OfflineSignInEnding.Stopped, status.Sentence);
            }

            // Counted before asking, so the warning is shown on the prompt that could be the last
            // one rather than after it has been used.
            bool lastTry = status.TriesLeft == 1;

            using PinPromptAnswer? answered = await _prompt.AskAsync(new PinPromptRequest(
                PinPromptKind.Unlock,
                title,
                lead,
                lastTry ? null : NullIfEmpty(status.Sentence),
                lastTry ? "One try left. A wrong PIN now removes the offline copy from this computer. Changes waiting to send are kept." : sentence,
                Accept: accept), cancellationToken).ConfigureAwait(true);

            if (answered is null)
            {
                return OfflineSignInResult.Cancelled;
            }

            // The prompt answer is disposed at the end of each pass of the loop, so the PIN is
            // only used inside the open call and never kept between tries.
            SittingOpenOutcome outcome = await open(answered.Pin).ConfigureAwait(true);
            switch (outcome.Ending)
            {
                case SittingOpenEnding.Opened:
                    return new OfflineSignInResult(OfflineSignInEnding.SignedIn, "");

                // Only a wrong PIN loops back to ask again, carrying the copy's sentence into the
                // next prompt; any other refusal under PinNotAccepted falls to default and stops.
                case SittingOpenEnding.PinNotAccepted when outcome.Unlock?.Kind == UnlockKind.WrongPin:
                    sentence = outcome.Sentence;
                    break;

                default:
                    return new OfflineSignInResult(OfflineSignInEnding.Stopped, outcome.Sentence);
            }
        }
    }

    /// <summary>
    /// Notes the end of an offline session the first time, so the sign-in screen can say why (<see cref="TakeEnded"/>). Being
    /// suspended counts as an ending the same as being signed out.
    /// </summary>
    private void OnSittingChanged()
    {
        // Suspended is grouped with SignedOut on both sides, so going from Suspended to SignedOut
        // does not record a second ending.
        bool ending = _sitting.Phase is OfflineSittingPhase.SignedOut or OfflineSittingPhase.Suspended;
        // _lastPhase starts at the enum default, which is assumed to be SignedOut on the first
        // change; a change from there never counts as an ending.
        bool wasInSitting = _lastPhase is not OfflineSittingPhase.SignedOut and not OfflineSittingPhase.Suspended;

        if (ending && wasInSitting)
        {
            // The reason is read from the resolved machinery, not from _sitting; when it is not
            // registered the wording gets null.
            _ended = SittingShellWording.Ended(Sitting?.LastCloseReason);
        }

        _lastPhase = _sitting.Phase;
        // Raised on every change, including while signed out, so the screen can redraw even when
        // nothing was noted.
        Changed?.Invoke();
    }

    private static string? NullIfEmpty(string text)
        => text.Length != 0 ? text : null;
}

/// <summary>
/// The offline sign-in gate that is always no: sign in online or not at all. Lets the code above keep one code path whether or
/// not there is anything behind it.
/// </summary>
public sealed class PasswordOnlySignInGate : IOfflineSignInGate
{
    /// <summary>
    /// No existence check.
    /// </summary>
    public Task<OfflineSignInDecision> DecideAsync(string username, Guid? tenantId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(OfflineSignInDecision.PasswordOnly);

    public Task<OfflineSignInDecision> DecideAtCoverAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => Task.FromResult(OfflineSignInDecision.PasswordOnly);
}

/// <summary>
/// The first move, before anything has been unlocked: whether there should be an offline copy here for this username, and what the
/// sign-in screen needs in order to reach it.
/// </summary>
public sealed record OfflineSignInDecision(
    OfflineSignInChoice Choice,
    string Sentence,
    OfflineAccount? Account = null,
    DateTime? AsOfUtc = null,
    DateTime? UsableUntilUtc = null,
    OfflineDeviceStatus? ActedOn = null,
    SittingRefusal Refusal = SittingRefusal.None,
    DeviceCheckEnding? Check = null)
{
    /// <summary>
    /// Password only. The same as the online screen.
    /// </summary>
    public static OfflineSignInDecision PasswordOnly { get; } = new(OfflineSignInChoice.PasswordOnly, string.Empty);
}
