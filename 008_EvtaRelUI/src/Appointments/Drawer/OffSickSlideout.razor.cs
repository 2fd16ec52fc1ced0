/*
 * Drives a slide-out drawer that records sick leave for the person and start time named by the
 * Request parameter, which also decides whether the drawer is open. Each time a new Request
 * arrives, the form state is reset and PreviewAsync asks the API what the chosen length would take
 * off the roster. Every change of length, hours or extra days asks again, and a sequence counter
 * keeps only the newest answer. RecordAsync sends the same request that Ask builds for the
 * preview, then shows a summary and tells the parent through OnChanged. BuildRenderTree builds the
 * markup by hand, and BuildLeavePanel and BuildNotePanel add the middle sections.
 */
namespace EvtaRel.UI.Appointments.Drawer;

using Detail;

using Forms.Phone;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Core.Roster;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Sick leave at a glance: the length radios, a days/hours box where a length needs one, the note,
/// and what comes off the roster.
/// </summary>
public class OffSickSlideout : ComponentBase
{
    /// <summary>
    /// The length the leave covers. Ask turns each value into request fields: Shift sends the
    /// request's key, Half sets HalfDay, Hours sends _hours, More sends _moreDays, and Day sends
    /// none of them.
    /// </summary>
    private enum Span
    {
        Shift = 0,
        Day = 1,
        Half = 2,
        Hours = 3,
        More = 4,
    }

    /// <summary>
    /// Builds the radio list for the Days section. A request that names a shift (Key set) offers
    /// This shift, Whole day and More days, with no hours or half day. One without a key offers the
    /// hours option, and adds Half day only when the preview says the person is salaried. Salaried
    /// comes from the preview, so the first render, before the preview answers, shows the
    /// non-salaried list.
    /// </summary>
    private static IReadOnlyList<(Span, string)> SpanChoices(OffSickSlide r, bool salaried)
    {
        // The Hours label shows the start time that OffSickRules.FromTime gives for the request's
        // From. It is built even when the list returned leaves Hours out.
        var hours = (Span.Hours, "From " + SeriesRules.Clock(OffSickRules.FromTime(r.From, 1).start));
        if (r.Key is null && salaried)
            return [(Span.Day, "Full day"), (Span.Half, "Half day"), hours, (Span.More, "More days")];

        IReadOnlyList<(Span, string)> f = r.Key is null ? [(Span.Day, "Whole day"), hours, (Span.More, "More days")] : [(Span.Shift, "This shift"), (Span.Day, "Whole day"), (Span.More, "More days")];
        return f;
    }

    /// <summary>
    /// Holds the Request last acted on, so OnParametersSetAsync can tell a new request from a plain
    /// re-render by the parent.
    /// </summary>
    private OffSickSlide? _for;
    /// <summary>
    /// The aside element, captured during render and focused by OnAfterRenderAsync.
    /// </summary>
    private ElementReference _panel;
    /// <summary>
    /// _wasOpen remembers whether the previous render was open, so focus moves only on the change
    /// from closed to open. _busy is true while RecordAsync waits on the API.
    /// </summary>
    private bool _wasOpen, _busy;
    private Span _span;
    /// <summary>
    /// _seq counts preview calls. Each call keeps its own number and applies its result only if no
    /// later call has started.
    /// </summary>
    private int _seq, _moreDays = 1;
    /// <summary>
    /// Reset from OffSickRules.DefaultHours on each new request and again whenever Hours is picked.
    /// 1 is also the fallback for unreadable input.
    /// </summary>
    private double _hours = 1;
    /// <summary>
    /// _failure holds the latest error text, either from a thrown call or from a problem the record
    /// call returns. _note is the raw text of the note box.
    /// </summary>
    private string? _note, _failure;
    /// <summary>
    /// _preview is the newest preview answer, null while the first one is pending. _done is the
    /// record answer, and once it is set the body shows the summary instead of the form.
    /// </summary>
    private ApptOffSickDto? _preview, _done;
    /// <summary>
    /// A local failure is shown ahead of any problem the preview reports.
    /// </summary>
    private string? Problem => _failure ?? _preview?.Problem;
    /// <summary>
    /// Recording needs a preview with no problem, no local failure and no call in flight. The
    /// Record button's disabled state and RecordAsync's guard both use this rule.
    /// </summary>
    private bool CanRecord => _preview is { Problem: null } && _failure is null && !_busy;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Parameter] public OffSickSlide? Request { get; set; }
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    /// The parent opens the drawer by setting Request and closes it by clearing it. OnClose only
    /// asks the parent to do so.
    /// </summary>
    private bool IsOpen => Request is not null;
    /// <summary>
    /// Until the preview arrives, Own is false and Name is unknown, so the label starts as "Off
    /// sick · staff member".
    /// </summary>
    private string DialogName => "Off sick · " + (Own ? "you" : _preview?.Name is { Length: > 0 } name ? name : "staff member");

    /// <summary>Whether the leave is the viewer's own, as the preview says; false until the preview has answered.</summary>
    private bool Own => _preview?.Own is true;

    /// <summary>The request as the drawer means it.</summary>
    private ApptOffSickRequest Ask() => new()
    {
        WorkerId = Request!.PersonId,
        From = Request.From,
        MoreDays = _span == Span.More ? _moreDays : 0,
        Key = _span == Span.Shift ? Request.Key : null,
        HalfDay = _span == Span.Half,
        Hours = _span == Span.Hours ? _hours : null,
        Note = string.IsNullOrWhiteSpace(_note) ? null : _note.Trim(),
    };

    /// <summary>A new request opens at the shift when it names one, and at a whole day otherwise.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // The parent may re-render with the same Request. Returning here keeps the user's choices
        // and typed values instead of resetting them.
        if (Request == _for)
            return;

        _for = Request;
        // Closing only records the null. The old state stays until the next request resets it.
        if (Request is null)
            return;

        // A request with a key starts on This shift, one without on Whole day, matching the first
        // choice SpanChoices offers in each case.
        _span = Request.Key is null ? Span.Day : Span.Shift;
        _moreDays = 1;
        // Salaried is not known before the first preview, so the default hours here are taken as
        // for a non-salaried person. PickSpanAsync recomputes them with the preview's answer.
        _hours = OffSickRules.DefaultHours(Request.From, false);
        _note = null;
        // Clearing both answers makes the leave panel show its loading text and brings back the
        // form in place of any earlier summary.
        _preview = _done = null;
        _failure = null;
        _busy = false;
        // Blazor renders once while this awaits, showing the loading text, and again when the
        // preview completes.
        await PreviewAsync();
    }

    private async Task PreviewAsync()
    {
        // Example: picking Hours starts call 3 and typing hours starts call 4. When call 3 answers
        // late, _seq is already 4, so call 3's result is dropped and call 4's stands.
        var seq = ++_seq;
        // The previous preview stays on screen while the new one is pending; only the failure text
        // is cleared.
        _failure = null;
        try
        {
            var preview = await Api.PreviewOffSickAsync(Ask());
            if (seq == _seq)
                _preview = preview;
        }
        catch (Exception e)
        {
            // A failure from a superseded call is dropped the same way, so it cannot hide a newer
            // result.
            if (seq == _seq)
                _failure = e.ToUserMessage();
        }
    }

    /// <summary>One span at a time, and the working day's hours as the default of the hours box.</summary>
    private async Task PickSpanAsync(Span span)
    {
        // Picking the current span again sends no new preview.
        if (span == _span)
            return;

        // Each switch to Hours resets the box to the default for the request's day, now using the
        // preview's salaried answer, so hours typed earlier are not kept.
        if (span == Span.Hours && Request is { } r)
            _hours = OffSickRules.DefaultHours(r.From, _preview?.Salaried == true);

        _span = span;
        await PreviewAsync();
    }

    private async Task HoursAsync(ChangeEventArgs e)
    {
        // Input is read with the invariant culture, so the decimal point must be '.'. The value is
        // rounded to the nearest quarter hour and kept between 0.25 and 24. Example: 7.4 gives
        // 29.6 quarters, rounded to 30, so 7.5 hours; 0.1 rounds to 0 and is raised to 0.25; 30 is
        // capped at 24; text that does not parse becomes 1.
        _hours = double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var h)
            ? Math.Clamp(Math.Round(h * 4) / 4, 0.25, 24)
            : 1;
        await PreviewAsync();
    }

    private async Task MoreDaysAsync(ChangeEventArgs e)
    {
        // Days after the first are kept between 1 and 13, the same range the input's min and max
        // show. 0 becomes 1, 20 becomes 13, and unreadable text becomes 1.
        _moreDays = int.TryParse(e.Value?.ToString(), out var d) ? Math.Clamp(d, 1, 13) : 1;
        await PreviewAsync();
    }

    private async Task RecordAsync()
    {
        // The rule that disables the button is checked again here, so a call made while the button
        // should be disabled does nothing.
        if (!CanRecord)
            return;

        // While busy, CanRecord is false and CloseAsync ignores closing, so the leave cannot be
        // recorded twice and the drawer cannot close mid-call.
        _busy = true;
        try
        {
            var done = await Api.RecordOffSickAsync(Ask());
            // A returned problem is shown as the failure and leaves _done null, so the form stays
            // up and the parent is not told of a change.
            if (done.Problem is { } problem)
            {
                _failure = problem;
                return;
            }

            _done = done;
            // The parent hears of the change only after a successful record, and the drawer stays
            // open on the summary.
            await OnChanged.InvokeAsync();
        }
        catch (Exception e)
        {
            _failure = e.ToUserMessage();
        }
        finally
        {
            // Runs on every path, including the early return for a problem, so the buttons come
            // back.
            _busy = false;
        }
    }

    /// <summary>
    /// Builds the summary shown after recording. Example: Opened 1 and Removed 2 give "1 shift is
    /// open for cover, 2 shifts came off the roster." after the days text and any reference in
    /// brackets. When both counts are 0, the ending is "No shifts came off the roster." instead.
    /// </summary>
    private static string DoneWords(ApptOffSickDto d)
    {
        // Zero counts yield null entries, which OfType<string> drops, so no stray comma is joined
        // in.
        var shifts = string.Join(", ", new[]
        {
            d.Opened > 0 ? d.Opened + (d.Opened == 1 ? " shift is" : " shifts are") + " open for cover" : null,
            d.Removed > 0 ? d.Removed + (d.Removed == 1 ? " shift came" : " shifts came") + " off the roster" : null,
        }.OfType<string>());
        return (d.Own ? "Your sick leave is recorded: " : "Sick leave is recorded for " + d.Name + ": ")
            + d.Days + (d.Reference is { } rf ? " (" + rf + ")" : "") + ". "
            + (d.Opened + d.Removed == 0 ? "No shifts came off the roster." : shifts + ".");
    }

    /// <summary>
    /// Closing is ignored while a record call is in flight. This covers the scrim, the Escape key
    /// and the Cancel and Close buttons.
    /// </summary>
    private Task CloseAsync() => _busy ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>
    /// Escape pressed inside the dialog closes it through the same busy check; other keys do
    /// nothing.
    /// </summary>
    private Task KeydownAsync(KeyboardEventArgs e) => e.Key == "Escape" ? CloseAsync() : Task.CompletedTask;

    /// <summary>Focus goes to the panel when it opens.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the change from closed to open moves focus, so later renders do not pull focus back
        // to the panel and away from its inputs.
        var open = IsOpen;
        if (open && !_wasOpen)
            try
            {
                // Passing true asks the browser not to scroll to the panel. Any failure to focus
                // is ignored so the render pass carries on.
                await _panel.FocusAsync(true);
            }
            catch
            {
            }

        // Updated after every render, open or not, so closing and reopening focuses the panel
        // again.
        _wasOpen = open;
    }

    /// <summary>
    /// Adds the note field, the grammar helper for it and the text telling how the leave is
    /// recorded. The note is bound on each input but sends no new preview. Ask reads it only when
    /// building a request, trimming it and sending null for blank text.
    /// </summary>
    private void BuildNotePanel(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(141, "label");
        __builder.AddAttribute(142, "class", "abk-fr");
        __builder.AddMarkupContent(143, "<span class=\"abk-k\">Note · optional</span>\r\n                        ");
        __builder.OpenElement(144, "textarea");
        __builder.AddAttribute(145, "class", "abk-in");
        __builder.AddAttribute(146, "maxlength", "500");
        __builder.AddAttribute(147, "rows", "2");
        __builder.AddAttribute(148, "placeholder", Own ? "Anything your leader should know" : "What they said");
        __builder.AddAttribute(149, "value", BindConverter.FormatValue(_note));
        __builder.AddAttribute(150, "oninput", EventCallback.Factory.CreateBinder(this, __value => _note = __value, _note));
        // Tells the renderer that the oninput binder updates the value attribute, so text being
        // typed is not overwritten on the next render.
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(151, "\r\n                    ");
        __builder.OpenComponent<Components.DsGrammar>(152);
        __builder.AddComponentParameter(153, nameof(Components.DsGrammar.Value), _note);
        __builder.AddComponentParameter(154, nameof(Components.DsGrammar.Label), "Note");
        __builder.CloseComponent();
        __builder.AddMarkupContent(155, "\r\n                    ");
        __builder.OpenElement(156, "span");
        __builder.AddAttribute(157, "class", "abk-k");
        // Whether the person is told is mentioned only when the leave is for someone else, and
        // depends on the centre's Notify setting.
        __builder.AddContent(158, Own
            ? "It is recorded as approved sick leave on a Leave form in your name."
            : "It is recorded as approved sick leave on a Leave form in their name" + (Centre.Notify ? ", and they are told." : "."));
        __builder.CloseElement();
        __builder.AddMarkupContent(159, "\r\n                    ");
        __builder.OpenComponent<NotifyNote>(160);
        __builder.AddComponentParameter(161, nameof(NotifyNote.Centre), Centre);
        __builder.CloseComponent();
    }

    /// <summary>
    /// Adds the section listing what the chosen length takes from the roster, followed by the leave
    /// balance when the preview has one.
    /// </summary>
    private void BuildLeavePanel(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(87, "section");
        __builder.AddAttribute(88, "class", "abk-cd");
        __builder.AddAttribute(89, "aria-labelledby", "osk-take");
        __builder.OpenElement(90, "div");
        __builder.AddAttribute(91, "class", "abk-cdh");
        __builder.OpenElement(92, "h3");
        __builder.AddAttribute(93, "class", "abk-cdt");
        __builder.AddAttribute(94, "id", "osk-take");
        __builder.AddContent(95, Own ? "Your shifts" : "Their shifts");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(96, "\r\n                        ");
        __builder.OpenElement(97, "div");
        __builder.AddAttribute(98, "class", "abk-cdb");
        // Cases are tried in order: no answer yet, an answer without a preview, a preview with
        // non-empty Empty, then the full shift list.
        switch (_preview)
        {

            case null:
                __builder.AddMarkupContent(99, "<span class=\"abk-k\" role=\"status\">Reading the roster…</span>");
                break;

            // An answer without a preview shows an empty line if it has no problem. Otherwise it
            // explains that nothing is shown, while the problem itself appears in the footer.
            case { Preview: null } p:
                __builder.OpenElement(100, "span");
                __builder.AddAttribute(101, "class", "abk-k");
                __builder.AddContent(102, p.Problem is null ? "" : "Nothing is shown until it can be recorded.");
                __builder.CloseElement();
                break;

            // Any non-empty Empty value selects this fixed message; Empty's own content is not
            // displayed.
            case { Preview.Empty.Length: > 0 }:
                __builder.OpenElement(103, "span");
                __builder.AddAttribute(104, "class", "abk-k");
                __builder.AddContent(105, "No rostered shifts in this time: the sick leave is recorded, and nothing comes off the roster.");
                __builder.CloseElement();
                break;

            default:
                // The summary line is added only when PfLeaveRules.Summary returns one; the list
                // below is drawn either way.
                if (PfLeaveRules.Summary(_preview.Preview!) is { } sum)
                {
                    __builder.OpenElement(106, "span");
                    __builder.AddAttribute(107, "class", "fm-lv-sum");
                    __builder.AddAttribute(108, "aria-live", "polite");
                    __builder.AddContent(109, sum);
                    __builder.CloseElement();
                }
                __builder.OpenElement(110, "ul");
                __builder.AddAttribute(111, "class", "fm-lv-list");
                __builder.AddAttribute(112, "aria-label", "Shifts the sick leave takes");
                // Each shift row shows its time line, a chip with the shift's words, and its
                // hours.
                foreach (var s in _preview.Preview!.Shifts)
                {
                    __builder.OpenElement(113, "li");
                    __builder.AddAttribute(114, "class", "fm-lv-row");
                    __builder.OpenElement(115, "span");
                    __builder.AddAttribute(116, "class", "fm-lv-when");
                    __builder.AddContent(117, PfLeaveRules.ShiftLine(s));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(118, "\r\n                                            ");
                    __builder.OpenElement(119, "span");
                    __builder.AddAttribute(120, "class", "fm-lv-end");
                    __builder.OpenComponent<Components.DsChip>(121);
                    __builder.AddComponentParameter(122, "Label", s.Words);
                    // Tone names from PfLeaveRules are mapped to the chip's tones: ok becomes
                    // good, info stays info, and any other value becomes neutral.
                    __builder.AddComponentParameter(123, "Tone", PfLeaveRules.Tone(s.How) switch
                    {
                        "ok" => "good",
                        "info" => "info",
                        _ => "neutral",
                    });
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(124, "\r\n                                                ");
                    __builder.OpenElement(125, "span");
                    __builder.AddAttribute(126, "class", "abk-k");
                    __builder.AddContent(127, PfLeaveRules.Hours(s.Hours));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                break;
        }

        // The balance is shown after whichever case above ran, whenever the preview carries one.
        if (_preview?.Preview?.Balance is { } balance)
        {
            __builder.OpenElement(128, "span");
            __builder.AddAttribute(129, "class", "fm-lv-bal");
            __builder.OpenElement(130, "span");
            __builder.AddAttribute(131, "class", "abk-k");
            __builder.AddContent(132, balance.Name);
            __builder.CloseElement();
            __builder.OpenElement(133, "b");
            __builder.AddContent(134, balance.Words);
            __builder.CloseElement();
            __builder.CloseElement();

            if (balance.Short)
            {
                __builder.OpenElement(135, "p");
                __builder.AddAttribute(136, "class", "dnote");
                __builder.AddAttribute(137, "data-tone", "warn");
                __builder.AddAttribute(138, "role", "note");
                // The preview's own warning is used when given, with fixed text otherwise.
                __builder.AddContent(139, balance.Warning ?? "Not enough sick leave: the pay run pays what is over as unpaid leave.");
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Builds the whole drawer. The wrapper and aside are always rendered and only toggled by
    /// data-open and inert, so the drawer stays in the page while closed. Its header, body and
    /// footer exist only while Request is set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dwrap");
        __builder.AddAttribute(2, "data-open", IsOpen ? "1" : "0");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "dscrim");
        // Clicking the scrim behind the drawer closes it, subject to the busy check.
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        __builder.CloseElement();
        __builder.AddMarkupContent(6, "\r\n    ");
        __builder.OpenElement(7, "aside");
        __builder.AddAttribute(8, "class", "drw");
        __builder.AddAttribute(9, "role", "dialog");
        __builder.AddAttribute(10, "aria-modal", "true");
        __builder.AddAttribute(11, "aria-label", DialogName);
        __builder.AddAttribute(12, "tabindex", "-1");
        // inert keeps the closed drawer out of focus and clicks while it stays in the page.
        __builder.AddAttribute(13, "inert", !IsOpen);
        __builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeydownAsync));
        // Captures the aside so OnAfterRenderAsync can focus it.
        __builder.AddElementReferenceCapture(15, __value => _panel = __value);
        if (Request is { } a)
        {
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "dhead");
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "dhead-t");
            __builder.AddMarkupContent(20, "<span class=\"dhead-k\">Off sick</span>\r\n                    ");
            __builder.OpenElement(21, "span");
            __builder.AddAttribute(22, "class", "dhead-n");
            __builder.AddContent(23, Own
                ? "You"
                : _preview?.Name is { Length: > 0 } name ? name : "Staff member");
            __builder.CloseElement();
            if (_preview?.Days is { Length: > 0 } days)
            {
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "dhead-s");
                __builder.AddContent(26, days);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                ");
            __builder.OpenElement(28, "button");
            __builder.AddAttribute(29, "type", "button");
            __builder.AddAttribute(30, "class", "dhead-x");
            __builder.AddAttribute(31, "aria-label", "Close");
            __builder.AddAttribute(32, "title", "Close");
            __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            __builder.AddMarkupContent(34, "✕");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\r\n            ");
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "dbody abk");
            // After recording, the body shows only the summary; the Days, shift and note sections
            // are gone.
            if (_done is { } done)
            {
                __builder.OpenElement(38, "p");
                __builder.AddAttribute(39, "class", "dnote");
                __builder.AddAttribute(40, "role", "status");
                __builder.AddContent(41, DoneWords(done));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(42, "section");
                __builder.AddAttribute(43, "class", "abk-cd");
                __builder.AddAttribute(44, "aria-labelledby", "osk-days");
                __builder.AddMarkupContent(45, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"osk-days\">Days</h3></div>\r\n                        ");
                __builder.OpenElement(46, "div");
                __builder.AddAttribute(47, "class", "abk-cdb");
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "abk-fr");
                __builder.OpenComponent<VisitRadios<Span>>(50);
                __builder.AddComponentParameter(51, nameof(VisitRadios<Span>.LabelledBy), "osk-days");
                __builder.AddComponentParameter(52, nameof(VisitRadios<Span>.Fill), true);
                // The choices depend on the preview's salaried answer, so the list can change when
                // a preview arrives.
                __builder.AddComponentParameter(53, nameof(VisitRadios<Span>.Choices), SpanChoices(a, _preview?.Salaried == true));
                __builder.AddComponentParameter(54, nameof(VisitRadios<Span>.Value), _span);
                __builder.AddComponentParameter(55, nameof(VisitRadios<Span>.OnPick), EventCallback.Factory.Create<Span>(this, PickSpanAsync));
                __builder.CloseComponent();
                __builder.CloseElement();
                // The hours box appears only for the Hours span and the days box only for More
                // days, matching the fields Ask fills.
                if (_span == Span.Hours)
                {
                    __builder.OpenElement(56, "label");
                    __builder.AddAttribute(57, "class", "abk-fr");
                    __builder.OpenElement(58, "span");
                    __builder.AddAttribute(59, "class", "abk-k");
                    __builder.AddContent(60, "Hours, up to ");
                    __builder.AddContent(61, 24d);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(62, "\r\n                                    ");
                    __builder.OpenElement(63, "input");
                    __builder.AddAttribute(64, "class", "abk-in");
                    __builder.AddAttribute(65, "type", "number");
                    __builder.AddAttribute(66, "min", "0.25");
                    __builder.AddAttribute(67, "max", 24d);
                    __builder.AddAttribute(68, "step", "0.25");
                    __builder.AddAttribute(69, "value", _hours);
                    __builder.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HoursAsync));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (_span == Span.More)
                {
                    __builder.OpenElement(71, "label");
                    __builder.AddAttribute(72, "class", "abk-fr");
                    __builder.OpenElement(73, "span");
                    __builder.AddAttribute(74, "class", "abk-k");
                    __builder.AddContent(75, "Days after it, up to ");
                    __builder.AddContent(76, 13);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(77, "\r\n                                    ");
                    __builder.OpenElement(78, "input");
                    __builder.AddAttribute(79, "class", "abk-in");
                    __builder.AddAttribute(80, "type", "number");
                    __builder.AddAttribute(81, "min", "1");
                    __builder.AddAttribute(82, "max", 13);
                    __builder.AddAttribute(83, "step", "1");
                    __builder.AddAttribute(84, "value", _moreDays);
                    __builder.AddAttribute(85, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, MoreDaysAsync));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(86, "\r\n                    ");
                BuildLeavePanel(__builder);
                __builder.AddMarkupContent(140, "\r\n                    ");
                BuildNotePanel(__builder);
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(162, "\r\n            ");
            __builder.OpenElement(163, "div");
            __builder.AddAttribute(164, "class", "dfoot");
            // Shows the local failure if there is one, else the preview's problem.
            if (Problem is { } problem)
            {
                __builder.OpenElement(165, "p");
                __builder.AddAttribute(166, "class", "dnote");
                __builder.AddAttribute(167, "data-tone", "bad");
                __builder.AddAttribute(168, "role", "alert");
                __builder.AddContent(169, problem);
                __builder.CloseElement();
            }
            __builder.OpenElement(170, "div");
            __builder.AddAttribute(171, "class", "dfoot-row");
            // Once the leave is recorded, only a Close button remains; before that, Cancel and
            // Record are shown.
            if (_done is not null)
            {
                __builder.OpenElement(172, "button");
                __builder.AddAttribute(173, "type", "button");
                __builder.AddAttribute(174, "class", "dsave");
                __builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                __builder.AddContent(176, "Close");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(177, "button");
                __builder.AddAttribute(178, "type", "button");
                __builder.AddAttribute(179, "class", "dcancel");
                __builder.AddAttribute(180, "aria-disabled", _busy ? "true" : null);
                __builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                __builder.AddContent(182, "Cancel");
                __builder.CloseElement();
                __builder.AddMarkupContent(183, "\r\n                        ");
                __builder.OpenElement(184, "button");
                __builder.AddAttribute(185, "type", "button");
                __builder.AddAttribute(186, "class", "dsave");
                // Record is disabled unless CanRecord holds. aria-disabled is also set on both
                // buttons while busy, because Cancel stays clickable but CloseAsync ignores it
                // then.
                __builder.AddAttribute(187, "disabled", !CanRecord);
                __builder.AddAttribute(188, "aria-disabled", _busy ? "true" : null);
                __builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecordAsync));
                __builder.AddContent(190, _busy ? "Recording…" : "Record sick leave");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
