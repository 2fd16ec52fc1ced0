namespace EvtaRel.UI.Services;

/// <summary>
/// Opens records, pages and grids in windows of their own. The desktop head implements it;
/// elsewhere <see cref="NoRecordPopout"/> stands in, and the UI hides its pop-out buttons.
/// </summary>
public interface IRecordPopout
{
    /// <summary>Whether a record can be opened in its own window.</summary>
    bool CanPopOut { get; }

    /// <summary>Whether a page can be opened in its own window.</summary>
    bool CanPopOutPages => CanPopOut;

    /// <summary>Whether a page opened "apart" opens as a browser tab rather than a window.</summary>
    bool OpensTabs => false;

    void Open(RecordHandle handle);

    /// <summary>Closes the record's window and shows the record in the shell again.</summary>
    void DockBack(RecordHandle handle);

    void OpenPage(string route, string title);

    void DockPage(string route);

    void OpenGrid(string route, string title, string grid, int ordinal, string? tab = null, int minWidth = 0);

    /// <summary>Brings the shell forward.</summary>
    void ShowMain();
}

/// <summary>The default where the head has no windows to open: nothing pops out.</summary>
public sealed class NoRecordPopout : IRecordPopout
{
    public bool CanPopOut => false;
    public void Open(RecordHandle handle) { }
    public void DockBack(RecordHandle handle) { }
    public void OpenPage(string route, string title) { }
    public void DockPage(string route) { }
    public void OpenGrid(string route, string title, string grid, int ordinal, string? tab = null, int minWidth = 0) { }
    public void ShowMain() { }
}
