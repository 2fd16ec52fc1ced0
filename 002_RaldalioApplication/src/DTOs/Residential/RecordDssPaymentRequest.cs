/*
 * Carries one payment notice to record for a region, month and year. It holds the header fields,
 * the source file names and the paid rows exactly as supplied.
 */
namespace Raldalio.Application.DTOs.Residential;

public class RecordDssPaymentRequest
{
    public Core.Enums.ResidentialRegion Region { get; set; }
    public int Month { get; set; }
    public int Year { get; set; }

    public string? PnId { get; set; }
    public DateTime? NotifiedOn { get; set; }
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public string? RegionIdentifier { get; set; }
    public string? ContractReference { get; set; }
    public decimal? ApprovedTotal { get; set; }
    public List<string> FileNames { get; set; } = new();

    /// <summary>
    /// Starts as an empty list, so a request with no rows carries zero lines rather than null.
    /// </summary>
    public List<DssPaidLine> Paid { get; set; } = new();
    public List<DssPaymentComment> Comments { get; set; } = new();
}

/// <summary>
/// One paid row as supplied: the name is split into surname and first name, and the client id is
/// text, unlike the int ClientId on DssPaymentLineDto.
/// </summary>
public class DssPaidLine
{
    /// <summary>Per-house id.</summary>
    public string? BranchId { get; set; }
    public string? BranchName { get; set; }

    public string? DssClientId { get; set; }
    public string Nhi { get; set; } = string.Empty;
    public string? Surname { get; set; }
    public string? FirstName { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int Days { get; set; }
    public decimal ContractRate { get; set; }
    public decimal ContributionTotal { get; set; }
    public decimal SubsidyRate { get; set; }
    /// <summary>
    /// Appears only on the incoming row; DssPaymentLineDto has no matching field.
    /// </summary>
    public decimal Supplement { get; set; }
    public decimal Total { get; set; }
}

/// <summary>Names the clients whose paid contribution is to be used.</summary>
public class UseDssContributionsRequest
{
    /// <summary>
    /// Uses the same region, month and year key as RecordDssPaymentRequest.
    /// </summary>
    public Core.Enums.ResidentialRegion Region { get; set; }
    public int Month { get; set; }
    public int Year { get; set; }
    public List<int> ClientIds { get; set; } = new();
}
