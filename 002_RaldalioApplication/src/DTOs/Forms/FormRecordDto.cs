using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// One form record as the cockpit reads and acts on it: identity, subject, the
/// mirrored workflow columns, the author from committed history, and — on the
/// by-id read — the layered body and answers the profile and print fold. Backs
/// the read and the launch and decision endpoints on Raldalio.Api <c>FormsController</c>;
/// design-side DTOs assemble the form-types catalog instead. Every derived name is
/// the folding service's strict read (it returns null for any id it cannot resolve,
/// never a placeholder); <see cref="ClientLeaderName"/> is the one policy-gated read
/// among them — a name when the caller holds FormsViewManager or is a history
/// leader of the client, null otherwise. <see cref="SharedWith"/>,
/// <see cref="SharedOthers"/> and <see cref="SendBackTo"/> are returned manholes
/// only. Client handling lives on <see cref="FormListRowDto"/> (every row); the
/// quiz block — acting position, the question right now, the attempt log, and the
/// cockpit's fixed critical actions, all strictly derived — is null for a form type
/// that carries no quiz.
/// </summary>
public sealed record FormRecordDto
{
    /// <summary>
    /// The list row this record extends. Client handling lives on it, so the same client fields
    /// reach both the list and this by-id read, and it is never null.
    /// </summary>
    public FormListRowDto Row { get; init; } = new() { Id = 0, Reference = "", AuthorId = 0 };
    /// <summary>The edit token at the read — send it back on the next save; a stale one conflicts.</summary>
    public int Version { get; init; }
    /// <summary>The frozen stage layers (form-specific first) the editor renders and the profile folds in buckets.</summary>
    public FormDefinitionBody Body { get; init; } = new();
    /// <summary>The per-question answers — the latest answer event per key.</summary>
    public Dictionary<string, FormValue> Answers { get; init; } = [];
    /// <summary>The manhole to save to; null when no worksheet page is open to the caller now.</summary>
    public string? WriteStep { get; init; }
    /// <summary>Whether the caller may save any of it — managers override every gate.</summary>
    public bool CanWrite { get; init; }
    /// <summary>The workflow decisions so far, each with its note verbatim.</summary>
    public List<FormDecision> Decisions { get; init; } = [];
    /// <summary>Who started the form — its earliest committed history event's actor; null on unattributed history (replication, seed) and a legacy scanner import.</summary>
    public string? AuthorLeaderName { get; init; }
    /// <summary>The client's family leaders/counselors, names separated by ", " — an accountability read (who sees a minor's sensitive form), so gated on FormsViewManager or a leader in the client's own history and null for anyone else — and for a form opened by position id.</summary>
    public string? ClientLeaderName { get; init; }
    /// <summary>Full folder address a colleague's removed copy left behind ("Folder > Folder"), when this form was cut out for a named colleague; otherwise null — a backstop the flow replaces by naming the new place as a plain notice.</summary>
    public string? SharedWith { get; init; }
    /// <summary>How many more systems' removed copies were left behind — the single notice never tells secrets across a system boundary.</summary>
    public int SharedOthers { get; init; }
    /// <summary>The two positions this stage's hands rest on — the target for the cockpit's "It's on you" control; empty when no stage is current.</summary>
    public List<int> HandOnPositionIds { get; init; } = [];
    /// <summary>Named targets <em>across the current break</em> — every position some other role holds and taken something on this form, descended to the form's current role — plus that stage's <see cref="FormStageDefinition.DirectedReturnOptions"/>; empty when the caller is a plain member (a named-position return is for the form's own role's trusted few).</summary>
    public List<FormStageRefDto> SendBackTo { get; init; } = [];
    /// <summary>
    /// Whether this caller may withdraw the form. Its rule is computed where the record is built,
    /// not here.
    /// </summary>
    public bool CanWithdraw { get; init; }
    /// <summary>Whether this caller may ask to stop an approved item — the action's own ask rule (the sender or the type's form-manager override, where the action is manageable); mirrors <see cref="FormListRowDto.CanRequestCancellation"/> but null-weak-identity safe.</summary>
    public bool CanRequestCancellation { get; init; }
    /// <summary>Whether this caller may answer a pending cancellation request — opening it rides its ask's grant; ending the item rides the type's own manage grant, so a sender without the grant opens every form and ends none.</summary>
    public bool CanDecideCancellation { get; init; }
    /// <summary>Whether this caller may ask to leave early — same rule at the action's own return-date step.</summary>
    public bool CanAskEndEarly { get; init; }
    /// <summary>Whether this caller may answer a pending end-early request — mirrors <see cref="CanDecideCancellation"/>'s split.</summary>
    public bool CanDecideEndEarly { get; init; }
    /// <summary>
    /// Whether this caller may take back a pending end-early request. When it is taken back,
    /// EndEarlyBack keeps the asker's return date, which stays standing.
    /// </summary>
    public bool CanWithdrawEndEarly { get; init; }
    /// <summary>The asker's told-back return date — the back a denied or withdrawn end-early leaves standing; null in every other state.</summary>
    public DateTime? EndEarlyBack { get; init; }
    /// <summary>The leave's first covered day — the start the date ladder derived it from; null on a form that carries none or whose dates do not cover it.</summary>
    public DateTime? LeaveFirstLastDay { get; init; }
    /// <summary>The leave's formed last day — the floor a return date must clear; null on a form that carries none or whose dates do not cover it.</summary>
    public DateTime? LeaveLastDay { get; init; }
    /// <summary>Whether this caller may post to the form's shared thread — sender, current worker, leader, or form managers.</summary>
    public bool CanReply { get; init; }
    /// <summary>Whether this caller may post actions onto the shared board the last-item prompt reads — the thread's rule, so a whole closed item blocks it equally (stricter than <see cref="CanRequestCancellation"/>/<see cref="CanAskEndEarly"/>/<see cref="CanServeFeedback"/>, which ignore it).</summary>
    public bool CanAddActions { get; init; }
    /// <summary>Whether this caller may discard this unresolved item — sender or form managers while no role has taken up work or left <see cref="FormStageRefDto"/> anything; discarding ends the item's life (to trash and the shared thread closed; the submission and its answers retained).</summary>
    public bool CanDiscard { get; init; }
    /// <summary>Every distinct status in this item's committed history, include-marks aside, chronology first then the old tags' rank (stage, turn, handoff, then the discard's terminal rank) then name — the stages the form has been through, for the status-sentence labels and the decisions went to; powers the "went to" line.</summary>
    public List<string> Reached { get; init; } = [];
    /// <summary>The current sub-assembly status, disambiguated — "Leader > Youth Performance"; null when no stage is current.</summary>
    public string? StageKey { get; init; }
    /// <summary>parts_submitted events by part id -> who (the empty tail while a part takes planned rounds; the round's newest stands), and their rounds; every part submitted is one bucket.</summary>
    public Dictionary<string, FormPartByDto> PartsBy { get; init; } = [];
    /// <summary>True when this read rides the three-file interop's form-set tail (<c>frmset0.csv</c> + <c>frm2.csv</c> + <c>fval2.csv</c>), false off the modern tables; the two sources coexist in one client's history, so this says where <em>this</em> record was read, not anything about the client. The body, answers, history, feedback, and sent link fold the same either way; legacy records carry no attachments, no linked actions, and (when leaderless) no thread entries.</summary>
    public bool FromLegacy { get; init; }
    /// <summary>The full audit walk in chronological order; only the workflow-dated entries carry a date.</summary>
    public List<FormTimelineRowDto> Timeline { get; init; } = [];
    /// <summary>The thread's timeline, bottom first — the freeform entries with the side lanes, every code line included.</summary>
    public List<FormActionDto> Actions { get; init; } = [];
    /// <summary>The next sensible one-click actions, at most three; suggested from committed history — submitted goes to the leader, a decision bounces to the author, approved goes to Acounting — and never auto-done; the caller only adds actions.</summary>
    public List<FormSuggestedActionDto> SuggestedActions { get; init; } = [];
    /// <summary>The distinct forms linked here, in either direction — newest link first, a link's timestamp standing for both rows. On a modern form every row is a live link; on a legacy form the export adds the two file manual grids (the review list to this form marked <see cref="FormLinkedDto.IsManual"/>, the forward list live). Values always come from a whole item's full answer map.</summary>
    public List<FormLinkedDto> Linked { get; init; } = [];
    /// <summary>Form types linked to the started form (ids) — the define-time suggestions (a minimum of <see cref="FormTypeDefinitionBody.MinimumLinkedForms"/>); empty once at least one is linked.</summary>
    public List<FormTypeRefDto> SuggestedLinks { get; init; } = [];
    /// <summary>The attached files in attach order — names and sizes only; the bytes ride the file endpoint.</summary>
    public List<FormDocumentDto> Documents { get; init; } = [];
    /// <summary>The confirmation being asked — who and what the quiz's question is awaiting a tap from; null between confirmations. Holders of FormsViewManager always read the name and the note; everyone else only while it is their own open ask.</summary>
    public string? AskedName { get; init; }
    /// <summary>
    /// The note that goes with the confirmation being asked. It follows the same read gate as
    /// AskedName and is null between confirmations.
    /// </summary>
    public string? AskedNote { get; init; }
    /// <summary>
    /// When the confirmation was asked. It is null between confirmations, along with AskedName.
    /// </summary>
    public DateTime? AskedAt { get; init; }
    /// <summary>Who asked the standing question — the role's name, and for a named riser the riser staying under established view (ride's lifetime) or, with FormsViewManager, anyone; otherwise just whether a question is standing, nothing else strict.</summary>
    public string? AskedByName { get; init; }
    /// <summary>Whether this caller may raise a linked-forms question right now — see <see cref="FormTypeDefinitionBody.LinkedFormsCanBeRaised"/>.</summary>
    public bool CanRaiseLinked { get; init; }
    /// <summary>Every linkable current form type whose open presence this client does not already have (regardless of how many) — the cockpit's raise-to-start list; empty when the caller may not raise.</summary>
    public List<FormTypeRefDto> LinkableTypes { get; init; } = [];
    /// <summary>The quiz block — null when this form type carries no quiz.</summary>
    public FormQuizStateDto? Quiz { get; init; }
    /// <summary>This item's feedback system — every state's folded notices, read gate and write gate, by the item's watchers on its current path; empty on a form type that carries no feedback system.</summary>
    public List<FormFeedbackDto> Feedback { get; init; } = [];
    /// <summary>Whether this caller may read the item's feedback — the system's read gate (members of the watchers) or FormsViewManager; always false on a modern form until the seat path exists.</summary>
    public bool ReadsFeedback { get; init; }
    /// <summary>Whether this caller may put a state's feedback — the system's write gate; this single-purpose read names no state, the cockpit's open path names one.</summary>
    public bool CanWriteFeedback { get; init; }
    /// <summary>The name of whoever a watcher-put state's next read directs a remaining watcher to act; null through the system's current states, and always null on a legacy form.</summary>
    public string? FeedbackTo { get; init; }
    /// <summary>The name of the remaining watcher who put the feedback the form is sitting with — a feedback-directed bounce's actor (the resolution event names them and acts in their role); null on anything else.</summary>
    public string? SentBackFrom { get; init; }
    /// <summary>How many items of this form this client has been given out (unreset pulls, modern field or the inferred legacy reading) — always at least 1, since there is no zero-round pull; the caller's read on its last batch is this minus <see cref="FormTypeDefinitionBody.MaxRoundsPerClient"/> for the zero-rounds check.</summary>
    public int Round { get; init; }
    /// <summary>Who's got the last round open as anyone may read it — its submissions (never decisions, a return being one) since its assign, the author aside for contributions, the client included; null when there is no open round, or when the leader-typed grids read it ambiguous (one shared pool with no taker) — the give-out dialog falls back to who has already handed their pieces in.</summary>
    public string? RoundBy { get; init; }
    /// <summary>The open round's optional pull note — the assign event's written note; null when none was given or there is no open round.</summary>
    public string? RoundNote { get; init; }
    /// <summary>Whether this caller may close the round now: the committed-history floors are met (every rostered form-manager leader and the client have contributed, or the eighteen-day stall passed), the round has no recorded conflict, no backlog is under way, and the caller holds a form-manager lane of the client.</summary>
    public bool CanGiveOut { get; init; }
    /// <summary>Every Added form the caller may pull right now, per distinct checkout kind (a type with both a reset and an unreset row appears under each, never both in the body list); each kind's list is empty once the caller is at its cap. Pulling as another family member is the dialog's own acting-as step — the type's checkout responsibilities are about acting as the client, since a corrective re-pull has to reset the prior round with the type's reset responsibility (which may be its author's) and open the new one with the type's unreset responsibility (which is the client's alone). Empty for a caller with no such grant; the client has none of Review's throw-backs and every repair is a re-pull. The cockpit's checkout button opens when a kind here is not empty.</summary>
    public Dictionary<string, List<FormRecentDto>> Recent { get; init; } = [];
    /// <summary>The form-type-scoped enrollment this form was started with — the one manhole that holds a link to the form (<see cref="FormStageRefDto.Label"/> names the option it was reached with), with its alias and the client's alias; null when the form was started outside an enrollment.</summary>
    public FormSentLinkDto? SentLink { get; init; }
    /// <summary>The journal entry this form was made from — the one manhole that holds a link from a form back to the entry (quote and reaction folded), with the client's alias for the label; null when the form was started outside a journal entry. The dates print and the commitment types' manual uploads read through this link.</summary>
    public FormJournalLinkDto? FromJournal { get; init; }
    /// <summary>The shifts a pay form covers, each with its pay code; null for a form that covers none.</summary>
    public List<FormShiftDto>? Shifts { get; init; }
}

/// <summary>A shift a pay form covers.</summary>
public sealed record FormShiftDto
{
    /// <summary>The pay code; null while it has none.</summary>
    public string? PayCode { get; init; }
}
