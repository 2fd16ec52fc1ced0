using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Finds focus again after a render removes the element that held it.
///
/// A request is kept until the next landing: it is dropped once focus lands outside the
/// caller's scope, once the script cannot be reached, or once it is older than <see cref="Wait"/>.
/// </summary>
public sealed class KeyboardLanding(IJSRuntime js, Func<DateTime>? clock = null) : IAsyncDisposable
{
    /// <summary>Ten seconds: significantly longer than one render.</summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private const string Module = "./_content/EvtaRel.UI/roster-shell.js";
    /// <summary>
    /// The clock can be injected so staleness against Wait can be tested without real time passing.
    /// </summary>
    private readonly Func<DateTime> _clock = clock ?? (() => DateTime.UtcNow);
    private IJSObjectReference? _module;
    private Ask? _ask;
    private bool _disposed;

    /// <summary>Whether there is a request still waiting to land.</summary>
    public bool Waiting => _ask != null;

    /// <summary>
    /// Leave focus where it is until the next render, then land on the element
    /// <paramref name="selector"/> matches at <paramref name="index"/>, or on the first of
    /// <paramref name="fallbacks"/> that exists.
    /// </summary>
    public void At(string? selector, int index, params string[] fallbacks) =>
        _ask = new(selector, Math.Max(0, index), fallbacks, _clock() + Wait);

    /// <summary>Lands on the first of the given places, with no selector to return to.</summary>
    public void On(params string[] places) => At(null, 0, places);

    /// <summary>Moves focus for the outstanding request, if there is one and it is still fresh.</summary>
    public async Task LandAsync(ElementReference scope)
    {
        // After disposal, or with nothing asked, there is nothing to move.
        if (_disposed || _ask is not { } ask) return;
        if (_clock() > ask.Until)
        {
            _ask = null;  // waited longer than a render, and now it is stale
            return;
        }

        try
        {
            // The module is imported once and reused for later landings.
            _module ??= await js.InvokeAsync<IJSObjectReference>("import", Module);
            // ReferenceEquals keeps a newer request made by At during the await. Only the request
            // that just ran is cleared.
            if (await _module.InvokeAsync<string>("focusAfterRemoval",
                    scope, ask.Selector, ask.Index, ask.Fallbacks) != "inside" && ReferenceEquals(_ask, ask))
                _ask = null;
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or TaskCanceledException)
        {
            // script failed, circuit closed, or the call was cancelled
            _ask = null;
        }
        catch (InvalidOperationException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // This is set first so a LandAsync arriving during or after disposal returns at once.
        _disposed = true;
        _ask = null;
        try
        {
            if (_module != null)
                await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }

    private sealed record Ask(string? Selector, int Index, string[] Fallbacks, DateTime Until);
}
