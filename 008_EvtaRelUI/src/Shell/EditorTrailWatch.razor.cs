using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>Hands the browser's settled fields to the teller (item 30, gated).</summary>
public class EditorTrailWatch : ComponentBase, IAsyncDisposable
{
    private DotNetObjectReference<EditorTrailWatch>? _self;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>The teller, looked up rather than injected: missing it takes the watcher out.</summary>
    private EditorTrailLog? Log => Provider.GetService(typeof(EditorTrailLog)) as EditorTrailLog;
    /// <summary>
    /// Never re-renders: the component draws nothing and only hooks the page.
    /// </summary>
    protected override bool ShouldRender() => false;
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once, after the first render, since JS interop is not available before it. With the
        // trail switched off or no teller registered, nothing is attached and no reference is
        // created.
        if (!firstRender || !EditorTrail.On || Log is null) return;
        try
        {
            _self = DotNetObjectReference.Create(this);
            await Js.InvokeVoidAsync("ggTrail.attach", _self);
        }
        catch { }
    }
    /// <summary>The browser's word: a field that settled on what the operator saw.</summary>
    [JSInvokable]
    public Task Sitting(EditorSitting sitting)
    {
        Log?.Record(sitting);
        return Task.CompletedTask;
    }
    public async ValueTask DisposeAsync()
    {
        // Nothing was attached, so there is nothing to detach or release.
        if (_self is null) return;
        try { await Js.InvokeVoidAsync("ggTrail.detach", _self); }
        catch { }
        // Released even when detach fails, so the browser's handle on this component does not
        // outlive it.
        _self.Dispose();
    }
}
