/*
 * Join row that pairs one bundle with one permission by id; both navigations are nullable.
 */
namespace Raldalio.Core.Entities.Tenant.Authorization;

public class BundlePermission
{
    public int Id { get; set; }
    public int BundleId { get; set; }
    public int PermissionId { get; set; }

    public virtual Bundle? Bundle { get; set; }
    public virtual Permission? Permission { get; set; }
}
