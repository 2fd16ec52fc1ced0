namespace EvtaRel.UI.Services;

/// <summary>
/// The surface a popout page sees of whatever window it's in — its own window today, a pane of the tabbed container tomorrow.
/// </summary>
public sealed class PopoutWindowContext(
    string title,
    IWindowHost? window,
    Action dock,
    string? grid = null,
    int gridOrdinal = 0,
    string? gridTab = null)
{
    /// <summary>
    /// Docking is handed in as a callback, so the context never needs to know what kind of host it
    /// is in.
    /// </summary>
    private readonly Action _dock = dock;

    public string Title { get; } = title;
    public string? Grid { get; } = grid;
    public int GridOrdinal { get; } = gridOrdinal;
    public string? GridTab { get; } = gridTab;
    /// <summary>
    /// Null when the page has no window host.
    /// </summary>
    public IWindowHost? Window { get; } = window;

    /// <summary>
    /// Dock only runs the callback given at construction; what docking does is up to the creator.
    /// </summary>
    public void Dock() => _dock();
}
