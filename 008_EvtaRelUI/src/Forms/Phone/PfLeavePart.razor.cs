/*
 * Renders a loaded leave preview for a phone form inside one div, and the Part parameter decides
 * whether that div holds the covered shifts, the balance, or both in that order. BuildRenderTree
 * writes an optional heading and, in both mode, puts the not-enough-leave callout first. It then
 * hands off to ShiftsView and BalanceView, which both read the same Leave parameter through
 * Preview. ShiftsView works through the loading states before listing days, notes, callouts and
 * one row per shift piece; when Choosing is set it also asks split-or-whole for each shift and
 * reports each pick through OnChoose. BalanceView shows the balance after the leave with its
 * ledger and the worker's balances, and ShortCall builds the shortfall callout that either path
 * may add.
 */
using System;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Core.Forms;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// A phone form's leave view.
///
/// <list type="bullet">
/// <item><description><b>both</b>: the covered days then the balance, in
/// one run.</description></item>
/// <item><description><b>shifts</b>: only the covered days.</description></item>
/// <item><description><b>bal</b>: the balance after.</description></item>
/// </list>
///
/// The loaded preview is passed in rather than fetched here.
/// </summary>
public class PfLeavePart : ComponentBase
{
    /// <summary>
    /// The loaded preview and the state of its loading.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public PfLeave Leave { get; set; } = new(null, false, null, null, false, false);

    /// <summary>Which part to render: <c>both</c>, <c>shifts</c> or <c>bal</c>.</summary>
    [Parameter]
    public string Part { get; set; } = Both;

    /// <summary>
    /// The heading above the body, when the page puts one there.
    /// </summary>
    [Parameter]
    public string? Heading { get; set; }

    /// <summary>
    /// Passed on to the advance ask shown under a short annual balance.
    /// </summary>
    [Parameter]
    public EventCallback<int> OnOpen { get; set; }

    /// <summary>
    /// Whether a split covered shift is a question to answer for each one
    /// rather than a finished answer in the sum.
    /// </summary>
    [Parameter]
    public bool Choosing { get; set; }

    /// <summary>
    /// The choice made for a shift: its key and whether to take the whole
    /// shift rather than the part before the leave.
    /// </summary>
    [Parameter]
    public EventCallback<(string Key, bool Whole)> OnChoose { get; set; }

    /// <summary>
    /// Read from Leave on every access, so it always matches the Leave most recently passed in;
    /// both views treat null here as no preview yet.
    /// </summary>
    private LeavePreviewDto? Preview => Leave.Preview;

    /// <summary>
    /// Part is matched by ordinary string equality, so a value such as "Both" or "BAL" matches none
    /// of the parts and the div renders with only its heading.
    /// </summary>
    public const string Both = "both";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Each sequence number is a fixed constant that Blazor's diff uses to match frames between
        // renders, so keep each one unique within its fragment and in source order when adding
        // elements.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-leave");
    // The heading is written only when it has text; null and "" both leave it out.
    string s = Heading;
    if (s != null && s.Length > 0)
    {
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "pf-leave-head");
        __builder.AddContent(4, s);
        __builder.CloseElement();
    }
    // In both mode the shortfall callout goes above the shift list, and BalanceView skips its own
    // copy when Part is Both, so it shows once. It is left out while Waiting is set and needs a
    // Balance that is marked Short.
    if (Part == Both && Leave.Waiting == null)
    {
        LeaveBalanceAfterDto? b1 = Preview?.Balance;
        if (b1 != null && b1.Short)
        {
            __builder.AddContent(5, ShortCall(b1));
        }
    }
    {
        var c1 = Part;
        if (c1 == "shifts" || c1 == Both) {
        // ShiftsView before BalanceView gives the days-then-balance order; in both mode each
        // fragment handles its own loading states independently.
        __builder.AddContent(6, ShiftsView);
        }
    }
    {
        var c2 = Part;
        if (c2 == "bal" || c2 == Both) {
        __builder.AddContent(7, BalanceView);
        }
    }
        __builder.CloseElement();
    }

    private RenderFragment ShiftsView => __builder =>
    {
        // Waiting text beats everything else, including a loaded preview or a failure, and ends
        // this fragment.
        if (Leave.Waiting is { } wait)
        {
            __builder.OpenElement(8, "p");
            __builder.AddAttribute(9, "class", "pf-note");
            __builder.AddContent(10, wait);
            __builder.CloseElement();
            return;
        }
    LeavePreviewDto? b2 = Preview;
    // With no preview yet, a failure is shown as an alert in place of the first-read status;
    // either way nothing more can be drawn.
    if (b2 == null)
    {
        string? f1 = Leave.Failure;
        if (f1 != null)
        {
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "pf-bad");
            __builder.AddAttribute(13, "role", "alert");
            __builder.AddContent(14, f1);
            __builder.CloseElement();
            return;
        }
        __builder.AddMarkupContent(15, "<p class=\"pf-note\" role=\"status\">Reading the roster…</p>");
        return;
    }
    // With a preview already present, a re-read shows a small status while the previous preview
    // stays on screen. While Loading is true any Failure is not shown, and once loading ends a
    // failure appears above the earlier preview.
    if (Leave.Loading)
    {
        __builder.AddMarkupContent(16, "<span class=\"pf-meta\" role=\"status\">Reading the roster again…</span>");
    }
    else
    {
        string? f2 = Leave.Failure;
        if (f2 != null)
        {
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "pf-bad");
            __builder.AddAttribute(19, "role", "alert");
            __builder.AddContent(20, f2);
            __builder.CloseElement();
        }
    }
    // An incomplete preview stops after the prompt, so no days, notes, callouts or shift rows are
    // drawn from it.
    if (b2.Incomplete)
    {
        __builder.OpenElement(21, "p");
        __builder.AddAttribute(22, "class", "pf-note");
        __builder.AddContent(23, "Choose the leave type and the dates to see the days this leave covers.");
        __builder.CloseElement();
        return;
    }
    // The preview's own days wording wins. Only when it is null or empty are the days worked out
    // from Start and End, and if DaysAsked gives null no days line appears at all.
    string? d1 = b2.DaysWords;
    if (d1 != null && d1.Length > 0)
    {
        __builder.OpenElement(24, "span");
        __builder.AddAttribute(25, "class", "pf-leave-ask");
        __builder.OpenElement(26, "b");
        __builder.AddContent(27, d1);
        __builder.CloseElement();
        __builder.OpenElement(28, "span");
        __builder.AddAttribute(29, "class", "pf-meta");
        __builder.AddContent(30, b2.DatesWords);
        __builder.CloseElement();
        __builder.CloseElement();
    }
    else
    {
        LeaveRequestRules.DaysAskedFor? k = LeaveRequestRules.DaysAsked(b2.Start, b2.End);
        if (k != null)
        {
            __builder.OpenElement(31, "span");
            __builder.AddAttribute(32, "class", "pf-leave-ask");
            __builder.OpenElement(33, "b");
            __builder.AddContent(34, k.Amount);
            __builder.CloseElement();
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "pf-meta");
            __builder.AddContent(37, k.Dates);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
    if (b2.Salaried)
    {
        __builder.AddMarkupContent(38, "<span class=\"pf-help\">Salaried: each weekday is an 8 hour leave day, 40 hours a week.</span>");
    }
    // HolidaysLine returns null when there is nothing to say, and then no line is added.
    string? h = PfLeaveRules.HolidaysLine(b2);
    if (h != null)
    {
        __builder.OpenElement(39, "span");
        __builder.AddAttribute(40, "class", "pf-help");
        __builder.AddContent(41, h);
        __builder.CloseElement();
    }
    // The list of parts appears only when the leave splits into two or more parts; a single part
    // gets no list.
    if (b2.Parts.Count > 1)
    {
        __builder.OpenElement(42, "ul");
        __builder.AddAttribute(43, "class", "pf-leave-list");
        __builder.AddAttribute(44, "aria-label", "How this leave is taken");
        foreach (LeavePreviewPartDto p1 in b2.Parts)
        {
            __builder.OpenElement(45, "li");
            __builder.AddAttribute(46, "class", "pf-leave-row");
            __builder.OpenElement(47, "span");
            __builder.AddAttribute(48, "class", "pf-leave-when");
            __builder.AddContent(49, PfLeaveRules.PartWhen(p1));
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n                        ");
            __builder.OpenElement(51, "span");
            __builder.AddAttribute(52, "class", "pf-leave-end");
            __builder.OpenElement(53, "b");
            __builder.AddContent(54, p1.TypeName);
            __builder.CloseElement();
            string? w = PfLeaveRules.PartNote(p1);
            if (w != null)
            {
                __builder.OpenElement(55, "span");
                __builder.AddAttribute(56, "class", "pf-meta");
                __builder.AddContent(57, w);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
    foreach (string x1 in b2.Notes)
    {
        __builder.OpenElement(58, "span");
        __builder.AddAttribute(59, "class", "pf-help");
        __builder.AddContent(60, x1);
        __builder.CloseElement();
    }
    // The problem callout does not end the fragment, so the shifts are still listed under it for
    // context.
    string? g1 = b2.Problem;
    if (g1 != null && g1.Length > 0)
    {
        __builder.OpenElement(61, "div");
        __builder.AddAttribute(62, "class", "pf-callout");
        __builder.AddAttribute(63, "data-tone", "bad");
        __builder.AddAttribute(64, "role", "alert");
        __builder.AddMarkupContent(65, "<b>This leave cannot go ahead as it stands</b>\r\n                ");
        __builder.OpenElement(66, "span");
        __builder.AddContent(67, g1);
        __builder.CloseElement();
        __builder.CloseElement();
    }
    string? a1 = b2.EndsOnNoShift;
    if (a1 != null && a1.Length > 0)
    {
        __builder.OpenElement(68, "div");
        __builder.AddAttribute(69, "class", "pf-callout");
        __builder.AddAttribute(70, "role", "note");
        __builder.OpenElement(71, "b");
        __builder.AddContent(72, "Check the end date");
        __builder.CloseElement();
        __builder.AddMarkupContent(73, "\r\n                ");
        __builder.OpenElement(74, "span");
        __builder.AddContent(75, a1);
        __builder.CloseElement();
        __builder.CloseElement();
    }
    // Empty text ends the fragment, so the summary, the choices, the shift rows and the no-cover
    // note are all skipped.
    string? s1 = b2.Empty;
    if (s1 != null && s1.Length > 0)
    {
        __builder.OpenElement(76, "p");
        __builder.AddAttribute(77, "class", "pf-note");
        __builder.AddContent(78, s1);
        __builder.CloseElement();
        return;
    }
    // Everything from here down to the no-cover note depends on Summary giving a value; when it
    // returns null only the lines above are shown.
    string? s2 = PfLeaveRules.Summary(b2);
    if (s2 != null)
    {
        // The per-shift question appears only when Choosing is set and CoveredInPart returns at
        // least one shift; otherwise split shifts show only as rows below.
        if (Choosing)
        {
            IReadOnlyList<LeavePreviewShiftDto>? v1 = PfLeaveRules.CoveredInPart(b2);
            if (v1 != null && v1.Count > 0)
            {
                // The worker's first name goes into the option notes for the split and whole
                // answers.
                string w1 = PfLeaveRules.FirstName(b2.WorkerName);
                __builder.OpenElement(79, "div");
                __builder.AddAttribute(80, "class", "pf-callout");
                __builder.AddAttribute(81, "role", "group");
                __builder.AddAttribute(82, "aria-label", PfLeaveRules.CoveredInPartTitle(v1.Count));
                __builder.OpenElement(83, "b");
                __builder.AddContent(84, PfLeaveRules.CoveredInPartTitle(v1.Count));
                __builder.CloseElement();
                __builder.AddMarkupContent(85, "\r\n                    ");
                __builder.OpenElement(86, "span");
                __builder.AddAttribute(87, "class", "pf-help");
                __builder.AddContent(88, "Choose for each shift before you approve.");
                __builder.CloseElement();
                foreach (LeavePreviewShiftDto u1 in v1)
                {
                    // The OnToggle lambda below captures this variable, so each choice control
                    // reports the key of its own shift.
                    LeavePreviewShiftDto shift = u1;
                    __builder.OpenElement(89, "span");
                    __builder.AddAttribute(90, "class", "pf-leave-when");
                    __builder.AddContent(91, PfLeaveRules.ShiftWhen(shift));
                    __builder.AddMarkupContent(92, " · ");
                    __builder.AddContent(93, PfLeaveRules.ShiftFacts(shift));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(94, "\r\n                        ");
                    __builder.OpenComponent<PfChoices>(95);
                    // The option keys "split" and "whole" are the values that Selected, Notes,
                    // DisabledKeys and the OnToggle mapping below all rely on, so they must stay
                    // in step.
                    __builder.AddComponentParameter(96, "Options", (object?)(new FormOptionDef[]
    {
                 new FormOptionDef("split", PfLeaveRules.SplitLabel(shift)),
                 new FormOptionDef("whole", "Take the whole shift"),
    }));
                    // The selection comes from shift.Split in the preview, not from state held
                    // here: true shows "split", false shows "whole".
                    __builder.AddComponentParameter(97, "Selected", (object?)(new[] { shift.Split ? "split" : "whole" }));
                    __builder.AddComponentParameter(98, "Single", (object?)(true));
                    __builder.AddComponentParameter(99, "Label", (object?)(PfLeaveRules.ShiftWhen(shift)));
                    __builder.AddComponentParameter(100, "Notes", (object?)(new Dictionary<string, string>
    {
                 ["split"] = PfLeaveRules.SplitNote(shift, w1),
                 ["whole"] = PfLeaveRules.WholeNote(shift, w1),
    }));
                    // A shift that is checked in has the "whole" option disabled, so only the
                    // split answer can be picked for it.
                    __builder.AddComponentParameter(101, "DisabledKeys", (object?)(shift.CheckedIn ? new[] { "whole" } : Array.Empty<string>()));
                    // Maps the picked key to the Whole flag: "whole" gives true and any other key
                    // gives false. For example, picking "whole" on a shift whose Key is K invokes
                    // OnChoose with (K, true).
                    __builder.AddComponentParameter(102, "OnToggle", (object?)(EventCallback.Factory.Create<string>(this,
                (string k) => OnChoose.InvokeAsync((shift.Key, k == "whole")))));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
        }
        __builder.OpenElement(103, "span");
        __builder.AddAttribute(104, "class", "pf-leave-sum");
        // Polite live region, so a screen reader announces a changed summary after a choice or a
        // re-read without interrupting.
        __builder.AddAttribute(105, "aria-live", "polite");
        __builder.AddContent(106, s2);
        __builder.CloseElement();
        __builder.AddMarkupContent(107, "\r\n            ");
        __builder.OpenElement(108, "ul");
        __builder.AddAttribute(109, "class", "pf-leave-list");
        __builder.AddAttribute(110, "aria-label", "Shifts this leave covers");
        foreach (LeavePreviewShiftDto s3 in b2.Shifts)
        {
            // Pieces splits each shift. A piece with Leave false becomes a kept-work row showing
            // its own start, end and duration; a piece with Leave true becomes a row showing the
            // whole shift's line, words and hours.
            IReadOnlyList<(DateTime Start, DateTime End, bool Leave)> o1 = PfLeaveRules.Pieces(s3);
            for (int q1 = 0; q1 < o1.Count; q1++)
            {
                (DateTime Start, DateTime End, bool Leave) r1 = o1[q1];
                if (!r1.Leave)
                {
                    __builder.OpenElement(111, "li");
                    __builder.AddAttribute(112, "class", "pf-leave-row");
                    __builder.OpenElement(113, "span");
                    __builder.AddAttribute(114, "class", "pf-leave-when");
                    __builder.AddContent(115, BlockRules.DayWords(r1.Start));
                    __builder.AddContent(116, " ");
                    __builder.AddContent(117, BlockRules.Span(r1.Start, r1.End));
                    RenderTreeBuilder __builder2 = __builder;
                    int __seq = 118;
                    // KeptIfSplit may add a note after " · " on the kept piece, and it depends on
                    // Choosing; when it returns null an empty string is added, so the frame
                    // sequence stays stable.
                    string? n1 = PfLeaveRules.KeptIfSplit(b2, s3, Choosing);
                    __builder2.AddContent(__seq, n1 != null ? " · " + n1 : "");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(119, "\r\n                                ");
                    __builder.OpenElement(120, "span");
                    __builder.AddAttribute(121, "class", "pf-leave-end");
                    __builder.OpenElement(122, "span");
                    __builder.AddAttribute(123, "class", "pf-pill");
                    __builder.AddAttribute(124, "data-tone", "ok");
                    // The chip wording on kept pieces comes from the preview as a whole, not from
                    // the shift, and its tone is fixed at ok.
                    __builder.AddContent(125, PfLeaveRules.KeptChip(b2));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(126, "\r\n                                    ");
                    __builder.OpenElement(127, "span");
                    __builder.AddAttribute(128, "class", "pf-meta");
                    // Hours come from the piece's own span: a piece from 09:00 to 13:30 gives
                    // TotalHours 4.5, which is passed to Hours for wording.
                    __builder.AddContent(129, PfLeaveRules.Hours((r1.End - r1.Start).TotalHours));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
            {
                    __builder.OpenElement(130, "li");
                    __builder.AddAttribute(131, "class", "pf-leave-row");
                    __builder.OpenElement(132, "span");
                    __builder.AddAttribute(133, "class", "pf-leave-when");
                    __builder.AddContent(134, PfLeaveRules.ShiftLine(s3));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(135, "\r\n                            ");
                    __builder.OpenElement(136, "span");
                    __builder.AddAttribute(137, "class", "pf-leave-end");
                    __builder.OpenElement(138, "span");
                    __builder.AddAttribute(139, "class", "pf-pill");
                    // The tone of the pill follows the shift's How value, and the pill text is the
                    // shift's own Words.
                    __builder.AddAttribute(140, "data-tone", PfLeaveRules.Tone(s3.How));
                    __builder.AddContent(141, s3.Words);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(142, "\r\n                                ");
                    __builder.OpenElement(143, "span");
                    __builder.AddAttribute(144, "class", "pf-meta");
                    __builder.AddContent(145, PfLeaveRules.Hours(s3.Hours));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
        }
        __builder.CloseElement();
        // The no-cover note appears only when the leave type opens no cover and the preview is not
        // a public holiday.
        if (!b2.OpensCover && !b2.PublicHoliday)
        {
            __builder.AddMarkupContent(146, "<span class=\"pf-help\">This type of leave opens no cover: each shift comes off the roster.</span>");
        }
    }
    };

    private RenderFragment BalanceView => __builder =>
    {
        // Waiting shows a placeholder only when there is no list of balances to show: Preview
        // null, Balances null or a count of 0 all match. With balances already loaded it falls
        // through and renders them.
        if (Leave.Waiting != null && Preview?.Balances?.Count is null or 0)
        {
            __builder.AddMarkupContent(147, "<p class=\"pf-note\">Shown once the leave type and the dates are chosen.</p>");
            return;
        }
    LeavePreviewDto? b3 = Preview;
    // With no preview and no failure, a reading status is shown. A failure gets its own line only
    // in bal mode, because in both mode ShiftsView has already put the failure alert in the same
    // div.
    if (b3 == null)
    {
        if (Leave.Failure == null)
        {
            __builder.AddMarkupContent(148, "<p class=\"pf-note\" role=\"status\">Reading the balance…</p>");
        }
        else if (Part == "bal")
        {
            __builder.AddMarkupContent(149, "<p class=\"pf-note\">The balance could not be read.</p>");
        }
        return;
    }
    // The balance after the leave is shown only for a complete preview that carries one. An
    // incomplete preview with a Balance goes on to the SaysNoBalance check instead.
    if (!b3.Incomplete && b3.Balance is { } balance)
    {
        __builder.OpenElement(150, "span");
        __builder.AddAttribute(151, "class", "pf-leave-bal");
        __builder.OpenElement(152, "span");
        __builder.AddAttribute(153, "class", "pf-meta");
        __builder.AddContent(154, balance.Name);
        __builder.CloseElement();
        __builder.AddMarkupContent(155, "\r\n                ");
        __builder.OpenElement(156, "span");
        __builder.AddAttribute(157, "class", "pf-value");
        __builder.AddContent(158, balance.Words);
        __builder.CloseElement();
        __builder.CloseElement();
        // The ledger list is drawn only when it has lines, so an empty ledger leaves only the name
        // and value.
        if (balance.Ledger.Count > 0)
        {
            __builder.OpenElement(159, "ul");
            __builder.AddAttribute(160, "class", "pf-leave-list");
            __builder.AddAttribute(161, "aria-label", "How the balance is worked out");
            foreach (LeaveLedgerLineDto l1 in balance.Ledger)
            {
                __builder.OpenElement(162, "li");
                __builder.AddAttribute(163, "class", "pf-leave-row");
                __builder.OpenElement(164, "span");
                __builder.AddAttribute(165, "class", "pf-leave-when");
                __builder.AddContent(166, l1.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(167, "\r\n                            ");
                __builder.OpenElement(168, "span");
                __builder.AddAttribute(169, "class", "pf-leave-end");
                __builder.OpenElement(170, "span");
                // Total lines are styled as values and every other kind as meta, so the final
                // figure stands out in the list.
                __builder.AddAttribute(171, "class", l1.Kind == LedgerKind.Total ? "pf-value" : "pf-meta");
                __builder.AddContent(172, PfLeaveRules.LedgerAmount(l1, balance.Type));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // Outside both mode this is the only place the shortfall callout appears, placed after the
        // ledger it explains.
        if (balance.Short && Part != Both)
        {
            __builder.AddContent(173, ShortCall(balance));
        }
    }
    else if (PfLeaveRules.SaysNoBalance(b3))
    {
        __builder.OpenElement(174, "p");
        __builder.AddAttribute(175, "class", "pf-note");
        __builder.AddContent(176, "This type of leave does not use a leave balance.");
        __builder.CloseElement();
    }
    // The worker's balances are listed whenever any exist, even for an incomplete preview or one
    // with no balance after the leave.
    if (b3.Balances.Count > 0)
    {
        // The heading and the list's aria-label share this text: "Your leave" for the worker's own
        // preview, otherwise the worker's name followed by "’s leave".
        string p2 = b3.Mine ? "Your leave" : b3.WorkerName + "’s leave";
        __builder.OpenElement(177, "span");
        __builder.AddAttribute(178, "class", "pf-leave-head");
        __builder.AddContent(179, p2);
        __builder.CloseElement();
        __builder.AddMarkupContent(180, "\r\n            ");
        __builder.OpenElement(181, "ul");
        __builder.AddAttribute(182, "class", "pf-leave-list");
        __builder.AddAttribute(183, "aria-label", p2);
        foreach (MyLeaveBalanceDto m1 in b3.Balances)
        {
            __builder.OpenElement(184, "li");
            __builder.AddAttribute(185, "class", "pf-leave-row");
            __builder.OpenElement(186, "span");
            __builder.AddAttribute(187, "class", "pf-leave-when");
            __builder.AddContent(188, m1.Name);
            RenderTreeBuilder __builder2 = __builder;
            int __seq = 189;
            // Pending wording is added after " · " only when it has text; null or "" adds an empty
            // string.
            string k1 = m1.PendingWords;
            __builder2.AddContent(__seq, k1 != null && k1.Length > 0 ? " · " + k1 : "");
            __builder.CloseElement();
            __builder.AddMarkupContent(190, "\r\n                        ");
            __builder.OpenElement(191, "span");
            __builder.AddAttribute(192, "class", "pf-leave-end");
            __builder.OpenElement(193, "span");
            __builder.AddAttribute(194, "class", "pf-value");
            __builder.AddContent(195, PfLeaveRules.LeftWords(m1));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
    };

    /// <summary>
    /// Builds the shortfall callout for either view. It uses the balance's own warning or a fixed
    /// default, adds the PaidTo line when it has text, and may add the advance ask.
    /// </summary>
    private RenderFragment ShortCall(LeaveBalanceAfterDto b) => __builder =>
    {
        __builder.OpenElement(196, "div");
        __builder.AddAttribute(197, "class", "pf-callout");
        __builder.AddAttribute(198, "role", "note");
        __builder.AddMarkupContent(199, "<b>Not enough leave</b>\r\n            ");
        __builder.OpenElement(200, "span");
        // The default text explains that the amount over the balance is paid as unpaid leave, so a
        // missing Warning still shows a full message.
        __builder.AddContent(201, b.Warning ?? "Not enough leave for this type: at the pay run, what is over the balance is paid as unpaid leave. This is a warning, not a refusal.");
        __builder.CloseElement();
        string? a1 = b.PaidTo;
        if (a1 != null && a1.Length > 0)
        {
            __builder.OpenElement(202, "span");
            __builder.AddContent(203, a1);
            __builder.CloseElement();
        }
    LeavePreviewDto? p1 = Preview;
    // The advance ask is offered only for a ShiftWorkAnnual balance with a loaded preview, and
    // only when advance wording exists or an advance can be asked for.
    if (p1 != null && b.Type == Raldalio.Core.Payroll.LeaveBalanceType.ShiftWorkAnnual)
    {
        if (p1.AdvanceWords != null || p1.CanAskAdvance)
        {
            __builder.OpenComponent<FormLeaveAdvanceAsk>(204);
            __builder.AddComponentParameter(205, "Preview", (object?)(p1));
            // OnOpen is passed through unchanged, with this component as the receiver, so the
            // parent's handler runs when the ask is opened.
            __builder.AddComponentParameter(206, "OnOpen", (object?)(EventCallback.Factory.Create<int>(this, OnOpen)));
            __builder.AddComponentParameter(207, "Phone", (object?)(true));
            __builder.CloseComponent();
        }
    }
        // Closes the callout div, so the advance ask sits inside the callout rather than after it.
        __builder.CloseElement();
    };
}
