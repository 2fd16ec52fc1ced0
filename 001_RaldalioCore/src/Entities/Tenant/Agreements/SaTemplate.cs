/*
 * Declares an empty class that holds no fields and no methods.
 */
namespace Raldalio.Core.Entities.Tenant.Agreements;

public class SaTemplate
{
}
