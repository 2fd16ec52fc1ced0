/*
 * Renders a read-only, printable view of one plan assessment and lets the user print it or save it
 * as a PDF. OnParametersSetAsync fetches the assessment view-only and keeps either the assessment
 * or a failure message, and BuildRenderTree shows the error, a loading state, or the toolbar above
 * the sheet. The sheet is built from derived properties that drop blank text and sort items, and
 * each section takes a number only when it renders. Printing and saving go through a lazily
 * imported JavaScript module that receives the captured sheet element, the footer text and the
 * badge for unapproved work. The _act field tracks the save so the toolbar can show progress, the
 * saved file or a retry, and disposal calls the module's finish before releasing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment;
using EvtaRel.UI.Profile.Assessment.Domain;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static EvtaRel.UI.Profile.Assessment.AssessmentWords;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// An assessment, printed.
/// </summary>
[Route("/people/{ClientId:int}/assessment/{AssessmentId:int}/export")]
[Layout(typeof(Shell.AppLayout))]
public sealed class PlanExportPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Injected by the framework before the first parameter set, so the null! initialisers only
    /// quiet nullable warnings and are never read as null.
    /// </summary>
    [Inject] private Services.ExportLog ExportLog { get; set; } = null!;
    [Inject] private IDocumentExport Export { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Bound from the route; ClientId is used only as the subject of export log entries, while
    /// AssessmentId picks what is fetched.
    /// </summary>
    [Parameter] public int ClientId { get; set; }
    [Parameter] public int AssessmentId { get; set; }

    /// <summary>
    /// Null until the first successful load; A reads it with the null-forgiving operator, so every
    /// sheet member may run only after this is set.
    /// </summary>
    private PlanAssessmentDto? _a;
    /// <summary>
    /// When set, this message wins over both the loading state and the sheet in BuildRenderTree.
    /// </summary>
    private string? _failure;

    protected override async Task OnParametersSetAsync()
    {
        // A parameter set that repeats the loaded id does not refetch; after a failed load _a is
        // still null or older, so the same id is fetched again.
        if (_a?.Id == AssessmentId) return;
        // Clears an earlier failure so a new load shows loading or the sheet instead of a stale
        // error.
        _failure = null;
        try
        {
            // The page only reads: the assessment is opened view-only, so opening an export never
            // changes the record.
            var opened = await Api.OpenPlanAssessmentAsync(AssessmentId, takeOver: false, viewOnly: true);
            // A reply without an assessment becomes an exception so it reaches the generic catch
            // and shows a message rather than leaving the page loading for good.
            _a = opened.Assessment ?? throw new InvalidOperationException("The assessment did not come back.");
        }
        catch (ApiException e) { _failure = e.IsRefusal ? e.Message : e.UserMessage; }
        catch (Exception e) { _failure = e.Message; }
    }

    // --- Page --------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The three states exclude each other, and failure is checked first, so a failed reload
        // shows its error even while an older assessment is still held in _a.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pexp");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pexp-desk");
        if (_failure is { } failure)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pexp-load");
            builder.OpenComponent<DsStateInlineError>(6);
            builder.AddComponentParameter(7, "Title", "The assessment could not be exported");
            builder.AddComponentParameter(8, "Message", failure);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_a == null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pexp-load");
            builder.OpenComponent<DsStateLoading>(11);
            builder.AddComponentParameter(12, "Variant", "block");
            builder.AddComponentParameter(13, "Height", (int?)120);
            builder.AddComponentParameter(14, "Label", "Making the document");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Regions give RenderBar and RenderSheet their own sequence-number space, so each can
            // start at 0 without clashing with the numbers used in this method.
            builder.OpenRegion(15);
            RenderBar(builder);
            builder.CloseRegion();
            builder.OpenRegion(16);
            RenderSheet(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Toolbar: title with client name, the record id, the state of the last save, a Print button,
    /// and Save as PDF only when the export service allows it.
    /// </summary>
    private void RenderBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pexp-bar");
        builder.OpenElement(2, "b");
        builder.AddContent(3, DocTitle + " · " + A.ClientName);
        builder.CloseElement();
        builder.AddMarkupContent(4, " <i>A4</i> ");
        builder.OpenComponent<DsRecordId>(5);
        builder.AddComponentParameter(6, "Kind", "Assessment");
        builder.AddComponentParameter(7, "Id", A.Id);
        builder.CloseComponent();
        builder.AddMarkupContent(8, " <span class=\"pexp-sp\"></span>");
        // Idle adds nothing; Working shows a status line; Done shows the file name and a button
        // that opens it; Failed shows a retry that runs SaveAsync again.
        switch (_act)
        {
            case Act.Working:
                builder.AddMarkupContent(9, "<span class=\"pexp-act\" data-s=\"working\" role=\"status\">Making the PDF…</span>");
                break;
            case Act.Done:
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "pexp-act");
                builder.AddAttribute(12, "data-s", "done");
                builder.AddAttribute(13, "role", "status");
                // Only the last segment of the path returned by SavePdfAsync is shown.
                builder.AddContent(14, "Saved as " + Path.GetFileName(_saved));
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSaved));
                builder.AddContent(18, "Open it");
                builder.CloseElement();
                builder.CloseElement();
                break;
            case Act.Failed:
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "pexp-act");
                builder.AddAttribute(21, "data-s", "failed");
                builder.AddAttribute(22, "role", "alert");
                builder.AddContent(23, "The PDF could not be made.");
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(27, "Try again");
                builder.CloseElement();
                builder.CloseElement();
                break;
        }
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "pexp-bt");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddContent(32, "Print");
        builder.CloseElement();
        // The button is disabled while a save runs, and SaveAsync checks the same state, so a
        // second click cannot start another save.
        if (Export.CanSavePdf)
        {
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "pexp-bt");
            builder.AddAttribute(36, "data-p", "1");
            builder.AddAttribute(37, "disabled", _act == Act.Working);
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(39, "Save as PDF");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the printable article; the reference captured on its root is what PrintAsync and
    /// SaveAsync hand to the script, so it has to stay on this element.
    /// </summary>
    private void RenderSheet(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "pexp-sheet");
        builder.AddAttribute(2, "aria-label", DocTitle + " for " + A.ClientName);
        // The reference is filled in after render; the buttons that use it are only rendered in
        // the same branch as the sheet, so it is set before they can be clicked.
        builder.AddElementReferenceCapture(3, reference => _sheet = reference);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "hd");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "hdt");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "org");
        // A null or empty tenant name falls back to the fixed organisation text.
        builder.AddContent(10, Auth.TenantName is { Length: > 0 } org ? org : "Raldalio");
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "bdg");
        builder.AddContent(13, Badge);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(14, "h1");
        builder.AddContent(15, DocTitle);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "forw");
        builder.AddContent(18, "for " + A.ClientName);
        builder.CloseElement();
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "strip");
        // Created and Type always appear; Author only when it has text, Approved only when
        // ApprovedLine returns one.
        StripItem(builder, 21, "Created", AssessmentWords.Day(A.DateCreated));
        if (A.AuthorName is { Length: > 0 } author) StripItem(builder, 22, "Author", author);
        StripItem(builder, 23, "Type",
            AssessmentWords.TypeName(A.AssessmentType) + " · " + AssessmentWords.SupportTypeName(A.Extras.SupportType));
        if (ApprovedLine is { } approved) StripItem(builder, 24, "Approved", approved);
        builder.CloseElement();
        builder.CloseElement();

        // Draft, awaiting-approval and returned assessments get a warning under the header, the
        // same states that put the badge in the footer.
        if (NotApprovedLine is { } notApproved)
        {
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "warn");
            builder.AddContent(27, notApproved);
            builder.CloseElement();
        }

        // Raised only as a section opens, so numbers stay consecutive: with no voice text, Life
        // domains follows About this plan as 2.
        var number = 0;

        // AboutPlan always holds at least the involvement row, so this section always renders and
        // takes number 1.
        if (AboutPlan.Count > 0 || A.Meetings.Count > 0)
        {
            builder.OpenElement(28, "section");
            builder.AddAttribute(29, "class", "sec");
            Heading(builder, 30, ++number, "About this plan");
            if (AboutPlan.Count > 0) KeyValues(builder, 31, AboutPlan);
            // Meetings are ordered by SortOrder, then date, one per line, with notes added after a
            // dash only when they have text.
            if (A.Meetings.Count > 0)
                Block(builder, 32, "Meetings", string.Join("\n", A.Meetings
                    .OrderBy(m => m.SortOrder)
                    .ThenBy(m => m.MeetingDate)
                    .Select(m => m.MeetingType.Display() + " · " + AssessmentWords.Day(m.MeetingDate)
                        + (Has(m.Notes) ? " — " + m.Notes!.Trim() : ""))));
            builder.CloseElement();
        }

        if (Has(A.PersonsOwnWords) || Voice.Count > 0)
        {
            builder.OpenElement(33, "section");
            builder.AddAttribute(34, "class", "sec");
            Heading(builder, 35, ++number, First + "'s voice");
            if (Has(A.PersonsOwnWords))
            {
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "q");
                builder.AddContent(38, "“" + A.PersonsOwnWords!.Trim() + "”");
                builder.CloseElement();
            }
            // Each non-blank voice field becomes its own labelled block after the quoted words.
            foreach (var (label, value) in Voice) Block(builder, 39, label, value);
            builder.CloseElement();
        }

        if (Domains.Count > 0)
        {
            builder.OpenElement(40, "section");
            builder.AddAttribute(41, "class", "sec");
            Heading(builder, 42, ++number, "Life domains");
            // Domain cards take no state text; their facts line is skipped when DomainFacts finds
            // nothing.
            foreach (var d in Domains)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "card");
                CardHead(builder, 45, d.Name, null);
                var facts = DomainFacts(d);
                if (facts.Count > 0) FactsLine(builder, 46, facts);
                if (Has(d.WorkingWell)) Block(builder, 47, "How " + First + " can get there", d.WorkingWell!.Trim());
                if (Has(d.GetThere)) Block(builder, 48, "What " + First + " is working towards", d.GetThere!.Trim());
                if (Has(d.YearInReview)) Block(builder, 49, "Year in review", d.YearInReview!.Trim());
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (AboutMe.Count > 0)
        {
            builder.OpenElement(50, "section");
            builder.AddAttribute(51, "class", "sec");
            Heading(builder, 52, ++number, "About " + First);
            foreach (var (title, value) in AboutMe) Block(builder, 53, title, value);
            builder.CloseElement();
        }

        if (Objectives.Count > 0)
        {
            builder.OpenElement(54, "section");
            builder.AddAttribute(55, "class", "sec");
            builder.AddAttribute(56, "data-page", "1");
            var goals = Objectives.Any(o => o.ObjectiveType == MyPlanObjectiveType.Goal);
            var needs = Objectives.Any(o => o.ObjectiveType == MyPlanObjectiveType.SupportNeed);
            // Both types give Goals and support needs, support needs alone give Support needs,
            // anything else gives Goals.
            Heading(builder, 57, ++number, needs ? (goals ? "Goals and support needs" : "Support needs") : "Goals");
            // Items are numbered from 1 in the order of Objectives, so goals come first.
            var item = 0;
            foreach (var o in Objectives)
            {
                // A region per objective lets RenderObjective restart its sequence numbers at 0 on
                // every pass of the loop.
                builder.OpenRegion(58);
                RenderObjective(builder, o, ++item);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        if (Risks.Count > 0)
        {
            builder.OpenElement(59, "section");
            builder.AddAttribute(60, "class", "sec");
            Heading(builder, 61, ++number, "Risks");
            foreach (var r in Risks)
            {
                builder.OpenRegion(62);
                RenderRisk(builder, r);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        // Routines are listed flat but each keeps the objective it belongs to, which supplies its
        // domain and its Part of row.
        if (Routines.Count > 0)
        {
            builder.OpenElement(63, "section");
            builder.AddAttribute(64, "class", "sec");
            Heading(builder, 65, ++number, "Routines");
            foreach (var (owner, routine) in Routines)
            {
                builder.OpenRegion(66);
                RenderRoutine(builder, owner, routine);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        if (Summary.Count > 0)
        {
            builder.OpenElement(67, "section");
            builder.AddAttribute(68, "class", "sec");
            Heading(builder, 69, ++number, "Summary");
            KeyValues(builder, 70, Summary);
            builder.CloseElement();
        }

        // Footer: name and title on the left, the badge only for unapproved work, then the export
        // stamp.
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "ft");
        builder.OpenElement(73, "span");
        builder.AddContent(74, FooterLeft);
        builder.CloseElement();
        if (NotApprovedLine != null)
        {
            builder.OpenElement(75, "span");
            builder.AddContent(76, Badge);
            builder.CloseElement();
        }
        builder.OpenElement(77, "span");
        builder.AddContent(78, Stamp);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one objective card, titled with its number and statement or an Untitled fallback,
    /// followed by its facts, text blocks and path steps.
    /// </summary>
    private void RenderObjective(RenderTreeBuilder builder, PlanAssessmentObjectiveDto o, int item)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        var title = Has(o.Statement) ? o.Statement!.Trim() : "Untitled " + AssessmentWords.Noun(o.ObjectiveType, false);
        CardHead(builder, 2, $"{item}. {title}", ObjectiveState(o));
        FactsLine(builder, 3, ObjectiveFacts(o));
        if (Has(o.WhereWeAre)) Block(builder, 4, "Where we are", o.WhereWeAre!.Trim());
        // Support needs label this text as good support, goals as what staff do.
        if (Has(o.WhatStaffDo))
            Block(builder, 5,
                o.ObjectiveType == MyPlanObjectiveType.SupportNeed ? "What good support looks like" : "What staff do",
                o.WhatStaffDo!.Trim());
        if (Has(o.Safeguards)) Block(builder, 6, "Safeguards", o.Safeguards!.Trim(), "safe");
        if (ReviewWhen(o) is { } when) Block(builder, 7, "When to review", when);
        if (Has(o.ProgressComment)) Block(builder, 8, "Progress comment", o.ProgressComment!.Trim());
        if (Has(o.ClosingStatement)) Block(builder, 9, "Closing statement", o.ClosingStatement!.Trim());

        // Counts only steps that render: a blank milestone followed by a group with two described
        // milestones gives Step 1 for the group.
        var step = 0;
        foreach (var s in PlanPath.Steps(o))
        {
            switch (s.Kind)
            {
                case PlanPath.StepKind.Milestone:
                {
                    // Break here leaves the switch, not the foreach, so a blank milestone is
                    // skipped and the loop carries on.
                    if (!Has(s.Milestone.Description)) break;
                    step++;
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "blk");
                    builder.OpenElement(12, "u");
                    builder.AddContent(13, $"Step {step} · Milestone");
                    builder.CloseElement();
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "ms");
                    builder.AddContent(16, MilestoneMark(s.Milestone));
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                }
                case PlanPath.StepKind.Group:
                {
                    // Only described milestones count, in SortOrder; a group with none is skipped
                    // and takes no step number.
                    var marks = s.Group.Milestones.Where(m => Has(m.Description)).OrderBy(m => m.SortOrder).ToList();
                    if (marks.Count == 0) break;
                    step++;
                    var groupTitle = Has(s.Group.GroupTitle) ? s.Group.GroupTitle!.Trim() : "Milestone group";
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "blk");
                    builder.OpenElement(19, "u");
                    builder.AddContent(20, $"Step {step} · {groupTitle}, in any order");
                    builder.CloseElement();
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "ms");
                    foreach (var m in marks) builder.AddContent(23, MilestoneMark(m));
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                }
                case PlanPath.StepKind.Ladder:
                {
                    // Markers are ordered, stripped of blanks and trimmed, then written one per
                    // line; a ladder with none is skipped.
                    var markers = s.Ladder.Markers
                        .OrderBy(m => m.SortOrder)
                        .Where(m => Has(m.Description))
                        .Select(m => m.Description!.Trim())
                        .ToList();
                    if (markers.Count == 0) break;
                    step++;
                    // The ladder's title is added after a middle dot only when present, otherwise
                    // the heading ends at Progress markers.
                    var ladderTitle = Has(s.Ladder.GroupTitle) ? " · " + s.Ladder.GroupTitle!.Trim() : "";
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "blk");
                    builder.OpenElement(26, "u");
                    builder.AddContent(27, $"Step {step} · Progress markers{ladderTitle}");
                    builder.CloseElement();
                    builder.OpenElement(28, "p");
                    builder.AddContent(29, string.Join("\n", markers));
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                }
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Risk card title falls back from summary to category to the word Risk; the state text comes
    /// from probability and severity.
    /// </summary>
    private void RenderRisk(RenderTreeBuilder builder, PlanAssessmentRiskDto r)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        CardHead(builder, 2,
            Has(r.Summary) ? r.Summary!.Trim() : Has(r.Category) ? r.Category! : "Risk",
            DomainVocab.RiskLevel(r.Probability, r.Severity));
        FactsLine(builder, 3, RiskFacts(r));
        if (Has(r.Description)) Block(builder, 4, "Description", r.Description!.Trim());
        if (Has(r.EarlyWarningSigns)) Block(builder, 5, "Early warning signs", r.EarlyWarningSigns!.Trim());
        if (Has(r.Safeguards)) Block(builder, 6, "Safeguards", r.Safeguards!.Trim(), "safe");
        if (Has(r.ResolvedReason)) Block(builder, 7, "Why it was resolved", r.ResolvedReason!.Trim());
        builder.CloseElement();
    }

    /// <summary>
    /// The owning objective is passed in because the routine's domain and Part of row come from it.
    /// </summary>
    private void RenderRoutine(RenderTreeBuilder builder, PlanAssessmentObjectiveDto owner, PlanAssessmentRoutineDto r)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        CardHead(builder, 2, Has(r.TaskName) ? r.TaskName!.Trim() : Has(r.Category) ? r.Category! : "Routine", null);
        FactsLine(builder, 3, RoutineFacts(owner, r));
        if (Has(r.Instructions)) Block(builder, 4, "Instructions", r.Instructions!.Trim());
        if (Has(r.Safeguards)) Block(builder, 5, "Safeguards", r.Safeguards!.Trim(), "safe");
        builder.CloseElement();
    }

    /// <summary>
    /// The label is written as raw markup, so callers pass only fixed words; the value goes in as
    /// text.
    /// </summary>
    private static void StripItem(RenderTreeBuilder builder, int sequence, string label, string? value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddMarkupContent(1, $"<b>{label}</b> ");
        builder.AddContent(2, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The number sits in its own span ahead of the title, as in "2. Life domains".
    /// </summary>
    private static void Heading(RenderTreeBuilder builder, int sequence, int number, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h2");
        builder.OpenElement(1, "span");
        builder.AddContent(2, $"{number}.");
        builder.CloseElement();
        builder.AddContent(3, " " + title);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The state is added in italics only when it is not null; domain and routine cards pass null.
    /// </summary>
    private static void CardHead(RenderTreeBuilder builder, int sequence, string? title, string? state)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ch");
        builder.OpenElement(2, "b");
        builder.AddContent(3, title);
        builder.CloseElement();
        if (state != null)
        {
            builder.OpenElement(4, "i");
            builder.AddContent(5, state);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps the Facts fragment in a paragraph inside its own region.
    /// </summary>
    private static void FactsLine(RenderTreeBuilder builder, int sequence, IReadOnlyList<(string Label, string Value)> facts)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "facts");
        builder.AddContent(2, Facts(facts));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Most blocks use the default class; safeguards pass their own so they can be styled apart.
    /// </summary>
    private static void Block(RenderTreeBuilder builder, int sequence, string label, string text, string cssClass = "blk")
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.OpenElement(2, "u");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenElement(4, "p");
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes alternating label and value elements in one container; the repeated sequence numbers
    /// in the loop are allowed because the region scopes them.
    /// </summary>
    private static void KeyValues(RenderTreeBuilder builder, int sequence, IReadOnlyList<(string Label, string Value)> rows)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "kv");
        foreach (var (label, value) in rows)
        {
            builder.OpenElement(2, "b");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenElement(4, "span");
            builder.AddContent(5, value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    // --- Content -----------------------------------------------------------

    private PlanAssessmentDto A => _a!;

    /// <summary>
    /// First word of the client name, as in "Ann Marie Lee" giving "Ann"; a name with no words
    /// falls back to the whole string.
    /// </summary>
    private string First =>
        A.ClientName.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? A.ClientName;

    private string DocTitle => TypeName(A.AssessmentType) + " Assessment";

    /// <summary>
    /// Null, empty and whitespace-only text all count as missing throughout the sheet.
    /// </summary>
    private static bool Has(string? text) => !string.IsNullOrWhiteSpace(text);

    // Where it stands is the status.
    private string Badge => A.Status switch
    {
        MyPlanAssessmentStatus.Draft => A.ReviewState == "returned" ? "Returned for changes" : "Draft",
        MyPlanAssessmentStatus.InReview => "Awaiting approval",
        MyPlanAssessmentStatus.Returned => "Returned for changes",
        MyPlanAssessmentStatus.Reviewed => "Reviewed",
        MyPlanAssessmentStatus.Completed => "Finalised",
        _ => A.Status.ToString()
    };

    /// <summary>
    /// Keyed on the badge text, so rewording a badge changes which states warn; Reviewed, Finalised
    /// and any other status give null.
    /// </summary>
    private string? NotApprovedLine => Badge switch
    {
        "Draft" => $"A draft. Nothing here is {First}'s plan yet, and it may change before it is approved.",
        "Awaiting approval" => $"Submitted for approval and not approved yet. This is not {First}'s plan until it is approved.",
        "Returned for changes" => $"Returned to the service manager for changes. This is not {First}'s plan, and parts of it are being rewritten.",
        _ => null
    };

    /// <summary>
    /// Text appears only for Reviewed or Completed with a reviewed date; a blank reviewer name
    /// leaves just the date, and a completed assessment with a completion date adds the finalised
    /// day.
    /// </summary>
    private string? ApprovedLine
    {
        get
        {
            if (A.Status is not (MyPlanAssessmentStatus.Reviewed or MyPlanAssessmentStatus.Completed)
                || A.ReviewedDate is not { } reviewed) return null;
            var who = string.Join(", ", new[] { A.ReviewedByName, AssessmentWords.Day(reviewed) }.Where(Has));
            var fin = A.Status == MyPlanAssessmentStatus.Completed && A.DateCompleted is { } c
                ? $" · finalised {AssessmentWords.Day(c)}" : "";
            return who + fin;
        }
    }

    /// <summary>
    /// Shown in the sheet footer and also passed to the print and prepare calls.
    /// </summary>
    private string FooterLeft => $"{A.ClientName} — {DocTitle}";
    private string Stamp => $"Exported {_stamp}";

    // Section numbers are earned by rendering, so no section can be numbered for content it does not have.
    private IReadOnlyList<(string Label, string Value)> AboutPlan
    {
        // Builds the label and value rows for About this plan, skipping each optional field that
        // is unset or blank.
        get
        {
            var list = new List<(string, string)>();
            if (A.TriggerType is { } trig) list.Add(("Trigger", trig.Display()));
            if (Has(A.TriggerDetail)) list.Add(("Trigger detail", A.TriggerDetail!.Trim()));
            if (A.Priority is { } pri) list.Add(("Priority", pri.Display()));
            if (A.ContactMethod is { } how) list.Add(("Contact method", how.Display()));
            // The structured list wins when it has entries: the client comes first, then each
            // named participant, with the relationship after a comma; when it is empty the
            // free-text field is used.
            var people = A.Extras.Participants.Count > 0
                ? string.Join(" · ", new[] { A.ClientName }
                    .Concat(A.Extras.Participants.Where(p => Has(p.Name))
                        .Select(p => Has(p.Relationship) ? $"{p.Name!.Trim()}, {p.Relationship!.Trim()}" : p.Name!.Trim())))
                : A.Participants?.Trim();
            if (Has(people)) list.Add(("Participants", people!));
            // Always added, which is why About this plan never comes out empty.
            list.Add(("How " + First + " was involved", A.ParticipationLevel.Display()));
            if (Has(A.InformationSources)) list.Add(("Information used", A.InformationSources!.Trim()));
            return list;
        }
    }

    // The person's words, not the page's.
    private IReadOnlyList<(string Label, string Value)> Voice =>
        new (string, string?)[]
        {
            (First + "'s view", A.PersonsView),
            (First + "'s reflection on the year", A.PersonsReflection),
            ("Satisfaction with their support", A.SatisfactionWithSupport),
            ("Satisfaction with this plan", A.SatisfactionWithPlan),
        }.Where(x => Has(x.Item2)).Select(x => (x.Item1, x.Item2!.Trim())).ToList();

    /// <summary>
    /// A domain is kept when it is rated or has any of its three texts, ordered by SortOrder.
    /// </summary>
    private IReadOnlyList<PlanAssessmentDomainDto> Domains =>
        A.Domains
            .Where(d => d.IsRated || Has(d.WorkingWell) || Has(d.GetThere) || Has(d.YearInReview))
            .OrderBy(d => d.SortOrder)
            .ToList();

    /// <summary>
    /// Ratings show as n out of 5 only when above zero, and the new rating also needs IsRated.
    /// </summary>
    private List<(string Label, string Value)> DomainFacts(PlanAssessmentDomainDto d)
    {
        var list = new List<(string, string)>();
        if (d.IsRated && d.NewRating > 0) list.Add(("How things are going", $"{d.NewRating}/5"));
        if (d.PreviousRating is > 0 and var previous) list.Add(("Previously", $"{previous}/5"));
        if (d.TargetRating is > 0 and var target) list.Add(("Desired outcome", $"{target}/5"));
        var support = DomainVocab.LevelLabel(d.SupportLevel);
        if (support is { Length: > 0 }) list.Add(("Support", support));
        string? source = d.SupportSource == MyPlanDomainSupportSource.None ? null : d.SupportSource.Display(Auth.TenantName);
        // Support details follow the source after a dash, or stand alone when the source is None
        // or blank.
        if (Has(d.SupportDetails)) source = Has(source) ? source + " — " + d.SupportDetails!.Trim() : d.SupportDetails!.Trim();
        if (Has(source)) list.Add(("Who supports me", source!));
        return list;
    }

    /// <summary>
    /// Follows the order of AssessmentAboutMe.All, takes the first entry whose section type
    /// matches, and drops sections with no text.
    /// </summary>
    private IReadOnlyList<(string Title, string Value)> AboutMe =>
        AssessmentAboutMe.All
            .Select(s => (s.Label, A.AboutMe.FirstOrDefault(x => x.SectionType == s.Legacy)?.Content))
            .Where(x => Has(x.Item2))
            .Select(x => (x.Label, x.Item2!.Trim()))
            .ToList();

    /// <summary>
    /// False sorts before true, so goals come first, then by their domain's SortOrder, with
    /// objectives of unknown domains last.
    /// </summary>
    private IReadOnlyList<PlanAssessmentObjectiveDto> Objectives =>
        A.Objectives.OrderBy(o => o.ObjectiveType != MyPlanObjectiveType.Goal).ThenBy(o => DomainOrder(o.LifeDomainId)).ToList();

    /// <summary>
    /// A non-empty review event wins over the objective's plain state word.
    /// </summary>
    private string ObjectiveState(PlanAssessmentObjectiveDto o)
        => AssessmentWords.ReviewEvent(A, o) is { Length: > 0 } review ? review : DomainVocab.StateWord(o);

    private List<(string Label, string Value)> ObjectiveFacts(PlanAssessmentObjectiveDto o)
    {
        var list = new List<(string, string)> { ("Domain", DomainName(o.LifeDomainId)) };
        if (Has(o.Category)) list.Add(("Category", o.Category!.Trim()));
        if (DomainVocab.LevelLabel(o.SupportLevel) is { Length: > 0 } support) list.Add(("Support", support));
        // Hours use the 0.## format, so 1.5 gives "1.5 hrs" and 2 gives "2 hrs".
        if (o.Hours > 0) list.Add(("Hours", $"{o.Hours:0.##} hrs"));
        // Needs both a positive count and a period: 3 with a period displayed as Month gives "3
        // times per month", and 1 switches to "time".
        if (o.FrequencyTimesPerPeriod is > 0 and var times && o.FrequencyPeriod is { } period)
            list.Add(("Frequency", $"{times} {(times == 1 ? "time" : "times")} per {period.Display().ToLowerInvariant()}"));
        return list;
    }

    /// <summary>
    /// Free text wins over the cadence label; when both are missing the result can be null and the
    /// block is skipped.
    /// </summary>
    private static string? ReviewWhen(PlanAssessmentObjectiveDto o)
        => Has(o.WhenToReview) ? o.WhenToReview!.Trim() : DomainVocab.CadenceLabel(o.ReviewCadenceMonths);

    /// <summary>
    /// Risks are ordered by their domain's SortOrder, with unknown domains last.
    /// </summary>
    private IReadOnlyList<PlanAssessmentRiskDto> Risks =>
        A.Risks.OrderBy(r => DomainOrder(r.LifeDomainId)).ToList();

    /// <summary>
    /// Domain and Action rows always appear; probability and severity are added only when set.
    /// </summary>
    private List<(string Label, string Value)> RiskFacts(PlanAssessmentRiskDto r)
    {
        var list = new List<(string, string)> { ("Domain", DomainName(r.LifeDomainId)) };
        if (Has(r.Category)) list.Add(("Category", r.Category!.Trim()));
        if (r.Probability != MyPlanRiskProbability.None) list.Add(("Probability", r.Probability.Display()));
        if (r.Severity != MyPlanRiskSeverity.None) list.Add(("Severity", r.Severity.Display()));
        list.Add(("Action", r.Action.Display()));
        return list;
    }

    /// <summary>
    /// Flattened in Objectives order, so routines follow their owners, goals first.
    /// </summary>
    private IReadOnlyList<(PlanAssessmentObjectiveDto Owner, PlanAssessmentRoutineDto Routine)> Routines =>
        Objectives.SelectMany(o => o.Routines.Select(r => (o, r))).ToList();

    /// <summary>
    /// Time of day and Can defer always appear; Days only when set, the must-do row only for high
    /// priority, Part of only when the owner has a statement.
    /// </summary>
    private List<(string Label, string Value)> RoutineFacts(PlanAssessmentObjectiveDto owner, PlanAssessmentRoutineDto r)
    {
        var list = new List<(string, string)> { ("Domain", DomainName(owner.LifeDomainId)) };
        if (Has(r.Category)) list.Add(("Category", r.Category!.Trim()));
        list.Add(("Time of day", r.PreferredTime.Display(r.PreferredTimeUntil)));
        if (r.Days != MyPlanDaysOfWeek.None) list.Add(("Days", r.Days.Display()));
        if (r.Priority == MyPlanRoutinePriority.High) list.Add(("Must do", "Yes, every miss is told"));
        list.Add(("Can defer", r.CanDefer ? "Yes" : "No"));
        if (Has(owner.Statement)) list.Add(("Part of", owner.Statement!.Trim()));
        return list;
    }

    /// <summary>
    /// Builds the rows for the Summary section, keeping only fields with text, trimmed, in the
    /// listed order.
    /// </summary>
    private IReadOnlyList<(string Label, string Value)> Summary =>
        new (string, string?)[]
        {
            ("Overall impression", A.OverallImpression),
            ("Immediate priorities", A.ImmediatePriorities),
            ("Changes agreed", A.ChangesAgreed),
            ("Success indicator", A.SuccessIndicator),
            ("New priorities", A.NewPriorities),
            ("The year in summary", A.YearSummary),
        }.Where(x => Has(x.Item2)).Select(x => (x.Item1, x.Item2!.Trim())).ToList();

    /// <summary>
    /// An id that matches none of the assessment's domains shows as No domain.
    /// </summary>
    private string DomainName(int id) =>
        A.Domains.FirstOrDefault(d => d.LifeDomainId == id)?.Name ?? "No domain";

    /// <summary>
    /// Unknown ids sort after every known domain.
    /// </summary>
    private int DomainOrder(int id) =>
        A.Domains.FirstOrDefault(d => d.LifeDomainId == id)?.SortOrder ?? int.MaxValue;
    /// <summary>
    /// A filled or hollow circle, with a spoken label, marks whether the milestone is done; callers
    /// pass only milestones with a description.
    /// </summary>
    private static RenderFragment MilestoneMark(PlanAssessmentMilestoneDto m) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.OpenElement(1, "i");
        builder.AddAttribute(2, "aria-label", m.IsCompleted ? "done" : "not done");
        builder.AddContent(3, m.IsCompleted ? "●" : "○");
        builder.CloseElement();
        builder.AddContent(4, m.Description.Trim());
        builder.CloseElement();
    };

    /// <summary>
    /// A running counter gives every piece its own sequence number, and the separator goes before
    /// each fact but the first, so two facts read as one line joined by a middle dot.
    /// </summary>
    private static RenderFragment Facts(IReadOnlyList<(string Label, string Value)> facts) => builder =>
    {
        var seq = 0;
        for (var i = 0; i < facts.Count; i++)
        {
            if (i > 0) builder.AddContent(seq++, " · ");
            builder.OpenElement(seq++, "b");
            builder.AddContent(seq++, facts[i].Label);
            builder.CloseElement();
            builder.AddContent(seq++, " " + facts[i].Value);
        }
    };

    // --- Export ------------------------------------------------------------

    private IJSObjectReference? _module;

    /// <summary>
    /// Imported on first use and cached in _module so later calls and DisposeAsync reuse it.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync()
        => _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/plan-export.js");

    /// <summary>
    /// Hands the script the sheet, footer text, and the badge only when the assessment is not
    /// approved; the log entry is written only after the script call returns.
    /// </summary>
    private async Task PrintAsync()
    {
        await (await ModuleAsync()).InvokeVoidAsync("print", _sheet, FooterLeft, NotApprovedLine == null ? null : Badge);
        ExportLog.Record(DocTitle, "Print", subjectUserId: ClientId);
    }

    /// <summary>
    /// Read by RenderBar to pick the status shown and to disable Save as PDF.
    /// </summary>
    private Act _act = Act.Idle;
    /// <summary>
    /// Path returned by the last successful save, used for the Done label and by OpenSaved.
    /// </summary>
    private string? _saved;
    private ElementReference _sheet;

    /// <summary>
    /// Setting Working and re-rendering before any await shows the status and disables the button
    /// while the export runs.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_act == Act.Working) return;
        _act = Act.Working; StateHasChanged();
        var module = await ModuleAsync();
        try
        {
            // The sheet is prepared through the script before the host saves, and the export is
            // logged only after the save returns.
            await module.InvokeVoidAsync("prepare", _sheet, FooterLeft, NotApprovedLine == null ? null : Badge);
            _saved = await Export.SavePdfAsync(FileName);
            _act = Act.Done;
            ExportLog.Record(DocTitle, "PDF", subjectUserId: ClientId);
        }
        catch (Exception) { _act = Act.Failed; }
        finally
        {
            // The published host can be closing as the save finishes; cleanup is not the export.
            try { await module.InvokeVoidAsync("finish"); } catch (JSException) { /* host already gone */ }
        }
    }

    /// <summary>
    /// Save progress shown in the toolbar; Idle is the state before any save.
    /// </summary>
    private enum Act { Idle, Working, Done, Failed }

    /// <summary>
    /// Words of the client name joined by underscores, then the type name with spaces made
    /// underscores and today's date: "X Y" with type "Annual Review" gives X_Y_Annual_Review_ then
    /// the date as yyyy-MM-dd.
    /// </summary>
    private string FileName
    {
        get
        {
            var name = string.Join("_", A.ClientName.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
            return $"{name}_{TypeName(A.AssessmentType).Replace(' ', '_')}_{System.DateTime.Today:yyyy-MM-dd}.pdf";
        }
    }

    /// <summary>
    /// Does nothing until a save has returned a path.
    /// </summary>
    private void OpenSaved() { if (_saved != null) Export.Open(_saved); }

    /// <summary>
    /// Skips everything when the module was never imported; otherwise finish runs before disposal,
    /// and errors from a closed connection or host are ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module == null) return;
        try
        {
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>
    /// Set once when the page is created, so every print or save from this page carries the same
    /// export time, in the current culture's format.
    /// </summary>
    private readonly string _stamp = System.DateTime.Now.ToString("d MMM yyyy, h:mm tt");
}
