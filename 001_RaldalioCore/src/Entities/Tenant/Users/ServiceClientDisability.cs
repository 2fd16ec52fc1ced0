/*
 * Join row linking a service client to one of their further disabilities, keyed by the two ids.
 */
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Entities.Tenant.Lookups;

namespace Raldalio.Core.Entities.Tenant.Users;

public class ServiceClientDisability
{
    public int ServiceClientId { get; set; }
    public virtual ServiceClient ServiceClient { get; set; } = null!;

    public int DisabilityId { get; set; }
    public virtual Disability Disability { get; set; } = null!;
}
