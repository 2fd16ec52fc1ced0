using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// The body for filing a new read report; the server fills in who reported it and when, since those
/// fields are not here.
/// </summary>
public class CreateClaimReadReportRequest
{
    /// <summary>Why: which invoice the report is about, as the file had it. Required, because the outcome alone says whether the read went well, not which invoice the person meant.</summary>
    public string FileName { get; set; } = string.Empty;

    public ClaimReadReportSource Source { get; set; }
    public ClaimReadOutcome Outcome { get; set; }
    /// <summary>Why: to link the report to the person's page. Optional: the invoice's own name for them is kept regardless, because the person may be removed and the name is what locates the invoice.</summary>
    public int? ClientId { get; set; }
    /// <summary>Why: what the app thought each field said. Null when it was not asked.</summary>
    public ClaimInvoiceValues? Read { get; set; }
    /// <summary>
    /// PageText, FormSummary and AppVersion are optional: a report can be filed with the outcome
    /// alone.
    /// </summary>
    public string? PageText { get; set; }
    public string? FormSummary { get; set; }
    public string? Note { get; set; }
    public string? AppVersion { get; set; }
}
