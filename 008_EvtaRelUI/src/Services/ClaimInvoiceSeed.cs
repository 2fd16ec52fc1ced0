using System.Globalization;

using Raldalio.Client.Import;

namespace EvtaRel.UI.Services;

/// A claim form's own fields, out of a dropped PDF.
public sealed record ClaimInvoiceSeed(
    string? Purpose,
    int? PayeeIndex,
    DateTime? From,
    DateTime? To,
    decimal? Amount,
    string? InvoiceNumber,
    bool AddressedToClient,
    string? BankAccount)
{
    /// The total as the field prints it, to two decimals.
    public string? AmountText => Amount is { } a ? a.ToString("0.00", CultureInfo.InvariantCulture) : null;

    /// <summary>
    /// Purpose and payee come from the form's match, while dates, total, reference and bank account
    /// come from the page as read. Any of them may be null and is left unfilled.
    /// </summary>
    public static ClaimInvoiceSeed Of(ClaimInvoicePdf parsed, ClaimInvoiceFit fit) => new(
        fit.MatchedPurpose, fit.MatchedPayeeIndex, parsed.PeriodStart, parsed.PeriodEnd, parsed.Total,
        parsed.Reference, ClaimPrefillRules.ClientNamedOnPage(fit), parsed.BankAccount);
}
