/*
 * Renders one goal's path as a card. The card has a header with counts and a button that moves the
 * session to the path page. Below it, each step from PlanPath.Steps is numbered from 1 and drawn
 * as a single milestone, a group of milestones or a ladder of rungs. Pressing a tickable row
 * either posts a toggled tick through the API or, when PlanStepTickRules.NeedsNote asks for one,
 * opens a note box under that row whose save button posts the tick with the note. The fields
 * _open, _note, _busy and _failure describe that single note box and the last failure, so only one
 * row can be open or show an error at a time. A successful send copies the result into the
 * milestone or marker DTO and calls Session.Notify.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Raldalio.Client;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// Summary of a goal's path: its steps in order, and the ticks on its
/// milestones and rungs.
///
/// A step can hold several milestones that are all done before the next step
/// starts. They are drawn in that order, the milestones of a group with a rule
/// of their own.
/// </summary>
public class DomainPathSummary : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies the view-only flag, navigation, the assessment id used for every tick call, and
    /// Notify after a successful tick.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;
    /// <summary>
    /// The goal being drawn; its milestone and marker DTOs are changed in place when a tick
    /// returns, and the next render reads those new values.
    /// </summary>
    [Parameter, EditorRequired] public PlanAssessmentObjectiveDto Objective { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    // One note box at a time, on a milestone OR a rung. It is the same note,
    // and there is no reason to have two of them open.
    private object? _open;
    /// <summary>
    /// Text of the open note box; it is reset to empty whenever a box opens, is cancelled or a send
    /// succeeds.
    /// </summary>
    private string _note = string.Empty;
    /// <summary>
    /// Set for the length of one send; PressAsync and SendAsync return at once while it is set, and
    /// the save button is disabled, so a double press posts one tick.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Asks OnAfterRenderAsync for one focus attempt after the render that first shows the
    /// textarea.
    /// </summary>
    private bool _focusNote;
    private ElementReference _noteBox;
    /// <summary>
    /// The last failed send and the DTO it belongs to, matched by reference; shown inside that
    /// row's note box when it is open, otherwise as a bare alert under the row.
    /// </summary>
    private (object Row, string Message)? _failure;
    /// <summary>
    /// Handle returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// The callback returns a label only while a note box is open and its trimmed text is
    /// non-empty, and null otherwise; without a cascaded lifetime the default value of Closed's
    /// type is passed.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => _open is not null && _note.Trim().Length > 0 ? "Assessment (step note)" : null,
            Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// When false, every row gets an empty press handler, because tickable is computed from this.
    /// </summary>
    private bool CanTick => !Session.IsViewOnly;

    /// <summary>
    /// Copies the current place and changes only the page, the item key (set to this goal) and the
    /// sub key (cleared).
    /// </summary>
    private void OpenPath() => Session.GoTo(Session.Place with
    {
        Page = DomainPage.Path, ItemKey = Objective.Key, SubKey = null
    });

    // -----------------------------------------------------------------------
    // The path, in its order
    // -----------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "c");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ch");
        builder.AddMarkupContent(4, "<h3>The path</h3>");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "cnt");
        builder.AddContent(7, CountLine(Objective));
        builder.CloseElement();
        builder.AddMarkupContent(8, "<span class=\"grow\"></span>");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "class", "asmt-lk");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPath));
        builder.OpenComponent<DomainGlyph>(13);
        builder.AddComponentParameter(14, "Kind", "pencil");
        builder.AddComponentParameter(15, "Size", "13px");
        builder.CloseComponent();
        builder.AddContent(16, Session.IsViewOnly ? "Open the path" : "Edit the path");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "cb");
        // Counts every step of any kind, so labels run Step 1, Step 2 and so on across milestones,
        // groups and ladders; if Steps yields nothing it stays 0, which selects the empty message
        // below.
        int number = 0;
        foreach (var step in PlanPath.Steps(Objective))
        {
            number++;
            switch (step.Kind)
            {
                case PlanPath.StepKind.Milestone:
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "lbl");
                    builder.AddContent(21, $"Step {number} · Milestone");
                    builder.CloseElement();
                    builder.AddContent(22, MilestoneRow(step.Milestone, step.IsDraft));
                    break;

                case PlanPath.StepKind.Group:
                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "lbl");
                    builder.AddContent(25, $"Step {number} · In any order");
                    builder.CloseElement();
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "dmgrp");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "dmgrph");
                    builder.OpenElement(30, "b");
                    // A blank or whitespace group title falls back to a fixed label.
                    builder.AddContent(31, string.IsNullOrWhiteSpace(step.Group.GroupTitle) ? "Milestone group" : step.Group.GroupTitle);
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "<i>all before the next step</i>");
                    builder.CloseElement();
                    // Milestones in a group are drawn by SortOrder, and each uses the step's
                    // IsDraft flag.
                    foreach (var m in step.Group.Milestones.OrderBy(m => m.SortOrder))
                    {
                        builder.AddContent(33, MilestoneRow(m, step.IsDraft));
                    }
                    builder.CloseElement();
                    break;

                // Any kind other than Milestone or Group is drawn as a ladder.
                default:
                    var ladder = step.Ladder;
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "lbl");
                    builder.AddContent(36, $"Step {number} · Ladder");
                    builder.CloseElement();
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "dmgrp");
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "dmgrph");
                    builder.OpenElement(41, "b");
                    builder.AddContent(42, string.IsNullOrWhiteSpace(ladder.GroupTitle) ? "Untitled ladder" : ladder.GroupTitle);
                    builder.CloseElement();
                    builder.OpenElement(43, "i");
                    builder.AddContent(44, TargetLine(ladder.ConsistencyTarget));
                    builder.CloseElement();
                    builder.CloseElement();
                    // Rung numbers restart at 1 in each ladder and follow SortOrder; for example,
                    // markers with SortOrder 5, 2 and 9 become rungs 2, 1 and 3.
                    int rung = 0;
                    foreach (var k in ladder.Markers.OrderBy(k => k.SortOrder))
                    {
                        rung++;
                        builder.AddContent(45, RungRow(k, rung));
                    }
                    builder.CloseElement();
                    break;
            }
        }
        if (number == 0)
        {
            builder.AddMarkupContent(46, "<span class=\"emp\">No steps on this goal yet. Add them on the path.</span>");
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The row is drawn as a DomainRung followed by Under, which adds the note box and the tick
    /// log.
    /// </summary>
    private RenderFragment MilestoneRow(PlanAssessmentMilestoneDto m, bool draft) => builder =>
    {
        // A milestone can be pressed only if the session is not view-only, the step is not a
        // draft, a live milestone id exists and the description is not blank.
        bool tickable = CanTick && !draft && m.LiveMilestoneId is not null
                        && !string.IsNullOrWhiteSpace(m.Description);
        // Null when no note is needed, so the rung shows no open or closed state; otherwise true
        // only for the DTO currently held in _open, compared by reference.
        bool? open = tickable && PlanStepTickRules.NeedsNote(m.IsCompleted, PlanStepTickRules.JournalsBehind(m))
            ? _open == m
            : null;
        builder.OpenComponent<DomainRung>(0);
        builder.AddComponentParameter(1, "Filled", m.IsCompleted);
        builder.AddComponentParameter(2, "Text", m.Description);
        builder.AddComponentParameter(3, "Note", MilestoneNote(m));
        builder.AddComponentParameter(4, "IsTick", true);
        builder.AddComponentParameter(5, "IsNew", draft);
        // True when the milestone is done and the first entry in Ticks is a tick with no journals;
        // an empty list gives false.
        builder.AddComponentParameter(6, "NoJournal",
            m.IsCompleted && m.Ticks is [{ Ticked: true, JournalCount: 0 }, ..]);
        // When the row is not tickable, an empty EventCallback is passed, so pressing it does
        // nothing.
        builder.AddComponentParameter(7, "OnMark", EventCallback.Factory.Create(this,
            tickable ? EventCallback.Factory.Create(this, () => PressAsync(m)) : default(EventCallback)));
        builder.AddComponentParameter(8, "MarkTitle",
            DomainTicks.MarkTitle("milestone", m.IsCompleted, PlanStepTickRules.JournalsBehind(m)));
        builder.AddComponentParameter(9, "MarkOpen", open);
        builder.CloseComponent();
        builder.AddContent(10, Under(m, "milestone", m.IsCompleted, m.Ticks));
    };

    private RenderFragment RungRow(PlanAssessmentMarkerDto k, int number) => builder =>
    {
        // Filled comes from Reached rather than from a stored flag, because marker DTOs carry no
        // completion field of their own here.
        bool filled = PlanStepTickRules.Reached(k);
        // The same rules as for milestones, except that there is no draft check; number is the
        // rung's position within its ladder.
        bool tickable = CanTick && k.LiveMarkerId is not null
                        && !string.IsNullOrWhiteSpace(k.Description);
        bool? open = tickable && PlanStepTickRules.NeedsNote(filled, PlanStepTickRules.JournalsBehind(k))
            ? _open == k
            : null;
        builder.OpenComponent<DomainRung>(0);
        builder.AddComponentParameter(1, "Filled", filled);
        builder.AddComponentParameter(2, "Text", k.Description);
        builder.AddComponentParameter(3, "Number", number);
        builder.AddComponentParameter(4, "Note", RungNote(k));
        builder.AddComponentParameter(5, "NoJournal",
            filled && k.Ticks is [{ Ticked: true, JournalCount: 0 }, ..]);
        builder.AddComponentParameter(6, "OnMark", EventCallback.Factory.Create(this,
            tickable ? EventCallback.Factory.Create(this, () => PressAsync(k)) : default(EventCallback)));
        builder.AddComponentParameter(7, "MarkTitle",
            DomainTicks.MarkTitle("rung", filled, PlanStepTickRules.JournalsBehind(k)));
        builder.AddComponentParameter(8, "MarkOpen", open);
        builder.CloseComponent();
        builder.AddContent(9, Under(k, "rung", filled, k.Ticks));
    };

    /// <summary>
    /// row is the DTO itself, and both _open and _failure are compared to it by reference, so the
    /// box appears under only one row.
    /// </summary>
    private RenderFragment Under(object row, string noun, bool ticked, List<PlanStepTickDto> ticks) => builder =>
    {
        if (_open == row)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tkf");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-label", DomainTicks.Head(noun, ticked));
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "lbl");
            builder.AddContent(6, DomainTicks.Head(noun, ticked));
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "mut");
            builder.AddContent(9, DomainTicks.Hint(noun, ticked));
            builder.CloseElement();
            builder.OpenElement(10, "textarea");
            builder.AddAttribute(11, "aria-label", "Note for the audit trail");
            builder.AddAttribute(12, "placeholder", DomainTicks.Placeholder(ticked));
            builder.AddAttribute(13, "maxlength", 1000);
            // Value and oninput together form a two-way binding to _note; SetUpdatesAttributeName
            // tells the renderer that the browser changes value itself, so typed text is not
            // overwritten between renders.
            builder.AddAttribute(14, "value", BindConverter.FormatValue(_note));
            builder.AddAttribute(15, "oninput", EventCallback.Factory.CreateBinder(this, value => _note = value, _note));
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(16, reference => _noteBox = reference);
            builder.CloseElement();
            builder.OpenComponent<DsGrammar>(17);
            builder.AddComponentParameter(18, "Value", _note);
            builder.AddComponentParameter(19, "Label", "Note for the audit trail");
            builder.CloseComponent();
            if (_failure is { } f && f.Row == row)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "asmt-fail");
                builder.AddAttribute(22, "role", "alert");
                builder.AddContent(23, f.Message);
                builder.CloseElement();
            }
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "dfb");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "cta");
            // Stays disabled until the note has a non-whitespace character, and during a send.
            builder.AddAttribute(29, "disabled", string.IsNullOrWhiteSpace(_note) || _busy);
            // The lambda reads _note when the button is clicked, so the text current at that
            // moment is sent.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendAsync(row, _note)));
            builder.OpenComponent<AsmtGlyph>(31);
            builder.AddComponentParameter(32, "Kind", "tick");
            builder.AddComponentParameter(33, "Size", "12px");
            builder.AddComponentParameter(34, "Stroke", 2.4);
            builder.CloseComponent();
            builder.AddContent(35, DomainTicks.SaveLabel(ticked));
            builder.CloseElement();
            builder.AddMarkupContent(36, "<span class=\"asmt-flex\"></span>");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "asmt-lk");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(41, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_failure is { } f2 && f2.Row == row)
        {
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "asmt-fail");
            builder.AddAttribute(44, "role", "alert");
            builder.AddContent(45, f2.Message);
            builder.CloseElement();
        }
        // The tick log is listed in the order of the Ticks list, with a No journal tag and the
        // note where they apply.
        if (ticks.Count > 0)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "tkl");
            builder.AddAttribute(48, "role", "list");
            builder.AddAttribute(49, "aria-label", "Ticks on this " + noun);
            foreach (var t in ticks)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "tkle");
                builder.AddAttribute(52, "role", "listitem");
                builder.OpenElement(53, "b");
                builder.AddContent(54, DomainTicks.LogHead(t));
                builder.CloseElement();
                if (DomainTicks.NoJournal(t))
                {
                    builder.AddMarkupContent(55, "<span class=\"tknj\">No journal</span>");
                }
                if (!string.IsNullOrWhiteSpace(t.Note))
                {
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "tkn");
                    builder.AddContent(58, t.Note);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    };

    // One tick. The press either posts the tick straight away or, where the
    // rules ask for a note, opens the note box (or closes it if it is open).
    private async Task PressAsync(object row)
    {
        // Clearing the previous failure first means a new press hides an old error, even on
        // another row.
        if (_busy) { return; }
        _failure = null;
        var (ticked, behind) = State(row);
        // When no note is needed, the tick is sent at once with a null note and no box opens.
        if (!PlanStepTickRules.NeedsNote(ticked, behind))
        {
            await SendAsync(row, null);
            return;
        }
        // Pressing the open row again closes its box; pressing another row moves the box there and
        // discards the text typed for the previous row.
        if (_open == row) { Cancel(); return; }
        _open = row;
        _note = string.Empty;
        _focusNote = true;
    }

    private void Cancel()
    {
        _open = null;
        _note = string.Empty;
        _failure = null;
    }

    /// <summary>
    /// Gives the current ticked state and the journals-behind count for either DTO kind; any other
    /// object yields (false, 0).
    /// </summary>
    private static (bool Ticked, int Behind) State(object row) => row switch
    {
        PlanAssessmentMilestoneDto m => (m.IsCompleted, PlanStepTickRules.JournalsBehind(m)),
        PlanAssessmentMarkerDto k => (PlanStepTickRules.Reached(k), PlanStepTickRules.JournalsBehind(k)),
        _ => (false, 0)
    };

    /// <summary>
    /// Each send toggles the row: Tick is the opposite of its current state, so a done milestone is
    /// sent with Tick false; only the id for the row's kind is set.
    /// </summary>
    private async Task SendAsync(object row, string? note)
    {
        if (_busy) { return; }
        _busy = true;
        try
        {
            bool ticked = State(row).Ticked;
            var request = row switch
            {
                PlanAssessmentMilestoneDto m => new PlanStepTickRequest
                    { MilestoneId = m.LiveMilestoneId, Tick = !ticked, Note = note },
                PlanAssessmentMarkerDto k => new PlanStepTickRequest
                    { MarkerId = k.LiveMarkerId, Tick = !ticked, Note = note },
                _ => throw new InvalidOperationException()
            };
            var result = await Api.TickPlanStepAsync(Session.Assessment.Id, request);
            // Milestones take IsCompleted, AwaitingJournalApproval and Ticks from the result;
            // markers take only Ticks, and their filled state is recomputed through Reached on the
            // next render.
            switch (row)
            {
                case PlanAssessmentMilestoneDto m:
                    m.IsCompleted = result.IsCompleted;
                    m.AwaitingJournalApproval = result.AwaitingJournalApproval;
                    m.Ticks = result.Ticks;
                    break;
                case PlanAssessmentMarkerDto k:
                    k.Ticks = result.Ticks;
                    break;
            }
            // The box is closed and Notify is called only after success; on failure the box and
            // the typed note stay so the send can be retried.
            _open = null;
            _note = string.Empty;
            _failure = null;
            Session.Notify();
        }
        catch (Exception ex)
        {
            // The error is pinned to the row that failed; finally clears _busy on both paths.
            _failure = (row, ex.ToUserMessage());
        }
        finally { _busy = false; }
    }

    // After the note box opens, land the keyboard in it - after layout, because
    // it is rendered by the tick that opened it.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Returns unless a focus was requested and a box is still open; the flag is cleared before
        // awaiting, so focus is attempted once.
        if (!_focusNote || _open is null) { return; }
        _focusNote = false;
        // Any exception from FocusAsync is swallowed.
        try { await _noteBox.FocusAsync(); } catch { /* not on screen yet */ }
    }

    // -----------------------------------------------------------------------
    // Text and tones
    // -----------------------------------------------------------------------

    /// <summary>"2 of 3 rungs reached · 1 of 2 milestones done".</summary>
    public static string CountLine(PlanAssessmentObjectiveDto o)
    {
        // Markers are counted across all MarkerGroups and milestones across AllMilestones; a part
        // is left out when its count is zero, so a goal with neither gives an empty string. For
        // example, 3 markers with 2 reached and 1 milestone done give "2 of 3 rungs reached · 1 of
        // 1 milestone done".
        var markers = o.MarkerGroups.SelectMany(g => g.Markers).ToList();
        var milestones = PlanPath.AllMilestones(o).ToList();
        var parts = new List<string>();
        if (markers.Count > 0)
        {
            parts.Add($"{markers.Count(PlanStepTickRules.Reached)} of {markers.Count} {(markers.Count == 1 ? "rung" : "rungs")} reached");
        }
        if (milestones.Count > 0)
        {
            parts.Add($"{milestones.Count(m => m.IsCompleted)} of {milestones.Count} {(milestones.Count == 1 ? "milestone" : "milestones")} done");
        }
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// An undone milestone shows "Waiting on journal approval" or "Not done", plus " · Reworded"
    /// when Reworded reports a change; a done milestone shows TickedLine's text, or "Done" when
    /// that is null.
    /// </summary>
    public static string MilestoneNote(PlanAssessmentMilestoneDto m)
    {
        if (!m.IsCompleted)
        {
            return (m.AwaitingJournalApproval ? "Waiting on journal approval" : "Not done")
                   + (PlanPath.Reworded(m.Description, m.LiveDescription) ? " · Reworded" : "");
        }
        return DomainTicks.TickedLine(m.Ticks) ?? "Done";
    }

    /// <summary>
    /// Follows the same pattern as MilestoneNote, without the journal-approval case.
    /// </summary>
    public static string RungNote(PlanAssessmentMarkerDto k)
    {
        if (!PlanStepTickRules.Reached(k))
        {
            return "Not reached" + (PlanPath.Reworded(k.Description, k.LiveDescription) ? " · Reworded" : "");
        }
        return DomainTicks.TickedLine(k.Ticks) ?? "Reached";
    }

    /// <summary>
    /// For example, 1 gives "target 1 time a week" and 3 gives "target 3 times a week"; every other
    /// value, including 0, takes the plural.
    /// </summary>
    public static string TargetLine(int target) => $"target {target} {(target == 1 ? "time" : "times")} a week";

    /// <summary>
    /// 0 gives "No journals" and 1 gives "1 journal"; any other count, negative included, is
    /// formatted as "{count} journals".
    /// </summary>
    public static string JournalLine(int count) => count switch
    {
        1 => "1 journal",
        0 => "No journals",
        _ => $"{count} journals"
    };
}
