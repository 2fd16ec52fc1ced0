namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

/// <summary>
/// What one pay line in the Worked and next shift on Payroll says - the mockup's payLineCode and wireLineRows, and the payslip's
/// figures, which are the same figures. A pay code in a shift's non-working time, a period at the shift's rate, a run of
/// hours at a set rate (PayRunBank.Run), and how far the carer drove to reach that shift.
/// </summary>
public static class PayLineWords
{
    private const string NoCode = "No pay code";

    /// <summary>The line's pay code, failing closed - never inventing one (RosterPage.payLineCode).</summary>
    public static string Code(ApptPayLineDto p)
    {
        if (p.CodeProblem is { } problem)
        {
            // A problem that is itself the no-code wording, or a line with no code, shows the
            // problem alone; otherwise the code leads and the problem follows with its first
            // letter lowered.
            return p.Code is null || problem == NoCode
                ? problem
                : p.Code + " · " + char.ToLowerInvariant(problem[0]) + problem.Substring(1);
        }

        // A line out of the file shows its not-paid note first and never falls back to the no-code
        // wording; an empty string is possible when it has neither note nor code.
        return p.InFile ? p.Code ?? NoCode
            : p.NotPaid ?? p.Code ?? "";
    }

    /// <summary>The line's heading, in five words where it can be: "Overtime · W-OVE1", "Pays 0:24 · ONCALL".</summary>
    public static string Summary(ApptPayLineDto p)
    {
        // Only a clean line in the file gets the hours-and-code heading; every other line repeats
        // Code.
        return p.CodeProblem is not null || !p.InFile
            ? Code(p)
            : "Pays " + DetailWords.Dur(p.Hours) + " · " + p.Code;
    }

    /// <summary>
    /// Whether the line cannot be put on the wire - the page cannot act on this, its remedy is to put the framework right, so
    /// the line leads with it in words (payLineIsWrong / <seealso cref="PayRunBank"/>.RefusedPart).
    /// </summary>
    public static bool CodeWrong(ApptPayLineDto p) => p.CodeProblem is not null;

    /// <summary>The kilometres line's figure, or "" where none was paid (kmMoneyLine).</summary>
    public static string Km(ApptPayLineDto p)
    {
        return p.Km > 0 ? DetailWords.Km(p.Km) : "";
    }

    /// <summary>The travel line's figure, or "" where none was paid (travelMoneyLine).</summary>
    public static string Travel(ApptPayLineDto p)
    {
        return p.TravelMinutes > 0 ? p.TravelMinutes + " min" : "";
    }

    /// <summary>The driven kilometres that made up the paid total, where the record kept them (kmParts - StoredKmCodes.ShareParts).</summary>
    public static string? KmParts(ApptPayLineDto p)
    {
        var parts = new List<string>();
        if (p.KmIn is { } i)
        {
            parts.Add("in " + DetailWords.Km(i));
        }

        if (p.KmOut is { } o)
        {
            parts.Add("home " + DetailWords.Km(o));
        }

        if (p.ExtraKm is { } x)
        {
            parts.Add("extra " + DetailWords.Km(x));
        }

        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    /// <summary>
    /// One line's figures for the worked and next shift on Payroll's Details panel - the explanation behind the
    /// line: the code and why it is that code, how much was paid and when it becomes payable, the kilometres and travel, and a
    /// warning that one of them rests on a driven distance the carer has not confirmed.
    /// </summary>
    public static IReadOnlyList<DetailRow> Rows(ApptPayLineDto p)
    {
        var rows = new List<DetailRow>();

        // A line that is only a not-paid note, with no code, no problem and out of the file, shows
        // that note as its one row.
        if (p.NotPaid is { Length: > 0 } note && p.CodeProblem is null && !p.InFile && p.Code is null)
        {
            rows.Add(new DetailRow("Payroll", note, "", null));
            return rows;
        }

        string code = p.CodeProblem is not null
            ? (p.Code is not null ? p.Code + " · " : "") + p.CodeProblem + " · the pay run is refused until it is put right"
            : (p.Code ?? NoCode) + (p.CodeFromFunding ? " · from the client's funding" : " · from the shift type");
        rows.Add(new DetailRow("Pay code", code, p.CodeProblem is null ? "" : "err", null));

        if (p.InFile)
        {
            rows.Add(new DetailRow("Paid", DetailWords.Dur(p.Hours) + (p.WhenApproved ? " · once approved" : ""), "", null));
        }
        else if (p.NotPaid is { Length: > 0 } lost)
        {
            rows.Add(new DetailRow("Paid", lost, "", null));
        }

        // A kilometre row shows even at zero paid when driven parts were kept, so recorded
        // distances are never hidden.
        if (p.Km > 0 || KmParts(p) is not null)
        {
            rows.Add(new DetailRow("Km paid", DetailWords.Km(p.Km) + (KmParts(p) is { } parts ? " · " + parts : ""), "", null));
        }

        if (p.TravelMinutes > 0)
        {
            rows.Add(new DetailRow("Travel paid", Travel(p), "", null));
        }

        // Each unconfirmed-distance flag gets a warning row of its own, after the paid figures.
        foreach (string flag in p.KmFlags)
        {
            rows.Add(new DetailRow("Check", flag, "warn", null));
        }

        return rows;
    }
}
