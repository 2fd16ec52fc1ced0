/*
 * Declares a member-less class, so its instances hold no state.
 */
namespace Raldalio.Core.Entities.Tenant.Authorization;

public class TeamVisibilityGrant
{
}
