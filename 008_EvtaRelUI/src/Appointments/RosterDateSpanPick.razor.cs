using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The roster surface's "Change dates" trigger and the popover it
/// opens: a button and, while open, the house calendar for picking a
/// span of dates.
///
/// Cancel, Escape and clicking away all close it the same way. When it
/// closes it does not leave keyboard focus where it was — it goes back
/// to the trigger.
///
/// The span runs to at most MaxDays, five years by default, and the
/// calendar's words say how much it can take.
/// </summary>
public partial class RosterDateSpanPick : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    [Parameter] public DateTime? From { get; set; }
    [Parameter] public DateTime? To { get; set; }

    /// <summary>The longest span, in days. Null — no cap.</summary>
    [Parameter] public int? MaxDays { get; set; } = 1827;

    /// <summary>Words for what the span may run to; when null, the
    /// default five-year MaxDays is worded as "5 years".</summary>
    [Parameter] public string? MaxWords { get; set; }

    [Parameter] public string Words { get; set; } = "Change dates";
    [Parameter] public string Label { get; set; } = "Custom dates";
    [Parameter] public string IdPrefix { get; set; } = "rsh";
    // Below the trigger.
    [Parameter] public string Place { get; set; } = "under";

    /// <summary>Without a handler the calendar offers no Clear
    /// button.</summary>
    [Parameter] public EventCallback OnClear { get; set; }
    [Parameter] public string ClearWords { get; set; } = "Any date";

    /// <summary>Fires with the two dates once Apply is chosen.</summary>
    [Parameter] public EventCallback<(DateTime From, DateTime To)> OnPick { get; set; }

    private ElementReference _trigger;
    private ElementReference _menu;
    private ShellPopover? _dismiss;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", "tlink");
        __builder.AddAttribute(3, "aria-expanded", RosterMarks.Ar(Open));
        __builder.AddAttribute(4, "aria-haspopup", "dialog");
        // The trigger toggles, so clicking it while open closes the calendar without applying a
        // span.
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenChanged.InvokeAsync(!Open)));
        __builder.AddElementReferenceCapture(6, value => _trigger = value);
        __builder.AddContent(7, Words);
        __builder.CloseElement();

        if (Open)
        {
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "style", "display:contents");
            __builder.AddElementReferenceCapture(10, value => _menu = value);
            __builder.OpenComponent<DsDatePicker>(11);
            // Only dates are passed on; times on From or To never reach the calendar.
            __builder.AddComponentParameter(12, "From", From?.Date);
            __builder.AddComponentParameter(13, "To", To?.Date);
            // Today comes from the clock here, unlike the single-date picker, which takes it from
            // its parent.
            __builder.AddComponentParameter(14, "Today", NzClock.Today);
            __builder.AddComponentParameter(15, "MaxDays", MaxDays);
            // The "5 years" wording applies only when MaxDays is still 1827; any other cap with no
            // MaxWords passes null.
            __builder.AddComponentParameter(16, "MaxWords", MaxWords ?? (MaxDays == 1827 ? "5 years" : null));
            __builder.AddComponentParameter(17, "Min", RosterDates.First);
            __builder.AddComponentParameter(18, "Max", RosterDates.Last);
            // Clear is offered only when a parent handles OnClear, though the inner handler is
            // always wired.
            __builder.AddComponentParameter(19, "Clearable", OnClear.HasDelegate);
            __builder.AddComponentParameter(20, "ClearWords", ClearWords);
            __builder.AddComponentParameter(21, "OnClear", EventCallback.Factory.Create(this, ClearAsync));
            __builder.AddComponentParameter(22, "Label", Label);
            __builder.AddComponentParameter(23, "IdPrefix", IdPrefix);
            __builder.AddComponentParameter(24, "Place", Place);
            __builder.AddComponentParameter(25, "OnApply", EventCallback.Factory.Create<(DateTime From, DateTime To)>(this, DoneAsync));
            __builder.AddComponentParameter(26, "OnCancel", EventCallback.Factory.Create(this, CloseAsync));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }

    private async Task DoneAsync((DateTime From, DateTime To) span)
    {
        // The span is reported before closing, so the parent has the new dates before Open goes
        // false.
        await OnPick.InvokeAsync(span);
        await CloseAsync();
    }

    private async Task ClearAsync()
    {
        // Clearing closes the calendar just as Apply does, returning focus to the trigger.
        await OnClear.InvokeAsync();
        await CloseAsync();
    }

    private async Task CloseAsync()
    {
        // Open is cleared first and focus is then moved back to the trigger; a failed focus is
        // ignored so closing still completes.
        await OpenChanged.InvokeAsync(false);
        try { await _trigger.FocusAsync(); }
        catch (JSException) { } // prerender, before the element is in the DOM
        catch (InvalidOperationException) { } // gone already
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Created once and kept; Escape and outside clicks close through OpenChanged only and do
        // not run CloseAsync.
        _dismiss ??= new ShellPopover(Js, () => OpenChanged.InvokeAsync(false), f => InvokeAsync(f));
        // Called after every render so the dismiss handling tracks Open and the latest element
        // references.
        await _dismiss.SyncAsync(Open, _menu, _trigger);
    }

    public async ValueTask DisposeAsync()
    {
        // Null when no render has happened, so there is nothing to release.
        if (_dismiss != null) await _dismiss.DisposeAsync();
    }
}
