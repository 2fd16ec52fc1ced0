using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The wording the write-off popout speaks: the status of a credit waiting on finance, the
/// confirmation line asked before writing it off, and the line recorded once it is done.
/// </summary>
public static class CreditWriteOffText
{
    private static readonly System.Globalization.CultureInfo Nz =
        Raldalio.Core.NzCulture.Nz;

    /// <summary>
    /// The status text of a credit, written off or still waiting on finance.
    /// </summary>
    public static string Status(bool done)
    {
        return done ? "Written off" : "Waiting on finance";
    }

    /// <summary>
    /// The tone that goes with <see cref="Status"/>: <see cref="FundingTone.Strong"/> once
    /// written off, <see cref="FundingTone.Warning"/> while waiting.
    /// </summary>
    public static FundingTone StatusTone(bool done)
    {
        return done ? FundingTone.Strong : FundingTone.Warning;
    }

    /// <summary>
    /// The first name to put in the sentence: the credit's own client first name where it has
    /// one, otherwise the first word of the row's client name, and failing both "the client".
    /// </summary>
    public static string FirstName(FundingReviewRowDto row)
    {
        // A blank or whitespace first name on the credit falls through to the row's client name.
        if (!string.IsNullOrWhiteSpace(row.Credit?.ClientFirstName))
        {
            return row.Credit!.ClientFirstName.Trim();
        }
        // Splitting with both options drops extra spaces, so "  Ana  Rua" gives "Ana"; an empty
        // name gives null and then "the client".
        var first = row.ClientName
            .Split(
                ' ',
                System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
            .FirstOrDefault();
        return string.IsNullOrWhiteSpace(first) ? "the client" : first;
    }

    /// <summary>
    /// The count of underlying debits: the server's count where it gives one, otherwise the
    /// claims that are not credits.
    /// </summary>
    public static int DebitCount(FundingCreditWriteOffDto credit)
    {
        // A count of zero or less from the server is read as not given, so the claims are counted
        // instead; a credit with three non-credit claims gives 3.
        return credit.DebitCount > 0
            ? credit.DebitCount
            : credit.Claims.Count(c => !c.IsCredit);
    }

    /// <summary>
    /// Asks for what is left, and says what closes along with it.
    /// </summary>
    public static string ConfirmLine(decimal left, int debits, string first)
    {
        // Zero, one and many debits each get their own wording, so no sentence ever reads "1
        // debits".
        var claims = debits switch
        {
            0 => "The credit closes",
            1 => "The credit and its debit close together",
            _ => $"The credit and its {debits} debits close together",
        };
        return $"Write off {FundingText.Cents(left)} left over? {claims}, and {first}'s ledger" +
            " records the write-off.";
    }

    /// <summary>
    /// The confirming button's face.
    /// </summary>
    public static string ConfirmLabel(decimal left)
    {
        return "Write off " + FundingText.Cents(left);
    }

    /// <summary>
    /// The line shown once the write-off is done, in the past tense.
    /// </summary>
    public static string DoneLine(decimal left, string first)
    {
        return
            $"Written off today by you. {FundingText.Cents(left)} is recorded on {first}'s ledger as" +
            " a refund not recovered through invoicing.";
    }


    /// <summary>
    /// A claim's amount, printed positive, with a leading minus sign for a credit.
    /// </summary>
    public static string ClaimAmount(FundingCreditClaimDto claim)
    {
        // The amount is made positive before formatting so a credit shows one minus sign, never
        // two.
        return (claim.IsCredit ? "− " : string.Empty)
            + FundingText.Cents(System.Math.Abs(claim.Amount));
    }

    /// <summary>
    /// The week in its short form, "d MMM yyyy" in the NZ culture, leaving out the month and
    /// year of the start where the end already says them. Dates that are not set fall back to
    /// <see cref="FundingText.Range"/>.
    /// </summary>
    public static string Week(System.DateTime start, System.DateTime end)
    {
        // A year of 1900 or earlier marks a date that was never set, such as the default DateTime,
        // and goes to the plain range.
        if (start.Year <= 1900 || end.Year <= 1900)
        {
            return FundingText.Range(start, end);
        }
        if (start.Date == end.Date)
        {
            return end.ToString("d MMM yyyy", Nz);
        }
        // Same month and year: 3 to 9 Mar 2025 prints as "3 – 9 Mar 2025", the start only as its
        // day.
        if (start.Year == end.Year && start.Month == end.Month)
        {
            // The "%" makes "d" a custom format for the day number; a lone "d" would be the short
            // date pattern.
            return start.ToString("%d", Nz) + " – " + end.ToString("d MMM yyyy", Nz);
        }
        // Same year only: 28 Feb to 6 Mar 2025 prints as "28 Feb – 6 Mar 2025".
        if (start.Year == end.Year)
        {
            return start.ToString("d MMM", Nz) + " – " + end.ToString("d MMM yyyy", Nz);
        }
        return start.ToString("d MMM yyyy", Nz) + " – " + end.ToString("d MMM yyyy", Nz);
    }

    /// <summary>
    /// What identifies the invoice: the line label where there is one, and failing that the
    /// run's reference and the period, in <see cref="FundingText.Range"/>.
    /// </summary>
    public static string SubLine(FundingCreditWriteOffDto credit)
    {
        return !string.IsNullOrWhiteSpace(credit.LineLabel)
            ? credit.LineLabel!
            : credit.RunReference + " · QUAVAVAN invoice for " + FundingText.Range(credit.PeriodStart, credit.PeriodEnd);
    }
}
