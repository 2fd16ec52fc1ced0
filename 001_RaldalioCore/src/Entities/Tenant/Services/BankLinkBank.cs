namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>The bank a bank link reads from.</summary>
public enum BankLinkBank
{
    Other,
    Anz,
    Asb,
    Bnz,
    Kiwibank,
    Westpac,
    Tsb,
    Cooperative,
}
