namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Who stood in for whom on a shift, and what changed about it, told as short lines.
/// </summary>
public static class DetailStory
{
    private sealed record Cause(string Text, string Verb, bool Dated);

    /// <summary>
    /// "In place of Ann's shift, Monday 09:00-11:00 (Ann is on leave)", or null
    /// when the detail has no one to stand in for, or no story at all.
    /// </summary>
    public static string? InPlaceOf(ApptShiftDetailDto d)
    {
        ApptShiftCardDto c = d.Card;
        if (d.Story == null || c.WorkerId == null)
        {
            return null;
        }

        string? who = Replaced(d);
        if (who == null)
        {
            return null;
        }

        (DateTime when, DateTime to) = WasBooked(d, who);
        Cause? why = Why(c, who);
        string where = why == null ? "" : $" ({who} {why.Text})";
        return $"In place of {who}'s shift, {DetailWords.Day(when)} {RosterView.Span(when, to)}{where}";
    }

    /// <summary>
    /// The story as the reading shows it: one line, or two where the shift
    /// was booked and later changed, or none.
    ///
    /// Empty when there is no story.
    /// </summary>
    public static IReadOnlyList<string> Lines(ApptShiftDetailDto d)
    {
        ApptStoryDto? s = d.Story;
        if (s == null)
        {
            return Array.Empty<string>();
        }

        List<string> lines = new List<string>();
        string? first = This(d);
        if (first != null)
        {
            lines.Add(first);
        }

        if (s.PlaceDiffers)
        {
            string? now = DetailWords.Place(d.Card);
            if (now != null)
            {
                lines.Add($"Place {now} this time{By(", changed by ", s.PlaceBy, s.PlaceOn)}.");
            }
        }

        ApptUsualDto? u = s.Usual;
        // The usual pattern line is prepended only when some other line exists, so an unchanged
        // shift shows nothing.
        if (lines.Count == 0 || u == null)
        {
            return lines;
        }

        string lead = u.Worker is { Length: > 0 } ? $"{u.Worker}, " : "";
        string at = u.Place is { Length: > 0 } ? $" at {u.Place}" : "";
        lines.Insert(0, $"Usually {lead}{u.Days} {RosterView.Span(u.Start, u.End)}{at}.");
        return lines;
    }

    private static string? This(ApptShiftDetailDto d)
    {
        ApptShiftCardDto c = d.Card;
        ApptStoryDto s = d.Story;

        string when = $"{DetailWords.Day(c.Start)} {RosterView.Span(c.Start, c.End)}";
        // Comparing full DateTimes means a change of date alone also counts as a time change.
        bool timeChanged = s.Usual != null && (s.Usual.Start != c.Start || s.Usual.End != c.End);

        string? who = Replaced(d);
        if (who != null)
        {
            string subject = c.Clients.Count == 1 && c.OtherClients == 0
                ? $"{c.Clients[0].ClientName}'s shift"
                : "the shift";
            (DateTime when2, DateTime _) = WasBooked(d, who);
            Cause? why = Why(c, who);
            string given = why == null
                ? ""
                : $"{who} {why.Verb}{(why.Dated ? $" on {DetailWords.Day(when2)}" : "")}, so ";
            string wk = s.Usual == null ? "" : "This week ";

            // With the replaced worker known but no one assigned, the shift reads as open rather
            // than taken over.
            if (c.WorkerId == null)
            {
                return Upper($"{wk}{given}{subject} is open for cover.");
            }

            // The day and time are repeated only when they differ from the usual or vacated
            // window.
            string moved = timeChanged || c.VacatedStart != null ? $" on {when}" : "";
            return Upper($"{wk}{given}{subject} is with {c.WorkerName}{moved} instead{By(", booked by ", s.ChangedBy, s.ChangedOn)}.");
        }

        if (!timeChanged)
        {
            return null;
        }

        return $"This week the shift moved to {when}{By(", by ", s.ChangedBy, s.ChangedOn)}.";
    }

    /// <summary>
    /// The worker the shift was taken from, or null: the usual worker first, else
    /// the worker who left it, else the series' worker when it was changed from a series.
    /// </summary>
    private static string? Replaced(ApptShiftDetailDto d)
    {
        ApptShiftCardDto c = d.Card;
        string? who = d.Story?.Usual?.Worker;
        // Fallback order is the usual worker, then whoever vacated the shift, then the series
        // worker only when the shift was changed from a series; an empty usual name counts as
        // none.
        who = who is { Length: > 0 } ? who : c.VacatedWorkerName ?? (c.ChangedFromSeries ? c.SeriesWorkerName : null);
        return who is { Length: > 0 } && who != c.WorkerName ? who : null;
    }

    /// <summary>
    /// When the replaced worker had the shift: the vacated window if they left it,
    /// else the usual window, else this shift's own window.
    /// </summary>
    private static (DateTime From, DateTime To) WasBooked(ApptShiftDetailDto d, string who)
    {
        ApptShiftCardDto c = d.Card;
        // The vacated window is used only when the replaced name is the one who vacated and both
        // ends are set; otherwise the usual or own window applies.
        if (who == c.VacatedWorkerName && c.VacatedStart is DateTime from && c.VacatedEnd is DateTime to)
        {
            return (from, to);
        }

        ApptUsualDto? u = d.Story?.Usual;
        return u == null ? (c.Start, c.End) : (u.Start, u.End);
    }

    private static Cause? Why(ApptShiftCardDto c, string who)
    {
        // OpenWhy is read only for the worker who left, and must begin with that name and a space,
        // e.g. "Ann on leave" gives "on leave".
        string? why = c.VacatedWorkerName == who ? c.OpenWhy : null;
        if (why is not { Length: > 0 } || !why.StartsWith(who + " ", StringComparison.Ordinal))
        {
            return null;
        }

        string text = why.Substring(who.Length + 1);
        if (text.Contains("moved by their manager", StringComparison.Ordinal))
        {
            text = "was given other work";
        }

        // "on ..." reasons and "away" read as states, so the verb gains "is" and the booking day
        // is added; "cannot come" and "did not come" keep their wording but are dated too.
        return text.StartsWith("on ", StringComparison.Ordinal) || text == "away"
            ? new Cause(text, $"is {text}", Dated: true)
            : new Cause(text, text, text is "cannot come" or "did not come");
    }

    private static string By(string lead, string? who, DateTime? on) =>
        who is { Length: > 0 } ? $"{lead}{who}{(on is DateTime t ? $" on {DetailWords.ShortDay(t)}" : "")}" : "";

    /// <summary>
    /// Only the first character is raised, since the "This week" prefix is optional and the
    /// sentence may start with a name or "the shift".
    /// </summary>
    private static string Upper(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
}
