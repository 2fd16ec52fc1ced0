using System.Collections.Generic;

namespace Raldalio.Core.Audit;

/// <summary>
/// The words and witnesses a centre's log page shows. An entry's own words are in
/// <see cref="AuditEntryRules"/>, and a person's History in <see cref="PersonHistoryRules"/>.
/// </summary>
public static class AuditLogRules
{
    /// <summary>What the log is, and what it is for — one place so the page and anything sent to a manager state it identically.</summary>
    public const string ModelSentence =
        "Each centre keeps its own log, named for what it holds; this one holds changes to people. " +
        "A login, a team or a shift is the subject of its own centre's log, so nothing is recorded twice.";

    /// <summary>What absence from this log does NOT tell you.</summary>
    public const string DisclosureSentence = "Who has READ a record is kept separately, under its own key.";

    /// <summary>
    /// The summary's first line, on its own.
    /// </summary>
    private const string Opening =
        "One entry per attempt on a person's record, with what came of it.";

    /// <summary>
    /// The word beside an entry's time — <see cref="AuditEntryRules.WordFor"/> under that
    /// name, so every place an entry is described in words uses the same words.
    /// </summary>
    public static string WordFor(AuditOutcome outcome) => AuditEntryRules.WordFor(outcome);

    /// <summary>Whether an entry belongs in the scope: Changes holds what happened, Attempts what did not, and anything else holds both.</summary>
    public static bool InScope(AuditScope scope, AuditOutcome outcome) => scope switch
    {
        AuditScope.Changes => AuditEntryRules.IsChange(outcome),
        AuditScope.Attempts => !AuditEntryRules.IsChange(outcome),
        _ => true,
    };

    /// <summary>What the countable entries in a scope are called.</summary>
    public static string TotalNote(AuditScope scope) =>
        scope == AuditScope.Attempts ? "attempts" : scope == AuditScope.Both ? "entries" : "changes";

    /// <summary>What the scope leaves out of view, in one line — empty when it leaves out nothing.</summary>
    /// <remarks>
    /// <paramref name="attempts"/> is what the Changes scope leaves out;
    /// <paramref name="changes"/> is what the Attempts scope leaves out.
    /// </remarks>
    public static string AttemptsNote(AuditScope scope, int attempts, int changes) => scope switch
    {
        AuditScope.Changes when attempts > 0 =>
            $" {attempts} attempt{(attempts == 1 ? "" : "s")} that changed nothing " +
            $"{(attempts == 1 ? "is" : "are")} not shown — saves that failed, records reached for " +
            "and refused, and edits opened and abandoned. Include them with Both.",
        AuditScope.Attempts =>
            $" {changes} change{(changes == 1 ? "" : "s")} that succeeded " +
            $"{(changes == 1 ? "is" : "are")} not shown. An attempt records that somebody tried, " +
            "not that they were at fault — and an entry that is not here is not evidence they did not try.",
        _ => "",
    };

    /// <summary>The permission line on its own — what a view scoped to a person's permissions keeps back, empty when it keeps back nothing.</summary>
    public static string PermissionNote(int hidden) => hidden > 0
        ? $" This view is scoped to what you may see on a profile: {hidden} " +
          $"{(hidden == 1 ? "entry is" : "entries are")} not shown, because the fields they " +
          "touched are on tabs you do not have."
        : "";

    /// <summary>The witness sentence a log page shows.</summary>
    public static string Note(AuditScope scope, int attempts, int changes, int hidden) =>
        Opening +
        $" {ModelSentence}" +
        " Text somebody typed is shown as they typed it." +
        $" {DisclosureSentence}" +
        AttemptsNote(scope, attempts, changes) +
        PermissionNote(hidden);

    /// <summary>
    /// The witness as one short line, saying only what is being kept out of view —
    /// empty when nothing is.
    /// </summary>
    public static string CompactNote(AuditScope scope, int attempts, int changes, int hidden)
    {
        // Scope leaves out at most one thing and permissions at most one more, so the list never
        // holds more than two parts.
        var hiding = new List<string>(2);
        switch (scope)
        {
            // Unlike AttemptsNote, the Attempts case here needs changes > 0. So the short line
            // stays empty when nothing was left out.
            case AuditScope.Changes when attempts > 0:
                hiding.Add($"{attempts} attempt{(attempts == 1 ? "" : "s")} that changed nothing not shown — see Both.");
                break;
            case AuditScope.Attempts when changes > 0:
                hiding.Add($"{changes} change{(changes == 1 ? "" : "s")} not shown — see Both.");
                break;
        }

        if (hidden > 0)
            hiding.Add($"{hidden} {(hidden == 1 ? "entry" : "entries")} not shown — on tabs you cannot open.");

        // With no parts this joins to "", which callers such as PersonHistoryRules.CompactNote use
        // to mean nothing is hidden.
        return string.Join(' ', hiding);
    }

    /// <summary>Why older entries are missing — shown only when the read was capped.</summary>
    public static string LimitNote(bool reachedLimit, int limit) => reachedLimit && limit > 0
        ? $"Only the newest {limit:N0} entries are read here, so older ones are not listed. " +
          "Open a person's History to see anything older."
        : "";

    /// <summary>An empty tab's heading.</summary>
    public static string EmptyTitle(AuditScope scope) => scope == AuditScope.Attempts
        ? "No attempts recorded"
        : "No changes recorded";

    /// <summary>
    /// Both and Changes share the Changes wording. Only Attempts gets its own.
    /// </summary>
    public static string EmptyNote(AuditScope scope) => scope == AuditScope.Attempts
        ? "Nothing failed, was refused, or was opened and abandoned in this scope. " +
          "That is not proof nobody tried — a failed or refused attempt has nowhere to be stored yet."
        : "Nothing has been changed on a person's record in this scope. " +
          "A record created and never edited since has one entry, not none, so an empty log means the " +
          "scope is empty rather than that nothing was written.";
}
