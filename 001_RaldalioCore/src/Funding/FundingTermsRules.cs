namespace Raldalio.Core.Funding;
/// <summary>
/// Who may read funding terms.
/// </summary>
public static class FundingTermsRules
{
    /// <summary>
    /// The permission keys that may read funding terms and run the budget monitor.
    /// </summary>
    public static readonly string[] ReaderKeys =
    [
        "SERVICE_CLAIMS_MANAGE", "SERVICES_FUNDING_VIEW", "SERVICES_FUNDING_MANAGE", "SERVICES_FUNDING_REVIEW", "SERVICES_FUNDING_FINANCE", "SERVICES_RATES_CHANGE", "SERVICES_ADMIN_PERCENT_CHANGE",
    ];
}
