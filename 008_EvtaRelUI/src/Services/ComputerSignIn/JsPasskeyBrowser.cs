/*
 * Answers passkey questions by calling into the browser through JS interop. Ceremony calls
 * (create, get, the browser's own list and describing the browser) go to a passkeys.js module,
 * which is imported on first use and then reused. Two flags are kept in localStorage: whether a
 * passkey has signed in on this browser, and whether each account has declined the offer. Every
 * public call catches interop failures and returns a fallback instead of throwing, so a lost or
 * absent browser reads as "no passkey".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Services.ComputerSignIn;

public sealed class JsPasskeyBrowser : IPasskeyBrowser
{
    private readonly IJSRuntime _js;
    /// <summary>
    /// The value "1" marks this browser as having signed in with a passkey; a missing item comes
    /// back null, which never equals "1", so it reads as false.
    /// </summary>
    private const string RememberedKey = "raldalio.passkey";
    /// <summary>
    /// Null until ModuleAsync first runs; after that every call reuses the same module reference.
    /// </summary>
    private IJSObjectReference? _module;

    public JsPasskeyBrowser(IJSRuntime js) => _js = js;

    public async Task<bool> AvailableAsync()
    {
        try { var m = await ModuleAsync(); return await m.InvokeAsync<bool>("available"); }
        catch (Exception ex) when (IsBrowserGone(ex)) { return false; }
    }

    public async Task<string?> DescribeAsync()
    {
        try { var m = await ModuleAsync(); return await m.InvokeAsync<string>("browser"); }
        catch (Exception ex) when (IsBrowserGone(ex)) { return null; }
    }

    public Task<PasskeyBrowserAnswer> CreateAsync(string optionsJson) => CallAsync("create", optionsJson);
    public Task<PasskeyBrowserAnswer> GetAsync(string optionsJson)    => CallAsync("get", optionsJson);

    public async Task<bool> BoxAvailableAsync()
    {
        try { var m = await ModuleAsync(); return await m.InvokeAsync<bool>("boxAvailable"); }
        catch (Exception ex) when (IsBrowserGone(ex)) { return false; }
    }

    public Task<PasskeyBrowserAnswer> FromBoxAsync(string optionsJson) => CallAsync("fromBox", optionsJson);

    public async Task StopBoxAsync()
    {
        // If the module was never imported, no box could have been started through it, so nothing
        // is called.
        try { if (_module is not null) await _module.InvokeVoidAsync("stopBox"); }
        catch (Exception ex) when (IsBrowserGone(ex)) { }
    }

    public async Task<bool> RememberedAsync()
    {
        try { return await _js.InvokeAsync<string>("localStorage.getItem", RememberedKey) == "1"; }
        catch (Exception ex) when (IsBrowserGone(ex)) { return false; }
    }

    public async Task RememberAsync()
    {
        try { await _js.InvokeVoidAsync("localStorage.setItem", RememberedKey, "1"); }
        catch (Exception ex) when (IsBrowserGone(ex)) { }
    }

    public async Task<bool> DeclinedAsync(Guid accountId)
    {
        try { return await _js.InvokeAsync<string>("localStorage.getItem", PasskeyOffers.DeclinedKey(accountId)) == "1"; }
        // If there is no browser there is nowhere to keep the answer, and nothing
        // to offer, so it is kept here rather than asked again.
        catch (Exception ex) when (IsBrowserGone(ex)) { return true; }
    }

    public async Task DeclineAsync(Guid accountId)
    {
        try { await _js.InvokeVoidAsync("localStorage.setItem", PasskeyOffers.DeclinedKey(accountId), "1"); }
        catch (Exception ex) when (IsBrowserGone(ex)) { }
    }

    private async Task<PasskeyBrowserAnswer> CallAsync(string call, string optionsJson)
    {
        try
        {
            var module = await ModuleAsync();
            var answer = await module.InvokeAsync<Answer>(call, CancellationToken.None, optionsJson);
            // The module's ending string is mapped here; "done" with empty or missing Json, or any
            // unknown ending, becomes Failed.
            return answer.Ending switch
            {
                "done" when !string.IsNullOrEmpty(answer.Json) => new PasskeyBrowserAnswer(PasskeyBrowserEnding.Done, answer.Json),
                "cancelled" => new PasskeyBrowserAnswer(PasskeyBrowserEnding.Cancelled),
                "exists"    => new PasskeyBrowserAnswer(PasskeyBrowserEnding.Exists),
                _           => PasskeyBrowserAnswer.Failed,
            };
        }
        catch (Exception ex) when (IsBrowserGone(ex))
        {
            return PasskeyBrowserAnswer.Failed;
        }
    }

    /// <summary>
    /// Imported on first call and cached through ??= for the life of this instance.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync()
        => _module ??= await _js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/passkeys.js");

    /// <summary>
    /// Script errors, a lost connection, interop that is not available yet (as during prerendering)
    /// and cancellation all count as no browser; any other exception still propagates.
    /// </summary>
    private static bool IsBrowserGone(Exception ex) => ex is JSException
                                                     or JSDisconnectedException
                                                     or InvalidOperationException
                                                     or TaskCanceledException
                                                     or OperationCanceledException;

    /// <summary>
    /// The result shape the module returns: an ending word and, when done, the credential as JSON.
    /// </summary>
    private sealed record Answer(string Ending, string? Json);
}
