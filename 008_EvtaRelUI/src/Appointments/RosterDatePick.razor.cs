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
/// The shell's "Pick a date" trigger and the popover it opens: a button
/// and, while open, a single-day calendar with a note for each day
/// against today.
///
/// Cancel, Escape and clicking away all close it the same way. When it
/// closes it does not leave keyboard focus where it was — it goes back to
/// the trigger.
/// </summary>
public partial class RosterDatePick : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>The day the shown window begins on.</summary>
    [Parameter] public DateTime Value { get; set; }

    /// <summary>Today, for the markers and the words around them.</summary>
    [Parameter] public DateTime Today { get; set; }

    /// <summary>Fires with the day picked.</summary>
    [Parameter] public EventCallback<DateTime> OnPick { get; set; }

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
        // The trigger toggles, so a second click closes the popover without a pick.
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenChanged.InvokeAsync(!Open)));
        __builder.AddElementReferenceCapture(6, value => _trigger = value);
        __builder.AddContent(7, "Pick a date");
        __builder.CloseElement();

        // The calendar exists only while open, so its state is rebuilt from Value each time it
        // opens.
        if (Open)
        {
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "style", "display:contents");
            __builder.AddElementReferenceCapture(10, value => _menu = value);
            __builder.OpenComponent<DsDatePicker>(11);
            __builder.AddComponentParameter(12, "Range", false);
            // Only the date part is passed, so a time of day on Value never moves the selected
            // day.
            __builder.AddComponentParameter(13, "Value", (DateTime?)Value.Date);
            __builder.AddComponentParameter(14, "Today", Today);
            __builder.AddComponentParameter(15, "Min", RosterDates.First);
            __builder.AddComponentParameter(16, "Max", RosterDates.Last);
            __builder.AddComponentParameter(17, "Label", "Go to a date");
            __builder.AddComponentParameter(18, "IdPrefix", "rsh");
            __builder.AddComponentParameter(19, "FieldLabel", "Go to");
            __builder.AddComponentParameter(20, "PickVerb", "Go to");
            // Each day's note is worded against Today as given, not the clock, so it matches the
            // parent's idea of today.
            __builder.AddComponentParameter(21, "DayNote", new Func<DateTime, string>(d => ShellWindow.GoToDay(d, Today)));
            __builder.AddComponentParameter(22, "OnPick", EventCallback.Factory.Create<DateTime>(this, DoneAsync));
            __builder.AddComponentParameter(23, "OnCancel", EventCallback.Factory.Create(this, CloseAsync));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }

    private async Task DoneAsync(DateTime day)
    {
        // The pick is reported before closing, so the parent sees the new day before Open goes
        // false.
        await OnPick.InvokeAsync(day);
        await CloseAsync();
    }

    private async Task CloseAsync()
    {
        // Open is cleared first and focus goes back to the trigger, so keyboard users land where
        // they started.
        await OpenChanged.InvokeAsync(false);
        try { await _trigger.FocusAsync(); }
        catch (JSException) { } // prerender, before the element is in the DOM
        catch (InvalidOperationException) { } // gone already
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Created once on the first render and reused; Escape and outside clicks close through
        // OpenChanged alone, without calling CloseAsync.
        _dismiss ??= new ShellPopover(Js, () => OpenChanged.InvokeAsync(false), f => InvokeAsync(f));
        // Runs after every render so the dismiss handling follows Open and the current element
        // references.
        await _dismiss.SyncAsync(Open, _menu, _trigger);
    }

    public async ValueTask DisposeAsync()
    {
        if (_dismiss != null) await _dismiss.DisposeAsync();
    }
}
