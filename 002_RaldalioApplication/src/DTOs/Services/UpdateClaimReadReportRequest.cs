using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Status arrives with the answers, so a report can be moved on and corrected in one request.
/// </summary>
public class UpdateClaimReadReportRequest
{
    /// <summary>Why: what the invoice really says, typed against it. Null when the person's own fields were kept out of the place everyone reads, and theirs alone is what is given.</summary>
    public ClaimInvoiceValues? Answers { get; set; }
    public string? Note { get; set; }
    public ClaimReadReportStatus Status { get; set; }
}
