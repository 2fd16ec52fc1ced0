namespace Raldalio.Core.Houses;

/// <summary>One fund entry, just what FundRules needs to read a balance.</summary>
public readonly record struct FundLine(int Id, DateTime EntryDate, DateTime EntryAt,
    HouseFundEntryType Type, decimal Amount, bool Reversed, bool IsReversal);
