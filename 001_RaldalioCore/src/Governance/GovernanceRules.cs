namespace Raldalio.Core.Governance;

using System.Globalization;

/// <summary>Pure Governance rules. No database, so they test on their own.</summary>
public static class GovernanceRules
{
    public const int TitleMax = 300;
    public const int TextMax = 4000;
    public const int LongTextMax = 20000;
    public const int NameMax = 120;
    public const int WrittenByMax = 200;
    public const long MaxFileBytes = 20L * 1024 * 1024;

    /// <summary>How close a due date is before it is flagged "Due", in days.</summary>
    public const int DueWindowDays = 90;

    public static readonly IReadOnlyList<string> Likelihoods =
    [
        "Rare", "Unlikely", "Possible", "Likely", "Almost certain",
    ];

    public static readonly IReadOnlyList<string> Consequences =
    [
        "Minor", "Moderate", "Significant", "Major", "Severe",
    ];

    public static readonly IReadOnlyList<string> RiskCategories =
    [
        "Workforce", "Technology", "Financial", "Compliance", "Operational", "Service quality", "Reputation",
    ];

    /// <summary>Delivery order: the lead works a plan forwards, so the bars read that way.</summary>
    public static readonly IReadOnlyList<PlanProgress> ProgressOrder =
    [
        PlanProgress.NotStarted, PlanProgress.Underway, PlanProgress.OnTrack, PlanProgress.AtRisk, PlanProgress.Complete,
    ];

    public static readonly IReadOnlyList<string> Frequencies =
    [
        "Monthly", "Quarterly", "Six-monthly", "Annual", "Every two years", "Every three years",
    ];

    public static readonly IReadOnlyList<string> DocumentAreas =
        ["Corporate", "Service", "Governance", "People", "Finance"];

    public static readonly IReadOnlyList<string> Approvers = ["Board", "Management", "Shareholders"];

    /// <summary>
    /// Each index is clamped to 0..4 and shifted to 1..5, so the score runs 1 to 25. Likely (3) by
    /// Major (3) gives 4 × 4 = 16; an out-of-range 9 counts as 4.
    /// </summary>
    public static int Score(int likelihood, int consequence) => (Clamp(likelihood) + 1) * (Clamp(consequence) + 1);

    public static RiskRating Rate(int likelihood, int consequence)
    {
        // Bands by score: 20 and up is Extreme, 10 to 19 High, 5 to 9 Medium, 1 to 4 Low. Possible
        // by Moderate is 3 × 2 = 6, Medium.
        var score = Score(likelihood, consequence);
        return score switch
        {
            >= 20 => RiskRating.Extreme,
            >= 10 => RiskRating.High,
            >= 5 => RiskRating.Medium,
            _ => RiskRating.Low,
        };
    }

    public static bool IsHigh(RiskRating r) => r is RiskRating.Extreme or RiskRating.High;

    public static string Word(RiskRating r) => r.ToString();

    /// <summary>
    /// Out-of-range ranks name the nearest end of the list rather than throw.
    /// </summary>
    public static string LikelihoodWord(int l) => Likelihoods[Clamp(l)];
    public static string ConsequenceWord(int c) => Consequences[Clamp(c)];

    /// <summary>A selected 0..4 rank, or none. The action's progress is an index into
    /// <see cref="ProgressOrder"/>, so a form that forgot to set one must not record
    /// 0, which is NotStarted. Nor may one ride a forged post below NotStarted.</summary>
    public static bool ValidPick(int v) => v is >= 0 and <= 4;

    /// <summary>
    /// Keeps every lookup into the five-word lists in range, whatever rank is passed.
    /// </summary>
    private static int Clamp(int v) => Math.Clamp(v, 0, 4);

    /// <summary>The on-screen reference for a risk: R01, R02. The key never shows.</summary>
    public static string RiskRef(int number) => "R" + number.ToString("00", CultureInfo.InvariantCulture);

    public static string Word(PlanProgress p) => p switch
    {
        PlanProgress.NotStarted => "Not started",
        PlanProgress.Underway => "Underway",
        PlanProgress.OnTrack => "On track",
        PlanProgress.AtRisk => "At risk",
        PlanProgress.Complete => "Complete",
        _ => p.ToString(),
    };

    /// <summary>The on-screen reference for a plan action: P-12.</summary>
    public static string PlanActionRef(int id) => "P-" + id.ToString(CultureInfo.InvariantCulture);

    public static ComplianceState StateOf(DateTime nextDue, DateTime today)
    {
        // Both sides are cut to the date, so the time of day never moves an item between states.
        // Due today gives 0 days, which is Due, not Overdue.
        var days = (nextDue.Date - today.Date).Days;
        if (days < 0) return ComplianceState.Overdue;
        // Exactly 90 days out is still Due; 91 is Current.
        return days <= DueWindowDays ? ComplianceState.Due : ComplianceState.Current;
    }

    public static string Word(ComplianceState s) => s.ToString();

    /// <summary>The next due date for a schedule: one full interval on from the last
    /// time it was done, or from the date it fell due if that came later.</summary>
    public static DateTime RollForward(DateTime due, string frequency, DateTime doneOn)
    {
        // The first step is always taken, so the result is at least one interval past the due date
        // even when the work was done early.
        var next = Step(due.Date, frequency);
        // A schedule can be years behind; the bound is a safety net against a loop
        // that never ends.
        for (var guard = 0; next <= doneOn.Date && guard++ < 400; next = Step(next, frequency))
        {
        }
        // A quarterly item due 1 Jan and done 20 Jun steps 1 Apr, then 1 Jul, the first date past
        // 20 Jun. After 400 steps the loop stops and the date returned can still be on or before
        // the done date.
        return next;
    }

    /// <summary>
    /// Any frequency not named here, including "Annual" and an unknown or misspelt one, steps one
    /// year.
    /// </summary>
    private static DateTime Step(DateTime from, string frequency) => frequency switch
    {
        "Monthly" => from.AddMonths(1),
        "Quarterly" => from.AddMonths(3),
        "Six-monthly" => from.AddMonths(6),
        "Every two years" => from.AddYears(2),
        "Every three years" => from.AddYears(3),
        _ => from.AddYears(1),
    };

    public const string OrganisationBody = "Organisation";

    public static readonly IReadOnlyList<string> OwnerBodies = ["Organisation", "Board", "Shareholders"];

    /// <summary>The words as a paper would write them: the organisation is the whole
    /// organisation, so it is never shortened to "Org".</summary>
    public static string OwnerBodyWord(string body, string organisation) =>
        body == OrganisationBody
            ? string.IsNullOrWhiteSpace(organisation) ? "The organisation" : organisation.Trim()
            : body;

    /// <summary>Who owns it, as the register reads it: "Board, Executive Manager and
    /// Corporate Support Officer". The organisation holds as itself, for the reason
    /// <see cref="OwnerBodyWord"/> gives.</summary>
    public static string OwnersWord(string body, IReadOnlyList<string> people, string organisation)
    {
        var names = new List<string>();
        // The body leads the list, and only when one is set; blank people are dropped too, so
        // nothing leaves a stray comma.
        if (!string.IsNullOrWhiteSpace(body)) names.Add(OwnerBodyWord(body, organisation));
        names.AddRange(people.Where(p => !string.IsNullOrWhiteSpace(p)));
        // Three names read "A, B and C"; none gives an empty string.
        return names.Count switch
        {
            0 => string.Empty,
            1 => names[0],
            _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
        };
    }

    public static string Word(GovDocumentKind k) => k switch
    {
        GovDocumentKind.Policy => "Policy",
        GovDocumentKind.JobOffer => "Job offer",
        GovDocumentKind.EmploymentAgreement => "Employment agreement",
        GovDocumentKind.Resource => "Resource",
        _ => "Governance document",
    };

    /// <summary>Whether a file attached as a resource is a PDF. The extension is the
    /// fallback because some browsers send a PDF with a blank type.</summary>
    public static bool IsResourceFile(string fileName, string contentType) =>
        contentType.Contains("pdf", StringComparison.OrdinalIgnoreCase)
        || fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);

    public const string ResourceFileIsPdf =
        "A resource is a PDF. Save the document as a PDF and attach that.";

    public const string PolicyFileImported =
        "A policy's file is brought in with New policy, Import Word or PDF files, so its words are kept in Raldalio. Import it there, or write the new version on the policy.";

    /// <summary>A document kept as text, which can stand as a version.</summary>
    public static bool IsText(GovDocumentKind k) =>
        k is GovDocumentKind.Policy or GovDocumentKind.JobOffer or GovDocumentKind.EmploymentAgreement;

    /// <summary>An offer and an agreement: signed, and rendered to a PDF copy for the signer.</summary>
    public static bool IsEmployment(GovDocumentKind k) =>
        k is GovDocumentKind.JobOffer or GovDocumentKind.EmploymentAgreement;

    /// <summary>Who can open the policy now, as the list reads it: "Board only", or the
    /// positions that can read it.</summary>
    public static string SeenByWord(bool boardOnly) =>
        boardOnly ? "Board only" : "Positions with Governance access, and the Board";

    /// <summary>"the Employment agreement", "the Job offer and the Employment
    /// agreement": the documents a policy asks staff to acknowledge, named for the
    /// letter that asks them.</summary>
    public static string FormsWord(IReadOnlyList<string> forms) => ContractRules.AndList(
        [.. forms.Select(f => "the " + f)]);

    /// <summary>Who the policy line names, and what staff are asked to do with it.</summary>
    public static string StaffReadLine(
        bool boardOnly, PolicyReaders readers, IReadOnlyList<string> forms,
        IReadOnlyList<string> seniorPositions, string seniorBasis)
    {
        var reads = PolicyAudienceRules.Line(readers, boardOnly, seniorPositions, seniorBasis);
        // Board-only policies never add the acknowledgement sentence, even when forms are listed.
        if (boardOnly || forms.Count == 0) return reads + " Nobody reads a draft.";
        // Only the first letter is raised, so "the Job offer" becomes "The Job offer". FormsWord
        // is non-empty here because forms has at least one item.
        return reads + $" {char.ToUpperInvariant(FormsWord(forms)[0])}{FormsWord(forms)[1..]}"
            + $" also {(forms.Count == 1 ? "asks" : "ask")} staff to acknowledge the live"
            + " version. Nobody reads a draft.";
    }

    /// <summary>What the draft of a document means, said under it.</summary>
    public static string DraftReadLine(int? inForce, IReadOnlyList<string> forms)
    {
        const string head = "This draft is not live: only positions with Governance access can read it. ";
        // A null in-force number means no version is live at all.
        if (inForce is not { } v)
            return head + (forms.Count == 0 ? "No version is live yet." : "No version is live yet, so staff have nothing to read on " + FormsWord(forms) + ".");
        return head + VersionName(v) + " stays the live policy until this draft is approved"
            + (forms.Count == 0 ? "." : ", and is the one staff acknowledge on " + FormsWord(forms) + ".");
    }

    /// <summary>The short name for one version: v1, v2.</summary>
    public static string VersionWord(int n) => "v" + n.ToString(CultureInfo.InvariantCulture);

    /// <summary>The full name, for a form and for the page's title: "Version 1".</summary>
    public static string VersionName(int n) => "Version " + n.ToString(CultureInfo.InvariantCulture);

    /// <summary>The version in force: the highest number that is not taken back and
    /// whose in-force date has come. A version with no date counts as in force.</summary>
    public static T? InForce<T>(
        IEnumerable<T> versions, Func<T, int> number, Func<T, DateTime?> inForceFrom,
        Func<T, bool> takenBack, DateTime today) where T : class =>
        versions.Where(v => !takenBack(v) && (inForceFrom(v) is not { } from || from.Date <= today.Date))
            .MaxBy(number);

    /// <summary>Only the newest version, brought in as an import and not already taken
    /// back, can be taken back.</summary>
    public static bool CanTakeBack(bool imported, bool takenBack, bool newest) =>
        imported && !takenBack && newest;

    /// <summary>A version was imported when it has both text and a file and no Board
    /// decision behind it.</summary>
    public static bool Imported(bool hasText, bool hasFile, bool hasDecision) =>
        hasText && hasFile && !hasDecision;

    /// <summary>Only a policy can be archived.</summary>
    public static bool CanArchive(GovDocumentKind k) => k == GovDocumentKind.Policy;

    /// <summary>A document goes for good while no version of it has been approved.</summary>
    public static bool CanDelete<T>(IEnumerable<T> versions, Func<T, bool> neverApproved) =>
        versions.All(neverApproved);

    /// <summary>Follows the chain of superseded versions from <paramref name="id"/> to
    /// the first one that is no longer in force, and names it; null when the chain
    /// ends, loops on itself or runs past eight steps.</summary>
    public static int? ReadInPlaceOf(int id, Func<int, (bool InForce, int? Supersedes)?> find)
    {
        // At most eight links are followed, so a long chain or a cycle longer than one step ends
        // in null rather than spinning.
        var at = id;
        for (var step = 0; step < 8; step++)
        {
            // An unknown id ends the walk with null.
            if (find(at) is not { InForce: var inForce, Supersedes: var next }) return null;
            if (!inForce) return at;
            // A version that names itself as superseded would loop forever, so it ends the walk.
            if (next is not { } onto || onto == at) return null;
            at = onto;
        }
        return null;
    }

    /// <summary>What the detail page says a step did. A taken-back version leaves the
    /// bookcase and stays, so it reads as what it did and what now stands; which
    /// version says it depends on whether there was one to stand in its place.</summary>
    public static string TakeBackLine(int number, int? liveAfter, int? draftNumber, IReadOnlyList<string> forms)
    {
        var text = VersionName(number) + " stops being live. It stays in the version list,"
                 + " marked as taken back, and nothing is deleted. ";
        // Only when an earlier approved version takes over again is it named.
        if (liveAfter is { } v) text += VersionName(v) + ", approved before it, is the live policy again. ";
        // An existing draft keeps its number; otherwise the taken-back text becomes the draft of
        // the next number, so taking back version 3 makes a draft of version 4.
        text += draftNumber is { } d
            ? "The draft of " + VersionName(d).ToLowerInvariant() + " stays as it is, and is the version"
              + " that needs the Board's approval."
            : "Its text becomes the draft of " + VersionName(number + 1).ToLowerInvariant() + ", which needs"
              + " the Board's approval before it goes live.";
        // Staff are told they have nothing to read only when forms exist and no earlier version
        // takes over.
        if (forms.Count > 0 && liveAfter is null)
            text += " Until then staff have no version to read on " + FormsWord(forms) + ".";
        return text;
    }

    public const int TakeBackReasonMax = 1000;

    public const string TakenBackWord = "Taken back, not approved";

    /// <summary>The line on a taken-back version: who took it back, when, and the
    /// reason given, if any.</summary>
    public static string TakenBackLine(string by, DateTime on, string reason)
    {
        // An empty name reads as "someone" rather than leaving a gap in the sentence.
        var name = by.Length > 0 ? by : "someone";
        var head = $"Taken back as not approved by {name}, {on.ToString("d MMM yyyy", NzCulture.Nz)}.";
        // A trailing full stop is trimmed before one is added, so a reason never ends in "..".
        var said = string.IsNullOrEmpty(reason) ? "" : " " + reason.TrimEnd('.') + ".";
        return head + said;
    }

    /// <summary>Saving an import asks one question the record needs: was it approved
    /// before it went on Raldalio, and can we say by whom and when.</summary>
    public enum ImportApproval
    {
        /// <summary>Not picked. The question must be answered, never guessed at.</summary>
        NotPicked,
        /// <summary>
        /// Both approver and day are required for this answer.
        /// </summary>
        AlreadyApproved,
        /// <summary>
        /// Saving needs only the text and the full import; no approver is asked for.
        /// </summary>
        NotApprovedYet,
        None = NotPicked,
        Yes = AlreadyApproved,
        No = NotApprovedYet,
    }

    /// <summary>Whether an import can be saved. When the Board has already approved
    /// it, the approver and the day are not optional.</summary>
    public static bool CanSaveImport(
        bool allCameAcross, bool hasText, ImportApproval approval, bool hasApprover, bool hasApprovedOn) =>
        allCameAcross && hasText && approval switch
        {
            ImportApproval.AlreadyApproved => hasApprover && hasApprovedOn,
            ImportApproval.NotApprovedYet => true,
            _ => false,
        };

    /// <summary>A version is approved either by a Board decision, or by a named
    /// approver on a given day.</summary>
    public static bool CanApproveVersion(bool hasDecision, bool hasApprover, bool hasApprovedOn) =>
        hasDecision || (hasApprover && hasApprovedOn);

    /// <summary>Why a version recorded as approved cannot be saved, or null when it can.</summary>
    public static string? NewVersionApprovalProblem(string? approvedBy, DateTime? approvedOn, DateTime today)
    {
        // Checks run in order and only the first problem is reported.
        if (approvedBy is null) return "Say who approved it, or pick the Board decision that approved it.";
        if (!Approvers.Contains(approvedBy)) return "Pick who approved it from the list.";
        if (approvedOn is null) return "Give the day it was approved.";
        // Compared by date only, so an approval dated today passes whatever the time.
        if (approvedOn.Value.Date > today.Date) return "The approval date is today or earlier.";
        return null;
    }

    /// <summary>Who approved a version, as the record reads it. The whole body (Board
    /// or Shareholders) takes "the"; anyone else reads on their own.</summary>
    public static string ApproverName(string approvedBy) =>
        approvedBy is "Board" or "Shareholders" ? "the " + approvedBy : approvedBy;

    public static string Word(GovMeetingType t) => t switch
    {
        GovMeetingType.Quarterly => "Quarterly Board Meeting",
        GovMeetingType.Special => "Special Board Meeting",
        GovMeetingType.Annual => "Annual Shareholders' Meeting",
        _ => t.ToString(),
    };

    public static string ShortWord(GovMeetingType t) => t switch
    {
        GovMeetingType.Quarterly => "Quarterly",
        GovMeetingType.Special => "Special",
        GovMeetingType.Annual => "Annual",
        _ => t.ToString(),
    };

    /// <summary>The title a meeting keeps: the year's quarter is on every pack, so the
    /// title says which one it is rather than the date (which moves by days each year).</summary>
    public static string MeetingTitle(GovMeetingType type, DateTime date) =>
        type == GovMeetingType.Quarterly
            ? "Q" + Quarter(date).ToString(CultureInfo.InvariantCulture) + " Board Meeting"
            : Word(type);

    /// <summary>A decision's own reference, D-25-01. The key never shows; the reference
    /// does, and it is the thing the minutes and a policy are argued from.</summary>
    public static string DecisionRef(int year, int number) =>
        "D-" + (year % 100).ToString("00", CultureInfo.InvariantCulture)
        + "-" + number.ToString("00", CultureInfo.InvariantCulture);

    /// <summary>A resolution's own reference: A-001. Independent of the decisions, so
    /// noting one does not shift every action after it.</summary>
    public static string ActionRef(int number) => "A-" + number.ToString("000", CultureInfo.InvariantCulture);

    /// <summary>A written resolution's reference, WR-2025-01.</summary>
    public static string ResolutionRef(int year, int number) =>
        "WR-" + year.ToString(CultureInfo.InvariantCulture) + "-" + number.ToString("00", CultureInfo.InvariantCulture);

    /// <summary>The declaration's own reference, I-01. Independent of the year, like
    /// every other reference Governance keeps.</summary>
    public static string InterestRef(int id) => "I-" + id.ToString("00", CultureInfo.InvariantCulture);

    /// <summary>A compliance item's own reference, C-12: how a plan or an action names the
    /// obligation it rests on.</summary>
    public static string ComplianceRef(int id) => "C-" + id.ToString(CultureInfo.InvariantCulture);

    /// <summary>A document's own reference, DOC-7: how a decision or a plan names the
    /// policy it rests on.</summary>
    public static string DocumentRef(int id) => "DOC-" + id.ToString(CultureInfo.InvariantCulture);

    /// <summary>A finance income item's own reference, F-7: how a decision or a plan
    /// names the budget it rests on.</summary>
    public static string FinanceRef(int id) => "F-" + id.ToString(CultureInfo.InvariantCulture);

    /// <summary>The organisation's year beginning 1 July the date falls in.</summary>
    public static DateTime YearStart(DateTime date) =>
        new(date.Month >= 7 ? date.Year : date.Year - 1, 7, 1);

    /// <summary>2025/26: the same label the Budget pages give the year.</summary>
    public static string YearLabel(DateTime yearStart) =>
        yearStart.Year.ToString(CultureInfo.InvariantCulture)
        + "/" + ((yearStart.Year + 1) % 100).ToString("00", CultureInfo.InvariantCulture);

    /// <summary>Quarter 1 to 4 of the organisation's year (July to September is Q1).</summary>
    public static int Quarter(DateTime date) => (date.Month + 5) % 12 / 3 + 1;

    /// <summary>"Q1 2025/26". The year does not turn over in January, so neither does
    /// the quarter label's year.</summary>
    public static string QuarterLabel(DateTime date) =>
        "Q" + Quarter(date).ToString(CultureInfo.InvariantCulture) + " " + YearLabel(YearStart(date));

    public static (DateTime From, DateTime To) QuarterSpan(DateTime date)
    {
        // Quarters are three months from 1 July: a date in November is Q2, so the span is 1 Oct to
        // 31 Dec.
        var from = YearStart(date).AddMonths((Quarter(date) - 1) * 3);
        // One day back from the next quarter's start gives the last day, whatever the month's
        // length.
        return (from, from.AddMonths(3).AddDays(-1));
    }
}
