/*
 * Renders a leave request's preview as a hand-built Blazor component: the days and shifts it
 * covers, the balance it draws on, and a panel for adding or removing leave by hand on a leave
 * already taken. The parent passes in a PfLeave whose Preview is the record to show. When an add
 * or remove through the API client succeeds, the returned record is stored in _fresh and shown
 * instead, until the parent passes in a different Preview object. Part decides which views
 * BuildRenderTree emits, so a parent can place the days and the balance separately. Choices on
 * shifts covered in part are not stored here but raised through OnChoose, and roster changes made
 * here are announced through the cascaded TimelineMoved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Phone;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Forms;

/// <summary>
/// One leave form's days and balance.
///
/// The days the request covers, each shift inside them, and what that does to the
/// balance. The record can be split in two: given <see cref="Part"/> "shifts" this
/// renders the days, given "bal" the balance, and given "both" the record whole.
/// </summary>
public class FormLeavePart : ComponentBase
{
    /// <summary>
    /// The Part value that renders the whole record. It is also the default, and Part is compared
    /// against it to hide the by-hand controls and to move the short-balance notice to the top.
    /// </summary>
    public const string Both = "both";

    // The record a press here answered with, and the copy the parent handed in when
    // it came. A new copy from the parent clears the pressed one; the same copy
    // handed back again does not.
    LeavePreviewDto? _fresh, _given;

    /// <summary>
    /// Whether a long leave's shift cards are expanded under the week grid. Only the toggle button
    /// flips it, and it is kept across re-renders, so a new preview does not reset it.
    /// </summary>
    bool _showShifts;

    /// <summary>The form's heading.</summary>
    [Parameter] public string? Heading { get; set; }

    /// <summary>
    /// Move to another saved record. Passed on to the request for leave in advance.
    /// </summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    /// <summary>
    /// Whether the shifts the leave covers in part are offered to be taken whole or split.
    /// </summary>
    [Parameter] public bool Choosing { get; set; }

    /// <summary>
    /// The shifts the request takes whole.
    /// </summary>
    [Parameter] public IReadOnlyCollection<string>? Whole { get; set; }

    /// <summary>
    /// One shift taken whole (true) or split (false).
    /// </summary>
    [Parameter] public EventCallback<(string Key, bool Whole)> OnChoose { get; set; }

    /// <summary>
    /// Say the roster has moved, so whatever read it before is read again. Raised
    /// once leave has been added or removed by hand.
    /// </summary>
    [CascadingParameter(Name = "FormTimelineMoved")]
    public Func<Task>? TimelineMoved { get; set; }

    /// <summary>The form's leave. Held by the parent, not by this.</summary>
    [Parameter, EditorRequired] public PfLeave Leave { get; set; } = new(null, false, null, null, false, false);

    // Which part to render: "shifts" for the days, "bal" for the balance, or both.
    [Parameter] public string Part { get; set; } = Both;

    // What the form reads from: the record a press here answered with, else the
    // parent's copy.
    LeavePreviewDto? Preview => _fresh ?? Leave.Preview;

    /// <summary>
    /// Runs each time the parent passes parameters. The comparison is by reference, not by value,
    /// so a pressed result survives a parent re-render that passes the same Preview object. Once
    /// the parent passes a different object, even one with equal contents, _fresh is dropped and
    /// the parent's copy is shown.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(_given, Leave.Preview)) _fresh = null;
        // Kept only for the next comparison. On the first call _given is null, so a non-null
        // Preview clears a _fresh that is already null, which changes nothing.
        _given = Leave.Preview;
    }

    /// <summary>
    /// Builds the outer div and picks views by Part: "shifts" gives ShiftsView, "bal" gives
    /// BalanceView, and Both gives ShiftsView plus BalanceView unless Leave.Beside is set. Sequence
    /// numbers are fixed per source position so Blazor can diff one render against the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-lv");
        // Blazor omits an attribute whose value is null, so data-both appears only when the whole
        // record is rendered.
        __builder.AddAttribute(2, "data-both", Part == Both ? "1" : null);
        // Text uses four sequence numbers starting from the one given (3 to 6 here), which is why
        // the next number used is 10.
        if (Heading is { Length: > 0 } heading) Text(__builder, 3, "fm-lv-head", heading);

        // Where the whole record is shown, or the days sit beside the balance, the
        // call that the leave will not fit goes first.
        if ((Part == Both || Leave.Beside && !Leave.ShownAbove && Part == "shifts")
            && Leave.Waiting is null
            && Preview is { Incomplete: false, Balance: { Short: true } shortBalance })
            __builder.AddContent(10, ShortCall(shortBalance));

        // The short notice emitted just above needs no Waiting text, a complete preview and a
        // short Balance. Because && binds tighter than ||, it fires for Both, or for "shifts" when
        // Beside is set and ShownAbove is not. In Both, BalanceView skips its own copy, so the
        // notice is not shown twice there.
        if (Part is "shifts" or Both) __builder.AddContent(11, ShiftsView);
        // Part == Both && !Leave.Beside groups first, so with Beside set a Both render shows the
        // days and the top notice but no balance.
        if (Part == "bal" || Part == Both && !Leave.Beside) __builder.AddContent(12, BalanceView);
        __builder.CloseElement();
    }

    /// <summary>A span of one class holding a line of text, with a role where one is given.</summary>
    static void Text(RenderTreeBuilder builder, int seq, string cls, object? text, string? role = null)
    {
        // Blazor drops a null role, so the span gets a role only when one is passed; text can be
        // any object and goes through AddContent.
        builder.OpenElement(seq, "span");
        builder.AddAttribute(seq + 1, "class", cls);
        builder.AddAttribute(seq + 2, "role", role);
        builder.AddContent(seq + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Joins the non-blank parts with a middle dot, so missing facts leave no stray separators. For
    /// example ("a", null, " ", "b") gives "a · b", and when every part is blank the result is an
    /// empty string, not null.
    /// </summary>
    static string? Line(params string?[] parts)
        => string.Join(" · ", parts.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// Because this is a property, each render gets a new fragment that reads Preview and Leave as
    /// they stand at that moment.
    /// </summary>
    RenderFragment BalanceView => __builder =>
    {
        // While the form is still waiting for input, the balance area shows only a hint. If an
        // earlier preview already carried balances, control falls through and shows them instead.
        if (Leave.Waiting is not null && Preview?.Balances is not { Count: > 0 })
        {
            Text(__builder, 0, "fm-k", "Shown once the leave type and the dates are chosen.");
            return;
        }

        // With no preview, a pending read shows a status line. A failure is worded here only when
        // the balance stands alone; in the Both layout, ShiftsView shows Leave.Failure as an alert
        // instead.
        var p = Preview;
        if (p is null)
        {
            if (Leave.Failure is null)
                Text(__builder, 10, "fm-k", "Reading the balance…", "status");
            else if (Part == "bal")
                Text(__builder, 20, "fm-k", "The balance could not be read.");
            return;
        }
        // The balance line and its ledger need a complete preview with a Balance. An incomplete
        // preview skips to the worker's balances below.
        if (!p.Incomplete && p.Balance is { } b)
        {
            __builder.OpenElement(30, "span");
            __builder.AddAttribute(31, "class", "fm-lv-bal");
            Text(__builder, 32, "fm-k", b.Name);
            __builder.OpenElement(36, "b");
            __builder.AddContent(37, b.Words);
            __builder.CloseElement();
            __builder.CloseElement();

            // Where the balance came from: each line granting in and each leave
            // period taking back out.
            if (b.Ledger.Count > 0)
            {
                __builder.OpenElement(40, "dl");
                __builder.AddAttribute(41, "class", "fm-lv-ledger");
                foreach (var line in b.Ledger)
                {
                    __builder.OpenElement(42, "div");
                    __builder.AddAttribute(43, "class", "fm-lv-lrow");
                    // The ledger kind's enum name, lower-cased with the invariant culture, tags
                    // the row for styling.
                    __builder.AddAttribute(44, "data-kind", line.Kind.ToString().ToLowerInvariant());
                    __builder.OpenElement(45, "dt");
                    __builder.AddContent(46, line.Label);
                    __builder.CloseElement();
                    __builder.OpenElement(47, "dd");
                    // PfLeaveRules words the amount from both the line and the balance's Type, not
                    // from the line alone.
                    __builder.AddContent(48, PfLeaveRules.LedgerAmount(line, b.Type));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // The kept-back line appears only for ShiftWorkAnnual balances that carry
            // KeepBackWeeks. KeptBackWords words zero or less as nothing kept back.
            if (b.KeepBackWeeks is { } kept && b.Type == LeaveBalanceType.ShiftWorkAnnual)
                Text(__builder, 50, "fm-k", KeptBackWords(kept));

            // A notice that appears only once the leave will not fit.
            if (b.Short && Part != Both) __builder.AddContent(60, ShortCall(b));
        }
        // What the balance says when it cannot name one of its rows.
        else if (PfLeaveRules.SaysNoBalance(p))
        {
            // Reached when the preview is incomplete or has no Balance, and
            // PfLeaveRules.SaysNoBalance reports that the type uses no balance.
            Text(__builder, 70, "fm-k", "This type of leave does not use a leave balance.");
        }

        // The balances of the worker the leave is for.
        if (p.Balances.Count > 0)
        {
            // The heading is "Your leave" when Mine is set, otherwise the worker's name with a
            // typographic apostrophe. It also serves as the group's aria-label.
            var whoses = p.Mine ? "Your leave" : $"{p.WorkerName}’s leave";
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "fm-lv-mine");
            __builder.AddAttribute(82, "role", "group");
            __builder.AddAttribute(83, "aria-label", whoses);
            Text(__builder, 84, "fm-lv-head", whoses);
            foreach (var mine in p.Balances)
            {
                // Each row shows the name and remaining amount on top, then the pending words and
                // the note, each only when non-empty.
                __builder.OpenElement(90, "span");
                __builder.AddAttribute(91, "class", "fm-lv-mrow");
                __builder.OpenElement(92, "span");
                __builder.AddAttribute(93, "class", "fm-lv-top");
                __builder.OpenElement(94, "span");
                __builder.AddContent(95, mine.Name);
                __builder.CloseElement();
                __builder.OpenElement(96, "b");
                __builder.AddContent(97, PfLeaveRules.LeftWords(mine));
                __builder.CloseElement();
                __builder.CloseElement();
                if (mine.PendingWords is { Length: > 0 } pending) Text(__builder, 100, "fm-k", pending);
                if (mine.Note is { Length: > 0 } note) Text(__builder, 110, "fm-k", note);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    };

    /// <summary>The wording for how much of the balance stays back.</summary>
    static string KeptBackWords(double weeks)
        => weeks <= 0
            ? "None of the leave still building up is kept back on the start date."
            : LeaveRequestRules.BalanceWords(LeaveBalanceType.ShiftWorkAnnual, weeks) +
              " of the leave still building up is kept back on the start date.";

    /// <summary>
    /// Rendered in one of two places: at the top of BuildRenderTree, or inside BalanceView when
    /// Part is not Both. Preview is read again at render time for the advance offer.
    /// </summary>
    RenderFragment ShortCall(LeaveBalanceAfterDto b) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-lv-call");
        __builder.AddAttribute(2, "role", "note");
        __builder.OpenElement(3, "b");
        __builder.AddContent(4, "Not enough leave");
        __builder.CloseElement();
        __builder.OpenElement(5, "span");
        // Any non-null Warning from the balance replaces the built-in text, even an empty one,
        // because ?? tests only for null.
        __builder.AddContent(6, b.Warning ?? "Not enough leave for this type: at the pay run, what is over the balance is paid as unpaid leave. This is a warning, not a refusal.");
        __builder.CloseElement();
        if (b.PaidTo is { Length: > 0 } a)
        {
            __builder.OpenElement(7, "span");
            __builder.AddContent(8, a);
            __builder.CloseElement();
        }

        // Annual leave can run into next year: the shortfall may be asked for in advance.
        if (Preview is { } p && b.Type == LeaveBalanceType.ShiftWorkAnnual && (p.AdvanceWords is not null || p.CanAskAdvance))
        {
            // The advance request is offered only for ShiftWorkAnnual, and only when the current
            // Preview has AdvanceWords or CanAskAdvance. It receives the whole preview, this
            // component's OnOpen so that moving to another record reaches the parent, and Phone
            // set to false.
            __builder.OpenComponent<FormLeaveAdvanceAsk>(10);
            __builder.AddComponentParameter(11, "Preview", p);
            __builder.AddComponentParameter(12, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            __builder.AddComponentParameter(13, "Phone", false);
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    };

    /// <summary>The shifts the leave falls on, each with the hours the leave code takes from it.</summary>
    RenderFragment DayCards(LeavePreviewDto p) => __builder =>
    {
        // One list item per day from PfLeaveRules.Days, each holding a nested list of that day's
        // shifts, with each shift broken into pieces.
        __builder.OpenElement(0, "ul");
        __builder.AddAttribute(1, "class", "fm-lv-days");
        __builder.AddAttribute(2, "aria-label", "Shifts this leave covers");
        foreach (var (label, shifts) in PfLeaveRules.Days(p))
        {
            __builder.OpenElement(3, "li");
            __builder.AddAttribute(4, "class", "fm-lv-day");
            Text(__builder, 5, "fm-lv-dayh", label);
            __builder.OpenElement(9, "ul");
            __builder.AddAttribute(10, "class", "fm-lv-dshifts");
            __builder.AddAttribute(11, "aria-label", label);
            foreach (var s in shifts)
            {
                // One bar per piece: a shift the leave interrupts is kept in bursts
                // with the hours on leave between them.
                var pieces = PfLeaveRules.Pieces(s);
                // Each piece is either kept on the roster (onLeave false) or on leave. A kept
                // piece renders its own from and to, then continues the loop early. A leave piece
                // renders the whole shift's times and hours, taken from s.
                for (var i = 0; i < pieces.Count; i++)
                {
                    var (from, to, onLeave) = pieces[i];
                    // A piece label is given only when a shift has more than one piece. With three
                    // pieces, the second gets PieceWords(2, 3); a single piece gets no label.
                    var of = pieces.Count > 1 ? PfLeaveRules.PieceWords(i + 1, pieces.Count) : null;
                    if (!onLeave)
                    {
                        __builder.OpenElement(20, "li");
                        __builder.AddAttribute(21, "class", "fm-lv-shift");
                        __builder.AddAttribute(22, "data-kept", "1");
                        __builder.OpenElement(23, "span");
                        __builder.AddAttribute(24, "class", "fm-lv-top");
                        Text(__builder, 25, "fm-lv-when", BlockRules.Span(from, to));
                        // Kept hours are the piece's own length: 09:00 to 13:00 gives TotalHours
                        // 4, which is passed to PfLeaveRules.Hours.
                        Text(__builder, 29, "fm-k", PfLeaveRules.Hours((to - from).TotalHours));
                        __builder.CloseElement();
                        __builder.OpenElement(33, "span");
                        __builder.AddAttribute(34, "class", "fm-lv-sline");
                        // The line joins the shift's Kind, the piece label and what KeptIfSplit
                        // says under the current Choosing, and drops any blanks.
                        Text(__builder, 35, "fm-k", Line(s.Kind, of, PfLeaveRules.KeptIfSplit(p, s, Choosing)));
                        __builder.OpenComponent<DsChip>(39);
                        __builder.AddComponentParameter(40, "Label", PfLeaveRules.KeptChip(p));
                        __builder.AddComponentParameter(41, "Tone", "good");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        continue;
                    }
                    __builder.OpenElement(50, "li");
                    __builder.AddAttribute(51, "class", "fm-lv-shift");
                    __builder.OpenElement(52, "span");
                    __builder.AddAttribute(53, "class", "fm-lv-top");
                    Text(__builder, 54, "fm-lv-when", PfLeaveRules.Times(s));
                    Text(__builder, 58, "fm-k", PfLeaveRules.Hours(s.Hours));
                    __builder.CloseElement();
                    __builder.OpenElement(62, "span");
                    __builder.AddAttribute(63, "class", "fm-lv-sline");
                    // For a leave piece, Kind is left out for shifts added by hand, and the part
                    // name appears only when the request has more than one part.
                    Text(__builder, 64, "fm-k", Line(s.ByHandId is null ? s.Kind : null, of, p.Parts.Count > 1 ? s.Part : null));
                    __builder.OpenComponent<DsChip>(68);
                    __builder.AddComponentParameter(69, "Label", s.Words);
                    // ChipTone maps PfLeaveRules.Tone "ok" to good and "info" to info; any other
                    // value becomes neutral.
                    __builder.AddComponentParameter(70, "Tone", ChipTone(s.How));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    if (s.ByHandId is { } handId)
                    {
                        // Shifts added by hand show when they were added. The Remove button
                        // follows only when the preview allows adding by hand, has a RecordId, and
                        // the view is not the whole record.
                        Text(__builder, 71, "fm-k", s.Added);
                        if (p.CanAddByHand && p.RecordId is { } rid && Part != Both)
                        {
                            __builder.OpenElement(80, "button");
                            __builder.AddAttribute(81, "type", "button");
                            __builder.AddAttribute(82, "class", "fm-lnk");
                            // Disabled while any by-hand add or remove is running, so a second
                            // press cannot start another call meanwhile. A false value makes
                            // Blazor drop the attribute.
                            __builder.AddAttribute(83, "disabled", _handBusy);
                            __builder.AddAttribute(84, "aria-label", "Remove the leave added by hand, " + s.When);
                            // rid and handId are pattern variables declared inside the loop, so
                            // each button's lambda captures its own shift's ids.
                            __builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveByHandAsync(rid, handId)));
                            __builder.AddContent(86, "Remove");
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Waiting text replaces the whole view. Without a preview, the view shows either the failure
    /// as an alert or a reading status. With a preview, it renders the request summary, the
    /// notices, and the day or week views in a fixed order.
    /// </summary>
    RenderFragment ShiftsView => __builder =>
    {
        if (Leave.Waiting is { } waiting)
        {
            Text(__builder, 0, "fm-k", waiting);
            return;
        }

        var p = Preview;
        if (p is null)
        {
            if (Leave.Failure is { } failure) Text(__builder, 10, "fm-lv-bad", failure, "alert");
            else Text(__builder, 20, "fm-k", "Reading the roster…", "status");
            return;
        }

        // A new read is under way but the last one is still on screen.
        if (Leave.Loading) Text(__builder, 30, "fm-k", "Reading the roster again…", "status");
        else if (Leave.Failure is { } failed) Text(__builder, 40, "fm-lv-bad", failed, "alert");

        // An incomplete preview stops the view here, after any loading or failure line, and shows
        // a prompt instead of days, parts or notices. The by-hand panel at the end is skipped as
        // well.
        if (p.Incomplete)
        {
            Text(__builder, 50, "fm-k", "Choose the leave type and the dates to see the days this leave covers.");
            return;
        }

        // The days the request covers, and when each one runs.
        if (p.DaysWords is { Length: > 0 } words)
        {
            __builder.OpenElement(60, "span");
            __builder.AddAttribute(61, "class", "fm-lv-ask");
            __builder.OpenElement(62, "b");
            __builder.AddContent(63, words);
            __builder.CloseElement();
            Text(__builder, 64, "fm-k", p.DatesWords);
            __builder.CloseElement();
        }
        else if (LeaveRequestRules.DaysAsked(p.Start, p.End) is { } asked)
        {
            // When the preview gives no DaysWords, LeaveRequestRules.DaysAsked works out the count
            // and dates from Start and End. If that also gives null, no line is shown.
            __builder.OpenElement(70, "span");
            __builder.AddAttribute(71, "class", "fm-lv-ask");
            __builder.OpenElement(72, "b");
            __builder.AddContent(73, asked.Amount);
            __builder.CloseElement();
            Text(__builder, 74, "fm-k", asked.Dates);
            __builder.CloseElement();
        }

        // Salaried is a flag on the preview; the 8 hours a weekday and 40 a week are fixed wording
        // here, not computed.
        if (p.Salaried) Text(__builder, 80, "fm-k", "Salaried: each weekday is an 8 hour leave day, 40 hours a week.");

        // The public holidays inside the dates, and that they are not leave days.
        if (PfLeaveRules.HolidaysLine(p) is { } holidays) Text(__builder, 84, "fm-k", holidays);

        // A request that mixes types, and how each part of it is taken.
        if (p.Parts.Count > 1)
        {
            // Listed only when the request has more than one part. Each part shows when it runs,
            // its type name and an optional note.
            __builder.OpenElement(90, "ul");
            __builder.AddAttribute(91, "class", "fm-lv-parts");
            __builder.AddAttribute(92, "aria-label", "How this leave is taken");
            foreach (var piece in p.Parts)
            {
                __builder.OpenElement(93, "li");
                __builder.AddAttribute(94, "class", "fm-lv-part");
                Text(__builder, 95, "fm-lv-when", PfLeaveRules.PartWhen(piece));
                __builder.OpenElement(99, "b");
                __builder.AddContent(100, piece.TypeName);
                __builder.CloseElement();
                if (PfLeaveRules.PartNote(piece) is { } partNote) Text(__builder, 101, "fm-k", partNote);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // The shifts the leave covers in part, to be taken whole or split.
        if (Choosing && PfLeaveRules.CoveredInPart(p) is { Count: > 0 } inPart) __builder.AddContent(110, SplitCard(p, inPart));

        // A request the roster cannot allow.
        if (p.Problem is { Length: > 0 } problem)
        {
            // Problem is shown as an alert and EndsOnNoShift below as a note. Neither one stops
            // the rest of the view from rendering.
            __builder.OpenElement(120, "div");
            __builder.AddAttribute(121, "class", "fm-lv-call");
            __builder.AddAttribute(122, "data-tone", "bad");
            __builder.AddAttribute(123, "role", "alert");
            __builder.OpenElement(124, "b");
            __builder.AddContent(125, "This leave cannot go ahead as it stands");
            __builder.CloseElement();
            __builder.OpenElement(126, "span");
            __builder.AddContent(127, problem);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (p.EndsOnNoShift is { Length: > 0 } ends)
        {
            __builder.OpenElement(130, "div");
            __builder.AddAttribute(131, "class", "fm-lv-call");
            __builder.AddAttribute(132, "role", "note");
            __builder.OpenElement(133, "b");
            __builder.AddContent(134, "Check the end date");
            __builder.CloseElement();
            __builder.OpenElement(135, "span");
            __builder.AddContent(136, ends);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Each preview note gets its own line; reusing one sequence number inside a loop is
        // allowed.
        foreach (var note in p.Notes) Text(__builder, 140, "fm-k", note);

        // Named when the dates fit nothing in the roster.
        if (p.Empty is { Length: > 0 } empty)
        {
            // A non-empty Empty message replaces the summary, weeks and day cards entirely, but
            // the by-hand panel at the end can still appear.
            Text(__builder, 150, "fm-k", empty);
        }
        else
        {
            // Where the days are shown above, one line says them; otherwise the
            // summary, and for a long leave the weeks set out day by day with the
            // shifts behind a toggle.
            if (Leave.ShownAbove && Part != Both && PfLeaveRules.ShownAboveLine(p) is { } said)
            {
                // The one-line form is used only when the days are shown above and this is a split
                // render. If ShownAboveLine returns null, the summary branch runs instead.
                Text(__builder, 160, "fm-lv-sum", said);
            }
            else if (PfLeaveRules.Summary(p) is { } sum)
            {
                // The summary is a polite live region, so a screen reader announces it when a new
                // preview changes it. If Summary returns null, nothing in this branch renders,
                // including the day cards and the no-cover line.
                __builder.OpenElement(170, "span");
                __builder.AddAttribute(171, "class", "fm-lv-sum");
                __builder.AddAttribute(172, "aria-live", "polite");
                __builder.AddContent(173, sum);
                __builder.CloseElement();
                if (PfLeaveRules.Long(p))
                {
                    // Long leave shows one row per week with a cell for each day. Each cell
                    // carries the day's kind as data-k, a label as title and aria-label, and a
                    // letter as its content.
                    __builder.OpenElement(180, "ul");
                    __builder.AddAttribute(181, "class", "fm-lv-weeks");
                    __builder.AddAttribute(182, "aria-label", "Weeks this leave covers");
                    foreach (var week in PfLeaveRules.Weeks(p))
                    {
                        __builder.OpenElement(183, "li");
                        __builder.AddAttribute(184, "class", "fm-lv-week");
                        Text(__builder, 185, "fm-lv-wk", week.Label);
                        __builder.OpenElement(189, "span");
                        __builder.AddAttribute(190, "class", "fm-lv-cells");
                        foreach (var day in week.Days)
                        {
                            __builder.OpenElement(191, "span");
                            __builder.AddAttribute(192, "class", "fm-lv-cell");
                            __builder.AddAttribute(193, "data-k", day.Kind);
                            __builder.AddAttribute(194, "title", PfLeaveRules.DayLabel(day));
                            __builder.AddAttribute(195, "aria-label", PfLeaveRules.DayLabel(day));
                            __builder.AddContent(196, PfLeaveRules.Letter(day.Day));
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.OpenElement(197, "span");
                        __builder.AddAttribute(198, "class", "fm-k");
                        // A week with zero hours reads "None taken"; the week's part, when there
                        // is one, is appended after a middle dot.
                        __builder.AddContent(199, week.Hours > 0 ? PfLeaveRules.Hours(week.Hours) : "None taken");
                        __builder.AddContent(200, week.Part is { } part ? " · " + part : "");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // Every shift of a long leave is still there, turned on where wanted.
                    __builder.OpenElement(210, "button");
                    // The toggle flips _showShifts. The EventCallback is created with this as
                    // receiver, so the component re-renders afterwards and the day cards appear or
                    // disappear.
                    __builder.AddAttribute(211, "type", "button");
                    __builder.AddAttribute(212, "class", "fm-lnk");
                    __builder.AddAttribute(213, "aria-expanded", _showShifts ? "true" : "false");
                    __builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showShifts = !_showShifts));
                    __builder.AddContent(215, _showShifts ? "Hide the shifts" : "Show the shifts");
                    __builder.CloseElement();
                    if (_showShifts) __builder.AddContent(216, DayCards(p));
                }
                else
                {
                    // Short leave shows the day cards directly, without a toggle.
                    __builder.AddContent(217, DayCards(p));
                }

                // The no-cover line needs both OpensCover and PublicHoliday to be false.
                if (!p.OpensCover && !p.PublicHoliday)
                    Text(__builder, 220, "fm-k", "This type of leave opens no cover: each shift comes off the roster.");
            }
        }

        // A leave already taken can take on shifts added by hand, paid and counted
        // as the rest of this leave.
        if (p.Taken && p.CanAddByHand && Part != Both)
            __builder.AddContent(230, ByHandAdd(p));
    };

    /// <summary>The shifts the leave covers in part, taken whole or split.</summary>
    RenderFragment SplitCard(LeavePreviewDto p, IReadOnlyList<LeavePreviewShiftDto> inPart) => __builder =>
    {
        // The worker's first name feeds the notes on both options. The title counts the shifts and
        // also serves as the group's aria-label.
        var firstName = PfLeaveRules.FirstName(p.WorkerName);
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-lv-sp");
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-label", PfLeaveRules.CoveredInPartTitle(inPart.Count));
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "fm-lv-sph");
        __builder.OpenElement(6, "b");
        __builder.AddContent(7, PfLeaveRules.CoveredInPartTitle(inPart.Count));
        __builder.CloseElement();
        Text(__builder, 8, "fm-k", "Choose for each shift before you approve.");
        __builder.CloseElement();
        __builder.OpenElement(12, "ul");
        __builder.AddAttribute(13, "class", "fm-lv-spl");
        foreach (var s in inPart)
        {
            // The three shares are drawn in order between the shift's start and end clocks: kept
            // before, leave, kept after. Width multiplies each by 100 and formats it with the
            // invariant culture, so the decimal point stays a dot: 0.25 gives width:25% and one
            // third gives width:33.333%.
            var (kept, taken, keptEnd) = PfLeaveRules.Shares(s);
            __builder.OpenElement(14, "li");
            __builder.AddAttribute(15, "class", "fm-lv-spo");
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "fm-lv-spt");
            __builder.OpenElement(18, "b");
            __builder.AddContent(19, PfLeaveRules.ShiftWhen(s));
            __builder.CloseElement();
            Text(__builder, 20, "fm-k", PfLeaveRules.ShiftFacts(s));
            __builder.CloseElement();
            __builder.OpenElement(24, "span");
            __builder.AddAttribute(25, "class", "fm-lv-tlw");
            __builder.AddAttribute(26, "aria-hidden", "true");
            __builder.OpenElement(27, "span");
            __builder.AddContent(28, BlockRules.Clock(s.ShiftStart.TimeOfDay));
            __builder.CloseElement();
            __builder.OpenElement(29, "span");
            __builder.AddAttribute(30, "class", "fm-lv-tl");
            // Kept bars are emitted only for shares above zero, while the leave bar is always
            // drawn, even at zero width.
            if (kept > 0)
            {
                __builder.OpenElement(31, "i");
                __builder.AddAttribute(32, "data-k", "keep");
                __builder.AddAttribute(33, "style", Width(kept));
                __builder.CloseElement();
            }
            __builder.OpenElement(34, "i");
            __builder.AddAttribute(35, "data-k", "leave");
            __builder.AddAttribute(36, "style", Width(taken));
            __builder.CloseElement();
            if (keptEnd > 0)
            {
                __builder.OpenElement(37, "i");
                __builder.AddAttribute(38, "data-k", "keep");
                __builder.AddAttribute(39, "style", Width(keptEnd));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(40, "span");
            __builder.AddContent(41, BlockRules.Clock(s.ShiftEnd.TimeOfDay));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenComponent<FormChips>(50);
            __builder.AddComponentParameter(51, "Options", SplitOptions(s));
            // The selection is derived from s.Split on each render rather than held in this
            // component.
            __builder.AddComponentParameter(52, "Selected", (IReadOnlyCollection<string>)new[] { s.Split ? "split" : "whole" });
            __builder.AddComponentParameter(53, "Single", true);
            __builder.AddComponentParameter(54, "Cards", true);
            __builder.AddComponentParameter(55, "Label", PfLeaveRules.ShiftWhen(s));
            __builder.AddComponentParameter(56, "Notes", (IReadOnlyDictionary<string, string?>)new Dictionary<string, string?>
            {
                ["split"] = PfLeaveRules.SplitNote(s, firstName),
                ["whole"] = PfLeaveRules.WholeNote(s, firstName)
            });
            // A checked-in shift cannot be taken whole, so its "whole" key is disabled; passing
            // null disables nothing.
            __builder.AddComponentParameter(57, "DisabledKeys", (IReadOnlyCollection<string>?)(s.CheckedIn ? new[] { "whole" } : null));
            // Any key other than "whole" is reported as split, together with the shift's Key so
            // the parent knows which shift changed.
            __builder.AddComponentParameter(58, "OnToggle", EventCallback.Factory.Create<string>(this, (string k) => OnChoose.InvokeAsync((s.Key, k == "whole"))));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// The keys "split" and "whole" must match those used for Selected, Notes, DisabledKeys and the
    /// OnToggle check in SplitCard.
    /// </summary>
    static IReadOnlyList<Raldalio.Core.Forms.FormOptionDef> SplitOptions(LeavePreviewShiftDto s)
        => new[]
        {
            new Raldalio.Core.Forms.FormOptionDef("split", PfLeaveRules.SplitLabel(s)),
            new Raldalio.Core.Forms.FormOptionDef("whole", "Take the whole shift"),
        };

    /// <summary>Left and right shares of a block, as percentages safe to drop into a style attribute.</summary>
    static string Width(double share) =>
        "width:" + (share * 100).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// The service provider is injected rather than the client, and Api asks it on each use.
    /// GetRequiredService throws if no IRaldalioApiClient is registered.
    /// </summary>
    [Inject] IServiceProvider Services { get; set; } = default!;

    IRaldalioApiClient Api => Services.GetRequiredService<IRaldalioApiClient>();

    // Shifts added by hand to a leave already taken, without waiting for the
    // roster to turn over.
    bool _handOpen;
    /// <summary>
    /// The busy flag is shared by add and remove, so while either call runs, Cancel, Add and every
    /// Remove button are disabled.
    /// </summary>
    bool _handBusy;
    /// <summary>
    /// Holds the last error from the API or the exception's message. It shows inside the open
    /// panel, or under the Add link when the panel is closed, so a failed Remove still shows its
    /// message.
    /// </summary>
    string? _handProblem;

    // The shift, typed: its day, its first and last time, and why.
    DateTime? _handDay;
    /// <summary>
    /// The day and the two times stay null until chosen, and the Add button needs all three. Times
    /// carry no date, so AddByHandAsync joins them to _handDay.
    /// </summary>
    TimeOnly? _handFrom;
    TimeOnly? _handTo;
    string? _handNote;

    /// <summary>The link that opens the panel for leave added by hand, or the panel itself.</summary>
    RenderFragment ByHandAdd(LeavePreviewDto p) => __builder =>
    {
        // While closed, only the link that opens the panel is shown, plus any problem left from
        // the last call.
        if (!_handOpen)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "type", "button");
            __builder.AddAttribute(2, "class", "fm-btn");
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenHand(p)));
            __builder.AddContent(4, "Add leave by hand");
            __builder.CloseElement();
            if (_handProblem is { } problem) Text(__builder, 5, "fm-lv-bad", problem, "alert");
            return;
        }

        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "fm-compose");
        __builder.AddAttribute(12, "role", "group");
        __builder.AddAttribute(13, "aria-label", "Add leave by hand");
        Text(__builder, 14, "fm-compose-t", "Add leave by hand");
        // Explains which shift this is for and how it is paid, using the worker's first name and
        // the leave type.
        Text(__builder, 18, "fm-k", ByHandWords(p));

        __builder.OpenElement(22, "div");
        __builder.AddAttribute(23, "class", "fm-compose-row");

        __builder.OpenElement(24, "label");
        __builder.AddAttribute(25, "class", "fm-compose-f");
        __builder.OpenElement(26, "span");
        __builder.AddContent(27, "Day");
        __builder.CloseElement();
        __builder.OpenComponent<DsDateField<DateTime?>>(28);
        __builder.AddAttribute(29, "class", "fm-in fm-date");
        // The day picker is bounded by the preview's Start and End, given as yyyy-MM-dd text.
        __builder.AddComponentParameter(30, "Min", IsoDay(p.Start));
        __builder.AddComponentParameter(31, "Max", IsoDay(p.End));
        __builder.AddComponentParameter(32, "Value", _handDay);
        __builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => _handDay = value));
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.OpenElement(40, "label");
        __builder.AddAttribute(41, "class", "fm-compose-f");
        __builder.OpenElement(42, "span");
        __builder.AddContent(43, "From");
        __builder.CloseElement();
        __builder.OpenElement(44, "input");
        __builder.AddAttribute(45, "class", "fm-in fm-time");
        __builder.AddAttribute(46, "type", "time");
        // step is in seconds, so 900 makes the time box move in 15-minute steps.
        __builder.AddAttribute(47, "step", "900");
        // This is two-way binding written out by hand: the value is formatted as HH:mm:ss with the
        // invariant culture and parsed back the same way on change. SetUpdatesAttributeName tells
        // Blazor that the event updates value.
        __builder.AddAttribute(48, "value", BindConverter.FormatValue(_handFrom, "HH:mm:ss", CultureInfo.InvariantCulture));
        __builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (TimeOnly? value) => _handFrom = value, _handFrom, "HH:mm:ss", CultureInfo.InvariantCulture));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(50, "label");
        __builder.AddAttribute(51, "class", "fm-compose-f");
        __builder.OpenElement(52, "span");
        __builder.AddContent(53, "To");
        __builder.CloseElement();
        __builder.OpenElement(54, "input");
        __builder.AddAttribute(55, "class", "fm-in fm-time");
        __builder.AddAttribute(56, "type", "time");
        __builder.AddAttribute(57, "step", "900");
        __builder.AddAttribute(58, "value", BindConverter.FormatValue(_handTo, "HH:mm:ss", CultureInfo.InvariantCulture));
        __builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (TimeOnly? value) => _handTo = value, _handTo, "HH:mm:ss", CultureInfo.InvariantCulture));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.OpenElement(60, "label");
        __builder.AddAttribute(61, "class", "fm-compose-f");
        __builder.OpenElement(62, "span");
        __builder.AddContent(63, "Why · optional");
        __builder.CloseElement();
        __builder.OpenElement(64, "textarea");
        __builder.AddAttribute(65, "class", "fm-ta");
        __builder.AddAttribute(66, "data-size", "short");
        __builder.AddAttribute(67, "placeholder", "Works most Thursdays from 1pm to 5pm");
        __builder.AddAttribute(68, "value", BindConverter.FormatValue(_handNote));
        // The note binds on input rather than change, so DsGrammar below sees every keystroke.
        __builder.AddAttribute(69, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _handNote = value, _handNote));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.OpenComponent<DsGrammar>(70);
        __builder.AddComponentParameter(71, "Value", _handNote);
        __builder.AddComponentParameter(72, "Label", "Why");
        __builder.CloseComponent();
        __builder.CloseElement();

        if (_handProblem is { } trouble) Text(__builder, 80, "fm-lv-bad", trouble, "alert");

        __builder.OpenElement(90, "div");
        __builder.AddAttribute(91, "class", "fm-compose-go");
        __builder.OpenElement(92, "button");
        __builder.AddAttribute(93, "type", "button");
        __builder.AddAttribute(94, "class", "fm-btn");
        __builder.AddAttribute(95, "disabled", _handBusy);
        __builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseHand));
        __builder.AddContent(97, "Cancel");
        __builder.CloseElement();
        __builder.OpenElement(98, "button");
        __builder.AddAttribute(99, "type", "button");
        __builder.AddAttribute(100, "class", "fm-btn fm-btnp");
        // Add stays disabled until the day, start and end are all chosen and no call is running;
        // AddByHandAsync checks the same values again.
        __builder.AddAttribute(101, "disabled", _handBusy || _handDay is null || _handFrom is null || _handTo is null);
        __builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddByHandAsync(p)));
        __builder.AddContent(103, _handBusy ? "Adding…" : "Add the leave");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
    };

    /// <summary>
    /// TypeName is lower-cased to fit the sentence, and an empty one reads "this leave".
    /// </summary>
    static string ByHandWords(LeavePreviewDto p)
        => $"For a shift {PfLeaveRules.FirstName(p.WorkerName)} normally works that was not on the roster when this leave was approved. " +
           $"It is taken as {(p.TypeName.Length > 0 ? p.TypeName.ToLowerInvariant() : "this leave")}, and paid and counted as the rest of it.";

    /// <summary>The day's date as the ISO text a date box keeps.</summary>
    static string IsoDay(DateTime d) => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Opening keeps any day chosen earlier, otherwise it starts on the leave's first day. The note
    /// is cleared, but typed times are kept.
    /// </summary>
    void OpenHand(LeavePreviewDto p)
    {
        _handOpen = true;
        _handProblem = null;
        _handDay ??= p.Start.Date;
        _handNote = null;
    }

    /// <summary>
    /// Closing hides the panel and clears the problem, but keeps the typed day and times for the
    /// next opening.
    /// </summary>
    void CloseHand() { _handOpen = false; _handProblem = null; }

    async Task AddByHandAsync(LeavePreviewDto p)
    {
        // Without a record id, or without any one of day, start and end, the method returns with
        // no call and no message.
        if (p.RecordId is not { } id || _handDay is not { } d || _handFrom is not { } a || _handTo is not { } b) return;
        var start = d.Date + a.ToTimeSpan();
        var end = d.Date + b.ToTimeSpan();
        // An end at or before the start runs into the next day. For example, 22:00 to 06:00 on day
        // D gives D 22:00 to D+1 06:00, and 09:00 to 09:00 gives a full 24 hours.
        if (end <= start) end = end.AddDays(1);

        // The flag is set before the await, so the render Blazor makes at the await shows
        // "Adding…" with the buttons disabled.
        _handBusy = true; _handProblem = null;
        try
        {
            var result = await Api.AddLeaveByHandAsync(id, new LeaveByHandRequest(start, end, _handNote));
            // A problem from the API keeps the panel open and shows the message. On success, any
            // returned preview goes into _fresh, the panel closes and the times are cleared, while
            // the day and note are kept.
            if (result.Problem is { } trouble) _handProblem = trouble;
            else
            {
                if (result.Preview is { } q) _fresh = q;
                _handOpen = false; _handFrom = _handTo = null;
            }
            // TimelineMoved is awaited only when the add returned no problem, and only if a
            // cascaded one exists.
            if (result.Problem is null && TimelineMoved is { } moved) await moved();
        }
        catch (Exception ex) { _handProblem = "The leave was not added: " + ex.Message; }
        finally { _handBusy = false; }
    }

    async Task RemoveByHandAsync(int recordId, int absenceId)
    {
        // Remove shares the busy flag and the problem field with the add panel. A returned preview
        // replaces _fresh; with no preview and no problem, the view keeps what it already had.
        _handBusy = true; _handProblem = null;
        try
        {
            var result = await Api.RemoveLeaveByHandAsync(recordId, absenceId);
            if (result.Problem is { } trouble) _handProblem = trouble;
            else if (result.Preview is { } q) _fresh = q;
            // As with adding, others are told the roster moved only when the API returned no
            // problem.
            if (result.Problem is null && TimelineMoved is { } moved) await moved();
        }
        catch (Exception ex) { _handProblem = "The leave was not removed: " + ex.Message; }
        finally { _handBusy = false; }
    }

    /// <summary>The tone a shift's chip is set in.</summary>
    static string ChipTone(Raldalio.Core.Roster.LeaveFormRules.ShiftTake how) => PfLeaveRules.Tone(how) switch
    {
        "ok" => "good",
        "info" => "info",
        _ => "neutral",
    };
}
