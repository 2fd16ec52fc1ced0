/*
 * Presents a recorded DSS payment. DssPaymentDto holds the notice header, the paid rows, comments
 * and unpaid clients, and computes PaidTotal and ToCheck from those lists on every read. Each
 * DssPaymentLineDto pairs the paid figures with recorded ones and lists its own problems.
 */
namespace Raldalio.Application.DTOs.Residential;

public class DssPaymentDto
{
    public string? PnId { get; set; }
    public DateTime? NotifiedOn { get; set; }
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public decimal? ApprovedTotal { get; set; }

    public string? FileNames { get; set; }

    public DateTime RecordedAt { get; set; }
    public string? RecordedByName { get; set; }

    /// <summary>
    /// Sums Total over Lines, so an empty list gives 0, and rows of 120.50 and 80 give 200.50.
    /// </summary>
    public decimal PaidTotal => Lines.Sum(l => l.Total);

    /// <summary>Rows with problems, plus the clients who were not paid.</summary>
    public int ToCheck => Lines.Count(l => l.Problems.Count > 0) + NotPaid.Count;

    public List<DssPaymentLineDto> Lines { get; set; } = new();
    public List<DssPaymentCommentDto> Comments { get; set; } = new();
    public List<DssNotPaidDto> NotPaid { get; set; } = new();
}

public class DssPaymentLineDto
{
    public int? ClientId { get; set; }
    public string Nhi { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? BranchId { get; set; }
    public string? HouseName { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int Days { get; set; }
    public decimal ContractRate { get; set; }
    public decimal ContributionTotal { get; set; }
    public decimal SubsidyRate { get; set; }
    public decimal Total { get; set; }

    public decimal? AuthorisedRate { get; set; }
    public bool ExceptionRate { get; set; }
    public int? RecordedDays { get; set; }
    public decimal? RecordedContribution { get; set; }

    /// <summary>
    /// True only when the row matched a client and the contributions differ. With ClientId 7,
    /// recorded 40 and paid 45, it is true. Recorded 45 makes it false. A null recorded value also
    /// counts as differing.
    /// </summary>
    public bool CanUseContribution =>
        ClientId.HasValue && RecordedContribution != ContributionTotal;

    /// <summary>Why this row is flagged - empty when it reconciles.</summary>
    public List<string> Problems { get; set; } = new();
}

/// <summary>
/// ClientId is not nullable here, unlike on a paid row.
/// </summary>
public class DssNotPaidDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? HouseName { get; set; }
}
