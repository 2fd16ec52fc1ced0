/*
 * Renders a person's documents as one data grid and keeps it loaded for the current user id and
 * revision. OnInitialized builds the column set once. OnParametersSetAsync registers with an
 * optional freshness tracker and calls LoadAsync only when the (UserId, Revision) pair changes.
 * LoadAsync fetches through a KeptLoad runner, turns the files into rows and reports them to the
 * cascading profile context, and a freshness refresh reruns the same load and re-renders. Open and
 * Delete hand a scope string to the context's Edit, while downloads fetch the bytes and pass them
 * to the injected saver, with failures shown in the grid's failure bands.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Client;
using Raldalio.Client.Profile;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>The documents panel of a person's profile: one grid, one
/// row per person document, newest first. Rows can be filtered by
/// kind, uploader and upload day, grouped by kind and uploader, and
/// tiled by kind. Each row offers Open, Download and (when allowed)
/// Delete.</summary>
public class ProfileDocumentsTab : ComponentBase, IDisposable
{
    [Inject] private IDownloadSaver Saver { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Created lazily on first use and then kept in _kept, so every later load goes through the
    /// same runner instance.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Parameter, EditorRequired] public int UserId { get; set; }
    [Parameter] public bool IsStaff { get; set; }
    [Parameter] public bool CanAdd { get; set; }
    [Parameter] public bool CanRemove { get; set; }
    /// <summary>
    /// Part of the load key with UserId, so raising Revision for the same person forces a fresh
    /// load.
    /// </summary>
    [Parameter] public int Revision { get; set; }
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private IReadOnlyList<PersonDocumentRow> _rows = [];
    /// <summary>
    /// Starts in the loading state, so the first render shows the loading band before any fetch has
    /// finished.
    /// </summary>
    private GridLoading? _loading = new("Loading the documents", null);
    /// <summary>
    /// Load error text for FailureContent; null means the last load did not fail.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Download error text for ActionFailureContent, kept apart from load errors so a failed
    /// download leaves the rows in place.
    /// </summary>
    private string? _actionFailure;
    private IReadOnlyList<GridColumn<PersonDocumentRow>> _columns = [];
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site for Blazor's diffing, so a new parameter needs
        // its own unused number.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "prof-hist");
        builder.OpenComponent<DsDataGrid<PersonDocumentRow>>(2);
        builder.AddComponentParameter(3, "StateKey", "profile.documents");
        builder.AddComponentParameter(4, "Columns", _columns);
        builder.AddComponentParameter(5, "Rows", _rows);
        // Rows are keyed by document Id rather than by position.
        builder.AddComponentParameter(6, "RowKey",
            (Func<PersonDocumentRow, object>)(r => r.Id));
        builder.AddComponentParameter(7, "OnRowClick", EventCallback.Factory
            .Create<PersonDocumentRow>(this, Open));
        builder.AddComponentParameter(8, "RowMenu",
            (Func<PersonDocumentRow, IReadOnlyList<GridMenuItem>>)RowMenuOf);
        builder.AddComponentParameter(9, "Tiles", _tiles);
        builder.AddComponentParameter(10, "SearchPlaceholder", "Search file names");
        builder.AddComponentParameter(11, "InitialSort", _initialSort);
        builder.AddComponentParameter(12, "InitialThen", _initialThen);
        builder.AddComponentParameter(13, "Loading", _loading);
        builder.AddComponentParameter(14, "Failure", FailureContent);
        builder.AddComponentParameter(15, "ActionFailure", ActionFailureContent);
        builder.AddComponentParameter(16, "CountNoun",
            new GridCountNoun("document", "documents"));
        // Note and EmptyNote are recomputed on every render from IsStaff and CanAdd, so changes to
        // those show without a reload.
        builder.AddComponentParameter(17, "Note", PersonDocuments.Note(IsStaff));
        builder.AddComponentParameter(18, "EmptyTitle", "No documents on this record");
        builder.AddComponentParameter(19, "EmptyNote", PersonDocuments.EmptyNote(CanAdd));
        builder.CloseComponent();
        builder.CloseElement();
    }

    // The upload day as a year-month-day number in NZ time, so the
    // range filter works in whole NZ days.
    private static int DayNumber(DateTime uploadedUtc)
    {
        var nz = NzClock.ToNz(uploadedUtc);
        // Packs the day as year, month, day digits: month 3, day 7 of year Y gives Y*10000+307, so
        // numeric order matches calendar order and a day range becomes a plain integer range.
        return nz.Year * 10000 + nz.Month * 100 + nz.Day;
    }

    /// <summary>
    /// Built once in OnInitialized; the download button's callback captures this component.
    /// </summary>
    private IReadOnlyList<GridColumn<PersonDocumentRow>> Columns() =>
    [
        new() { Key = "name", Label = "Document",
            Width = "minmax(260px,1.6fr)", Noun = "file name",
            Value = r => r.Name, Sub = PersonDocuments.SubLine },
        new() { Key = "kind", FilterSection = "What", Label = "Kind",
            Width = "110px", Tone = "muted",
            Filter = true, Groupable = true, Noun = "kind",
            Value = r => r.Kind },
        // Displays the formatted upload stamp, sorts by the actual
        // time and filters by NZ day number.
        new() { Key = "date", FilterSection = "When",
            Label = "Uploaded",
            Width = "190px", Mono = true, Tone = "muted",
            Noun = "when it was uploaded",
            Value = r => r.Uploaded, SortValue = r => r.UploadedAt,
            SortLabels = ("oldest first", "newest first"),
            FilterKind = GridFilterKind.Range,
            RangeValue = r => DayNumber(r.UploadedAt) },
        new() { Key = "by", FilterSection = "Who", Label = "By",
            Width = "minmax(170px,1fr)", Tone = "muted",
            Filter = true, Groupable = true, Noun = "who uploaded it",
            Value = r => r.By },
        // A small download button per row; its click does not reach
        // the row's own click (which opens the document).
        new() { Key = "act", Label = "", Width = "50px", Align = "end",
            Sortable = false, Copy = false, Export = false,
            Value = _ => string.Empty,
            Render = r => (RenderFragment)(__b =>
            {
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "class", "pdoc-acts");
                __b.OpenElement(2, "button");
                __b.AddAttribute(3, "type", "button");
                __b.AddAttribute(4, "class", "pdoc-dl");
                __b.AddAttribute(5, "title",
                    "Download " + r.Name);
                __b.AddAttribute(6, "aria-label",
                    "Download " + r.Name);
                __b.AddEventStopPropagationAttribute(7, "onclick", true);
                __b.AddAttribute(8, "onclick", EventCallback.Factory
                    .Create<MouseEventArgs>(this,
                        () => DownloadAsync(r)));
                __b.OpenComponent<DsStrokeIcon>(9);
                __b.AddComponentParameter(10, "Kind", "download");
                __b.AddComponentParameter(11, "Size", "14px");
                __b.CloseComponent();
                __b.CloseElement();
                __b.CloseElement();
                __b.AddContent(12, " ");
            }) },
        // The document's id as the grid's record id column.
        GridColumn<PersonDocumentRow>.RecordId(
            r => r.Id, "ID", true)
    ];

    // The row's menu: Open, Download, and Delete (marked as the
    // destructive item) only where the record may be removed.
    private IReadOnlyList<GridMenuItem> RowMenuOf(PersonDocumentRow r) =>
    [
        new("Open", () => Open(r)),
        new("Download", () => _ = InvokeAsync(() => DownloadAsync(r))),
        .. PersonDocuments.MayRemove(CanRemove, r)
            ? (IEnumerable<GridMenuItem>)[new GridMenuItem("Delete",
                () => Delete(r), true)]
            : []
    ];

    /// <summary>
    /// The default order is newest upload first, with ties broken by file name ascending through
    /// _initialThen.
    /// </summary>
    private static readonly GridSort _initialSort =
        new("date", Descending: true);
    private static readonly GridSort _initialThen =
        new("name", Descending: false);

    // Tiles by document kind, in this order.
    private static readonly GridTiles<PersonDocumentRow> _tiles = new()
    {
        Column = "kind",
        Order = ["PDF", "Word", "Spreadsheet", "Image", "Email"]
    };

    /// <summary>
    /// The columns do not read any parameter, so building them once is enough.
    /// </summary>
    protected override void OnInitialized() =>
        _columns = Columns();

    protected override async Task OnParametersSetAsync()
    {
        // The ??= means registration happens once, on the first parameter set where a tracker is
        // present; later parameter sets reuse the same source.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        var key = (UserId, Revision);
        // Nothing reloads when only other parameters change, so rows keep the IsStaff value they
        // were built with until the next load.
        if (_loadedFor == key) return;
        // The key is recorded before the await, so a parameter set arriving mid-load with the same
        // key does not start a second load.
        _loadedFor = key;
        await LoadAsync();
    }

    // A freshness refresh reloads the file list in place.
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The refresh is not a Blazor event handler, so no automatic render follows it;
        // InvokeAsync runs StateHasChanged on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Does nothing when no tracker was ever registered.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The last (UserId, Revision) pair loaded; null before the first load.
    /// </summary>
    private (int, int)? _loadedFor;

    private async Task LoadAsync()
    {
        // Each load, including a Try again retry, resets the loading state and clears the previous
        // error, while the old rows stay until new ones arrive.
        _loading = new GridLoading("Loading the documents", null);
        _failure = null;
        try
        {
            // The key joins the person's key with "hr-files". The second callback marks the
            // freshness source loaded and builds the rows; the third clears the loading state and
            // re-renders.
            await Kept.RunAsync(
                KeptKeys.Person(UserId) + "hr-files",
                () => Api.GetDocumentsForEntityAsync(
                    "User", UserId.ToString()),
                files =>
                {
                    _freshnessSource?.Loaded();
                    _rows = PersonDocuments.Rows(files, IsStaff);
                },
                () =>
                {
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Exception ex)
        {
            // On failure the rows are emptied, so the grid shows the error instead of stale rows.
            _rows = [];
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Clears the loading state whether the load succeeded or threw.
            _loading = null;
        }
        // Runs after every load, so the context also hears about an empty list when a load failed.
        Ctx.PersonDocumentsLoaded?.Invoke(_rows);
    }

    // A failed load shows the grid's inline error with a retry.
    private RenderFragment? FailureContent => _failure is null
        ? null
        : __b =>
        {
            __b.OpenComponent<DsStateInlineError>(0);
            __b.AddComponentParameter(1, "Title",
                "The documents did not load");
            __b.AddComponentParameter(2, "Message", _failure);
            __b.AddAttribute(3, "ChildContent", (RenderFragment)(__b2 =>
            {
                __b2.OpenElement(0, "button");
                __b2.AddAttribute(1, "class", "pctl");
                __b2.AddAttribute(2, "type", "button");
                __b2.AddAttribute(3, "onclick", EventCallback.Factory
                    .Create<MouseEventArgs>(this, LoadAsync));
                __b2.AddContent(4, "Try again");
                __b2.CloseElement();
            }));
            __b.CloseComponent();
        };

    // A failed download shows in the grid's action failure band.
    private RenderFragment? ActionFailureContent => _actionFailure is null
        ? null
        : __b =>
        {
            __b.OpenComponent<DsStateInlineError>(0);
            __b.AddComponentParameter(1, "Title", "Not downloaded");
            __b.AddComponentParameter(2, "Message", _actionFailure);
            __b.CloseComponent();
        };

    private void Open(PersonDocumentRow r) =>
        Ctx.Edit("view:" + ProfileEditor.DocumentScope(r.Id));

    private void Delete(PersonDocumentRow r) =>
        Ctx.Edit(ProfileEditor.DeleteDocumentScope(r.Id));

    private async Task DownloadAsync(PersonDocumentRow r)
    {
        // Each download clears the previous download error first.
        _actionFailure = null;
        try
        {
            var (bytes, serverName, _) =
                await Api.DownloadDocumentAsync(r.Id);
            // The name the server holds for the file, else the row's.
            await Saver.SaveAsync([(
                string.IsNullOrWhiteSpace(serverName)
                    ? r.Name : serverName, bytes)]);
        }
        catch (SaveCancelledException)
        {
            // The user cancelled the save dialog: not a failure.
        }
        catch (Exception ex)
        {
            _actionFailure = r.Name + " was not downloaded. "
                           + ex.ToUserMessage();
            // Only the failure path re-renders here, because the menu's Download starts this
            // method through InvokeAsync rather than an event callback.
            await InvokeAsync(StateHasChanged);
        }
    }
}
