/*
 * Shows the payroll-detail changes made since a chosen date in a grid, marks each as waiting to be
 * keyed into PaySauce or already entered, and lets a permitted reader tick or untick each one. All
 * loading goes through LoadAsync. It runs at initialisation, when the Since date changes, after
 * each tick and whenever the cascaded freshness tracker fires. It stores either the rows or a
 * failure message and reports the waiting count to the parent through CountChanged. Rendering
 * picks one of three views: an error with a retry button, a loading state, or the grid with its
 * date picker and any tick error.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Implements IDisposable so the freshness registration made at initialisation is released when the
/// component leaves the page.
/// </summary>
public class PayrollDetailChangesPane : ComponentBase, IDisposable
{
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Whether this reader may tick a change as entered (Run the pay run).</summary>
    [Parameter] public bool CanTick { get; set; }

    /// <summary>Reports how many changes await entry into PaySauce, so the set header's badge stays true. Null when they did not load.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>The set's pending-change feed, so a run closed or reopened elsewhere reloads this too.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Handle from registering with the cascaded tracker, or null when no tracker is cascaded;
    /// LoadAsync reports each successful load to it and Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;
    /// <summary>
    /// The tiles group rows by the filter-only "standing" column, whose value comes from Standing,
    /// so the tile names must equal the Waiting and Entered constants; Waiting is the tile flagged
    /// for attention.
    /// </summary>
    private static readonly GridTiles<PayrollDetailChangeDto> _tiles = new()
    {
        Column = "standing", Label = "Changes", AllLabel = "Every change",
        Order = new[] { Waiting, Entered }, Attention = [Waiting], Noun = "a kind of change"
    };
    /// <summary>
    /// Start of the reporting window, derived by PayrollDetailChanges.Since from null at first and
    /// from the reader's parsed date later, always alongside Today.
    /// </summary>
    private System.DateTime _since = Raldalio.Core.Payroll.PayrollDetailChanges.Since(null, Today);
    /// <summary>
    /// Null until the first successful load, which is what makes the render show the loading state;
    /// a later failed load leaves the previous rows here.
    /// </summary>
    private List<PayrollDetailChangeDto>? _rows;
    private string? _failure;
    private string? _tickFailure;
    /// <summary>
    /// Id of the change whose tick is being saved; while it is set, TickAsync ignores every other
    /// tick, so only one save runs at a time.
    /// </summary>
    private int? _busyId;
    /// <summary>
    /// Load counter: each LoadAsync takes the next number and drops its result if a newer load has
    /// started. For example, changing the date twice quickly starts loads 3 and 4, and if 3 answers
    /// last it is discarded.
    /// </summary>
    private int _seq;

    /// <summary>
    /// These labels are both the status values behind the tiles and filter and the toggle's two
    /// labels, so renaming one changes all of them together.
    /// </summary>
    private const string Waiting = "To enter in PaySauce";
    private const string Entered = "Entered";

    private static DateTime Today => NzClock.Today;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A load failure replaces the whole pane, hiding any loaded rows until Try again reruns
        // LoadAsync and it succeeds.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The payroll detail changes did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(4, "button");
                inner.AddAttribute(5, "class", "pctl");
                inner.AddAttribute(6, "type", "button");
                inner.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(8, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (_rows is { } rows)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pay-grid");
            builder.OpenComponent<DsDataGrid<PayrollDetailChangeDto>>(11);
            builder.AddComponentParameter(12, "StateKey", "payroll.changes.details");
            builder.AddComponentParameter(13, "Title", "Payroll details changed");
            builder.AddComponentParameter(14, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(15, "Tiles", _tiles);
            builder.AddComponentParameter(16, "Columns", Columns);
            builder.AddComponentParameter(17, "Rows", (IReadOnlyList<PayrollDetailChangeDto>)rows);
            builder.AddComponentParameter(18, "RowKey", new Func<PayrollDetailChangeDto, object>(r => r.Id));
            builder.AddComponentParameter(19, "KeepColumns", true);
            // The when column sorts on the raw ChangedAt through its SortValue, so the initial
            // sort follows real time rather than the formatted text.
            builder.AddComponentParameter(20, "InitialSort", new GridSort("when", true));
            builder.AddComponentParameter(21, "SearchPlaceholder", "Search a staff member, a field or who changed it");
            builder.AddComponentParameter(22, "CountNoun", new GridCountNoun("change", "changes"));
            // The export title embeds the window start as year-month-day, so the file names the
            // span it covers.
            builder.AddComponentParameter(23, "ExportRows",
                new GridExportOptions($"Payroll detail changes since {_since:yyyy-MM-dd}", "Changes", (IReadOnlyList<GridTileExport>?)null));
            builder.AddComponentParameter(24, "Note", Note);
            builder.AddComponentParameter(25, "EmptyTitle", "No changes to payroll details");
            builder.AddComponentParameter(26, "EmptyNote", EmptyNote);
            builder.AddAttribute(27, "BarExtras", (RenderFragment)(bar =>
            {
                bar.OpenElement(28, "label");
                bar.AddAttribute(29, "class", "ds-field-label");
                bar.AddAttribute(30, "for", "pay-dc-since");
                bar.AddContent(31, "Since");
                bar.CloseElement();
                bar.OpenComponent<DsDateField<string>>(32);
                bar.AddAttribute(33, "id", "pay-dc-since");
                bar.AddAttribute(34, "class", "ds-input");
                // The picker works in yyyy-MM-dd strings: the current start is written in that
                // form, the upper bound is today, and SinceChangedAsync parses the same format
                // back.
                bar.AddAttribute(35, "Value", _since.ToString("yyyy-MM-dd"));
                bar.AddAttribute(36, "Max", Today.ToString("yyyy-MM-dd"));
                bar.AddAttribute(37, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SinceChangedAsync));
                bar.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // A failed tick shows beneath the grid instead of replacing it, so the rows stay in
            // view.
            if (_tickFailure is { } tickFailure)
            {
                builder.OpenComponent<DsStateInlineError>(38);
                builder.AddComponentParameter(39, "Title", "The tick was not saved");
                builder.AddComponentParameter(40, "Message", tickFailure);
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenComponent<DsStateLoading>(41);
            builder.AddComponentParameter(42, "Label", "Reading the payroll detail changes");
            builder.CloseComponent();
        }
    }

    protected override Task OnInitializedAsync()
    {
        // Registers only when no handle is held yet and a tracker is cascaded. The callback
        // reloads and then re-renders through InvokeAsync, because the tracker may call it from
        // outside the component's own event handling.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // The first load is returned rather than awaited, so the framework renders the loading
        // state first and renders again when the task completes.
        return LoadAsync();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        var seq = ++_seq;
        // Clearing the failure first lets a retry leave the error view as soon as the render after
        // this step runs.
        _failure = null;
        try
        {
            var rows = await Api.GetPayrollDetailChangesAsync(_since);
            // A stale response returns without touching the rows, the failure or the count.
            if (seq != _seq) return;
            _rows = rows;
            _freshnessSource?.Loaded();
            // The badge counts only rows with no EnteredAt; for example, 5 rows of which 2 are
            // entered reports 3. Failure reports null, so the parent can tell "not known" from
            // zero.
            await CountChanged.InvokeAsync(rows.Count(r => r.EnteredAt == null));
        }
        catch (Exception ex)
        {
            if (seq != _seq) return;
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync(null);
        }
    }

    private async Task SinceChangedAsync(ChangeEventArgs e)
    {
        // An empty or malformed value, such as a cleared picker, leaves the window unchanged and
        // skips the reload.
        if (!DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
        {
            return;
        }
        _since = Raldalio.Core.Payroll.PayrollDetailChanges.Since(parsed, Today);
        await LoadAsync();
    }

    private async Task TickAsync(PayrollDetailChangeDto r, bool entered)
    {
        // Ticks are ignored for readers without CanTick and while another tick is still saving.
        if (!CanTick || _busyId != null) return;
        _busyId = r.Id;
        _tickFailure = null;
        try
        {
            await Api.SetPayrollDetailChangeEnteredAsync(r.Id, entered);
            // After saving, the whole list reloads, so EnteredAt and EnteredBy come back from the
            // server and the count callback fires again; a failed save skips the reload and sets
            // the tick error instead.
            await LoadAsync();
        }
        catch (Exception ex) { _tickFailure = ex.ToUserMessage(); }
        finally { _busyId = null; }
    }

    /// <summary>
    /// The closing sentence about needing Run the pay run is appended only for readers without
    /// CanTick.
    /// </summary>
    private string Note =>
        "Changes made on a staff member's profile or applied from a change of payroll information form. "
        + "Check the proof, key each into PaySauce, then tick it. A new staff member's first details are on the pay run's New staff step, not here." +
        (CanTick ? "" : " Ticking needs Run the pay run.");

    /// <summary>
    /// The window start is written in the New Zealand culture as day, full month name and year.
    /// </summary>
    private string EmptyNote =>
        "Nobody's IRD number, tax code, pay basis, phone plan, bank account or KiwiSaver has changed since "
        + _since.ToString("d MMMM yyyy", Nz) + ".";

    /// <summary>
    /// Status depends on EnteredAt alone: no timestamp means waiting, whoever else is recorded.
    /// </summary>
    private static string Standing(PayrollDetailChangeDto r) => r.EnteredAt == null ? Waiting : Entered;

    /// <summary>The engine never sends a value it was not allowed to; show the fact instead of a blank.</summary>
    private static string Held(PayrollDetailChangeDto r, string value) =>
        r.OnRecordHidden ? "Hidden" : r.ValuesNotHeld ? "Not held" : string.IsNullOrWhiteSpace(value) ? "—" : value;
    /// <summary>
    /// Unlike Held, Now has no "Not held" case: a hidden record shows "Hidden", a blank one a dash,
    /// and otherwise the value itself.
    /// </summary>
    private static string Now(PayrollDetailChangeDto r) => r.OnRecordHidden ? "Hidden" : string.IsNullOrWhiteSpace(r.OnRecord) ? "—" : r.OnRecord!;

    /// <summary>
    /// Navigates by StaffId rather than by the displayed name.
    /// </summary>
    private void OpenProfile(PayrollDetailChangeDto r) => Nav.NavigateTo($"/people/{r.StaffId}");

    /// <summary>
    /// Reads "Entered", the day and short month, then "by" and the person when EnteredBy is set; a
    /// row with no EnteredAt reads "Not yet".
    /// </summary>
    private static string EnteredWords(PayrollDetailChangeDto r) =>
        r.EnteredAt is { } at ? $"Entered {at.ToString("d MMM", Nz)}" + (r.EnteredBy is { } who ? $" by {who}" : "") : "Not yet";

    /// <summary>
    /// Renders the name as a link-styled button that opens the profile, while the column's Value
    /// stays the plain name.
    /// </summary>
    private RenderFragment RUsername(PayrollDetailChangeDto r) => builder =>
    {
        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "ilink");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenProfile(r)));
        builder.AddContent(47, r.Name);
        builder.CloseElement();
        builder.AddContent(48, " ");
    };

    /// <summary>The value on the staff member's record now, with a copy button when it is shown.</summary>
    private RenderFragment RDetail(PayrollDetailChangeDto r) => builder =>
    {
        builder.OpenElement(49, "span");
        builder.AddAttribute(50, "class", "ds-copy-host pay-ns-cell");
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "pay-ns-val");
        builder.OpenElement(53, "span");
        builder.AddContent(54, Now(r));
        builder.CloseElement();
        builder.CloseElement();
        // The copy button appears only when the record value is visible and not blank, which are
        // exactly the cases where Now shows the value itself rather than "Hidden" or a dash.
        if (!r.OnRecordHidden && !string.IsNullOrWhiteSpace(r.OnRecord))
        {
            builder.OpenComponent<DsCopyGlyph>(55);
            builder.AddComponentParameter(56, "Value", r.OnRecord);
            builder.AddComponentParameter(57, "Title", "Copy the " + r.Field.ToLowerInvariant());
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddContent(58, " ");
    };

    /// <summary>Where the form or document behind a detail change is, beside a marker when none is recorded.</summary>
    private RenderFragment RProof(PayrollDetailChangeDto r) => builder =>
    {
        builder.OpenElement(59, "span");
        builder.AddAttribute(60, "class", "pay-covered");
        // Blazor omits an attribute whose value is null, so data-tone is written only when the
        // proof is missing.
        builder.AddAttribute(61, "data-tone", r.ProofMissing ? "bad" : null);
        builder.AddContent(62, r.Proof);
        builder.CloseElement();
        builder.AddContent(63, " ");
    };

    private RenderFragment RCheck(PayrollDetailChangeDto r) => builder =>
    {
        // The toggle's state comes from EnteredAt, and each flip passes the new state through
        // ChangeCheck to TickAsync, which reloads the list to settle it.
        var entered = r.EnteredAt is not null;
        builder.OpenComponent<DsSegment>(64);
        builder.AddAttribute(65, "On", entered);
        builder.AddAttribute(66, "OnLabel", Entered);
        builder.AddAttribute(67, "OffLabel", Waiting);
        builder.AddAttribute(68, "OnChanged", EventCallback.Factory.Create<bool>(this, v => ChangeCheck(r, v)));
        builder.CloseComponent();
    };

    private Task ChangeCheck(PayrollDetailChangeDto r, bool v) => TickAsync(r, v);

    /// <summary>
    /// Builds a new list on every read. Was and Changed to go through Held, and the record column
    /// through Now, so filtering and search match the shown text. When sorts on ChangedAt. In
    /// PaySauce sorts on EnteredAt, with DateTime.MinValue for rows not yet entered so they sit
    /// together at one end.
    /// </summary>
    private IReadOnlyList<GridColumn<PayrollDetailChangeDto>> Columns => new List<GridColumn<PayrollDetailChangeDto>>
    {
        new() { Key = "standing", FilterSection = "Status", Label = "Which changes", FilterOnly = true, Export = false,
            Value = Standing, FilterKind = GridFilterKind.List, Noun = "kind of change", AllLabel = "Every change" },
        new() { Key = "name", FilterSection = "Who", Label = "Staff member", Width = "minmax(170px,1.2fr)", Filter = true, Groupable = true,
            Value = r => r.Name, Noun = "staff member", Render = RUsername },
        new() { Key = "field", FilterSection = "What", Label = "Changed", Width = "150px", Filter = true, Groupable = true,
            Value = r => r.Field, Noun = "field" },
        new() { Key = "was", Label = "Was", Width = "minmax(110px,1fr)", Mono = true, Value = r => Held(r, r.Was), Noun = "old value" },
        new() { Key = "to", Label = "Changed to", Width = "minmax(110px,1fr)", Mono = true, Value = r => Held(r, r.ChangedTo), Noun = "new value" },
        new() { Key = "now", Label = "On their record now", Width = "minmax(150px,1.1fr)", Mono = true, Value = Now, Noun = "value on the record", Render = RDetail },
        new() { Key = "where", FilterSection = "How", Label = "Where", Width = "190px", Filter = true, Groupable = true,
            Value = r => r.Where, Noun = "where it was changed" },
        new() { Key = "proof", FilterSection = "How", Label = "Proof", Width = "minmax(170px,1fr)", Filter = true, Groupable = true,
            Value = r => r.Proof, Noun = "proof", Render = RProof },
        new() { Key = "by", FilterSection = "Who", Label = "Changed by", Width = "150px", Filter = true, Groupable = true,
            Value = r => r.ChangedBy ?? "—", Noun = "person who changed it" },
        new() { Key = "when", Label = "When", Width = "140px", Mono = true, Value = r => r.ChangedAt.ToString("d MMM yy, h:mm tt", Nz),
            SortValue = r => r.ChangedAt, SortLabels = ("oldest first", "newest first"), Noun = "time changed" },
        new() { Key = "entered", Label = "In PaySauce", Width = "200px", Value = EnteredWords,
            SortValue = r => r.EnteredAt ?? System.DateTime.MinValue, Render = RCheck, Noun = "entered in PaySauce" }
    };
}
