/*
 * Builds the explanatory text shown in the assessment flow drawer and records the choice made on a
 * single item. Blocks picks a set of titled Group entries according to Request.Flow, composing
 * them from helpers such as GoalsSendLine and AboutAndRestLines, which count A's domains,
 * objectives and risks filtered through InIt. NotesFact, AboutFact and HoldsFact produce short
 * status phrases, and Days shortens an elapsed time. Decide reads the pending pick and form fields
 * (_pick, _review, _closing, _reopenReason, _reopenNote), writes them into the item's extras and
 * its risk or objective, then marks the session changed.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Application.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Services;
using EvtaRel.UI.Profile.Assessment.Controls;
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.Text.RegularExpressions;

namespace EvtaRel.UI.Profile.Assessment.Flows;

/// <summary>
/// The assessment flows in one drawer, routed by Request.Flow.
/// </summary>
public partial class AsmtFlowDrawer
{
    /// <summary>
    /// Decides membership by the objective's life domain only, so it can be passed directly to
    /// Count and Where over goals and needs.
    /// </summary>
    private bool InIt(PlanAssessmentObjectiveDto o) => PlanAssessmentSubmitRules.InAssessment(A, o.LifeDomainId);

    /// <summary>
    /// Each flow name maps to its own fixed layout. An unrecognised flow falls through to an empty
    /// list, as do submit and finalise-direct while Refused is set, so the drawer shows no blocks
    /// in those cases.
    /// </summary>
    private IReadOnlyList<Group> Blocks
    {
    get
    {
        // Only the liven flow reads this count of new objectives.
        var newCount = A.Objectives.Count(o => o.IsNew);

        // Request is asserted non-null here and reused without the operator in the later branches.
        if (Request!.Flow == "submit")
        {
            return Refused ? Array.Empty<Group>() : new[]
            {
                new Group($"What this sends",
                [
                    $"{Count(A.Domains.Count, "domain", "domains")}, {A.Domains.Count(d => d.IsRated)} rated, with the writing under each",
                    GoalsSendLine,
                    $"{Count(Needs.Count(InIt), "support need", "support needs")} and {Count(A.Risks.Count(r => PlanAssessmentSubmitRules.InAssessment(A, r.LifeDomainId)), "risk", "risks")}",
                    .. AboutAndRestLines,
                ]),
                new Group("Where this goes next", new[]
                {
                    $"{Session!.ReviewerWord} reads it and approves or returns it. {Session.FirstName}'s plan does not change yet.",
                    "If it is returned, the comment comes back here and the draft reopens where you left it."
                })
            };
        }

        if (Request!.Flow == "finalise-direct")
        {
            return Refused ? Array.Empty<Group>() : new[]
            {
                new Group("What goes live",
                [
                    $"{Count(A.Domains.Count, "domain", "domains")}, {A.Domains.Count(d => d.IsRated)} rated, with the writing under each",
                    GoalsSendLine,
                    $"{Count(Needs.Count(InIt), "support need", "support needs")} and {Count(A.Risks.Count(r => PlanAssessmentSubmitRules.InAssessment(A, r.LifeDomainId)), "risk", "risks")}",
                    .. AboutAndRestLines,
                ])
            };
        }

        if (Request.Flow == "take-review")
        {
            return new[] { new Group($"What happens to {HolderFirst}",
                new[] { "Their window cannot save again: the next save is refused and says who took it", "Anything they have not saved is lost", "Their notes stay on the record, under their name" }) };
        }

        if (Request.Flow == "approve")
        {
            // Only objectives that were already live and whose review event begins with "Ended"
            // count as endings. New objectives are reported separately as pending.
            var endOutcomes = A.Objectives.Where(o => !o.IsNew && AssessmentWords.ReviewEvent(A, o).StartsWith("Ended")).ToList();
            // With exactly one ending, the prefix "Ended — " is sliced off the review event so
            // that only the outcome wording follows "ending as". Two or more endings are reduced
            // to a count.
            var endSentence = endOutcomes.Count == 0 ? "Changes to goals that are already live"
                : endOutcomes.Count == 1 ? $"Changes to goals that are already live, including {Quote(endOutcomes[0].Statement)} ending as {AssessmentWords.ReviewEvent(A, endOutcomes[0])["Ended — ".Length..]}"
                : $"Changes to goals that are already live, including {Count(endOutcomes.Count, "ending", "endings")}";
            var lines = new List<string> { $"The {Count(A.Domains.Count(d => d.IsRated), "domain rating", "domain ratings")} and the writing under {(A.Domains.Count(d => d.IsRated) == 1 ? "it" : "them")}", "About me, and the risks and routines", endSentence };
            var groups = new List<Group> { new("Goes live when you approve", lines) };
            var pending = A.Objectives.Where(o => o.IsNew).ToList();
            if (pending.Count > 0)
            {
                // The heading names what the pending items wait for, which depends on whether A
                // needs no agreement. Wait: true marks this group apart from the one that goes
                // live.
                groups.Add(new Group(A.NeedsNoAgreement ? "Waits for the plan to be finalised" : "Waits for the service agreement signature",
                    new[] { pending.Count == 1 ? $"1 new {AssessmentWords.Noun(pending[0].ObjectiveType)} — {Quote(pending[0].Statement)} — stays Pending until {Until}" : $"{pending.Count} new goals and support needs stay Pending until {Until}",
                        pending.Count == 1 ? "Support workers cannot see it, or journal against it, until then" : "Support workers cannot see them, or journal against them, until then" }, Wait: true));
            }
            return groups;
        }

        if (Request.Flow == "liven")
        {
            // When A is ready to finalise, only the new goals are described. Otherwise edits and
            // reopened ended objectives can go live, with each reopen's reason text, while new
            // goals stay pending in a second group marked Wait.
            return A.ReadyToFinalise ? new[] { new Group("What finalising does", new[] { $"{Count(newCount, "new goal becomes Active and appears", "new goals become Active and appear")} on the phone", "Support workers see them on their next shift" }) }
                : new[] { new Group("What would go live", [ $"Every edit made since approval to goals, support needs and risks already live", .. Reopens.Select(o => $"{Quote(o.Statement)}, reopened — {PlanReopenReasons.Reads(Extras(o)?.ReopenReason, Extras(o)?.ReopenNote)}") ]), new Group("What cannot go live yet", new[] { $"{Count(newCount, "new goal stays", "new goals stay")} Pending until the service agreement is signed", "A new goal cannot be added to an approved plan at all" }, Wait: true) };
        }

        if (Request.Flow == "remove")
        {
            return new[] { new Group("Nothing else is affected",
                new[] { ItemRisk != null ? "No safeguards from it have reached the plan" : IsNeed
                        ? (ItemObjective!.Routines.Count == 0 ? "It holds no routines, so nothing comes off the phone" : $"Its {Count(ItemObjective.Routines.Count, "routine goes", "routines go")} with it, and none has reached the phone")
                        : "No journals have been written against it, and no rung has been reached",
                    $"{Session!.FirstName}'s live plan has never held it" }) };
        }

        return Array.Empty<Group>();
    }
    }

    /// <summary>
    /// A checkpoint covers only About me sections changed here, so it adds a line saying the rest
    /// of the plan stays as it is.
    /// </summary>
    private IEnumerable<string> AboutAndRestLines => !Session!.IsCheckpoint
        ? new[] { "About me, seven sections, and the write-up" }
        : new[] { "About me as the plan has it, with any section changed here, and the write-up", $"The rest of {Session.FirstName}'s plan is not part of this checkpoint, and stays as it is" };

    /// <summary>The goals the chosen actions would record, counted by action</summary>
    private string GoalsSendLine
    {
        get
        {
            // Each goal in the assessment is classified by its review event. "Updated" must match
            // exactly, while endings match by prefix because the event carries an outcome after
            // it.
            var disposed = Goals.Where(InIt).ToList();
            var endOutcomes = disposed.Select(o => AssessmentWords.ReviewEvent(A, o)).ToList();
            var events = new List<string>();
            int updated = endOutcomes.Count(e => e == "Updated");
            if (updated > 0) events.Add($"{updated} updated");
            int ended = endOutcomes.Count(e => e.StartsWith("Ended"));
            if (ended > 0) events.Add($"{ended} ended");
            int added = disposed.Count(o => o.IsNew);
            if (added > 0) events.Add($"{added} added");
            var tail = Count(disposed.Count, "goal", "goals");
            // With no events the line is just the counted goals. For example, two updated, one
            // ended and one added give the count followed by " — 2 updated, 1 ended, 1 added".
            return events.Count == 0 ? tail : $"{tail} — {string.Join(", ", events)}";
        }
    }

    private static string Days(DateTime since)
    {
        // Elapsed days are rounded up and never reported below 1. For example, 0.2 days and a time
        // in the future both give "1 day", and 2.1 days gives "3 days".
        var d = Math.Max(1, (int)Math.Ceiling((DateTime.Now - since).TotalDays));
        return $"{d} day{(d == 1 ? "" : "s")}";
    }

    private string NotesFact
    {
        get
        {
            var words = WordCount(A.Extras.ConversationNotes);
            // A zero word count short-circuits, so no timestamp or scope phrase is added.
            if (words == 0) return "None written — the brain dump is all it has to go on";
            // The written-at stamp is appended only when a time is recorded.
            var header = $"{words} words{(A.Extras.ConversationNotesWrittenAt is { } w ? $", written {AssessmentWords.Stamp(w)}" : "")}";
            var forScope = NotesForScope;
            return forScope == null ? header : $"{header} — {forScope}";
        }
    }

    /// <summary>
    /// Only the two drafting flows add a scope phrase. A domain with no coverage row, or an about
    /// draft with no coverage at all, yields null, and NotesFact then shows the header alone.
    /// </summary>
    private string? NotesForScope => Request!.Flow switch
    {
        "draft-domain" when DraftDomain is { } d => AsmtNotesCoverageStore.Domain(Session, d.LifeDomainId) is not { } row ? null
            : row.Source is { Length: > 0 } ? "it speaks to this domain" : "nothing in it speaks to this domain, so the brain dump and what is pinned are all the draft has",
        "draft-about" when AsmtNotesCoverageStore.For(Session) is not null
            => AsmtNotesCoverageStore.SpokenSections(Session) is { Count: > 0 } spoken
                ? $"it speaks to {Count(spoken.Count, "section", "sections")} — {AndList(spoken.Select(s => s.Name).ToList())}"
                : "nothing in it speaks to any About me section",
        _ => null,
    };

    private string AboutFact
    {
        get
        {
            // Each section is counted in exactly one bucket: written if it has text, carried if it
            // is blank but listed as unchanged, and empty otherwise.
            var text = AssessmentAboutMe.All.Count(s => !string.IsNullOrWhiteSpace(Session!.AboutMeText(s.Key)));
            var carried = AssessmentAboutMe.All.Count(s => string.IsNullOrWhiteSpace(Session!.AboutMeText(s.Key)) && A.Extras.AboutMeUnchanged.Contains(s.Key));
            var empty = AssessmentAboutMe.All.Count - text - carried;
            var parts = new List<string>();
            if (text > 0) parts.Add($"{text} written");
            if (carried > 0) parts.Add($"{carried} carried unchanged");
            if (empty > 0) parts.Add($"{empty} empty");
            // The leading number is the literal 7, not the section count. For example, 4 written
            // and 2 carried out of 7 give "7 · 4 written, 2 carried unchanged, 1 empty".
            return $"7 · {string.Join(", ", parts)}";
        }
    }

    private string HoldsFact(int lifeDomainId)
    {
        var goals = Goals.Count(o => o.LifeDomainId == lifeDomainId);
        var needs = Needs.Count(o => o.LifeDomainId == lifeDomainId);
        var risks = A.Risks.Count(r => r.LifeDomainId == lifeDomainId);
        // When all three counts are zero, "Nothing yet" replaces three zero counts.
        return goals + needs + risks == 0 ? "Nothing yet" : $"{Count(goals, "goal", "goals")}, {Count(needs, "support need", "support needs")}, {Count(risks, "risk", "risks")}";
    }

    /// <summary>The plainest short form of a statement, for being quoted inside a sentence</summary>
    private static string Quote(string? text)
        => string.IsNullOrWhiteSpace(text) ? "the untitled one" : text.Trim().TrimEnd('.') is { Length: > 60 } t ? t[..57].TrimEnd() + "…" : text.Trim().TrimEnd('.');

    /// <summary>
    /// Lists ended objectives whose extras ask for a reopen. Objectives without an extras entry are
    /// skipped, because Extras returns null for them.
    /// </summary>
    private List<PlanAssessmentObjectiveDto> Reopens => A.Objectives.Where(o => DomainVocab.IsEnded(o) && Extras(o)?.Action == "reopen").ToList();
    private PlanAssessmentObjectiveExtrasDto? Extras(PlanAssessmentObjectiveDto o) => A.Extras.ObjectiveExtras.TryGetValue(o.Key, out var e) ? e : null;
    private void Decide()
    {
        // Nothing is written unless both a pick and an item key are present.
        if (_pick is not { } action || Request!.ItemKey is not { } k) return;
        var e = Session!.ObjectiveExtras(k);
        // Choosing "add" clears any recorded action and end outcome, resets a risk to no action,
        // and keeps only the review note.
        if (action == "add")
        {
            e.Action = null;
            e.EndOutcome = null;
            if (ItemRisk != null) ItemRisk.Action = MyPlanAssessmentRiskAction.None;
            if (ItemObjective is { } added) added.WhenToReview = string.IsNullOrWhiteSpace(_review) ? null : _review.Trim();
        }
        else if (ItemRisk is { } r)
        {
            e.Action = action;
            r.ResolvedReason = action == "resolve" ? _closing?.Trim() : r.ResolvedReason;
            // Any risk pick other than resolve becomes Edit if the extras' Recorded list contains
            // "edited", and Uphold otherwise. The resolved reason changes only on resolve.
            r.Action = action == "resolve" ? MyPlanAssessmentRiskAction.Resolve : e.Recorded.Contains("edited") ? MyPlanAssessmentRiskAction.Edit : MyPlanAssessmentRiskAction.Uphold;
        }
        else if (ItemObjective is { } o)
        {
            // A pick shaped "end-<outcome>" is stored as the action "end", with the text after the
            // hyphen as the end outcome.
            if (action.StartsWith("end-"))
            {
                e.Action = "end";
                e.EndOutcome = action["end-".Length..];
                o.ClosingStatement = _closing?.Trim();
            }
            else
            {
                e.Action = action;
                e.EndOutcome = null;
            o.WhenToReview = string.IsNullOrWhiteSpace(_review) ? null : _review.Trim();
            // The closing statement is taken from the form for "hold" as well as for endings.
            if (action == "hold") o.ClosingStatement = _closing?.Trim();
        }
        // The reopen reason is kept only for a reopen, and the free-text note only when that
        // reason is "other". Any other pick clears both.
        e.ReopenReason = action == "reopen" ? _reopenReason : null;
        e.ReopenNote = action == "reopen" && _reopenReason == "other" ? _reopenNote?.Trim() : null;
        // Runs after the extras and objective fields are set, so it sees the final decision.
        DomainVocab.ApplyDecision(Session, o);
    }

        // Runs for every branch after the early return, including an "add" pick on a risk.
        Session.MarkChanged();
    }

    /// <summary>
    /// An unknown domain or missing session gives an empty list rather than null, so callers can
    /// bind the options without a null check.
    /// </summary>
    private List<string>? AreaOptionsFor(int? lifeDomainId) => Session?.Domain(lifeDomainId) is { } d ? DomainVocab.Areas(A, d).Item1 : new();
    private List<string>? RiskCategoryOptionsFor(int? lifeDomainId) => Session?.Domain(lifeDomainId) is { } d ? DomainVocab.RiskCategories(A, d).Item1 : new();
}
