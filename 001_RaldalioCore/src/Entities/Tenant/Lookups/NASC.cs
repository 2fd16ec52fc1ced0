/*
 * Declares a class that defines no members and carries no data.
 */
namespace Raldalio.Core.Entities.Tenant.Lookups;

public class NASC
{
}
