namespace Raldalio.Core.Enums;

public enum PayeeKind
{
    /// <summary>
    /// A limited company or other registered entity that is the recipient of service payments.
    /// Carries the entity identifier (NZ Business Number or ABN).
    /// </summary>
    Company = 0,

    /// <summary>
    /// A self-employed person not enrolled in a payroll bureau: receiving payment as the contractor
    /// directly, with their own GST registration if they have one. Carries the contractor identifier
    /// (NZ IRD or TFN).
    /// </summary>
    IndependentContractor = 1,

    /// <summary>
    /// Contractor receiving payment through a payroll bureau.
    /// Carries both the bureau's entity identifier and the contractor's identifier; the bureau holds
    /// the bank account.
    /// </summary>
    PayrollBureau = 2,
    Person = IndependentContractor,
    ServiceProvider = PayrollBureau
}
