namespace Raldalio.Core.Dashboards;

/// <summary>How a card's own filter picks whose figures it counts.</summary>
public enum DashboardScopeMode
{
    /// <summary>The teams chosen on the card.</summary>
    Teams,
    /// <summary>The viewer only.</summary>
    Person,
    /// <summary>The teams chosen, and anyone added or moved anywhere.</summary>
    Anywhere,
}
