/*
 * Draws a list of integer slices as a proportional bar with a draggable handle between each pair
 * of neighbours, and beneath it a key that pairs each slice with a person and an amount. The
 * parent owns Slices. Drags arrive from a script module through the JS-invokable Drag, and arrow
 * and Home/End keys through KeyAsync. Both compute a new list with DrawerSplit and pass it to
 * SlicesChanged only when it differs. After rendering, the module is attached to the bar when the
 * bar appears and released when it goes. DisposeAsync releases the attachment, the module and the
 * .NET reference.
 */
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A time split drawn against its own keys, with the boundary between any two neighbours
/// draggable. The bar is the thing being changed; the key under it is a record of it:
/// people and amount. Drag and arrow keys go through <c>DrawerSplit</c>, so the sum holds
/// however it is set.
/// </summary>
public class DsTimeSplit : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Parts and Slices pair by index; the key renders only as many rows as the shorter list holds.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<Part> Parts { get; set; } = Array.Empty<Part>();
    [Parameter, EditorRequired] public IReadOnlyList<int> Slices { get; set; } = Array.Empty<int>();
    [Parameter] public EventCallback<IReadOnlyList<int>> SlicesChanged { get; set; }

    /// <summary>
    /// Step goes to every arrow-key move and drag; Least goes to every DrawerSplit call that moves
    /// or bounds a cut.
    /// </summary>
    [Parameter] public int Step { get; set; } = 15;
    [Parameter] public int Least { get; set; } = 15;
    /// <summary>Off, only the key renders.</summary>
    [Parameter] public bool Dial { get; set; } = true;
    [Parameter] public string Label { get; set; } = "Split of the time";

    /// <summary>How a slice reads in the key; unset, its length.</summary>
    [Parameter] public Func<int, string>? Amount { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;

    private ElementReference _bar;
    /// <summary>
    /// _js is the imported module, kept for the component's life; _dial is the handle returned by
    /// watchDial, made anew each time the bar comes back.
    /// </summary>
    private IJSObjectReference? _js, _dial;
    private DotNetObjectReference<DsTimeSplit>? _self;
    /// <summary>
    /// The dial state last acted on, compared after each render so the module is attached or
    /// released only when DialShown flips.
    /// </summary>
    private bool _dialOn;

    /// <summary>Two or more — a bar with no boundary to grab is the key without the bar.</summary>
    private bool DialShown => Dial && Slices.Count > 1;

    /// <summary>
    /// When Parts is shorter than Slices, the later handles name "Someone".
    /// </summary>
    private string NameAt(int i) => i < Parts.Count ? Parts[i].Name : "Someone";

    /// <summary>
    /// The Amount formatter wins over BookingRules.Length; an index past Slices gives an empty
    /// string.
    /// </summary>
    private string AmountAt(int i) =>
        i < Slices.Count ? (Amount?.Invoke(Slices[i]) ?? BookingRules.Length(Slices[i])) : "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-split");

        if (DialShown)
        {
            var cuts = DrawerSplit.CutsOf(Slices);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ds-split-bar");
            builder.AddAttribute(4, "role", "group");
            builder.AddAttribute(5, "aria-label", Label);
            builder.AddElementReferenceCapture(6, r => _bar = r);
            for (var i = 0; i < Slices.Count; i++)
            {
                // Copied so the handlers below capture this iteration's index.
                var at = i;
                // ElementAtOrDefault gives 0 if CutsOf returns fewer cuts than the index.
                var now = cuts.ElementAtOrDefault(at);
                var (min, max) = DrawerSplit.Reach(Slices, at, Least);
                builder.OpenElement(7, "i");
                // Colours cycle through six values: the seventh slice gets 0 again, like the
                // first.
                builder.AddAttribute(8, "data-i", at % 6);
                // Slices grow in proportion to their value: 30 and 60 give widths of one third and
                // two thirds.
                builder.AddAttribute(9, "style", $"flex:{Slices[at]} 1 0");
                // Only slices before the last carry a handle, so n slices yield n - 1 handles.
                if (at < Slices.Count - 1)
                {
                    builder.OpenElement(10, "button");
                    builder.AddAttribute(11, "type", "button");
                    builder.AddAttribute(12, "class", "ds-split-handle");
                    builder.AddAttribute(13, "data-cut", at);
                    builder.AddAttribute(14, "role", "slider");
                    builder.AddAttribute(15, "aria-label", "Between " + NameAt(at) + " and " + NameAt(at + 1));
                    builder.AddAttribute(16, "aria-valuemin", min);
                    builder.AddAttribute(17, "aria-valuemax", max);
                    builder.AddAttribute(18, "aria-valuenow", now);
                    builder.AddAttribute(19, "aria-valuetext", BookingRules.Length(now) + " in");
                    builder.AddAttribute(20, "title",
                        NameAt(at) + " " + BookingRules.Length(Slices[at]) + ", " +
                        NameAt(at + 1) + " " + BookingRules.Length(Slices[at + 1]));
                    builder.AddAttribute(21, "onkeydown",
                        EventCallback.Factory.Create<KeyboardEventArgs>(this, e => KeyAsync(at, e)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "ds-split-key");
        // Stops at the shorter of Slices and Parts, so unmatched entries on either side are not
        // listed.
        for (var i = 0; i < Slices.Count && i < Parts.Count; i++)
        {
            var part = Parts[i];
            builder.OpenElement(24, "i");
            builder.AddAttribute(25, "data-i", i % 6);
            builder.AddAttribute(26, "aria-hidden", "true");
            builder.CloseElement();

            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "ds-split-who");
            builder.OpenElement(29, "b");
            builder.AddAttribute(30, "title", part.Name);
            builder.AddContent(31, part.Name);
            builder.CloseElement();
            if (part.Sub is { } sub)
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "ds-split-sub");
                builder.AddContent(34, sub);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(35, "\n");

            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "ds-split-amt");
            builder.AddContent(38, AmountAt(i));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Called from the script module. InvokeAsync runs the update on the renderer's context, and an
    /// unchanged result raises no SlicesChanged, so repeated events at the same snap stay quiet.
    /// </summary>
    [JSInvokable]
    public Task Drag(int cut, double share) => InvokeAsync(async () =>
    {
        var set = DrawerSplit.MoveTo(Slices, cut, share, Step, Least);
        if (set.SequenceEqual(Slices)) return;
        await SlicesChanged.InvokeAsync(set);
    });

    /// <summary>
    /// Keyboard — the split has to be settable without a mouse.
    /// </summary>
    private async Task KeyAsync(int cut, KeyboardEventArgs e)
    {
        // Right and Up call MoveBy with +1, Left and Down with -1, and Home and End call MoveToEnd
        // toward the start or the end. Any other key yields Slices itself, which the check below
        // turns into no change.
        var set = e.Key switch
        {
            "ArrowRight" or "ArrowUp"    => DrawerSplit.MoveBy(Slices, cut, 1, Step, Least),
            "ArrowLeft" or "ArrowDown"   => DrawerSplit.MoveBy(Slices, cut, -1, Step, Least),
            "Home"                        => DrawerSplit.MoveToEnd(Slices, cut, false, Least),
            "End"                         => DrawerSplit.MoveToEnd(Slices, cut, true, Least),
            _                             => Slices,
        };
        if (set.SequenceEqual(Slices)) return;
        await SlicesChanged.InvokeAsync(set);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A lost connection is not a lost form: script failures are swallowed below.
        if (DialShown == _dialOn) return;
        // Set before the script calls, so if they throw, later renders do not retry until
        // DialShown changes again.
        _dialOn = DialShown;
        try
        {
            if (_dialOn)
            {
                // The module and the .NET reference are created once and reused; only the dial
                // handle is made per attachment. _bar is captured by now because the bar has just
                // rendered.
                _js ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/split.js");
                _self ??= DotNetObjectReference.Create(this);
                _dial = await _js.InvokeAsync<IJSObjectReference>("watchDial", _bar, _self);
            }
            else
            {
                await ReleaseDialAsync();      // dial off, or no boundary left
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    private async Task ReleaseDialAsync()
    {
        // Clear the field first, so nothing reads a reference that is being disposed.
        var dial = _dial;
        _dial = null;
        if (dial is null) return;
        try
        {
            // The script's own dispose runs first, and then the JS object reference is released.
            await dial.InvokeVoidAsync("dispose");
            await dial.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        await ReleaseDialAsync();
        try { if (_js is not null) await _js.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        // Once disposed, the .NET reference no longer lets script call Drag on this component.
        _self?.Dispose();
    }

    /// <summary>One slice's person, with an optional sub-line under the name.</summary>
    public sealed record Part(string Name, string? Sub = null);
}
