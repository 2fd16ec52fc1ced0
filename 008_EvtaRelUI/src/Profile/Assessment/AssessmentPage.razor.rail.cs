/*
 * Holds the page's small button handlers and the static builders that turn an AssessmentSession
 * into the rail, the footer and the back and next moves. The handlers mostly set one field, or
 * pass on to ReopenAsync, HoldAsync or OpenFlow, which do the server work. The builders read the
 * session's Place, Assessment, Blocks and GM notes, and only GoBack moves the session. RailGroups
 * and FootWhere order domains the same way, by SortOrder, so the rail and the footer agree on
 * where the person is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Plan;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using EvtaRel.UI.Profile.Assessment.Domain;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Assessment;

/// <summary>
/// The page's handlers for its buttons and banners.
/// </summary>
public partial class AssessmentPage : ComponentBase, IAsyncDisposable
{
    /// <summary>Hide the alert band.</summary>
    void DismissAlertBand() => _alertBandHidden = true;

    /// <summary>Pin or unpin the rail's compact mode.</summary>
    void ToggleRailCompact() => _railCompact = !_railCompact;

    /// <summary>Dismiss the note about restored work.</summary>
    void DismissHeldNote()
    {
        // Clears the note that the held-copy restore leaves, without touching the local copy
        // itself.
        _heldNote = null;
    }

    /// <summary>
    /// Asks for the lock outright; a failure from the reopen lands in _failure rather than the
    /// overlay.
    /// </summary>
    Task ReopenTakingOverAsync() => ReopenAsync(true);

    /// <summary>
    /// Taking and releasing the review both go through HoldAsync, which saves dirty edits first and
    /// stops the hand-over if that save fails, then reopens to read who holds the lock now.
    /// </summary>
    Task TakeReviewAsync() => HoldAsync(PlanReviewHoldAct.Take);

    Task ReleaseReviewAsync() => HoldAsync(PlanReviewHoldAct.Release);

    /// <summary>
    /// Each opener only sets _flow by name with an empty second value. FlowDoneAsync then reopens
    /// taking over on "taken", and drops the lock flag and notifies the session on a submit,
    /// approve, return, liven or finalise outcome.
    /// </summary>
    void OpenTakeReview() => OpenFlow("take-review");

    void OpenReturn() => OpenFlow("return");

    void OpenApprove() => OpenFlow("approve");

    void OpenLiven() => OpenFlow("liven");

    void OpenFinaliseDirect() => OpenFlow("finalise-direct");

    void OpenSubmit() => OpenFlow("submit");
}

public partial class AssessmentPage
{
    /// <summary>
    /// A titled block of rail rows, yielded in display order.
    /// </summary>
    sealed record RailGroup(string Name, List<RailRow> Rows);

    /// <summary>
    /// Kind is "num" for numbered steps, "mark" for rows showing a done mark, and "sub" for the two
    /// parts under an open domain. Number is set only on "num" rows, Count is a short summary line,
    /// and Notes counts the general manager's notes in that place.
    /// </summary>
    sealed record RailRow(string Label, AssessmentPlace Place, bool On, string Kind, string? Number = null,
        bool Done = false, bool Sub = false, string? Count = null, int Notes = 0);

    /// <summary>
    /// Joins step, About me key and domain id with '|'; a place with no About me key and domain 7
    /// in the Domain step gives "Domain||7".
    /// </summary>
    static string StepKey(AssessmentPlace place) => $"{place.Step}|{place.AboutKey}|{place.DomainId}";

    /// <summary>
    /// The conversation's shape, written down once so the rail and the footer can never
    /// disagree about where somebody is or what is left.
    /// </summary>
    static IEnumerable<RailGroup> RailGroups(AssessmentSession s)
    {
        // The rail-level place, so a goal or routine page inside a domain still lights that
        // domain's row.
        var here = s.Place.RailPlace;
        // One counter runs across all groups, and groups without numbered rows still bump it.
        // Without a switch or About me open, the rows number 1 and 2, About me 3, Domains 4 and
        // Review 5; a switch step pushes Review to 6.
        var number = 0;
        // Read once and counted per row below.
        var notes = AssessmentGmNotes.List(s);

        var conversation = new List<RailRow>
        {
            new("The write-up", new AssessmentPlace(AssessmentStep.Notes), here.Step == AssessmentStep.Notes, "num", (++number).ToString()),
            new("About this plan", new AssessmentPlace(AssessmentStep.Setup), here.Step == AssessmentStep.Setup, "num", (++number).ToString()),
        };
        // Only a change of support type has a step for what carries over.
        if (s.IsSwitch)
        {
            // Takes the next number, so every later step moves up by one.
            conversation.Add(new RailRow("What carries over", new AssessmentPlace(AssessmentStep.Switch), here.Step == AssessmentStep.Switch, "num", (++number).ToString()));
        }

        var about = AssessmentAboutMe.All;
        var inAbout = here.Step == AssessmentStep.About;
        // Collapsed, the single row points at the first section, about[0].
        if (!inAbout)
        {
            // About me is one row until somebody is in it.
            conversation.Add(new RailRow("About me", new AssessmentPlace(AssessmentStep.About, about[0].Key), false, "num", (++number).ToString(),
                Notes: notes.Count(x => x.IsAbout)));
        }

        yield return new RailGroup("The conversation", conversation);

        // The open About me group takes the number its collapsed row would have had, so Review
        // keeps the same number either way.
        if (inAbout)
        {
            // The whole list only while somebody is somewhere in it.
            number++;
            // A section counts as done when its text is not blank or it is ticked as unchanged;
            // its notes are matched by PlanGmNotes.AboutKey.
            yield return new RailGroup("About me", about.Select(x => new RailRow(x.RailName,
                new AssessmentPlace(AssessmentStep.About, x.Key), here.AboutKey == x.Key,
                "mark", null,
                !string.IsNullOrWhiteSpace(s.AboutMeText(x.Key))
                    || s.Assessment.Extras.AboutMeUnchanged.Contains(x.Key),
                true,
                Count: null,
                Notes: notes.Count(note => note.Key == PlanGmNotes.AboutKey(x.Key)))).ToList());
        }

        var ratings = new List<RailRow>();
        // A domain is done only when rated and its carried rating is not stale; a domain with no
        // CarriedFrom counts as not stale.
        foreach (var domain in s.Assessment.Domains.OrderBy(d => d.SortOrder))
        {
            var id = domain.LifeDomainId;
            bool on = here.Step == AssessmentStep.Domain && here.DomainId == id;
            ratings.Add(new RailRow(
                domain.Name,
                new AssessmentPlace(AssessmentStep.Domain, DomainId: id),
                on,
                "mark",
                null,
                domain.IsRated && !(domain.CarriedFrom?.Stale ?? false),
                false,
                Count: s.HoldsObjectives ? HoldLine(s, id) : null,
                Notes: notes.Count(x => x.DomainId == id)));
            // The open domain shows its two parts beneath it.
            if (on && s.HoldsObjectives)
            {
                // Both sub-rows share the domain id, and only the running one sets Part. Notes
                // split between them on IsRecord.
                ratings.Add(new RailRow("Overview",
                    new AssessmentPlace(AssessmentStep.Domain, DomainId: id),
                    here.Part == DomainPart.Overview, "sub", null, false, true,
                    Notes: notes.Count(note => note.DomainId == id && !note.IsRecord)));
                ratings.Add(new RailRow(Capital(RunningName(s)),
                    new AssessmentPlace(AssessmentStep.Domain, DomainId: id, Part: DomainPart.Running),
                    here.Part == DomainPart.Running, "sub", null, false, true,
                    Notes: notes.Count(note => note.DomainId == id && note.IsRecord)));
            }
        }
        // With no domains the group is left out and not counted, so Review's number drops by one.
        if (ratings.Count > 0)
        {
            number++;
            yield return new RailGroup("Domains", ratings);
        }

        // Only blocks coded PLAN_KIND_REQUIRED feed Review's summary, their titles joined with " ·
        // ".
        var required = s.Blocks.Where(b => b.Code == "PLAN_KIND_REQUIRED").Select(b => b.Title).ToList();
        yield return new RailGroup("Finish", new List<RailRow>
        {
            new("Review and submit", new AssessmentPlace(AssessmentStep.Review),
                here.Step == AssessmentStep.Review, "num", (++number).ToString(),
                Count: required.Count > 0 ? string.Join(" · ", required) : null),
        });
    }

    /// <summary>
    /// What a domain's row on the rail says about its record: the counts that are not zero,
    /// or nothing.
    /// </summary>
    static string? HoldLine(AssessmentSession s, int lifeDomainId)
    {
        // Goals and support needs come from Objectives by type; risks come from Risks.
        var goals = s.Assessment.Objectives.Count(o => o.LifeDomainId == lifeDomainId && o.ObjectiveType == MyPlanObjectiveType.Goal);
        var support = s.Assessment.Objectives.Count(o => o.LifeDomainId == lifeDomainId && o.ObjectiveType == MyPlanObjectiveType.SupportNeed);
        var risks = s.Assessment.Risks.Count(r => r.LifeDomainId == lifeDomainId);

        // OfType drops the nulls from zero counts: 2 goals, no support needs and 1 risk give "2
        // goals · 1 risk".
        var parts = new[] { CountWords(goals, "goal", "goals"), CountWords(support, "support need", "support needs"), CountWords(risks, "risk", "risks") }.OfType<string>().ToList();
        return parts.Count > 0 ? string.Join(" · ", parts) : null;
    }

    /// <summary>
    /// Only 1 takes the singular and only 0 gives nothing; any other value, negatives included,
    /// uses the plural.
    /// </summary>
    internal static string? CountWords(int n, string one, string many) => n switch
    {
        1 => $"1 {one}",
        0 => null,
        _ => $"{n} {many}",
    };

    /// <summary>
    /// Without launch data, the previous support type is found by matching each known kind's
    /// display name to the last plan's display text, or is null when there is no history or no
    /// match.
    /// </summary>
    string? PreviousSupportType =>
        _launch is null
            ? PlanSupportTypes.All.FirstOrDefault(k => AssessmentWords.SupportTypeName(k) == _plan?.History.LastOrDefault()?.SupportTypeDisplay)
            : _launch.PreviousSupportType;

    /// <summary>The button back to the plan.</summary>
    RenderFragment BackToPlanButton => builder =>
    {
        // Fixed sequence numbers 16 to 18 identify these frames to the render tree builder.
        builder.OpenComponent<DsButtonControl>(16);
        builder.AddComponentParameter(17, "Label", "Back to the plan");
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, GoToPlan));
        builder.CloseComponent();
    };

    /// <summary>What a domain's running part holds, in words: goals, support, risks.</summary>
    static string RunningName(AssessmentSession s)
    {
        var a = s.Assessment;
        var parts = new List<string>(3);
        // A kind is named when the session takes it or the assessment already holds one, so
        // records that exist stay named.
        if (s.Takes(PlanHoldsRules.Kind.Goal) || a.Objectives.Any(o => o.ObjectiveType == MyPlanObjectiveType.Goal))
        {
            parts.Add("goals");
        }
        if (s.Takes(PlanHoldsRules.Kind.SupportNeed) || a.Objectives.Any(o => o.ObjectiveType == MyPlanObjectiveType.SupportNeed))
        {
            parts.Add("support");
        }
        if (s.Takes(PlanHoldsRules.Kind.Risk) || a.Risks.Count > 0)
        {
            parts.Add("risks");
        }
        // When nothing is taken or held, all three are named.
        return parts.Count != 0 ? PlanHoldsRules.And(parts) : "goals, support and risks";
    }

    /// <summary>
    /// An empty string comes back unchanged, with no index taken.
    /// </summary>
    static string Capital(string words) =>
        words.Length != 0 ? char.ToUpperInvariant(words[0]) + words[1..] : words;

    /// <summary>
    /// Mirrors GoBack: any domain sub-page can go back, and the list page only when a previous
    /// place exists.
    /// </summary>
    static bool CanGoBack(AssessmentSession s) =>
        s.Place.Page != DomainPage.List || s.PreviousPlace is not null;

    static void GoBack(AssessmentSession s)
    {
        // From a path or routine page, back goes to its item. The page is a support need only when
        // the objective is one, and a goal otherwise, including when the objective is not found.
        // SubKey is cleared.
        if ((s.Place.Page is DomainPage.Path or DomainPage.Routine) && s.Place.ItemKey is not null)
        {
            var objective = s.Objective(s.Place.ItemKey);
            s.GoTo(s.Place with
            {
                Page = objective?.ObjectiveType == MyPlanObjectiveType.SupportNeed ? DomainPage.SupportNeed : DomainPage.Goal,
                SubKey = null,
            });
            return;
        }
        // Any other sub-page goes back to the domain's rail place.
        if (s.Place.Page != DomainPage.List)
        {
            s.GoTo(s.Place.RailPlace);
            return;
        }
        // On the list page, back goes to the previous place, and with none nothing moves.
        if (s.PreviousPlace is { } previous)
        {
            s.GoTo(previous);
        }
    }

    /// <summary>
    /// Any step not listed is named "Initial onboarding".
    /// </summary>
    static string PlaceName(AssessmentSession s, AssessmentPlace place) => place.Step switch
    {
        AssessmentStep.Notes => "The write-up",
        AssessmentStep.Setup => "About this plan",
        AssessmentStep.Switch => "What carries over",
        AssessmentStep.About => AssessmentAboutMe.Find(place.AboutKey)?.RailName ?? "About me",
        AssessmentStep.Domain => s.Domain(place.DomainId)?.Name ?? "Domain",
        AssessmentStep.Review => "Review and submit",
        _ => "Initial onboarding",
    };

    /// <summary>
    /// Only the steps without sections or domains get a part from AssessmentParts.Here; About me
    /// and domains get none.
    /// </summary>
    static (AssessmentParts.Part, int, int)? OneStripPart(AssessmentSession s) =>
        s.Place.Step is AssessmentStep.Notes or AssessmentStep.Setup or AssessmentStep.Switch or AssessmentStep.Review
            ? AssessmentParts.Here(s)
            : null;

    static string StartedLine(PlanAssessmentDto a) =>
        $"{AssessmentWords.TypeName(a.AssessmentType)} · {AssessmentWords.SupportTypeName(a.Extras.SupportType)} · started {AssessmentWords.Stamp(a.DateCreated)}"
        + (a.AuthorName is { Length: > 0 } author ? " by " + author : string.Empty);

    /// <summary>The next record after the open goal, support need or risk, or none.</summary>
    static DomainWalk.Stop? NextRecord(AssessmentSession s) =>
        s.Place is
        {
            // Only a goal, support need or risk page inside a domain has a next record.
            Step: AssessmentStep.Domain,
            DomainId: { } domainId,
            ItemKey: { } itemKey,
            Page: DomainPage.Goal or DomainPage.SupportNeed or DomainPage.Risk,
        }
            ? DomainWalk.Next(DomainWalk.Stops(s, domainId, itemKey), itemKey)
            : null;

    static string NextLabel(AssessmentSession s, AssessmentPlace next)
    {
        var here = s.Place.RailPlace;
        // A next place in the same domain is named by what its running part holds; anywhere else,
        // by the place's name.
        return next.Step == AssessmentStep.Domain && here.Step == AssessmentStep.Domain && next.DomainId == here.DomainId
            ? "Next: " + RunningName(s)
            : "Next: " + PlaceName(s, next);
    }

    /// <summary>Where the person is, for the footer.</summary>
    static string FootWhere(AssessmentSession s)
    {
        var here = s.Place;
        if (here.Step == AssessmentStep.About)
        {
            var sections = AssessmentAboutMe.All.ToList();
            // FindIndex gives -1 for an unknown key, so the position reads 0; the third of eight
            // sections reads "3 of 8".
            var at = sections.FindIndex(x => x.Key == here.AboutKey) + 1;
            return $"About me — {PlaceName(s, here)}, {at} of {sections.Count}";
        }
        if (here.Step == AssessmentStep.Domain)
        {
            // Sorted like the rail, so "domain 2 of 5" matches the rail's second domain row.
            var domains = s.Assessment.Domains.OrderBy(d => d.SortOrder).ToList();
            var at = domains.FindIndex(d => d.LifeDomainId == here.DomainId) + 1;
            var part = here.Part == DomainPart.Running ? RunningName(s) : "overview";
            return $"{PlaceName(s, here)} — {part}, domain {at} of {domains.Count}";
        }
        return PlaceName(s, here);
    }

    /// <summary>What the step needs before the assessment can be submitted, for the footer.</summary>
    static string FootRule(AssessmentSession s) => s.Place.Step switch
    {
        AssessmentStep.Notes => "Written once. One press drafts the plan from it, and the assessment is where you read it.",
        AssessmentStep.Setup => "At least one way the voice was captured, and who helped if somebody else gave any of it.",
        AssessmentStep.Switch => "Nothing carries forward by itself on a change of support type.",
        AssessmentStep.Domain => s.Place.Part == DomainPart.Running ? RunningRule(s) : OverviewRule(s),
        AssessmentStep.Review => s.IsApproverMode
            ? "Approving makes this the live plan. Returning sends it back with your comment."
            : s.IsApproved && s.Assessment.ReadyToFinalise
                ? "Finalising makes the new goals Active. Nothing can be added."
                : s.IsApproved
                    ? "Edits to goals already live go through when you make them live. Nothing can be added."
                    : s.NoReviewerWords is not null
                        ? "Nobody can review this plan yet. Before you submit says what to do."
                        : "You can submit once everything outstanding is cleared.",
        AssessmentStep.About => s.IsCheckpoint
            ? "A checkpoint carries About me forward. Edit only what the checkpoint is about."
            : "Every section is written, or ticked as unchanged, before this can be submitted.",
        _ => "What this assessment contains is not designed yet. Five questions are open on it.",
    };

    /// <summary>
    /// A checkpoint's wording wins over the coverage rule.
    /// </summary>
    static string OverviewRule(AssessmentSession s)
    {
        if (s.IsCheckpoint)
        {
            return "A checkpoint does only the domains relevant to it. Left alone, this one keeps the rating it has. "
                + "If you rate it, give both ratings. If you rate it or change anything in it, who supports "
                + s.FirstName + " is needed.";
        }
        // Required only when the open domain's Coverage is Required; a domain not found reads as
        // optional.
        var required = s.Assessment.Domains.FirstOrDefault(d => d.LifeDomainId == s.Place.DomainId)?.Coverage
            == PlanDomainCoverage.Required;
        return (required
                ? "Required for this client's services. Both ratings and who supports " + s.FirstName + " are needed before this can be submitted."
                : "Optional for this client's services. Who supports " + s.FirstName + " is needed. If you rate it, give both ratings.")
            + CarryRule(s);
    }

    /// <summary>
    /// Carry-over is only said for a comprehensive assessment with a positive month count.
    /// </summary>
    static string CarryRule(AssessmentSession s) =>
        s.Assessment.AssessmentType == MyPlanAssessmentType.Comprehensive
        && s.Assessment.CheckpointCarryMonths is { } months && months > 0
            ? " A rating from a checkpoint in the last " + PlanCycleRules.MonthsLabel(months) + " carries over."
            : string.Empty;

    static string RunningRule(AssessmentSession s)
    {
        // No objective words means the client's services use neither goals nor support needs.
        if (PlanHoldsRules.ObjectiveWords(s.Holds) is not { } words)
        {
            return "Goals and support needs are not used for this client's services, so no rating needs one.";
        }
        var ratings = s.Assessment.ObjectiveRatings;
        // Ratings are listed in ascending order, so ratings 3 and 1 are passed as [1, 3].
        return ratings is { Count: > 0 }
            ? $"A rating of {PlanCoverageRules.OrList(ratings.Order().ToList())} needs {words} against it."
            : "No rating on this assessment needs " + words + " against it.";
    }
}
