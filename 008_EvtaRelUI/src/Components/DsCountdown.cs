using System.Diagnostics;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>How long until a moment that is some number of seconds away — a bar and the words for
/// the seconds left. The moment is an instant (<see cref="Until"/>), not a span, so the reading is
/// settled against the clock rather than counted: a tab that came back from the background is right
/// again when it ticks. The instant is taken as UTC. When nothing is counting it can show a
/// <see cref="Still">figure that is not counted down</see>; the words stay the caller's.</summary>
public class DsCountdown : ComponentBase, IDisposable
{
    private CancellationTokenSource _ticking;
    private DateTime _counting;
    private long _anchor;
    private TimeSpan _anchorLeft;
    private int _firstLeft;
    private int _left;
    private double _fraction;

    /// <summary>When the wait is over, in UTC.</summary>
    [Parameter][EditorRequired] public DateTime Until { get; set; }

    /// <summary>How long the wait is — the whole of the bar.</summary>
    [Parameter][EditorRequired] public TimeSpan Span { get; set; }

    /// <summary>A figure, in seconds, shown still instead of counting down; while it is set, <see cref="Until"/> is ignored.</summary>
    [Parameter] public int? Still { get; set; }

    /// <summary>How the seconds left read on screen — the caller owns the words.</summary>
    [Parameter][EditorRequired] public Func<int, string> Words { get; set; } = seconds => seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>What shows once the wait is over.</summary>
    [Parameter][EditorRequired] public string DoneWords { get; set; } = "";

    /// <summary>What a screen reader hears once the wait is over; without it the first figure is said.</summary>
    [Parameter] public string DoneSaid { get; set; }

    /// <summary>How the first figure reads to a screen reader.</summary>
    [Parameter][EditorRequired] public Func<int, string> Said { get; set; } = seconds => seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);

    private string Fraction => _fraction.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);

    protected override void OnParametersSet()
    {
        // A still figure stops any running count and shows the number as given; the bar is that
        // figure as a share of the span.
        if (Still is int still)
        {
            _ticking?.Cancel();
            _ticking?.Dispose();
            _ticking = null;
            _left = _firstLeft = Math.Max(0, still);
            _fraction = Span > TimeSpan.Zero ? Math.Clamp(still / Span.TotalSeconds, 0, 1) : 0;
            return;
        }
        var until = DateTime.SpecifyKind(Until, DateTimeKind.Utc);
        // An unchanged instant leaves the running count alone, so a parent's re-render does not
        // restart the timer or move the anchor.
        if (until == _counting && _ticking != null) return;
        _counting = until;
        var span = until - DateTime.UtcNow;
        // What is left is clamped to 0..Span. Example: a span of 30s with the instant 45s away
        // counts from 30.
        _anchorLeft = span < TimeSpan.Zero ? TimeSpan.Zero
                    : span > Span ? Span : span;
        // From here on, time is read from the monotonic stopwatch, so changes to the wall clock do
        // not move the reading.
        _anchor = Stopwatch.GetTimestamp();
        Measure();
        _firstLeft = _left;
        _ticking?.Cancel();
        _ticking?.Dispose();
        _ticking = new CancellationTokenSource();
        // Nothing ticks when the wait is already over; the done words show at once.
        if (_left > 0) _ = TickAsync(_ticking.Token);
    }

    /// <summary>How much is left now — settled against the moment the wait was first written, not
    /// counted tick by tick, so there is no drift to accumulate and a hand that came back from a
    /// background tab is put back in the right place.</summary>
    private TimeSpan Measure()
    {
        var left = _anchorLeft - Stopwatch.GetElapsedTime(_anchor);
        if (left < TimeSpan.Zero) left = TimeSpan.Zero;
        // The 1ms slack keeps a value a hair above a whole second from rounding up. Example:
        // 4.0004s shows 4, not 5, and 4.2s shows 5.
        _left = (int)Math.Ceiling(left.TotalSeconds - 0.001);
        if (_left < 0) _left = 0;
        _fraction = Span > TimeSpan.Zero ? Math.Clamp(left.TotalSeconds / Span.TotalSeconds, 0, 1) : 0;
        return left;
    }

    private async Task TickAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Wake at the next whole-second edge of what is left, so each tick lands as the figure changes.
                var past = _anchorLeft - Stopwatch.GetElapsedTime(_anchor);
                if (past <= TimeSpan.Zero) past = TimeSpan.Zero;
                // The wait is the fraction of a second past the last whole second. Example: 4.3s
                // left sleeps 0.3s to land on 4.0.
                var span = TimeSpan.FromTicks(past.Ticks % TimeSpan.TicksPerSecond);
                // A wait under 20ms would wake before the figure changes, so it skips to the next
                // whole second instead.
                if (span < TimeSpan.FromMilliseconds(20)) span += TimeSpan.FromSeconds(1);
                if (past > TimeSpan.Zero && span > past) span = past;
                await Task.Delay(past <= TimeSpan.Zero ? TimeSpan.Zero : span, token);
                if (token.IsCancellationRequested) return;
                // Measure and render run on the renderer's context because the delay may resume on
                // another thread.
                await InvokeAsync(() =>
                {
                    if (token.IsCancellationRequested) return;
                    Measure();
                    StateHasChanged();
                });
                // The loop ends at zero, so the done state renders once and no timer is left
                // running.
                if (_left <= 0) return;
            }
        }
        catch (OperationCanceledException) { }
        catch (ObjectDisposedException) { }
    }

    public void Dispose()
    {
        _ticking?.Cancel();
        _ticking?.Dispose();
        _ticking = null;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "ds-countdown");
        b.AddAttribute(2, "data-done", _left <= 0 ? "1" : null);
        b.AddAttribute(3, "style", "--ds-countdown-left:" + Fraction);
        b.OpenElement(4, "span");
        b.AddAttribute(5, "class", "ds-countdown-words");
        b.AddAttribute(6, "aria-hidden", "true");
        b.AddContent(7, _left > 0 ? (Words(_left)) : DoneWords);
        b.CloseElement();
        b.AddMarkupContent(8, "\r\n    ");
        b.AddMarkupContent(9, "<span class=\"ds-countdown-track\" aria-hidden=\"true\"><span class=\"ds-countdown-fill\"></span></span>\r\n    ");
        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "ds-sr");
        // The screen-reader text keeps saying the first figure while counting, not every second,
        // so it is not read out again on each tick.
        b.AddContent(12, _left > 0 || DoneSaid == null ? (Said(_firstLeft)) : DoneSaid);
        b.CloseElement();
        b.CloseElement();
    }
}
