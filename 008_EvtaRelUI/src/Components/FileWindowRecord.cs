using EvtaRel.UI.Services;

namespace EvtaRel.UI.Components;

/// <summary>
/// The file previewer, opened as its own window, so reviewing a scan no
/// longer covers the tab its employee was found on, and a second record's
/// file can be checked beside the first.
/// </summary>
/// <remarks>
/// Serialisable state: the request is plain data — the files, the position
/// and the words.
/// </remarks>
public sealed record FileWindowRecord(FileViewer.Request Request, string? PoppedFrom = null)
    : IRecordWindowSize
{
    /// <summary>The window kind of the file previewer.</summary>
    public const string Kind = "file";

    /// <summary>Wider than it is tall.</summary>
    public double Width => 980;

    /// <inheritdoc />
    public double Height => 820;

    /// <summary>Show the files in a popped window if one can be opened, else in place.</summary>
    /// <remarks>
    /// <paramref name="at"/> is clamped to the files; with no files nothing
    /// opens. <paramref name="poppedFrom"/> is carried in the window's record.
    /// </remarks>
    public static void Open(IRecordPopout popout, FileViewer viewer, int id,
        IReadOnlyList<FileViewer.File> files, int at, FileViewer.Words words, string? poppedFrom = null)
    {
        // With no files there is nothing to show, and the clamp below would have no valid range.
        if (files.Count == 0)
            return;
        // An out-of-range position falls back to the first or last file, e.g. 7 of 3 files becomes
        // 2.
        at = Math.Clamp(at, 0, files.Count - 1);
        // Without pop-out support the viewer opens in place, and poppedFrom is not used.
        if (!popout.CanPopOut)
        {
            viewer.Show(files, at, words);
            return;
        }
        // The window is titled with the current file's name; id and Kind identify it among open
        // windows.
        popout.Open(new RecordHandle(Kind, id, files[at].Name,
            new FileWindowRecord(new FileViewer.Request(files, at, words), poppedFrom)));
    }
}
