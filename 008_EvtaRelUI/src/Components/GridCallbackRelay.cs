namespace EvtaRel.UI.Components;

/// <summary>
/// Lets the browser call back into a component.
/// </summary>
public sealed class GridCallbackRelay
{
    /// <summary>
    /// The browser cannot reach component methods directly; this object carries one callback for
    /// it.
    /// </summary>
    private readonly Func<Task> callback;
    public GridCallbackRelay(Func<Task> callback) => this.callback = callback;
    [Microsoft.JSInterop.JSInvokable]
    public Task Invoke() => callback();
}

/// <summary>
/// Closes a panel when the browser asks for it.
/// </summary>
public sealed class GridPanelRelay
{
    /// <summary>
    /// The panel name passes through unchecked; the close handler decides what it means.
    /// </summary>
    private readonly Func<string, Task> close;
    public GridPanelRelay(Func<string, Task> close) => this.close = close;
    [Microsoft.JSInterop.JSInvokable]
    public Task Close(string panel) => close(panel);
}
