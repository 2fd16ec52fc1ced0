using System.Collections.Generic;

namespace EvtaRel.UI.Profile
{
    /// <summary>One headline figure of the funding sheet: a label, its value and a colour tone.</summary>
    public sealed record FundingHeadFigure(string Label, string Value, string Tone);

    /// <summary>One titled block of facts on the funding sheet.</summary>
    public sealed record FundingBlock(string Title, IReadOnlyList<FundingFact> Rows);

    /// <summary>One claim in the funding-claim register, with display text and a sort key for each sortable column.</summary>
    public sealed record FundingClaimRow(
        int Id, string Entered, int EnteredSort,
        string Paid, int PaidSort,
        string Settled, int SettledSort,
        string Payee, string PayeeSub,
        string Purpose, string Period, int PeriodSort,
        string Amount, decimal AmountSort, string GstLine,
        string Status, string ToneKey,
        string Reference, string Note, string Signed,
        bool IsCredit, string Balance, decimal BalanceSort, decimal Counted = 0m);

    /// <summary>One priced rate line, with Unset when no rate applies.</summary>
    public sealed record RateCard(string Label, string Value, string Note, bool Unset = false);
}
