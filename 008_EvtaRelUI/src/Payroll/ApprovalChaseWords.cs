using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Payroll;

/// <summary>The words around chasing open shifts. Pure, so the wording is checked without a screen or a database.</summary>
public static class ApprovalChaseWords
{
    /// <summary>The team review of shifts to approve.</summary>
    public const string ReviewRoute = "/appointments?review=team";

    public const string CardLabel = "Shifts to approve";

    /// <summary>
    /// The key is escaped so that characters such as "&amp;" or spaces cannot break the query. A
    /// key of "a b" gives "...&amp;visit=a%20b".
    /// </summary>
    public static string ShiftRoute(string key) => ReviewRoute + "&visit=" + Uri.EscapeDataString(key);

    /// <summary>
    /// Zero and one get their own wording. Any other value, negatives included, takes the last arm,
    /// where "N0" adds group separators and no decimals.
    /// </summary>
    public static string ToApprove(int n) => n switch
    {
        0 => "Nothing to approve",
        1 => "1 shift to approve",
        var c => c.ToString("N0", Nz) + " shifts to approve",
    };

    /// <summary>
    /// The tense depends on whether ApprovalChase.Overdue reports the due time as passed at now.
    /// The time phrase itself always comes from When.
    /// </summary>
    public static string Due(DateTime dueAt, DateTime now) =>
        (ApprovalChase.Overdue(dueAt, now) ? "approvals were due " : "approvals due ") + ApprovalChase.When(dueAt);

    /// <summary>
    /// The " · " separator and the due part appear only when DueAt has a value.
    /// </summary>
    public static string Line(ApprovalsDueDto d, DateTime now) =>
        ToApprove(d.Items.Count) + (d.DueAt is { } at ? " · " + Due(at, now) : "");

    /// <summary>The tile under the count. With no due time, it points at the open pay runs instead.</summary>
    public static string CardSub(ApprovalsDueDto d, DateTime now)
    {
        // Only items flagged Overdue are counted, so with three items, two of them overdue, and no
        // DueAt the tile reads "2 overdue · in the open pay runs".
        var overdue = d.Items.Count(i => i.Overdue);
        var due = d.DueAt is { } at ? Due(at, now) : "in the open pay runs";
        // The empty case is checked first, so an empty list reads "None left" rather than showing
        // the bare due phrase.
        return d.Items.Count == 0 ? "None left · " + due
            : overdue > 0 ? overdue.ToString("N0", Nz) + " overdue · " + due
            : due;
    }

    /// <summary>
    /// The name is taken from each group's first item. Items sort by Start, then ordinal Key, to
    /// break ties. Groups sort by their earliest start, then by name ignoring case.
    /// </summary>
    public static IReadOnlyList<StaffGroup> Groups(IEnumerable<ApprovalsDueItemDto> items) =>
        items.GroupBy(i => i.StaffId)
            .Select(g => new StaffGroup(g.Key, g.First().StaffName,
                g.OrderBy(i => i.Start).ThenBy(i => i.Key, StringComparer.Ordinal).ToList()))
            .OrderBy(g => g.Oldest).ThenBy(g => g.Name, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>The shift's day, then its start and end on the clock.</summary>
    public static string Shift(ApprovalsDueItemDto i) =>
        i.Start.ToString("ddd d MMM", Nz) + ", " + ApprovalChase.Clock(i.Start) + " to " + ApprovalChase.Clock(i.End);

    public static string GroupLine(StaffGroup g) =>
        (g.Items.Count == 1 ? "1 shift" : g.Items.Count.ToString("N0", Nz) + " shifts") + ", oldest " + g.Oldest.ToString("ddd d MMM", Nz);

    public static string LeadersTitle(IReadOnlyCollection<PayrollLockingLeaderDto> leaders)
    {
        // Only leaders with Left above zero count as behind. One and zero get their own phrasing.
        var behind = leaders.Count(l => l.Left > 0);
        return behind == 1 ? "Team leaders · 1 with shifts left"
            : behind == 0 ? "Team leaders · every shift approved"
            : "Team leaders · " + behind.ToString("N0", Nz) + " with shifts left";
    }

    /// <summary>
    /// With a due time, the Due phrase is capitalised and the setting follows in brackets. Without
    /// one, only the setting is stated.
    /// </summary>
    public static string DueLine(PayrollLockingDto d, DateTime now) =>
        d.ApprovalsDueAt is { } at
            ? Cap(Due(at, now)) + " (" + ApprovalChase.SettingWords(d.ApprovalsDueDays, d.ApprovalsDueMinutes) + ")."
            : "Approvals are due " + ApprovalChase.SettingWords(d.ApprovalsDueDays, d.ApprovalsDueMinutes) + ".";

    /// <summary>A leader may lead several teams.</summary>
    public static string Teams(PayrollLockingLeaderDto l) =>
        l.Teams.Count > 0 ? string.Join(", ", l.Teams) : l.LeaderId is null ? "Staff with no team leader" : "No team";

    /// <summary>Done, rather than 0, once nothing is left.</summary>
    public static string Left(PayrollLockingLeaderDto l) => l.Left == 0 ? "Done" : l.Left.ToString("N0", Nz);

    public static string Oldest(PayrollLockingLeaderDto l) => l.Oldest is { } at ? at.ToString("ddd d MMM", Nz) : "–";

    /// <summary>
    /// The "by" part is added only when the name is not blank.
    /// </summary>
    public static string Reminded(DateTime? at, string? by) =>
        at is not { } t ? "Not yet" : ApprovalChase.When(t) + (string.IsNullOrWhiteSpace(by) ? "" : ", by " + by);

    /// <summary>
    /// A reminder needs both a leader to receive it and shifts still left. The no-leader row that
    /// Teams labels never qualifies.
    /// </summary>
    public static bool CanRemind(PayrollLockingLeaderDto l) => l.LeaderId.HasValue && l.Left > 0;

    public static string RemindLabel(PayrollLockingLeaderDto l) => l.RemindedAt.HasValue ? "Remind again" : "Remind";

    public static string RemindTitle(PayrollLockingLeaderDto l) =>
        "Puts a reminder in " + l.Name + "'s To do list: their shifts to approve and when they are due. Reminding again updates it.";

    /// <summary>
    /// A Problem from the result replaces the whole success message.
    /// </summary>
    public static string RemindDone(PayrollLockingLeaderDto l, PayrollRemindResultDto r) =>
        r.Problem ?? l.Name + " was reminded of " + (r.Count == 1 ? "1 shift" : r.Count.ToString("N0", Nz) + " shifts") + " to approve. It is in their To do list.";

    /// <summary>
    /// Only the first character is upper-cased, using the Nz culture. An empty string is returned
    /// unchanged.
    /// </summary>
    private static string Cap(string s) => s.Length == 0 ? s : char.ToUpper(s[0], Nz) + s[1..];

    /// <summary>The reminder put in the leader's To do list.</summary>
    public static string ToDoListRecord(int count, DateTime? payDay, DateTime? dueAt) =>
        ToApprove(count) + (payDay is { } day ? " for the pay on " + day.ToString("ddd d MMM", Nz) : "")
        + (dueAt is { } at ? ", due " + ApprovalChase.When(at) : "");

    public static string ToDoListWhy(bool overdue) => overdue
        ? "Payroll asked you to approve these shifts, and some are overdue. Pay cannot start until they are approved."
        : "Payroll asked you to approve these shifts before the pay is run. Open Variance review to decide each one.";

    /// <summary>
    /// Static initializers run in textual order, and DayChoices below calls Cap, which reads this
    /// field. The field must therefore stay above DayChoices.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;

    /// <summary>One staff member's open shifts.</summary>
    public sealed record StaffGroup(int StaffId, string Name, IReadOnlyList<ApprovalsDueItemDto> Items)
    {
        /// <summary>
        /// This relies on Items being non-empty and sorted by Start, as Groups builds them. An
        /// empty list would throw.
        /// </summary>
        public DateTime Oldest => Items[0].Start;

        public bool Overdue => Items.Any(i => i.Overdue);
    }

    /// <summary>How long a pay run may sit open before its approvals are chased, as days.</summary>
    public static IReadOnlyList<(int Value, string Label)> DayChoices { get; } =
        Enumerable.Range(ApprovalChase.DueDaysRange.Item1, ApprovalChase.DueDaysRange.Item2 - ApprovalChase.DueDaysRange.Item1 + 1)
            .Select(d => (d, Cap(ApprovalChase.DayWords(d)))).ToList();
}
