namespace Raldalio.Core.Houses;

/// <summary>
/// A list an organisation can administer — the asset categories, the belongings
/// categories, the maintenance categories, the staff work types and the utility
/// types (cost ticket 31 point 7). No delete (retire), and the forbidden-character
/// list is enforced at every save path (cost ticket 31 note 13).
/// </summary>
public enum ResidentialListKind : byte
{
    /// <summary>The asset categories, with the has-it-arrived behaviour (cost ticket 31 point 6).</summary>
    AssetCategory = 1,
    /// <summary>The belongings categories (D87.4).</summary>
    BelongingCategory = 2,
    /// <summary>The maintenance (and damage) categories — one list both categories of the same name share, with the recurring/once-only behaviour (D87.7.1).</summary>
    MaintenanceCategory = 3,
    /// <summary>The organisation-wide staff work types — what the occupied activity's staffing preference (value 11) and its own team types tick (D106.2, Part 4, stage 4D); decision D123.3.</summary>
    TradeType = 4,
    /// <summary>The site's utility types — electricity, gas, water, internet (RStage 2).</summary>
    UtilityType = 5,
}
