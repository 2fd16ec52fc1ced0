namespace Raldalio.Core.Enums;

/// <summary>Where a client contribution came from.</summary>
public enum ClientContributionSource
{
    Manual,
    RosterInvoice,
    PaymentNotification,
    Dss = 3,
}
