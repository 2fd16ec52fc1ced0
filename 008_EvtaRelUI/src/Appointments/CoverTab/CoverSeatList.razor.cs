using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Runtime.CompilerServices;

namespace EvtaRel.UI.Appointments.CoverTab;

/// <summary>
/// The Cover seats in a period, each row in its dated group. Seats are a
/// <c>group</c> of cells, not a <c>grid</c>: each holds an offers column,
/// which a grid would not let a screen reader reach, and badges that would
/// not read out. Reachable by Tab, arrows for the rest.
/// </summary>
public partial class CoverSeatList : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter, EditorRequired] public IReadOnlyList<ApptShiftCardDto> Seats { get; set; } = Array.Empty<ApptShiftCardDto>();
    [Parameter] public string? SelectedKey { get; set; }
    [Parameter] public IReadOnlyList<ApptKindDto> Kinds { get; set; } = Array.Empty<ApptKindDto>();
    [Parameter] public DateTime Now { get; set; }
    /// <summary>
    /// The open seat's offers, for its name. The list's own supply entries
    /// hold only the requester and head, and counting its collapsed
    /// approval line would have the offered queue contradict it.
    /// </summary>
    [Parameter] public IReadOnlyList<ApptOfferDto>? SelectedOffers { get; set; }
    [Parameter] public EventCallback<ApptShiftCardDto> OnSelect { get; set; }

    private ElementReference _root;
    private Task<IJSObjectReference>? _module;
    private IJSObjectReference? _walk;

    /// <summary>
    /// The import starts once and its task is cached, so render and focus calls share a single
    /// module load; a failed import stays cached and every later call throws the same error, which
    /// the callers swallow.
    /// </summary>
    private Task<IJSObjectReference> ModuleAsync() => _module ??= Js.InvokeAsync<IJSObjectReference>(
        "import", "./_content/EvtaRel.UI/roster-cover.js").AsTask();

    private string KindName(ApptShiftCardDto seat) =>
        Kinds.FirstOrDefault(k => k.Id == seat.KindId)?.Name ?? "Shift";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        // Only the first render attaches the key walker; later renders keep the same root, so
        // attaching again would stack a second set of handlers.
        try { _walk = await (await ModuleAsync()).InvokeAsync<IJSObjectReference>("walkSeats", _root); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Moves the keyboard to a seat. Called once, for the seat opened from
    /// its card; routine row re-renders leave focus alone.
    /// </summary>
    public async Task FocusAsync(bool centre = false)
    {
        // Script failures and a lost circuit are swallowed, so focus is best effort and the list
        // still works by mouse and Tab.
        try { await (await ModuleAsync()).InvokeVoidAsync("focusSeat", _root, centre); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // The walker is told to drop its handlers before its reference is released, since
            // releasing alone leaves the listeners on the page.
            if (_walk is not null) { await _walk.InvokeVoidAsync("dispose"); await _walk.DisposeAsync(); }
            // Only an import that finished can be released; awaiting a faulted or pending one here
            // would throw or stall disposal.
            if (_module is { IsCompletedSuccessfully: true }) await (await _module).DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
