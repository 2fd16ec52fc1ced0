using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile.Assessment.Domain;
using EvtaRel.UI.Profile.Assessment.Steps;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Assessment.Flows
{
#pragma warning disable 1591, CS8625, CS8618, CS8601, CS8602, CS8604

    /// <summary>The drawer for one piece of an assessment — a decision on a goal, need or risk, a meeting, a person, or a draft's suggestions.</summary>
    public partial class AsmtFlowDrawer : ComponentBase, IAsyncDisposable
    {
        [Parameter, EditorRequired] public AssessmentSession Session { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        [Parameter] public EventCallback<string> OnDone { get; set; }

        /// <summary>What was asked of this drawer.</summary>
        [Parameter, EditorRequired] public AssessmentFlowRequest Request { get; set; }

        private PlanAssessmentDto A => Session.Assessment;

        /// <summary>Whether anything has been typed since the drawer opened.</summary>
        private bool HoldsTyping => _openedAs is not null && Typing() != _openedAs;

        /// <summary>Every field this drawer writes through, fingerprinted together.</summary>
        private string Typing() => FormFingerprint.Of(new
        {
            Comment = _comment ?? "", Reason = _reason ?? "", _moveTo, _meetingType, _meetingDate, MeetingNotes = _meetingNotes ?? "", _pick,
            Closing = _closing ?? "", Review = _review ?? "", ReopenReason = _reopenReason ?? "", ReopenNote = _reopenNote ?? "",
            Brief = _brief ?? "", Ticks = _ticks.OrderBy(t => t, StringComparer.Ordinal).ToList(),
            _personName, PersonRelationship = _personRelationship ?? "", _helperRole, HelperNote = _helperNote ?? "", _helperFrom
        });

        protected override void OnParametersSet()
        {
            // Starts over only when a different request is handed in.
            if (_loaded == Request) return;
            _loaded = Request;
            _failure = null;
            _comment = _reason = _meetingNotes = null;
            _moveTo = null;
            _stage = 1;
            _brief = Request.Brief;
            _draft = null;
            _aboutDraft = null;
            _domainDraft = null;
            _riskDraft = null;
            _routineDraft = null;
            _ticks.Clear();
            LoadPerson();
            if (Request.Flow == "decide")
            {
                // Depends on _loaded and Request already being set, because CurrentChoice reads
                // Choices, and Choices reads the request's flow and item.
                _pick = CurrentChoice();
                // A risk's resolved reason takes precedence over an objective's closing statement.
                _closing = ItemRisk?.ResolvedReason ?? ItemObjective?.ClosingStatement;
                _review = ItemObjective?.WhenToReview;
                (_reopenReason, _reopenNote) = ItemObjective is { } it ? Extras(it) is { } x ? (x.ReopenReason, x.ReopenNote) : default : default;
            }
            if (Request.Flow == "meeting" && MeetingIndex is { } i && i < A.Meetings.Count)
            {
                var meeting = A.Meetings[i];
                _meetingType = meeting.MeetingType;
                _meetingDate = meeting.MeetingDate;
                _meetingNotes = meeting.Notes;
            }
            else
            {
                // A new meeting starts as a phone call dated today.
                _meetingType = MyPlanAssessmentMeetingType.PhoneCall;
                _meetingDate = DateTime.Today;
            }
            // Taken last, after every field is filled from the request, so HoldsTyping only
            // reports changes the user makes and not the loading itself.
            _openedAs = Typing();
        }

        /// <summary>Brings the section just appended into view.</summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Cleared before the awaits, so a render that happens while the import is running does
            // not scroll a second time.
            if (!_reveal) return;
            _reveal = false;
            try
            {
                // Imported once and cached, then reused by every later scroll until the drawer is
                // disposed.
                _shell ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
                await _shell.InvokeVoidAsync("revealSelected", ".as-drawer .as-dbody > :last-child");
            }
            catch
            {
                // A missing module must never break the drawer itself.
            }
        }

        /// <summary>
        /// Chooses an action — and brings the section that has to be filled in onto the page,
        /// not somewhere below what the drawer can show.
        /// </summary>
        private void Pick(string key)
        {
            var firstPick = _pick != key;
            _pick = key;
            // Only a change of choice scrolls. Picking the same choice again leaves the page where
            // it is. A scroll is only needed when the choice opens a section to fill in.
            _reveal = firstPick && (NeedsStatement || (EndedRecord && key == "reopen"));
        }

        public async ValueTask DisposeAsync()
        {
            // Disposal must not throw, for example when the JS runtime is already gone.
            try { if (_shell is not null) await _shell.DisposeAsync(); } catch { }
        }

        private Task CloseAsync() => OnClose.InvokeAsync();

        // The meeting being edited, if that's what this is
        private int? MeetingIndex => int.TryParse(Request.ItemKey, out var i) ? i : null;
        private bool IsDraft => Request.Flow is "draft" or "draft-about" or "draft-domain" or "draft-risk" or "draft-routine" or "draft-routines";

        /// <summary>The life domain a goal's suggestions are being drawn up for, when one was picked.</summary>
        private int? DraftDomainId => Request.Flow == "draft-domain" && int.TryParse(Request.ItemKey, out var i) ? i : null;

        /// <summary>That domain, when one was picked.</summary>
        private PlanAssessmentDomainDto? DraftDomain => Session.Domain(DraftDomainId);

        /// <summary>The person or helper being edited, if that's what this is.</summary>
        private int? ParticipantIndex => Request.Flow == "participant" && int.TryParse(Request.ItemKey, out var i) && i < A.Extras.Participants.Count ? i : null;
        private int? HelperIndex => Request.Flow == "helper" && int.TryParse(Request.ItemKey, out var i) && i < A.Extras.Helpers.Count ? i : null;

        /// <summary>
        /// People a helper can be drawn from — everyone asked about except the people already somebody's helper,
        /// so the same person isn't added twice.
        /// </summary>
        private List<PlanAssessmentParticipantDto> PickableParticipants =>
            A.Extras.Participants.Where(p => A.Extras.Helpers.All(h => h.Name != p.Name)).ToList();

        /// <summary>Fills the form with whoever is being edited, or with a clear form for somebody new.</summary>
        private void LoadPerson()
        {
            _personName = string.Empty;
            _personRelationship = _helperNote = _helperFrom = null;
            // The default role is worked out from the extras before any existing helper's role
            // replaces it.
            _helperRole = AsmtSetupStep.DefaultRole(A.Extras);
            if (ParticipantIndex is { } i)
            {
                _personName = A.Extras.Participants[i].Name;
                _personRelationship = A.Extras.Participants[i].Relationship;
            }
            // Both checks can't match together, because each index requires its own flow.
            if (HelperIndex is { } h)
            {
                var helper = A.Extras.Helpers[h];
                _personName = helper.Name;
                _personRelationship = helper.Relationship;
                _helperRole = helper.Role;
                _helperNote = helper.Note;
            }
        }

        /// <summary>Copies somebody already in the plan onto the form, so they only need their role and what they do.</summary>
        private void PickHelperFrom(PlanAssessmentParticipantDto? participant)
        {
            // Clearing the pick leaves an empty string, not null, so the form can tell a cleared
            // pick apart from never having picked.
            _helperFrom = participant?.Name ?? string.Empty;
            _personName = participant?.Name ?? string.Empty;
            _personRelationship = participant?.Relationship;
        }

        /// <summary>Writes the form back into the record being edited — or into a new one.</summary>
        private void SavePerson()
        {
            // _personName is set to a non-null value in both LoadPerson and PickHelperFrom.
            var name = _personName.Trim();
            if (Request.Flow == "participant")
            {
                var person = ParticipantIndex is { } i ? A.Extras.Participants[i] : new PlanAssessmentParticipantDto();

                // Leaving somebody around as a helper under the old name would make every who's-who read as two people.
                foreach (var helper in A.Extras.Helpers.Where(x => ParticipantIndex is not null && x.Name == person.Name))
                {
                    helper.Name = name;
                    // A blank relationship keeps the helper's own value, while the participant
                    // itself gets an empty string.
                    helper.Relationship = _personRelationship ?? helper.Relationship;
                }
                person.Name = name;
                person.Relationship = _personRelationship ?? string.Empty;
                if (ParticipantIndex is null) A.Extras.Participants.Add(person);
            }
            else
            {
                var helper = HelperIndex is { } i ? A.Extras.Helpers[i] : new PlanAssessmentHelperDto();
                helper.Name = name;
                helper.Relationship = _personRelationship ?? string.Empty;
                helper.Role = _helperRole;
                // A blank note is stored as null. Any other note is trimmed.
                helper.Note = string.IsNullOrWhiteSpace(_helperNote) ? null : _helperNote.Trim();
                if (HelperIndex is null) A.Extras.Helpers.Add(helper);
            }
            // Runs after both branches, so renames and new helpers are reconciled in the same way.
            AsmtSetupStep.SyncHelperNames(A.Extras);
            // Marks the session only after the form has been written back.
            Session.MarkChanged();
        }

        // ─────────────── What's being looked at ───────────────
        private PlanAssessmentObjectiveDto? ItemObjective => Session.Objective(Request.ItemKey);
        private PlanAssessmentRiskDto? ItemRisk => Session.Risk(Request.ItemKey);
        private int? ItemDomainId => ItemObjective?.LifeDomainId ?? ItemRisk?.LifeDomainId;

        private string ItemNoun =>
            ItemRisk is not null ? "risk" : ItemObjective is { } o ? AssessmentWords.Noun(o.ObjectiveType) : "item";

        /// <summary>A record being written without a single statement — there's nothing to decide between yet.</summary>
        private bool NoStatement => ItemObjective is { } added && string.IsNullOrWhiteSpace(added.Statement);

        private string ItemText => (ItemObjective?.Statement ?? ItemRisk?.Summary) is { Length: > 0 } text ? text : $"New {ItemNoun} — nothing written yet";
        /// <summary>
        /// An author id of zero or less is never treated as the current user, even when the user id
        /// is also zero.
        /// </summary>
        private bool IsMine => A.AuthorId > 0 && A.AuthorId == Session.CurrentUserId;
        private string AuthorWord => IsMine ? "you" : Author;
        private string Author => A.AuthorName ?? "The author";
        private string DomainName(int? id) => Session.Domain(id)?.Name ?? "no domain";
        private IEnumerable<PlanAssessmentObjectiveDto> Goals => A.Objectives.Where(o => o.ObjectiveType == MyPlanObjectiveType.Goal);
        private IEnumerable<PlanAssessmentObjectiveDto> Needs => A.Objectives.Where(o => o.ObjectiveType == MyPlanObjectiveType.CareSupport);

        private static string Count(int n, string one, string many) => n == 1 ? "1 " + one : $"{n} {many}";

        private bool IsNeed => ItemObjective?.ObjectiveType == MyPlanObjectiveType.CareSupport;

        /// <summary>Added or changed at this review rather than planned before it — nothing to reopen, route or record.</summary>
        private bool IsNewRecord => ItemObjective?.IsNew ?? ItemRisk?.IsNew ?? false;
        private bool Held => ItemObjective is { } o && DomainVocab.IsHeld(o);
        private bool EndedRecord => ItemObjective is { } o && DomainVocab.IsEnded(o);

        /// <summary>Whether the choice ends the item — or, for a risk, resolves it.</summary>
        private bool Ending => _pick is { } p && (p.StartsWith("end-") || p == "resolve");

        /// <summary>The choices a decision on this item offers.</summary>
        private IReadOnlyList<Choice> Choices
        {
            get
            {
                // Only the decide flow offers choices. Every other flow gets an empty list.
                if (Request.Flow != "decide") return Array.Empty<Choice>();
                // A record added at this review can only be added.
                if (IsNewRecord) return
                [
                    new("add", "Add it to the plan",
                        ItemRisk is not null ? "It goes on the plan when this assessment is approved." : "It is created when this assessment is approved, and becomes active once the service agreement is signed.",
                        "Add it", "Changed your mind? Remove it from the page instead.")
                ];
                if (ItemRisk is not null) return
                [
                    new("no-change", "No change", "It stays on the plan as it is.", "Record no change"),
                    new("resolve", "Resolve", "It is no longer a risk. Say what changed.", "Resolve it", "Its safeguards come off the plan when this is approved. Write what changed.")
                ];
                // Checked before Held, so an ended record never offers resume or hold.
                if (EndedRecord) return !IsNeed
                    ? [
                        new("leave", "Leave it ended", "It stays " + DomainVocab.EndedWord(ItemObjective!).ToLowerInvariant() + " and off the plan.", "Leave it ended"),
                        new("reopen", "Reopen", "Back to active when this is approved. Staff can journal on it again.", "Reopen the goal", "A reopen and its reason are recorded against your name.")
                    ]
                    : [
                        new("leave", "Leave it ended", "It stays ended and its routines stay off the phone.", "Leave it ended"),
                        new("reopen", "Reopen", "Back to active when this is approved. Its routines are offered on the phone again.", "Reopen the support need", "A reopen and its reason are recorded against your name.")
                    ];
                // For a need, the message counts the routines that stop, for example "Its 2
                // routines stop" or "Its 1 routine stops".
                var effect = IsNeed
                    ? $"Its {Count(ItemObjective!.Routines.Count, "routine stops", "routines stop")} being offered on the phone when this is approved."
                    : "An ending goes live the moment the assessment is approved.";
                var list = new List<Choice>();
                // A held item offers resume in place of no change and hold, since it is already
                // paused.
                if (Held)
                    list.Add(new Choice("resume", "Resume", "Back to active when this review is approved. Staff can journal on it again.", "Resume it"));
                else
                {
                    list.Add(new Choice("no-change", "No change", "It stays exactly as it is.", "Record no change"));
                    list.Add(new Choice("hold", "Put on hold", IsNeed ? "Pausing. The next review has to decide again." : "Pausing. The next review has to decide again, and staff cannot journal on it meanwhile.", "Put it on hold", "Write why it is being paused. The next review reads it before deciding again."));
                }
                list.Add(new Choice("end-achieved", "End — Achieved", IsNeed ? "The support is no longer needed at this level." : $"{Session.FirstName} has reached this goal. Time to celebrate and move on.", "End it as achieved", effect));
                list.Add(new Choice("end-not-achieved", "End — Not achieved", IsNeed ? "It did not work. Say why in the closing statement." : "It did not land this time. Reflect honestly on why.", "End it as not achieved", effect));
                list.Add(new Choice("end-cancelled", "End — Cancelled", IsNeed ? "Life moved on, or somebody else is doing it now." : "Life moved on, or the support is no longer needed.", "End it as cancelled", effect));
                return list;
            }
        }

        private Choice? Picked => Choices.FirstOrDefault(c => c.Key == _pick);

        /// <summary>Ending and pausing both need a reason written down.</summary>
        private bool NeedsStatement => Ending || _pick == "hold";

        /// <summary>The choice recorded earlier for this item, or the first one on offer.</summary>
        private string? CurrentChoice()
        {
            if (Request.ItemKey is not { } key) return null;
            var extras = A.Extras.ObjectiveExtras.TryGetValue(key, out var found) ? found : null;
            var current = extras?.Action switch
            {
                "end" when extras.EndOutcome is { } outcome => "end-" + outcome,
                "resolve" or "no-change" or "hold" or "resume" or "reopen" or "leave" => extras.Action,
                _ => null
            };
            // Falls back to the first choice on offer when the recorded action isn't among the
            // current choices, for example "hold" recorded on an item that is now held and only
            // offers "resume". An empty choice list gives null.
            return current is not null && Choices.Any(c => c.Key == current) ? current : Choices.FirstOrDefault()?.Key;
        }

        /// <summary>What a line says now, trimmed — or nothing when it's blank.</summary>
        private static string? NowOf(string? current) => string.IsNullOrWhiteSpace(current) ? null : current.Trim();

        /// <summary>Marks a row whose line already has wording.</summary>
        private static string? Over(string? current) => string.IsNullOrWhiteSpace(current) ? null : Overwrites;

        /// <summary>The rows the current draft proposes.</summary>
        private IReadOnlyList<Proposal> Proposals =>
            Request.Flow switch
            {
                "draft" => ObjectiveProposals(),
                "draft-about" => AboutProposals(),
                "draft-domain" => DomainProposals(),
                "draft-risk" => RiskProposals(),
                "draft-routine" or "draft-routines" => RoutineProposals(),
                _ => []
            };

        /// <summary>The rows a goal's or need's draft proposes.</summary>
        private List<Proposal> ObjectiveProposals()
        {
            if (_draft is not { } d || ItemObjective is not { } item) return [];
            var rows = new List<Proposal>();
            // A path-only draft re-asks the path and says nothing else — anything the staff member wrote is left exactly as it was.
            if (!PathDraft)
            {
                // A suggested statement is only offered when nothing has been written yet, so
                // wording the staff member wrote is never replaced.
                if (!string.IsNullOrWhiteSpace(d.Statement) && string.IsNullOrWhiteSpace(item.Statement))
                    rows.Add(new Proposal("statement", "", $"The {ItemNoun}", null, null, d.Statement));
                // A level that isn't in DomainVocab.Levels is dropped silently instead of showing
                // a row with no label.
                if (d.SupportLevel is { } level && level != item.SupportLevel &&
                    DomainVocab.Levels.FirstOrDefault(l => l.Value == level).Label is { } levelWord)
                    rows.Add(new Proposal("level", "", "Support level", null, $"Now {DomainVocab.LevelLabel(item.SupportLevel)}", $"{levelWord} · {DomainVocab.Levels.First(l => l.Value == level).Hint}"));
                if (!string.IsNullOrWhiteSpace(d.WhereWeAre)) rows.Add(new Proposal("where", "", "Where we are", Over(item.WhereWeAre), null, d.WhereWeAre, null, true, null, NowOf(item.WhereWeAre)));
                if (!string.IsNullOrWhiteSpace(d.WhatStaffDo)) rows.Add(new Proposal("staff", "", "What staff do", Over(item.WhatStaffDo), null, d.WhatStaffDo, null, true, null, NowOf(item.WhatStaffDo)));
                if (!string.IsNullOrWhiteSpace(d.Safeguards)) rows.Add(new Proposal("safe", "", "Safeguards", Over(item.Safeguards), null, d.Safeguards, null, true, null, NowOf(item.Safeguards)));
                if (!string.IsNullOrWhiteSpace(d.Category) && string.IsNullOrWhiteSpace(item.Category)) rows.Add(new Proposal("area", "", "Area", null, "The chip this domain offers", d.Category));
                if (d.SuggestedRoutines.Count > 0)
                {
                    var after = item.Routines.Count;
                    rows.Add(new Proposal("routines", "", "Routines", null,
                        after == 0 ? $"Adds {Count(d.SuggestedRoutines.Count, "routine", "routines")} — a support need cannot be submitted without one" : $"{Count(after, "routine becomes", "routines become")} {after + d.SuggestedRoutines.Count}",
                        RoutineLines(d.SuggestedRoutines)));
                }
            }
            // Rewordings of lines already on the path come first.
            var reworded = 0;
            foreach (var (change, index) in d.PathChanges.Select((c, i) => (c, i)))
            {
                var reword = PlanPath.RewordTarget(item, change);
                // Changes that match no existing line are skipped, so the rows' keys keep their
                // draft positions with gaps where a change was skipped.
                if (reword is null) continue;
                reworded++;
                var what = change.Kind == PlanDraftStepKind.Rung ? "rung" : "milestone";
                rows.Add(new Proposal(ChangeKey(index), PathDraft ? "What it would change" : "The path — what it would change",
                    reword.Label,
                    reword.Saved ? $"Rewords a saved {what}" : $"Rewords a {what} added at this review",
                    null, change.Becomes, null, true, null, NowOf(reword.Milestone?.Description ?? reword.Rung?.Description)));
            }
            // The group title depends on whether the path is new, the draft is path-only, or
            // rewordings already opened a path group.
            var path = FreshPath ? "The path it would create" : PathDraft ? "What it would add" : reworded > 0 ? "The path — what it would add" : PathGroup;
            var shown = PlanPath.Steps(item).Count;
            foreach (var (step, index) in d.SuggestedPath.Select((s, i) => (s, i)))
            {
                // Rungs that extend an existing step take no number. Every other step gets the
                // next number after the steps already on the path. For example, with 3 steps
                // shown, a new milestone is 4 and an extending rung stays unnumbered.
                var number = step.Kind != PlanDraftStepKind.Rung || step.Extends is null ? (int?)++shown : null;
                rows.Add(new Proposal(StepKey(index), path, StepTitle(step, number), null, StepNote(item, step, FreshPath),
                    PlanPath.Lines([step], number ?? 1)));
            }
            return rows;
        }

        /// <summary>The key a suggested step's row is tracked by — its position in the draft's path.</summary>
        private static string StepKey(int index) => $"{StepPrefix}{index}";

        /// <summary>The key a rewording change's row is tracked by — its position in the draft's changes.</summary>
        private static string ChangeKey(int index) => $"{ChangePrefix}{index}";

        /// <summary>Whether a row is one of the path proposals, by how its key is built.</summary>
        private static bool IsPathRow(Proposal p) => p.Key.StartsWith(StepPrefix, StringComparison.Ordinal) || p.Key.StartsWith(ChangePrefix, StringComparison.Ordinal);

        /// <summary>
        /// A record with no statement gets a full draft even when only the path was asked for,
        /// because there is nothing for a path to hang from yet.
        /// </summary>
        private bool PathDraft => Request.Flow == "draft" && Request.PathOnly && !NoStatement;
    }
}
