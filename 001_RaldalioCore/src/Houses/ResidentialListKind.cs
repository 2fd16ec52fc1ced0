namespace Raldalio.Core.Houses;

/// <summary>
/// A list an organisation can administer — the asset categories, the belongings
/// categories, the maintenance categories, the staff work types and the utility
/// types. No delete (retire), and the forbidden-character
/// list is enforced at every save path.
/// </summary>
public enum ResidentialListKind : byte
{
    /// <summary>The asset categories, with the has-it-arrived behaviour.</summary>
    AssetCategory = 1,
    /// <summary>The belongings categories.</summary>
    BelongingCategory = 2,
    /// <summary>The maintenance (and damage) categories — one list both categories of the same name share, with the recurring/once-only behaviour.</summary>
    MaintenanceCategory = 3,
    /// <summary>The organisation-wide staff work types — what the occupied activity's staffing preference (value 11) and its own team types tick.</summary>
    TradeType = 4,
    /// <summary>The site's utility types — electricity, gas, water, internet.</summary>
    UtilityType = 5,
}
