namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Per-component detail within a <see cref="ScreenLagRow"/>.
/// </summary>
/// <param name="Component">The part's component name.</param>
/// <param name="Renders">Renders of this part in the window.</param>
/// <param name="RendersPerMinute">The part's own render rate.</param>
/// <param name="SlowRenders">Slow renders of this part.</param>
/// <param name="SlowestMs">Longest single render of this part.</param>
public sealed record ScreenLagPartRow(
    string Component,
    int Renders,
    double RendersPerMinute,
    int SlowRenders,
    int SlowestMs);
