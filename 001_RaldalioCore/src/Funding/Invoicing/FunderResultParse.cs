using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// A funder's payment-result CSV, read just for what reconciliation needs —
/// which exported lines were paid and which were rejected. The file carries its
/// own NHI + service dates (and, for SIL, the paid amount), so matching it back
/// to Raldalio lines doesn't depend on row order.
/// </summary>
public sealed record FunderResultRow(
    int RowNumber,
    int? LineId,
    string Nhi,
    string Name,
    DateTime? Start,
    DateTime? End,
    decimal? Units,
    decimal? Claimed,
    string Status,
    string ErrorCode,
    decimal? AmountPaid = null)
{
    /// <summary>The funder's own paid/rejected signal: error code "0" means
    /// paid, anything else rejected; an empty code falls back to a status that
    /// starts with "Match OK".</summary>
    public bool Paid => ErrorCode == "0" || (string.IsNullOrEmpty(ErrorCode) && Status.StartsWith("Match OK", StringComparison.OrdinalIgnoreCase));

    /// <summary>Reconciles this response row against the line Raldalio billed:
    /// a paid row whose paid amount disagrees with what we billed is the only
    /// stream-specific result; every other stream just trusts the error code.
    /// Rejected rows don't carry a paid amount to check.</summary>
    public InvoiceMatchResult Outcome(InvoiceStream stream, decimal lineAmount)
    {
        // A rejected row never reaches the amount check, so a paid amount on it has no effect.
        if (!Paid)
            return InvoiceMatchResult.Rejected;
        // Only SIL rows are checked against the billed amount, and only when the row gives one;
        // the comparison is exact decimal equality, so 100.00 against 100 still matches.
        if (stream == InvoiceStream.Sil && AmountPaid is decimal paid && paid != lineAmount)
            return InvoiceMatchResult.PaidDifferently;
        return InvoiceMatchResult.Matched;
    }
}

public sealed class FunderResultParse
{
    /// <summary>
    /// Parsed rows and the problems met while reading are kept side by side, so one bad row doesn't
    /// drop the rest.
    /// </summary>
    public List<FunderResultRow> Rows { get; } = [];
    public List<string> Problems { get; } = [];
}
