namespace EvtaRel.UI.Profile;

/// <summary>One planned row. <c>Id</c> is the raw Raldalio entitlement Id.
/// <c>AmountSort</c> orders the amount column by value; <c>AddedSort</c> orders
/// the Added column by value, both independent of the display text.</summary>
public sealed record PlannedRow(int Id, string Name, string NameSub, string Category, string Amount, string AmountSub, decimal AmountSort,
    string Domain, string State, string ToneKey, string Added, int AddedSort);
