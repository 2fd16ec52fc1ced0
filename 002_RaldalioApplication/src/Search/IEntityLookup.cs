namespace Raldalio.Application.Search;

/// <summary>
/// Supplies the controlled-vocabulary labels the search filters match against; the lists are cached
/// until RefreshAsync reloads them.
/// </summary>
public interface IEntityLookup
{
    /// <summary>Role-derived filter labels, one per role alias.</summary>
    Task<IReadOnlyList<EntityItem>> GetRolesAsync();

    /// <summary>Team-colour filter labels.</summary>
    Task<IReadOnlyList<EntityItem>> GetTeamsAsync();

    /// <summary>District labels ("NSW / Sydney Area"); Region is the district's parent.</summary>
    Task<IReadOnlyList<EntityItem>> GetRegionsAsync();
    Task<IReadOnlyList<EntityItem>> GetDistrictsAsync();
    Task<IReadOnlyList<EntityItem>> GetEthnicitiesAsync();
    Task<IReadOnlyList<EntityItem>> GetDisabilitiesAsync();
    Task<IReadOnlyList<EntityItem>> GetLanguagesAsync();

    /// <summary>
    /// Call this after the underlying labels change, or the lookups keep handing back the older
    /// lists.
    /// </summary>
    Task RefreshAsync();
}
