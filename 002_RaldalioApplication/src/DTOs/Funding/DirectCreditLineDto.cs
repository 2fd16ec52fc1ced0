using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>One strip on the direct credit run — everything one account in one
/// year paid, sized up to what the bank statement calls them.</summary>
public class DirectCreditLineDto
{
    /// <summary>
    /// Identifies the strip within the run, one per account and year as the class summary sets out.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public DirectCreditRoute Route { get; set; }
    public string PartyPaid { get; set; } = string.Empty;
    /// <summary>
    /// False when the line pays out but should add no row to the bank file.
    /// </summary>
    public bool ProducesBankRow { get; set; }
    public string? BankAccount { get; set; }
    public string? AccountName { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }
    public string RouteWord { get; set; } = string.Empty;
    /// <summary>
    /// The sum over the ClaimCount claims grouped into this strip.
    /// </summary>
    public decimal Amount { get; set; }
    public int ClaimCount { get; set; }
}
