/*
 * Code-behind for a print dialog: a print action lazily imports a JavaScript module, caches it,
 * and hands it the sheet element with a title. Closing is left to the parent through OnClose,
 * triggered directly or by Escape. Disposal releases the module only if a print ever loaded it.
 */
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Medications;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The round chart for a centre print: one table per resident, a line per medicine
/// with the state recorded where the dose already stands.
/// </summary>
public partial class RoundChartPrint : ComponentBase, IAsyncDisposable
{
    [Parameter, EditorRequired] public HouseDto House { get; set; } = default!;
    [Parameter, EditorRequired] public PlaceBoardDto Board { get; set; } = default!;

    [Parameter] public MedicationRound Round { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    ElementReference _sheet;
    IJSObjectReference? _module;

    private async Task PrintAsync()
    {
        // The import runs on the first print only; later prints reuse the cached module reference.
        _module ??= await Js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/EvtaRel.UI/plan-export.js");
        // The title is the house name plus a fixed suffix; the third argument is passed as null.
        await _module.InvokeVoidAsync("print", _sheet,
            $"{House.Name} · round chart", null);
    }

    private Task Close() => OnClose.InvokeAsync();

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Every other key is ignored.
        if (e.Key == "Escape")
            await Close();
    }

    public async ValueTask DisposeAsync()
    {
        // No module means nothing was imported, so there is nothing to release.
        if (_module is null) return;
        // Disposal may run after the JavaScript side is gone, so these JS interop errors are
        // swallowed rather than thrown.
        try { await _module.DisposeAsync(); }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
