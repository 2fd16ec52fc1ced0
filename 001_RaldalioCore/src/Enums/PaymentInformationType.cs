/*
 * Account kinds zero to five; four names reuse zero to three, and NotSet is five, so a default
 * zero is DefaultAccount.
 */
namespace Raldalio.Core.Enums;

public enum PaymentInformationType
{
    DefaultAccount = 0,
    ReimbursementAccount = 1,
    ContractorAccount = 2,
    ProviderAccount = 3,
    Standard = DefaultAccount,
    Directly = ReimbursementAccount,
    ContractorFacilitated = ContractorAccount,
    Provider = ProviderAccount,
    PayrollBureau = 4,
    NotSet = 5,
}
