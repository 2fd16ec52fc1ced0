namespace EvtaRel.UI.Profile;

/// <summary>One accrual (ledger) row. <c>Id</c> is the raw Raldalio accrual Id.
/// <c>DateSort</c> / <c>SignedSort</c> order the Date and signed-Value columns by
/// value; <c>BalanceSort</c> orders the running-balance column by value.</summary>
public sealed record AccrualRow(int Id, string Date, int DateSort, string Period, string Reason, string Credit,
    string Debit, decimal SignedSort, string Balance, decimal BalanceSort);
