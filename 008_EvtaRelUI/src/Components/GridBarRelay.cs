namespace EvtaRel.UI.Components;

/// <summary>
/// Hands a title-bar measurement from the browser back to the grid that owns it.
/// </summary>
public sealed class GridBarRelay
{
    /// <summary>
    /// The reading arrives whole from the browser, so its tab widths array may be empty.
    /// </summary>
    private readonly Func<GridBarReading, Task> onReading;
    public GridBarRelay(Func<GridBarReading, Task> onReading) => this.onReading = onReading;
    [Microsoft.JSInterop.JSInvokable]
    public Task Fit(GridBarReading reading) => onReading(reading);
}
