/*
 * Builds plain-text copies of a fault report and of an API stall record. Each copy has a heading
 * line, then label-value fields aligned in one column, then upper-case sections. Report takes its
 * wording from FailureRules, and Stall takes its wording from ServerRules. Both run their times
 * through AsUtc and then BothClocks, which prints New Zealand time beside UTC. Both outputs are
 * trimmed of trailing whitespace and end with exactly one newline.
 */
using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core;

namespace EvtaRel.UI.Platform;

/// <summary>Builds the text of a fault report or a stall, to copy and send on.</summary>
/// <remarks>
/// Times are written on both clocks: New Zealand time as printed, and the exact UTC beside it.
/// </remarks>
public static class FaultCopy
{
    /// <summary>A fault report as text, every field on its own line.</summary>
    public static string Report(CrashReportDto report, bool showProvider)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"{ProductName(report)} — FAULT REPORT");
        // A blank reference still gets a line, with an explanatory dash, so the copied layout
        // never loses a field.
        Field(sb, "Reference", string.IsNullOrWhiteSpace(report.Reference) ? "— (no reference: legacy source)" : report.Reference);
        // AsUtc treats a date of unspecified kind as UTC instead of shifting it as local time.
        Field(sb, "When", BothClocks(AsUtc(report.Date)));
        Field(sb, "Kind", report.Severity);
        Field(sb, "Where", FailureRules.Area(report));
        Field(sb, "Context", report.Context);
        Field(sb, "Who hit it", FailureRules.Who(report));
        Field(sb, "Seen", FailureRules.Seen(report));
        Field(sb, "App", $"{ProductName(report)} {FailureRules.Version(report)} · source {report.Source}");
        // The provider line appears only when the caller asks for it; every other field is always
        // written.
        if (showProvider) Field(sb, "Provider", report.TenantName);
        Field(sb, "Review", FailureRules.Review(report));

        sb.AppendLine();
        sb.AppendLine("WHAT THEY TYPED — verbatim");
        // The note is copied exactly as typed; null or empty prints "Nothing typed.".
        sb.AppendLine(report.PersonNote is { Length: > 0 } n ? n : "Nothing typed.");

        sb.AppendLine();
        sb.AppendLine("EXCEPTION");
        // A null exception type marks a diagnostic report. The message line follows only when it
        // is non-empty.
        sb.AppendLine(report.ExceptionType ?? "— (a diagnostic report, no exception)");
        if (report.ExceptionMessage is { Length: > 0 } m) sb.AppendLine(m);

        sb.AppendLine();
        sb.AppendLine("THE REPORT");
        // Trailing blank lines of the log are trimmed so the SESSION heading keeps its single
        // blank line above it.
        sb.AppendLine(report.LogContent is { Length: > 0 } t ? t.TrimEnd() : "(nothing was captured)");

        sb.AppendLine();
        sb.AppendLine("SESSION");
        sb.AppendLine("Not captured — reports do not carry a session trail in this build.");

        // Trimming and then adding one newline gives every copy the same ending, however the last
        // section finished.
        return sb.ToString().TrimEnd() + Environment.NewLine;
    }

    public static string Stall(StallRecord record)
    {
        var stall = record.Stall;
        var sb = new StringBuilder();

        sb.AppendLine($"EVTAREL API — STALL · {record.Server}");
        Field(sb, "Started", BothClocks(AsUtc(stall.StartUtc)));
        // A stall with no end time is still running. Otherwise its length is the end time minus
        // the start time, worded by ServerRules.Duration.
        Field(sb, "Lasted", stall.EndUtc is { } end ? ServerRules.Duration(end - stall.StartUtc) : "Still running");
        Field(sb, "Requests",
            $"{stall.RequestsAffected:N0} affected across {stall.RoutesAffected:N0} routes · slowest {ServerRules.Duration(stall.SlowestMs)}");
        // A null Waiting means no snapshot was taken; otherwise the worded value is shown with its
        // raw form in brackets.
        Field(sb, "Waiting", stall.Waiting is null ? "No snapshot was taken" : $"{stall.Waiting} ({stall.WaitingRaw})");
        Field(sb, "What held it", ServerRules.HeldBy(stall, record.ProcessList));
        Field(sb, "Restart", stall.RestartInside ? "The API was restarted inside it" : "None inside it");
        Field(sb, "Review", ServerRules.StallReview(stall));
        Field(sb, "Processlist", ServerRules.ScopeSentence(record.ProcessList));

        foreach (var snapshot in record.Snapshots)
        {
            sb.AppendLine();
            sb.AppendLine($"SNAPSHOT {BothClocks(AsUtc(snapshot.AtUtc))} — {snapshot.TotalConnections:N0} connections");
            foreach (var group in snapshot.Groups)
            {
                sb.AppendLine($"  {group.Plain} · {group.State}");
                foreach (var c in group.Connections)
                {
                    var mark = c.IsBlocker ? " [BLOCKER]" : string.Empty;
                    // The connection id is left-aligned in 8 columns and the app in 14. The wait
                    // is right-aligned in 7, for example "12s" or a dash. Then comes the statement
                    // and any blocker mark.
                    sb.AppendLine($"    {c.Id,-8} {c.App,-14} {(c.WaitingSeconds is { } s ? $"{s}s" : "—"),7}  {c.Statement ?? "—"}{mark}");
                }
            }
        }

        if (record.Requests.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("REQUESTS CAUGHT IN IT");
            foreach (var r in record.Requests)
                sb.AppendLine($"  {r.Route,-44} {r.Calls,6:N0} calls  slowest {ServerRules.Duration(r.SlowestMs)}");
        }

        sb.AppendLine();
        sb.AppendLine("Statements are shapes: every value was replaced by ? before the snapshot was written.");

        return sb.ToString().TrimEnd() + Environment.NewLine;
    }

    /// <summary>The product a report came from, read from its source and, for the desktop source,
    /// its version.</summary>
    public static string ProductName(CrashReportDto report) => report.Source?.ToUpperInvariant() switch
    {
        "WPF" => report.AppVersion is { } app && app.StartsWith("0.", StringComparison.Ordinal)
            ? "EvtaRel" : "Raldalio Desktop",
        "WPF-API" => "EvtaRel API",
        "MOBILE" => "Raldalio Mobile",
        "" or null => "Raldalio",
        _ => report.Source,
    };

    /// <summary>The New Zealand clock, resolved once, by its IANA name or else its Windows name.</summary>
    private static readonly TimeZoneInfo Nz = ResolveNz();

    /// <summary>
    /// The IANA id is tried first and the Windows id second. A missing or invalid zone moves on to
    /// the next id, and if neither resolves the clock is UTC.
    /// </summary>
    private static TimeZoneInfo ResolveNz()
    {
        foreach (var id in new[] { "Pacific/Auckland", "New Zealand Standard Time" })
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
            catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException) { /* next id */ }
        }
        return TimeZoneInfo.Utc;
    }

    /// <remarks>
    /// Whether daylight saving applies is settled by the zone's rules at that instant.
    /// </remarks>
    public static string BothClocks(DateTime utc)
    {
        // The converted time is the one tested for daylight saving below, so the abbreviation
        // matches the instant shown.
        var nz = TimeZoneInfo.ConvertTimeFromUtc(utc, Nz);
        var abbreviation = Nz.IsDaylightSavingTime(nz) ? "NZDT" : "NZST";
        // The UTC part uses the invariant culture and a 24-hour pattern, so it reads the same on
        // any machine.
        return $"{nz.ToString("d MMM yyyy, h:mm:ss tt", NzCulture.Nz)} {abbreviation} ({utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}Z)";
    }

    /// <summary>Takes a value of unspecified kind as UTC.</summary>
    private static DateTime AsUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
    };

    /// <summary>
    /// Labels are padded to 13 characters; the longest label used, "What held it", is 12, so a
    /// space always separates label and value. A blank value prints a dash.
    /// </summary>
    private static void Field(StringBuilder sb, string label, string value)
        => sb.AppendLine($"{label,-13}{(string.IsNullOrWhiteSpace(value) ? "—" : value)}");
}
