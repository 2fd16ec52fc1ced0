/*
 * Drafts routines for one objective through the API and turns the draft into tickable proposals,
 * in two modes. In "draft-routine" mode it reworks one existing routine chosen by Request.Routine.
 * In "draft-routines" mode it suggests new routines for the whole objective. DraftRoutinesAsync
 * fills _routineDraft, RoutineProposals reads it to build the list shown at stage 2, and
 * UseRoutineDraft writes back only what _ticks holds before marking the objective and session
 * changed. The title, subtitle, rule, finish and refusal texts each switch on the flow and on
 * whether _stage is 2.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Assessment.Flows;

public partial class AsmtFlowDrawer : ComponentBase, System.IAsyncDisposable
{
	/// <summary>
	/// Holds the last draft returned by the API. It stays null until DraftRoutinesAsync completes,
	/// and the readers below return empty or do nothing while it is null.
	/// </summary>
	private PlanRoutineDraftResult? _routineDraft;

	private Microsoft.JSInterop.IJSObjectReference? _shell;
	private bool _reveal;

	private AssessmentFlowRequest? _loaded;
	private bool _busy;
	private string? _failure;

	private const string Overwrites = "Overwrites what is written";
	private const string PathGroup = "The path";
	private string? _comment, _reason;
	private int? _moveTo;
	private string? _meetingNotes;
	private string? _pick, _closing, _review, _reopenReason, _reopenNote;
	private string? _brief;

	private PlanObjectiveDraftResult? _draft;
	private PlanAboutMeDraftResult? _aboutDraft;
	private PlanDomainDraftResult? _domainDraft;
	private PlanRiskDraftResult? _riskDraft;
	private string? _personRelationship;
	private string? _helperNote, _helperFrom, _openedAs;

	private bool IsRoutineFlow =>
		Request.Flow is "draft-routine" or "draft-routines";

	/// <summary>
	/// Treats Request.Routine as an index into the objective's routines. A negative or out-of-range
	/// index gives null, as does a missing objective; for example, index 3 with three routines
	/// gives null.
	/// </summary>
	private PlanAssessmentRoutineDto? ItemRoutine =>
		Request.Routine is int i && ItemObjective != null && i >= 0 && i < ItemObjective.Routines.Count
			? ItemObjective.Routines[i] : null;

	private string RoutineName => ItemRoutine is { } r
		? Domain.RoutineWalk.Name(r) : "This routine";

	/// <summary>
	/// In single mode, each change from RoutineWalk.Changes becomes a pre-ticked proposal. The
	/// "when" change shows its current value as text, while other changes carry the current wording
	/// through NowOf and note a reword only when text already existed. In plan mode, each drafted
	/// routine becomes one proposal.
	/// </summary>
	private List<Proposal> RoutineProposals()
	{
		if (_routineDraft is null || ItemObjective is null) return new();
		if (Request.Flow == "draft-routine")
		{
			if (ItemRoutine is not { } row
				|| _routineDraft.Routines.FirstOrDefault() is not { } draft) return new();
			return Domain.RoutineWalk.Changes(row, draft)
				.Select(c => c.Key == "when"
					? new Proposal(c.Key, "", c.Label, null, "Now " + c.Now, c.Proposed, null, true,
						null, null)
					: new Proposal(c.Key, "", c.Label,
						string.IsNullOrWhiteSpace(c.Now) ? null : "Rewords what is written", null,
						c.Proposed, null, true, null, NowOf(c.Now))).ToList();
		}
		// Only indices returned by TickedAtFirst start ticked. The keys "r0", "r1" and so on must
		// match the keys UseRoutineDraft looks for in _ticks.
		var first = Domain.RoutineWalk
			.TickedAtFirst(_routineDraft.Routines.Count).ToHashSet();
		return _routineDraft.Routines.Select((r, i) => new Proposal(
			$"r{i}", "", r.TaskName, null,
			Domain.DomainVocab.PriorityLead(r.Priority)
				+ Domain.RoutineWalk.WhenLine(r.PreferredTime, r.Days, r.CanDefer),
			RoutineSteps(r), null, first.Contains(i), null, null)).ToList();
	}

	/// <summary>
	/// Joins the instructions with the labelled safeguards. The list pattern matches any non-empty
	/// result, so an empty string falls back to "No steps written".
	/// </summary>
	private static string RoutineSteps(PlanDraftRoutineDto r) =>
		RecordBody(r.Instructions, Labelled("Safeguards", r.Safeguards)) is [_, ..] s
			? s : "No steps written";

	// One request shape for both modes
	private async Task DraftRoutinesAsync(string? brief)
	{
		// Skips the API call when there is no objective, or when single mode's index does not
		// resolve to a routine.
		if (ItemObjective is not { } o
			|| (Request.Flow == "draft-routine" && ItemRoutine is null)) return;
		// The current routine is sent only in single mode. OtherTasks receives the chosen index in
		// single mode and null in plan mode.
		_routineDraft = await Api.DraftPlanRoutinesAsync(A.Id, new PlanRoutineDraftRequest
		{
			Mode = Request.Flow == "draft-routine"
				? PlanRoutineDraftMode.Single
				: PlanRoutineDraftMode.Plan,
			Routine = Request.Flow == "draft-routine" && ItemRoutine is { } routine
				? Domain.RoutineWalk.Draft(routine) : null,
			ObjectiveKey = o.Key,
			ObjectiveId = o.ObjectiveId,
			ObjectiveType = o.ObjectiveType,
			LifeDomainId = o.LifeDomainId,
			Statement = o.Statement,
			WhatStaffDo = o.WhatStaffDo,
			Safeguards = o.Safeguards,
			Category = o.Category,
			RoutineTasks = Domain.RoutineWalk.OtherTasks(o,
				Request.Flow == "draft-routine" ? Request.Routine : null),
			ManagerBrief = brief
		});
	}

	private void UseRoutineDraft()
	{
		if (_routineDraft is null || ItemObjective is null) return;
		if (Request.Flow == "draft-routine")
		{
			// Only the keys asked for: the whole routine is sent
			// to be judged, but only its changes are written back
			if (ItemRoutine is not { } routine
				|| _routineDraft.Routines.FirstOrDefault() is not { } draft) return;
			// Apply is given the ticks, so unticked changes are not written.
			Domain.RoutineWalk.Apply(routine, draft, _ticks);
		}
		else
		{
			// Only the ticked tasks are added
			var from = _routineDraft.Routines
				.Select((_, i) => i).Where(i => _ticks.Contains($"r{i}")).ToHashSet();
			// Collects the indices whose "r{i}" key is ticked; an empty set means nothing is
			// added.
			Domain.RoutineWalk.AddTicked(ItemObjective, _routineDraft.Routines, from);
		}
		// Both branches reach this point, so either kind of write marks the objective edited and
		// the session changed.
		MarkObjectiveEdited(ItemObjective);
		Session.MarkChanged();
	}

	private System.Collections.Generic.IReadOnlyList<System.Collections.Generic.KeyValuePair<string, string>> RoutineFacts()
	{
		// At stage 2 no facts are shown; the proposals take their place.
		if (_stage == 2 || ItemObjective is not { } objective)
			return System.Array.Empty<System.Collections.Generic.KeyValuePair<string, string>>();
		if (Request.Flow == "draft-routine" && ItemRoutine is { } row)
			return
			[
				new("The routine", Domain.RoutineWalk.Name(row) + " · "
					+ Domain.RoutineWalk.WhenLine(row.PreferredTime, row.Days, row.CanDefer,
						row.PreferredTimeUntil)),
				new("For the " + ItemNoun, ItemText),
				new("Reads", "The " + ItemNoun + "'s What staff do, the journals pinned against it and the notes pinned for this review"),
				new("Leaves alone", "The task and its priority"),
			];
		// Blank routines are left out of both the count and the names. For example, two named
		// routines and one blank give "2 · A, B".
		var now = objective.Routines.Where(r => !Domain.RoutineWalk.IsBlank(r)).ToList();
		return
		[
			new("The " + ItemNoun, ItemText),
			new("Routines now", now.Count != 0
				? $"{now.Count} · {string.Join(", ", now.Select(r => Domain.RoutineWalk.Name(r)))}"
				: "None yet"),
			new("Reads", "What staff do, the journals pinned against the " + ItemNoun
				+ " and the notes pinned for this review"),
		];
	}

	private string RoutineTitle => Request.Flow == "draft-routine"
		? _stage == 2 ? "What Raldalio would change" : "Adjust this routine with Raldalio"
		: _stage == 2 ? "Routines Raldalio would add" : "Suggest routines with Raldalio";

	private string RoutineSubtitle => Request.Flow == "draft-routine"
		? _stage == 2 ? RoutineName + " · " + Count(Proposals.Count, "change", "changes") + " proposed."
			: RoutineName + " · reads its " + ItemNoun + " and the journals."
		: _stage == 2 ? ItemText + " · " + Count(Proposals.Count, "routine", "routines")
			+ " suggested" + (IsNeed ? ", none of them already on it." : ".")
		: IsNeed
			? ItemText + " · reads the support need, its routines and the journals."
			: ItemText + " · reads the goal, What staff do and the pinned journals.";

	private string RoutineRule => Request.Flow == "draft-routine"
		? _stage == 2 ? "Untick anything you want to keep as it is."
			: "Say what should change. Nothing is written until you use it."
		: _stage == 2 ? "Tick the ones to add. Each one can be edited after."
		: "It suggests a few. Nothing is added until you use it.";

	private string RoutineFinish => Request.Flow == "draft-routine"
		? _stage == 2 ? "Use the ticked changes"
		: "Propose it"
		: _stage == 2 ? "Add the ticked routines" : "Suggest routines";

	/// <summary>
	/// At stage 2 the finish is refused while no proposal is ticked. Before that, only single mode
	/// refuses, when the routine does not resolve or the brief is blank, so plan mode can start
	/// without a brief.
	/// </summary>
	private bool RoutineRefused => _stage == 2
		? !Proposals.Any(p => _ticks.Contains(p.Key))
		: Request.Flow == "draft-routine"
			&& (ItemRoutine is null || string.IsNullOrWhiteSpace(_brief));


	private string ProposalHead => Request.Flow switch
	{
		"draft-routine" => "What it would change",
		"draft-routines" => "Routines it would add",
		_ => "What it would write"
	};

	private const string StepPrefix = "step", ChangePrefix = "chg";
}
