namespace Raldalio.Core.Dashboards;

/// <summary>One card a personal dashboard can carry.</summary>
/// <remarks>
/// <list type="bullet">
/// <item><see cref="PageArea"/> is the role area the card belongs to.</item>
/// <item><see cref="PageFigure"/> is the role figure the card belongs to.</item>
/// <item><see cref="FigureAcross"/> is an optional count for the card.</item>
/// </list>
/// </remarks>
public sealed record DashboardCardDef(string Id, string Title, string? Line, string? Area,
    IReadOnlyList<DashboardSize> Sizes, Func<DashboardViewer, bool> Allowed)
{
    /// <summary>The role area this card belongs to.</summary>
    public RoleArea? PageArea { get; init; }

    /// <summary>The role figure this card belongs to.</summary>
    public RoleFigure? PageFigure { get; init; }

    /// <summary>Where a Home row sends the viewer.</summary>
    public string? Home { get; init; }

    /// <summary>
    /// Optional count for the card; null when not set.
    /// </summary>
    public int? FigureAcross { get; init; }
}
