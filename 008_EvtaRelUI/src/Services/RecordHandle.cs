namespace EvtaRel.UI.Services;

/// <summary>
/// One record asked for in its own window: its kind and id, the title the window carries, and
/// the record the window shows.
/// </summary>
public sealed record RecordHandle(string Kind, int Id, string Title, object? Record)
{
    /// <summary>One window per record: the kind and id together, as in "note:42".</summary>
    public string Key => $"{Kind}:{Id}";
}
