namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>Whether a district is a district or a city council.</summary>
public enum DistrictType
{
    District,
    City,
}
