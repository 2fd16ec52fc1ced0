namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>Whether a region is a regional council or one the organisation made.</summary>
public enum RegionType
{
    RegionalCouncil,
    Custom,
}
