namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>Which people count as a viewer's own.</summary>
public enum OwnPeopleScope
{
    Below,
    Led,
    Rank,
    BelowOwn = Below,
    Subtree = 3
}
