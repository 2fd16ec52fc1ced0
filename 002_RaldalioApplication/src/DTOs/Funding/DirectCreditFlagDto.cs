/*
 * One warning raised on a direct credit run, with its amount, tone and optional payment or client
 * id.
 */
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Funding;

public class DirectCreditFlagDto
{
    public string What { get; set; } = string.Empty;
    public string Why { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DirectCreditFlagTone Tone { get; set; }
    public int? PaymentInformationId { get; set; }
    public int? ServiceClientId { get; set; }
    /// <summary>
    /// The route the operator follows to act on the warning, named by GoTitle; empty by default.
    /// </summary>
    public string Go { get; set; } = string.Empty;
    /// <summary>The word on that route — "Client record", "Invoices".</summary>
    public string GoTitle { get; set; } = string.Empty;
}
