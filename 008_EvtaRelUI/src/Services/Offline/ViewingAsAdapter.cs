/*
 * Exposes the view-as state to offline code as IViewingAs, passing each ViewAsState Changed
 * notification on to this adapter's own subscribers.
 */
using Raldalio.Client.Offline;
using EvtaRel.UI.Services.ViewAs;

namespace EvtaRel.UI.Services.Offline;

public sealed class ViewingAsAdapter : IViewingAs, IDisposable
{
    private readonly ViewAsState _state;

    public ViewingAsAdapter(ViewAsState state)
    {
        _state = state ?? throw new ArgumentNullException(nameof(state));
        // Subscribed from construction; only Dispose detaches it.
        _state.Changed += OnChanged;
    }

    public bool IsViewingAs => _state.IsActive;

    public event Action? Changed;

    public void Dispose() => _state.Changed -= OnChanged;

    private void OnChanged() => Changed?.Invoke();
}
