using System.Globalization;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Export;

namespace Raldalio.Client.Funding;

/// <summary>
/// Direct Credit's GST report: the claims totalled by service, split by whether GST was charged.
/// </summary>
public static class GstReport
{
    /// <summary>
    /// The services being totalled: the claim service type matched, and the name the report gives it.
    /// </summary>
    private static readonly (string Service, string Name)[] Services =
        [("QUAVAVAN Support", "QUAVAVAN Support"),
        ("Very High Needs", "VHN Support"),
        ("EGL", "EGL Support")];

    /// <summary>Each service, once for the claims GST was charged on and once for those it was not.</summary>
    public static IReadOnlyList<Line> For(IEnumerable<DirectCreditClaimDto> claims)
    {
        // Materialised once because For walks the claims once per service; a lazy source would
        // otherwise be enumerated three times.
        var all = claims.ToList();
        // Two lines per service, GST and No GST, always in that order, even when a service has no
        // claims: those lines come out as zero.
        var lines = new List<Line>(Services.Length * 2);

        foreach (var (type, service) in Services)
        {
            // Matching trims and ignores case, so " egl " counts as EGL; each claim matches at
            // most one service since the three types differ.
            var of = all.Where(c => Is(c, type)).ToList();
            // GST charged is read from a non-zero GST, so a negative GST on a credit also lands in
            // the GST line.
            lines.Add(Fold($"{service} (GST)", of.Where(c => c.Gst != 0)));
            lines.Add(Fold($"{service} (No GST)", of.Where(c => c.Gst == 0)));
        }
        return lines;
    }

    /// <summary>How many claims fall outside the three services entirely, so a report never says total when it is not.</summary>
    public static int LeftOut(IEnumerable<DirectCreditClaimDto> claims) =>
        claims.Count(c => !Services.Any(s => Is(c, s.Service)));

    /// <summary>The same totals as a flat CSV.</summary>
    public static CsvExport Export(string? reference, IReadOnlyList<Line> lines)
    {
        // The Total row sums only the report's lines, so claims counted by LeftOut are never in
        // it.
        var rows = lines
            .Select(l => (IReadOnlyList<string>)[l.Category, Count(l.Claims), Money(l.Amount), Money(l.ExcludingGst), Money(l.Gst)])
            .Append([
                "Total",
                Count(lines.Sum(l => l.Claims)),
                Money(lines.Sum(l => l.Amount)),
                Money(lines.Sum(l => l.ExcludingGst)),
                Money(lines.Sum(l => l.Gst)),
            ])
            .ToList();

        // The file name and the title word a missing reference differently: "GST report open
        // direct credit" against "GST report for the open direct credit".
        string subject = reference ?? "the open direct credit";
        return new CsvExport(
            "GST report " + (reference ?? "open direct credit"),
            "GST report for " + subject,
            ["Category", "Claims", "Amount", "Excl. GST", "GST"],
            rows);
    }

    /// <summary>
    /// A null service type trims to null and never equals a service, so such a claim is always left
    /// out.
    /// </summary>
    private static bool Is(DirectCreditClaimDto claim, string serviceType) =>
        string.Equals(claim.ServiceType?.Trim(), serviceType, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Copied to a list once so the count and the three sums read the same rows.
    /// </summary>
    private static Line Fold(string category, IEnumerable<DirectCreditClaimDto> claims)
    {
        var rows = claims.ToList();
        return new Line(
            category,
            rows.Count,
            rows.Sum(c => c.Invoiced),
            rows.Sum(c => c.AmountExcludingGst),
            rows.Sum(c => c.Gst));
    }

    /// <summary>Always two places, in the invariant culture.</summary>
    private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The invariant culture keeps a count free of any group separator the machine's culture might
    /// add inside a CSV cell.
    /// </summary>
    private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>One row of the report: how many claims, the amount charged, the amount excluding GST, and the GST itself.</summary>
    public sealed record Line(string Category, int Claims, decimal Amount, decimal ExcludingGst, decimal Gst);
}
