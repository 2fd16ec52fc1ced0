namespace EvtaRel.UI.Services;

/// <summary>
/// Carries what the record windows and the shell tell each other: a record changed, a record
/// asked again, a record or page docked back, a refresh after a grid window closed.
/// </summary>
public sealed class RecordPopoutHub
{
    private RecordHandle? _pending;

    /// <summary>A record of this kind and id was changed in one window.</summary>
    public event Action<string, int>? RecordChanged;

    /// <summary>A record already in its window was asked for again.</summary>
    public event Action<RecordHandle>? Reopened;

    /// <summary>A record window was docked back; the shell shows the record.</summary>
    public event Action<RecordHandle>? DockRequested;

    public event Action<string>? NavigateRequested;

    public event Action? RefreshRequested;

    public void RaiseRecordChanged(string kind, int id) => RecordChanged?.Invoke(kind, id);

    public void RaiseReopened(RecordHandle handle) => Reopened?.Invoke(handle);

    /// <summary>
    /// Kept as pending until a page takes it, so a page that mounts after the request still
    /// shows the record.
    /// </summary>
    public void RequestDock(RecordHandle handle)
    {
        _pending = handle;
        DockRequested?.Invoke(handle);
    }

    /// <summary>The docked record no page has taken yet, taken once.</summary>
    public RecordHandle? TakePending()
    {
        var pending = _pending;
        _pending = null;
        return pending;
    }

    public void ClearPending() => _pending = null;

    public void RequestNavigate(string route) => NavigateRequested?.Invoke(route);

    public void RequestRefresh() => RefreshRequested?.Invoke();
}
