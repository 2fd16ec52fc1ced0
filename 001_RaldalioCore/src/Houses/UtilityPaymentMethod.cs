namespace Raldalio.Core.Houses;

/// <summary>
/// How a utility bill is paid — what sets whose name goes to the provider for the
/// account. Held on each utility, so a house can run one item one way
/// and another the other.
/// </summary>
public enum UtilityPaymentMethod : byte
{
    /// <summary>By direct debit from the programme's account.</summary>
    DirectDebit = 1,
    /// <summary>By direct credit — the programme goes on hold with the provider for a paper copy; pay-and-claim.</summary>
    DirectCredit = 2,
    /// <summary>By the provider's automatic payment — the programme goes on hold; pay-and-claim.</summary>
    AutomaticPayment = 3,
    /// <summary>Set manually — the provider bills the house directly, no direct debit or bill-holding.</summary>
    Manual = 4,
}
