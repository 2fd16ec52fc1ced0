/*
 * Declares the tenant environment, status and type enums.
 */
namespace Raldalio.Core.Enums
{
    public enum TenantEnvironmentType
    {
        Production = 0,
        Training = 1,
        Demo = 2,
        Staging = 3
    }

    public enum TenantStatus
    {
        Provisioning = 0,
        Active = 1,
        Suspended = 2,
        Archived = 3,
        /// <summary>
        /// Pending is an alias of Provisioning. Both are 0, which is also what an unset
        /// TenantStatus holds.
        /// </summary>
        Pending = Provisioning
    }

    public enum TenantTypeId
    {
        Organization = 1,
        SelfManaged = 2,
        Household = 3,
        ValraNix = 4
    }
}
