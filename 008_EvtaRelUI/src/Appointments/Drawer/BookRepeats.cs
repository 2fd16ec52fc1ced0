/*
 * Edits the repeat rule of an ApptBookRequest in place: handlers change Booking.Recurrence or its
 * fields directly and then raise OnChanged so the parent re-renders, and no state is kept here.
 * When DrawerRepeats.Drawable accepts the rule, a weekly interval select is shown; otherwise an
 * existing rule is shown as a read-only description. A day picker appears only for a drawable
 * WeeklyOnDays rule, while the ending controls appear for any rule. Endings are anchored on this
 * shift's date, and Last is null for a new booking.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Drawer;

public class BookRepeats : ComponentBase
{
    /// <summary>
    /// Owned by the parent and mutated here, so it must be set before the first render.
    /// </summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = null!;
    [Parameter] public bool IsNew { get; set; }
    [Parameter] public string Noun { get; set; } = "shift";
    [Parameter] public EventCallback OnChanged { get; set; }

    // A rule the drawer cannot express is read and kept, never silently changed.
    bool Drawable => DrawerRepeats.Drawable(Booking.Recurrence);
    /// <summary>
    /// The date part of FromDate, or of Start when FromDate is null. For example, with FromDate
    /// null and Start 14 March 09:00, this gives 14 March 00:00.
    /// </summary>
    DateTime ThisShift => (Booking.FromDate ?? Booking.Start).Date;
    /// <summary>
    /// Passed to EndingOf and EndingLine: null for a new booking, otherwise this shift's date.
    /// </summary>
    DateTime? Last => IsNew ? null : ThisShift;

    async Task WeeksAsync(ChangeEventArgs e)
    {
        // Input that is not a number is ignored and OnChanged is not raised.
        if (!int.TryParse(e.Value?.ToString(), out var weeks)) return;
        // Zero or a negative number clears the whole rule, days and ending included. An existing
        // rule keeps its days and ending and only its interval changes, while a missing rule is
        // created from Booking.Start.
        if (weeks <= 0) Booking.Recurrence = null;
        else if (Booking.Recurrence is { } r) r.Interval = weeks;
        else Booking.Recurrence = DrawerRepeats.Weekly(weeks, Booking.Start);
        await OnChanged.InvokeAsync();
    }

    // The toggle here shows which days are on by their full weekday names.
    static HashSet<string> DaysOn(ApptRecurrenceDto rule) =>
        DrawerRepeats.Week.Where(d => DrawerRepeats.On(rule, d)).Select(d => d.ToString()).ToHashSet();

    /// <summary>
    /// Built once. Each value is the DayOfWeek name, such as "Monday", which DayToggledAsync parses
    /// back with Enum.Parse. The short day word is shown, and the full word is passed as the last
    /// argument.
    /// </summary>
    readonly static DsSegment.Option[] WeekOptions = DrawerRepeats.Week
        .Select(d => new DsSegment.Option(d.ToString(), DrawerRepeats.DayWords(d).Short, null, DrawerRepeats.DayWords(d).Full))
        .ToArray();

    // The single day whose state changed is toggled. Nothing happens when none did.
    Task DayToggledAsync(ApptRecurrenceDto rule, IReadOnlySet<string> days)
    {
        var was = DaysOn(rule);
        // Takes the difference in both directions. For example, if the days were {Monday,
        // Wednesday} and are now {Monday}, this gives "Wednesday". If more than one day differs,
        // only the first is toggled.
        var changed = days.Except(was).Concat(was.Except(days)).FirstOrDefault();
        return changed is null ? Task.CompletedTask : DayAsync(rule, Enum.Parse<DayOfWeek>(changed));
    }

    async Task DayAsync(ApptRecurrenceDto rule, DayOfWeek day)
    {
        DrawerRepeats.Toggle(rule, day);
        await OnChanged.InvokeAsync();
    }

    async Task EndingAsync(ApptRecurrenceDto rule, DrawerRepeats.Ending ending)
    {
        // ThisShift is passed as the anchor for the chosen ending.
        DrawerRepeats.SetEnding(rule, ending, ThisShift);
        await OnChanged.InvokeAsync();
    }

    async Task LastDateAsync(ApptRecurrenceDto rule, ChangeEventArgs e)
    {
        // Parses the same invariant yyyy-MM-dd format that RenderEnds writes into the date field.
        // A value that does not parse leaves the rule untouched.
        if (DateTime.TryParseExact($"{e.Value}", "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var date))
        {
            rule.EndDate = date.Date;
            // Setting a last date clears the count, so the rule holds only one kind of ending.
            rule.Count = null;
            await OnChanged.InvokeAsync();
        }
    }

    async Task CountAsync(ApptRecurrenceDto rule, ChangeEventArgs e)
    {
        // Zero, negative or non-numeric input is ignored. The 500 limit exists only as the input's
        // max attribute; this method accepts any count of 1 or more.
        if (int.TryParse(e.Value?.ToString(), out var count) && count >= 1)
        {
            rule.Count = count;
            rule.EndDate = null;
            await OnChanged.InvokeAsync();
        }
    }

    /// <summary>
    /// Each helper uses its own range of sequence numbers (3–14, 15–23, 24–36 and 37–73). New
    /// frames need numbers outside these ranges so the diffing stays stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abk-rep");
        builder.AddAttribute(2, "data-tour", "roster-book-repeats");

        // A rule the drawer cannot draw gets no interval select, so its pattern cannot be edited
        // here.
        if (Drawable)
            RenderWeeks(builder);
        else if (Booking.Recurrence is { } rule)
            RenderKept(builder, rule);

        if (Booking.Recurrence is { RuleType: SeriesRuleType.WeeklyOnDays } on && Drawable)
            RenderDays(builder, on);

        // Endings are shown for kept rules as well, so a rule's end can change even when its
        // pattern cannot.
        if (Booking.Recurrence is { } byDate)
            RenderEnds(builder, byDate);

        builder.CloseElement();
    }

    void RenderWeeks(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "abk-fr");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "abk-k");
        builder.AddContent(7, "Repeats");
        builder.CloseElement();

        builder.OpenElement(8, "select");
        builder.AddAttribute(9, "class", "abk-in");
        // Shows 0 when there is no rule, and WeeksAsync reads 0 back as clearing the rule.
        builder.AddAttribute(10, "value", Booking.Recurrence?.Interval ?? 0);
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, WeeksAsync));
        // Each option reuses sequence numbers 12–14 in the loop, with no keys.
        foreach (var (weeks, text) in DrawerRepeats.Choices)
        {
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", weeks);
            builder.AddContent(14, text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderKept(RenderTreeBuilder builder, ApptRecurrenceDto rule)
    {
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "abk-fr");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "abk-k");
        builder.AddContent(19, "Repeats");
        builder.CloseElement();
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "abk-v");
        builder.AddContent(22, DrawerRepeats.Describe(rule, Booking.Start));
        builder.AddContent(23, " · kept as it repeats now");
        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderDays(RenderTreeBuilder builder, ApptRecurrenceDto rule)
    {
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "abk-fr");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "abk-k");
        builder.AddAttribute(28, "id", "abk-on");
        builder.AddContent(29, "On");
        builder.CloseElement();

        builder.OpenComponent<DsSegment>(30);
        builder.AddComponentParameter(31, "Multi", true);
        builder.AddComponentParameter(32, "Fill", true);
        builder.AddComponentParameter(33, "Options", (IReadOnlyList<DsSegment.Option>)WeekOptions);
        builder.AddComponentParameter(34, "Values", (IReadOnlySet<string>)DaysOn(rule));
        builder.AddComponentParameter(35, "ValuesChanged",
            EventCallback.Factory.Create<IReadOnlySet<string>>(this, s => DayToggledAsync(rule, s)));
        builder.AddComponentParameter(36, "LabelledBy", "abk-on");
        builder.CloseComponent();
        builder.CloseElement();
    }

    void RenderEnds(RenderTreeBuilder builder, ApptRecurrenceDto rule)
    {
        // Decides which extra field follows the segment: a date field, a count input, or nothing.
        var ends = DrawerRepeats.EndingOf(rule, Last);

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "abk-fr");
        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "abk-k");
        builder.AddAttribute(41, "id", "abk-ends");
        builder.AddContent(42, "Ends");
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "abk-ends");

        builder.OpenComponent<DsSegment>(45);
        // Rebuilt on every render. Each value is the Ending's name, which the ValueChanged
        // callback parses back into the enum.
        builder.AddComponentParameter(46, "Options", (IReadOnlyList<DsSegment.Option>)DrawerRepeats.Endings(IsNew, Noun)
            .Select(e => new DsSegment.Option(e.Ending.ToString(), e.Label)).ToList());
        builder.AddComponentParameter(47, "Value", ends.ToString());
        builder.AddComponentParameter(48, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => EndingAsync(rule, Enum.Parse<DrawerRepeats.Ending>(v))));
        builder.AddComponentParameter(49, "Fill", true);
        builder.AddComponentParameter(50, "LabelledBy", "abk-ends");
        builder.CloseComponent();

        if (ends == DrawerRepeats.Ending.OnDate)
        {
            builder.OpenComponent<DsDateField<string>>(51);
            builder.AddComponentParameter(52, "Class", "abk-in abk-date");
            builder.AddComponentParameter(53, "aria-label", "The last date");
            builder.AddComponentParameter(54, "Hint", "The last date");
            // Formatted as yyyy-MM-dd so the text round-trips through LastDateAsync. A null
            // EndDate leaves the field empty.
            builder.AddComponentParameter(55, "Value",
                rule.EndDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddComponentParameter(56, "ValueChanged",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => LastDateAsync(rule, e)));
            builder.CloseComponent();
        }
        else if (ends == DrawerRepeats.Ending.AfterCount)
        {
            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "abk-count");
            builder.OpenElement(59, "input");
            builder.AddAttribute(60, "type", "number");
            builder.AddAttribute(61, "class", "abk-in");
            builder.AddAttribute(62, "min", "1");
            builder.AddAttribute(63, "max", "500");
            builder.AddAttribute(64, "aria-label", $"How many {Noun}s");
            // A null Count leaves the input empty until a count of 1 or more is entered.
            builder.AddAttribute(65, "value", rule.Count);
            builder.AddAttribute(66, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CountAsync(rule, e)));
            builder.CloseElement();
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "abk-k");
            builder.AddContent(69, $"{Noun}s");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(70, "span");
        builder.AddAttribute(71, "class", "abk-k");
        // The polite live region lets screen readers announce the summary line whenever the ending
        // changes.
        builder.AddAttribute(72, "aria-live", "polite");
        builder.AddContent(73, DrawerRepeats.EndingLine(rule, Last, Noun));
        builder.CloseElement();

        builder.CloseElement();
    }
}
