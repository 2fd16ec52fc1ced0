/*
 * Three feature flag scopes: Global is zero, then Tenant, then User.
 */
namespace Raldalio.Core.Enums;

public enum FeatureFlagScope
{
    Global = 0,
    Tenant = 1,
    User = 2,
}
