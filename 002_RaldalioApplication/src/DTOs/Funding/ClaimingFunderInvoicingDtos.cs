namespace Raldalio.Application.DTOs.Funding;

using Raldalio.Core.Enums;

// ─────────────────────────────────────────────────────────────
//  Vertical 37 — the writable wire shapes for editing a
//  contractor's identity and contact details. The forms bind
//  these (text boxes arrive as the empty string), while the
//  service's persistence type stays immutable.
// ─────────────────────────────────────────────────────────────

/// <summary>
/// Identity edit payload for a claiming contractor.
/// </summary>
public class UpdateContractorIdentityRequest
{
    /// <summary>
    /// Every field is nullable because a form posts an empty string for a blank text box and leaves
    /// out fields it never rendered. Treat null and the empty string separately when applying the
    /// edit.
    /// </summary>
    public string? CompanyName { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? IrdNumber { get; set; }

    /// <summary>
    /// This is free text sent alongside the identity change. It is not part of the contractor's
    /// identity.
    /// </summary>
    public string? Reason { get; set; }
}

/// <summary>
/// Contact-details edit payload for a claiming contractor.
/// </summary>
public class UpdateContractorContactRequest
{
    /// <summary>
    /// A bound form sends all of these fields together. A blank box arrives as the empty string
    /// rather than as "unchanged".
    /// </summary>
    public string? Mobile { get; set; }

    public string? Email { get; set; }

    public string? AddressLine1 { get; set; }

    public string? AddressLine2 { get; set; }

    public string? Suburb { get; set; }

    public string? City { get; set; }

    public string? Postcode { get; set; }
}

// ─────────────────────────────────────────────────────────────
//  Vertical 99 — the funder billing review read model.
// ─────────────────────────────────────────────────────────────

/// <summary>
/// The invoice lines an EGL draw covers, for the funder billing review screen.
/// </summary>
public class EglInvoiceDto
{
    /// <summary>
    /// The funded client.
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// Client name and NHI are nullable, so the review screen must render a missing value.
    /// </summary>
    public string? ClientName { get; set; }

    public string? Nhi { get; set; }

    /// <summary>
    /// eGov's invoice number for the draw, empty before the submission is lodged.
    /// </summary>
    public string InvoiceNumber { get; set; } = string.Empty;

    /// <summary>
    /// The contractor claims the draw consumes, oldest first.
    /// </summary>
    public List<EglInvoiceClaimDto> Claims { get; set; } = new();
}

/// <summary>
/// One consumed contractor claim within an EGL invoice.
/// </summary>
public class EglInvoiceClaimDto
{
    /// <summary>
    /// Claims are listed oldest first, so Start is the order key within one invoice.
    /// </summary>
    public int ClaimId { get; set; }

    public DateTime Start { get; set; }

    public DateTime End { get; set; }

    /// <summary>
    /// "AULL" or "NGA".
    /// </summary>
    public string Purpose { get; set; } = string.Empty;

    public string? Contractor { get; set; }

    /// <summary>
    /// Amount is this claim's share of the draw. The claim amounts belong to one invoice.
    /// </summary>
    public decimal Amount { get; set; }
}

/// <summary>
/// One line of the funder billing review list — an invoice line already aggregated
/// to (client, subject, period) with its run reference and overall answer. Flat on
/// purpose: the list pages and sorts a single query result, and the detail pane
/// reads the same line plus its submission records.
/// </summary>
public class FunderBillingLineDto
{
    /// <summary>
    /// Id identifies the aggregated line, and RunId groups lines raised by the same run.
    /// </summary>
    public int Id { get; set; }

    public int RunId { get; set; }

    /// <summary>
    /// The run's stable journal reference, e.g. "2026-07 INV/0012".
    /// </summary>
    public string RunReference { get; set; } = string.Empty;

    /// <summary>
    /// Stream and Origin are non-nullable enums, so an unset value reads as each enum's zero
    /// member.
    /// </summary>
    public InvoiceStream Stream { get; set; }

    public InvoiceRunOrigin Origin { get; set; }

    public DateTime RaisedAt { get; set; }

    public string? FunderInvoiceNumber { get; set; }

    public string? ClientName { get; set; }

    public string? Nhi { get; set; }

    public DateTime LineStart { get; set; }

    public DateTime LineEnd { get; set; }

    public string? SubjectLabel { get; set; }

    public decimal Volume { get; set; }

    /// <summary>
    /// Rate is nullable while Volume and Amount are not, so a line can carry an amount with no unit
    /// rate to show.
    /// </summary>
    public decimal? Rate { get; set; }

    public decimal Amount { get; set; }

    /// <summary>
    /// Contractor claims the line aggregates.
    /// </summary>
    public int ClaimCount { get; set; }

    /// <summary>
    /// Overall funder answer across the submission records; null while not yet lodged.
    /// </summary>
    public InvoiceMatchResult? FunderResult { get; set; }

    /// <summary>
    /// Paid amount, answer time and funder reference stay null until an answer is recorded.
    /// </summary>
    public decimal? PaidAmount { get; set; }

    public DateTime? AnsweredAt { get; set; }

    public string? FunderReference { get; set; }

    /// <summary>
    /// eGov's two-digit decline code.
    /// </summary>
    public string? FunderCode { get; set; }

    /// <summary>
    /// eGov's failure description.
    /// </summary>
    public string? FunderReason { get; set; }

    /// <summary>
    /// Original invoice number when this line is a re-invoice submission.
    /// </summary>
    public string? ReinvoiceOf { get; set; }

    /// <summary>
    /// The re-invoice number that replaced this line's funder invoice number.
    /// </summary>
    public string? ReinvoicedOn { get; set; }
}

/// <summary>
/// The billing list read model for one funder document.
/// </summary>
public class FunderBillingDto
{
    /// <summary>
    /// Both ids scope the list. Every line in Lines belongs to this client and document.
    /// </summary>
    public int ClientId { get; set; }

    public int DocumentId { get; set; }

    public List<FunderBillingLineDto> Lines { get; set; } = new();
}
