namespace EvtaRel.UI.Components;

/// <summary>
/// Receives the grid's live width from the browser.
/// </summary>
public sealed class GridWidthRelay
{
    private readonly Func<int, Task> onWidth;
    public GridWidthRelay(Func<int, Task> onWidth) => this.onWidth = onWidth;
    /// <summary>
    /// The browser calls this by name, so renaming the method breaks the script side.
    /// </summary>
    [Microsoft.JSInterop.JSInvokable]
    public Task OnGridWidth(int width) => onWidth(width);
}
