using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>
/// One awaited item on the Department Review grid — a payment or a claim.
/// Amount and Kind are the grid's faces; Payment/Claim carry the row in whichever
/// shape the card takes, Credit the write-off modal's.
/// </summary>
public class FundingReviewRowDto
{
    /// <summary>
    /// Kind is free text, so the values the grid branches on must match exactly wherever rows are
    /// built.
    /// </summary>
    public string Kind { get; set; } = string.Empty;
    public int Id { get; set; }
    public int ServiceClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string Item { get; set; } = string.Empty;
    public string ItemSub { get; set; } = string.Empty;
    public string PayeeName { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a row can carry no amount at all. Null must not be treated as zero.
    /// </summary>
    public decimal? Amount { get; set; }
    public DateTime? WaitingSince { get; set; }
    public string Reason { get; set; } = string.Empty;

    /// <summary>Finance-side claims only. Pairs with ClaimStatusDisplay.</summary>
    public bool IsFinance { get; set; }

    /// <summary>The claim was returned, as opposed to simply awaited. Claims
    /// only.</summary>
    public bool SentBack { get; set; }

    public string? ClaimStatusDisplay { get; set; }

    public string StatusDisplay { get; set; } = string.Empty;

    /// <summary>The authorising staff's own note on the item.</summary>
    public string? ReasonNote { get; set; }

    /// <summary>
    /// The payment this row stands for, in the shape the payment card renders.
    /// </summary>
    public FundingPaymentRowDto? Payment { get; set; }

    /// <summary>
    /// The finalise-claims row, in the shape its own actor cards read. Null on a
    /// wholly unclaimed debit — no claim record backs it.
    /// </summary>
    public FundingClaimRowDto? Claim { get; set; }

    /// <summary>
    /// Set on credit rows for the write-off modal. Other kinds leave it null.
    /// </summary>
    public FundingCreditWriteOffDto? Credit { get; set; }

    /// <summary>
    /// Defaults to an empty array, never null.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
}

/// <summary>
/// One surplus-bearing generation line, for the credit write-off modal.
/// </summary>
public class FundingCreditWriteOffDto
{
    public int LineId { get; set; }
    public string RunReference { get; set; } = string.Empty;
    public int RunId { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }

    /// <summary>The dates this line covers.</summary>
    public DateTime LineStart { get; set; }
    public DateTime LineEnd { get; set; }
    public decimal Credits { get; set; }
    public decimal Debits { get; set; }
    /// <summary>
    /// Surplus is stored, not computed, so it is not guaranteed to equal Credits minus Debits
    /// unless the producer keeps it so.
    /// </summary>
    public decimal Surplus { get; set; }
    public int ClaimCount { get; set; }

    public int DebitCount { get; set; }
    public string? LineLabel { get; set; }
    public string? ClientFirstName { get; set; }
    public string? PayeeName { get; set; }

    public List<FundingCreditClaimDto> Claims { get; set; } = new();
}

public class FundingCreditClaimDto
{
    public string Reference { get; set; } = string.Empty;

    public string Kind { get; set; } = string.Empty;
    public int ClaimId { get; set; }
    public bool IsCredit { get; set; }
    /// <summary>
    /// IsCredit travels beside Amount, so the sign convention of Amount cannot be assumed from this
    /// shape.
    /// </summary>
    public decimal Amount { get; set; }
    public string? PayeeName { get; set; }
    public string Detail { get; set; } = string.Empty;
}
