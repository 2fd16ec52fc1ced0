/*
 * Renders one agency invoice's check against the roster straight into a Blazor render tree, with
 * no markup file. All data sits in the State parameter: rendering only reads it, and every button
 * mutates it through Act, which then awaits Changed so the parent can react. BuildRenderTree picks
 * exactly one body: a loading notice, BuildLines when the invoice lines were read, or BuildManual
 * otherwise. Both bodies can add the note editor through NoteField, and BuildLines draws each line
 * and extra with the Row fragment. Each builder call keeps its own fixed sequence number in a
 * separate range per method, which Blazor's diff uses to match elements between renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Against the roster: an agency invoice on a claim checked against the roster. It shows the
/// summary, the invoice's lines and the rostered shifts missing from it with their remedies (change
/// the shift, add it as a shift, leave it for the next invoice, or accept the differences with a
/// note), and asks a manual question when the invoice's lines could not be read. Every change goes
/// to State and raises Changed.
/// </summary>
public class AgencyRosterSection : ComponentBase
{
    /// <summary>
    /// These are the values DsSegment reports back; in BuildManual, MatchesKey maps to Matches and
    /// any other value to Differs.
    /// </summary>
    const string MatchesKey = "matches";
    const string DiffersKey = "differs";

    /// <summary>
    /// Static and shared by every instance because the two options never change; BuildManual passes
    /// them to DsSegment.
    /// </summary>
    static readonly IReadOnlyList<DsSegment.Option> MatchOptions = new[]
    {
        new DsSegment.Option(MatchesKey, "Matches the roster"),
        new DsSegment.Option(DiffersKey, "Does not match"),
    };

    /// <summary>One random id per section, so two claims on a page never share a field id.</summary>
    readonly string _id = Guid.NewGuid().ToString("N")[..8];

    /// <summary>Whether the heading is shown.</summary>
    [Parameter] public bool Heading { get; set; } = true;

    /// <summary>
    /// Every render reads State without a null check, so the parent must supply it before the first
    /// render.
    /// </summary>
    [Parameter, EditorRequired] public AgencyRosterCheckState State { get; set; } = null!;
    /// <summary>
    /// When set, no button, note editor or manual question is rendered; the existing note and
    /// SummaryText appear as plain text instead.
    /// </summary>
    [Parameter] public bool ReadOnly { get; set; }
    /// <summary>
    /// Checked before HasLines, so while loading, neither the lines nor the manual question shows.
    /// </summary>
    [Parameter] public bool Loading { get; set; }
    /// <summary>
    /// Awaited by Act after each button or segment change; typing in the note does not raise it
    /// (see NoteField).
    /// </summary>
    [Parameter] public EventCallback Changed { get; set; }

    /// <summary>The manual answer as a segment value - the two buttons of the manual question.</summary>
    string? MatchValue => State.Manual switch
    {
        AgencyManualAnswer.Matches => MatchesKey,
        AgencyManualAnswer.Differs => DiffersKey,
        _ => null
    };

    /// <summary>Which shifts were left out because another claim already holds them.</summary>
    private string HeldElsewhereLine =>
        State.HeldElsewhere.Count == 1
            ? $"Left out: {AgencyInvoiceRules.Day(State.HeldElsewhere[0].Start)}, {AgencyInvoiceRules.Times(State.HeldElsewhere[0].Start, State.HeldElsewhere[0].End)} "
              + $"is already on another claim ({State.HeldElsewhere[0].InvoicedBy})."
            : $"Left out: {State.HeldElsewhere.Count} shifts in the period are already on other claims.";

    /// <summary>
    /// The mutation runs synchronously before Changed is invoked, so the parent always sees State
    /// already updated; if act throws, Changed is not raised.
    /// </summary>
    Task Act(Action act)
    {
        act();
        return Changed.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The section wraps all three bodies and is closed at the end, so every branch stays
        // inside it.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "am");
        builder.AddAttribute(2, "aria-label", "Against the roster");
        if (Heading)
        {
            builder.AddMarkupContent(3, "<div class=\"dgroup\"><span>Against the roster</span></div>");
        }
        builder.OpenElement(4, "p");
        builder.AddAttribute(5, "class", "am-sub");
        builder.AddContent(6, State.Sub);
        builder.CloseElement();

        // Exactly one of the three bodies renders: loading wins, then read lines, then the manual
        // question.
        if (Loading)
        {
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "dnote");
            builder.AddAttribute(9, "role", "status");
            builder.AddContent(10, $"Reading {State.AgencyName}'s shifts…");
            builder.CloseElement();
        }
        else if (State.HasLines)
        {
            BuildLines(builder);
        }
        else
        {
            BuildManual(builder);
        }

        builder.CloseElement();
    }

    /// <summary>The invoice's lines read: the summary, the lines, the rostered extras and the note.</summary>
    void BuildLines(RenderTreeBuilder builder)
    {
        // The summary is a polite live region, so screen readers announce the new lead and counts
        // after each action re-renders it.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "am-sum");
        builder.AddAttribute(22, "data-tone", State.Tone);
        builder.AddAttribute(23, "role", "status");
        builder.AddAttribute(24, "aria-live", "polite");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "am-lead");
        builder.AddContent(27, State.Lead);
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n");
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "am-big");
        builder.AddContent(31, State.Big);
        builder.CloseElement();
        // Counts are joined with a middle dot, so two entries "a" and "b" show as "a · b"; with
        // none, the span is omitted.
        if (State.Counts.Count > 0)
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "am-counts");
            builder.AddContent(34, string.Join(" · ", State.Counts));
            builder.CloseElement();
        }
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "am-hours");
        builder.AddContent(37, State.HoursLine);
        builder.CloseElement();
        builder.CloseElement();

        // Each line the reading left out becomes its own paragraph; the info glyph is hidden from
        // screen readers so only the text is read.
        foreach (var leftOut in State.Reading.LeftOut)
        {
            builder.OpenElement(38, "p");
            builder.AddAttribute(39, "class", "am-left");
            builder.AddMarkupContent(40, "<span aria-hidden=\"true\">ⓘ</span> ");
            builder.AddContent(41, leftOut);
            builder.CloseElement();
        }
        // HeldElsewhereLine names the day, times and holding claim when exactly one shift is held
        // elsewhere, and gives only the count for two or more.
        if (State.HeldElsewhere.Count > 0)
        {
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "am-left");
            builder.AddMarkupContent(44, "<span aria-hidden=\"true\">ⓘ</span> ");
            builder.AddContent(45, HeldElsewhereLine);
            builder.CloseElement();
        }

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "am-head");
        builder.OpenElement(48, "span");
        builder.AddContent(49, $"On the invoice ({State.Lines.Count})");
        builder.CloseElement();
        // Bulk is a label and action pair; Item1 is the link text and Item2 runs through Act like
        // every other change.
        if (!ReadOnly && State.Bulk is { } bulk)
        {
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "am-link");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(bulk.Item2)));
            builder.AddContent(54, bulk.Item1);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(55, "ul");
        builder.AddAttribute(56, "class", "am-rows");
        // Each row is a separate fragment added under one sequence number; rows carry no key, so
        // they are matched between renders by position.
        foreach (var line in State.Lines)
        {
            builder.AddContent(57, Row(line));
        }
        builder.CloseElement();

        // The roster-only extras list and its heading appear only when there is at least one
        // extra.
        if (State.Extras.Count > 0)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "am-head");
            builder.OpenElement(60, "span");
            builder.AddContent(61, $"Rostered, not on this invoice ({State.Extras.Count})");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(62, "ul");
            builder.AddAttribute(63, "class", "am-rows");
            foreach (var extra in State.Extras)
            {
                builder.AddContent(64, Row(extra));
            }
            builder.CloseElement();
        }

        // The note editor stays while differences are open or any line was accepted, so the note
        // behind an acceptance remains editable; otherwise, and always when read-only, a non-empty
        // note shows as text.
        if (!ReadOnly && (State.OpenDifferences > 0 || State.Lines.Any(r => r.Resolution == AgencyLineResolution.Accepted)))
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "am-note");
            NoteField(builder, "The invoice's note", "Why the differences are accepted, for the reviewer");
            if (State.OpenDifferences > 0)
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "am-acts");
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "type", "button");
                builder.AddAttribute(71, "class", "am-btn");
                // A non-null AcceptRefusal both disables the button and becomes its tooltip; when
                // it is null, Blazor omits both attributes.
                builder.AddAttribute(72, "disabled", State.AcceptRefusal != null);
                builder.AddAttribute(73, "title", State.AcceptRefusal);
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(() => State.AcceptRest())));
                // With one open difference the label reads "Accept the difference with this note";
                // with 3 it reads "Accept the other 3 with this note".
                builder.AddContent(75, State.OpenDifferences == 1
                    ? "Accept the difference with this note"
                    : $"Accept the other {State.OpenDifferences} with this note");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (State.Note is { Length: > 0 } note)
        {
            builder.OpenElement(76, "p");
            builder.AddAttribute(77, "class", "am-why");
            builder.AddContent(78, $"Note: {note}");
            builder.CloseElement();
        }

        // The warning foot line is shown whenever State supplies one, whether or not the view is
        // read-only.
        if (State.FootLine is { } foot)
        {
            builder.OpenElement(79, "p");
            builder.AddAttribute(80, "class", "dnote");
            builder.AddAttribute(81, "data-tone", "warn");
            builder.AddContent(82, foot);
            builder.CloseElement();
        }
    }

    /// <summary>The invoice's lines could not be read: the roster to read and the manual question.</summary>
    void BuildManual(RenderTreeBuilder builder)
    {
        // The manual path lists the roster shifts so the user can compare them with the invoice by
        // eye before answering.
        builder.OpenElement(100, "p");
        builder.AddAttribute(101, "class", "dnote");
        builder.AddContent(102, $"Could not read the lines of this invoice. Check it against {State.AgencyName}'s shifts for {State.ClientName} in the period, and tick one.");
        builder.CloseElement();

        if (State.ManualShifts.Count == 0)
        {
            builder.OpenElement(103, "p");
            builder.AddAttribute(104, "class", "am-left");
            builder.AddContent(105, $"Nothing is on the roster for {State.AgencyName} and {State.ClientName} in the period.");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(106, "ul");
            builder.AddAttribute(107, "class", "am-rows");
            foreach (var shift in State.ManualShifts)
            {
                // Hours come from End minus Start rounded to two places, so a 09:00 to 17:30 shift
                // gives 8.5 before AgencyInvoiceRules.Hours formats it.
                var hours = AgencyInvoiceRules.Hours((decimal)Math.Round((shift.End - shift.Start).TotalHours, 2));
                // A shift without a ShiftId is labelled as coming from the series instead of by
                // its id.
                var source = shift.ShiftId is { } shiftId ? $"shift {shiftId}" : "from the series";

                builder.OpenElement(108, "li");
                builder.AddAttribute(109, "class", "am-row am-row-flat");
                builder.OpenElement(110, "span");
                builder.AddAttribute(111, "class", "am-day");
                builder.AddContent(112, AgencyInvoiceRules.Day(shift.Start));
                builder.CloseElement();
                builder.AddMarkupContent(113, "\n");
                builder.OpenElement(114, "span");
                builder.AddAttribute(115, "class", "am-v");
                builder.AddContent(116, AgencyInvoiceRules.Times(shift.Start, shift.End));
                builder.CloseElement();
                builder.AddMarkupContent(117, "\n");
                builder.OpenElement(118, "span");
                builder.AddAttribute(119, "class", "am-k");
                builder.AddContent(120, $"{hours} · {source}");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Read-only shows the stored answer as SummaryText in place of the question and note.
        if (ReadOnly)
        {
            builder.OpenElement(121, "p");
            builder.AddAttribute(122, "class", "am-why");
            builder.AddContent(123, State.SummaryText);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<DsSegment>(124);
            builder.AddComponentParameter(125, "Options", MatchOptions);
            builder.AddComponentParameter(126, "Value", MatchValue);
            builder.AddComponentParameter(127, "AriaLabel", "Does the invoice match the roster?");
            // Any value other than MatchesKey, null included, sets the answer to Differs.
            builder.AddComponentParameter(128, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                Act(() => State.Manual = v == MatchesKey ? AgencyManualAnswer.Matches : AgencyManualAnswer.Differs)));
            builder.CloseComponent();
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "am-note");
            NoteField(builder, "Note", "What does not match, for the reviewer");
            builder.CloseElement();
        }
    }

    /// <summary>The note's label, its text box bound to State.Note, and its grammar check.</summary>
    void NoteField(RenderTreeBuilder builder, string label, string placeholder)
    {
        // NoteField runs at most once per render because BuildLines and BuildManual exclude each
        // other, so the per-instance _id keeps the label's for and the textarea's id paired and
        // unique on the page.
        builder.OpenElement(140, "label");
        builder.AddAttribute(141, "class", "am-note-l");
        builder.AddAttribute(142, "for", "am-note-" + _id);
        builder.AddContent(143, label);
        builder.CloseElement();
        builder.AddMarkupContent(144, "\n");
        builder.OpenElement(145, "textarea");
        builder.AddAttribute(146, "id", "am-note-" + _id);
        builder.AddAttribute(147, "class", "am-note-in");
        builder.AddAttribute(148, "rows", "2");
        // The 1000-character limit is set only as a browser attribute here.
        builder.AddAttribute(149, "maxlength", "1000");
        builder.AddAttribute(150, "placeholder", placeholder);
        builder.AddAttribute(151, "value", BindConverter.FormatValue(State.Note));
        // Each keystroke writes State.Note directly rather than through Act, so Changed is not
        // raised while typing; the binder's receiver re-renders this component, and DsGrammar sees
        // the new text.
        builder.AddAttribute(152, "oninput", EventCallback.Factory.CreateBinder(this, value => State.Note = value, State.Note));
        // Marks value as updated by the browser, so Blazor's diff does not overwrite what the user
        // is typing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(153, "\n");
        // The grammar check receives the same note text and label as the field above it.
        builder.OpenComponent<DsGrammar>(154);
        builder.AddComponentParameter(155, "Value", State.Note);
        builder.AddComponentParameter(156, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>One reader and one row: the day and its pill, the invoice's and the roster's times,
    /// why an unresolved row differs (AgencyInvoiceRules.Why), and what can be done with it.</summary>
    private RenderFragment Row(AgencyRosterRow row) => builder =>
    {
        // The row's Tone drives both the row's data-state and the pill's tone, keeping them in
        // step.
        builder.OpenElement(200, "li");
        builder.AddAttribute(201, "class", "am-row");
        builder.AddAttribute(202, "data-state", row.Tone);
        builder.OpenElement(203, "div");
        builder.AddAttribute(204, "class", "am-top");
        builder.OpenElement(205, "span");
        builder.AddAttribute(206, "class", "am-day");
        builder.AddContent(207, row.Day);
        builder.CloseElement();
        builder.AddMarkupContent(208, "\n");
        builder.OpenElement(209, "span");
        builder.AddAttribute(210, "class", "am-pill");
        builder.AddAttribute(211, "data-tone", row.Tone);
        builder.AddContent(212, row.Pill);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(213, "div");
        builder.AddAttribute(214, "class", "am-cols");
        // Only invoice lines get the Invoice column; roster-only extras show just the Roster
        // column.
        if (row.IsLine)
        {
            builder.OpenElement(215, "div");
            builder.AddAttribute(216, "class", "am-col");
            builder.AddMarkupContent(217, "<span class=\"am-k\">Invoice</span>\n");
            builder.OpenElement(218, "span");
            builder.AddAttribute(219, "class", "am-v");
            builder.AddContent(220, row.InvoiceTimes);
            builder.CloseElement();
            builder.OpenElement(221, "span");
            builder.AddAttribute(222, "class", "am-k");
            builder.AddContent(223, row.InvoiceMeta);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(224, "div");
        builder.AddAttribute(225, "class", "am-col");
        builder.AddMarkupContent(226, "<span class=\"am-k\">Roster</span>\n");
        builder.OpenElement(227, "span");
        builder.AddAttribute(228, "class", "am-v");
        builder.AddContent(229, row.RosterTimes);
        builder.CloseElement();
        // Roster details are optional; without them only the roster times show.
        if (row.RosterMeta is { } roster)
        {
            builder.OpenElement(230, "span");
            builder.AddAttribute(231, "class", "am-k");
            builder.AddContent(232, roster);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The reason is shown only while the row is unresolved and Why returns text; a null from
        // Why adds nothing.
        if (row.Resolution == AgencyLineResolution.None
            && AgencyInvoiceRules.Why(row.Match, State.AgencyName, State.ClientName) is { } why)
        {
            builder.OpenElement(233, "p");
            builder.AddAttribute(234, "class", "am-why");
            builder.AddContent(235, why);
            builder.CloseElement();
        }

        // A row with a Result has had something done to it: the result and its Undo replace every
        // other choice.
        if (row.Result is { } result)
        {
            builder.OpenElement(236, "p");
            builder.AddAttribute(237, "class", "am-result");
            builder.OpenElement(238, "span");
            builder.AddContent(239, result);
            builder.CloseElement();
            if (!ReadOnly)
            {
                builder.OpenElement(240, "button");
                builder.AddAttribute(241, "type", "button");
                builder.AddAttribute(242, "class", "am-link");
                builder.AddAttribute(243, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(() => State.Undo(row))));
                builder.AddContent(244, "Undo");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (!ReadOnly && row.Open)
        {
            // Open rows without their own verdict: shifts that have ended get the choices;
            // shifts that have not get the one sentence about the next invoice.
            if (row.NotEnded)
            {
                builder.AddMarkupContent(245, "<p class=\"am-why\">It has not ended yet, so nothing is changed. It is checked again on the next invoice.</p>");
            }
            else if (row.CanChange || row.CanAdd)
            {
                builder.OpenElement(246, "div");
                builder.AddAttribute(247, "class", "am-acts");
                // When both are allowed, Change and Add appear side by side and each acts on this
                // same captured row.
                if (row.CanChange)
                {
                    builder.OpenElement(248, "button");
                    builder.AddAttribute(249, "type", "button");
                    builder.AddAttribute(250, "class", "am-btn");
                    builder.AddAttribute(251, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(() => State.Change(row))));
                    builder.AddContent(252, "Change the shift to the invoice");
                    builder.CloseElement();
                }
                if (row.CanAdd)
                {
                    builder.OpenElement(253, "button");
                    builder.AddAttribute(254, "type", "button");
                    builder.AddAttribute(255, "class", "am-btn");
                    builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(() => State.Add(row))));
                    builder.AddContent(257, "Add it as a shift");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        else if (!ReadOnly && !row.IsLine && row.Resolution == AgencyLineResolution.None)
        {
            // An open roster-only row with nothing else to be done with it can be left for the next invoice.
            builder.OpenElement(258, "div");
            builder.AddAttribute(259, "class", "am-acts");
            builder.OpenElement(260, "button");
            builder.AddAttribute(261, "type", "button");
            builder.AddAttribute(262, "class", "am-btn");
            builder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(() => State.LeaveForNext(row))));
            builder.AddContent(264, "Leave it for the next invoice");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the li opened at the top of the row, after whichever action block applied.
        builder.CloseElement();
    };
}
