namespace Raldalio.Client.Funding;

/// <summary>The payments centre tab values its users name.</summary>
public enum PaymentsCentreTab
{
    Fortnight,
    Queue,
    DirectCredits,
    Generate,
    Invoices,
    Rates,
}
