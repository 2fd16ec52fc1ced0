/*
 * Shows a mail message's attached files as tiles and opens the chosen one in a popout file viewer.
 * Picture tiles take their sources from an optional MailFilePreviews. OnParametersSet keeps one
 * subscription to that object's Changed event, moves it when a different instance arrives and
 * drops it in Dispose. Each render records in _drawn which pictures already had a source, and a
 * Changed notice rerenders only when some picture lacking one now has a preview. Opening a tile
 * builds viewer entries for every file, and each entry reads its bytes through the API only when
 * it is asked to.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The files attached to a mail message, shown as tiles that open in the file viewer.
/// </summary>
public class MailFiles : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public IReadOnlyList<MailFileDto>? Files { get; set; }
    [Parameter] public MailFilePreviews? Previews { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    [Inject] private FileViewer Viewer { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The previews instance currently subscribed to. It is compared by reference, so a new
    /// instance moves the handler.
    /// </summary>
    private MailFilePreviews? _heard;
    /// <summary>
    /// Ids of the pictures whose tile had a preview source at the last render. Tiles replaces this
    /// set on every render.
    /// </summary>
    private HashSet<int> _drawn = new();

    public static readonly FileViewer.Words ViewerWords = new()
    {
        FileOf = MailWords.FileOf, FileOfSpoken = MailWords.FileOfSpoken,
        Previous = "Previous file", Next = "Next file", SaveCopy = "Save a copy",
        Reading = "Reading the file…", DidNotOpen = "The file did not open",
        NotYours = "That file is not one you can open.",
        NotShown = "This file could not be shown here. Save a copy to read it.",
        NotDrawn = "Raldalio cannot show this kind of file. Save a copy to open it on your computer.",
        SavedTo = MailWords.SavedTo, Saved = "Saved.", NotSaved = MailWords.NotSaved
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered when Files is null or empty.
        if (Files is not { Count: > 0 } files) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ml-msg-files");
        builder.OpenComponent<DsFileTiles>(2);
        builder.AddComponentParameter(3, "Label", Label(files));
        builder.AddComponentParameter(4, "Tiles", (IReadOnlyList<DsFileTiles.Tile>)Tiles(files));
        builder.AddComponentParameter(5, "OnOpen", EventCallback.Factory.Create<string>(this, Open));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // The same instance as before is already subscribed, so attaching again would run the
        // handler twice per notice.
        if (ReferenceEquals(_heard, Previews)) return;
        if (_heard != null) _heard.Changed -= OnPreview;
        _heard = Previews;
        if (_heard != null) _heard.Changed += OnPreview;
    }

    public void Dispose()
    {
        if (_heard != null) _heard.Changed -= OnPreview;
    }

    /// <summary>
    /// Changed may be raised outside the renderer's context, so the check and StateHasChanged run
    /// through InvokeAsync.
    /// </summary>
    private void OnPreview() => InvokeAsync(() =>
    {
        // Suppose picture 7 was drawn without a source and its preview now exists: this rerenders
        // to fill it in. Pictures already drawn, or still without a preview, cause no render.
        if (Files is { } files && Previews != null
            && files.Any(f => MailFileRules.IsPicture(f.ContentType)
                && !_drawn.Contains(f.Id) && Previews.Of(f.Id) != null)) StateHasChanged();
    });

    private static string Size(MailFileDto file) => JournalPhotoSend.SizeOf(file.Bytes);

    private static string Key(int fileId) => fileId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    private static string Label(IReadOnlyList<MailFileDto> files)
    {
        var pictures = files.Count(f => MailFileRules.IsPicture(f.ContentType));
        var pdfs = files.Count(f => MailFileRules.IsPdf(f.ContentType));
        var other = files.Count(f => MailFileRules.IsOther(f.ContentType));
        return MailWords.FilesLabel(pictures, pdfs, other);
    }

    private List<DsFileTiles.Tile> Tiles(IReadOnlyList<MailFileDto> files)
    {
        // Built fresh and swapped into _drawn at the end, so it reflects only this render's files.
        var drawn = new HashSet<int>();
        var tiles = new List<DsFileTiles.Tile>(files.Count);
        foreach (var file in files)
        {
            var key = Key(file.Id);
            if (MailFileRules.IsPicture(file.ContentType))
            {
                var src = Previews?.Of(file.Id);
                // A picture with no preview still gets a tile, with a null Src and the Waiting
                // text.
                if (src != null) drawn.Add(file.Id);
                tiles.Add(new DsFileTiles.Tile(key, file.FileName, MailWords.OpenPicture(file.FileName))
                {
                    Picture = true, Src = src, Width = file.Width, Height = file.Height, Waiting = "Picture"
                });
            }
            else if (MailFileRules.IsPdf(file.ContentType))
                tiles.Add(new DsFileTiles.Tile(key, file.FileName, MailWords.OpenPdf(file.FileName, Size(file)))
                    { Mark = "PDF", Size = Size(file) });
            else
                tiles.Add(new DsFileTiles.Tile(key, file.FileName, MailWords.OpenFile(file.FileName, Size(file)))
                    { Mark = MailWords.FileMark(file.FileName), Size = Size(file) });
        }

        _drawn = drawn;
        return tiles;
    }

    private void Open(string key)
    {
        if (Files is not { Count: > 0 } files) return;
        // Finds the clicked tile's index. Keys are invariant-culture id strings, so Key here
        // matches the key the tile was built with.
        var begin = 0;
        while (begin < files.Count && Key(files[begin].Id) != key) begin++;
        // The key matches none of the current files, so nothing opens.
        if (begin == files.Count) return;
        var popout = Popout;
        var viewer = Viewer;
        // The first file's id is passed as the record for the window.
        var record = files[0].Id;
        var open = new List<FileViewer.File>();
        // Every file is passed, not only the clicked one, and the viewer starts at index begin.
        // The last argument is false only for files MailFileRules counts as other.
        open.AddRange(files.Select(f => new FileViewer.File(Key(f.Id), f.FileName,
            () => ReadAsync(f.Id),
            !MailFileRules.IsOther(f.ContentType))));
        FileWindowRecord.Open(popout, viewer, record, open, begin, ViewerWords,
            "/" + Nav.ToBaseRelativePath(Nav.Uri).Split('?', '#')[0]);
    }

    private async Task<FileViewer.Content?> ReadAsync(int fileId)
    {
        var content = await Api.OpenMailFileAsync(fileId);
        // A null reply from the API becomes null content for the viewer.
        return content == null ? null : new FileViewer.Content(content.Bytes, content.ContentType, content.FileName);
    }
}
