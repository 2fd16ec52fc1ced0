using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The Forms tab on a profile, for a client or a staff member alike.
///
/// One tab, not two. For a client it lists the forms about them; for staff it lists
/// the forms filed by them and the forms about them, in one register. Both use the
/// same grid, the same date range, the same row menu and the same print/export.
///
/// Emptiness is never an error: a failed load says the data could not be surfaced,
/// never that the person authored nothing.
/// </summary>
public class ProfileFormsTab : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public int PersonId { get; set; }
    /// <summary>True for an employee, who has their own route. Still one register.</summary>
    [Parameter] public bool IsStaff { get; set; }

    /// <summary>The person's first name, for the note and the empty line, so the sentence
    /// never reads with a blank in it.</summary>
    [Parameter] public string PersonFirst { get; set; } = "this person";

    /// <summary>A form filed since the tab was last looked at is news. Cascaded by the
    /// profile; absent, the tab is the same tab.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private List<FormListRowDto> _rows = [];
    /// <summary>
    /// This starts non-null so the first render shows the loading state, not the empty line, before
    /// any fetch has finished.
    /// </summary>
    private GridLoading? _loading = new("Loading the forms", null);
    private string? _failure;
    /// <summary>
    /// The pair both PersonId and IsStaff are compared against, so that a change in either one
    /// reloads the tab and re-setting the same parameters does not.
    /// </summary>
    private (int Id, bool Staff) _loadedFor;
    /// <summary>Counts loads, so only the latest one started may write the register.</summary>
    private int _loadSeq;

    private readonly IReadOnlyList<GridColumn<FormListRowDto>> _clientColumns =
    [
        FormColumn(),
        // 'Level' - filterable and groupable, but not sortable.
        new() { Key = "level", FilterSection = "Status", Label = "Level", Width = "150px", Tone = "muted", Filter = true, Groupable = true, Sortable = false, Noun = "level",
                Value = r => r.Level ?? "" },
        StatusColumn(), DateColumn("Happened"), SubmittedColumn(), FiledByColumn(),
        GridColumn<FormListRowDto>.RecordId(r => r.Id, "ID", true),
    ];

    private string Note => IsStaff
        ? $"Forms {PersonFirst} filed, and forms about {PersonFirst}. A row opens the form here."
        : "Incidents and other forms about " + PersonFirst + ". A row opens the form here.";

    private string EmptyNote => IsStaff
        ? $"Forms {PersonFirst} files, and forms about {PersonFirst}, appear here."
        : "Incidents filed about " + PersonFirst + " appear here.";

    private RenderFragment? FailureContent => _failure is not null
        ? builder =>
        {
            builder.OpenComponent<DsStateInlineError>(26);
            builder.AddComponentParameter(27, "Title", "The forms did not load");
            builder.AddComponentParameter(28, "Message", _failure);
            builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(30, "button");
                content.AddAttribute(31, "class", "pctl");
                content.AddAttribute(32, "type", "button");
                content.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(34, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        : null;

    private readonly IReadOnlyList<GridColumn<FormListRowDto>> _staffColumns =
    [
        FormColumn(),
        new() { Key = "about", FilterSection = "Who", Label = "About", Width = "minmax(140px,1fr)", Filter = true, Groupable = true, Noun = "who it is about",
                Value = r => r.ClientName ?? r.SubjectName ?? r.AuthorName },
        StatusColumn(), DateColumn("Date"), SubmittedColumn(), FiledByColumn(),
        GridColumn<FormListRowDto>.RecordId(r => r.Id, "ID", true),
    ];
    /// <summary>
    /// Its key has to match the Key set in DateColumn, so the register opens sorted by the date
    /// column, newest first.
    /// </summary>
    private static readonly GridSort _initialSort = new("happened", Descending: true);
    protected override async Task OnParametersSetAsync()
    {
        // Registered once; the source coalesces, so several saves together are one pill.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // One tab re-runs when either key changes.
        if (_loadedFor == (PersonId, IsStaff)) return;
        _loadedFor = (PersonId, IsStaff);
        // This is cleared before the reload, so a record belonging to the previous person never
        // stays open over the new person's register.
        _openId = null;  // a form open for the person profiled before is closed
        await LoadAsync();
    }

    /// <summary>The panel ticking while open: refresh and repaint.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // A tick from the freshness source can arrive outside the render context, so the repaint
        // is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// This unregisters from the tracker, so a disposed tab is no longer called on each tick.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>The form open in place, if any. Back returns to the register, which is
    /// re-fetched, so a form worked on comes back showing its current status.</summary>
    private int? _openId;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_openId is { } openId)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "prof-form");
            builder.OpenComponent<FormRecordView>(2);
            builder.AddComponentParameter(3, "Id", openId);
            builder.AddComponentParameter(4, "BackTo", "Forms");
            builder.AddComponentParameter(5, "OnBack", EventCallback.Factory.Create(this, CloseFormAsync));
            builder.AddComponentParameter(6, "OnOpen", EventCallback.Factory.Create<int>(this, (int i) => _openId = i));
            // Keying by id makes FormRecordView a new instance when OnOpen switches to another
            // form, so no state carries over from the previous record.
            builder.SetKey(openId);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "prof-hist");
        // The grid is hidden, not removed, while a form is open, so its search, sort and filters
        // are still in place on Back.
        builder.AddAttribute(9, "style", _openId is not null ? "display:none" : null);
        builder.OpenComponent<DsDataGrid<FormListRowDto>>(10);
        // Client and staff grids keep separate saved state, because their columns differ.
        builder.AddComponentParameter(11, "StateKey", IsStaff ? "profile.staffforms" : "profile.forms");
        builder.AddComponentParameter(12, "Columns", IsStaff ? _staffColumns : _clientColumns);
        builder.AddComponentParameter(13, "Rows", (IReadOnlyList<FormListRowDto>)_rows);
        builder.AddComponentParameter(14, "RowKey", (Func<FormListRowDto, object>)(r => r.Id));
        builder.AddComponentParameter(15, "OnRowClick", EventCallback.Factory.Create<FormListRowDto>(this, OpenForm));
        builder.AddComponentParameter(16, "RowMenu", (Func<FormListRowDto, IReadOnlyList<GridMenuItem>>)RowMenuOf);
        builder.AddComponentParameter(17, "RowActions", RowActionsOf);
        builder.AddComponentParameter(18, "SearchPlaceholder", "Search forms");
        builder.AddComponentParameter(19, "InitialSort", _initialSort);
        builder.AddComponentParameter(20, "Loading", _loading);
        builder.AddComponentParameter(21, "Failure", FailureContent);
        builder.AddComponentParameter(22, "CountNoun", new GridCountNoun("form", "forms"));
        builder.AddComponentParameter(23, "Note", Note);
        builder.AddComponentParameter(24, "EmptyTitle", IsStaff ? "No forms" : "No forms about this client");
        builder.AddComponentParameter(25, "EmptyNote", EmptyNote);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>Open a form from the register, in place.</summary>
    private void OpenForm(FormListRowDto r) => _openId = r.Id;

    /// <summary>Back from the open form: the register is as it was, refreshed, so a status
    /// that moved while the record was open reads as it now is.</summary>
    private async Task CloseFormAsync()
    {
        _openId = null;
        await LoadAsync();
    }

    /// <summary>Open the form, and - when the profile hosts export - print or export it.</summary>
    private IReadOnlyList<GridMenuItem> RowMenuOf(FormListRowDto r)
    {
        // The delegate is read once and captured, so the menu built for this row keeps the export
        // it was built with.
        var export = Ctx?.Export;
        if (export is null)
            return [new GridMenuItem("Open the form", () => { OpenForm(r); StateHasChanged(); }, false, null)];
        return
        [
            new GridMenuItem("Open the form", () => { OpenForm(r); StateHasChanged(); }, false, null),
            new GridMenuItem("Print or export", () => export(new RecordExportRequest(RecordExportKind.Form) { Forms = [r] }), false, null),
        ];
    }

    /// <summary>The row menu as row buttons, when the profile hosts export. Null when there
    /// is no host.</summary>
    private Func<FormListRowDto, IReadOnlyList<GridMenuItem>>? RowActionsOf => Ctx?.Export is not null ? RowMenuOf : null;
    [CascadingParameter] public ProfileContext? Ctx { get; set; }

    /// <summary>Reported on every settle so the footer's Showing/Applied rail is live:
    /// the rows loaded, newest first.</summary>
    private void ReportShown() => Ctx?.Shown?.Invoke(new RecordExportRequest(RecordExportKind.Forms) { Forms = [.. _rows.OrderByDescending(r => r.Happened ?? r.SubmittedAt ?? DateTime.MinValue)], 
            Applied = "Newest first" });

    /// <summary>Load the register: the client's forms, or the staff member's forms filed
    /// by and about them.</summary>
    private async Task LoadAsync()
    {
        var seq = ++_loadSeq;
        _loading = new GridLoading(IsStaff
            ? $"Loading {PersonFirst}'s forms"
            : "Loading the client's forms", null);
        _failure = null;
        try
        {
            List<FormListRowDto> rows = IsStaff
                ? await Api.GetStaffFormsAsync(PersonId)
                : await Api.GetClientFormsAsync(PersonId);
            if (seq != _loadSeq) return;
            _rows = rows;
            // The freshness source is told only after a successful fetch, so a failed load never
            // counts as having caught up.
            _freshnessSource?.Loaded();
            ReportShown();
        }
        catch (Exception ex)
        {
            if (seq != _loadSeq) return;
            // On failure the rows are cleared, so stale rows are never shown under the error. It
            // is still reported, so the footer rail shows nothing loaded.
            _rows = [];
            // Only an ApiException's message reaches the user. Any other exception is treated as a
            // connection failure.
            _failure = ex is ApiException ae ? ae.Message : "The server did not answer. Check the connection and try again.";
            ReportShown();
        }
        finally { if (seq == _loadSeq) _loading = null; }
    }

    private static GridColumn<FormListRowDto> FormColumn() => new()
    {
        Key = "form", FilterSection = "What", Label = "Form", Width = "minmax(220px,1.4fr)",
        Filter = true, Groupable = true, Noun = "form",
        Value = r => r.TypeName,
        Sub = r => string.Join(" · ", new[] { r.Reference, r.Detail }.Where(x => !string.IsNullOrEmpty(x))),
    };

    private static GridColumn<FormListRowDto> StatusColumn() => new()
    {
        Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(170px,1fr)",
        Filter = true, Groupable = true, Noun = "status",
        Value = r => r.WaitingOn is { } who ? $"Waiting on {who}" : r.Status,
        Sub = r => r.ApprovedBy is { } by ? $"by {by}" : null,
    };

    /// <summary>A single-date column: when the event happened, else the day the form
    /// was submitted.</summary>
    private static GridColumn<FormListRowDto> DateColumn(string label) => new()
    {
        Key = "happened", FilterSection = "When", Label = label, Width = "190px", Mono = true, Tone = "muted",
        Noun = "when it happened", Value = r => NzStamp.ToStamp(r.Happened ?? r.SubmittedAt, "d MMM yyyy", ""),
        SortValue = r => r.Happened ?? r.SubmittedAt ?? DateTime.MinValue,
        SortLabels = ("oldest first", "newest first"),
        FilterKind = GridFilterKind.Range,
        RangeValue = r => (decimal?)((r.Happened ?? r.SubmittedAt) is { } d ? d.Year * 10000 + d.Month * 100 + d.Day : (int?)null),
    };

    private static GridColumn<FormListRowDto> SubmittedColumn() => new()
    {
        Key = "submitted", FilterSection = "When", Label = "Submitted", Width = "190px", Mono = true, Tone = "muted",
        Noun = "submission date", Value = r => NzStamp.ToStamp(r.SubmittedAt, "d MMM yyyy", ""),
        SortValue = r => r.SubmittedAt ?? DateTime.MinValue,
        SortLabels = ("oldest first", "newest first"),
        FilterKind = GridFilterKind.Range,
        RangeValue = r => (decimal?)(r.SubmittedAt is { } d ? d.Year * 10000 + d.Month * 100 + d.Day : (int?)null),
    };

    private static GridColumn<FormListRowDto> FiledByColumn() => new()
    {
        Key = "by", FilterSection = "Who", Label = "Filed by", Width = "minmax(150px,1fr)", Tone = "muted",
        Filter = true, Groupable = true, Noun = "who filed it",
        Value = r => r.AuthorName,
    };
}
