using Raldalio.Core.Enums;

namespace Raldalio.Client.Residential;

/// <summary>Site-feed language: what the summary reads and what each item is called. Pure
/// text, so it stays client-testable next to the other Residential copy.</summary>
public static class SiteFeedText
{
    /// <summary>Why Continue stays refused until the site feed is put away: the refusal in
    /// words, or nothing when the click goes through. A house with no acknowledging policy never gates.</summary>
    public static string? GateMessage(bool mustAcknowledge, int pending) =>
        mustAcknowledge && pending != 0
            ? pending == 1 ? "Acknowledge the 1 item above before continuing." : $"Acknowledge the {pending} items above before continuing."
            : null;

    /// <summary>The monogram a house shows for a named member — the first letter of the first and the
    /// last name — or "?" when there is no name at all.</summary>
    public static string Initials(string? name)
    {
        // Splitting on a null separator array splits on any whitespace, and removing empties means
        // every part has at least one character, so indexing [0] is in range.
        var parts = (name ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length switch
        {
            0 => "?",
            1 => char.ToUpperInvariant(parts[0][0]).ToString(),
            _ => $"{char.ToUpperInvariant(parts[0][0])}{char.ToUpperInvariant(parts[^1][0])}",
        };
    }

    /// <summary>How long a person has been in the house, in years and months ("3 years 2 months"), from
    /// the community-since date — blank with no date, and "Today" for one moved in today.</summary>
    public static string StayLength(DateTime? since, DateTime today)
    {
        // No date, or a date after today, yields an empty string rather than a negative length.
        if (since is not { } on || on.Date > today.Date) return string.Empty;

        // Whole calendar months, less one when today's day of month has not reached the start's;
        // for example 15 Mar to 14 May gives 2 - 1 = 1 month.
        var months = ((today.Year - on.Year) * 12) + today.Month - on.Month - (today.Day < on.Day ? 1 : 0);
        // Under a month, the length is given in days instead, with "Today" for zero.
        if (months < 1)
        {
            var days = (today.Date - on.Date).Days;
            return days switch { 1 => "1 day", 0 => "Today", _ => $"{days} days" };
        }

        var years = months / 12;
        var rest = months % 12;
        // A zero part is dropped, so 12 months reads "1 year" and 5 months reads "5 months".
        var y = years == 1 ? "1 year" : years == 0 ? null : $"{years} years";
        var m = rest == 1 ? "1 month" : rest == 0 ? null : $"{rest} months";
        return string.Join(' ', new[] { y, m }.Where(p => p is not null));
    }

    /// <summary>The "since" line — a named date, or nothing when none is recorded.</summary>
    public static string Since(DateTime? date) => date is { } d ? $"Since {d:d MMM yyyy}" : string.Empty;

    /// <summary>The feed's one-line precis: what is waiting for you, counted by kind; falls back to a
    /// clear-today line when there is nothing.</summary>
    public static string FeedSummary(int notes, int hazards, int incidents)
    {
        var parts = new List<string>();
        if (notes > 0) parts.Add(notes == 1 ? "1 note" : $"{notes} notes");
        if (hazards > 0) parts.Add(hazards == 1 ? "1 hazard" : $"{hazards} hazards");
        if (incidents > 0) parts.Add(incidents == 1 ? "1 incident" : $"{incidents} incidents");
        // With all three counts at zero or below, the fallback line is shown instead of an empty
        // summary.
        return parts.Count > 0 ? string.Join(" · ", parts) : "Nothing waiting for you.";
    }

    /// <summary>A section heading with its count — "Notes (3)".</summary>
    public static string Heading(string title, int count) => $"{title} ({count})";

    /// <summary>What kind of thing a feed item is, read back to the member as a word.</summary>
    public static string Kind(FeedItemType type) => type switch
    {
        FeedItemType.Note => "note",
        FeedItemType.Hazard => "hazard",
        FeedItemType.Incident => "incident",
        _ => "item",
    };

    /// <summary>One site as a human reads it — its name with its code in brackets.</summary>
    public static string SiteLabel(Application.DTOs.Residential.ResidentialSiteListDto s) =>
        string.IsNullOrWhiteSpace(s.ShortCode) ? s.Name : $"{s.Name} ({s.ShortCode})";
}
