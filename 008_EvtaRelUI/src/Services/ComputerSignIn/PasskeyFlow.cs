using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;

namespace EvtaRel.UI.Services.ComputerSignIn;

public sealed class PasskeyFlow
{
    private readonly IPasskeyBrowser _browser;
    private readonly IRaldalioApiClient _api;
    private bool? _available;
    /// <summary>
    /// Options fetched ahead of time together with when they came; each set is used at most once
    /// and dropped after KeptFor.
    /// </summary>
    private (PasskeyOptionsResponse Handed, DateTime At)? _signIn;
    private (PasskeyOptionsResponse Handed, DateTime At)? _setUp;

    public PasskeyFlow(IPasskeyBrowser browser, IRaldalioApiClient api)
    {
        _browser = browser;
        _api     = api;
    }

    public async Task PrepareSignInAsync(CancellationToken cancellationToken = default)
    {
        var call    = await _api.GetPasskeySignInOptionsAsync(cancellationToken);
        // A failed fetch clears what was kept, so a later sign-in fetches afresh rather than
        // reusing an older set.
        _signIn = call?.Ending == PhoneCallEnding.Done && call.Value is { } options
            ? (options, DateTime.UtcNow)
            : null;
    }

    public async Task<string?> PrepareSetUpAsync(CancellationToken cancellationToken = default)
    {
        var call = await _api.GetPasskeySetUpOptionsAsync(cancellationToken);
        if (call?.Ending == PhoneCallEnding.Done && call.Value is { } options)
        {
            _setUp = (options, DateTime.UtcNow);
            return null;
        }
        _setUp = null;
        // Returns null both on success and when the server never answered, so a caller sees a
        // message only for an answer it can show.
        return call.Ending == PhoneCallEnding.ServerNeverAnswered ? null : call.Message ?? "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
    }

    /// <summary>
    /// Hands back the kept options only while younger than KeptFor, and always clears the slot, so
    /// the same options are never handed out twice.
    /// </summary>
    private static PasskeyOptionsResponse? Fresh(ref (PasskeyOptionsResponse Handed, DateTime At)? kept)
    {
        var handed = kept is { } k && DateTime.UtcNow - k.At < KeptFor ? k.Handed : null;
        kept = null;
        return handed;
    }

    /// <summary>
    /// Whether this computer has a way of answering at all. Asked once; the
    /// answer does not change while the page is open, so the question is not
    /// put to the computer twice.
    /// </summary>
    public async Task<bool> AvailableAsync()
        => _available ??= await _browser.AvailableAsync();

    /// <summary>
    /// Whether this computer has used a passkey here before.
    /// </summary>
    public Task<bool> RememberedAsync()
        => _browser.RememberedAsync();

    /// <summary>
    /// Whether the sign-in page should offer the passkey at all: only where this
    /// computer can answer and has used one before.
    /// </summary>
    public async Task<bool> OffersSignInAsync()
    {
        var available  = await AvailableAsync();
        var remembered = await _browser.RememberedAsync();
        return PasskeyOffers.OffersSignIn(available, remembered);
    }

    /// <summary>
    /// Whether it is worth offering a passkey once the clerk has signed in.
    /// </summary>
    public async Task<bool> AsksAfterPasswordAsync(Guid accountId)
    {
        // Stops before reading the per-account flag when this device cannot answer or already has
        // a passkey, which gives the same result as AsksAfterPassword with the flag read.
        if (!await AvailableAsync() || await _browser.RememberedAsync()) return false;
        var declined = await _browser.DeclinedAsync(accountId);
        return PasskeyOffers.AsksAfterPassword(true, false, declined);
    }

    public Task DeclineAsync(Guid accountId) => _browser.DeclineAsync(accountId);

    /// <summary>Signs this computer in with the pass it has for this clerk.</summary>
    public async Task<ComputerSignInResult> SignInAsync(bool onPhone = false, Action? beforeAnswer = null, CancellationToken cancellationToken = default)
    {
        // Prefers options prepared beforehand; if none are kept or they are over four minutes old,
        // fresh ones are fetched now.
        var opened = Fresh(ref _signIn);
        if (opened is null)
        {
            var called = await _api.GetPasskeySignInOptionsAsync(cancellationToken);
            if (called?.Ending != PhoneCallEnding.Done || called.Value is null)
                return Stopped(called.Ending, called.Message);
            opened = called.Value;
        }
        var handed = opened!;

        var answer = await _browser.GetAsync(opened!.OptionsJson);
        return await AnswerAsync(handed, answer, onPhone, beforeAnswer, cancellationToken);
    }

    // The answer coming back is the same whether the pass was to hand on this
    // computer or on the clerk's phone, so the same question is asked of it.
    private async Task<ComputerSignInResult> AnswerAsync(PasskeyOptionsResponse handed, PasskeyBrowserAnswer answer, bool onPhone, Action? beforeAnswer, CancellationToken cancellationToken)
    {
        switch (answer.Ending)
        {
            case PasskeyBrowserEnding.Cancelled:
                return ComputerSignInResult.Cancelled;
            case not PasskeyBrowserEnding.Done:
                return new(ComputerSignInEnding.Stopped, "The passkey did not answer. Sign in with your password.");
        }

        // Runs only after the device has answered with a passkey and before the server is called,
        // so the caller can show progress for the server step alone.
        beforeAnswer?.Invoke();

        string? describe = await _browser.DescribeAsync();

        var called = await _api.SignInWithPasskeyAsync(
            new PasskeyAnswerRequest(handed.Id, answer.Json!, onPhone), describe, cancellationToken);
        if (called?.Ending != PhoneCallEnding.Done || called.Value is not { } opened)
            return Stopped(called.Ending, called.Message);

        // Remembered only once the passkey has signed the clerk in.
        await _browser.RememberAsync();

        return new(ComputerSignInEnding.Done, null, opened);
    }

    /// <summary>
    /// Signs in with a passkey chosen from the browser's own list, where the
    /// browser offers one.
    /// </summary>
    public async Task<ComputerSignInResult> SignInFromBoxAsync(bool onPhone = false, Action? beforeAnswer = null, CancellationToken cancellationToken = default)
    {
        // When the box is missing, or the options cannot be fetched, this returns Cancelled rather
        // than an error, since the clerk never asked for this sign-in.
        if (!await _browser.BoxAvailableAsync())
            return ComputerSignInResult.Cancelled;

        var called = await _api.GetPasskeySignInOptionsAsync(cancellationToken);
        if (called?.Ending != PhoneCallEnding.Done || called.Value is not { } opened)
            return ComputerSignInResult.Cancelled;
        var handed = opened;

        var answer = await _browser.FromBoxAsync(opened.OptionsJson);
        return await AnswerAsync(handed, answer, onPhone, beforeAnswer, cancellationToken);
    }

    /// <summary>Stops the browser's list from offering a passkey.</summary>
    public Task StopBoxAsync()
        => _browser.StopBoxAsync();

    /// <summary>
    /// Puts a pass on this computer, and says so when it cannot be done.
    /// </summary>
    public async Task<ComputerSignInResult> SetUpAsync(CancellationToken cancellationToken = default)
    {
        var handed = Fresh(ref _setUp);
        if (handed is null)
        {
            var called = await _api.GetPasskeySetUpOptionsAsync(cancellationToken);
            if (called?.Ending != PhoneCallEnding.Done || called.Value is not { } opened)
                return Stopped(called.Ending, called.Message);
            handed = opened;
        }

        var answer = await _browser.CreateAsync(handed!.OptionsJson);
        switch (answer.Ending)
        {
            case PasskeyBrowserEnding.Cancelled:
                return ComputerSignInResult.Cancelled;

            // The authenticator already holds a passkey for this account, so the device is marked
            // as remembered although this call still reports Stopped.
            case PasskeyBrowserEnding.Exists:
                // The pass is already here, so this computer is remembered as having one.
                await _browser.RememberAsync();
                return new(ComputerSignInEnding.Stopped, "This device already has a passkey for you in Raldalio.");

            case not PasskeyBrowserEnding.Done:
                return new(ComputerSignInEnding.Stopped, "The passkey did not answer. Sign in with your password.");
        }

        string? describe = await _browser.DescribeAsync();

        var done = await _api.SetUpPasskeyAsync(
            new PasskeyAnswerRequest(handed.Id, answer.Json!, false), describe, cancellationToken);
        if (done.Ending != PhoneCallEnding.Done)
            return Stopped(done.Ending, done.Message);

        // Marked as remembered only after the server has stored the new passkey.
        await _browser.RememberAsync();

        return new(ComputerSignInEnding.Done, "A passkey now signs you in on this device. Next time, choose Sign in with a passkey.");
    }

    public async Task<IReadOnlyList<PasskeyDto>?> MineAsync(CancellationToken cancellationToken = default)
    {
        var called = await _api.GetMyPasskeysAsync(cancellationToken);
        // Null means the list could not be read; an empty list means the clerk has no passkeys.
        return called?.Ending == PhoneCallEnding.Done && called.Value is { } passkeys ? passkeys : null;
    }

    public async Task<ComputerSignInResult> RemoveAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var called = await _api.RemovePasskeyAsync(id, cancellationToken);
        return called.Ending == PhoneCallEnding.Done
            ? new(ComputerSignInEnding.Done, "That passkey no longer signs you in.")
            : new(ComputerSignInEnding.Stopped, (called.Ending == PhoneCallEnding.ServerNeverAnswered ? null : called.Message) ?? "Raldalio could not be reached, so it is still on. Try again in a moment.");
    }

    /// <summary>
    /// When the server never answered, its message is dropped and the standard wording is used
    /// instead.
    /// </summary>
    private static ComputerSignInResult Stopped(PhoneCallEnding ending, string? message)
        => new(ComputerSignInEnding.Stopped,
               (ending == PhoneCallEnding.ServerNeverAnswered ? null : message) ?? "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.");

    // How long prepared options are kept before they are asked for again.
    private static readonly TimeSpan KeptFor = TimeSpan.FromMinutes(4);
}
