using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Raldalio.Core.Dashboards;

/// <summary>
/// A dashboard's layout — an *ordered* list of <see cref="DashboardCell"/>s plus display options.
/// </summary>
public sealed record DashboardLayout
{
    /// <summary>The cells, in render order.</summary>
    public List<DashboardCell> Cells { get; init; } = new();

    /// <summary>
    /// Fit everything in one viewport: no scrolling, cells resized to fill. Default true; off → scrolls.
    /// </summary>
    public bool Fit { get; init; } = true;

    /// <summary>Show the dashboard title + per-cell root chips. Default true; off for an embedded/linked dashboard.</summary>
    public bool ShowHeader { get; init; } = true;

    /// <summary>The dashboard's title.</summary>
    public string? Title { get; init; }

    /// <summary>The Line this dashboard belongs to.</summary>
    public string? Line { get; init; }

    /// <summary>The main Project (its short name).</summary>
    public string? Main { get; init; }

    /// <summary>The opposite canvas to switch to; <c>null</c> → no switcher.</summary>
    public string? Second { get; init; }
}
