/*
 * Marks one user as an administrator, recording when and by whom.
 */
namespace Raldalio.Core.Entities.Tenant.Authorization;

public class UserAdministrator
{
    public int UserId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
