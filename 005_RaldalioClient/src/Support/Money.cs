using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Forms;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Support;

/// <summary>
/// The amounts a payment arrangement pays at its rate, as the save's check reads them back: what
/// they invoice, what is set aside for IRD, what reaches their account, and the review the save leads to.
/// </summary>
public static class Money
{
    /// <summary>An amount as typed, or null where it is no number.</summary>
    public static decimal? ParseMoney(string? text) => FormRules.ParseMoney(text);

    /// <summary>What they invoice at the rate.</summary>
    public static decimal YouInvoice(PaymentArrangementDto arrangement) => arrangement.Rate;

    /// <summary>The part of each payment at the rate paid to IRD for them; nothing unless the tax is split.</summary>
    public static decimal IrdAside(PaymentArrangementDto arrangement) =>
        arrangement.PayIRD || arrangement.IRDPercentage > 0 ? Math.Round(arrangement.Rate * arrangement.IRDPercentage / 100m, 2) : 0m;

    /// <summary>What reaches a contractor's account from each payment at the rate, once IRD's part is set aside.</summary>
    public static decimal ContractorThreshold(PaymentArrangementDto arrangement) => YouInvoice(arrangement) - IrdAside(arrangement);

    /// <summary>A bureau's, as a contractor's; the figure read off the saved account is no amount, so it does not count.</summary>
    public static decimal BureauThreshold(PaymentArrangementDto arrangement, decimal? standing) => ContractorThreshold(arrangement);

    /// <summary>
    /// What approving the save leads to: a new payee is reviewed before the first payment to them, one on the
    /// register is paid into the account it is saved with; and the tax split the payments keep.
    /// </summary>
    public static string ApprovalEvent(PaymentArrangementDto arrangement, string? savedAccount)
    {
        var approved = arrangement.StorageReference is not null ? "Reviewed before the first payment to them"
            : string.IsNullOrWhiteSpace(savedAccount) ? "Paid as before once approved"
            : $"Paid into {MoneyCheckRules.GroupAccount(savedAccount)} once approved";
        return arrangement.PayIRD || arrangement.IRDPercentage > 0 ? $"{approved}, {arrangement.IRDPercentage:0.##}% set aside for IRD" : approved;
    }
}
