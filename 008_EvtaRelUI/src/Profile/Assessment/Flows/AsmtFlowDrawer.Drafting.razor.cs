using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Profile.Assessment.Controls;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Assessment.Flows;

/// <summary>
/// AsmtFlowDrawer — the assessment flow drawer. Its draft assist asks for drafted
/// wording for the requested record (an objective, a risk, a domain, the About Me
/// sections or routines), offers the result as proposals, and applies the ticked
/// proposals to the session.
/// </summary>
public partial class AsmtFlowDrawer {
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;

    private MyPlanAssessmentMeetingType _meetingType = MyPlanAssessmentMeetingType.Video;
    private static readonly MyPlanAssessmentMeetingType[] MeetingTypes = {
        MyPlanAssessmentMeetingType.AssessmentMeeting, MyPlanAssessmentMeetingType.Phone,
        MyPlanAssessmentMeetingType.Video, MyPlanAssessmentMeetingType.FaceToFace, MyPlanAssessmentMeetingType.Other };
    // Date typed — the native control can be cleared to nothing.
    private DateTime? _meetingDate = DateTime.Today;
    private string _personName = string.Empty;
    private string _helperRole = "supported";

    private int _stage = 1;

    // The keys of the ticked proposals.
    private readonly HashSet<string> _ticks = new();

    internal static KeyValuePair<string, string> Pair(string k, string v) => new(k, v);

    private bool IsTicked(Proposal p) => _ticks.Contains(p.Key);

    internal static KeyValuePair<string, string> Entry(string k, string v) => new(k, v);

    // ---- draft assist ----------------------------------------------------

    private async Task DraftAsync() {
        // Persist first so the assessment id exists for the draft request.
        await Session.SaveAsync(false);
        var brief = string.IsNullOrWhiteSpace(_brief) ? null : _brief.Trim();
        switch (Request.Flow) {
            case "draft":
                if (ItemObjective is { } o0) {
                    _draft = await Api.DraftPlanObjectiveAsync(A.Id, new() {
                        ObjectiveKey = o0.Key, ObjectiveId = o0.ObjectiveId, ObjectiveType = o0.ObjectiveType,
                        LifeDomainId = o0.LifeDomainId, Statement = o0.Statement,
                        WhereWeAre = o0.WhereWeAre, WhatStaffDo = o0.WhatStaffDo, Safeguards = o0.Safeguards,
                        Category = o0.Category, AreaOptions = AreaOptionsFor(o0.LifeDomainId),
                        RoutineTasks = o0.Routines.Select(r => r.TaskName ?? string.Empty)
                            .Where(t => t.Length > 0).ToList(), ManagerBrief = brief
                    });
                } else return;
                break;
            case "draft-risk":
                if (ItemRisk is { } r0) {
                    _riskDraft = await Api.DraftPlanRiskAsync(A.Id, new() {
                        RiskKey = r0.Key, LifeDomainId = r0.LifeDomainId, Summary = r0.Summary, Category = r0.Category,
                        CategoryOptions = RiskCategoryOptionsFor(r0.LifeDomainId), Description = r0.Description,
                        EarlyWarningSigns = r0.EarlyWarningSigns, Safeguards = r0.Safeguards, ManagerBrief = brief
                    });
                } else return;
                break;
            case "draft-about":
                // About Me drafts read every section's current text and the per-domain
                // context beneath them.
                _aboutDraft = await Api.DraftPlanAboutMeAsync(A.Id, new() {
                    Current = AssessmentAboutMe.All.ToDictionary(s => s.Key, s => Session.AboutMeText(s.Key)),
                    ManagerBrief = brief,
                    Domains = AboutMeDomainContext()
                });
                break;
            case "draft-domain":
                if (DraftDomain is { } d) {
                    _domainDraft = await Api.DraftPlanDomainAsync(A.Id, new() {
                        LifeDomainId = d.LifeDomainId, AreaOptions = AreaOptionsFor(d.LifeDomainId),
                        RiskCategoryOptions = RiskCategoryOptionsFor(d.LifeDomainId),
                        WorkingWell = d.WorkingWell, GetThere = d.GetThere, ManagerBrief = brief,
                        // The discussed records — objectives and risks — so the draft reads this
                        // domain from what was actually said about it.
                        Records = A.Objectives.Where(o => o.LifeDomainId == d.LifeDomainId)
                            .Select(o => new Raldalio.Application.DTOs.Plan.PlanDomainDraftRecordDto {
                                Key = o.Key, Kind = o.ObjectiveType == MyPlanObjectiveType.SupportNeed ? "support-need" : "goal",
                                Statement = o.Statement, WhereWeAre = o.WhereWeAre })
                            .Concat(A.Risks.Where(r => r.LifeDomainId == d.LifeDomainId)
                                .Select(r => new Raldalio.Application.DTOs.Plan.PlanDomainDraftRecordDto {
                                    Key = r.Key, Kind = "risk", Statement = r.Summary })).ToList()
                    });
                    // The rating read that came with the draft is stored for the domain.
                    AsmtRatingReadStore.Set(Session, d.LifeDomainId, _domainDraft.RatingRead);
                } else return;
                break;
            case "draft-routine" or "draft-routines":
                await DraftRoutinesAsync(brief);
                break;
            // An unknown flow sends no request and leaves ticks and stage untouched.
            default:
                return;
        }
        // Ticks from an earlier draft are cleared so a key reused by the new proposals does not
        // arrive already ticked. Only proposals marked on by default start ticked, and when the
        // request is path-only, only path rows among them.
        _ticks.Clear();
        foreach (var p in Proposals.Where(p => p.DefaultOn && (!Request.PathOnly || IsPathRow(p))))
            _ticks.Add(p.Key);
        // Stage 2 is reached only after a draft was fetched; every branch that returns early
        // leaves the stage as it was.
        _stage = 2;
    }

    /// <summary>The About Me domain block: how many domains have been answered — their
    /// own writing and the records each holds.</summary>
    private string DomainsFact {
        get {
            // A domain counts as answered when it has any one of a rating, any non-blank writing,
            // a support line or at least one record. For example, 3 of 9 domains with any of these
            // gives "3 of 9 answered".
            int n = AboutMeDomainContext().Count(d => d.Rating is not null || !string.IsNullOrWhiteSpace(d.WorkingWell)
                || !string.IsNullOrWhiteSpace(d.GetThere) || !string.IsNullOrWhiteSpace(d.Supported) || d.Records.Count > 0);
            return n == 0 ? "None answered yet — nothing to read from them" : $"{n} of {A.Domains.Count} answered — their writing, and what each holds";
        }
    }

    /// <summary>
    /// Rating and target are sent only for rated domains; unrated ones send null for both. Unlike
    /// the domain draft, risk records here also carry their description.
    /// </summary>
    private List<Raldalio.Application.DTOs.Plan.PlanAboutMeDomainContextDto> AboutMeDomainContext() => A.Domains.Select(d => new Raldalio.Application.DTOs.Plan.PlanAboutMeDomainContextDto {
        LifeDomainId = d.LifeDomainId, Name = d.Name, Rating = d.IsRated ? d.NewRating : null,
        TargetRating = d.IsRated ? d.TargetRating : null,
        WorkingWell = d.WorkingWell, GetThere = d.GetThere,
        Supported = DomainSupportLine(d),
        Records = A.Objectives.Where(o => o.LifeDomainId == d.LifeDomainId)
            .Select(o => new Raldalio.Application.DTOs.Plan.PlanDomainDraftRecordDto {
                Key = o.Key, Kind = o.ObjectiveType == MyPlanObjectiveType.SupportNeed ? "support need" : "goal",
                Statement = o.Statement, WhereWeAre = o.WhereWeAre })
            .Concat(A.Risks.Where(r => r.LifeDomainId == d.LifeDomainId)
                .Select(r => new Raldalio.Application.DTOs.Plan.PlanDomainDraftRecordDto {
                    Key = r.Key, Kind = "risk", Statement = r.Summary, WhereWeAre = r.Description })).ToList()
    }).ToList();

    /// <summary>The domain's support basis line — who else supports this domain and the
    /// details recorded, as one readable phrase (null when neither is recorded).</summary>
    private static string? DomainSupportLine(Raldalio.Application.DTOs.Plan.PlanAssessmentDomainDto d) {
        // The order of the checks fixes the wording: other provider, then family, then
        // self-support. Two or three sources are joined with " and ", giving for example "another
        // provider and family".
        var parts = new List<string>();
        if (d.SupportSource.HasFlag(MyPlanDomainSupportSource.AnotherProvider)) parts.Add("another provider");
        if (d.SupportSource.HasFlag(MyPlanDomainSupportSource.Family)) parts.Add("family");
        if (d.SupportSource.HasFlag(MyPlanDomainSupportSource.SelfSufficient)) parts.Add("they support themselves");
        var who = parts.Count == 0 ? null : parts.Count == 1 ? parts[0] : string.Join(" and ", parts);
        var details = string.IsNullOrWhiteSpace(d.SupportDetails) ? null : d.SupportDetails.Trim();
        // Both parts give "who — details", only one gives that part alone, and neither gives null.
        // Details are trimmed, and blank details count as none.
        return who is null && details is null ? null : who is not null ? (details is not null ? who + " — " + details : who) : details;
    }

    // ---- the stage-3 record-drawing --------------------------------------

    private void UseDraft() {
        switch (Request.Flow) {
            case "draft":
                UseObjectiveDraft();
                break;
            case "draft-risk":
                UseRiskDraft();
                break;
            case "draft-about":
                UseAboutDraft();
                break;
            case "draft-domain":
                UseDomainDraft();
                break;
            case "draft-routine" or "draft-routines":
                UseRoutineDraft();
                break;
        }
    }

    /// <summary>Accepting About Me drafts: each ticked section's drafted text replaces
    /// the section's text and is recorded as used.</summary>
    private void UseAboutDraft() {
        if (_aboutDraft is null) return;
        foreach (var (key, d) in _aboutDraft.Sections.Where(p => _ticks.Contains(p.Key))) {
            // Removing the unchanged mark first lets an accepted draft win over an earlier choice
            // to leave the section as it was.
            A.Extras.AboutMeUnchanged.Remove(key); // explicit wins
            // Zero marks that the drafted text was used without edits.
            A.Extras.AboutMeUsed[key] = 0;         // the draft was used as is
            Session.SetAboutMeText(key, d.Text);
        }
    }

    /// <summary>A drafted routine as a suggested new routine on a new objective.</summary>
    private static Raldalio.Application.DTOs.Plan.PlanAssessmentRoutineDto NewRoutine(
        Raldalio.Application.DTOs.Plan.PlanDraftRoutineDto from, string? category)
        => new() { IsNew = true, Category = category, TaskName = from.TaskName,
            Instructions = from.Instructions, Safeguards = from.Safeguards, Priority = from.Priority,
            PreferredTime = from.PreferredTime, Days = from.Days, CanDefer = from.CanDefer };

    /// <summary>The risk draft, per ticked field.</summary>
    private void UseRiskDraft() {
        if (_riskDraft is null || ItemRisk is not { } r) return;
        // Each key applies one field only, so unticked fields keep their current values.
        if (_ticks.Contains("desc")) r.Description = _riskDraft.Description;
        if (_ticks.Contains("signs")) r.EarlyWarningSigns = _riskDraft.EarlyWarningSigns;
        if (_ticks.Contains("safe")) r.Safeguards = _riskDraft.Safeguards;
        if (_ticks.Contains("cat")) r.Category = _riskDraft.Category;
        // The risk is marked as edited even when no field was ticked.
        MarkRiskEdited(r);
        Session.MarkChanged();
    }

    /// <summary>An edit to an existing risk is recorded as "edited"; unless the risk is
    /// being resolved, it is kept.</summary>
    private void MarkRiskEdited(Raldalio.Application.DTOs.Plan.PlanAssessmentRiskDto r) {
        // New risks, and risks with no stored id, have nothing to mark as edited.
        if (r.IsNew || r.RiskId is null) return;
        var ex = Session.ObjectiveExtras(r.Key);
        if (!ex.Recorded.Contains("edited")) ex.Recorded.Add("edited");
        // An existing risk that was ticked for resolving stays resolving; any other action becomes
        // keep.
        if (ex.Action != "resolve") r.Action = MyPlanAssessmentRiskAction.Keep;
    }

    /// <summary>The same, for an existing objective — recorded as "edited", and the
    /// drafted decision applied.</summary>
    private void MarkObjectiveEdited(Raldalio.Application.DTOs.Plan.PlanAssessmentObjectiveDto o) {
        // Only existing objectives with a stored id are marked as edited and have the decision
        // applied.
        if (o.IsNew || o.ObjectiveId is null) return;
        var ex = Session.ObjectiveExtras(o.Key);
        if (!ex.Recorded.Contains("edited")) ex.Recorded.Add("edited");
        EvtaRel.UI.Profile.Assessment.Domain.DomainVocab.ApplyDecision(Session, o);
    }

    /// <summary>The drafted domain prose and NEW work, per ticked field — mirrors
    /// <see cref="UseObjectiveDraft"/>; a ticked rewrite changes the goal in place,
    /// so the record's identity survives.</summary>
    private void UseDomainDraft() {
        if (_domainDraft is null || DraftDomain is not { } domain) return;
        // A domain prose field changes only when it is ticked and the draft actually holds text
        // for it.
        if (_ticks.Contains("well") && _domainDraft.WorkingWell is { } ww) domain.WorkingWell = ww.Text;
        if (_ticks.Contains("get") && _domainDraft.GetThere is { } gt) domain.GetThere = gt.Text;
        void AddObjective(Raldalio.Application.DTOs.Plan.PlanDomainDraftObjectiveDto from, MyPlanObjectiveType type)
            => A.Objectives.Add(DraftedPath.With(new Raldalio.Application.DTOs.Plan.PlanAssessmentObjectiveDto {
                Key = AssessmentSession.NewKey("o"), IsNew = true, ObjectiveType = type, LifeDomainId = domain.LifeDomainId,
                Statement = from.Statement, WhereWeAre = from.WhereWeAre, WhatStaffDo = from.WhatStaffDo,
                Safeguards = from.Safeguards, Category = from.Category, ReviewCadenceMonths = 6,
                SupportLevel = MyPlanSupportLevel.Participates,
                Routines = from.Routines.Select(routine => NewRoutine(routine, from.Category)).ToList()
            }, from));
        // The tick keys "g", "n" and "r" carry the index in each draft list, so the keys depend on
        // the lists' order staying as shown in stage 2.
        for (int k = 0; k < _domainDraft.NewGoals.Count; k++)
            if (_ticks.Contains($"g{k}")) AddObjective(_domainDraft.NewGoals[k], MyPlanObjectiveType.Goal);
        for (int k = 0; k < _domainDraft.NewSupportNeeds.Count; k++)
            if (_ticks.Contains($"n{k}")) AddObjective(_domainDraft.NewSupportNeeds[k], MyPlanObjectiveType.SupportNeed);
        foreach (var rw in _domainDraft.GoalRewrites)
            if (_ticks.Contains("w:" + rw.Key) && Session.Objective(rw.Key) is { } target) {
                target.WhereWeAre = rw.WhereWeAre; MarkObjectiveEdited(target);
            }
        for (int k = 0; k < _domainDraft.NewRisks.Count; k++) {
            if (!_ticks.Contains($"r{k}")) continue;
            var r = _domainDraft.NewRisks[k];
            // New risks get a fresh key and the add action in the domain being drafted.
            A.Risks.Add(new() { Key = AssessmentSession.NewKey("r"), IsNew = true, LifeDomainId = domain.LifeDomainId,
                Summary = r.Summary, Description = r.Description, EarlyWarningSigns = r.EarlyWarningSigns,
                Safeguards = r.Safeguards, Category = r.Category, Action = MyPlanAssessmentRiskAction.Add });
        }
        Session.MarkChanged();
    }

    /// <summary>
    /// The objective draft, per ticked field. A ticked path change is REWORDED into
    /// place, so the step keeps its record identity rather than being added twice.
    /// </summary>
    private void UseObjectiveDraft() {
        if (_draft is null || ItemObjective is not { } draftTarget) return;
        // The drafted statement fills only an empty statement; a statement already written is
        // never replaced.
        if (_ticks.Contains("statement") && string.IsNullOrWhiteSpace(draftTarget.Statement))
            draftTarget.Statement = _draft.Statement;
        // A ticked support level is applied only when the draft holds one.
        if (_ticks.Contains("level") && _draft.SupportLevel is { } lvl) draftTarget.SupportLevel = lvl;
        if (_ticks.Contains("where")) draftTarget.WhereWeAre = _draft.WhereWeAre;
        if (_ticks.Contains("staff")) draftTarget.WhatStaffDo = _draft.WhatStaffDo;
        if (_ticks.Contains("safe")) draftTarget.Safeguards = _draft.Safeguards;
        if (_ticks.Contains("area")) draftTarget.Category = _draft.Category;
        if (_ticks.Contains("routines"))
            foreach (var r in _draft.SuggestedRoutines) draftTarget.Routines.Add(NewRoutine(r, draftTarget.Category));
        // A ticked path change rewords its step in place (an existing step keeps its identity).
        foreach (var (ch, i) in _draft.PathChanges.Select((c, i) => (c, i)))
            if (_ticks.Contains(ChangeKey(i)) && Raldalio.Application.Plan.PlanPath.RewordTarget(draftTarget, ch) is { } target)
                Raldalio.Application.Plan.PlanPath.ApplyReword(target, ch.Becomes);
        // Ticked suggested steps are added; unticked ones are left out.
        Raldalio.Application.Plan.PlanPath.Apply(draftTarget, _draft.SuggestedPath.Where((_, i) => _ticks.Contains(StepKey(i))));
        // This repeats what MarkObjectiveEdited does; a change to one should be made in both.
        if (!draftTarget.IsNew && draftTarget.ObjectiveId is { } eo) {
            var ex = Session.ObjectiveExtras(draftTarget.Key);
            if (!ex.Recorded.Contains("edited")) ex.Recorded.Add("edited");
            EvtaRel.UI.Profile.Assessment.Domain.DomainVocab.ApplyDecision(Session, draftTarget);
        }
        Session.MarkChanged();
    }

    /// <summary>
    /// Wait defaults to false, so a group is only marked as waiting when a caller passes it
    /// explicitly.
    /// </summary>
    private sealed partial record Group(string Head, IReadOnlyList<string> Items, bool Wait = false);
}
