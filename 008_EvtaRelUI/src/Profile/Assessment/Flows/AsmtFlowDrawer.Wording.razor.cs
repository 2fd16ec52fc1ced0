/*
 * Builds the wording for the assessment drawer: its title, subtitle, rule line, finish-button
 * label, brief placeholder, the closing "left as they are" groups, and whether the action is
 * refused. Each piece switches on Request.Flow, and the draft flows also branch on _stage (2 is
 * the stage where proposals are shown with ticks), PathDraft, FreshPath and NoStatement. Routine
 * flows are checked first in Title, Subtitle, Rule, Finish and Refused, which then return the
 * matching Routine value without looking at the flow name. Every value is recomputed on each read
 * from fields such as _stage, _ticks, _pick and _draft, so the text follows the drawer as those
 * change. Refused and Rule are computed in parallel for the same flows, so the disabled button and
 * the sentence explaining why it is disabled stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile.Assessment.Domain;

namespace EvtaRel.UI.Profile.Assessment.Flows;

/// <summary>
/// The drawer is one component with a stage machine driven by <see cref="Request"/>.Flow.
/// </summary>
public partial class AsmtFlowDrawer : ComponentBase, IAsyncDisposable
{
    /// <summary>Some flows say what is left as it is, or what follows, once a draft is back.</summary>
    IReadOnlyList<Group> TailBlocks => Request.Flow switch
    {
        "draft-domain" when _domainDraft is { } r => new[]
        {
            new Group("Left to you",
            [
                r.RatingRead is { } read
                    ? $"The reading matches {read.Rating} · {read.StageName}. It is on Where I am now, beside the ramp — the rating and the target are still yours to pick."
                    : "Nothing that was read places this domain on the scale, so no match is offered. The rating and the target are yours as always.",
                "Nothing here ends, pauses, resumes or resolves a record, and no risk gets a likelihood or a severity.",
            ], true),
        },
        "draft-about" when _aboutDraft is { } d
            && AssessmentAboutMe.All.Where(s => EvtaRel.UI.Profile.Assessment.AssessmentAboutMe.RosterOf(d, s.Key).Count == 0)
                .Select(s => s.Label).ToList() is { Count: > 0 } empty =>
            new[]
            {
                new Group("Left as they are",
                [
                    $"Nothing that was read speaks to {AndList(empty)}, so {(empty.Count == 1 ? "it is" : "they are")} not proposed in {Session.FirstName}'s name",
                ], true),
            },
        "draft" when PathDraft && _draft is { } p && ItemObjective is { } obj && !FreshPath =>
            new[] { new Group("Left as they are", HistoryLines(obj), true) },
        "draft" when PathDraft && _draft is { } q && ItemObjective is { } obj2 && FreshPath =>
            new[]
            {
                new Group("After it is created",
                [
                    "Every step can be reworded, moved or removed until the plan goes live",
                    "The weekly target is yours to change on the ladder",
                ], true),
            },
        _ => Array.Empty<Group>(),
    };

    /// <summary>
    /// Joins names as English prose for the About me tail block: ["Health", "Money", "Home"]
    /// becomes "Health, Money and Home", a single item is returned as it is, and an empty list
    /// gives an empty string. The last item is reached with items[^1], so the count check comes
    /// first to keep a one-item list from reaching the join branch.
    /// </summary>
    static string AndList(IReadOnlyList<string> items) => items.Count switch
    {
        0 => string.Empty,
        1 => items[0],
        _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
    };

    /// <summary>
    /// The named flows are matched before the guarded cases, and FreshPath is tested before
    /// PathDraft, so when both hold, the create-a-path example wins over the edit-a-rung example.
    /// In the last two arms a null ItemObjective does not equal NeedToBeSupported, so it falls
    /// through to the goal wording.
    /// </summary>
    string BriefPlaceholder => Request.Flow switch
    {
        "draft-about"  => "Everything you know about " + Session.FirstName
            + " at the moment. It does not have to be tidy, in order, or in sentences.",
        "draft-domain" => "What was said about " + (DraftDomain?.Name ?? "this domain")
            + ". Everything you have — it does not have to be tidy or in order.",
        "draft-risk"    => "e.g. Still eating fast when hungry. Bread and cold meat are the two that worry staff.",
        _ when FreshPath => "e.g. The same support worker for the first four weeks, waiting in the foyer. " +
            "They want to book it themselves in the end.",
        _ when PathDraft => "e.g. Rung 3 should say staff wait in the foyer, not the changing room. Add booking it themselves.",
        _ when NoStatement => ItemObjective?.ObjectiveType == MyPlanObjectiveType.NeedToBeSupported
            ? "What the support need is, in your words. e.g. Needs prompting with the evening meds. The Sunday blister pack is the one that gets forgotten."
            : "What the goal is, in your words. e.g. Wants to cook a meal for their sister. Has been helping with dinner on Thursdays.",
        _ => ItemObjective?.ObjectiveType == MyPlanObjectiveType.NeedToBeSupported
            ? "e.g. Does their own MAR now with staff in the kitchen. The Sunday blister pack is the one that gets forgotten."
            : "e.g. They are not going back to the Tuesday gym. Saturday swimming instead, with the same support worker to start.",
    };

    /// <summary>
    /// Passing a null separator array splits on any whitespace, and RemoveEmptyEntries makes runs
    /// of spaces count once, so "  two   words " gives 2. Null, empty or all-whitespace text gives
    /// 0 without splitting.
    /// </summary>
    int WordCount(string? text) =>
        string.IsNullOrWhiteSpace(text) ? 0 : text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    // ── copy ────────────────────────────────────────────────────────────────

    string Title
    {
        get
        {
            // Routine flows take their title from RoutineTitle whatever Request.Flow holds.
            if (IsRoutineFlow) return RoutineTitle;

            // For "draft", PathDraft decides the path or item wording first; within each, stage 2
            // switches to the review heading, and a fresh path says "create" rather than "change".
            // Any flow name not listed gets "Assessment".
            return Request.Flow switch
            {
                "decide"         => "What happens to this " + ItemNoun,
                "draft"          => PathDraft
                    ? _stage == 2
                        ? FreshPath ? "The path Raldalio would create" : "What Raldalio would change on the path"
                        : "Draft the path with Raldalio"
                    : _stage == 2 ? "What Raldalio would write"
                    : "Draft this " + ItemNoun + " with Raldalio",
                "draft-about"    => _stage == 2 ? "What Raldalio would write" : "Draft About me with Raldalio",
                "draft-domain"   => _stage == 2 ? "What Raldalio would write" : "Draft this domain with Raldalio",
                "draft-risk"     => _stage == 2 ? "What Raldalio would write" : "Draft this " + ItemNoun + " with Raldalio",
                "participant"    => ParticipantIndex == null ? "Add a person who took part" : "Change a person who took part",
                "helper"         => HelperIndex == null
                    ? "Add a person who helped " + Session.FirstName + " communicate"
                    : "Change a person who helped " + Session.FirstName + " communicate",
                "submit"         => "Submit for approval",
                "finalise-direct"=> "Finalise the plan",
                "approve"        => "Approve this assessment",
                "return"         => "Return for changes",
                "take-review"    => "Take over this review",
                "liven"          => A.ReadyToFinalise ? "Finalise the plan" : "Make these changes live",
                "meeting"        => MeetingIndex == null ? "Add a meeting" : "Change a meeting",
                "move"           => "Move this " + ItemNoun + " to a different life domain",
                "remove"         => "Remove this " + ItemNoun,
                _                => "Assessment",
            };
        }
    }

    /// <summary>
    /// Finishes a sentence about how long something lasts; NeedsNoAgreement selects the
    /// finalised-plan ending, and otherwise the sentence ends on the agreement being signed.
    /// </summary>
    string Until => A.NeedsNoAgreement
        ? "the plan is finalised, which needs no new service agreement"
        : "the agreement is signed";

    string Subtitle
    {
        get
        {
            // Routine flows return RoutineSubtitle before the flow switch is reached.
            if (IsRoutineFlow) return RoutineSubtitle;

            // In "draft", the checks run in this order: path review, path before drafting (fresh
            // or not), item review with a statement, item review without a statement, new item
            // before drafting, and then an existing item. The count of proposals already written
            // matches Warn against Overwrites in "draft" and "draft-risk", but counts any non-null
            // Warn in "draft-about". With 5 proposals, 2 of them marked Overwrites, the text reads
            // "… · 5 sections, 2 of them already written." In "submit", Acts being null counts as
            // not at top rank. In "liven", " by name" is added only when ReviewedByName has text,
            // and NeedsNoAgreement is checked before ServiceAgreementSigned.
            return Request.Flow switch
            {
                "decide"         => ItemText + " · " + DecideState + ".",
                "draft"          => PathDraft && _stage == 2 ? ItemText + " · " + PathDraftLine + "."
                    : PathDraft ? FreshPath
                        ? ItemText + " · no path yet · reads the goal, its pinned journals and the write-up."
                        : ItemText + " · reads the path, its pinned journals and the write-up."
                    : _stage == 2 && !NoStatement ? ItemText + " · " + DraftGoalLine + "."
                    : _stage == 2
                        ? $"{ItemText} · {Count(Proposals.Count, "section", "sections")}, {Proposals.Count(p => p.Warn == Overwrites)} of them already written."
                    : NoStatement ? $"New {ItemNoun} · writes the whole {ItemNoun}{(IsNeed ? "" : ", its milestones and ladders included,")} from your brain dump, the write-up, the pinned notes and About me."
                    : ItemText + " · reads its pinned journals, the pinned notes, the last review and the write-up.",
                "draft-risk"     => _stage == 2
                    ? $"{ItemText} · {Count(Proposals.Count, "section", "sections")}, {Proposals.Count(p => p.Warn == Overwrites)} of them already written."
                    : ItemText + " · reads what is written, the write-up and your brain dump.",
                "draft-about"  => _stage == 2
                    ? $"About me · {Count(Proposals.Count, "section it can answer", "sections it can answer")}, {Proposals.Count(p => p.Warn != null)} of them already written."
                    : "Seven sections · reads everything this review knows so far, and says where each proposal came from.",
                "draft-domain" => _stage == 2
                    ? DraftDomain?.Name + " · " + Count(Proposals.Count, "item", "items") + "."
                    : DraftDomain?.Name + " · reads the write-up, this domain's pinned journals, the pinned notes, and your brain dump.",
                "participant"    => "Everybody in the conversations this plan came out of. "
                                    + Session.FirstName + " is always included.",
                "helper"         => "Somebody who helped them say it, answered for them, or said what they have seen.",
                "submit"         => A.Acts?.AuthorAtTopRank == true
                    ? "Nobody ranks above the writer, so another person at their rank approves this one."
                    : "The general manager approves assessments for this service.",
                "finalise-direct"=> AssessmentWords.TypeName(A.AssessmentType) + " · assessments by " + AuthorWord + " are not reviewed.",
                "approve"        => $"{AssessmentWords.TypeName(A.AssessmentType)} · {A.ClientName} · submitted {AssessmentWords.Stamp(A.SubmittedDate)} by {Author}.",
                "return"         => "Back to " + Author + " as a draft, with your comment.",
                "take-review"    => Holder + " has had this assessment since " + HeldSince + ".",
                "liven"          => $"{"Approved " + AssessmentWords.Stamp(A.ReviewedDate)}{(A.ReviewedByName is { Length: > 0 } r ? " by " + r : "")}" +
                                    (A.NeedsNoAgreement ? ". A checkpoint keeps the service agreement already in place."
                                     : A.ServiceAgreementSigned ? ". The service agreement is signed."
                                     : ". The service agreement is not signed yet."),
                "meeting"        => "Meetings held while this plan was written.",
                "move"           => ItemText + " · now in " + DomainName(ItemDomainId) + ".",
                "remove"         => ItemObjective is { ObjectiveType: MyPlanObjectiveType.Goal }
                    ? ItemText + " · added at this review."
                    : "Added at this review, and never submitted.",
                _                => string.Empty,
            };
        }
    }

    string DecideState
    {
        get
        {
            // A risk is checked before an objective, so an item that has a risk shows its rating
            // rather than a state word.
            if (ItemRisk is { } r)
            {
                // RiskLevel combines probability and severity; a null result means the risk has no
                // usable rating.
                var level = EvtaRel.UI.Profile.Assessment.Domain.DomainVocab.RiskLevel(r.Probability, r.Severity);
                // A level such as "High" becomes "High risk"; a null level reads "not rated" so
                // the subtitle still has a state.
                return level == null ? "not rated" : level + " risk";
            }
            // For an objective, the state word comes straight from StateWord.
            if (ItemObjective is { } o) return EvtaRel.UI.Profile.Assessment.Domain.DomainVocab.StateWord(o);
            // With neither a risk nor an objective, the state part of the "decide" subtitle is
            // left empty.
            return string.Empty;
        }
    }

    string Rule
    {
        get
        {
            // Routine flows use RoutineRule before any flow is matched.
            if (IsRoutineFlow) return RoutineRule;

            // Each drafting flow gives a "nothing is written" line before stage 2 and a
            // flow-specific promise about what stays untouched at stage 2. "decide" uses the
            // picked option's own rule and falls back to the approval sentence when nothing is
            // picked. In "submit", NoReviewerWords wins over both the refused and the normal line.
            // For "finalise-direct" and "approve", the text follows Refused, so it explains the
            // disabled button. An unknown flow gives null here, not an empty string.
            return Request.Flow switch
            {
                "decide"         => Picked?.Rule ?? "Nothing moves until the assessment is approved.",
                "draft"          => PathDraft && _stage == 2 ? FreshPath
                        ? "Tick the steps to create. Each one can be reworded, moved or removed after."
                        : "Reached rungs and done milestones are left alone. Anything it would reword shows the words it replaces."
                    : _stage == 2 ? "Untick anything you want to keep. Anything it would replace is shown above what it would write."
                    : "Nothing is written until you use it.",
                "draft-about"    => _stage == 2 ? Session.FirstName + "'s words are never invented. Every section shows the sentence it came from."
                    : "Nothing is written until you use it.",
                "draft-domain"   => _stage == 2 ? "The rating and the target stay yours. Ending a goal or resolving a risk is still decided on the record."
                    : "Nothing is written until you use it.",
                "draft-risk"     => _stage == 2 ? "Untick anything you want to keep. Likelihood and severity stay yours to set."
                    : "Nothing is written until you use it.",
                "participant"    => "A name and what they are to the person are both needed.",
                "helper"         => "A name, what they are to the person, and what they did.",
                "submit"         => Session.NoReviewerWords ?? (Refused
                    ? "Everything outstanding has to be cleared before this can be submitted."
                    : Session.FirstName + "'s plan does not change until it is approved."),
                "finalise-direct"=> Refused ? "Everything outstanding has to be cleared before the plan can go live."
                    : "This becomes " + Session.FirstName + "'s live plan now. New goals become active and support workers see them on their next shift.",
                "approve"        => Refused ? "It cannot be approved with anything outstanding. Fix it here, or return it for changes."
                    : "This becomes " + Session.FirstName + "'s live plan. Ending a goal takes effect the moment you approve.",
                "return"         => "A comment is required. " + Author + " reads it verbatim when the draft reopens.",
                "take-review"    => HolderFirst + " is told who took it when they next save. Their notes stay on the record under their name.",
                "liven"          => A.ReadyToFinalise
                    ? "New goals become active and support workers see them on their next shift."
                    : "Edits to goals that were already live, and goals reopened, go straight through. No second approval.",
                "meeting"        => "The type and the date are required.",
                "move"           => "Managers only. The move and your reason are logged against your name.",
                "remove"         => "Only something that has never been submitted can be removed.",
                _                => null,
            };
        }
    }

    string Finish
    {
        get
        {
            // Routine flows label the button from RoutineFinish.
            if (IsRoutineFlow) return RoutineFinish;

            // The button label tracks the same stage and path branches as Title. A stage 2 path
            // draft says "Create" for a fresh path and "Use" for changes to an existing one.
            // "decide" takes the picked option's label when one exists, and unknown flows get
            // "Continue".
            return Request.Flow switch
            {
                "decide"         => Picked?.Finish ?? "Record the decision",
                "draft"          => PathDraft && _stage == 2 ? (FreshPath ? "Create the ticked steps" : "Use the ticked changes")
                    : PathDraft ? "Draft the path"
                    : _stage == 2 ? "Use the ticked sections"
                    : "Draft it",
                "draft-about"    => _stage == 2 ? "Use the ticked sections" : "Draft the sections",
                "draft-risk"     => _stage == 2 ? "Use the ticked sections" : "Draft it",
                "draft-domain"   => _stage == 2 ? "Use the ticked items" : "Draft the domain",
                "participant"    => ParticipantIndex == null ? "Add the person" : "Save the person",
                "helper"         => HelperIndex == null ? "Add the person" : "Save the person",
                "submit"         => "Submit for approval",
                "finalise-direct"=> "Finalise the plan",
                "approve"        => "Approve the assessment",
                "return"         => "Return for changes",
                "take-review"    => "Take over the review",
                "liven"          => A.ReadyToFinalise ? "Finalise the plan" : "Make them live",
                "meeting"        => MeetingIndex == null ? "Add the meeting" : "Save the meeting",
                "move"           => "Move the " + ItemNoun,
                "remove"         => "Remove the " + ItemNoun,
                _                => "Continue",
            };
        }
    }

    /// <summary>
    /// Only "remove" and "take-review" are flagged, the two actions that discard an item or take an
    /// assessment from another manager.
    /// </summary>
    bool Danger => Request.Flow is "remove" or "take-review";

    /// <summary>
    /// A null or empty holder name falls back to a generic phrase, so the take-review subtitle
    /// still reads as a sentence.
    /// </summary>
    string Holder => A.GmHeldByName is { Length: > 0 } n ? n : "Another general manager";
    /// <summary>
    /// Takes the text before the first space, so "Ana Li" gives "Ana"; with no name, "They" starts
    /// the take-review rule.
    /// </summary>
    string HolderFirst => A.GmHeldByName is { Length: > 0 } n ? n.Split(' ')[0] : "They";
    /// <summary>
    /// Formats the hold time as day, short month and 12-hour clock, for example "3 Mar, 9:05 AM".
    /// With no time, the subtitle ends "since they started it".
    /// </summary>
    string HeldSince => A.GmHeldAt is { } t ? $"{t:d MMM, h:mm tt}" : "they started it";

    /// <summary>True while the action is disabled, so the disabled button can say why.</summary>
    bool Refused => IsRoutineFlow ? RoutineRefused : Request.Flow switch
    {
        "decide"          => _pick == null || (NeedsStatement && string.IsNullOrWhiteSpace(_closing))
            || (EndedRecord && _pick == "reopen"
                && !Raldalio.Application.Plan.PlanReopenReasons.IsComplete(_reopenReason, _reopenNote)),
        "draft"
        or "draft-about"
        or "draft-domain"
        or "draft-risk"   => _stage == 2 && !Proposals.Any(p => _ticks.Contains(p.Key)),
        "participant"     => string.IsNullOrWhiteSpace(_personName) || _personRelationship == null,
        "helper"          => string.IsNullOrWhiteSpace(_personName) || string.IsNullOrWhiteSpace(_personRelationship),
        "submit"          => Session.Blocks.Count > 0 || Session.NoReviewerWords != null,
        "finalise-direct"
        or "approve"      => Session.Blocks.Count > 0,
        "return"          => string.IsNullOrWhiteSpace(_comment),
        "meeting"         => _meetingDate == null,
        "move"            => _moveTo == null || string.IsNullOrWhiteSpace(_reason),
        "remove"          => !(ItemObjective?.IsNew ?? ItemRisk?.IsNew ?? false),
        _                 => false,
    };
}
