/*
 * Feeds a ResponsivenessMeter with the page's lag counters and, on demand, draws a debug overlay
 * of freezes, slow presses and per-part render counts. After the first render it hands the meter
 * TakeAsync as its PagePull and registers the overlay shortcut through script when the meter
 * allows the overlay. It also starts a loop that reads the counters every TakeEvery. Turning the
 * overlay on starts a second loop that samples RenderAudit and peeks the page counters every two
 * seconds. Both loops stop through the shared _stop token, which DisposeAsync cancels, and the
 * component renders only while the overlay is on or has just gone off.
 */
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The process's <em>responsiveness trace</em> and the screen that reads it.
/// </summary>
public class ResponsivenessWatch : ComponentBase, IAsyncDisposable
{
    // How often the page's own counters are read.
    public static readonly TimeSpan TakeEvery = TimeSpan.FromSeconds(30);

    // How often the open overlay samples and re-renders, so a fresh freeze
    // shows up without waiting for the next read of the counters.
    static readonly TimeSpan OverlayEvery = TimeSpan.FromSeconds(2);

    /// <summary>
    /// _samples holds cumulative RenderAudit readings, oldest first. _minuteRenders and _minuteSlow
    /// hold the difference between the newest and the oldest reading, with one slot per part.
    /// </summary>
    readonly CancellationTokenSource _stop = new();
    readonly Queue<(long[] Renders, long[] Slow)> _samples = new();
    readonly long[] _minuteRenders = new long[RenderAudit.Parts];
    readonly long[] _minuteSlow = new long[RenderAudit.Parts];
    DotNetObjectReference<ResponsivenessWatch>? _self;
    bool _overlay;
    PageLagCounts? _peek;
    /// <summary>
    /// _wasOverlay is the overlay state at the last render, so the render that removes the overlay
    /// still happens. _overlayRun numbers each opening, so an older loop can tell it is stale.
    /// </summary>
    bool _wasOverlay;
    int _overlayRun;

    /// <summary>The DI root, for the objects that hold the numbers. Both are optional.</summary>
    [Inject] IServiceProvider Provider { get; set; } = null!;
    [Inject] IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// GetService returns null when the type is not registered, so both can be absent and each use
    /// checks for null.
    /// </summary>
    ResponsivenessMeter? Meter => Provider.GetService<ResponsivenessMeter>();
    AppSight? Sight => Provider.GetService<AppSight>();

    /// <summary>
    /// Right after the overlay is switched off, _wasOverlay is still true for one render, and that
    /// render clears the aside. OnAfterRenderAsync then sets it false, and later renders are
    /// skipped.
    /// </summary>
    protected override bool ShouldRender() => _overlay || _wasOverlay;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!_overlay || Meter is not { } meter)
        {
            return;
        }

        // The peeked page counters, which are null until the overlay loop has peeked, are handed
        // to the meter for this view.
        ResponsivenessNow? now = meter.Now(_peek);

        __builder.OpenElement(0, "aside");
        __builder.AddAttribute(1, "class", "fs-lagov");
        __builder.AddAttribute(2, "aria-label", "Freezes and lag on this screen");
        __builder.AddAttribute(3, "data-overlay", "debug");

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "fs-lagov-head");
        __builder.OpenElement(6, "b");
        __builder.AddContent(7, now?.Screen ?? "No screen watched");
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n            ");
        __builder.OpenElement(9, "span");
        __builder.AddContent(10, now is null ? string.Empty : $"{(int)now.OnScreen.TotalSeconds}s on screen");
        __builder.CloseElement();
        __builder.CloseElement();

        if (now is not null)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "fs-lagov-row");
            __builder.AddMarkupContent(13, "<span>Freezes</span>");
            __builder.OpenElement(14, "b");
            __builder.AddContent(15, $"{now.PageFreezes} page, {now.HostFreezes} window");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(16, "\r\n            ");
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "fs-lagov-row");
            __builder.AddMarkupContent(19, "<span>Longest freeze</span>");
            __builder.OpenElement(20, "b");
            __builder.AddContent(21, $"{now.FreezeLongestMs}ms");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(22, "\r\n            ");
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "fs-lagov-row");
            __builder.AddMarkupContent(25, "<span>Slow presses</span>");
            __builder.OpenElement(26, "b");
            __builder.AddContent(27, $"{now.SlowClicks} clicks, {now.SlowKeys} keys");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(28, "\r\n            ");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "fs-lagov-sub");
            __builder.AddContent(31, "Renders in the last minute (slow from ");
            __builder.AddContent(32, 50);
            __builder.AddContent(33, " ms)");
            __builder.CloseElement();

            for (int p = 0; p < RenderAudit.Parts; p++)
            {
                long n = _minuteRenders[p];
                // Parts with neither renders nor slow renders in the window are left out of the
                // list.
                if (n == 0 && _minuteSlow[p] == 0)
                {
                    continue;
                }

                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", "fs-lagov-row");
                __builder.OpenElement(36, "span");
                __builder.AddContent(37, RenderAudit.Names[p]);
                __builder.CloseElement();
                __builder.OpenElement(38, "b");
                __builder.AddContent(39, $"{n} ({_minuteSlow[p]} slow)");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.AddMarkupContent(40, "<div class=\"fs-lagov-sub\">Ctrl+Shift+F12 to close. Debug builds only.</div>");
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        _wasOverlay = _overlay;
        // Only the first render wires things up; later renders just record the overlay state.
        if (!firstRender || Meter is not { } meter)
        {
            return;
        }

        meter.PagePull = TakeAsync;

        if (meter.Overlay)
        {
            // The overlay key is only watched where the meter allows the overlay.
            try
            {
                _self = DotNetObjectReference.Create(this);
                await Js.InvokeVoidAsync("ggLag.watchOverlayKey", _self);
            }
            catch
            {
                // No interop on this surface, or the reference went with the
                // circuit. The counts stand without it.
            }
        }

        // Started without awaiting; the loop ends when _stop is cancelled.
        _ = TakeEveryAsync(meter, _stop.Token);
    }

    async Task<PageLagCounts?> TakeAsync()
    {
        try
        {
            return await Js.InvokeAsync<PageLagCounts?>("ggLag.take");
        }
        catch
        {
            // The page went while a tick was out; the next tick tries again.
            return null;
        }
    }

    async Task TakeEveryAsync(ResponsivenessMeter meter, CancellationToken stop)
    {
        AppSight? sight = Sight;
        try
        {
            while (!stop.IsCancellationRequested)
            {
                // A false result skips this read and waits again.
                if (!await AppSight.DelayInSightAsync(sight, TakeEvery, stop))
                {
                    continue;
                }

                meter.AddPage(await TakeAsync());
            }
        }
        catch (OperationCanceledException)
        {
            // Circuit disposed mid-tick.
        }
    }

    // Ctrl+Shift+F12.
    [JSInvokable]
    public Task ToggleOverlay()
    {
        _overlay = !_overlay;
        if (_overlay)
        {
            _samples.Clear();
            Sample();
            // Each opening gets a new run number. A loop from an earlier opening ends at its next
            // check, so only one sampling loop acts.
            int run = ++_overlayRun;
            _ = OverlayEveryAsync(run, _stop.Token);
        }

        StateHasChanged();

        return Task.CompletedTask;
    }

    async Task OverlayEveryAsync(int run, CancellationToken stop)
    {
        try
        {
            while (_overlay && run == _overlayRun && !stop.IsCancellationRequested)
            {
                await Task.Delay(OverlayEvery, stop);
                // Checked again after the delay, because the overlay may have closed, or closed
                // and reopened, while this loop waited.
                if (!_overlay || run != _overlayRun)
                {
                    break;
                }

                Sample();

                // The page's counters, peeked between the regular reads.
                try { _peek = await Js.InvokeAsync<PageLagCounts?>("ggLag.peek"); }
                catch { _peek = null; }

                StateHasChanged();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    void Sample()
    {
        long[] renders = new long[RenderAudit.Parts];
        long[] slow = new long[RenderAudit.Parts];
        RenderAudit.Read(renders, slow);
        _samples.Enqueue((renders, slow));
        // Keeps at most 60s / 2s + 1 = 31 samples, so once the queue is full the oldest is one
        // minute older than the newest. Before that, the window covers only the time since the
        // overlay opened.
        while (_samples.Count > (int)(TimeSpan.FromMinutes(1) / OverlayEvery) + 1)
        {
            _samples.Dequeue();
        }

        (long[] firstR, long[] firstS) = _samples.Peek();
        for (int p = 0; p < RenderAudit.Parts; p++)
        {
            // The counters are cumulative, so newest minus oldest is the count within the window.
            // Right after opening there is a single sample, which gives zero.
            _minuteRenders[p] = renders[p] - firstR[p];
            _minuteSlow[p] = slow[p] - firstS[p];
        }
    }

    public ValueTask DisposeAsync()
    {
        _stop.Cancel();
        ResponsivenessMeter? meter = Meter;
        // Delegates compare equal by target and method, so PagePull is cleared only while it still
        // points at this instance's TakeAsync.
        if (meter is not null && meter.PagePull == new Func<Task<PageLagCounts?>>(TakeAsync))
        {
            meter.PagePull = null;
        }

        _self?.Dispose();
        return ValueTask.CompletedTask;
    }
}
