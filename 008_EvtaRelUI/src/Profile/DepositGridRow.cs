/*
 * Immutable record for one grid row that pairs display strings with numeric companions; BankNote
 * defaults to null.
 */
namespace EvtaRel.UI.Profile;

public sealed record DepositGridRow(
    string Id,
    string When,
    int DateSort,
    string What,
    string Detail,
    string Reference,
    string Amount,
    decimal AmountSort,
    string Balance,
    decimal BalanceSort,
    string? BankNote = null);
