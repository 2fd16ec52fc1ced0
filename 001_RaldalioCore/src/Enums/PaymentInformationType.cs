namespace Raldalio.Core.Enums;

public enum PaymentInformationType
{
    /// <summary>
    /// DefaultAccount is zero, so it is the type when none is set.
    /// </summary>
    DefaultAccount = 0,
    ReimbursementAccount = 1,
    ContractorAccount = 2,
    ProviderAccount = 3,
}
