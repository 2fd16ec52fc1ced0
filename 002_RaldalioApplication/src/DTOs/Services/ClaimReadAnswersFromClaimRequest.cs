using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Points answers at an existing claim rather than a report, so the claim's fields can be filed as
/// the answers.
/// </summary>
public class ClaimReadAnswersFromClaimRequest
{
    /// <summary>
    /// The claim whose invoice these answers belong to.
    /// </summary>
    public int ServiceClaimId { get; set; }
    /// <summary>Why: what the person typed for the invoice, the same whole set as typing it out. Whole, because only the application knows which fields it asked about.</summary>
    public ClaimInvoiceValues Answers { get; set; } = new();
}
