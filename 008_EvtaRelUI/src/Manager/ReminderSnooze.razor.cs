/*
 * Renders a Snooze trigger that toggles a panel of quick snooze choices plus a date field, and
 * hands the chosen `SnoozeChoice` to the parent through `OnSnooze`. State is per instance: `_open`
 * decides whether `BuildPanel` runs at all, and `_day` holds a validated day typed into the date
 * field. The trigger's click flips `_open`, and Escape on the wrapper clears it. Quick choices
 * come from `ReminderWords.QuickSnoozeChoices` at the current time. A day becomes a choice through
 * `ReminderWords.SnoozeOn`. Every pick goes through `PickAsync`, which resets both fields before
 * invoking the callback.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Snooze one reminder. A disclosure, not `role="menu"`: the trigger carries
/// `aria-expanded` and an `aria-controls` id that points at the panel. The panel
/// holds the quick choices and a date field for another day. Escape closes it.
///
/// Each instance gets its own ids, because the component can appear many times on
/// one page.
///
/// `Band` swaps the plain trigger for the wide `ds-btn-control` band button.
/// `Down` marks the wrapper with `data-down="1"`.
/// </summary>
public class ReminderSnooze : ComponentBase
{
    /// <summary>
    /// The `N` format drops the hyphens. The panel's `id` and both triggers' `aria-controls` read
    /// this one value, so they always match.
    /// </summary>
    private readonly string _menuId = $"rmsz-{Guid.NewGuid():N}";

    // The date field's own id, so its label can point at it.
    private readonly string _dayId = $"rmsz-d-{Guid.NewGuid():N}";

    /// <summary>
    /// The panel exists in the render tree only while this is true. A second trigger click, Escape
    /// or any pick sets it false.
    /// </summary>
    private bool _open;
    /// <summary>
    /// Either null or a date-only value no earlier than tomorrow, as enforced by `PickDay`. Null
    /// disables the panel's final Snooze button.
    /// </summary>
    private DateTime? _day;

    [Parameter, EditorRequired]
    public EventCallback<SnoozeChoice> OnSnooze { get; set; }

    [Parameter]
    public bool Busy { get; set; }

    /// Render the trigger as the wide band button.
    [Parameter]
    public bool Band { get; set; }

    /// Sets `data-down="1"` on the wrapper.
    [Parameter]
    public bool Down { get; set; }

    /// <summary>
    /// This is computed on every read. Both the field's `Min` and the check in `PickDay` move
    /// forward after midnight without rebuilding the component.
    /// </summary>
    private static DateTime Tomorrow => Raldalio.Core.Time.NzClock.Today.AddDays(1);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "rmsz");
        // Blazor omits an attribute whose value is null, so `data-down` appears only when `Down`
        // is true.
        __builder.AddAttribute(2, "data-down", Down ? "1" : null);
        // The handler sits on the wrapper, so an Escape pressed on the trigger or anywhere inside
        // the panel bubbles up to it.
        __builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));

        // These are strings, not bools. A `false` bool would make Blazor drop the attribute, and
        // `aria-expanded` must stay present while the panel is closed.
        var expanded = _open ? "true" : "false";
        if (Band)
        {
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "type", "button");
            __builder.AddAttribute(6, "class", "ds-btn-control");
            __builder.AddAttribute(7, "data-size", "band");
            __builder.AddAttribute(8, "data-square", "false");
            // As a bool, `true` renders the `disabled` attribute and `false` leaves it out
            // entirely.
            __builder.AddAttribute(9, "disabled", Busy);
            __builder.AddAttribute(10, "aria-expanded", expanded);
            __builder.AddAttribute(11, "aria-controls", _menuId);
            __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpen));
            __builder.AddMarkupContent(13, "<span>Snooze</span>");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "class", "rmbtn");
            __builder.AddAttribute(17, "disabled", Busy);
            __builder.AddAttribute(18, "aria-expanded", expanded);
            __builder.AddAttribute(19, "aria-controls", _menuId);
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOpen));
            __builder.AddContent(21, "Snooze");
            __builder.CloseElement();
        }

        // Closing removes the panel from the tree. On reopen, the date field is rebuilt from
        // `_day`.
        if (_open) BuildPanel(__builder);

        __builder.CloseElement();
    }

    private void BuildPanel(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(22, "div");
        __builder.AddAttribute(23, "class", "rmsn rmsz-menu");
        __builder.AddAttribute(24, "id", _menuId);
        __builder.AddAttribute(25, "role", "group");
        __builder.AddAttribute(26, "aria-label", "Snooze until");

        // The choices are recomputed each time the panel renders, so their labels and times
        // reflect the moment it is drawn.
        foreach (var choice in ReminderWords.QuickSnoozeChoices(Raldalio.Core.Time.NzClock.Now))
        {
            __builder.OpenElement(27, "button");
            __builder.AddAttribute(28, "type", "button");
            __builder.AddAttribute(29, "class", "rmso");
            __builder.AddAttribute(30, "disabled", Busy);
            // The `foreach` variable is fresh for each iteration, so each button's lambda picks
            // its own choice.
            __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(choice)));
            __builder.OpenElement(32, "span");
            __builder.AddContent(33, choice.Label);
            __builder.CloseElement();
            __builder.OpenElement(34, "span");
            __builder.AddAttribute(35, "class", "rmsnd");
            __builder.AddContent(36, choice.When);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(37, "div");
        __builder.AddAttribute(38, "class", "rmsz-day");

        __builder.OpenElement(39, "label");
        __builder.AddAttribute(40, "class", "rmsz-dl");
        __builder.AddAttribute(41, "for", _dayId);
        __builder.AddContent(42, "Another day");
        __builder.CloseElement();

        __builder.AddMarkupContent(43, "\r\n                ");

        __builder.OpenComponent<DsDateField<string>>(44);
        __builder.AddComponentParameter(45, "Id", _dayId);
        __builder.AddComponentParameter(46, "Class", "rmsz-di");
        // This uses the same `yyyy-MM-dd` form that `PickDay` parses back, so the field's lower
        // bound and the validation agree.
        __builder.AddComponentParameter(47, "Min", Tomorrow.ToString("yyyy-MM-dd"));
        // Null when no valid day is held.
        __builder.AddComponentParameter(48, "Value", _day?.ToString("yyyy-MM-dd"));
        __builder.AddComponentParameter(49, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickDay));
        __builder.CloseComponent();

        __builder.AddMarkupContent(50, "\r\n                ");

        __builder.OpenElement(51, "button");
        __builder.AddAttribute(52, "type", "button");
        __builder.AddAttribute(53, "class", "rmso rmsz-go");
        // Stays disabled until a valid day is held, as well as while the parent reports busy.
        __builder.AddAttribute(54, "disabled", Busy || _day is null);
        __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SnoozeOnDayAsync));
        __builder.AddContent(56, "Snooze");
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.CloseElement();
    }

    private void ToggleOpen() => _open = !_open;

    private void PickDay(ChangeEventArgs e)
    {
        // The parse must match `yyyy-MM-dd` exactly, in invariant culture. A null value, any other
        // format, or today's date yields null; tomorrow's date passes and is kept with its time
        // stripped.
        _day = DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var d) && d.Date >= Tomorrow
            ? d.Date
            : null;
    }

    /// <summary>
    /// The panel is closed and the day cleared before awaiting the parent. The re-render that
    /// follows this click then shows the panel shut, however long the parent's handler runs.
    /// </summary>
    private async Task PickAsync(SnoozeChoice choice)
    {
        _open = false;
        _day = null;
        await OnSnooze.InvokeAsync(choice);
    }

    /// <summary>
    /// If no day is held, this completes without calling the parent.
    /// </summary>
    private Task SnoozeOnDayAsync() => _day is { } d
        ? PickAsync(ReminderWords.SnoozeOn(d))
        : Task.CompletedTask;

    /// <summary>
    /// Only the key name `Escape` is checked. Any other key leaves the panel as it is.
    /// </summary>
    private void OnKey(KeyboardEventArgs e)
    {
        // Close only - an Escape never snoozes anything.
        if (e.Key == "Escape") _open = false;
    }
}
