/*
 * Renders the review-and-submit step of an assessment as a Blazor component whose markup is built
 * by hand in BuildRenderTree, in a left and a right column. Everything shown is read from the
 * shared AssessmentSession: the assessment DTO, its blocks, and rule helpers such as
 * PlanReviewHold, AssessmentWriteUp and PlanAssessmentSubmitRules. Most of the text comes from
 * private computed properties (RatingsLine, SupportLine, InactiveLine, AboutLine, NextSteps) that
 * are recomputed each time the render reads them, so they follow the session as it stands at that
 * render. The session is changed in only two ways here: SetNotes writes the approver notes and
 * calls MarkChanged, and a block row calls Session.GoTo to move to that block's place.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Steps;

/// <summary>
/// Review &amp; submit: what still holds a submit back, what this review changes
/// on the plan once it is approved, notes for the general manager, and where
/// the assessment goes next.
/// </summary>
public class AsmtReviewStep : ComponentBase
{
    /// <summary>
    /// Shared state for the whole assessment; EditorRequired makes a parent that omits it get a
    /// build-time warning, and every render dereferences it, so it must be set before the first
    /// render.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;
    /// <summary>
    /// Injected API client, used here only to hand to the grammar check of the approver notes.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Raw markup added with AddMarkupContent, so it goes into the page unescaped; the no-reviewer
    /// row and each block row reuse it, and aria-hidden keeps it out of the accessibility tree.
    /// </summary>
    private const string WarnIcon =
        "<span class=\"as-ii\" aria-hidden=\"true\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" " +
        "stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
        "<path d=\"M8 2.4 14.2 13H1.8z\"></path><path d=\"M8 6.4v3.2\"></path><path d=\"M8 11.4v.1\"></path></svg></span>";

    /// <summary>
    /// Reads Session.Assessment again on each access rather than keeping a copy.
    /// </summary>
    private PlanAssessmentDto A => Session.Assessment;

    /// <summary>
    /// The blocks are what hold a submit back; Outstanding counts each of them plus one when
    /// NoReviewerWords is set.
    /// </summary>
    private IReadOnlyList<PlanAssessmentBlockDto> Blocks => Session.Blocks;

    /// <summary>
    /// How many separate things Submit is holding back.
    /// </summary>
    private int Outstanding => Blocks.Count + (Session.NoReviewerWords is not null ? 1 : 0);

    /// <summary>
    /// Recomputed by AssessmentGmNotes.List on each access; the render reads it three times (the
    /// count check and twice for the count words).
    /// </summary>
    private IReadOnlyList<GmNoteAt> GmNotes => AssessmentGmNotes.List(Session);

    private string AuthorFirstName
    {
        get
        {
            var word = A.AuthorName;
            // Keeps the text before the first space, e.g. "First Last" gives "First"; a name with
            // no space is returned whole, and a null or empty name falls back to "the author" so
            // the sentence it ends still reads.
            return string.IsNullOrEmpty(word) ? "the author" : word.Split(' ')[0];
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match each element across renders;
    /// elements emitted inside a loop reuse the same numbers on each pass. Open and close calls
    /// must stay paired in order, since one extra or missing Close moves every later element into
    /// the wrong parent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-pg");
        builder.AddAttribute(2, "data-cols", "2");

        // ------------------------------------------------------------ Left column
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "as-col");

        // The "Before you submit" card appears only while PlanReviewHold.IsManagersDraft accepts
        // the status; in any other status the left column starts with the changes card.
        if (PlanReviewHold.IsManagersDraft(A.Status))
        {
            builder.OpenElement(5, "section");
            builder.AddAttribute(6, "class", "as-card");
            builder.OpenComponent<DsCardHead>(7);
            builder.AddComponentParameter(8, "Title", "Before you submit");
            builder.AddComponentParameter(9, "Level", 3);
            builder.AddComponentParameter(10, "Rule", true);
            // E.g. two blocks plus a no-reviewer message give "3 outstanding"; zero switches the
            // wording and also shows the all-clear line below.
            builder.AddComponentParameter(11, "CountWords", Outstanding == 0 ? "nothing outstanding" : $"{Outstanding} outstanding");
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "as-cb");
            if (Outstanding == 0)
                builder.AddMarkupContent(14, "<span class=\"as-ok\">Everything a submit checks is in place.</span>");

            // The pattern binds the message only when NoReviewerWords is not null; unlike the
            // block rows, this row is a div with no click handler.
            if (Session.NoReviewerWords is { } noReviewer)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "as-ot");
                builder.AddAttribute(17, "data-static", "1");
                builder.AddMarkupContent(18, WarnIcon);
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "as-tt");
                builder.AddMarkupContent(21, "<b>Nobody can review this plan</b>");
                builder.OpenElement(22, "span");
                // AddContent escapes the message text, unlike the markup calls around it.
                builder.AddContent(23, noReviewer);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The lambda captures the loop variable, which in a C# foreach is a fresh variable on
            // each pass, so each button goes to its own block's place.
            foreach (var block in Blocks)
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "as-ot");
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // PlaceFor resolves where the block belongs and GoTo moves the session there;
                    // an EventCallback created with this as receiver re-renders this component
                    // after the handler runs.
                    Session.GoTo(Session.PlaceFor(block));
                }));
                builder.AddMarkupContent(28, WarnIcon);
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "as-tt");
                builder.OpenElement(31, "b");
                builder.AddContent(32, block.Title);
                builder.CloseElement();
                builder.OpenElement(33, "span");
                // BlockBody may replace the block's own text for a domain block with no target;
                // see that method.
                builder.AddContent(34, BlockBody(block));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "as-gg");
                builder.AddContent(37, "Go to ");
                // The link names the place from PlaceWord, not the block's title.
                builder.AddContent(38, PlaceWord(block));
                builder.CloseElement();
                builder.CloseElement();
            }
            // These two closes end the card body and the section, and both must stay inside the
            // IsManagersDraft branch so the card is emitted whole or not at all.
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(39, "section");
        builder.AddAttribute(40, "class", "as-card");
        builder.OpenComponent<DsCardHead>(41);
        builder.AddComponentParameter(42, "Title", "What this review changes");
        builder.AddComponentParameter(43, "Level", 3);
        builder.AddComponentParameter(44, "Rule", true);
        // The changes card is rendered whatever the status, approved included.
        builder.AddComponentParameter(45, "Hint", "Applies to the plan when it is approved");
        builder.CloseComponent();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "as-cb");
        builder.OpenElement(48, "dl");
        builder.AddAttribute(49, "class", "as-dl");

        builder.AddMarkupContent(50, "<dt>Ratings</dt>");
        builder.OpenElement(51, "dd");
        builder.AddContent(52, RatingsLine);
        builder.CloseElement();

        builder.AddMarkupContent(53, "<dt>Who supports me</dt>");
        builder.OpenElement(54, "dd");
        builder.AddContent(55, SupportLine);
        builder.CloseElement();

        // Goals, support needs and risks are listed only when the session holds objectives; inside
        // that, each row shows when the support type takes that kind or the assessment already has
        // items of it, so existing items of a kind that is not taken are still reported.
        if (Session.HoldsObjectives)
        {
            if (Session.Takes(PlanHoldsRules.Kind.Goals)
                || A.Objectives.Any(o => o.ObjectiveType == MyPlanObjectiveType.Objective))
            {
                builder.AddMarkupContent(56, "<dt>Goals</dt>");
                builder.OpenElement(57, "dd");
                builder.AddContent(58, ObjectivesLine(MyPlanObjectiveType.Objective));
                builder.CloseElement();
            }

            if (Session.Takes(PlanHoldsRules.Kind.SupportNeeds)
                || A.Objectives.Any(o => o.ObjectiveType == MyPlanObjectiveType.SupportNeed))
            {
                builder.AddMarkupContent(59, "<dt>Support needs</dt>");
                builder.OpenElement(60, "dd");
                builder.AddContent(61, ObjectivesLine(MyPlanObjectiveType.SupportNeed));
                builder.CloseElement();
            }

            // Risks have no type to filter on, so the row is tested by count alone.
            if (Session.Takes(PlanHoldsRules.Kind.Risks) || A.Risks.Count > 0)
            {
                builder.AddMarkupContent(62, "<dt>Risks</dt>");
                builder.OpenElement(63, "dd");
                builder.AddContent(64, RisksLine);
                builder.CloseElement();
            }
        }

        // InactiveLine is evaluated only when IsSwitch is true, and the row is skipped when it
        // returns null, which it does when the plan holds no objectives and nothing existing would
        // end.
        if (Session.IsSwitch && InactiveLine is { } inactive)
        {
            builder.AddMarkupContent(65, "<dt>Made inactive</dt>");
            builder.OpenElement(66, "dd");
            builder.AddContent(67, inactive);
            builder.CloseElement();
        }

        builder.AddMarkupContent(68, "<dt>About me</dt>");
        builder.OpenElement(69, "dd");
        builder.AddContent(70, AboutLine);
        builder.CloseElement();
        // Closes the list; the write-up line below sits in the card body after the list, not as
        // one of its rows.
        builder.CloseElement();

        // WriteUpLine is null when nothing was drafted from the write-up, and then no span is
        // emitted.
        if (WriteUpLine is { } writeUp)
        {
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "as-ok");
            builder.AddContent(73, writeUp);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        // Closes the card body, the section and then the left column, in that order.
        builder.CloseElement();

        // ------------------------------------------------------------ Right column
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "as-col");
        builder.AddAttribute(76, "data-fill", "1");

        // The earlier review comment shows only when it has non-whitespace text; its hint falls
        // back to "From the last review" when no reviewer name is recorded and always ends with
        // the stamp of ReviewedDate.
        if (!string.IsNullOrWhiteSpace(A.ReviewComment))
        {
            builder.OpenElement(77, "section");
            builder.AddAttribute(78, "class", "as-card");
            builder.AddAttribute(79, "data-tone", "warn");
            builder.OpenComponent<DsCardHead>(80);
            builder.AddComponentParameter(81, "Title", "General manager's review notes");
            builder.AddComponentParameter(82, "Level", 3);
            builder.AddComponentParameter(83, "Rule", true);
            builder.AddComponentParameter(84, "Hint",
                (string.IsNullOrEmpty(A.ReviewedByName) ? "From the last review" : A.ReviewedByName)
                + " · " + AssessmentWords.Stamp(A.ReviewedDate));
            builder.CloseComponent();
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "as-cb");
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "as-prose");
            builder.AddContent(89, A.ReviewComment);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (GmNotes.Count > 0)
        {
            builder.OpenElement(90, "section");
            builder.AddAttribute(91, "class", "as-card");
            // A null attribute value makes Blazor leave data-tone out, so the card takes the warn
            // tone only for a reader who does not write the notes.
            builder.AddAttribute(92, "data-tone", Session.WritesGmNotes ? null : "warn");
            builder.OpenComponent<DsCardHead>(93);
            builder.AddComponentParameter(94, "Title", Session.WritesGmNotes ? "Your notes on the pages" : "Notes on the pages");
            builder.AddComponentParameter(95, "Level", 3);
            builder.AddComponentParameter(96, "Rule", true);
            // One note gives "one place"; three give "3 places".
            builder.AddComponentParameter(97, "CountWords", GmNotes.Count == 1 ? "one place" : $"{GmNotes.Count} places");
            builder.CloseComponent();
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "as-cb");
            builder.OpenComponent<AsmtGmNoteList>(100);
            builder.AddComponentParameter(101, "Session", Session);
            builder.CloseComponent();
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "as-mut");
            // The footer depends on the reader: one who writes the notes is told they return
            // read-only to the author, named by first name; anyone else is told they are read-only
            // and answered by changing the place.
            if (Session.WritesGmNotes)
            {
                builder.AddContent(104, "Each one goes back with the assessment, on the place it is about. They are read-only to ");
                builder.AddContent(105, AuthorFirstName);
                builder.AddContent(106, ".");
            }
            else
            {
                builder.AddContent(107, "Read-only. Your answer to a note is the change you make to that place — it is reviewed again from the top when you resubmit.");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(108, "section");
        builder.AddAttribute(109, "class", "as-card");
        builder.AddAttribute(110, "data-fill", "1");
        builder.OpenComponent<DsCardHead>(111);
        builder.AddComponentParameter(112, "Title", "Notes for the general manager");
        builder.AddComponentParameter(113, "Level", 3);
        builder.AddComponentParameter(114, "Rule", true);
        builder.AddComponentParameter(115, "Hint", "General manager, approves this assessment");
        builder.CloseComponent();
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "as-cb");
        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "as-fld");
        builder.AddAttribute(120, "data-fill", "1");
        builder.AddMarkupContent(121, "<label class=\"as-sr\" for=\"asmt-approver-notes\">Notes for the general manager</label>");
        builder.OpenElement(122, "textarea");
        builder.AddAttribute(123, "id", "asmt-approver-notes");
        builder.AddAttribute(124, "class", "as-ta");
        // Blazor renders a boolean attribute only when it is true, so the field is editable only
        // when the session is neither view-only nor writing GM notes; the grammar control below is
        // disabled on the same condition, and the two must be kept in step.
        builder.AddAttribute(125, "readonly", Session.IsViewOnly || Session.WritesGmNotes);
        // One-way value binding: the textarea shows NotesForApprover and oninput writes each
        // change back through SetNotes.
        builder.AddAttribute(126, "value", A.Extras.NotesForApprover);
        builder.AddAttribute(127, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetNotes));
        builder.AddAttribute(128, "placeholder", "Anything the general manager should know when they read this.");
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(129);
        builder.AddComponentParameter(130, "Value", A.Extras.NotesForApprover);
        builder.AddComponentParameter(131, "Label", "Notes for the general manager");
        builder.AddComponentParameter(132, "Disabled", Session.IsViewOnly || Session.WritesGmNotes);
        // AddComponentParameter takes an object, so the method group needs an explicit delegate
        // type before it can be passed.
        builder.AddComponentParameter(133, "Check", new Func<string, string, Task<DsGrammarProposal?>>(GrammarCheck));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(134, "<span class=\"as-mut\">Read by the general manager when they approve or return this assessment. Kept on the record either way.</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(135, "section");
        builder.AddAttribute(136, "class", "as-card");
        builder.OpenComponent<DsCardHead>(137);
        builder.AddComponentParameter(138, "Title", "Where this goes next");
        builder.AddComponentParameter(139, "Level", 3);
        builder.AddComponentParameter(140, "Rule", true);
        builder.CloseComponent();
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "as-cb");
        builder.OpenElement(143, "div");
        builder.AddAttribute(144, "class", "as-tl");
        // Each step renders a marker whose data-w is "1" when its Wait flag is set and "0"
        // otherwise, then the bold lead, a space and the rest.
        foreach (var step in NextSteps)
        {
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "as-te");
            builder.OpenElement(147, "i");
            builder.AddAttribute(148, "data-w", step.Wait ? "1" : "0");
            builder.CloseElement();
            builder.OpenElement(149, "span");
            builder.OpenElement(150, "b");
            builder.AddContent(151, step.Lead);
            builder.CloseElement();
            builder.AddContent(152, " ");
            builder.AddContent(153, step.Rest);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Stores the textarea value as a string, or null when the event carries none, then calls
    /// MarkChanged on the session; nothing here sends the notes to the API.
    /// </summary>
    private void SetNotes(ChangeEventArgs e)
    {
        A.Extras.NotesForApprover = e.Value?.ToString();
        Session.MarkChanged();
    }

    /// <summary>
    /// Adapter matching the Check parameter's signature; it passes the injected client along with
    /// the text and label.
    /// </summary>
    private Task<DsGrammarProposal?> GrammarCheck(string text, string label) =>
        AsmtGrammarCheck.RunAsync(Api, text, label);

    /// <summary>
    /// Names a block's place for its "Go to" link; a domain block uses the domain's name, falling
    /// back to "the domain" when the session finds no domain for its id, and any unlisted place
    /// reads "Review".
    /// </summary>
    private string PlaceWord(PlanAssessmentBlockDto block) => block.Place switch
    {
        AssessmentPlaces.Notes => "The write-up",
        AssessmentPlaces.Setup => "About this plan",
        AssessmentPlaces.Switch => "What carries over",
        AssessmentPlaces.AboutMe => "About me",
        AssessmentPlaces.Domain => Session.Domain(block.LifeDomainId)?.Name ?? "the domain",
        _ => "Review",
    };

    /// <summary>
    /// Digit-based count with its noun: (1, "risk", "risks") gives "1 risk", and 0 takes the
    /// plural, "0 risks".
    /// </summary>
    private static string Plural(int n, string one, string many) =>
        n == 1 ? $"1 {one}" : $"{n} {many}";

    /// <summary>
    /// Spells 0 to 7 as words, 0 as "none", and leaves every other number as digits; e.g. Word(3,
    /// true) gives "Three" and Word(12) gives "12".
    /// </summary>
    private static string Word(int n, bool capital = false)
    {
        var s = n switch
        {
            0 => "none",
            1 => "one",
            2 => "two",
            3 => "three",
            4 => "four",
            5 => "five",
            6 => "six",
            7 => "seven",
            _ => n.ToString(),
        };
        // Only the first character is raised; s is never empty here, since every branch yields at
        // least one character.
        return capital ? char.ToUpperInvariant(s[0]) + s[1..] : s;
    }

    /// <summary>
    /// True only when the objective extras hold an entry for the key whose Action is exactly
    /// "inactive"; a key with no extras counts as not ending.
    /// </summary>
    private bool Ending(string key) =>
        A.Extras.ObjectiveExtras.TryGetValue(key, out var extras) && extras.Action == "inactive";

    // ------------------------------------------------------------ What this changes

    /// <summary>
    /// The ratings, one line each with where it is going. A domain that was not
    /// rated keeps the rating it had and is recorded as not covered.
    /// </summary>
    private string RatingsLine
    {
        get
        {
            // Only rated domains are listed, in SortOrder; with none rated the whole line is the
            // fixed sentence below.
            var rated = A.Domains.Where(d => d.IsRated).OrderBy(d => d.SortOrder).ToList();
            if (rated.Count == 0) return "No domain has been rated at this review. Every domain keeps the rating it has.";

            var words = rated.Select(d =>
            {
                // Base wording from the previous rating: the same value gives "stays at", a
                // different one an arrow, none "rated"; e.g. previous 3, new 5 gives "3 → 5".
                var verb = d.PreviousRating switch
                {
                    { } prev when prev == d.NewRating => $"stays at {d.NewRating}",
                    { } prev => $"{prev} → {d.NewRating}",
                    _ => $"rated {d.NewRating}",
                };
                // A rating standing from the write-up overrides the base wording; otherwise a
                // carried value that is not stale names its checkpoint's date, and a stale one
                // keeps the base wording.
                if (AssessmentWriteUp.RatingStands(Session, d.LifeDomainId))
                {
                    verb = $"at {d.NewRating} from the write-up";
                }
                else if (d.CarriedFrom is { Stale: false } carried)
                {
                    verb = $"at {d.NewRating} from the checkpoint of {carried.DoneOn.ToStamp("d MMM")}";
                }

                // A changed target gives an arrow, e.g. previous 4 and new 6 give ", target 4 →
                // 6"; an unchanged or first target gives ", target 6"; a missing target is worded
                // apart when the rating stands from the write-up.
                var target = d.TargetRating switch
                {
                    { } t when d.PreviousTarget is { } p && p != t => $", target {p} → {t}",
                    { } t => $", target {t}",
                    _ when AssessmentWriteUp.RatingStands(Session, d.LifeDomainId) => ", with no target yet",
                    _ => ", no target",
                };
                // E.g. a domain named Health, previous 3, new 5 and an unchanged target 6 gives
                // "Health 3 → 5, target 6".
                return $"{d.Name} {verb}{target}";
            });

            // E.g. eight domains with three rated leave five, so the joined entries end with ".
            // The other 5 keep their ratings and are recorded as not covered."; with all rated the
            // line ends in a plain full stop.
            var left = A.Domains.Count - rated.Count;
            var detail = left > 0
                ? $". The other {left} keep their ratings and are recorded as not covered."
                : ".";
            return string.Join(" · ", words) + detail;
        }
    }

    /// <summary>
    /// What was drafted from the write-up and is still on the plan as drafted.
    /// Absent when nothing was drafted.
    /// </summary>
    private string? WriteUpLine
    {
        get
        {
            if (!AssessmentWriteUp.Drafted(Session)) return null;
            // Five counts of what the write-up drafted that is still held as drafted; e.g. 2 goals
            // and 1 risk give picked 3 and the first wording with its breakdown, and all zeros
            // give the second wording.
            var (goals, supports, risks, keys, actions) = AssessmentWriteUp.StillHeld(Session);
            var picked = goals + supports + risks + keys + actions;
            return picked != 0
                ? $"Raldalio drafted {picked} of these from the write-up · " +
                  $"{AssessmentWriteUp.Breakdown(goals, supports, risks, keys, actions)}. " +
                  "Nothing here is waiting on a confirmation."
                : "Raldalio drafted from the write-up, and nothing it wrote is still on the plan as it wrote it.";
        }
    }

    /// <summary>
    /// What a block says, except for a domain with no target whose rating was
    /// proposed from the write-up: there it says that the target is a decision
    /// the write-up does not make.
    /// </summary>
    private string BlockBody(PlanAssessmentBlockDto b)
    {
        // Only a domain-level block (no objective or risk key) qualifies, and only when the
        // session's domain has no target and its rating stands from the write-up; every other
        // block returns its own Body.
        if (b.LifeDomainId is { } domain && b.ObjectiveKey is null && b.RiskKey is null
            && Session.Domain(domain) is { TargetRating: null } d
            && AssessmentWriteUp.RatingStands(Session, domain))
        {
            return $"{d.Name} has no target set — Raldalio proposed where {Session.FirstName} is now " +
                   $"from the write-up. What {Session.FirstName} is aiming for is a decision it does not make.";
        }
        return b.Body;
    }

    /// <summary>
    /// Who supports the person in each of the domains this covers.
    /// </summary>
    private string SupportLine
    {
        get
        {
            // AskedDomains decides which domains are asked who gives support; with none, the
            // wording depends on whether this is a checkpoint.
            var domains = PlanAssessmentSubmitRules.AskedDomains(A).ToList();
            if (domains.Count == 0)
            {
                return Session.IsCheckpoint
                    ? "This checkpoint has not worked in any domain yet, so nothing is asked here."
                    : "No domain is in this assessment.";
            }

            // Any domain still at None takes priority over the other wordings; e.g. one of four
            // unanswered gives "Not chosen on 1 domain of 4."
            var unanswered = domains.Count(d => d.SupportSource == MyPlanDomainSupportSource.None);
            if (unanswered > 0)
                return $"Not chosen on {Plural(unanswered, "domain", "domains")} of {domains.Count}.";

            // Counts domains whose source is neither None nor VelneRex; e.g. two of five give
            // "Answered on 5 domains; somebody other than us supports … in 2.", and zero falls
            // through to the last wording.
            var others = domains.Count(d => d.SupportSource is not
                (MyPlanDomainSupportSource.None or MyPlanDomainSupportSource.VelneRex));
            if (others != 0)
                return $"Answered on {Plural(domains.Count, "domain", "domains")}; " +
                       $"somebody other than us supports {Session.FirstName} in {others}.";

            return $"Answered on {Plural(domains.Count, "domain", "domains")}; " +
                   $"nobody but us supports {Session.FirstName} in any of them.";
        }
    }

    private string ObjectivesLine(MyPlanObjectiveType type)
    {
        // Only objectives of this type whose domain is in the assessment count; an empty set gives
        // the type's noun, e.g. "No goals." in whatever form Noun returns.
        var items = A.Objectives.Where(o => o.ObjectiveType == type
            && PlanAssessmentSubmitRules.InAssessment(A, o.LifeDomainId)).ToList();
        if (items.Count == 0) return $"No {AssessmentWords.Noun(type, true)}.";

        // Counted per event, with every kind of ending counted together.
        var events = items.Select(o => AssessmentWords.ReviewEvent(A, o))
            .GroupBy(e => e.StartsWith("Ended") ? "Ended" : e)
            .Select(g => $"{g.Count()} {g.Key.ToLowerInvariant()}");

        // GroupBy keeps keys in first-seen order and keys are lowercased, so events "Updated",
        // "Ended early", "Updated", "Ended" would give "2 updated, 2 ended."
        var line = string.Join(", ", events) + ".";
        var added = items.Count(o => o.IsNew);
        // Only goals get the note on new items: with no agreement needed they become Active at
        // finalising, otherwise they wait for the signature; e.g. 3 new goals give "The 3 new ones
        // …".
        if (added > 0 && type == MyPlanObjectiveType.Objective)
            line += A.NeedsNoAgreement
                ? added == 1
                    ? " The new one becomes Active when the plan is finalised."
                    : $" The {added} new ones become Active when the plan is finalised."
                : added == 1
                    ? " The new one waits for the service agreement signature."
                    : $" The {added} new ones wait for the service agreement signature.";
        // line always ends in a full stop, so it is never empty; only its first letter is raised,
        // undoing the lowercase key at the start.
        return char.ToUpperInvariant(line[0]) + line[1..];
    }

    private string RisksLine
    {
        get
        {
            // Only risks whose domain is in the assessment count; groups keep the first-seen order
            // of actions, e.g. two added then one resolved give "2 new, 1 resolved."
            var risks = A.Risks.Where(r => PlanAssessmentSubmitRules.InAssessment(A, r.LifeDomainId)).ToList();
            if (risks.Count == 0) return "No risks.";

            // One count per action rather than one line per risk.
            var words = risks.GroupBy(r => r.Action)
                .Select(g =>
                    g.Key switch
                    {
                        MyPlanAssessmentRiskAction.Added => $"{g.Count()} new",
                        MyPlanAssessmentRiskAction.Updated => $"{g.Count()} updated",
                        MyPlanAssessmentRiskAction.Resolved => $"{g.Count()} resolved",
                        _ => $"{g.Count()} no change",
                    });

            var line = string.Join(", ", words) + ".";
            return char.ToUpperInvariant(line[0]) + line[1..];
        }
    }

    /// <summary>
    /// What approval makes inactive. When the new support type holds no goals,
    /// every existing goal, support need and risk does.
    /// </summary>
    private string? InactiveLine
    {
        get
        {
            // Only existing items can be made inactive; items added in this review are left out of
            // both counts.
            var goals = A.Objectives.Where(o => !o.IsNew).ToList();
            var risks = A.Risks.Where(r => !r.IsNew).ToList();

            // When the plan will hold no objectives every existing item ends whatever its extras
            // say, and with none at all the method returns null so no row shows; e.g. 3 goals and
            // 0 risks give "…'s 3 goals and support needs and 0 risks all become inactive …".
            if (!Session.HoldsObjectives)
            {
                if (goals.Count == 0 && risks.Count == 0) return null;
                return $"{Session.FirstName}'s {Plural(goals.Count, "goal or support need", "goals and support needs")} and " +
                       $"{Plural(risks.Count, "risk", "risks")} all become inactive on approval. " +
                       $"{AssessmentWords.SupportTypeName(A.Extras.SupportType)} holds none of them, " +
                       "and they stay readable on the last plan.";
            }

            // Otherwise only items whose extras mark them inactive count; e.g. 1 goal and 2 risks
            // give "1 goal or support need and 2 risks become inactive on approval, …".
            var endingGoals = goals.Count(o => Ending(o.Key));
            var endingRisks = risks.Count(r => Ending(r.Key));
            if (endingGoals + endingRisks == 0) return "Nothing is made inactive.";

            return $"{Plural(endingGoals, "goal or support need", "goals and support needs")} and " +
                   $"{Plural(endingRisks, "risk", "risks")} become inactive on approval, " +
                   "and stay readable on the last plan.";
        }
    }

    /// <summary>
    /// How many of the About me sections are written or carried, and which are
    /// left empty.
    /// </summary>
    private string AboutLine
    {
        get
        {
            // A section is missing when its text is blank and it is not marked unchanged; kept is
            // every other section.
            var missing = AssessmentAboutMe.All
                .Where(s => string.IsNullOrWhiteSpace(Session.AboutMeText(s.Key))
                         && !A.Extras.AboutMeUnchanged.Contains(s.Key))
                .Select(s => s.Label)
                .ToList();
            var kept = AssessmentAboutMe.All.Count - missing.Count;

            if (missing.Count == 0)
                return "All seven sections are written or carried unchanged.";

            // At a checkpoint missing sections stay as the plan has them rather than being empty;
            // e.g. 2 kept and 5 missing give "Two of the seven sections are written or confirmed
            // here. The other five stay as …'s plan has them."
            if (Session.IsCheckpoint)
                return kept == 0
                    ? "Nothing is changed here. All seven sections stay as " + Session.FirstName + "'s plan has them."
                    : $"{Word(kept, capital: true)} of the seven sections {(kept == 1 ? "is" : "are")} written or confirmed here. " +
                      $"The other {Word(missing.Count)} {(missing.Count == 1 ? "stays" : "stay")} as {Session.FirstName}'s plan has {(missing.Count == 1 ? "it" : "them")}.";

            // Joins labels with commas and a final "and": A, B, C give "A, B and C"; a single
            // label is used as is. With none kept, Word gives "None of the seven sections are …".
            var empty = missing.Count == 1 ? missing[0] : string.Join(", ", missing.Take(missing.Count - 1)) + " and " + missing[^1];
            return $"{Word(kept, true)} of the seven sections {(kept == 1 ? "is" : "are")} written or carried unchanged. " +
                   $"{Word(missing.Count, true)} {(missing.Count == 1 ? "is" : "are")} empty — {empty}.";
        }
    }

    // -------------------------------------------- Where this goes next

    private IReadOnlyList<NextStep> NextSteps
    {
        get
        {
            var first = Session.FirstName;

            // After approval the steps turn on ReadyToFinalise: not ready gives three steps, the
            // last two waiting; ready gives two steps with none waiting, the second worded by
            // NeedsNoAgreement.
            if (A.Status == MyPlanAssessmentStatus.Approved)
            {
                if (!A.ReadyToFinalise)
                    return new NextStep[]
                    {
                        new(false, "It was approved.", "Ratings, risks, About me and the changes to live goals are on the plan."),
                        new(true, "New goals wait for the service agreement to be signed.", "They read Pending until then, and support workers cannot see them."),
                        new(true, "Edits to live goals go through when you make them live.", "No second approval, and nothing new can be added."),
                    };

                return new NextStep[]
                {
                    new(false, "It was approved.", "Ratings, risks, About me and the changes to live goals are on the plan."),
                    A.NeedsNoAgreement
                        ? new(false, "A checkpoint needs no new service agreement.", "The one in place stands. Finalise the plan and the new goals become Active.")
                        : new(false, "The service agreement is signed.", "Finalise the plan and the new goals become Active."),
                };
            }

            // Before approval, a plan that holds no objectives gets four steps that leave goals
            // out entirely.
            if (!Session.HoldsObjectives)
            {
                var goalSteps = new NextStep[]
                {
                    new(false, "You submit it.", first + "'s plan does not change yet."),
                    new(true, $"{Session.ReviewerWord} reads it and approves or returns it.", "If it is returned, the comment comes back here and the assessment reopens where you left it."),
                    new(true, "On approval the plan takes the changes.", "The ratings, the targets, who supports " + first + " in each domain, and About me. Nothing else on the plan moves."),
                    new(true, first + " sees the new About me on the phone.", "It is read-only there. About me is only ever written in an assessment."),
                };
                return goalSteps;
            }

            // Otherwise four steps, the last chosen by NeedsNoAgreement: finalised straight after
            // approval, or held until the agreement is signed.
            return new NextStep[]
            {
                new(false, "You submit it.", first + "'s plan does not change yet, and neither do the goals."),
                new(true, $"{Session.ReviewerWord} reads it and approves or returns it.", "If it is returned, the comment comes back here and the assessment reopens where you left it."),
                new(true, "On approval, what is already live takes the changes.", "Ratings, risks, About me, routines, and every change or ending to a live goal."),
                A.NeedsNoAgreement
                    ? new(true, "New goals become Active when the plan is finalised.", "A checkpoint makes no new service agreement, so it is finalised as soon as it is approved. Until then they read Pending.")
                    : new(true, "New goals wait for the service agreement to be signed.", "They read Pending until then; support workers see them on the first shift after it is signed."),
            };
        }
    }

    /// <summary>
    /// Wait sets the data-w marker to "1"; Lead is rendered bold, followed by a space and Rest.
    /// </summary>
    private sealed record NextStep(bool Wait, string Lead, string Rest);
}
