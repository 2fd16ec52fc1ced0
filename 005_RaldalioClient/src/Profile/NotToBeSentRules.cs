namespace Raldalio.Client.Profile;

using Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// <para>Adding and ending staff the client must never be sent to, on the participant
/// profile. Pure logic - the order the rules are shown in and the wording of a row.
/// No HTTP call, nothing Blazor - so it is tested without the page that shows it
/// (NotToBeSentRulesTests).</para>
/// </summary>
public static class NotToBeSentRules
{
    public const string Title = "Not to be sent";
    public const string EndWord = "End";

    /// <summary>
    /// <para>What is said of a rule that came over from PC3. PC3 keeps no account of who
    /// added one or of the day it was added, so this says so - it is not a gap in Raldalio
    /// to be fixed.</para>
    /// </summary>
    public const string RecordedBefore = "Recorded before Raldalio";

    public static string Hint(string first) => $"Staff who must not be sent to {first}";

    /// <summary>How many rules are current - the card's badge.</summary>
    public static int Current(IEnumerable<NotToBeSentRuleDto> rules)
        => rules.Count(r => r.IsCurrent);

    /// <summary>
    /// <para>The card lists the current rules first, newest first - the ones that still
    /// stand on top - and below them, the ended ones, ended most recently first. A rule
    /// has no last-updated date, so an ended rule is ordered by the day it was ended; one
    /// PC3 ended that we hold no day for is ordered by the day it was added.</para>
    /// </summary>
    public static IReadOnlyList<NotToBeSentRuleDto> Ordered(IEnumerable<NotToBeSentRuleDto> rules)
        => rules
            .OrderBy(r => !r.IsCurrent)
            .ThenByDescending(r => r.IsCurrent
                ? r.AddedAt
                : r.EndedAt ?? r.AddedAt)
            .ThenByDescending(r => r.Id)
            .ToList();

    /// <summary>The grey line under a rule's first name - who added it and when, or where it came from.</summary>
    public static string Meta(NotToBeSentRuleDto rule)
    {
        // Only a PC3 rule with no adder's name gets this line. A PC3 rule that does carry a name
        // falls through and is worded like any other rule.
        if (rule.FromPc3 && rule.AddedByName is null)
            return RecordedBefore;

        var parts = new List<string>();
        // The start day is optional, and when present it comes before the added part.
        if (rule.StartsOn is { } from)
            parts.Add($"From {Day(from)}");

        // An empty or missing name falls back to the day added. This means parts always holds at
        // least one entry, so the join below is never empty.
        parts.Add(string.IsNullOrEmpty(rule.AddedByName)
            ? $"Added {Day(rule.AddedAt)}"
            : $"Added by {rule.AddedByName}");

        return string.Join(" · ", parts);
    }

    /// <summary>
    /// <para>The badge by a rule's name once it is ended - "Ended 3 Jan 2026", or plain
    /// "Ended" when PC3 ended it and we hold no day for it.</para>
    /// </summary>
    public static string? EndedBadge(NotToBeSentRuleDto rule)
        => rule.IsCurrent ? null : rule.EndedAt is { } on ? $"Ended {Day(on)}" : "Ended";

    /// <summary>The grey line under an ended rule's reason - when it stopped, and by whom.</summary>
    public static string? EndedLine(NotToBeSentRuleDto rule)
    {
        if (rule.IsCurrent)
            return null;

        // A missing end day is said outright, and the ender's name, when known, is still added
        // after it.
        var when = rule.EndedAt is { } on ? Day(on) : "Day not recorded";
        return string.IsNullOrEmpty(rule.EndedByName)
            ? when
            : $"{when} by {rule.EndedByName}";
    }

    /// <summary>
    /// A whitespace-only reason counts as none. Any other reason is shown trimmed.
    /// </summary>
    public static string Reason(NotToBeSentRuleDto rule)
        => string.IsNullOrWhiteSpace(rule.Reason) ? "No reason recorded" : rule.Reason.Trim();

    /// <summary>
    /// No format provider is passed, so month names follow the current culture.
    /// </summary>
    public static string Day(DateTime date) => date.ToString("d MMM yyyy");
}
