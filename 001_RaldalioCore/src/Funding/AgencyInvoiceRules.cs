using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core;

namespace Raldalio.Core.Funding;

/// <summary>Rules for an agency's invoice. Pure, so they are testable and shared.</summary>
public static partial class AgencyInvoiceRules
{
    public const string NotAgencyWords = "Only an agency's shift is changed from its invoice.";
    public const string NotEndedWords = "It has not ended yet, so it is left as it is.";
    public const string InvoicedElsewhereWords = "Another claim already invoices it.";

    /// <summary>A shift being changed: it is an agency's and neither it nor the claim is still to come.</summary>
    public static bool MayChange(bool agencyShift, DateTime shiftEnd, DateTime lineEnd, DateTime now)
    {
        // Both ends must have passed: a shift still under way, or a claim that runs into the
        // future, is left untouched even when it is an agency's.
        return agencyShift && shiftEnd <= now && lineEnd <= now;
    }

    /// <summary>A shift being added from the invoice only needs the claim to have ended.</summary>
    public static bool MayAdd(DateTime lineEnd, DateTime now)
    {
        return lineEnd <= now;
    }

    /// <summary>Whether a claim sits on an invoice and refuses changes.</summary>
    public static bool Locks(AgencyLineState state, AgencyLineResolution resolution)
    {
        // A line that is rostered but not invoiced, or invoiced by another claim, never locks,
        // whatever its resolution says. Any other line locks when it matched or its resolution
        // took the invoice's figures.
        return state is not (AgencyLineState.RosteredNotInvoiced or AgencyLineState.PossibleDuplicate)
            && (state is AgencyLineState.Matched
                || resolution is AgencyLineResolution.Changed or AgencyLineResolution.Added or
                                 AgencyLineResolution.Accepted);
    }

    /// <summary>"Invoiced: " and the agency, with the reference where there is one.</summary>
    public static string InvoicedWords(string agency, string reference)
    {
        return "Invoiced: " + agency + (string.IsNullOrWhiteSpace(reference) ? string.Empty : " " + reference.Trim());
    }

    /// <summary>What to tell someone their claim is invoiced and refuses changes.</summary>
    public static string LockedRefusal(string invoicedWords)
    {
        return invoicedWords + ". Its times, day, client and agency stay as invoiced: " +
               "correct or delete the claim first, or ask an administrator.";
    }

    /// <summary>"3 of 4 match".</summary>
    public static string MatchCount(int matched, int total)
    {
        // A single line takes the singular verb, as in "1 of 1 line matches"; every other total,
        // including zero, reads "0 of 0 match".
        return total == 1 ? $"{matched} of 1 line matches" : $"{matched} of {total} match";
    }

    /// <summary>"3 of 4 match · 1 differs · 1 not on the roster".</summary>
    public static string Summary(AgencyMatch match)
    {
        var parts = new List<string> { MatchCount(match.Matched, match.Lines.Count) };
        if (match.Differ > 0)
        {
            parts.Add(match.Differ == 1 ? "1 differs" : $"{match.Differ} differ");
        }

        if (match.NotOnRoster > 0)
        {
            parts.Add($"{match.NotOnRoster} not on the roster");
        }

        if (match.Extras.Count > 0)
        {
            parts.Add($"{match.Extras.Count} rostered, not invoiced");
        }

        return string.Join(" · ", parts);
    }

    /// <summary>Words saying why a line needs attention. Null for an exact match or when nothing is found.</summary>
    public static string Why(AgencyMatchRow row, string agency, string client)
    {
        switch (row.State)
        {
            case AgencyLineState.Matched when row.Line is { Sleepover: true }:
                return "The care line and the sleepover line together make this one overnight shift.";

            // The lengths are compared before the start, so a shift moved whole is described once,
            // as in "Same hours, 30 minutes later", rather than as two separate changes.
            case AgencyLineState.TimesDiffer when row.Line is not null && row.Shift is not null:
                var startedBy = row.Line.Start - row.Shift.Start;
                var endedBy = row.Line.End - row.Shift.End;
                if (row.Line.End - row.Line.Start == row.Shift.End - row.Shift.Start && startedBy != TimeSpan.Zero)
                {
                    return $"Same hours, {Span(startedBy)} {(startedBy > TimeSpan.Zero ? "later" : "earlier")}.";
                }

                var parts = new List<string>();
                if (startedBy != TimeSpan.Zero)
                {
                    parts.Add("starts " + Span(startedBy) + " " + (startedBy > TimeSpan.Zero ? "later" : "earlier"));
                }

                if (endedBy != TimeSpan.Zero)
                {
                    parts.Add("finishes " + Span(endedBy) + " " + (endedBy > TimeSpan.Zero ? "later" : "earlier"));
                }

                var phrase = string.Join(" and ", parts);
                // If both differences are zero, the parts list is empty, so null is returned
                // rather than a sentence with no content.
                return phrase.Length == 0 ? null : char.ToUpperInvariant(phrase[0]) + phrase[1..] + " than rostered.";

            case AgencyLineState.DifferentDay when row.Line is not null && row.Shift is not null:
                return
                    $"Different day. Invoiced on {Day(row.Line.Start)}; rostered on {Day(row.Shift.Start)}. The nearest {agency} shift for {client} that week.";

            case AgencyLineState.NotOnRoster:
                return $"No {agency} shift for {client} on this day.";

            case AgencyLineState.PossibleDuplicate when row.DuplicateOf is not null:
                return "The same agency, client and times as " + ShiftName(row.DuplicateOf) + ". Looks like a duplicate.";

            case AgencyLineState.RosteredNotInvoiced:
                return "Not on this invoice. Possibly another invoice to come.";

            default:
                return null;
        }
    }

    /// <summary>"shift 18838", or the time of day for one that has not been saved.</summary>
    public static string ShiftName(AgencyRosterShift s)
    {
        return s.ShiftId is { } id ? $"shift {id}" : "the shift at " + Clock(s.Start);
    }

    /// <summary>"1 hour", "45 minutes", "1 hour 30 minutes": how a small difference is spoken.</summary>
    public static string Span(TimeSpan by)
    {
        // The difference is rounded to whole minutes and its sign is dropped; the caller supplies
        // "later" or "earlier". For example, -90.4 minutes reads "1 hour 30 minutes". Under half a
        // minute gives an empty string.
        var minutes = (int)Math.Round(Math.Abs(by.TotalMinutes));
        var hours = minutes / 60;
        var mins = minutes % 60;
        var h = hours == 0 ? null : hours == 1 ? "1 hour" : $"{hours} hours";
        var m = mins == 0 ? null : mins == 1 ? "1 minute" : $"{mins} minutes";
        return string.Join(" ", new[] { h, m }.Where(x => x is not null));
    }

    /// <summary>"7:00am". ToString("h:mmtt") gives "7:00AM", so lower-case it.</summary>
    public static string Clock(DateTime at)
    {
        return at.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLowerInvariant();
    }

    public static string Day(DateTime at)
    {
        return at.ToString("ddd d MMM", NzCulture.Nz);
    }

    /// <summary>"7:00am – 3:00pm", with the day only where the shift carries on past it.</summary>
    public static string Times(DateTime start, DateTime end)
    {
        // A shift ending exactly at the next midnight still counts as the same day, so
        // 3:00pm–12:00am is shown without day names.
        if (end.Date != start.Date && end != start.Date.AddDays(1))
        {
            return $"{Clock(start)} {start.ToString("ddd", NzCulture.Nz)} – {Clock(end)} {end.ToString("ddd", NzCulture.Nz)}";
        }

        return Clock(start) + " – " + Clock(end);
    }

    /// <summary>An hours figure, the way a line shows it: "10.25 h". Two places, never rounded to the hour.</summary>
    public static string Hours(decimal hours)
    {
        return hours.ToString("0.00", CultureInfo.InvariantCulture) + " h";
    }

    /// <summary>
    ///     Which contractor an invoice is from: by an IRD number on the page, then by the agency's name,
    ///     then by the contractor already chosen.
    /// </summary>
    public static (int? ContractorId, AgencyFoundBy Found) Identify(IReadOnlyList<string> text,
                                                                    IReadOnlyList<AgencyIdentity> agencies,
                                                                    int? chosenContractorId)
    {
        // Every number shaped like an IRD number, in any line of the page, is normalised the same
        // way as the agencies' own numbers. This lets "12-345-678" on the page match a stored
        // "012345678".
        var numbers = new HashSet<string>(text.SelectMany(l => IrdShaped().Matches(l).Select(m => NormaliseIrd(m.Value)))
                                              .Where(n => n != null), StringComparer.Ordinal);
        foreach (var a in agencies)
        {
            var n = NormaliseIrd(a.IrdNumber);
            // A number match is taken first and wins outright; the first agency in the list whose
            // number appears is returned.
            if (n != null && numbers.Contains(n))
            {
                return (a.Id, AgencyFoundBy.Number);
            }
        }

        // Padding the page and each name with spaces makes the match whole-word, so one agency's
        // name is not found inside a longer word.
        var page = " " + string.Join(" ", text.Select(NameWords)) + " ";
        // A name made only of endings such as "Ltd" reduces to nothing, and it is skipped rather
        // than matching every page.
        var named = agencies.Where(a => NameWords(a.Name) is { Length: > 0 } w && page.Contains(" " + w + " ", StringComparison.Ordinal)).ToList();
        if (named.Count == 1)
        {
            return (named[0].Id, AgencyFoundBy.Name);
        }

        // If several names appear on the page, the contractor already chosen settles it, but only
        // if it is one of them. Otherwise the result falls through to the chosen contractor alone.
        if (named.Count > 1 && chosenContractorId is { } pick && named.Any(a => a.Id == pick))
        {
            return (pick, AgencyFoundBy.Name);
        }

        // A chosen id that is not among the agencies is dropped, giving None.
        return chosenContractorId is { } chosen && agencies.Any(a => a.Id == chosen)
            ? (chosen, AgencyFoundBy.Chosen)
            : (null, AgencyFoundBy.None);
    }

    /// <summary>An agency's IRD number reduced to digits, or null where it is not one.</summary>
    public static string NormaliseIrd(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Separators and leading zeros are stripped, so "012-345-678" becomes "12345678". Only 7
        // to 9 digits survive as a number.
        var digits = new string(text.Where(char.IsDigit).ToArray()).TrimStart('0');
        return digits.Length is >= 7 and <= 9 ? digits : null;
    }

    /// <summary>
    ///     A name lower-cased to its own words, without endings such as "ltd" or "personnel".
    ///     "Example Personnel Ltd" -> "example", so "EXAMPLE PERSONNEL LIMITED" is found too. Matched as words,
    ///     so "Example Care" does not turn up inside "Example Cared".
    /// </summary>
    public static string NameWords(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return string.Empty;
        }

        // Anything other than ASCII letters, digits and spaces becomes a space, so "A&B" splits
        // into "a" and "b". Accented letters are lost the same way.
        var words = Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9 ]", " ")
                         .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                         .Where(w => !Endings.Contains(w));
        return string.Join(" ", words);
    }

    /// <summary>
    /// Two or three digits, then two groups of three, with optional dash or space separators. The
    /// lookarounds stop it from picking the digits out of a longer number or a dashed run.
    /// </summary>
    [GeneratedRegex(@"(?<![\d-])\d{2,3}[- ]?\d{3}[- ]?\d{3}(?![\d-])")]
    private static partial Regex IrdShaped();

    private static readonly HashSet<string> Endings = new(StringComparer.Ordinal)
    {
        "ltd", "limited", "nz", "new", "zealand", "personnel", "group", "the", "and", "co", "company", "services", "inc"
    };
}
