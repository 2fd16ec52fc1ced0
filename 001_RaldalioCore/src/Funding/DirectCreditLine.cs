using System.Collections.Generic;

namespace Raldalio.Core.Funding;

// The confirmation line for one grouped total.
public sealed record DirectCreditLine(
    string Key,
    string PartyPaid,
    DirectCreditRoute Route,
    string? BankAccount,
    string? AccountName,
    string Particulars,
    string Code,
    string Reference,
    decimal Amount,
    int ClaimCount,
    IReadOnlyList<int> ClaimIds)
{
    // Internal lines carry a figure too; they just don't go to the bank.
    public bool ProducesBankRow => Route != DirectCreditRoute.Internal && Amount != 0m;
}
