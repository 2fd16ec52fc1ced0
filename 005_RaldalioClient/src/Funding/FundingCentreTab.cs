namespace Raldalio.Client.Funding;

/// <summary>The funding centre tab values its users name.</summary>
public enum FundingCentreTab
{
    Overview,
    Claims,
    Review,
    Adjust,
    Contractors,
    Payments,
    History,
    FundingDocumentSetup = Payments,
}
