/*
 * Fetches the staff who start between Start and End and shows them in a grid whose columns follow
 * the payroll form's order, each value with its own copy button. OnParametersSetAsync registers
 * once with the cascading freshness tracker and loads only when the date pair changes. LoadAsync
 * fetches the rows, stores them and passes them to OnRead. A sequence number drops any response
 * that a later load has overtaken. BuildRenderTree shows an error with a retry button, or the grid
 * with a drawer for the clicked row, or a loading state.
 */
using EvtaRel.UI.Components;

using EvtaRel.UI.Services;

using Raldalio.Application.DTOs.Payroll;

using Raldalio.Client;

using Raldalio.Core;

using Microsoft.AspNetCore.Components;

using Microsoft.AspNetCore.Components.Rendering;

using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The new staff of the fortnight, shaped for PaySauce's new-employee form.
/// Each value carries its own Copy, and a missing value shows as a dash.
/// </summary>
public class PayrollNewStaffForPaySauce : ComponentBase, System.IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// While Start is default nothing is fetched, so the loading state stays on screen.
    /// </summary>
    [Parameter, EditorRequired] public DateTime Start { get; set; }
    [Parameter, EditorRequired] public DateTime End { get; set; }
    /// <summary>
    /// Raised after each successful, current load; never on failure or for an overtaken response.
    /// </summary>
    [Parameter] public EventCallback<IReadOnlyList<PayRunNewStaffDto>> OnRead { get; set; }

    /// <summary>
    /// When no tracker cascades in, no refresh hook is registered and the component only reloads on
    /// date changes or a retry.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Created at most once, in OnParametersSetAsync, and released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Null until the first load succeeds; later loads replace it without clearing it first, so the
    /// grid stays up while a reload runs.
    /// </summary>
    private List<PayRunNewStaffDto>? _rows;
    private PayRunNewStaffDto? _open;
    private string? _failure;
    /// <summary>
    /// The last date pair a load was started for, compared in OnParametersSetAsync to skip repeat
    /// loads.
    /// </summary>
    private (DateTime Start, DateTime End)? _read;
    /// <summary>
    /// Bumped by every load; a load whose captured number no longer matches discards its result.
    /// Example: load 1 takes 1, load 2 takes 2, and when load 1 returns, 1 ≠ 2 so it is dropped.
    /// </summary>
    private int _seq;

    /// <summary>
    /// These two strings are what Standing returns and what the tiles order and flag, so all three
    /// must stay identical.
    /// </summary>
    private const string Ready = "Ready to add";
    private const string Gaps = "Missing details";

    /// <summary>
    /// Groups rows by the filter-only "standing" column, with the gaps group marked for attention.
    /// </summary>
    private static readonly GridTiles<PayRunNewStaffDto> _tiles = new()
    {
        Column = "standing",
        Label = "New staff",
        AllLabel = "Everyone starting",

        Order = new[] { Ready, Gaps },
        Attention = new[] { Gaps },

        Noun = "a kind of new staff member",
    };

    /// <summary>
    /// Column order is the order values appear in the grid. Each column's Value feeds search,
    /// filtering and export, while Render draws the cell.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<PayRunNewStaffDto>> _columns = new GridColumn<PayRunNewStaffDto>[]
    {
        new()
        {
            // Hidden from view and export; it exists so the tiles and the status filter can group
            // rows by Standing.
            Key = "standing",
            FilterSection = "Status",
            Label = "Which staff",
            FilterOnly = true,
            Export = false,
            Value = Standing,
            FilterKind = GridFilterKind.List,
            Noun = "kind of new staff member",
            AllLabel = "Everyone starting",
        },

        new()
        {
            Key = "alpha",
            Label = "Alpha ID",
            Width = "110px",
            Mono = true,
            Noun = "alpha ID",
            Value = r => r.EmployeeCode ?? "",
            Render = r => Copyable(r.EmployeeCode, "alpha ID"),
        },

        new()
        {
            Key = "first",
            Label = "First name",
            Width = "150px",
            Noun = "first name",
            Value = r => r.FirstName ?? "",
            Render = r => Copyable(r.FirstName, "first name",
                r.LegalName is { } legal ? $"Legal: {legal}" : null),
        },

        new()
        {
            Key = "last",
            Label = "Last name",
            Width = "150px",
            Noun = "last name",
            Value = r => r.LastName ?? "",
            Render = r => Copyable(r.LastName, "last name"),
        },

        new()
        {
            Key = "gender",
            Label = "Gender",
            Width = "120px",
            Noun = "gender",
            Value = r => r.Gender ?? "",
            Render = r => Copyable(r.Gender, "gender"),
        },

        new()
        {
            Key = "email",
            Label = "Personal email",
            Width = "220px",
            Noun = "personal email",
            Value = r => r.PersonalEmail ?? "",
            Render = r => Copyable(r.PersonalEmail, "personal email"),
        },

        new()
        {
            Key = "ird",
            Label = "IRD number",
            Width = "130px",
            Mono = true,
            Noun = "IRD number",
            Value = r => r.IrdNumber ?? "",
            Render = r => Copyable(r.IrdNumber, "IRD number"),
        },

        new()
        {
            Key = "bank",
            Label = "Bank account",
            Width = "190px",
            Mono = true,
            Noun = "bank account",
            Value = r => r.BankHidden ? "Hidden" : (r.BankAccount ?? ""),
            Render = r => r.BankHidden
                ? (RenderFragment)(builder => builder.AddMarkupContent(0,
                    "<span class=\"pay-ns-sub\" title=\"Seeing bank accounts needs the People: see bank details permission.\">Hidden</span>"))
                : Copyable(r.BankAccount, "bank account"),
        },

        new()
        {
            Key = "start",
            Label = "Start date",
            Width = "120px",
            Mono = true,
            Noun = "start date",
            Value = r => Date(r.StartDate) ?? "",
            SortValue = r => r.StartDate,
            Render = r => Copyable(Date(r.StartDate), "start date"),
        },

        new()
        {
            Key = "job",
            Label = "Job title",
            Width = "170px",
            Noun = "job title",
            Value = r => r.JobTitle ?? "",
            Render = r => Copyable(r.JobTitle, "job title"),
        },

        new()
        {
            Key = "kiwi",
            Label = "KiwiSaver",
            Width = "150px",
            Noun = "KiwiSaver",
            Value = r => r.KiwiSaver ?? "",
            Render = r => Copyable(r.KiwiSaver, "KiwiSaver standing",
                r.KiwiSaverRate is { } rate ? $"{rate} contribution" : null),
        },

        new()
        {
            Key = "rate",
            Label = "KiwiSaver rate",
            FilterOnly = true,
            Noun = "KiwiSaver rate",
            Value = r => r.KiwiSaverRate ?? "",
        },

        new()
        {
            Key = "tax",
            Label = "Tax code",
            Width = "100px",
            Mono = true,
            Noun = "tax code",
            Value = r => r.TaxCode ?? "",
            Render = r => Copyable(r.TaxCode, "tax code"),
        },

        new()
        {
            Key = "missing",
            Label = "Missing",
            Width = "minmax(180px,1fr)",
            Sortable = false,
            Noun = "what is missing",
            Value = r => r.Missing.Count == 0 ? "Nothing" : string.Join(", ", r.Missing),
            Render = r => builder =>
            {
                // The tone attribute is set only when something is missing; a null attribute value
                // is left out of the markup, so complete rows carry no tone.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "pay-covered");
                builder.AddAttribute(2, "data-tone", r.Missing.Count > 0 ? "bad" : null);
                builder.AddContent(3, r.Missing.Count == 0 ? "Nothing" : string.Join(", ", r.Missing));
                builder.CloseElement();
                builder.AddContent(4, " ");
            },
        },
    };

    /// <summary>
    /// The failure branch is checked first, so after a failed refresh the error replaces rows that
    /// were already shown.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The new staff did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(4, "button");
                retry.AddAttribute(5, "class", "pctl");
                retry.AddAttribute(6, "type", "button");
                // Retry calls LoadAsync directly without touching _read, so it reloads the same
                // fortnight.
                retry.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(8, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (_rows is { } rows)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pay-grid");
            builder.OpenComponent<DsDataGrid<PayRunNewStaffDto>>(11);
            builder.AddComponentParameter(12, "StateKey", "payroll.run.newstaff");
            builder.AddComponentParameter(13, "ShowTitle", true);
            builder.AddComponentParameter(14, "Title", "New staff for PaySauce");
            builder.AddComponentParameter(15, "Tiles", _tiles);
            builder.AddComponentParameter(16, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(17, "Columns", _columns);
            builder.AddComponentParameter(18, "OnRowClick",
                EventCallback.Factory.Create<PayRunNewStaffDto>(this, r => { _open = r; }));
            builder.AddComponentParameter(19, "Rows", (IReadOnlyList<PayRunNewStaffDto>)rows);
            // Rows are keyed by Id, which lets the grid keep row identity across reloads.
            builder.AddComponentParameter(20, "RowKey", (Func<PayRunNewStaffDto, object>)(r => r.Id));
            builder.AddComponentParameter(21, "KeepColumns", true);
            builder.AddComponentParameter(22, "InitialSort", new GridSort("start", false));
            builder.AddComponentParameter(23, "SearchPlaceholder", "Search a name, alpha ID, email or position");
            builder.AddComponentParameter(24, "CountNoun", new GridCountNoun("new staff member", "new staff members"));
            // The export name is built from Start in year-month-day form.
            builder.AddComponentParameter(25, "ExportRows", new GridExportOptions($"New staff {Start:yyyy-MM-dd}", "New staff", null));
            builder.AddComponentParameter(26, "Note", "Each value has its own Copy, in the order PaySauce asks for them. Job title is the person's position. Press a row for the pay rate offered, the training level and their documents. Fill a gap on the person's profile, then Refresh.");
            builder.AddComponentParameter(27, "EmptyTitle", "Nobody new starts in this fortnight");
            builder.AddComponentParameter(28, "EmptyNote", "Staff whose start date falls in the fortnight are listed here, to add to PaySauce before the file is made.");
            builder.CloseComponent();
            builder.CloseElement();

            // Only one drawer exists at a time; closing it clears _open and removes it on the next
            // render.
            if (_open is { } open)
            {
                builder.OpenComponent<PayrollNewStaffDrawer>(29);
                builder.AddComponentParameter(30, "Staff", open);
                builder.AddComponentParameter(31, "OnClose", EventCallback.Factory.Create(this, () => { _open = null; }));
                builder.CloseComponent();
            }
        }
        else
        {
            // Reached when there is neither a failure nor rows, which covers the first load and
            // the case where Start is default.
            builder.OpenComponent<DsStateLoading>(32);
            builder.AddComponentParameter(33, "Label", "Loading the new staff");
            builder.CloseComponent();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // The ??= keeps registration to a single callback across parameter updates. The callback
        // reloads and then re-renders through InvokeAsync because the tracker may call it outside
        // the component's render flow.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // _read is set before the await, so a parameter update arriving during the load with the
        // same dates does not start a second one.
        if (Start == default || _read == (Start, End)) return;
        _read = (Start, End);
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Captures this load's number before the await so the result can be checked against later
        // loads.
        var seq = ++_seq;
        // A previous error is cleared first, so a reload shows the old rows or the loading state
        // instead of the error.
        _failure = null;
        try
        {
            var rows = await Api.GetPayRunNewStaffAsync(Start, End);
            // A newer load has started, so this result is stale and is not stored or reported.
            if (seq != _seq) return;
            _rows = rows;
            // The tracker is told of fresh data only on a successful, current load.
            _freshnessSource?.Loaded();
            await OnRead.InvokeAsync(rows);
        }
        catch (System.Exception ex)
        {
            // An overtaken load's error is dropped so it cannot hide the newer load's rows.
            if (seq != _seq) return;
            // The exception becomes the message shown in the inline error.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Any missing item at all puts the row in the gaps group; only an empty Missing list counts as
    /// ready.
    /// </summary>
    private static string Standing(PayRunNewStaffDto r)
        => r.Missing.Count == 0 ? Ready : Gaps;

    /// <summary>
    /// A value and its Copy, with the <see cref="DsCopyGlyph"/> shown only
    /// when there is a value to copy.
    /// </summary>
    private static RenderFragment Copyable(string? value, string label, string? sub = null) => builder =>
    {
        // The outer span carries the copy-host class that pairs the value with its glyph.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-copy-host pay-ns-cell");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "pay-ns-val");
        builder.OpenElement(4, "span");
        // A null, empty or whitespace-only value shows as a dash.
        builder.AddContent(5, string.IsNullOrWhiteSpace(value) ? "—" : value);
        builder.CloseElement();
        // The second line under the value, such as the legal name or KiwiSaver rate, appears only
        // when non-empty.
        if (sub is { Length: > 0 })
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "pay-ns-sub");
            builder.AddContent(8, sub);
            builder.CloseElement();
        }
        builder.CloseElement();
        // Same blank test as the dash, so a dash never gets a copy button.
        if (!string.IsNullOrWhiteSpace(value))
        {
            builder.OpenComponent<DsCopyGlyph>(9);
            builder.AddComponentParameter(10, "Value", value);
            // The label gives the button a title like "Copy the tax code".
            builder.AddComponentParameter(11, "Title", "Copy the " + label);
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Null in gives null out, so Copyable shows a dash and the column's Value falls back to an
    /// empty string.
    /// </summary>
    private static string? Date(DateTime? d) => d?.ToString("d MMM yyyy", NzCulture.Nz);
}
