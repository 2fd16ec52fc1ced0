using Raldalio.Application.DTOs.Management;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Marks a record window's grid and holds the window to its record. Navigation that
/// stays within the window goes ahead; any other navigation is held, handed to the
/// hub, and the main window is brought forward.
/// </summary>
public class GridWindowFocus : ComponentBase, IAsyncDisposable
{
    [Inject] private IRecordPopout Popout { get; set; } = null!;
    [Inject] private RecordPopoutHub Hub { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>The window-span grid prefix being served, e.g. "gridWorkOrder".</summary>
    [Parameter, EditorRequired]
    public string Grid { get; set; } = string.Empty;
    /// <summary>The ordinal handed to the grid isolation.</summary>
    [Parameter]
    public int Ordinal { get; set; }
    /// <summary>The tab handed to the grid isolation.</summary>
    [Parameter]
    public string? Tab { get; set; }
    private IDisposable? _leaving;
    private IJSObjectReference? _module;
    private IJSObjectReference? _isolation;
    protected override void OnInitialized()
    {
        // Every navigation is checked before it happens, including links inside the record window.
        _leaving = Nav.RegisterLocationChangingHandler(context =>
        {
            var target = Nav.ToAbsoluteUri(context.TargetLocation).ToString();
            // Both addresses are compared as absolute URIs, so a relative target is resolved
            // first.
            if (GridWindowRules.StaysHere(Nav.Uri, target))
                return ValueTask.CompletedTask;
            // Leaving the record: hand the route to the hub and bring the main window forward.
            context.PreventNavigation();
            // Only the path and query go to the hub, so the main window resolves them against its
            // own base.
            Hub.RequestNavigate(new Uri(target).PathAndQuery);
            Popout.ShowMain();
            return ValueTask.CompletedTask;
        });
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module loads once, on the first render, when JS interop is first available.
        if (!firstRender) return;
        try
        {
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/grid.js");
            _isolation = await _module.InvokeAsync<IJSObjectReference>("isolateGrid", Grid, Ordinal, Tab);
        }
        catch (JSDisconnectedException) { }
    }
    public async ValueTask DisposeAsync()
    {
        // Removed first, so navigation is no longer held even if the browser calls below fail.
        _leaving?.Dispose();
        try
        {
            // Either reference may still be null if the first render never finished its imports.
            if (_isolation is not null)
                await _isolation.InvokeVoidAsync("dispose");
            if (_module is not null)
                await _module.DisposeAsync();
        }
        catch (Exception e) when (e is JSDisconnectedException or JSException) { }
    }
}
