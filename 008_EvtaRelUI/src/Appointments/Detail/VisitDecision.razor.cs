/*
 * Renders the decision part of an appointment detail: an optional read-only training-module
 * summary for cards awaiting review, then, only when the detail allows a decision, a "What
 * happened" radio group and the extra fields the picked answer calls for. Every pick and field
 * edit goes straight to the shared VisitReviewState through its Pick and Set methods, and the next
 * render reads the values back from it, so the component keeps no copy of the answers. The radio
 * group uses a roving tab stop: one option has tabindex 0, and arrow keys move both the choice and
 * the focus, using element references captured on each render.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

// What happened - the options, as a roving radio group; the single decision the approver
// makes, carrying the fields each answer needs.

using DetailChoice = Raldalio.Client.Appointments.DetailChoice;

public class VisitDecision : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    [Parameter] public ApptCentreDto? Centre { get; set; }
    [Parameter, EditorRequired] public VisitReviewState Review { get; set; } = null!;

    // Id of the "What happened" heading; the basis and told-day labels hang their ids from it.
    [Parameter] public string HeadId { get; set; } = null!;

    // How the approver knows.
    private static readonly AttendanceBasis[] Bases =
    [
        AttendanceBasis.Received,
        AttendanceBasis.Server,
        AttendanceBasis.Observed,
        AttendanceBasis.ClockTime,
        AttendanceBasis.IpadScan,
        AttendanceBasis.QrScan,
        AttendanceBasis.Sms,
        AttendanceBasis.Sign,
        AttendanceBasis.Kiosk,
        AttendanceBasis.Other,
        AttendanceBasis.Nothing,
    ];

    /// <summary>
    /// Built once from Bases, each basis once, so the basis radios keep this fixed order. The value is nullable only
    /// to match VisitRadios&lt;AttendanceBasis?&gt;.
    /// </summary>
    private static readonly IReadOnlyList<(AttendanceBasis? Value, string Label)> BasisChoices = Bases.Distinct()
        .Select(b => ((AttendanceBasis?)b, DetailWords.Basis(b)))
        .ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The module summary sits outside the CanDecide gate below, so it still shows when the
        // approver cannot decide; it needs both a module and a card still awaiting review.
        if (Detail.Module is { } module && Detail.Card.AwaitsReview)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "avd-sec");
            builder.AddMarkupContent(2, "<h3 class=\"avd-sh\" data-chk=\"1\">Training module<span class=\"avd-chk\">Awaiting review</span></h3>\r\n        ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "avd-rows");

            builder.OpenElement(5, "span");
            builder.AddContent(6, "Course");
            builder.OpenElement(7, "b");
            builder.AddContent(8, module.Course);
            builder.CloseElement();
            builder.CloseElement();

            // The Type and Instead of rows are left out when null or empty, so the rows block can
            // hold just Course.
            if (module.Kind is { Length: > 0 } kind)
            {
                builder.OpenElement(9, "span");
                builder.AddContent(10, "Type");
                builder.OpenElement(11, "b");
                builder.AddContent(12, kind);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (module.InsteadOf is { Length: > 0 } insteadOf)
            {
                builder.OpenElement(13, "span");
                builder.AddContent(14, "Instead of");
                builder.OpenElement(15, "b");
                builder.AddContent(16, insteadOf);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Any result other than ModuleResult.Done reads "Not finished"; a null result leaves
            // the row out.
            if (module.Result is { } result)
            {
                builder.OpenElement(17, "span");
                builder.AddContent(18, "Result");
                builder.OpenElement(19, "b");
                builder.AddContent(20, result == ModuleResult.Done ? "Done" : "Not finished");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Without decision rights nothing below renders, not even the heading that carries the
        // HeadId id.
        if (!Detail.CanDecide) return;

        var choices = DetailReview.Choices(Detail, true);
        // The index that gets tabindex 0: the picked choice if it is offered, else the first
        // option.
        var current = Current(choices);

        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "avd-sec");

        builder.OpenElement(23, "h3");
        builder.AddAttribute(24, "class", "avd-sh");
        builder.AddAttribute(25, "id", HeadId);
        // A tabindex of -1 lets script focus the heading while keeping it out of the Tab order.
        builder.AddAttribute(26, "tabindex", "-1");
        builder.AddAttribute(27, "data-chk", "1");
        builder.AddContent(28, "What happened");
        builder.AddMarkupContent(29, "<span class=\"avd-chk\">Decide</span>");
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n        ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "avd-ol");
        builder.AddAttribute(33, "role", "radiogroup");
        builder.AddAttribute(34, "aria-label", "What happened");
        builder.AddAttribute(35, "data-arrows");
        for (var i = 0; i < choices.Count; i++)
        {
            var option = choices[i];
            // The for loop shares one variable i across all iterations, so the handlers and the
            // reference capture close over this per-iteration copy; capturing i would give every
            // option the final count.
            var at = i;
            var picked = Review.Choice == option.Choice;

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "avd-op");
            builder.AddAttribute(39, "role", "radio");
            builder.AddAttribute(40, "aria-checked", picked ? "true" : "false");
            // A null value makes Blazor leave data-on off, so only the picked option carries the
            // attribute.
            builder.AddAttribute(41, "data-on", picked ? "1" : null);
            // Roving tab stop: only one option is reachable with Tab, e.g. with three options and
            // the second picked, tabindex reads -1, 0, -1.
            builder.AddAttribute(42, "tabindex", at == current ? 0 : -1);
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Review.Pick(option.Choice)));
            builder.AddAttribute(44, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => KeyAsync(e, choices, at)));
            // Each render overwrites the reference at index at; _options has one slot per
            // DetailChoice value, so the choice list must not be longer than that enum.
            builder.AddElementReferenceCapture(45, r => _options[at] = r);

            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "avd-oi");
            builder.AddAttribute(48, "aria-hidden", "true");
            builder.AddContent(49, Glyph(option.Choice));
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n                    ");

            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "avd-on");
            builder.AddContent(53, option.Label);
            if (option.Proposed)
                builder.AddMarkupContent(54, "<span class=\"avd-badge\">Proposed</span>");
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n                    ");

            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "avd-od");
            builder.AddContent(58, option.Desc);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // The warning and its confirm box show only while DidNotAttendWarning returns text for the
        // current choice; the tick is stored on Review through TickNotThere.
        if (DetailReview.DidNotAttendWarning(Detail, Review.Choice) is { } warning)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "avd-warn");
            builder.AddAttribute(61, "role", "alert");
            builder.OpenElement(62, "span");
            builder.AddContent(63, warning);
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n                ");
            builder.OpenComponent<DsInputCheckbox>(65);
            builder.AddComponentParameter(66, "Label", "I have checked: they did not attend");
            builder.AddComponentParameter(67, "Checked", Review.CheckedNotThere);
            builder.AddComponentParameter(68, "CheckedChanged", EventCallback.Factory.Create<bool>(this, Review.TickNotThere));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The span id built from HeadId labels the basis radios through LabelledBy, so both must
        // use the same suffix.
        if (DetailReview.NeedsBasis(Detail, Review.Choice))
        {
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "avd-k");
            builder.AddAttribute(71, "id", HeadId + "-basis");
            builder.AddContent(72, "How do you know it happened?");
            builder.CloseElement();
            builder.AddMarkupContent(73, "\r\n            ");
            builder.OpenComponent<VisitRadios<AttendanceBasis?>>(74);
            builder.AddComponentParameter(75, "Class", "avd-pk");
            builder.AddComponentParameter(76, "LabelledBy", HeadId + "-basis");
            builder.AddComponentParameter(77, "Choices", BasisChoices);
            builder.AddComponentParameter(78, "Value", Review.Basis);
            builder.AddComponentParameter(79, "OnPick", EventCallback.Factory.Create<AttendanceBasis?>(this, PickBasis));
            builder.CloseComponent();
        }

        // The select needs at least one cut time; with none listed the whole row is skipped even
        // if the choice takes a cut.
        if (DetailReview.TakesCut(Detail, Review.Choice) && Detail.CutChoices.Count > 0)
        {
            builder.OpenElement(80, "label");
            builder.AddAttribute(81, "class", "avd-inl");
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "avd-k");
            builder.AddContent(84, DetailReview.CutLabel(Review.Choice));
            builder.CloseElement();
            builder.AddMarkupContent(85, "\r\n                ");

            builder.OpenElement(86, "select");
            builder.AddAttribute(87, "class", "avd-fin");
            // Option values are indexes into Detail.CutChoices, not times: with three choices and
            // Review.Cut equal to the second, CutIndex gives "1" and that option shows as
            // selected; SetCut maps a pick back the same way.
            builder.AddAttribute(88, "value", CutIndex);
            builder.AddAttribute(89, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetCut));
            for (var o = 0; o < Detail.CutChoices.Count; o++)
            {
                builder.OpenElement(90, "option");
                builder.AddAttribute(91, "value", o.ToString(System.Globalization.CultureInfo.InvariantCulture));
                builder.AddContent(92, RosterView.Clock(Detail.CutChoices[o]));
                builder.CloseElement();
            }
            builder.CloseElement();

            // The checked-out time is shown beside the select for reference, only when the
            // attendance record has one.
            if (Detail.Attendance?.OutAt is { } outAt)
            {
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "avd-k");
                builder.AddContent(95, "Checked out ");
                builder.AddContent(96, RosterView.Clock(outAt));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (Review.Choice == DetailChoice.ClientCancelled)
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "avd-inl");
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "avd-k");
            builder.AddAttribute(101, "id", HeadId + "-told");
            builder.AddContent(102, "When were you told?");
            builder.CloseElement();
            builder.AddMarkupContent(103, "\r\n                ");

            // The visit's calendar day is passed as Max for the told-day field and is the value
            // shown while Review.ToldDay is null.
            var visitDay = Detail.Card.Start.Date;
            builder.OpenComponent<DsDateField<string>>(104);
            builder.AddComponentParameter(105, "Class", "avd-fin");
            builder.AddComponentParameter(106, "aria-label", "The day you were told");
            builder.AddComponentParameter(107, "Max", Iso(visitDay));
            builder.AddComponentParameter(108, "Value", Iso(Review.ToldDay ?? visitDay));
            builder.AddComponentParameter(109, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetToldDay));
            builder.CloseComponent();
            builder.AddMarkupContent(110, "\r\n                ");

            builder.OpenElement(111, "input");
            builder.AddAttribute(112, "type", "time");
            builder.AddAttribute(113, "class", "avd-fin");
            builder.AddAttribute(114, "aria-label", "The time you were told");
            builder.AddAttribute(115, "aria-required", "true");
            builder.AddAttribute(116, "value", Review.ToldTime);
            // Each input event passes the raw field text, or null, to Review; no parsing happens
            // here.
            builder.AddAttribute(117, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Review.PickToldTime(e.Value?.ToString())));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(118, "\r\n            ");

            builder.OpenElement(119, "label");
            builder.AddAttribute(120, "class", "avd-inl");
            builder.OpenElement(121, "span");
            builder.AddAttribute(122, "class", "avd-k");
            builder.AddContent(123, "Reason");
            builder.CloseElement();
            builder.AddMarkupContent(124, "\r\n                ");
            builder.OpenElement(125, "input");
            builder.AddAttribute(126, "class", "avd-fin avd-grow");
            // The 500-character cap applies in the browser; no length check happens in this
            // handler.
            builder.AddAttribute(127, "maxlength", "500");
            builder.AddAttribute(128, "aria-required", "true");
            builder.AddAttribute(129, "placeholder", "Why the client cancelled");
            builder.AddAttribute(130, "value", Review.CancelReason);
            builder.AddAttribute(131, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Review.SetCancelReason(e.Value?.ToString())));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the "What happened" section opened before the heading.
        builder.CloseElement();
    }

    /// <summary>
    /// A null from the radios is dropped, so the basis radios can set or change a basis but never
    /// clear it.
    /// </summary>
    private void PickBasis(AttendanceBasis? basis)
    {
        if (basis is { } b) Review.PickBasis(b);
    }

    /// <summary>
    /// Returns the index of Review.Choice in choices, or 0 when nothing is picked or the picked
    /// choice is not offered, so some option always holds the tab stop while the list is non-empty.
    /// </summary>
    private int Current(IReadOnlyList<DetailChoiceWords> choices)
    {
        if (Review.Choice is { } c)
        {
            // The list is copied only to use FindIndex.
            var found = choices.ToList().FindIndex(x => x.Choice == c);
            if (found >= 0) return found;
        }
        return 0;
    }

    /// <summary>
    /// Empty string when no cut is picked or the picked value is not in CutChoices; then no option
    /// value matches.
    /// </summary>
    private string CutIndex => Review.Cut is { } c && Detail.CutChoices.IndexOf(c) is var i and >= 0
        ? i.ToString(System.Globalization.CultureInfo.InvariantCulture)
        : "";

    /// <summary>
    /// Invariant culture and yyyy-MM-dd give the form HTML date values use, with ASCII digits in
    /// any UI culture.
    /// </summary>
    private static string Iso(DateTime day) =>
        day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Text that is not exactly yyyy-MM-dd, including empty or null, clears ToldDay, and the field
    /// then shows the visit day again.
    /// </summary>
    private void SetToldDay(ChangeEventArgs e) => Review.PickToldDay(
        DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : null);

    /// <summary>
    /// Non-numeric or out-of-range values are ignored, leaving the current cut as it was; "1" with
    /// three cut choices picks the second.
    /// </summary>
    private void SetCut(ChangeEventArgs e)
    {
        if (int.TryParse(
            e.Value?.ToString(),
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out var i) && i >= 0 && i < Detail.CutChoices.Count)
            Review.PickCut(Detail.CutChoices[i]);
    }

    // One focusable element per option, read by index.
    private readonly ElementReference[] _options = new ElementReference[Enum.GetValues<DetailChoice>().Length];

    /// <summary>
    /// DetailKeys.Step turns the key into the next index, or null for keys it does not handle,
    /// which then do nothing; moving selects the new option and then focuses it, as arrow keys do
    /// in a radio group.
    /// </summary>
    private async Task KeyAsync(KeyboardEventArgs e, IReadOnlyList<DetailChoiceWords> choices, int at)
    {
        if (DetailKeys.Step(e.Key, choices.Count, at) is not { } next) return;
        Review.Pick(choices[next].Choice);
        // Focusing can throw if the captured element is no longer in the page; the choice is
        // already picked, so the error is dropped.
        try { await _options[next].FocusAsync(); }
        catch { }
    }

    // The art; decoration, so aria-hidden and focusable=false throughout.
    private static MarkupString Glyph(DetailChoice c) => new(Svg(c switch
    {
        DetailChoice.ClockTime => "<circle cx=\"8\" cy=\"8\" r=\"6\"/><path d=\"M8 4.6V8l2.2 1.4\"/><path d=\"M11.5 12.5 14 15\"/>",
        DetailChoice.PhoneCalled => "<path d=\"M9 3H3.5v10H9\"/><path d=\"M7 8h7\"/><path d=\"M11.5 5.5 14 8l-2.5 2.5\"/>",
        DetailChoice.ManualEntry => "<path d=\"M2.5 7.5 8 3l5.5 4.5V13h-11z\"/><path d=\"M6.5 9.5l3 3m0-3-3 3\"/>",
        DetailChoice.NoAttendance => "<circle cx=\"8\" cy=\"8\" r=\"6\"/><path d=\"M3.8 12.2l8.4-8.4\"/>",
        DetailChoice.EarlyFinish => "<rect x=\"6.5\" y=\"1.8\" width=\"3\" height=\"8.4\" rx=\"1.5\"/><circle cx=\"8\" cy=\"12\" r=\"2.4\"/><path d=\"M8 6.5v4\"/>",
        DetailChoice.ClientCancelled => "<rect x=\"2.5\" y=\"3.5\" width=\"11\" height=\"10\" rx=\"1.5\"/><path d=\"M2.5 6.5h11\"/><path d=\"M6.5 8.6l3 3m0-3-3 3\"/>",
        DetailChoice.Other => "<circle cx=\"8\" cy=\"5.5\" r=\"2.4\"/><path d=\"M3.5 14c.3-2.6 2.2-4 4.5-4s4.2 1.4 4.5 4\"/><path d=\"M12 2l3 3m0-3-3 3\"/>",
        _ => "<circle cx=\"8\" cy=\"8\" r=\"6\"/><path d=\"M5.4 8.2 7.2 10l3.4-3.8\"/>",
    }));

    /// <summary>
    /// Wraps path data in a 16 by 16 outline SVG that strokes in the current text colour and is not
    /// focusable, so each glyph follows the option's colour.
    /// </summary>
    internal static string Svg(string shapes) =>
        "<svg viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" " +
        "stroke-linecap=\"round\" stroke-linejoin=\"round\" focusable=\"false\">" + shapes + "</svg>";
}
