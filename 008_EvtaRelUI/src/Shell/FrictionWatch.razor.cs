using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Application.DTOs.Management;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Wires the friction meter to the page (item 30). The page is read every half minute
/// while in sight, and the meter may pull a reading itself when the page is left.
/// </summary>
public class FrictionWatch : ComponentBase, IAsyncDisposable
{
    /// <summary>How often the meter is read.</summary>
    public static readonly TimeSpan TakeEvery = TimeSpan.FromSeconds(30);
    private readonly CancellationTokenSource _stop = new();
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>The recorder, looked up rather than injected: the watcher renders inside
    /// every layout, and ComponentBase cannot be told optional. Absent unless wanted.</summary>
    private FrictionMeter? Meter => Provider.GetService(typeof(FrictionMeter)) as FrictionMeter;
    private AppSight? Sight => Provider.GetService(typeof(AppSight)) as AppSight;
    protected override bool ShouldRender() => false;
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only on the first render, and only when a meter is registered; otherwise the page gets
        // no vocabulary and no pull.
        if (!firstRender || Meter is not FrictionMeter meter) return;
        // Hand the page the shared vocabulary once.
        try { await Js.InvokeVoidAsync("ggSignals.words", UiSignalText.Words); }
        catch { }
        meter.PagePull = TakeAsync;
        // Not awaited, so the loop runs for the life of the component and is stopped only by
        // cancelling the token.
        TakeEveryAsync(meter, _stop.Token);
    }
    private async Task<PageSignals?> TakeAsync(bool leaving)
    {
        // A failed or dropped browser call yields null rather than throwing, so the meter may be
        // handed null.
        try { return await Js.InvokeAsync<PageSignals>("ggSignals.take", leaving); }
        catch { return null; }
    }
    private async Task TakeEveryAsync(FrictionMeter meter, CancellationToken stop)
    {
        var sight = Sight;
        try
        {
            while (!stop.IsCancellationRequested)
            {
                // The delay returns false when the time passed out of sight, and then that turn
                // takes no reading.
                if (await AppSight.DelayInSightAsync(sight, TakeEvery, stop))
                    meter.AddPage(await TakeAsync(false));
            }
        }
        catch (OperationCanceledException) { }
    }
    public ValueTask DisposeAsync()
    {
        // Stops the reading loop before the pull is released.
        _stop.Cancel();
        // Only ours: a pull set by another page stays.
        if (Meter is { PagePull: not null } meter && meter.PagePull == (Func<bool, Task<PageSignals?>>)TakeAsync)
            meter.PagePull = null;
        return ValueTask.CompletedTask;
    }
}
