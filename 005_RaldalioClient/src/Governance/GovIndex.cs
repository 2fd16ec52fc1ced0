using Raldalio.Application.DTOs.Governance;
using Raldalio.Core.Governance;
using System.Globalization;

namespace Raldalio.Client.Governance;

/// <summary>Every lookup the pages would otherwise each repeat: a name by Id, a meeting by Id, a
/// day word. Built once on arrival, so the pages read rather than search.</summary>
public sealed class GovIndex
{
    /// <summary>
    /// Every date and number in this class is formatted with this culture, so labels do not follow
    /// the browser's locale.
    /// </summary>
    public static readonly CultureInfo Nz = Raldalio.Core.NzCulture.Nz;

    private readonly Dictionary<int, string> _names;
    private readonly Dictionary<int, GovMeetingDto> _meetings;
    /// <summary>
    /// This map is filled in the constructor rather than with ToDictionary, so it tolerates
    /// repeated item Ids.
    /// </summary>
    private readonly Dictionary<int, (GovMeetingDto Meeting, GovItemDto Item)> _items = new();

    public GovIndex(GovCentreDto centre)
    {
        Centre = centre;
        // ToDictionary throws when two people share an Id, so a snapshot with a repeated person Id
        // fails here rather than showing either name.
        _names = centre.People.ToDictionary(p => p.Id, p => p.Name);
        // A repeated meeting Id throws here for the same reason.
        _meetings = centre.Meetings.ToDictionary(m => m.Id);
        // Items are keyed by item Id across all meetings, and the indexer overwrites, so if two
        // items share an Id the one in the later meeting in list order wins.
        foreach (var m in centre.Meetings)
            foreach (var i in m.Items)
                _items[i.Id] = (m, i);
        // Every action, in the order the plan states them, with its area.
        PlanActions = centre.Plan.Priorities.SelectMany(p => p.Actions.Select(a => (p, a))).ToList();
    }

    public GovCentreDto Centre { get; }
    public GovViewerDto Viewer => Centre.Viewer;
    /// <summary>
    /// The time of day is dropped, so every day comparison in this class works on whole days.
    /// </summary>
    public DateTime Today => Centre.Today.Date;
    public bool Board => Viewer.Board;

    /// <summary>Every plan action with its priority area, in plan order.</summary>
    public IReadOnlyList<(GovPriorityDto Area, GovPlanActionDto Action)> PlanActions { get; }

    /// <summary>13 Feb 2026.</summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    /// <summary>The same, or blank when there is no date.</summary>
    public static string Day(DateTime? d) => d is DateTime x ? Day(x) : string.Empty;

    /// <summary>Days from today, zero for today, negative for the past.</summary>
    public int DaysTo(DateTime d) => (d.Date - Today).Days;

    /// <summary>A person's name. Never a blank where a name should be.</summary>
    public string Name(int? id) =>
        id is int i && _names.TryGetValue(i, out var n) ? n : "Nobody";

    /// <summary>
    /// Everyone not marked current is left out of Directors and Owners, but Name still finds them
    /// by Id.
    /// </summary>
    public IEnumerable<GovPersonDto> Current => Centre.People.Where(p => p.Current);

    /// <summary>Directors, for who may vote.</summary>
    public IEnumerable<GovPersonDto> Directors => Current.Where(p => p.Director);

    /// <summary>Who may own a plan or a document: management and the board.</summary>
    public IEnumerable<GovPersonDto> Owners => Current.Where(p => p.Manager || p.Director);

    /// <summary>A list of names: members, who could not come, what they did, who may vote.</summary>
    public string Names(IReadOnlyList<int> ids)
    {
        // An empty list reads "Nobody", the same as an unknown Id, so a blank never shows where
        // names belong.
        if (ids.Count == 0) return Name(null);
        return string.Join(", ", ids.Select(i => Name(i)));
    }

    /// <summary>A person's role, or null when the person is not known.</summary>
    public string RoleOf(int id) => Centre.People.FirstOrDefault(p => p.Id == id)?.Role;

    // --- Meetings and items, by what they are called --------------------------

    public GovMeetingDto Meeting(int? id) => id is int i && _meetings.TryGetValue(i, out var m) ? m : null;

    /// <summary>The meeting's title, as the governance rules word it.</summary>
    public static string Title(GovMeetingDto m) => GovernanceRules.MeetingTitle(m.Type, m.Date);

    /// <summary>The title without " Meeting" and the day, "Board · 3 Nov 2025", "Finance and Risk Committee · 5 May 2026"; "Between meetings" when there is no meeting.</summary>
    public string MeetingLabel(int? id) =>
        Meeting(id) is { } m ? Title(m).Replace(" Meeting", string.Empty, StringComparison.Ordinal) + " · " + Day(m.Date) : "Between meetings";

    /// <summary>Which meeting, for reading back on the new record: "Finance and Risk Committee Meeting · 5 May 2026".</summary>
    public string MeetingName(int? id) => Meeting(id) is { } m ? Title(m) + " · " + Day(m.Date) : string.Empty;

    /// <summary>
    /// This returns null, not a default tuple, when the item Id is unknown.
    /// </summary>
    public (GovMeetingDto Meeting, GovItemDto Item)? Item(int id) => _items.TryGetValue(id, out var t) ? t : null;

    // --- Which agenda is open -------------------------------------------------

    /// <summary>The newest draft meeting, if there is one.</summary>
    public GovMeetingDto Draft => Centre.Meetings.Where(m => m.Status == GovMeetingStatus.Draft).OrderByDescending(m => m.Date).FirstOrDefault();

    /// <summary>The newest draft meeting dated before the given day, other than the one named.</summary>
    public GovMeetingDto DraftBefore(DateTime date, int? self = null) =>
        Centre.Meetings.Where(m => m.Id != self && m.Status == GovMeetingStatus.Draft && m.Date.Date < date.Date)
            .OrderByDescending(m => m.Date).FirstOrDefault();

    /// <summary>The first meeting on a later day that confirms a draft: one that names the draft,
    /// or one that names no meeting at all.</summary>
    public GovMeetingDto ConfirmerOf(GovMeetingDto draft) => Centre.Meetings.Where(m => m.Date.Date > draft.Date.Date && (m.ConfirmsId is null || m.ConfirmsId == draft.Id)).OrderBy(m => m.Date).FirstOrDefault();

    /// <summary>Every decision anywhere, newest meeting first.</summary>
    public IReadOnlyList<GovDecision> Decisions => Centre.Meetings
        .SelectMany(m => m.Items.Where(i => i.DecisionRef is not null)
            .Select(i => new GovDecision(i.Id, i.DecisionRef, i.DecisionText ?? string.Empty, i.Topic, m)))
        .OrderByDescending(d => d.Meeting.Date).ThenByDescending(d => d.Ref, StringComparer.Ordinal).ToList();

    /// <summary>
    /// Each call rebuilds and re-sorts the full Decisions list, so the cost grows with every
    /// decision in the snapshot.
    /// </summary>
    public GovDecision Decision(int itemId) => Decisions.FirstOrDefault(d => d.ItemId == itemId);

    /// <summary>Actions from earlier meetings, or raised by the meeting's day between meetings, that
    /// are still open or were closed between the previous meeting and this one, earliest due first.</summary>
    public IReadOnlyList<GovActionDto> MattersArising(GovMeetingDto meeting)
    {
        // The previous meeting is any meeting strictly earlier, whatever its status. With none,
        // every action closed on or before this meeting's date counts.
        var previous = Centre.Meetings.Where(m => m.Date < meeting.Date).OrderByDescending(m => m.Date).FirstOrDefault();
        // Actions tied to a meeting missing from the snapshot are dropped, because the lifted
        // comparison against a null date is false. The window for closed actions includes both
        // ends. For example, with the previous meeting on 3 Nov and this one on 5 May, an action
        // closed on 3 Nov appears here and also at the 3 Nov meeting.
        return Centre.Actions
            .Where(a => a.MeetingId != meeting.Id)
            .Where(a => a.MeetingId is int id ? Meeting(id)?.Date < meeting.Date : a.CreatedAt.Date <= meeting.Date)
            .Where(a => a.Status == GovActionStatus.Open || (a.ClosedOn is DateTime c && c <= meeting.Date && (previous == null || c >= previous.Date)))
            .OrderBy(a => a.Due).ToList();
    }

    /// <summary>The actions an item of a meeting produced, in number order.</summary>
    public IReadOnlyList<GovActionDto> ActionsOf(GovMeetingDto meeting, int itemNumber)
        => Centre.Actions.Where(a => a.MeetingId == meeting.Id && a.ItemNumber == itemNumber).OrderBy(a => a.Number).ToList();

    /// <summary>Every item anywhere that links to a record, newest meeting first.</summary>
    public IReadOnlyList<(GovMeetingDto Meeting, GovItemDto Item)> DiscussedAt(GovRegister register, int recordId) =>
        Centre.Meetings.OrderByDescending(m => m.Date)
            .SelectMany(m => m.Items.Where(i => i.Links.Any(l => l.Register == register && l.RecordId == recordId)).Select(i => (m, i)))
            .ToList();

    // --- Records, by Id -------------------------------------------------------

    public GovRiskDto Risk(int id) => Centre.Risks.FirstOrDefault(r => r.Id == id);
    public GovComplianceDto Compliance(int id) => Centre.Compliance.FirstOrDefault(c => c.Id == id);
    /// <summary>A live one, else an archived one: a link keeps resolving after the document is archived.</summary>
    public GovDocumentDto Document(int id) => Centre.Documents.FirstOrDefault(d => d.Id == id) ?? Centre.Archived.FirstOrDefault(d => d.Id == id);

    /// <summary>"Archived 14 Mar 2026 · replaced by Conflict of Interest Policy · 3 versions", for the archived row.</summary>
    public static string ArchivedLine(GovDocumentDto d) =>
        $"{(d.ArchivedOn is { } day ? "Archived " + Day(day) : "Archived")} · {(!string.IsNullOrEmpty(d.ReplacedByTitle) ? "replaced by " + d.ReplacedByTitle : d.ReplacedById is null ? "not replaced" : "replaced")}" +
        $" · {d.Versions.Count(v => !v.FromHistory) switch { 1 => "1 version", var n => n.ToString(Nz) + " versions" }}";
    /// <summary>Whether the document is filed away: only the Archived list carries ArchivedOn.</summary>
    public static bool IsArchived(GovDocumentDto d) => d.ArchivedOn is not null;
    /// <summary>The live policies that could be named as replacing this document.</summary>
    public IReadOnlyList<GovDocumentDto> Replacements(GovDocumentDto d) =>
        Centre.Documents.Where(x => x.Id != d.Id && x.Kind == GovDocumentKind.Policy && (d.BoardOnly || !x.BoardOnly)).ToList();

    /// <summary>Whether the document may be deleted: its kind can be archived and its versions,
    /// counting taken-back and back-catalogue ones, allow it.</summary>
    public static bool CanDelete(GovDocumentDto d) => GovernanceRules.CanArchive(d.Kind) && GovernanceRules.CanDelete(d.Versions, v => v.TakenBack || v.FromHistory);

    public GovActionDto Action(int id) => Centre.Actions.FirstOrDefault(a => a.Id == id);
    public GovInterestDto Interest(int id) => Centre.Interests.FirstOrDefault(i => i.Id == id);
    public GovResolutionDto Resolution(int id) => Centre.Resolutions.FirstOrDefault(r => r.Id == id);
    public GovFinanceDto Finance(int id) => Centre.Finance.FirstOrDefault(f => f.Id == id);
    /// <summary>
    /// FirstOrDefault on a tuple list gives a tuple whose Action is null when nothing matches. The
    /// null check turns that miss into a null result.
    /// </summary>
    public (GovPriorityDto Area, GovPlanActionDto Action)? PlanAction(int id) =>
        PlanActions.FirstOrDefault(p => p.Action.Id == id) is var hit && hit.Action is not null ? hit : null;

    public static RiskRating Rating(GovRiskDto r) => GovernanceRules.Rate(r.Likelihood, r.Consequence);
    public ComplianceState State(GovComplianceDto c) => GovernanceRules.StateOf(c.NextDue, Today);
    /// <summary>
    /// A document with no review date is never overdue.
    /// </summary>
    public bool ReviewOverdue(GovDocumentDto d) => d.NextReview is DateTime n && n.Date < Today;
    /// <summary>
    /// Only open actions can be overdue, and an action due today is not yet overdue.
    /// </summary>
    public bool Overdue(GovActionDto a) => a.Status == GovActionStatus.Open && a.Due.Date < Today;

    /// <summary>Who owns a document: its owning body and the people named, or the people named alone.</summary>
    public string OwnerOf(GovDocumentDto d) => !string.IsNullOrEmpty(d.OwnerBody)
        ? string.Join(", ", new[] { BodyWord(d.OwnerBody) }.Concat(d.OwnerIds.Select(i => Name(i))))
        : Names(d.OwnerIds);

    /// <summary>The body's name for reading, using the organisation's own name where it applies.</summary>
    public string BodyWord(string body) => GovernanceRules.OwnerBodyWord(body, Centre.OrganisationName);

    /// <summary>Who drafts it: the authors' names. Blank when nobody is named as author.</summary>
    public string AuthorsOf(GovDocumentDto d) => d.AuthorIds.Count == 0 ? string.Empty : Names(d.AuthorIds);

    // --- Documents: which version is in force, when to review -----------------

    /// <summary>The version in force as a word, "v2"; "No file" when none is in force.</summary>
    public string VersionWord(GovDocumentDto d) => InForce(d) is { } v ? GovernanceRules.VersionWord(v.Number) : "No file";

    /// <summary>The version that is in force today. See GovernanceRules.InForce for the rules.</summary>
    public GovVersionDto InForce(GovDocumentDto d) => GovernanceRules.InForce(d.Versions, v => v.Number, v => v.InForceFrom, v => v.TakenBack || v.FromHistory, Today);

    /// <summary>The version waiting to take over, if one has been set a date ahead.</summary>
    public GovVersionDto Waiting(GovDocumentDto d) => d.Versions.FirstOrDefault(v => v.InForceFrom is DateTime f && f.Date > Today);

    /// <summary>Whether the document's kind is kept as text.</summary>
    public static bool IsPolicy(GovDocumentDto d) => GovernanceRules.IsText(d.Kind);

    /// <summary>Whether the first live version carries text; with no live version, whether there
    /// is any version at all.</summary>
    public static bool IsText(GovDocumentDto d) => d.Versions.FirstOrDefault(v => !v.FromHistory) is { } v ? v.HasText : d.Versions.Count > 0;

    /// <summary>The documents whose draft is an import not yet checked.</summary>
    public IReadOnlyList<GovDocumentDto> Unchecked =>
        Centre.Documents.Where(d => d.Draft is { IsImport: true }).ToList();

    /// <summary>The documents with a draft, not an import, put to the given meeting.</summary>
    public IReadOnlyList<GovDocumentDto> ForApprovalAt(int meetingId) =>
        Centre.Documents.Where(d => d.Draft is { IsImport: false } dr && dr.ForMeetingId == meetingId).ToList();

    /// <summary>A document's state in one line: the version live and who approved it, an unchecked
    /// import, a version waiting to take over, a draft in hand, or a file not yet imported.</summary>
    public string PolicyLine(GovDocumentDto d)
    {
        var live = InForce(d);
        var line = live is null
            ? (d.Versions.FirstOrDefault(v => v.TakenBack) is { } taken
                ? $"Not live, version {taken.Number.ToString(Nz)} taken back as not approved"
                : "Not live, no version approved yet")
            : $"Version {live.Number.ToString(Nz)} is live · approved by {live.ApprovedBy}";
        // An unchecked import returns before the waiting version and the draft are added, so the
        // line then says nothing of a version set to take over.
        if (d.Draft is { } draft && draft.IsImport) return live is not null
            ? line + $" · version {draft.Number.ToString(Nz)} imported from {draft.FileName ?? "a file"}, not checked"
            : $"Not live, imported from {draft.FileName ?? "a file"} · not checked";
        // The waiting version is appended before the draft, so the line reads live version, then
        // waiting version, then draft.
        if (Waiting(d) is { } waiting) line += $" · version {waiting.Number.ToString(Nz)} live from {Day(waiting.InForceFrom.Value)}";
        // A draft returns here, so the note about an unimported file below only appears when there
        // is no draft.
        if (d.Draft is { } work) return line + $" · version {work.Number.ToString(Nz)} drafted" + (Meeting(work.ForMeetingId) is { } m ? $", for the meeting on {Day(m.Date)}" : "");
        // This note applies only when the live version has a file but no text, and the wording
        // depends on the file's extension.
        return line + (live is { HasText: false, File: { } f } ? " · not imported yet, the file is " + FileKind(f.FileName) : "");
    }
    // How the file is described, from its extension.
    private static string FileKind(string name) => System.IO.Path.GetExtension(name).ToLowerInvariant() switch { ".pdf" => "a PDF", ".docx" or ".doc" => "a Word file", _ => "a file" };

    /// <summary>
    /// The quarter includes both its first and last day.
    /// </summary>
    public bool InQuarter(DateTime d)
    { var (from, to) = GovernanceRules.QuarterSpan(Today); return d.Date >= from && d.Date <= to; }

    /// <summary>A linked record as a kind word and a title, for lists that link to one; a record
    /// no longer there says so.</summary>
    public (string Word, string Title) LinkLabel(GovLinkDto l)
    {
        switch (l.Register)
        {
            // Each case breaks on a miss and falls to the final return, so a deleted record still
            // gets a label rather than an exception.
            case GovRegister.Risk: if (Risk(l.RecordId) is { } rk) return (GovernanceRules.RiskRef(rk.Number), rk.Title); break;
            case GovRegister.Plan: if (PlanAction(l.RecordId) is { } pa) return ("Plan", pa.Action.What); break;
            case GovRegister.Compliance: if (Compliance(l.RecordId) is { } c) return ("Compliance", c.Requirement); break;
            // Reports are labelled with the general word "Document". Other kinds use the rules'
            // word for their kind.
            case GovRegister.Document: if (Document(l.RecordId) is { } doc) return (doc.Kind == GovDocumentKind.Report ? "Document" : GovernanceRules.Word(doc.Kind), doc.Title); break;
            case GovRegister.Finance: if (Finance(l.RecordId) is { } f) return ("Finance", f.Measure); break;
            // The plan header always resolves and ignores RecordId, since there is only one plan.
            case GovRegister.PlanHeader: return ("Plan", "Annual Business Plan " + GovernanceRules.YearLabel(Centre.Plan.YearStart));
        }
        // With no match, the register's enum name becomes the kind word.
        return (l.Register.ToString(), "No longer in the register");
    }

    /// <summary>Everything a link can point at: the plan as a whole, every risk, each plan action,
    /// every compliance duty, document and finance measure, each with its label.</summary>
    public IReadOnlyList<(GovLinkDto Link, string Kind, string Title)> Linkable()
    {
        // The whole plan is linked with RecordId 0, which LinkLabel never reads. Archived
        // documents are not offered, although Document still resolves them for links that already
        // exist.
        var all = new List<GovLinkDto> { new() { Register = GovRegister.PlanHeader, RecordId = 0 } };
        all.AddRange(Centre.Risks.Select(r => new GovLinkDto { Register = GovRegister.Risk, RecordId = r.Id }));
        all.AddRange(PlanActions.Select(p => new GovLinkDto { Register = GovRegister.Plan, RecordId = p.Action.Id }));
        all.AddRange(Centre.Compliance.Select(c => new GovLinkDto { Register = GovRegister.Compliance, RecordId = c.Id }));
        all.AddRange(Centre.Documents.Select(d => new GovLinkDto { Register = GovRegister.Document, RecordId = d.Id }));
        all.AddRange(Centre.Finance.Select(f => new GovLinkDto { Register = GovRegister.Finance, RecordId = f.Id }));
        // Each link is labelled through LinkLabel, so each one costs a linear search of its
        // register.
        return all.Select(l => { var (k, t) = LinkLabel(l); return (l, k, t); }).ToList();
    }
}
