using Raldalio.Core;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// Export one grid's rows to Excel (a real .xlsx, styled), with every property. The workbook is
/// built on demand and saved as a download.
public class DsExcelButton : ComponentBase, IDisposable
{
    /// Builds the workbook - the .xlsx bytes. Called on click: the grid's full result set is built
    /// live at that moment, so export what the data has become rather than a snapshot taken earlier.
    [Parameter, EditorRequired] public Func<Task<byte[]>> Build { get; set; } = null!;

    [Parameter] public string? Title { get; set; }
    [CascadingParameter(Name = "GridExportScope")] public string? ExportScope { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// Makes this control part of the grid's Export menu: the grid supplies a position and calls
    /// its Save, the button is never clicked. On its own (no menu) it is the button it always was.
    [CascadingParameter] public ExportHub? Hub { get; set; }

    [CascadingParameter(Name = "ExportSubjectId")] public int? ExportSubjectId { get; set; }

    /// A download that carries its own export audit names <i>its</i> format and rows on the server
    /// and records once; set it here to suppress this button's own record.
    [Parameter] public bool Audited { get; set; }

    /// The menu's name for this row ("Excel"). Optional: the file name stands in.
    [Parameter] public string? Label { get; set; }

    /// An honest word about the limit, shown under the row - "Up to 10,000 rows", say.
    [Parameter] public string? Note { get; set; }

    [Inject] private ExportLog ExportLog { get; set; } = null!;
    [Inject] private IDownloadSaver Downloads { get; set; } = null!;

    [Parameter, EditorRequired]
    public string FileName { get; set; } = string.Empty;

    /// Status text announced to screen readers once the export ends.
    private string _note = string.Empty;

    private bool _inHub;
    private bool _hubWatched;
    private ElementReference _mark;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The hidden mark renders in both modes so the hub can read this control's position from
        // it even when no button is drawn.
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "dsx-mark");
        __builder.AddAttribute(2, "aria-hidden", "true");
        __builder.AddElementReferenceCapture(3, (ElementReference __value) => {_mark = __value;});
        __builder.CloseElement();
        // Inside a menu that exists, the control draws no button; a hub without a menu still gets
        // the standalone button.
        if (Hub is null or { HasMenu: false })
        {__builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "class", "dsg-btn");
        __builder.AddAttribute(6, "type", "button");
        __builder.AddAttribute(7, "title", Title ?? "Export these rows to Excel, with every property");
        __builder.AddAttribute(8, "data-on", _done ? "1" : null);
        __builder.AddAttribute(9, "disabled", _working || Disabled);
        __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ExportAsync));
        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "style", "display:grid;place-items:center");
if (_done)
{__builder.AddMarkupContent(13, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M3 8.4 6.2 11.4 13 4.6\"></path></svg>");
}
else
{__builder.AddMarkupContent(14, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M3.4 2.4h6.4l2.8 2.8v8.4H3.4z\"></path><path d=\"M9.6 2.4v3h3\"></path><path d=\"M5.8 8.2l2.8 3.4\"></path><path d=\"M8.6 8.2l-2.8 3.4\"></path></svg>");
}
        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\r\n    ");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "dsg-bl");
        __builder.AddContent(18, _done ? "Exported" : "Excel");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n");
        __builder.OpenElement(20, "span");
        __builder.AddAttribute(21, "class", "ds-sr");
        __builder.AddAttribute(22, "role", "status");
        __builder.AddAttribute(23, "aria-live", "polite");
        __builder.AddContent(24, _note);
        // The status span renders only in standalone mode; inside a menu the hub reports the
        // string SaveAsync returns.
        __builder.CloseElement();}
    }

    protected override void OnParametersSet()
    {
        if (Hub is null)
        {
            return;
        }

        // Subscribe once per instance; OnParametersSet runs on every parent render and a second
        // subscription would double the re-renders.
        if (!_hubWatched)
        {
            _hubWatched = true;
            Hub.MenusChanged += OnMenusChanged;
        }

        // Registration follows Disabled: a disabled control leaves the menu and re-registers when
        // enabled, with _inHub preventing duplicate entries.
        if (!Disabled && !_inHub)
        {
            _inHub = true;
            Hub.Register(new ExportHub.Source(
                this,
                () => Label ?? FileName,
                () => Note,
                SaveAsync,
                () => _mark));
        }
        else if (Disabled && _inHub)
        {
            _inHub = false;
            Hub.Unregister(this);
        }
    }

    /// <summary>
    /// MenusChanged may fire off the renderer's context, so the re-render is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void OnMenusChanged() => InvokeAsync(StateHasChanged);

    private async Task<string> SaveAsync()
    {
        // Build runs at save time, so the file holds the rows as they are now; if it throws,
        // nothing is saved or recorded.
        var bytes = await Build();

        var scopedName = string.IsNullOrWhiteSpace(ExportScope) ? FileName : $"{ExportScope} - {FileName}";
        await Downloads.SaveAsync(new SaveRequest<(string FileName, byte[] Bytes)>(
            (GridXlsx.FileName(scopedName), bytes)));

        // One export, one record, listed under the page's name. A caller whose download is
        // already logged elsewhere sets Audited and gets nothing.
        if (!Audited)
        {
            // Recorded only after the download call returns, so a cancelled or failed save leaves
            // no audit entry.
            ExportLog.Record(Label ?? FileName, "Excel", null, ExportSubjectId);
        }

        return "Exported to Excel";
    }

    public void Dispose()
    {
        if (Hub is null)
        {
            return;
        }

        Hub.MenusChanged -= OnMenusChanged;
        // Unregister only if registered, mirroring the Disabled bookkeeping in OnParametersSet.
        if (_inHub)
        {
            Hub.Unregister(this);
        }
    }

    private bool _working;
    private bool _done;

    private async Task ExportAsync()
    {
        // Guards against a second click while a save is in flight, alongside the disabled
        // attribute.
        if (_working)
        {
            return;
        }

        _working = true;
        _note = string.Empty;
        try
        {
            // SaveAsync's return becomes the announced status text for screen readers.
            _note = await SaveAsync();
            _done = true;
        }
        catch (SaveCancelledException)
        {
            // The visitor cancelled the save: no file, and nothing to report.
            return;
        }
        catch (Exception)
        {
            _note = "The rows could not be exported. Nothing was saved.";
            return;
        }
        finally
        {
            _working = false;
        }

        // Shows the tick and "Exported" now, before the pause; the callback's own render after the
        // delay restores the normal label.
        StateHasChanged();
        // The success state lasts 1.6 seconds, then _done and _note reset.
        await Task.Delay(1600);
        _done = false;
        _note = string.Empty;
    }
}
