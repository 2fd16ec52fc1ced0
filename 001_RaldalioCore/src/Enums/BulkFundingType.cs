namespace Raldalio.Core.Enums;

/// <summary>The legacy purchase bits; they share values with ServicePurchase.</summary>
[Flags]
public enum BulkFundingType
{
    None = 0,
    DirectFundHolding = 2,
    DirectSupport = 4,
    FacilitatedBuying = 8,
}
