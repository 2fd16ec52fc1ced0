using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Raldalio.Client;

using EvtaRel.UI.Services;

using System;
using System.Threading.Tasks;

namespace EvtaRel.UI.Components;

/// <summary>
/// Shows attached files one at a time, with previous/next and a save-copy action. In the surface it
/// follows FileViewer; in its own window it shows only the request passed in Windowed.
/// </summary>
public class FileViewHost : ComponentBase, IDisposable
{
    [Inject]
    private FileViewer Viewer { get; set; }

    /// <summary>
    /// Saves a copy of the document being read.
    /// </summary>
    [Inject]
    private IDownloadSaver Downloads { get; set; }

    /// <summary>
    /// The request to show when this host sits in its own window. Null in the
    /// surface, where the request comes from <see cref="FileViewer"/>.
    /// </summary>
    [Parameter]
    public FileViewer.Request Windowed { get; set; }

    /// <summary>
    /// Told the name of each file as a window starts reading it.
    /// </summary>
    [Parameter]
    public System.Action<string> OnShowing { get; set; }

    /// <summary>
    /// The request being read, held here so a change on the service can be
    /// told apart from the request already shown.
    /// </summary>
    private FileViewer.Request _request;
    /// <summary>
    /// Index of the file being shown within the request's Files.
    /// </summary>
    private int _at;
    private FileViewer.Content _content;
    private string _failure;
    private string _said;
    private bool _saidBad;
    private bool _saving;
    /// <summary>
    /// Read generation. Each read, and disposal, moves it on, and an answer from an older read is
    /// dropped.
    /// </summary>
    private int _reads;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsFileView>(0);
        builder.AddComponentParameter(1, "Open", _request is not null);
        builder.AddComponentParameter(2, "Windowed", Windowed is not null);
        builder.AddComponentParameter(3, "Name", Name);
        builder.AddComponentParameter(4, "Sub", Sub);
        builder.AddComponentParameter(5, "Spoken", Spoken);
        builder.AddComponentParameter(6, "Bytes", _content?.Bytes);
        builder.AddComponentParameter(7, "ContentType", _content?.ContentType);
        builder.AddComponentParameter(8, "Drawn", Current?.Drawn ?? false);
        builder.AddComponentParameter(9, "Failure", _failure);
        builder.AddComponentParameter(10, "FailureTitle", _request?.Words.DidNotOpen);
        builder.AddComponentParameter(11, "LoadingLabel", _request?.Words.Reading);
        builder.AddComponentParameter(12, "NotShownWords", _request?.Words.NotShown);
        builder.AddComponentParameter(13, "NotDrawnWords", _request?.Words.NotDrawn);
        // Previous and next labels are given only when the request holds more than one file.
        builder.AddComponentParameter(14, "PreviousLabel", Several ? _request.Words.Previous : null);
        builder.AddComponentParameter(15, "NextLabel", Several ? _request.Words.Next : null);
        builder.AddComponentParameter(16, "CanPrevious", _at > 0);
        builder.AddComponentParameter(17, "CanNext", _request is not null && _at < _request.Files.Count - 1);
        builder.AddComponentParameter(18, "OnPrevious", EventCallback.Factory.Create(this, () => StepAsync(-1)));
        builder.AddComponentParameter(19, "OnNext", EventCallback.Factory.Create(this, () => StepAsync(1)));
        builder.AddComponentParameter(20, "SaveLabel", _request?.Words.SaveCopy);
        builder.AddComponentParameter(21, "CanSave", _content is not null && !_saving);
        builder.AddComponentParameter(22, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        builder.AddComponentParameter(23, "Said", _said);
        builder.AddComponentParameter(24, "SaidBad", _saidBad);
        builder.AddComponentParameter(25, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();
    }

    private FileViewer.File Current =>
        _request is not null && _at < _request.Files.Count ? _request.Files[_at] : null;

    private bool Several => _request?.Files?.Count > 1;

    private string Name => Current?.Name ?? string.Empty;

    /// <summary>
    /// Numbering starts at one for display: index 0 of 3 files is passed as 1 and 3.
    /// </summary>
    private string Sub => Several ? _request.Words.FileOf(_at + 1, _request.Files.Count) : null;

    private string Spoken => _request is not null && Current is { } f
        ? Several ? _request.Words.FileOfSpoken(_at + 1, _request.Files.Count, f.Name) : f.Name
        : null;

    /// <summary>
    /// In the surface the host follows the viewer, so a second open replaces
    /// the first. A window reads only the request it was handed.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Windowed is null)
            Viewer.Changed += OnChanged;
    }

    /// <summary>
    /// A window reads the request it is handed, once for each new request.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var handed = Windowed;

        // Compared by reference, so handing the same request object again does not read it a
        // second time.
        if (handed is not null && !ReferenceEquals(handed, _request))
        {
            _request = handed;
            _at = handed.At;
            await ReadAsync();
        }
    }

    /// <summary>
    /// Bumping the read counter makes a read still under way drop its answer.
    /// In the surface, the viewer is closed with the host.
    /// </summary>
    public void Dispose()
    {
        // Moved on first, so a read finishing after disposal finds a newer count and touches
        // nothing.
        _reads++;

        if (Windowed is not null)
            return;

        Viewer.Changed -= OnChanged;
        Viewer.Close();
    }

    /// <summary>
    /// Follows the viewer: a request other than the one being shown replaces
    /// it and is read from the file it asks for.
    /// </summary>
    private void OnChanged() => InvokeAsync(async () =>
    {
        // The viewer can raise Changed without swapping requests; the same request is not read
        // again.
        if (ReferenceEquals(Viewer.Showing, _request))
            return;

        _request = Viewer.Showing;
        // A closed viewer leaves the request null, which resets the index to 0 and clears what was
        // shown.
        _at = _request?.At ?? 0;
        await ReadAsync();
    });

    /// <summary>
    /// The latest read wins: a read that answers after another has started
    /// drops its answer.
    /// </summary>
    private async Task ReadAsync()
    {
        var read = ++_reads;

        // Earlier content, failure and save message are cleared and drawn before the await, so a
        // stale file never shows under a new name.
        _content = null;
        _failure = null;
        _said = null;
        _saidBad = false;
        StateHasChanged();

        if (_request is not { } request || Current is not { } f)
            return;

        if (Windowed is not null)
            OnShowing?.Invoke(f.Name);

        try
        {
            var content = await f.Read();

            // A newer read or disposal took over during the await, so this answer is dropped.
            if (read != _reads)
                return;

            // A null content is read as no access and shown with the NotYours wording.
            if (content is null)
                _failure = request.Words.NotYours;
            else
                _content = content;
        }
        catch (Exception ex)
        {
            if (read != _reads)
                return;

            _failure = ex.ToClause();
        }

        StateHasChanged();
    }

    private Task StepAsync(int by)
    {
        if (_request is null)
            return Task.CompletedTask;

        // Clamped to the request's bounds; at the first or last file the step does nothing. E.g.
        // at 0 of 3 with by -1 it stays 0.
        var at = Math.Clamp(_at + by, 0, _request.Files.Count - 1);

        if (at == _at)
            return Task.CompletedTask;

        _at = at;
        return ReadAsync();
    }

    /// <summary>
    /// Saves a copy under the file name the content carries, or else the shown
    /// name, and reports where it went.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_saving || _request is not { } request || _content is not { } content)
            return;

        _saving = true;
        _said = null;
        _saidBad = false;
        // The read count is noted so a save that finishes after stepping to another file does not
        // report against it.
        var read = _reads;

        try
        {
            var file = string.IsNullOrWhiteSpace(content.FileName) ? Name : content.FileName;
            var where = await Downloads.SaveAsync([(file, content.Bytes)]);

            if (read == _reads)
                _said = string.IsNullOrWhiteSpace(where) ? request.Words.Saved : request.Words.SavedTo(where);
        }
        catch (SaveCancelledException)
        {
            // Stepped away from the save dialog; nothing to report.
        }
        catch (Exception ex)
        {
            if (read == _reads)
            {
                var said = request.Words.NotSaved(ex.ToClause());
                _said = said;
                _saidBad = true;
            }
        }
        finally
        {
            // Cleared in every case, cancellation included, so saving is possible again.
            _saving = false;
        }
    }

    /// <summary>
    /// In the surface, closes the viewer. Unused in a window: closing one is
    /// the window's job.
    /// </summary>
    private void Close()
    {
        if (Windowed is null)
            Viewer.Close();
    }
}
