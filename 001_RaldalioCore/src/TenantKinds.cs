using System.Linq.Expressions;
using Raldalio.Core.Entities.Master;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

// The two things Raldalio can be: a PLATFORM, which is the supplier and employs its staff, and
// the CUSTOMERS it supplies. They are the same row - a supplier is a platform tenant exactly as
// a customer is a service tenant - so the distinction lives here, in one place, rather than
// TenantTypeId = 4 decided differently wherever it is needed.
//
// A translatable form rather than a translatable method, so a LINQ query can use it.
public static class TenantKinds
{
    /// <summary>
    /// The one place the number 4 means platform; HasCustomers must stay the exact negation of it.
    /// </summary>
    public static bool IsPlatform(int tenantTypeId) => tenantTypeId == 4;
    public static bool IsPlatform(Tenant tenant) => IsPlatform(tenant.TenantTypeId);

    // The tenants a platform supplies: every one that is not the platform itself.
    public static readonly Expression<Func<Tenant, bool>> HasCustomers =
        t => t.TenantTypeId != 4;

    /// <summary>
    /// Takes the expression rather than calling IsPlatform, so the query provider can translate the
    /// filter.
    /// </summary>
    public static IQueryable<Tenant> Customers(this IQueryable<Tenant> tenants) => tenants.Where(HasCustomers);

    /// <summary>
    /// Inactive customers are left out; Customers returns every status.
    /// </summary>
    public static IQueryable<Tenant> ActiveCustomers(this IQueryable<Tenant> tenants) =>
        tenants.Where(HasCustomers).Where(t => t.Status == TenantStatus.Active);
}
