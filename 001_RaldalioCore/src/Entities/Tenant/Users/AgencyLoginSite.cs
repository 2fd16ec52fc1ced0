namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>The sites a non-bypass login is scoped to; absent rows confine it to nothing rather than everything.</summary>
public class AgencyLoginSite
{
    /// <summary>
    /// Having no rows confines a login to no sites, not to all sites.
    /// </summary>
    public int AgencyId { get; set; }
    public int SiteId { get; set; }
}
