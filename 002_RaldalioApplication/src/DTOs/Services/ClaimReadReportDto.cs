using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>Why: a reported read, with the invoice it was taken from when one was kept. The file name and the time say what was read off and when, which the fields alone cannot: the same field read from two invoices is two rows.</summary>
public class ClaimReadReportDto
{
    /// <summary>
    /// Source, Outcome and Status are separate, so a report can change status without rewriting
    /// what was read or how it went.
    /// </summary>
    public int Id { get; set; }
    public string FileName { get; set; } = string.Empty;
    public ClaimReadReportSource Source { get; set; }
    public ClaimReadOutcome Outcome { get; set; }
    public ClaimReadReportStatus Status { get; set; }
    /// <summary>Why: null when the report was filed before the app kept the invoice the way it arrived.</summary>
    public Guid? DocumentId { get; set; }
    public int? ClientId { get; set; }
    /// <summary>Why: the person the invoice is about, resolved at read time so a renamed or removed person still shows what the invoice said.</summary>
    public string? ClientName { get; set; }
    /// <summary>Why: the claim the app raised from this invoice, null when the app did not read it.</summary>
    public int? ServiceClaimId { get; set; }

    /// <summary>Why: what the app thought each field said. Null when it was not asked, which is different from each field being left out.</summary>
    public ClaimInvoiceValues? Read { get; set; }
    /// <summary>Why: what the person typed, or what the app decided when it did not ask. Null when there is no text for the invoice at all, which is what the loop closer runs against.</summary>
    public ClaimInvoiceValues? Answers { get; set; }
    /// <summary>Why: the answer is the claim the app raised. It changes when a worker edits the claim, and would lie about when the invoice was read if it were filed as though it were a worker's answer.</summary>
    public bool AnswersFromClaim { get; set; }

    /// <summary>
    /// The raw page text, kept beside the parsed fields so a later check can look again at what was
    /// actually read.
    /// </summary>
    public string? PageText { get; set; }
    /// <summary>Why: the read formatted the way the form shows it, so a report shows what was on the screen rather than two numbers to compare by eye.</summary>
    public string? FormSummary { get; set; }
    public string? Note { get; set; }
    public string? AppVersion { get; set; }

    /// <summary>
    /// Reported, closed and checked each keep their own time and name, so one step does not
    /// overwrite another.
    /// </summary>
    public DateTime ReportedAt { get; set; }
    public string? ReportedByName { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string? ClosedByName { get; set; }

    /// <summary>Why: where the developer said what the invoice really says. Null until they have decided the report is ready to count.</summary>
    public DateTime? CheckedAt { get; set; }
    /// <summary>Why: the version of the app the check was made against, which may not be this one.</summary>
    public string? CheckedVersion { get; set; }
    /// <summary>
    /// Null until a check is made, keeping it apart from the Outcome first reported.
    /// </summary>
    public ClaimReadOutcome? CheckedOutcome { get; set; }
    /// <summary>Why: what the developer says the invoice really says, always whole. Different from <see cref="Answers"/> when the person's own fields were kept out of the place everyone reads.</summary>
    public ClaimInvoiceValues? Checked { get; set; }
}
