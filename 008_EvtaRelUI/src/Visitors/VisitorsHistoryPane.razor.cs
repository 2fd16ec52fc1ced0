/*
 * A Blazor pane where the user picks a from and to date, checks the range and loads visitor
 * sign-in history for it through the API. The history is shown in a data grid with filters,
 * grouping and export. Rendering picks one of three states: an inline error with a retry button
 * when nothing has loaded, a loading indicator while rows are still null, or the grid once rows
 * exist. On start the pane registers with a cascaded freshness tracker, if one is present, so the
 * tracker can trigger a reload; that registration is disposed with the component. ReadAsync is the
 * one load path, used by initialization, the Show button, the retry button and the tracker
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Visitors;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Raldalio.Client.Visitors;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Visitors;

public class VisitorsHistoryPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Registration handle from the tracker, null when no tracker cascades. It is told Loaded after
    /// each successful read and disposed in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Parameter, EditorRequired] public List<VisitorOfficeDto> Offices { get; set; } = [];

    /// <summary>
    /// The default range covers seven days counted inclusively, from six days before today up to
    /// today. HistoryRange in ReadAsync turns these dates into the range that is sent.
    /// </summary>
    private DateTime? _from = NzClock.Today.AddDays(-6), _to = NzClock.Today;
    /// <summary>
    /// Null means no history has loaded yet, which renders the loading state instead of the grid.
    /// </summary>
    private List<VisitorLogEntryDto>? _rows;
    /// <summary>
    /// _failure is a load error shown only while no rows exist. _problem is a range check message
    /// or a failed reload note shown beside the Show button, while any loaded rows stay visible.
    /// </summary>
    private string? _failure, _problem;

    /// <summary>
    /// This reads the picker fields at render time, so it follows date edits even before Show is
    /// pressed. A null date formats as empty text.
    /// </summary>
    private string ExportTitle => $"Visitor log {_from:yyyy-MM-dd} to {_to:yyyy-MM-dd}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vi-range");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", "Dates");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "vi-range-f");
        builder.AddMarkupContent(6, "<span>From</span>\r\n        ");
        builder.OpenComponent<DsDateField<DateTime?>>(7);
        builder.AddComponentParameter(8, "Value", _from);
        // This only stores the picked date, and nothing is fetched until Show is pressed.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _from = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");
        builder.OpenElement(11, "label");
        builder.AddAttribute(12, "class", "vi-range-f");
        builder.AddMarkupContent(13, "<span>To</span>\r\n        ");
        builder.OpenComponent<DsDateField<DateTime?>>(14);
        builder.AddComponentParameter(15, "Value", _to);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _to = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n    ");
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "pctl");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadAsync));
        builder.AddContent(22, "Show");
        builder.CloseElement();
        // The problem text sits inside the date group, so it shows together with whichever state
        // is rendered below.
        if (_problem is not null)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "vi-range-bad");
            builder.AddAttribute(25, "role", "alert");
            builder.AddContent(26, _problem);
            builder.CloseElement();
        }
        builder.CloseElement();

        // A failure is set only when no rows exist, so it replaces the grid completely. Returning
        // here skips the loading and grid branches.
        if (_failure is not null)
        {
            builder.OpenComponent<DsStateInlineError>(27);
            builder.AddComponentParameter(28, "Title", "The history did not load");
            builder.AddComponentParameter(29, "Message", _failure);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(31, "button");
                content.AddAttribute(32, "class", "pctl");
                content.AddAttribute(33, "type", "button");
                content.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadAsync));
                content.AddContent(35, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (_rows is null)
        {
            builder.OpenComponent<DsStateLoading>(36);
            builder.AddComponentParameter(37, "Label", "Reading the history");
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "vi-gridslot");
        builder.OpenComponent<DsDataGrid<VisitorLogEntryDto>>(40);
        builder.AddComponentParameter(41, "StateKey", "visitors.history");
        builder.AddComponentParameter(42, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(43, "Columns", Columns);
        builder.AddComponentParameter(44, "Rows", (IReadOnlyList<VisitorLogEntryDto>)_rows);
        builder.AddComponentParameter(45, "RowKey", (Func<VisitorLogEntryDto, object>)(r => r.Id));
        builder.AddComponentParameter(46, "SearchPlaceholder", "Search a name, company or who they came to see");
        // "in" refers to the Signed in column by its Key.
        builder.AddComponentParameter(47, "InitialSort", new GridSort("in", true));
        builder.AddComponentParameter(48, "CountNoun", new GridCountNoun("sign-in", "sign-ins"));
        builder.AddComponentParameter(49, "ExportRows", new GridExportOptions(ExportTitle, "Visitor log", null));
        builder.AddComponentParameter(50, "EmptyTitle", "Nobody signed in between these dates");
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // With no tracker cascading, the handle stays null and the later ?. calls do nothing.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await ReadAsync();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The tracker calls this from outside the component's own event handling, so nothing
    /// re-renders on its own. The explicit StateHasChanged through InvokeAsync is what shows the
    /// reloaded rows.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await ReadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task ReadAsync()
    {
        // Validation runs first. If the range is rejected, _rows and _failure are left as they
        // were, so an existing grid stays in place. A valid range resets _problem to null.
        _problem = VisitorsCentreRules.HistoryProblem(_from, _to);
        if (_problem is not null)
        {
            return;
        }
        _failure = null;
        // The null-forgiving reads rely on HistoryProblem having returned null for these same
        // values.
        var (from, to) = VisitorsCentreRules.HistoryRange(_from!.Value, _to!.Value);
        try
        {
            // _rows is replaced, and the tracker notified, only after the fetch succeeds.
            _rows = await VisitorLogApi.GetVisitorHistoryAsync(Api, from, to);
            _freshnessSource?.Loaded();
        }
        catch (Exception e)
        {
            // When rows are already shown, a failed reload becomes a note next to the button and
            // the old rows stay. On a first load it becomes the full error with a retry button.
            if (_rows is not null) _problem = $"The history was not read again: {e.ToClause()}";
            else _failure = e.ToUserMessage();
        }
    }

    /// <summary>
    /// A row signed out by staff reads as its time followed by " by reception". A row with no
    /// sign-out time reads "Still on site".
    /// </summary>
    private static string OutText(VisitorLogEntryDto row)
        => row.SignedOutAt.HasValue
               ? $"{VisitorsCentreRules.Time(row.SignedOutAt.Value)}{(row.SignedOutByStaff ? " by reception" : "")}"
               : "Still on site";

    /// <summary>
    /// This uses sequence numbers 51 to 58, apart from those in BuildRenderTree. The sub line is
    /// left out when null or empty, so a visitor with no company shows only the name.
    /// </summary>
    private RenderFragment Two(string top, string? sub) => builder =>
    {
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "vi-two");
        builder.OpenElement(53, "span");
        builder.AddAttribute(54, "class", "vi-top");
        builder.AddContent(55, top);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(sub))
        {
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "vi-sub");
            builder.AddContent(58, sub);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// The UTC time is converted through NzClock before formatting, so the weekday, day, short
    /// month and year are those of the local day, which can differ from the UTC date. The invariant
    /// culture keeps the names in English.
    /// </summary>
    private static string Day(DateTime utc) => NzClock.FromUtc(utc).ToString("ddd d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// This property builds a new column list each time it is read, which happens on each render.
    /// The Day column filters and groups by its text but sorts by the sign-in timestamp. The Signed
    /// in and Signed out columns sort by the raw times, not the formatted text.
    /// </summary>
    private IReadOnlyList<GridColumn<VisitorLogEntryDto>> Columns =>
    [
        new GridColumn<VisitorLogEntryDto>
        {
            // The company is both the sub value and the second line of the cell, under the full
            // name.
            Key = "name", Label = "Name", Width = "minmax(190px,1.2fr)", Noun = "name",
            Value = r => r.FullName,
            Sub = r => r.Company,
            Render = r => Two(r.FullName, r.Company),
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "who", FilterSection = "Who", Label = "Visitor or staff", Width = "minmax(110px,0.6fr)",
            Filter = true, Groupable = true, Noun = "kind", Value = VisitorsCentreRules.Who,
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "host", FilterSection = "Who", Label = "Here to see", Width = "minmax(160px,1fr)",
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "person they came to see", Value = r => r.HostName,
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(130px,0.7fr)",
            Filter = true, Groupable = true, Tone = "muted", Noun = "office", Value = r => r.OfficeName ?? "",
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "day", FilterSection = "When", Label = "Day", Width = "minmax(130px,0.7fr)",
            Filter = true, Groupable = true, Noun = "day",
            Value = r => Day(r.SignedInAt), SortValue = r => r.SignedInAt,
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "in", Label = "Signed in", Width = "minmax(110px,0.5fr)", Noun = "time", Groupable = false,
            Value = r => VisitorsCentreRules.Time(r.SignedInAt), SortValue = r => r.SignedInAt,
            SortLabels = ("earliest first", "latest first"),
            Sub = r => r.SignedInByStaff ? "By reception" : null,
            Render = r => Two(VisitorsCentreRules.Time(r.SignedInAt), r.SignedInByStaff ? "By reception" : null),
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "out", Label = "Signed out", Width = "minmax(130px,0.6fr)", Noun = "time", Groupable = false,
            Value = OutText,
            // A visitor still on site has no time yet, and sorts after every time.
            SortValue = r => r.SignedOutAt.HasValue ? r.SignedOutAt.Value : DateTime.MaxValue,
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "help", FilterSection = "Who", Label = "Help to leave", Width = "minmax(140px,0.6fr)",
            Filter = true, Noun = "help",
            Value = r => r.NeedsAssistance ? "Needs help to leave" : "",
        },
        GridColumn<VisitorLogEntryDto>.RecordId(r => r.Id, "ID", true),
    ];
}
