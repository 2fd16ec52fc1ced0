using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

public class CheckClaimReadReportRequest
{
    /// <summary>Why: the developer's word on what the invoice really says, overriding what the reader decided in either direction.</summary>
    public ClaimReadOutcome Outcome { get; set; }
    /// <summary>Why: what the app read, when the developer still has that record to hand. Null when they are filing a finding with no record behind it.</summary>
    public ClaimInvoiceValues? Read { get; set; }
    /// <summary>Why: whether the app read the invoice the way it is. Overrides the outcome, since the reader and the worker read different columns and can disagree while the read is spot on.</summary>
    public bool ReadsCorrectly { get; set; }
    /// <summary>Why: what the invoice really says. In place of the outcome when that written-down click is not enough, which is how it reads correctly unless the exception applies; null when the outcome alone says what they found.</summary>
    public ClaimInvoiceValues? Answers { get; set; }
    /// <summary>
    /// Set to an empty string by default, never null; the check is stamped with the app version it
    /// was made against.
    /// </summary>
    public string AppVersion { get; set; } = string.Empty;
}
