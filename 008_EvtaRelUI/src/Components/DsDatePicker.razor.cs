/*
 * A Blazor date picker that works either as a single-day picker or as a From–To range picker,
 * drawing quick choices, one or two text boxes, a navigable days, months or years grid, and a
 * footer. Its state is a set of private fields: the chosen days, the box texts and their refused
 * flags, the shown month, the focused day, the view, and the end the next click sets. Parameters
 * seed that state once in OnInitialized, and after that clicks, typing and keys change it and
 * Blazor renders again from it. Handlers that need focus moved leave a day or a selector in a
 * field, and OnAfterRenderAsync passes it to the imported datepick.js module after the render.
 * Results leave only through the OnApply, OnPick, OnClear and OnCancel callbacks.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A date box with a calendar, and a box you can type — <see cref="Value"/> in, <see cref="OnPick"/> out,
/// or <see cref="From"/>/<see cref="To"/> in, <see cref="OnApply"/> out for a range.
/// The rules of it are <see cref="DatePickRules"/>; this is what they do on a page and on a screen reader.
/// </summary>
public class DsDatePicker : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// A fixed culture for the day and month names in labels, so they do not change with the
    /// server's current culture.
    /// </summary>
    private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en-NZ");

    /// <summary>
    /// Static, so every instance and both range boxes share one delegate. RenderField draws it in
    /// front of each text input.
    /// </summary>
    private static readonly RenderFragment CalendarIcon = __builder2 =>
    {
        __builder2.AddMarkupContent(230, "<svg class=\"dsdp-ic\" width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\"><rect x=\"2.5\" y=\"3.5\" width=\"11\" height=\"10\" rx=\"1.5\"></rect><path d=\"M2.5 6.5h11M5.5 2v3M10.5 2v3\" stroke-linecap=\"round\"></path></svg>");
    };

    /// <summary>
    /// Selects which body the grid draws. Up steps from Days to Months to Years, and picking a year
    /// or month steps back down.
    /// </summary>
    private enum View
    {
        Days,
        Months,
        Years
    }

    /// <summary>
    /// Names the end of the range that a box, a click or a Set call writes.
    /// </summary>
    private enum Side
    {
        From,
        To
    }

    private View _view;
    /// <summary>
    /// A CSS selector for OnAfterRenderAsync to focus after the next render, cleared once used. It
    /// is only ever set to the selected month or year cell.
    /// </summary>
    private string? _focusSel;

    // These hold a whole day, never a time. Mapping from a .NET DateTime? is done once, so a time
    // that slipped in from outside is cut off here.
    private DateTime? _from;
    /// <summary>
    /// Null while only From is picked, and that state is what lets Mark and the hint preview a
    /// range up to _hover.
    /// </summary>
    private DateTime? _to;
    /// <summary>
    /// The day under the mouse or keyboard, used only to preview an open range. It is cleared when
    /// the pointer leaves the grid and after each pick.
    /// </summary>
    private DateTime? _hover;
    /// <summary>
    /// Always the first day of the shown month, which lets CanMove, Move and the pickers compare it
    /// with month-start dates.
    /// </summary>
    private DateTime _month;

    // What the arrow keys set about.
    private DateTime _focus;

    // The text of each box, kept apart from the day so that a word that is not a day stays as typed;
    // the Bad flags mark it as refused.
    private string _fromText = string.Empty;
    private string _toText = string.Empty;
    private bool _fromBad;
    private bool _toBad;

    // Focus the first box once, after the render that showed it.
    private bool _focusField;

    // Which end the next click sets.
    private Side _picking = Side.From;

    /// <summary>
    /// The outer div, passed to the script for watch, float and the focus calls.
    /// </summary>
    private ElementReference _root;
    private ElementReference _fromField;
    /// <summary>
    /// Captured so that Enter in the From box can move focus here.
    /// </summary>
    private ElementReference _toField;
    /// <summary>
    /// The imported script module. _watch and _float are handles its functions return, each asked
    /// to dispose before it is released in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;
    private IJSObjectReference? _float;
    /// <summary>
    /// A day whose grid cell the script focuses after the next render. It is cleared before the
    /// call, so the focus happens only once.
    /// </summary>
    private DateTime? _focusTo;
    /// <summary>
    /// Handed to the script's watch so it can call Escaped.
    /// </summary>
    private DotNetObjectReference<DsDatePicker>? _self;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>Two days, or one.</summary>
    [Parameter] public bool Range { get; set; } = true;

    /// <summary>The first day of the range, when Range is true.</summary>
    [Parameter] public DateTime? From { get; set; }

    /// <summary>The last day of the range, when Range is true.</summary>
    [Parameter] public DateTime? To { get; set; }

    /// <summary>When Range is false.</summary>
    [Parameter] public DateTime? Value { get; set; }

    /// <summary>
    /// The longest the span may be, in inclusive days.
    /// </summary>
    [Parameter] public int? MaxDays { get; set; }

    /// <summary>The maximum, written for a user. When left out it is said in days, or not at all.</summary>
    [Parameter] public string? MaxWords { get; set; }

    /// <summary>
    /// An explicit MaxWords wins. Otherwise the limit is put in words by DaysCount, or left empty
    /// when MaxDays is not set.
    /// </summary>
    private string MostWords => MaxWords ?? (MaxDays is { } m ? DatePickRules.DaysCount(m) : "");

    /// <summary>
    /// True only in range mode with both ends and a limit set. Ready and HintText depend on that to
    /// read _from and _to.
    /// </summary>
    private bool TooLong => Range && MaxDays is { } m && _from is { } f && _to is { } t &&
                            DatePickRules.TooLong(f, t, m);

    /// <summary>Shows a Clear link.</summary>
    [Parameter] public bool Clearable { get; set; }
    /// <summary>
    /// Raised by the Clear link only. The picker clears none of its own state, so the owner decides
    /// what clearing means.
    /// </summary>
    [Parameter] public EventCallback OnClear { get; set; }

    /// <summary>Apply pressed with a valid range, or a quick choice taken.</summary>
    [Parameter] public EventCallback<(DateTime From, DateTime To)> OnApply { get; set; }

    /// <summary>A day picked when Range is false.</summary>
    [Parameter] public EventCallback<DateTime> OnPick { get; set; }
    /// <summary>
    /// Raised by the Cancel button and, through Escaped, by the script.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Words shown under a single picked day in place of the plain date.
    /// </summary>
    [Parameter] public Func<DateTime, string>? DayNote { get; set; }

    /// <summary>
    /// No Apply button: a day is kept the moment it is clicked (Range false). Hides the box and the
    /// footer's Apply, and offers Today instead.
    /// </summary>
    [Parameter] public bool PickOnClick { get; set; }

    /// <summary>
    /// Focus the first box when the picker opens.
    /// </summary>
    [Parameter] public bool FocusField { get; set; } = true;

    /// <summary>
    /// The day the calendar opens on when no day is set.
    /// </summary>
    [Parameter] public DateTime? OpenOn { get; set; }

    /// <summary>Shows the quick choices above a range.</summary>
    [Parameter] public bool Quick { get; set; } = true;

    /// <summary>
    /// The default is read when the component is created. Every "today" mark, quick choice and
    /// parse is relative to this value, not the clock.
    /// </summary>
    [Parameter] public DateTime Today { get; set; } = DateTime.Today;

    /// <summary>The first day that can be picked.</summary>
    [Parameter] public DateTime Min { get; set; } = DatePickRules.FirstDay;
    /// <summary>
    /// The last day that can be picked. Min and Max bound every day, month and year through Takes,
    /// and they are also written into each box as ISO data-min and data-max.
    /// </summary>
    [Parameter] public DateTime Max { get; set; } = DatePickRules.LastDay;
    [Parameter] public string ClearWords { get; set; } = "Clear";
    [Parameter] public string Label { get; set; } = "Change dates";
    /// <summary>
    /// Builds the ids of the boxes and of the hint that every box points at with aria-describedby,
    /// so two pickers on one page need different prefixes to keep those ids apart.
    /// </summary>
    [Parameter] public string IdPrefix { get; set; } = "dsdp";
    [Parameter] public string FromLabel { get; set; } = "From";
    [Parameter] public string ToLabel { get; set; } = "To";
    [Parameter] public string FieldLabel { get; set; } = "Go to";
    /// <summary>
    /// PickVerb starts the Apply button's text in single mode and ApplyVerb in range mode, with the
    /// day or span appended once one is chosen.
    /// </summary>
    [Parameter] public string PickVerb { get; set; } = "Go to";
    [Parameter] public string ApplyVerb { get; set; } = "Show";

    /// <summary>
    /// Which view opens first — "years" or "months"; anything else opens on the days.
    /// </summary>
    [Parameter] public string? StartView { get; set; }

    /// <summary>
    /// Where the pop-up goes — "under" keeps it in the flow,
    /// "float" hands it to <c>datepick.js</c> to place over the page.
    /// </summary>
    [Parameter] public string Place { get; set; } = "under";

    /// <summary>
    /// Builds the markup by hand in this order: quick choices, boxes unless PickOnClick is set, the
    /// header, then one of three bodies, then the footer. The sequence numbers are fixed per call
    /// site so that the diff can match elements between renders. Loop items reuse one number per
    /// attribute.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dsdp");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-label", Label);
        builder.AddAttribute(4, "data-place", Place);
        // A null value leaves the attribute out entirely, which is how these flag attributes are
        // switched off.
        builder.AddAttribute(5, "data-range", Range ? "1" : null);
        builder.AddElementReferenceCapture(6, r => _root = r);

        if (Range && Quick)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "dsdp-quick");
            builder.AddAttribute(9, "role", "group");
            builder.AddAttribute(10, "aria-label", "Quick choices");
            foreach (var choice in DatePickRules.QuickChoices(Today))
            {
                // Counts inclusive days. For example, From 1 March to 7 March gives 6 + 1 = 7, and
                // that is refused when MaxDays is 6.
                var tooLong = MaxDays is { } most && (choice.To - choice.From).Days + 1 > most;
                // Lit when both ends match the choice exactly, so a range picked by hand that
                // equals a choice shows it as pressed.
                var on = _from == choice.From && _to == choice.To;
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "type", "button");
                builder.AddAttribute(13, "class", "dsdp-q");
                builder.AddAttribute(14, "data-on", on ? "1" : null);
                builder.AddAttribute(15, "aria-pressed", on ? "true" : "false");
                // A false bool drops the disabled attribute. A choice is also disabled when either
                // end falls outside Min to Max.
                builder.AddAttribute(16, "disabled", tooLong || !DatePickRules.Takes(choice.From, Min, Max) || !DatePickRules.Takes(choice.To, Min, Max));
                builder.AddAttribute(17, "title", tooLong ? "Longer than " + MostWords : DatePickRules.SpanWords(choice.From, choice.To, Today));
                // The foreach variable is new on each pass, so each button's lambda keeps its own
                // choice.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => QuickAsync(choice)));
                builder.AddContent(19, choice.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (!PickOnClick)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "dsdp-fields");
            builder.AddAttribute(22, "data-two", Range ? "1" : null);
            if (Range)
            {
                // Both range boxes set _picking when focused, so focusing the To box makes the
                // next grid click set To. The highlight follows _picking.
                RenderField(builder, 23, FromLabel, IdPrefix + "-from", _fromText, "First day", _fromBad,
                    _picking == Side.From, Side.From, true, r => _fromField = r);
                builder.AddMarkupContent(24, " <span class=\"dsdp-arrow\" aria-hidden=\"true\">→</span> ");
                RenderField(builder, 25, ToLabel, IdPrefix + "-to", _toText, "Last day", _toBad,
                    _picking == Side.To, Side.To, true, r => _toField = r);
            }
            else
            {
                // The single box reuses the From side state and is always shown as focused, with
                // no focus tracking.
                RenderField(builder, 26, FieldLabel, IdPrefix + "-goto", _fromText, "A day", _fromBad,
                    true, Side.From, false, r => _fromField = r);
            }
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "dsdp-mh");
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "dsdp-nav");
        // The label names where the button leads, for example "Previous month, March 2024", rather
        // than just an arrow.
        builder.AddAttribute(35, "aria-label", NavWords(-1));
        builder.AddAttribute(36, "disabled", !CanMove(-1));
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(-1)));
        builder.AddMarkupContent(38, "‹");
        builder.CloseElement();
        // In the years view the title is plain text, because there is no higher view to step up
        // to.
        if (_view == View.Years)
        {
            builder.OpenElement(39, "b");
            builder.AddAttribute(40, "class", "dsdp-title");
            builder.AddAttribute(41, "aria-live", "polite");
            builder.AddContent(42, DatePickRules.YearBlockWords(_month.Year));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "dsdp-title");
            builder.AddAttribute(46, "data-up", "1");
            builder.AddAttribute(47, "aria-live", "polite");
            builder.AddAttribute(48, "aria-label", UpWords);
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Up));
            builder.AddContent(50, TitleWords);
            builder.AddMarkupContent(51, "<span class=\"dsdp-caret\" aria-hidden=\"true\">▾</span>");
            builder.CloseElement();
        }
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "dsdp-nav");
        builder.AddAttribute(55, "aria-label", NavWords(1));
        builder.AddAttribute(56, "disabled", !CanMove(1));
        builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(1)));
        builder.AddMarkupContent(58, "›");
        builder.CloseElement();
        builder.CloseElement();

        if (_view == View.Months)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "dsdp-pick");
            builder.AddAttribute(62, "role", "group");
            builder.AddAttribute(63, "aria-label", $"Months of {_month.Year}");
            // The for-loop variable is shared by every pass, so it is copied into month. Capturing
            // m itself would make every button pick 13.
            for (var m = 1; m <= 12; m++)
            {
                var month = m;
                builder.OpenElement(64, "button");
                builder.AddAttribute(65, "type", "button");
                builder.AddAttribute(66, "class", "dsdp-m");
                builder.AddAttribute(67, "data-on", month == _month.Month ? "1" : null);
                builder.AddAttribute(68, "data-today", _month.Year == Today.Year && month == Today.Month ? "1" : null);
                builder.AddAttribute(69, "disabled", !DatePickRules.TakesMonth(_month.Year, month, Min, Max));
                builder.AddAttribute(70, "aria-label", new DateTime(_month.Year, month, 1).ToString("MMMM yyyy", En));
                builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickMonth(month)));
                // MonthHeads is zero-based, hence month - 1.
                builder.AddContent(72, DatePickRules.MonthHeads[month - 1]);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (_view == View.Years)
        {
            // The block of 12 years that holds the shown year starts here. Move steps by 144
            // months to keep whole blocks.
            var start = DatePickRules.YearBlockStart(_month.Year);
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "dsdp-pick");
            builder.AddAttribute(82, "role", "group");
            builder.AddAttribute(83, "aria-label", "Years " + DatePickRules.YearBlockWords(_month.Year));
            for (var y = start; y < start + 12; y++)
            {
                // Copied for the same closure reason as month above.
                var year = y;
                builder.OpenElement(84, "button");
                builder.AddAttribute(85, "type", "button");
                builder.AddAttribute(86, "class", "dsdp-m");
                builder.AddAttribute(87, "data-on", year == _month.Year ? "1" : null);
                builder.AddAttribute(88, "data-today", year == Today.Year ? "1" : null);
                builder.AddAttribute(89, "disabled", !DatePickRules.TakesYear(year, Min, Max));
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickYear(year)));
                builder.AddContent(91, year);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "dsdp-grid");
            builder.AddAttribute(102, "role", "group");
            builder.AddAttribute(103, "aria-label", DatePickRules.MonthWords(_month));
            // One keydown handler on the grid serves every day button. GridKey reads _focus, not
            // the event target.
            builder.AddAttribute(104, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, GridKey));
            // Leaving the grid drops the preview, so the range falls back to From alone.
            builder.AddAttribute(105, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _hover = null; }));
            foreach (var head in DatePickRules.WeekHeads)
            {
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "dsdp-wk");
                builder.AddAttribute(108, "aria-hidden", "true");
                builder.AddContent(109, head);
                builder.CloseElement();
            }
            foreach (var cell in DatePickRules.MonthCells(_month.Year, _month.Month))
            {
                // MonthCells yields null for the padding before the first day and after the last.
                // Hidden empty spans keep the weekday columns aligned.
                if (cell is not { } d)
                {
                    builder.AddMarkupContent(110, "<span aria-hidden=\"true\"></span>");
                    continue;
                }

                var (inRange, end) = Mark(d);
                var isToday = d == Today.Date;
                builder.OpenElement(111, "button");
                builder.AddAttribute(112, "type", "button");
                builder.AddAttribute(113, "class", "dsdp-d");
                builder.AddAttribute(114, "data-iso", DatePickRules.Iso(d));
                // A roving tabindex: only the focused day is a Tab stop, and the arrow keys move
                // it through GridKey.
                builder.AddAttribute(115, "tabindex", d == _focus ? 0 : -1);
                builder.AddAttribute(116, "data-in", inRange ? "1" : null);
                // "s" and "e" mark the start and end of a span, and "1" marks a one-day range or
                // the single picked day.
                builder.AddAttribute(117, "data-end", end);
                builder.AddAttribute(118, "data-today", isToday ? "1" : null);
                builder.AddAttribute(119, "disabled", !DatePickRules.Takes(d, Min, Max));
                // Only the ends count as pressed. Days inside a range are styled by data-in alone.
                builder.AddAttribute(120, "aria-pressed", end != null ? "true" : "false");
                builder.AddAttribute(121, "aria-label", d.ToString("dddd d MMMM yyyy", En) + (isToday ? ", today" : string.Empty));
                builder.AddAttribute(122, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _hover = d; }));
                // Focus from Tab or a click updates _focus, so the arrow keys start from the day
                // the user is on.
                builder.AddAttribute(123, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _focus = d; }));
                builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(d)));
                builder.AddContent(125, d.Day);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (PickOnClick)
        {
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "dsdp-foot");
            builder.AddAttribute(132, "data-quick", "1");
            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "type", "button");
            builder.AddAttribute(135, "class", "dsdp-link");
            builder.AddAttribute(136, "disabled", !DatePickRules.Takes(Today, Min, Max));
            // Today may carry a time, while picked days are whole dates.
            builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(Today.Date)));
            builder.AddContent(138, "Today");
            builder.CloseElement();
            builder.AddMarkupContent(139, " <span class=\"dsdp-fill\"></span>");
            if (Clearable)
            {
                builder.OpenElement(140, "button");
                builder.AddAttribute(141, "type", "button");
                builder.AddAttribute(142, "class", "dsdp-link");
                builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                builder.AddContent(144, ClearWords);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(150, "span");
            builder.AddAttribute(151, "class", "dsdp-hint");
            builder.AddAttribute(152, "id", IdPrefix + "-note");
            // The hint turns into an error when either box holds a refused word, and aria-live
            // reads the new text.
            builder.AddAttribute(153, "data-bad", _fromBad || _toBad ? "1" : null);
            builder.AddAttribute(154, "aria-live", "polite");
            builder.AddContent(155, HintText);
            builder.CloseElement();
            builder.OpenElement(156, "div");
            builder.AddAttribute(157, "class", "dsdp-foot");
            if (Clearable)
            {
                builder.OpenElement(158, "button");
                builder.AddAttribute(159, "type", "button");
                builder.AddAttribute(160, "class", "dsdp-link");
                builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                builder.AddContent(162, ClearWords);
                builder.CloseElement();
            }
            builder.AddMarkupContent(163, "<span class=\"dsdp-fill\"></span> ");
            builder.OpenElement(164, "button");
            builder.AddAttribute(165, "type", "button");
            builder.AddAttribute(166, "class", "dsdp-btn");
            builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            builder.AddContent(168, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(169, " ");
            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "type", "button");
            builder.AddAttribute(172, "class", "dsdp-btn");
            builder.AddAttribute(173, "data-p", "1");
            // Apply stays disabled until Ready: no refused box, the needed ends set, and not
            // longer than MaxDays.
            builder.AddAttribute(174, "disabled", !Ready);
            builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyAsync));
            builder.AddContent(176, ApplyText);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // One labelled box: a caption, the calendar icon and the text input, wired to the side it sets.
    private void RenderField(RenderTreeBuilder builder, int sequence, string caption, string id, string text,
        string placeholder, bool bad, bool focused, Side side, bool tracksFocus, Action<ElementReference> capture)
    {
        // The region gives each call its own sequence space, so both range boxes reuse 0 to 27
        // while the outer numbers 23, 25 and 26 tell them apart.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "dsdp-f");
        builder.OpenElement(2, "span");
        builder.AddContent(3, caption);
        builder.CloseElement();
        builder.AddMarkupContent(4, " ");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "dsdp-box");
        builder.AddAttribute(7, "data-focus", focused ? "1" : null);
        builder.AddAttribute(8, "data-bad", bad ? "1" : null);
        builder.AddContent(9, CalendarIcon);
        builder.AddMarkupContent(10, " ");
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "id", id);
        builder.AddAttribute(13, "type", "text");
        builder.AddAttribute(14, "data-seg");
        builder.AddAttribute(15, "inputmode", "text");
        builder.AddAttribute(16, "autocomplete", "off");
        // Bound one way from the kept text. What the user types stays in the box until Typed
        // writes it back on change.
        builder.AddAttribute(17, "value", text);
        builder.AddAttribute(18, "placeholder", placeholder);
        builder.AddAttribute(19, "data-min", DatePickRules.Iso(Min));
        builder.AddAttribute(20, "data-max", DatePickRules.Iso(Max));
        builder.AddAttribute(21, "aria-invalid", bad ? "true" : null);
        builder.AddAttribute(22, "aria-describedby", IdPrefix + "-note");
        if (tracksFocus)
            builder.AddAttribute(23, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _picking = side; }));
        builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(e, side)));
        // Input only previews a day in the grid, and change is what takes the text. The two run
        // off the same box.
        builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Preview(e, side)));
        builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => FieldKeyAsync(e, side)));
        builder.AddElementReferenceCapture(27, capture);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// State is seeded from the parameters only here. A parent that changes From, To or Value later
    /// does not move the picker.
    /// </summary>
    protected override void OnInitialized()
    {
        // In single mode Value fills both ends, but only _from is read after this.
        _from = Range ? From?.Date : Value?.Date;
        _to = Range ? To?.Date : Value?.Date;
        _fromText = _from is { } f ? DatePickRules.FieldText(f) : string.Empty;
        _toText = _to is { } t ? DatePickRules.FieldText(t) : string.Empty;

        // Range mode opens on To, then From, and single mode opens on the day. After that comes
        // OpenOn, then Today. For example, From 3 May with no To opens May.
        var anchor = (Range ? _to ?? _from : _from) ?? OpenOn?.Date ?? Today.Date;
        if (!DatePickRules.Takes(anchor, Min, Max))
            anchor = Today.Date < Min ? Min.Date : Max.Date;
        _month = new DateTime(anchor.Year, anchor.Month, 1);
        _focus = anchor;
        // With PickOnClick there is no box to focus.
        _focusField = FocusField && !PickOnClick;
        // Only the exact lowercase words "years" and "months" count.
        _view = StartView switch { "years" => View.Years, "months" => View.Months, _ => View.Days };

        // A days view opened for PickOnClick puts the keys on the day; a months or years view focuses
        // the month or year shown.
        if (_view == View.Days)
        {
            if (PickOnClick) _focusTo = _focus;
        }
        else
        {
            // The selected month or year cell is focused after the first render.
            _focusSel = ".dsdp-m[data-on=\"1\"]";
        }

        // Created once and disposed last in DisposeAsync, after the script has released it.
        _self = DotNetObjectReference.Create(this);
    }

    /// <summary>
    /// Called from the script through _self. InvokeAsync runs CancelAsync on the component's
    /// dispatcher.
    /// </summary>
    [JSInvokable]
    public Task Escaped() => InvokeAsync(CancelAsync);

    // ---------- a word typed in a box ----------

    /// <summary>
    /// While typing, a day that parses and is allowed moves the calendar to it at once; anything else
    /// waits for the change.
    /// </summary>
    private void Preview(ChangeEventArgs e, Side side)
    {
        // A parse like the one Typed uses, with Today as the reference day.
        var d = DatePickRules.Parse(e.Value?.ToString(), Today);
        // Unparsable or out-of-range text changes nothing here, and Typed decides on change.
        if (d is not { } day || !DatePickRules.Takes(day, Min, Max)) return;

        // The box text is left alone, so the typing is not rewritten under the caret. Only the day
        // and its refused flag move.
        if (side == Side.From) { _from = day; _fromBad = false; } else { _to = day; _toBad = false; }
        _month = new DateTime(day.Year, day.Month, 1);
        _focus = day;
        if (_view != View.Days) _view = View.Days;
    }

    // ---------- what the grid amends ----------

    private (bool InRange, string? End) Mark(DateTime d)
    {
        // A single day marks only its own cell as an end, with no span.
        if (!Range)
            return (false, _from == d ? "1" : null);

        if (_from is not { } a)
            return (false, null);

        // With one end set, the range runs from it to the day under the pointer.
        var b = _to ?? (_picking != Side.To || _to == null ? _hover : null) ?? a;
        var (lo, hi) = a <= b ? (a, b) : (b, a);
        if (d < lo || d > hi) return (false, null);
        // Both ends on one day mark that cell "1".
        if (lo == hi) return (true, "1");
        return (true, d == lo ? "s" : d == hi ? "e" : null);
    }

    private bool Ready =>
        !_fromBad && !_toBad && _from != null && (!Range || _to != null) && !TooLong;

    private string HintText
    {
        get
        {
            // A refused box outranks everything, From before To. After that, single mode shows
            // DayNote or the day in words, and range mode shows the limit warning or the general
            // hint.
            if (_fromBad) return DatePickRules.Refused(_fromText, Today, Min, Max);
            if (_toBad) return DatePickRules.Refused(_toText, Today, Min, Max);
            if (!Range) return _from is { } one ? DayNote?.Invoke(one) ?? DatePickRules.DayWords(one) : "Pick a day, or type it.";
            // TooLong is only true when both ends are set, so the two ! reads are never null.
            return TooLong
                ? DatePickRules.TooLongWords(_from!.Value, _to!.Value, MostWords)
                : DatePickRules.Hint(_from, _to, _hover, MaxDays is null ? null : MostWords);
        }
    }

    private string ApplyText => Range
        ? (_from is { } f && _to is { } t ? ApplyVerb + " " + DatePickRules.SpanWords(f, t, Today) : ApplyVerb)
        : (_from is { } d ? PickVerb + " " + DatePickRules.DayWords(d) : PickVerb);

    /// <summary>
    /// A months view moves a year per step, and a years view moves a block of 12 years, which is
    /// 144 months.
    /// </summary>
    private int StepMonths => _view switch { View.Months => 12, View.Years => 144, _ => 1 };
    private string TitleWords => _view == View.Days ? DatePickRules.MonthWords(_month) : $"{_month.Year}";

    private string UpWords => _view == View.Days
        ? DatePickRules.MonthWords(_month) + ": choose another month or year"
        : $"{_month.Year}: choose another year";

    /// <summary>
    /// In the days view the back step is allowed when the previous month starts on or after Min's
    /// month. For example, Min 15 March 2020 and shown April 2020 gives 1 March 2020 ≥ 1 March
    /// 2020, which is allowed. The forward step is allowed when the next month's first day is on or
    /// before Max.
    /// </summary>
    private bool CanMove(int dir)
    {
        var start = DatePickRules.YearBlockStart(_month.Year);
        return _view switch
        {
            View.Months => DatePickRules.TakesYear(_month.Year + dir, Min, Max),
            View.Years => dir < 0 ? start > Min.Year : start + 11 < Max.Year,
            _ => dir < 0 ? _month.AddMonths(-1) >= new DateTime(Min.Year, Min.Month, 1) : _month.AddMonths(1) <= Max,
        };
    }

    private string NavWords(int dir)
    {
        var verb = dir < 0 ? "Previous" : "Next";
        return _view switch
        {
            View.Months => $"{verb} year, {_month.Year + dir}",
            View.Years => $"{verb} years, " + DatePickRules.YearBlockWords(_month.Year + dir * 12),
            _ => verb + " month, " + DatePickRules.MonthWords(_month.AddMonths(dir)),
        };
    }

    /// <summary>
    /// Clamps the result to the month of Min or Max, so a 12-year step from the years view never
    /// goes past the bounds.
    /// </summary>
    private void Move(int dir)
    {
        if (!CanMove(dir)) return;
        var next = _month.AddMonths(dir * StepMonths);
        if (next < new DateTime(Min.Year, Min.Month, 1)) next = new DateTime(Min.Year, Min.Month, 1);
        if (next > Max) next = new DateTime(Max.Year, Max.Month, 1);
        _month = next;

        // The focused day follows the month, kept on the same day of it where it can be.
        _focus = new DateTime(_month.Year, _month.Month, Math.Min(_focus.Day, DateTime.DaysInMonth(_month.Year, _month.Month)));
    }

    // The title steps out: days to months, months to years.
    private void Up()
    {
        // From Days this goes to Months, and from Months to Years. The title is not a button in
        // Years, so Up is not reached from there.
        _view = _view == View.Days ? View.Months : View.Years;
        _focusSel = ".dsdp-m[data-on=\"1\"]";
    }

    private void PickMonth(int month)
    {
        if (!DatePickRules.TakesMonth(_month.Year, month, Min, Max)) return;
        _month = new DateTime(_month.Year, month, 1);
        _focus = new DateTime(_month.Year, month, Math.Min(_focus.Day, DateTime.DaysInMonth(_month.Year, month)));
        // A focus day pushed outside the bounds snaps to them. For example, Max 10 March with the
        // focus on the 25th gives 10 March.
        if (!DatePickRules.Takes(_focus, Min, Max)) _focus = _focus < Min ? Min.Date : Max.Date;
        _view = View.Days;
        // Focus lands on the day cell after the render.
        _focusTo = _focus;
    }

    private void PickYear(int year)
    {
        if (!DatePickRules.TakesYear(year, Min, Max)) return;
        // The shown month is kept when allowed, otherwise clamped into the bounds. For example,
        // Min May 2020 with February shown, then picking 2020, gives May.
        var month = Math.Clamp(_month.Month, year == Min.Year ? Min.Month : 1, year == Max.Year ? Max.Month : 12);
        _month = new DateTime(year, month, 1);
        _view = View.Months;
        _focusSel = ".dsdp-m[data-on=\"1\"]";
    }

    /// <summary>
    /// Moves the grid to a day and focuses it, without choosing it.
    /// </summary>
    private void Show(DateTime d) { _month = new DateTime(d.Year, d.Month, 1); _focus = d.Date; }

    private async Task PickAsync(DateTime d)
    {
        if (!DatePickRules.Takes(d, Min, Max)) return;

        // A day kept the moment it is chosen.
        if (PickOnClick && !Range) { Set(Side.From, d); await OnPick.InvokeAsync(d); return; }

        // Without PickOnClick, a click only selects. The day is sent when Apply is pressed.
        _focus = d;
        if (!Range)
        {
            Set(Side.From, d);
            return;
        }

        // The first click sets From and waits for To; the second sets To, swapping the two if it
        // came before From.
        if (_picking == Side.To && _from is { } first)
        {
            if (d < first) { Set(Side.To, _from); Set(Side.From, d); } else Set(Side.To, d);
            _picking = Side.From;
        }
        else
        {
            // Any other click starts a new range and empties To, so the hover preview shows again.
            Set(Side.From, d);
            Set(Side.To, null);
            _picking = Side.To;
        }
        _hover = null;
    }

    private void Set(Side side, DateTime? d)
    {
        // The day, its canonical text and the refused flag always change together. Null empties
        // the box.
        if (side == Side.From) { _from = d; _fromText = d is { } a ? DatePickRules.FieldText(a) : string.Empty; _fromBad = false; }
        else { _to = d; _toText = d is { } b ? DatePickRules.FieldText(b) : string.Empty; _toBad = false; }
    }

    /// <summary>
    /// A box takes what is written in it on <em>change</em>, not on <c>input</c>: a box that rewrites
    /// a day on every keystroke fights whoever is typing it. The grid follows the day taken.
    /// </summary>
    private void Typed(ChangeEventArgs e, Side side)
    {
        var raw = e.Value?.ToString() ?? string.Empty;
        var d = DatePickRules.Parse(raw, Today);
        var takes = d is { } day && DatePickRules.Takes(day, Min, Max);
        if (side == Side.From)
        {
            _fromText = raw;
            // An empty or blank box is not refused. It clears the day instead.
            _fromBad = raw.Trim().Length > 0 && !takes;
            // Accepted text is rewritten to FieldText's form and the grid jumps there. Refused
            // text stays as typed, and the day keeps its earlier value while Ready stays false.
            if (takes) { _from = d; _fromText = DatePickRules.FieldText(d!.Value); Show(d!.Value); }
            else if (raw.Trim().Length == 0) _from = null;
        }
        else
        {
            _toText = raw;
            _toBad = raw.Trim().Length > 0 && !takes;
            if (takes) { _to = d; _toText = DatePickRules.FieldText(d!.Value); Show(d!.Value); }
            else if (raw.Trim().Length == 0) _to = null;
        }
    }

    // Enter applies, except in a range's From box while To is empty: there it moves on to To.
    private async Task FieldKeyAsync(KeyboardEventArgs e, Side side)
    {
        // In range mode, Enter in the From box with no To moves focus to the To box. In every
        // other case it runs ApplyAsync, which does nothing unless Ready.
        if (e.Key == "Enter")
        {
            await Task.Yield();
            if (Range && side != Side.To && _to == null)
            {
                _picking = Side.To;
                // If focusing fails, the error is ignored. _picking has already moved to To, so
                // the next click still sets To.
                try { await _toField.FocusAsync(); } catch (JSException) { } catch (InvalidOperationException) { }
            }
            else await ApplyAsync();
        }
        else if (e.Key == "ArrowDown" && e.AltKey)
        {
            // Alt+Down sends focus into the grid on the focused day.
            _focusTo = _focus;
        }
    }

    private void GridKey(KeyboardEventArgs e)
    {
        // DayOfWeek counts Sunday as 0, and (n + 6) % 7 counts Monday as 0 and Sunday as 6. So
        // Home goes back to Monday and End goes forward to Sunday. For example, a Wednesday gives
        // 2, so Home goes back 2 days and End goes forward 4.
        DateTime? next = e.Key switch
        {
            "ArrowLeft" => _focus.AddDays(-1),
            "ArrowRight" => _focus.AddDays(1),
            "ArrowUp" => _focus.AddDays(-7),
            "ArrowDown" => _focus.AddDays(7),
            "PageUp" => _focus.AddMonths(-1),
            "PageDown" => _focus.AddMonths(1),
            "Home" => _focus.AddDays(-(((int)_focus.DayOfWeek + 6) % 7)),
            "End" => _focus.AddDays(6 - ((int)_focus.DayOfWeek + 6) % 7),
            _ => null
        };
        // Other keys and moves past Min or Max are ignored.
        if (next is not { } d || !DatePickRules.Takes(d, Min, Max)) return;

        _focus = d;
        if (d.Year != _month.Year || d.Month != _month.Month) _month = new DateTime(d.Year, d.Month, 1);
        // While a range waits for To, the keyboard drives the same preview as the mouse.
        if (Range && _from != null && _to == null) _hover = d;
        // Focus follows in the script after the render, which also works when the month changed.
        _focusTo = d;
    }

    /// <summary>
    /// Sends at once, without Ready. The button is already disabled when the choice is too long or
    /// out of bounds.
    /// </summary>
    private async Task QuickAsync(DatePickRules.Choice choice)
    {
        Set(Side.From, choice.From);
        Set(Side.To, choice.To);
        Show(choice.To);
        await OnApply.InvokeAsync((choice.From, choice.To));
    }

    private async Task ApplyAsync()
    {
        if (!Ready) return;
        if (!Range) { await OnPick.InvokeAsync(_from!.Value); return; }
        // Commit may change the range against MaxDays. When it does, the boxes and the grid show
        // what was actually sent.
        var (f, t, narrowed) = DatePickRules.Commit(_from!.Value, _to!.Value, MaxDays);
        if (narrowed) { Set(Side.From, f); Set(Side.To, t); Show(t); }
        await OnApply.InvokeAsync((f, t));
    }

    private Task ClearAsync() => OnClear.InvokeAsync();
    private Task CancelAsync() => OnCancel.InvokeAsync();

    /// <summary>
    /// The steps run in order: import the script and start watching, focus the box, place the
    /// pop-up, then focus a day or a selector. Each queued value is cleared before its await, so a
    /// render during the call does not repeat it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/datepick.js");
                _watch = await _module.InvokeAsync<IJSObjectReference>("watch", _root, _self);
            }

            if (_focusField)
            {
                _focusField = false;
                // The true argument asks the browser not to scroll the box into view.
                await _fromField.FocusAsync(true);
            }

            // Floating is set up only on the first render. A later change to Place does not start
            // or stop it.
            if (firstRender && Place == "float" && _module != null)
                _float = await _module.InvokeAsync<IJSObjectReference>("float", _root);

            if (_focusTo is { } open && _module != null)
            {
                // The script focuses the day's cell in the grid.
                _focusTo = null;
                await _module.InvokeVoidAsync("focusDay", _root, DatePickRules.Iso(open));
            }

            // A month or year view focuses the cell the selector names.
            if (_focusSel is not null && _module != null)
            {
                // Copied before clearing, so the call still has the selector.
                var sel = _focusSel;
                _focusSel = null;
                await _module.InvokeVoidAsync("focusSel", _root, sel);
            }
        }
        // A circuit that has gone away takes the script with it; there is nothing left to focus.
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Each script handle is asked to dispose before its reference is released, and the module and
    /// _self go last. They share one try, so an error skips the steps after it.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_watch != null) await _watch.InvokeVoidAsync("dispose");
            if (_watch != null) await _watch.DisposeAsync();
            if (_float != null) await _float.InvokeVoidAsync("dispose");
            if (_float != null) await _float.DisposeAsync();
            if (_module != null) await _module.DisposeAsync();
            _self?.Dispose();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }
}
