/*
 * Renders one person's availability as two sections: repeating weekly blocks, shown both in a week
 * view and as a list of rows, and one-day stretches, shown as rows. Rendering is written by hand
 * in BuildRenderTree, and each section and helper opens its own region so its sequence numbers can
 * restart at zero. Rows and buttons change no data themselves; they raise the callbacks with a row
 * key, or a series id for Stop, and the parent acts. SelectKey, BusyKey and ProblemKey are
 * compared with each row's key on every render, and CanAsk rewords the buttons as requests.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>One person's availability in two sections. "Every week" holds the repeating blocks, "One day only" the single stretches, each row with the buttons that change it or ask for a change.</summary>
public class BlockList : ComponentBase
{
    /// <summary>
    /// Both are read on every render without a null check, so the parent must set them before the
    /// first render; EditorRequired only produces a design-time warning.
    /// </summary>
    [Parameter, EditorRequired] public ApptAvailabilityDto Availability { get; set; } = null!;
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    /// <summary>The row on the calendar, some work or one thing off; at most one.</summary>
    [Parameter] public string? SelectKey { get; set; }
    /// <summary>
    /// Raised through PickAsync when the week view reports a picked block.
    /// </summary>
    [Parameter] public EventCallback<ApptWeeklyBlockDto> OnSelect { get; set; }
    /// <summary>The key of the row to open.</summary>
    [Parameter] public EventCallback<string?> OnOpen { get; set; }
    /// <summary>The key of the row to edit.</summary>
    [Parameter] public EventCallback<string?> OnEdit { get; set; }
    /// <summary>
    /// Carries the block's series id rather than a row key, unlike OnEdit and OnRemove.
    /// </summary>
    [Parameter] public EventCallback<int> OnStop { get; set; }
    [Parameter] public EventCallback<string?> OnRemove { get; set; }
    /// <summary>The row a held note explains inline; no other row gets it.</summary>
    [Parameter] public string? ProblemKey { get; set; }
    /// <summary>
    /// Shown only in the row whose key equals ProblemKey; every other row is given null.
    /// </summary>
    [Parameter] public string? Problem { get; set; }
    /// <summary>The row whose change or ask is in flight; its buttons fall silent until the reply comes back.</summary>
    [Parameter] public string? BusyKey { get; set; }

    /// <summary>
    /// Blazor leaves out an attribute whose value is null, so aria-disabled="true" appears only on
    /// busy rows and is absent otherwise.
    /// </summary>
    private static string? Off(bool busy) => busy ? "true" : null;
    /// <summary>
    /// Centre.Now with the time cut off; weekly rows use it for their meta and line text.
    /// </summary>
    private DateTime Today => Centre.Now.Date;
    /// <summary>
    /// Parsed from SelectKey on each access, so a selected date of a series and the series itself
    /// both resolve to the same series id.
    /// </summary>
    private int? SelectedSeries => AvailabilityKeys.SeriesOf(SelectKey);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Separate regions 0 and 1 keep the two sections' sequence numbers from clashing.
        WeeklySection(builder, 0);
        DaysSection(builder, 1);
    }

    private void WeeklySection(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abl-sec");
        Head(builder, 2, "weekly", "Every week", Availability.Weekly.Count);

        // The week view gets the same blocks, the selected series and the reasons, and its picks
        // come back through PickAsync.
        builder.OpenComponent<AvailabilityWeek>(3);
        builder.AddComponentParameter(4, "Weekly", Availability.Weekly);
        builder.AddComponentParameter(5, "SelectedSeriesId", SelectedSeries);
        builder.AddComponentParameter(6, "Reasons", Centre.BlockReasons);
        builder.AddComponentParameter(7, "OnSelect", EventCallback.Factory.Create<ApptWeeklyBlockDto>(this, PickAsync));
        builder.CloseComponent();

        if (Availability.Weekly.Count > 0)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "abl-bl");
            builder.AddAttribute(10, "role", "list");
            foreach (var block in Availability.Weekly)
            {
                // The row key is derived from the series id, so BusyKey and ProblemKey must use
                // the same form to match a weekly row.
                var row = AvailabilityKeys.Series(block.SeriesId);
                var zone = AvailabilityWords.WeeklyZone(block, Centre.BlockReasons, false);
                // Null when the block has no next occurrence and none of its dates is selected;
                // the row then gets CanOpen false.
                var open = OpenKey(block);
                var (meta, warn) = AvailabilityWords.WeeklyMeta(block, Today);
                var busy = BusyKey == row;
                // Computed once so the visible line and the buttons' aria labels use the same
                // text.
                var line = AvailabilityVersions.RowLine(block, Today);

                builder.OpenComponent<AvailabilityRow>(11);
                builder.AddComponentParameter(12, "RowKey", row);
                builder.AddComponentParameter(13, "ZoneKey", AvailabilityWords.ZoneKey(zone));
                builder.AddComponentParameter(14, "Title", block.Label);
                builder.AddComponentParameter(15, "Line", line);
                builder.AddComponentParameter(16, "Later", AvailabilityVersions.LaterLines(block));
                builder.AddComponentParameter(17, "Meta", meta);
                builder.AddComponentParameter(18, "MetaWarn", warn);
                builder.AddComponentParameter(19, "Selected", SelectedSeries == block.SeriesId);
                builder.AddComponentParameter(20, "CanOpen", open != null);
                // The foreach variables are declared inside the loop, so each closure captures its
                // own row's open key.
                builder.AddComponentParameter(21, "OnOpen", EventCallback.Factory.Create(this, () => OnOpen.InvokeAsync(open)));
                builder.AddComponentParameter(22, "Problem", ProblemKey == row ? Problem : null);
                builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(content =>
                {
                    // With neither right, ChildContent renders nothing and the row has no buttons.
                    if (!Availability.CanChange && !Availability.CanAsk) return;
                    // Stop is always offered when buttons show, but Edit only when CanEdit allows
                    // it for this block.
                    if (AvailabilityWords.CanEdit(block))
                    {
                        Button(content, 0, "edit", "Edit", block.Label, line, busy, () => OnEdit.InvokeAsync(row));
                    }
                    Button(content, 1, "stop", "Stop", block.Label, line, busy, () => OnStop.InvokeAsync(block.SeriesId));
                }));
                // Keying by row lets Blazor match each row component to the same block across
                // renders, so rows keep their state when blocks are added, removed or reordered.
                builder.SetKey(row);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "abl-k abl-none");
            // Shown in place of the list when there are no weekly blocks.
            builder.AddContent(26, AvailabilityWords.First(Availability.Name) + " has no weekly blocks.");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void DaysSection(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abl-sec");
        Head(builder, 2, "days", "One day only", Availability.Days.Count);

        if (Availability.Days.Count > 0)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "abl-bl");
            builder.AddAttribute(5, "role", "list");
            foreach (var day in Availability.Days)
            {
                var (meta, warn) = AvailabilityWords.DayMeta(day);
                var busy = BusyKey == day.Key;
                // Strict comparison: a day ending at 17:00 still counts as ahead at 16:59 but not
                // at 17:00, and from then on has no Remove button.
                var ahead = day.End > Centre.Now;
                var line = AvailabilityWords.DayLine(day.Start, day.End);

                builder.OpenComponent<AvailabilityRow>(6);
                builder.AddComponentParameter(7, "RowKey", day.Key);
                builder.AddComponentParameter(8, "ZoneKey", AvailabilityWords.ZoneKey(day.Zone));
                builder.AddComponentParameter(9, "Title", day.Label);
                builder.AddComponentParameter(10, "Line", line);
                builder.AddComponentParameter(11, "Meta", meta);
                builder.AddComponentParameter(12, "MetaWarn", warn);
                builder.AddComponentParameter(13, "Selected", SelectKey == day.Key);
                // Each day row has its own key, so it can always be opened.
                builder.AddComponentParameter(14, "CanOpen", true);
                builder.AddComponentParameter(15, "OnOpen", EventCallback.Factory.Create(this, () => OnOpen.InvokeAsync(day.Key)));
                builder.AddComponentParameter(16, "Problem", ProblemKey == day.Key ? Problem : null);
                builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content =>
                {
                    if (!Availability.CanChange && !Availability.CanAsk) return;
                    // Unlike weekly rows, every day row gets Edit whenever the user may change or
                    // ask.
                    Button(content, 0, "edit", "Edit", day.Label, line, busy, () => OnEdit.InvokeAsync(day.Key));
                    if (ahead)
                    {
                        Button(content, 1, "remove", "Remove", day.Label, line, busy, () => OnRemove.InvokeAsync(day.Key));
                    }
                }));
                // Day keys must be unique in the list, since Blazor rejects duplicate keys among
                // siblings.
                builder.SetKey(day.Key);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "abl-k abl-none");
            // Shown when the list is empty.
            builder.AddContent(20, "None coming up.");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A section heading with the number of rows beside it when there are any.</summary>
    private static void Head(RenderTreeBuilder builder, int sequence, string key, string title, int count)
    {
        // Its own region lets the caller place the heading at any sequence without clashing with
        // the numbers used here.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abl-sh");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "abl-st");
        // A tabindex of -1 lets script move focus to the heading, found by its data-head value,
        // while leaving it out of the tab order.
        builder.AddAttribute(4, "tabindex", "-1");
        builder.AddAttribute(5, "data-head", key);
        builder.AddContent(6, title);
        builder.CloseElement();
        // With zero rows no count badge is drawn, only the title.
        if (count > 0)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "abl-k");
            builder.AddContent(9, count);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A row button; while the row is busy a click does nothing.</summary>
    private void Button(RenderTreeBuilder builder, int sequence, string act, string what, string title, string line, bool busy, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pctl");
        builder.AddAttribute(3, "data-act", act);
        // The label joins the worded action, the row title and its line so a screen reader can
        // tell one row's buttons from another's.
        builder.AddAttribute(4, "aria-label", AvailabilityWords.ActName(Act(what), title, line));
        builder.AddAttribute(5, "aria-disabled", Off(busy));
        // busy is the value captured at this render; the button stays enabled and focusable, a
        // click while busy returns at once, and a new render with BusyKey cleared is needed before
        // it acts again.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => busy ? Task.CompletedTask : onClick()));
        // Goes through Act, so an ask-only user sees, for example, "Ask to stop" instead of
        // "Stop".
        builder.AddContent(7, Act(what));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>When this block's series is selected on a particular date, that selection is opened; otherwise the block's next occurrence.</summary>
    private string? OpenKey(ApptWeeklyBlockDto b) => SelectedSeries is { } sel && sel == b.SeriesId && AvailabilityKeys.DateOf(SelectKey) != null
        ? SelectKey : b.NextKey;

    /// <summary>
    /// Wraps OnSelect so the week view gets a callback bound to this component.
    /// </summary>
    private async Task PickAsync(ApptWeeklyBlockDto b)
    {
        await OnSelect.InvokeAsync(b);
    }

    /// <summary>A user who may only ask sees each action worded as a request.</summary>
    private string Act(string what) => !Availability.CanAsk ? what : what switch
    {
        "Edit" => "Ask to change",
        "Stop" => "Ask to stop",
        "Remove" => "Ask to remove",
        _ => what
    };
}
