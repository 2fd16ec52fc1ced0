namespace EvtaRel.UI.Components;

/// <summary>
/// Carries the grid's column steps to the page: the order a drag makes and each resize's
/// own width.
/// </summary>
public sealed class GridColumnsRelay
{
    /// <summary>
    /// Only the drop handler is required, because a drag always reports the full new order.
    /// </summary>
    private readonly Func<int[], Task> onDropped;
    private readonly Func<string, int, Task>? onSized;
    private readonly Func<string, string, Task>? onMoved;
    public GridColumnsRelay(
        Func<int[], Task> onDropped,
        Func<string, int, Task>? onSized = null,
        Func<string, string, Task>? onMoved = null)
    {
        this.onDropped = onDropped;
        this.onSized = onSized;
        this.onMoved = onMoved;
    }
    /// <summary>
    /// Moved and Sized are optional; with no handler the call resolves with a completed task
    /// instead of failing.
    /// </summary>
    [Microsoft.JSInterop.JSInvokable]
    public Task Moved(string key, string before) => onMoved?.Invoke(key, before) ?? Task.CompletedTask;
    [Microsoft.JSInterop.JSInvokable]
    public Task Dropped(int[] indices) => onDropped(indices);
    [Microsoft.JSInterop.JSInvokable]
    public Task Sized(string key, int width) => onSized?.Invoke(key, width) ?? Task.CompletedTask;
}
