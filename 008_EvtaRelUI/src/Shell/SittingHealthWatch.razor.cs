namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

/// <summary>
/// Starts the session-hours meter: <see cref="SittingMeter"/> only measures
/// when it is sampled, so something has to wake it.
/// </summary>
/// <remarks>
/// Renders nothing and writes no screen; it exists to be referenced by a
/// component that already renders, in the same way <c>IdleWatch</c> and
/// <c>TrackingIsland</c> are. The measurement itself lives in
/// <c>Services/Diagnostics</c> so the web host can read it too.
/// </remarks>
public class SittingHealthWatch : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IServiceProvider Provider { get; set; } = null!;

    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    private SittingMeter? Sitting =>
        Provider.GetService(typeof(SittingMeter)) as SittingMeter;

    private ConnectionMeter? Connections =>
        Provider.GetService(typeof(ConnectionMeter)) as ConnectionMeter;

    private IConnectionState? Connection =>
        Provider.GetService(typeof(IConnectionState)) as IConnectionState;
    private readonly CancellationTokenSource _stop = new();

    protected override bool ShouldRender() => false;

    protected override void OnAfterRender(bool firstRender)
    {
        if (!firstRender) return;

        // The meters are optional services; when neither is registered the watch does nothing and
        // no sampling loop is started.
        var sitting = Sitting;
        var connections = Connections;
        if (sitting is null && connections is null) return;

        // The page's heap is read through `window.ggLag` rather than from a
        // second, separate source.
        if (sitting is not null) sitting.PageBytes = HeapAsync;

        if (connections is not null && Connection is { } connection) connections.Watch(connection);

        // The loop is fire-and-forget; only the cancellation from DisposeAsync stops it.
        _ = EveryAsync(sitting, connections, _stop.Token);
    }

    private async Task<long?> HeapAsync()
    {
        try
        {
            // Any failure, a disconnected circuit included, reads as an unknown heap (null)
            // instead of failing the sample.
            return await Js.InvokeAsync<long?>("ggLag.heap");
        }
        catch
        {
            return null;
        }
    }

    private static async Task EveryAsync(SittingMeter? sitting, ConnectionMeter? connections, CancellationToken stop)
    {
        try
        {
            while (!stop.IsCancellationRequested)
            {
                // The first sample is taken one full interval after start, not at once; when
                // cancellation ends the delay, the loop ends quietly.
                await Task.Delay(SittingMeter.SampleEvery, stop);

                if (sitting is not null) await sitting.SampleAsync();
                connections?.Flush();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public ValueTask DisposeAsync()
    {
        _stop.Cancel();

        var sitting = Sitting;
        // PageBytes is cleared only if it still holds this instance's delegate, so a watch created
        // later that has already installed its own is left alone.
        if (sitting is not null && sitting.PageBytes == (Func<Task<long?>>)HeapAsync)
            sitting.PageBytes = null;

        return ValueTask.CompletedTask;
    }
}
