using System.Globalization;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Profile;

/// <summary>
/// How a funder's invoice line is described from the answer the funder's file gave it:
/// paid, part paid, rejected, not in the file, or not answered at all.
///
/// <para>
/// A line answered as paid records both what was invoiced and what was paid. Where the
/// paid figure is more than was invoiced, the difference is shown as paid over.
/// </para>
/// </summary>
public static class FunderBillingRules
{
    public const string Paid = "Paid";
    public const string PartPaid = "Part paid";
    public const string NoAnswer = "No answer recorded";
    public const string NotInFile = "Not in the file";
    public const string Rejected = "Rejected";
    public const string Report = "Report";

    public static readonly IReadOnlyList<string> Answers =
        [Paid, PartPaid, NoAnswer, NotInFile, Rejected, Report];

    /// <summary>
    /// Every date on this screen is formatted with this one culture, so changing it changes them
    /// all.
    /// </summary>
    private static readonly System.Globalization.CultureInfo En = NzCulture.Nz;

    /// <summary>
    /// Whether a line carries an invoiced figure, so that it can be judged as paid or
    /// rejected. A report does not.
    /// </summary>
    public static bool Counts(FunderBillingLineDto line) =>
        InvoiceRules.CarriesInvoicedFigure(line.Origin);

    /// <summary>
    /// How the funder answered a line. A report is not judged at all; every other line is
    /// whatever the funder's file printed against it.
    /// </summary>
    public static string Answer(FunderBillingLineDto line)
    {
        // Reports are settled before the funder's result is read, so a report never reads as paid
        // or rejected whatever its result holds.
        if (!Counts(line))
        {
            return Report;
        }

        // Any result not named here, including one the file never gave, reads as no answer, so a
        // new result value falls to NoAnswer rather than failing.
        return line.FunderResult switch
        {
            InvoiceMatchResult.Paid => Paid,
            InvoiceMatchResult.Part => line.PaidAmount is { } paid && paid >= line.Amount ? Paid : PartPaid,
            InvoiceMatchResult.Rejected => Rejected,
            InvoiceMatchResult.NotInFile => NotInFile,
            _ => NoAnswer,
        };
    }

    /// <summary>What the funder paid against a line.</summary>
    public static decimal PaidOf(FunderBillingLineDto line) => Answer(line) switch
    {
        Paid => line.Amount,
        PartPaid => Math.Min(line.PaidAmount ?? 0m, line.Amount),
        _ => 0m,
    };

    /// <summary>What the funder said against a line, for the grid.</summary>
    public static string AnswerLine(FunderBillingLineDto line)
    {
        // The reference is added only when it has text, so an empty reference leaves no dangling
        // separator.
        var reference = line.FunderReference is { Length: > 0 } r ? $" · funder {r}" : string.Empty;

        return Answer(line) switch
        {
            Report => "Invoiced by a report, not added up",
            NoAnswer => $"Sent {Day(line.RaisedAt)}",
            Paid when PaidOver(line) is { } over => $"{Money(line.Amount + over)} paid, {Money(over)} over{reference}",
            Paid => $"{(line.AnsweredAt is { } paidOn ? Day(paidOn) : Paid)}{reference}",
            PartPaid => $"{Money(PaidOf(line))} of {Money(line.Amount)} paid{reference}",
            NotInFile when line.AnsweredAt is { } read => $"Not in the file read {Day(read)}",
            NotInFile => "Not in the funder's file",
            _ => Reason(line) + (line.ReinvoicedOn is { Length: > 0 } ? $" · re-invoiced on {line.ReinvoicedOn}" : string.Empty),
        };
    }

    /// <summary>The same answer, as a sentence — what the detail panel shows in full.</summary>
    public static string AnswerNote(FunderBillingLineDto line) => Answer(line) switch
    {
        Report => "A report invoiced claims again that other reports also invoiced, so its amount is not added into this client's figures.",
        NoAnswer => $"Sent {Day(line.RaisedAt)}. No file of the funder's answers has been read against it, so whether it was paid is not recorded here.",
        Paid when PaidOver(line) is { } o => $"The funder paid {Money(line.Amount + o)} on {Money(line.Amount)} invoiced, which is {Money(o)} over. Nothing more is owed on this line.",
        Paid => "The funder paid this line in full.",
        PartPaid => $"The funder paid {Money(PaidOf(line))} of {Money(line.Amount)}. The other {Money(line.Amount - PaidOf(line))} is still owed.",
        NotInFile => "The funder's file did not list this line, so it is still owed.",
        _ => $"The funder rejected this line: {Reason(line)}." + (line.ReinvoicedOn is { Length: > 0 } d ? $" It was sent again on {d}." : " It has not been sent again."),
    };

    /// <summary>When the funder gave its answer, in the detail panel.</summary>
    public static string AnsweredOn(FunderBillingLineDto line) =>
        Counts(line) ? line.AnsweredAt is { } read ? Day(read) : "No file read" : "Not asked";

    /// <summary>The part of a paid figure that was paid over what was invoiced, if any.</summary>
    private static decimal? PaidOver(FunderBillingLineDto line) =>
        line.PaidAmount is { } paid && paid > line.Amount ? paid - line.Amount : null;

    /// <summary>
    /// The funder's wording is preferred to its code; with neither, the line still gets a reason
    /// rather than an empty one.
    /// </summary>
    private static string Reason(FunderBillingLineDto line) =>
        line.FunderReason is { Length: > 0 } reason
            ? reason
            : line.FunderCode is { Length: > 0 } code
                ? $"Code {code}"
                : "No reason given";

    /// <summary>
    /// What was billed: the stream's label, followed by "invoice" or "report".
    /// </summary>
    public static string Kind(FunderBillingLineDto line) =>
        $"{InvoiceRules.Label(line.Stream)} {(Counts(line) ? "invoice" : "report")}";

    /// <summary>
    /// The period a line covers as one span, for an invoice or report raised once for it.
    /// </summary>
    public static string Period(DateTime start, DateTime end)
    {
        // Only the dates are compared, so a span starting and ending on the same day at different
        // times reads as one day.
        if (start.Date == end.Date)
        {
            return start.ToString("d MMM yyyy", En);
        }

        if (start.Year != end.Year)
        {
            return $"{start.ToString("d MMM yyyy", En)} – {end.ToString("d MMM yyyy", En)}";
        }

        if (start.Month != end.Month)
        {
            // Same year, different months: "28 Feb – 3 Mar 2025".
            return $"{start.ToString("d MMM", En)} – {end.ToString("d MMM yyyy", En)}";
        }

        // Same month and year: for 3 to 9 Mar 2025 this reads "3 – 9 Mar 2025".
        return $"{start.Day} – {end.ToString("d MMM yyyy", En)}";
    }

    /// <summary>
    /// What a line was for, in the detail panel: the invoice it re-invoices, or the hours
    /// and rate it bills together with the number of claims it names.
    /// </summary>
    public static string Detail(FunderBillingLineDto line)
    {
        // A re-invoice is described only by what it re-invoices; its hours and claims are not
        // shown.
        if (line.ReinvoiceOf is { Length: > 0 } corrects)
        {
            return $"Re-invoice of {corrects}";
        }

        // No claims gives null, so the hours are shown on their own without a trailing separator.
        var claims = line.ClaimCount switch
        {
            0 => null,
            1 => "1 claim",
            var n => $"{n} claims",
        };

        // This stream is billed by the claims it names, not by hours.
        if (line.Stream == InvoiceStream.CoreSupports)
        {
            // CoreSupports never shows hours, even when a volume is recorded.
            return claims ?? "No claims named";
        }

        var hours = $"{Hours(line.Volume)}";
        // A rate of zero or none is left out, leaving just the hours.
        var worked = line.Rate is { } rate && rate > 0m ? hours + " at " + Money(rate) : hours;

        return claims is null ? worked : $"{worked} · {claims}";
    }

    /// <summary>
    /// Whether the invoice bills hours worked at an hours-times-rate figure rather than
    /// by claim.
    /// </summary>
    public static bool BillsHours(FunderBillingLineDto line) =>
        line.Stream != InvoiceStream.CoreSupports;

    /// <summary>Whether the stream bills claims at all.</summary>
    public static bool HasClaims(FunderBillingLineDto line) => line.Stream is
        InvoiceStream.DisabilitySupports or InvoiceStream.CoreSupports;

    /// <summary>
    /// Hours as a measure: "1 hour", "7 hours", "7.5 hours". Trailing zeros are cut, so
    /// "7.50" reads as "7.5".
    /// </summary>
    public static string Hours(decimal volume) =>
        volume == 1m ? "1 hour" : $"{volume.ToString("0.##", CultureInfo.InvariantCulture)} hours";

    /// <summary>A contracted rate per hour, in currency; a line with no rate behind it says none.</summary>
    public static string PerHour(decimal? rate) =>
        rate is > 0m ? $"{Money(rate.Value)} an hour" : "Not recorded";

    /// <summary>
    /// The client as the invoice names them — the name and the National Health Index.
    /// Either may be missing, and both missing read as no name at all rather than a dash.
    /// </summary>
    public static string? BilledAs(FunderBillingLineDto line)
    {
        // Empty names and NHIs are treated as missing, the same as null.
        var name = line.ClientName;
        var nhi = line.Nhi;

        if (name is { Length: > 0 } && nhi is { Length: > 0 })
        {
            return $"{name} · NHI {nhi}";
        }

        if (name is { Length: > 0 })
        {
            return name;
        }

        return nhi is { Length: > 0 } n ? $"NHI {n}" : null;
    }

    /// <summary>What a row in the claims beneath an invoice line stands for.</summary>
    public static string ClaimsHead(IReadOnlyCollection<InvoiceLineClaimDto> rows)
    {
        // A row with a claim id of zero or less counts as an adjustment, not a claim.
        var claims = rows.Count(r => r.ClaimId > 0);
        var other = rows.Count - claims;
        var counted = claims == 1 ? "1 claim" : $"{claims} claims";

        return other switch
        {
            0 => counted,
            1 => $"{counted} and 1 adjustment",
            _ => $"{counted} and {other} adjustments",
        };
    }

    /// <summary>
    /// The claims under a line add up to what the line invoiced; where they do not, the
    /// line will not tie out, which is worth saying.
    /// </summary>
    public static string? ClaimsFoot(FunderBillingLineDto line, IReadOnlyCollection<InvoiceLineClaimDto> rows)
    {
        var sum = rows.Sum(r => r.Amount);

        // Half a cent either way still ties out, so rounding in the claim amounts is not reported
        // as a mismatch.
        if (Math.Abs(sum - line.Amount) < 0.005m)
        {
            return null;
        }

        // "14 hours at $19.15" only where the figure is hours times rate.
        string calc = BillsHours(line) && line.Rate is { } rate && rate > 0m
            ? $": {Hours(line.Volume)} at {Money(rate)}"
            : string.Empty;

        return $"The claims come to {Money(sum)}. The funder was invoiced {Money(line.Amount)}{calc}.";
    }

    /// <summary>
    /// Why a line under an invoice has nothing above it. A line invoiced for hours is not a
    /// broken join — its work is in the shifts, and those are not listed here.
    /// </summary>
    public static string NoClaims(FunderBillingLineDto line) =>
        HasClaims(line)
            ? "No claims are linked to this line."
            : "This line bills the hours worked, not claims, so there are no claims to list. The shifts behind it are not listed here.";

    /// <summary>Money in dollars, with a leading minus for a negative amount.</summary>
    public static string Money(decimal amount) =>
        (amount < 0 ? "-$" : "$") + Math.Abs(amount).ToString("#,##0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Dates use the NZ culture, so month names follow that culture's formatting.
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", En);

    /// <summary>
    /// Invoiced, paid, still owed, and rejected across the lines that carry an invoiced
    /// figure. Reports are left out.
    /// </summary>
    public static (decimal Invoiced, decimal Paid, decimal Unpaid, decimal Rejected) Figures(
        IEnumerable<FunderBillingLineDto> lines)
    {
        decimal invoiced = 0m;
        decimal paid = 0m;
        decimal unpaid = 0m;
        decimal rejected = 0m;

        // Reports are left out of every total, so an empty list or one of only reports gives four
        // zeros.
        foreach (var line in lines.Where(Counts))
        {
            invoiced += line.Amount;

            // Paid is capped at the invoiced amount, so money paid over never lifts the paid total
            // above what was invoiced.
            var settled = PaidOf(line);
            paid += settled;

            if (Answer(line) == Rejected)
            {
                rejected += line.Amount;
            }
            else
            {
                // Rejected lines go to rejected instead of unpaid, so the four figures do not
                // count one line twice. An overpaid line has settled equal to its amount and adds
                // nothing; for example, a part answer paying 60 on 100 adds 40 here.
                unpaid += line.Amount - settled;
            }
        }

        return (invoiced, paid, unpaid, rejected);
    }
}
