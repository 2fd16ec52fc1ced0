namespace Raldalio.Core.Dashboards;

/// <summary>One canned layout: its name, what it looks like, and the shape of its boxes.</summary>
public sealed record DashboardPreset(
    string Id,
    string Name,
    string Line,
    Func<int, IReadOnlyList<DashboardBox>> Draw)
{
    /// <summary>
    /// Zero or a negative count asks for the default of 11 rows. Any other count is kept between 8
    /// and 40 before the shape is drawn.
    /// </summary>
    public IReadOnlyList<DashboardBox> Boxes(int rows = 0) => Draw(DashboardPresets.RowsFor(rows));
}

/// <summary>One box of a preset, still empty: where it sits until something is put in it.</summary>
public sealed record DashboardBox(int X, int Y, int W, int H);
