using System.Linq;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Payments.Workflows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>Invoices, held in the Payments shell: the runs that have gone (or are about to go) to a funder.</summary>
public class InvoicesPane : ComponentBase, IDisposable
{
    private EvtaRel.UI.Services.KeptLoad? _kept;

    // The page's load, kept as the user leaves. Invoice runs are few and re-read often (after a step), so the
    // little keeping costs nothing and spares the spinner.
    private EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);

    private InvoiceRunWorkflow? _setup;
    private DsDataGrid<InvoiceRunRow>? _grid;
    private InvoiceRunDetailDto? _record;
    private GridLoading? _loading;
    private string? _failure;
    private string? _error;

    /// <summary>What the first load found, handed up the same way, so the shell's tab keeps the count between visits.</summary>
    [Parameter] public EventCallback<(int? All, int? Open)> CountChanged { get; set; }

    [Parameter] public int Version { get; set; }
    /// <summary>Draft an invoice run and step it through to paid: open the setup workflow. Without it the runs are read-only.</summary>
    [Parameter] public bool CanRun { get; set; }
    /// <summary>
    /// Phase E's finance step: run the DSS comment sheets and settle what the funder answers. Its own right, apart from
    /// <see cref="CanAdjust"/>: finance runs a cycle far more often than it has any call on the plans behind it.
    /// </summary>
    [Parameter] public bool CanFinance { get; set; }
    /// <summary>Fix an imported line, or amend an issued one: change its plan, and give it its own amounts (Phase D).</summary>
    [Parameter] public bool CanAdjust { get; set; }
    /// <summary>Look at the comment sheets.</summary>
    [Parameter] public bool CanDss { get; set; }
    /// <summary>The DSS tab's "to process" count is loaded on the first visit to it rather than up front: a count that is
    /// looked at rarely is not worth a call when Invoices opens.</summary>
    private int? _dssToProcess;
    [Parameter] public bool CanDssSubmit { get; set; }
    [Parameter] public bool CanDssManage { get; set; }

    private CommentSheetsPane? _dss;
    private const string Note = "Runs that read \"Report\" overlap in period and cover the same claims more than once, so they show no figure under Invoiced; open one to read its own figures.";
    private const string EmptyNote = "New invoice run picks a funder stream and a period, and generates the lines for it. Nothing reaches the funder until it is invoiced under the number they issue.";

    private bool _allMonths;
    private string? _stream;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An open record takes the whole pane ahead of either list view. Each branch sits in its
        // own region, so each can number its frames from zero without clashing.
        if (_record is { } record)
        {
            builder.OpenRegion(0);
            RenderRecord(builder, record);
            builder.CloseRegion();
        }
        else if (View == "dss")
        {
            builder.OpenRegion(1);
            RenderDss(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(2);
            RenderRuns(builder);
            builder.CloseRegion();
        }

        // Errors from opening a run show below whichever view is on screen. OpenAsync clears the
        // message at the start of each attempt.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenComponent<DsStateInlineError>(3);
            builder.AddComponentParameter(4, "Title", "That did not go through");
            builder.AddComponentParameter(5, "Message", _error);
            builder.CloseComponent();
        }

        // The drawer is always in the tree and is given a null workflow when setup is closed. Only
        // the body depends on _setup.
        builder.OpenComponent<DsWorkflowDrawer>(6);
        builder.AddComponentParameter(7, "Workflow", _setup);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(body =>
        {
            if (_setup is { } flow)
            {
                body.OpenComponent<InvoiceRunBody>(9);
                body.AddComponentParameter(10, "Flow", flow);
                body.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderRecord(RenderTreeBuilder builder, InvoiceRunDetailDto record)
    {
        builder.OpenComponent<InvoiceRunRecordView>(0);
        builder.AddComponentParameter(1, "Record", record);
        builder.AddComponentParameter(2, "OnBack", EventCallback.Factory.Create(this, BackAsync));
        builder.AddComponentParameter(3, "InitialLeftOut", InitialLeftOut);
        builder.AddComponentParameter(4, "LeftOutChanged", EventCallback.Factory.Create<bool>(this, LeftOutChanged));
        builder.AddComponentParameter(5, "PrevRun", Neighbour(record, -1));
        builder.AddComponentParameter(6, "NextRun", Neighbour(record, 1));
        builder.AddComponentParameter(7, "OnOpenRun", EventCallback.Factory.Create<int>(this, OpenAsync));
        builder.AddComponentParameter(8, "CanRun", CanRun);
        builder.AddComponentParameter(9, "CanFinance", CanFinance);
        builder.AddComponentParameter(10, "CanAdjust", CanAdjust);
        builder.AddComponentParameter(11, "OnChanged", EventCallback.Factory.Create<InvoiceRunDetailDto>(this, RecordChangedAsync));
        builder.CloseComponent();
    }

    private void RenderDss(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CommentSheetsPane>(0);
        builder.AddComponentParameter(1, "CanSubmit", CanDssSubmit);
        builder.AddComponentParameter(2, "CanManage", CanDssManage);
        // The DSS pane reports its count here, and the view pill shows it. Before the first visit
        // it stays null, and the segment shows no count.
        builder.AddComponentParameter(3, "ToProcessChanged", EventCallback.Factory.Create<int?>(this, (int? n) => { _dssToProcess = n; }));
        // The sheets follow the same month as the runs, so stepping in either view moves both.
        builder.AddComponentParameter(4, "Month", _month);
        builder.AddComponentParameter(5, "Year", _year);
        builder.AddComponentParameter(6, "OnStep", EventCallback.Factory.Create<int>(this, StepAsync));
        builder.AddComponentParameter(7, "OnThisMonth", EventCallback.Factory.Create(this, ThisMonthAsync));
        builder.AddComponentParameter(8, "ViewTabs", ViewTabs);
        builder.AddComponentParameter(9, "StateChanged", EventCallback.Factory.Create(this, DssStateChanged));
        // Captured so the shell can reach the DSS pane through Dss while that view is on screen.
        builder.AddComponentReferenceCapture(10, pane => _dss = (CommentSheetsPane)pane);
        builder.CloseComponent();
    }

    private void RenderRuns(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rost pi-rost");

        builder.OpenComponent<RosterHeaderCard>(2);
        builder.AddComponentParameter(3, "DateLabel", _allMonths ? "All months" : MonthLabel(_month, _year));
        builder.AddComponentParameter(4, "PrevLabel", MonthName(-1));
        builder.AddComponentParameter(5, "NextLabel", MonthName(1));
        builder.AddComponentParameter(6, "Caption", RunsCaption);
        builder.AddComponentParameter(7, "Arrows", !_allMonths);
        builder.AddComponentParameter(8, "AwayFromToday", _allMonths || !IsThisMonth);
        builder.AddComponentParameter(9, "OnStep", EventCallback.Factory.Create<int>(this, StepAsync));
        builder.AddComponentParameter(10, "OnToday", EventCallback.Factory.Create(this, ThisMonthAsync));
        builder.AddComponentParameter(11, "Links", MonthLinks);
        builder.AddComponentParameter(12, "Right", WaitingRight);
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "dks");
        builder.AddAttribute(15, "data-compact", "1");
        builder.AddContent(16, ViewTabs);
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "dks-end");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "dks-row");
        builder.AddAttribute(21, "role", "tablist");
        builder.AddAttribute(22, "aria-label", "Funder stream");
        foreach (var stream in StreamTabs)
        {
            builder.OpenComponent<DsStripTab>(23);
            builder.AddComponentParameter(24, "Label", stream ?? "All");
            builder.AddComponentParameter(25, "On", _stream == stream);
            // The foreach variable is fresh on each pass, so each tab sets its own stream. Null
            // returns to All. If the chosen stream leaves the month, Shown goes empty while no tab
            // reads as on.
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, () => { _stream = stream; }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "body");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "card");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "pi-grid");
        builder.OpenComponent<DsDataGrid<InvoiceRunRow>>(33);
        builder.AddComponentParameter(34, "StateKey", "payments.invoices");
        builder.AddComponentParameter(35, "Columns", _columns);
        // Shown is rebuilt on each render from the month and stream filters. The grid's own search
        // and filters apply on top of it.
        builder.AddComponentParameter(36, "Rows", (IReadOnlyList<InvoiceRunRow>)Shown);
        builder.AddComponentParameter(37, "RowKey", new Func<InvoiceRunRow, object>(r => r.Id));
        builder.AddComponentParameter(38, "SearchPlaceholder", "Search a run, a funder number or a stream");
        builder.AddComponentParameter(39, "InitialSort", _initialSort);
        builder.AddComponentParameter(40, "OnRowClick", EventCallback.Factory.Create<InvoiceRunRow>(this, r => OpenAsync(r.Id)));
        builder.AddComponentParameter(41, "Loading", _loading);
        builder.AddComponentParameter(42, "Failure", FailureContent);
        builder.AddComponentParameter(43, "Note", Note);
        builder.AddComponentParameter(44, "TotalNote", _allMonths ? "invoice runs" : "invoice runs in " + MonthLabel(_month, _year));
        // An empty _rows means nothing was loaded at all. Otherwise the runs exist but fall
        // outside the month or stream.
        builder.AddComponentParameter(45, "EmptyTitle", _rows.Count == 0 ? "No invoice runs yet" : "No invoice runs this month");
        builder.AddComponentParameter(46, "EmptyNote", _rows.Count == 0 ? EmptyNote : "Step back a month, or pick All months, to find an earlier run.");
        builder.AddComponentReferenceCapture(47, grid => _grid = (DsDataGrid<InvoiceRunRow>)grid);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenRegion(48);
        RenderSide(builder);
        builder.CloseRegion();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The side panel beside the runs: the funder's file, the runs that need action, and the shown month's figures.</summary>
    private void RenderSide(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "hp pi-side");
        builder.AddAttribute(2, "data-c", "wide");
        builder.AddAttribute(3, "aria-label", "Side panel");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "hp-v");
        builder.AddAttribute(6, "data-sz", "panel");
        builder.AddMarkupContent(7, "<div class=\"hp-hd\"><div class=\"hp-hr\"><span class=\"hp-ttl\">Invoices</span></div></div>");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "hp-bd");

        // The results-file panel goes to users who may run invoices. A recorded file opens the
        // updated run and then reloads the list.
        if (CanRun)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "hp-card");
            builder.AddMarkupContent(12, "<div class=\"hp-ct\"><b>Funder's results file</b></div>");
            builder.OpenComponent<FunderFilePanel>(13);
            builder.AddComponentParameter(14, "OnRecorded", EventCallback.Factory.Create<InvoiceRunDetailDto>(this, FunderRecordedAsync));
            builder.AddComponentParameter(15, "OnSaved", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Read once, because the property rebuilds and re-sorts the whole list on each access. It
        // spans every loaded run, not only the shown month.
        var needs = NeedsAction;
        if (needs.Count > 0)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "hp-card");
            builder.AddAttribute(18, "data-t", "warn");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "hp-ct");
            builder.OpenElement(21, "b");
            builder.AddMarkupContent(22, "Needs action · ");
            builder.AddContent(23, needs.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "hp-sec");
            // At most eight rows are listed, and the rest are counted below. For example, 11
            // needing action shows eight plus "and 3 more".
            foreach (var (row, why) in needs.Take(8))
            {
                // Copied so each button's handler opens its own row.
                var id = row.Id;
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "class", "hp-row pi-need");
                builder.AddAttribute(29, "data-t", "warn");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(id)));
                builder.AddMarkupContent(31, "<i aria-hidden=\"true\"></i>");
                builder.OpenElement(32, "span");
                builder.AddContent(33, row.Reference);
                builder.AddMarkupContent(34, " · ");
                builder.AddContent(35, row.Stream);
                builder.OpenElement(36, "small");
                builder.AddContent(37, why);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(38, "<b></b>");
                builder.CloseElement();
            }
            if (needs.Count > 8)
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "hp-k");
                builder.AddContent(41, "and ");
                builder.AddContent(42, needs.Count - 8);
                builder.AddContent(43, " more");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "hp-card");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "hp-ct");
        builder.OpenElement(48, "b");
        builder.AddContent(49, _allMonths ? "Every month" : MonthLabel(_month, _year));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "hp-sec");
        // These figures follow the month and stream tabs, like the head line, not the whole load.
        SideFigure(builder, 52, "Runs", Shown.Count.ToString("N0"));
        SideFigure(builder, 53, "Lines", Shown.Sum(r => r.LinesSort).ToString("N0"));
        SideFigure(builder, 54, "Invoiced", FundingText.Cents(Shown.Sum(r => r.InvoicedSum)));
        SideFigure(builder, 55, "Left out", Shown.Sum(r => r.Source.LeftOutCount).ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>One figure row in the side panel's month card.</summary>
    private static void SideFigure(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        // The region keeps each figure's inner sequence numbers apart from those of its
        // neighbours.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hp-row");
        builder.AddMarkupContent(2, "<i aria-hidden=\"true\"></i>");
        builder.OpenElement(3, "span");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "b");
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    [Parameter] public EventCallback<bool> DssChanged { get; set; }

    private bool IsThisMonth => _month == DateTime.Today.Month && _year == DateTime.Today.Year;

    private static string MonthLabel(int month, int year) =>
        new DateTime(year, month, 1).ToString("MMMM yyyy", Raldalio.Core.NzCulture.Nz);

    private string MonthName(int delta)
    {
        // Stepping across a year edge gives the year too. From December 2024, +1 reads "January
        // 2025", while -1 reads just "November".
        var d = new DateTime(_year, _month, 1).AddMonths(delta);
        return d.Year == _year ? d.ToString("MMMM", Raldalio.Core.NzCulture.Nz) : d.ToString("MMMM yyyy", Raldalio.Core.NzCulture.Nz);
    }

    private async Task StepAsync(int delta)
    {
        // Stepping off "All months" lands back on the month last shown, without stepping.
        if (_allMonths) { _allMonths = false; return; }
        var d = new DateTime(_year, _month, 1).AddMonths(delta);
        (_month, _year) = (d.Month, d.Year);
        await Task.CompletedTask;
    }

    private Task ThisMonthAsync()
    {
        _allMonths = false;
        (_month, _year) = (DateTime.Today.Month, DateTime.Today.Year);
        return Task.CompletedTask;
    }

    /// <summary>The month a run belongs to: the month it was invoiced in, or the month it was made if it never was.</summary>
    private static DateTime MonthOf(InvoiceRunRow r) => r.Source.InvoicedAt ?? r.Source.GeneratedAt;

    /// <summary>Every loaded run, or the ones in the shown month.</summary>
    private List<InvoiceRunRow> InMonth => _allMonths ? _rows : _rows.Where(r => { var m = MonthOf(r); return m.Month == _month && m.Year == _year; }).ToList();

    /// <summary>The rows after the front-panel stream tab: one tab per stream that has a run in the month.</summary>
    private List<InvoiceRunRow> Shown => _stream is null ? InMonth : InMonth.Where(r => r.Stream == _stream).ToList();

    /// <summary>The stream tabs: "All", then each stream in the month, by name.</summary>
    private IReadOnlyList<string?> StreamTabs
    {
        get
        {
            // Null stands for "All" and always sits first. Streams are compared case-sensitively
            // for Distinct but sorted ignoring case.
            var streams = InMonth.Select(r => r.Stream).Distinct().OrderBy(x => x, System.StringComparer.OrdinalIgnoreCase).Cast<string?>().ToList();
            streams.Insert(0, null);
            return streams;
        }
    }

    /// <summary>The head line: how many runs, and what they come to. Said for the filtered month, not the loaded year.</summary>
    private string RunsCaption => Shown.Count == 0 ? "No runs" : $"{Shown.Count:N0} {(Shown.Count == 1 ? "run" : "runs")} · {FundingText.Cents(Shown.Sum(r => r.InvoicedSum))} invoiced";

    private RenderFragment MonthLinks => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pi-links");
        if (_allMonths || !IsThisMonth)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "tlink");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ThisMonthAsync));
            builder.AddContent(6, "Go to today");
            builder.CloseElement();
        }
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "tlink");
        builder.AddAttribute(10, "data-on", _allMonths ? "1" : "0");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _allMonths = !_allMonths; }));
        builder.AddContent(12, _allMonths ? "One month" : "All months");
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>Runs a funder is waiting on: still a draft, half matched, or issued and nothing back yet.</summary>
    private List<(InvoiceRunRow Row, string Why)> NeedsAction => _rows
        .Select(r => (Row: r, Why: r.Source.Status switch
        {
            InvoiceRunStatus.Draft => "A draft, not invoiced yet",
            InvoiceRunStatus.PartiallyPaid => "Some lines not matched to the funder's file",
            InvoiceRunStatus.Issued when r.Source.TakesFunderFile => "Waiting on the funder's results file",
            _ => null,
        }))
        .Where(x => x.Why is not null).OrderByDescending(x => MonthOf(x.Row)).Select(x => (x.Row, x.Why!)).ToList();

    // What the head line waits on. The same test NeedsAction reads, counted whole rather than listed, so the line
    // and the "needs action" list cannot disagree.
    private int Waiting => _rows.Count(r => r.Source.Status == InvoiceRunStatus.Issued && r.Source.TakesFunderFile);

    /// <summary>
    /// Null leaves the header's right side empty when nothing is waiting.
    /// </summary>
    private RenderFragment? WaitingRight => Waiting == 0
        ? null
        : builder =>
        {
            builder.OpenComponent<DsChip>(0);
            builder.AddComponentParameter(1, "Label", $"{Waiting} waiting");
            builder.AddComponentParameter(2, "Tone", "good");
            builder.CloseComponent();
            builder.AddMarkupContent(3, "<span class=\"ds-datebar-k\">on the funder's answer</span>");
        };

    // The pill over the pane that has the rows (runs against DSS sheets), but only when the assignment grants both:
    // a user with either grant sees a one-segment control that switches nothing, so no pill is drawn.
    private RenderFragment? ViewTabs => ShowsBoth ? builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dks-row");
        builder.AddAttribute(2, "role", "tablist");
        builder.AddAttribute(3, "aria-label", "Invoices");
        foreach (var v in Views)
        {
            var key = v.Key;
            builder.OpenComponent<DsStripTab>(4);
            builder.AddComponentParameter(5, "Label", v.Label);
            builder.AddComponentParameter(6, "Count", v.Count is { } c ? c.ToString("N0") : null);
            builder.AddComponentParameter(7, "On", View == key);
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, () => PickViewAsync(key)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    } : null;

    /// <summary>Raised when the DSS pane reports a change of state, so the shell can follow it.</summary>
    [Parameter] public EventCallback DssStateChangedCallback { get; set; }

    private Task DssStateChanged() => DssStateChangedCallback.InvokeAsync();

    /// <summary>The DSS pane, or null when the Invoice-runs view has it: the shell forwards its toolbar controls here only.</summary>
    public CommentSheetsPane? Dss => View == "dss" ? _dss : null;

    /// <summary>Both panes are open to this user, so the detail header carries the two-way tab pill.</summary>
    private bool ShowsBoth => CanReadRuns && CanDss;

    /// <summary>Which pane shows: Invoice runs unless that grant is absent, else DSS sheets.</summary>
    private string View => CanReadRuns || !CanDss ? (CanDss ? _view : "runs") : "dss";

    /// <summary>Whether the DSS pane is on screen, for the shell's handler-key check (the key only claims Posted while it is).</summary>
    public bool OnDss => View == "dss";

    /// <summary>
    /// Rebuilt on each access. The runs count follows the month filter but not the stream tab.
    /// </summary>
    private IReadOnlyList<ViewSeg> Views => new[]
    {
        new ViewSeg("runs", "Invoice runs", InMonth.Count),
        new ViewSeg("dss", "DSS sheets", _dssToProcess),
    };

    private async Task PickViewAsync(string view)
    {
        // Picking the open view again does nothing and raises no DssChanged.
        if (view == _view) { return; }
        _view = view;
        // Going to DSS drops "All months": the sheets are read one month at a time.
        if (view == "dss") { _allMonths = false; }
        await DssChanged.InvokeAsync(view == "dss");
    }

    private async Task FunderRecordedAsync(InvoiceRunDetailDto run)
    {
        await ShowAsync(run);
        await LoadAsync();
    }

    [Parameter] public int? InitialRun { get; set; }
    /// <summary>A record is on screen (or has left it): the masthead's Export takes the place of the action the record brought.</summary>
    [Parameter] public EventCallback<int?> RunChanged { get; set; }
    private int? _placeRun;

    /// <summary>The write-off view's toggle, where it is on screen, mirrored to the URL; and applied when the place says it.</summary>
    [Parameter] public bool InitialLeftOut { get; set; }
    [Parameter] public EventCallback<bool> LeftOutChanged { get; set; }

    /// <summary>Holds the record in the place as well as this component: the component is disposed when tab content swaps, so the screen re-finds it from the place on the way back.</summary>
    private async Task ShowAsync(InvoiceRunDetailDto? run)
    {
        _record = run;
        var id = run?.Run.Id;
        // The same run shown again, for example after a step reloads it, is not announced again.
        // This keeps RunChanged from firing on every refresh and the place from bouncing back
        // through InitialRun.
        if (id == _placeRun) { return; }

        // Recorded before the callback, so the parameter pass the callback may cause finds
        // InitialRun equal to _placeRun and leaves the record alone.
        _placeRun = id;
        await RunChanged.InvokeAsync(id);
    }

    private async Task BackAsync()
    {
        // Close renders at once. ShowAsync(null) then clears the place unless it already held no
        // run.
        Close();
        await ShowAsync(null);
    }

    [Parameter] public EventCallback<bool> SetupChanged { get; set; }
    [Inject] private EvtaRel.UI.Services.SaveStatus.SaveStatusState SaveStatus { get; set; } = default!;

    public async Task OpenSetupAsync()
    {
        // Switches back to runs first, so setup is never layered over the DSS pane. Then any open
        // record is cleared and announced.
        if (_view != "runs") { await PickViewAsync("runs"); }
        await ShowAsync(null);

        var flow = new InvoiceRunWorkflow(Api, SaveStatus);
        // The workflow's events may be raised off the renderer's context, so every handler goes
        // back through InvokeAsync.
        flow.Changed += () => InvokeAsync(StateHasChanged);
        flow.Saved += id => InvokeAsync(async () =>
        {
            // A draft that was kept opens itself; a finished run that had to be issued, or saved against a funder
            // that answers, goes to its record, because the page is the work.
            if (flow.Made is { } made) { await ShowAsync(made); }
            await LoadAsync();
        });
        flow.Closed += () => InvokeAsync(async () =>
        {
            // Cleared before telling the shell, so SetupOpen already reads false when the shell
            // reacts.
            _setup = null;
            await SetupChanged.InvokeAsync(false);
            StateHasChanged();
        });
        // Set before SetupChanged(true), so the shell sees SetupOpen as true when it hides the
        // pane.
        _setup = flow;
        // The pane withdraws for the detail workspace to take its place at this slot.
        await SetupChanged.InvokeAsync(true);
        StateHasChanged();
        // The workflow starts with a stream already picked, after the drawer has rendered.
        await flow.PickAsync(Raldalio.Core.Enums.InvoiceStream.NationalProgramme);
    }

    /// <summary>
    /// Whether the setup workspace is open (or being opened), so the shell hides the pane and its toolbar while it
    /// shows, the way Activities lets its drawer cover the detail.
    /// </summary>
    public bool SetupOpen => _setup is not null;

    /// <summary>
    /// A step inside the record hands back the updated run. The run is shown at once and the list
    /// refreshed, so the list's status and the neighbours follow it.
    /// </summary>
    private async Task RecordChangedAsync(InvoiceRunDetailDto run)
    {
        await ShowAsync(run);
        await LoadAsync();
    }

    /// <summary>The run the record's step <paramref name="step"/> away from it moves to, in the order the pane lists runs in (period, then run), among the same stream; null at an edge.</summary>
    private InvoiceRunDto? Neighbour(InvoiceRunDetailDto record, int step)
    {
        // The order is period, then id. It can differ from the grid's current sort, which the user
        // may change.
        var same = _rows.Select(r => r.Source).Where(r => r.Stream == record.Run.Stream)
            .OrderBy(r => r.PeriodStart).ThenBy(r => r.Id).ToList();
        var at = same.FindIndex(r => r.Id == record.Run.Id);
        // Checks both edges of the list. For example, with three runs in the stream and the record
        // at index 2, step +1 gives 3, which is past the end, so it returns null. A record not
        // among the loaded rows (at -1) has no neighbours.
        return at >= 0 && at + step >= 0 && at + step < same.Count ? same[at + step] : null;
    }

    /// <summary>The masthead export, built only when the pane is at rest on the list, not holding an open record.</summary>
    public CsvExport? BuildExport() => _record is null && View == "runs"
        ? _grid?.BuildExport(_allMonths ? "Invoice runs" : "Invoice runs " + MonthLabel(_month, _year))
        : null;

    private RenderFragment? FailureContent => _failure is not null
        ? builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The invoice runs did not load");
            builder.AddComponentParameter(2, "Message", _failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "pctl");
                content.AddAttribute(6, "type", "button");
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        : null;

    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// A refresh asked for by the freshness pill runs off the usual event path, so it re-renders
    /// through InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync() { await LoadAsync(); await InvokeAsync(StateHasChanged); }

    protected override async Task OnParametersSetAsync()
    {
        // Registers with the freshness tracker once per component instance, and Dispose releases
        // it. The tracker may be absent, and then no registration happens.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // _appliedVersion starts at -1, so the first parameter pass always loads. After that a
        // reload happens only when the shell raises Version, not on every parameter change.
        if (_appliedVersion == Version) return;
        _appliedVersion = Version;
        await LoadAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render, so the guard is what stops it looping. ShowAsync keeps
        // _placeRun in step with the open record, so this only acts when the place's run differs
        // from the one last shown or announced.
        if (InitialRun == _placeRun) { return; }

        // Set before opening, so a second render while the fetch is still pending does not start
        // the same fetch again.
        _placeRun = InitialRun;
        if (InitialRun is { } id) { await OpenAsync(id); }
        else if (_record is not null) { Close(); }
    }

    private async Task LoadAsync()
    {
        // A user without the runs grant never calls the API. _rows then stays empty and no count
        // is reported.
        if (!CanReadRuns) return;
        // The spinner shows until the kept load settles. The finally clears it even if the kept
        // value arrives first.
        _loading = new GridLoading("Loading the invoice runs"); _failure = null; StateHasChanged();
        try
        {
            // The kept store may answer from an earlier visit before the API returns, so this
            // callback can apply rows more than once per load.
            await Kept.RunAsync("payments.invoices", () => Api.GetInvoiceRunsAsync(), async runs =>
            {
                _rows = runs.Select(r => new InvoiceRunRow(r)).ToList();
                // The DSS tab's "to process" count comes from the DSS pane, not this call: an invoice-runs
                // user need not hold the comment-sheet grant.
                _freshnessSource?.Loaded();
                // Both counts are the whole load, not the shown month.
                await CountChanged.InvokeAsync((_rows.Count, _rows.Count));
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex) { _rows = []; _failure = ex.ToUserMessage(); await CountChanged.InvokeAsync((null, null)); }
        finally { _loading = null; StateHasChanged(); }
    }

    public async Task OpenAsync(int id)
    {
        _error = null;
        // A missing run is reported as an error, and any open record stays as it was.
        try { var full = await Api.GetInvoiceRunAsync(id); if (full is null) { _error = "That invoice run could not be opened."; return; } await ShowAsync(full); }
        catch (Exception ex) { _error = ex.ToUserMessage(); }
        finally { StateHasChanged(); }
    }

    /// <summary>
    /// Only clears the record locally. BackAsync goes on to announce it through ShowAsync.
    /// </summary>
    public void Close() { _record = null; StateHasChanged(); }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    /// <summary>Whether the caller may read the invoices; the component renders nothing for a user who may not (the pushed rail entry is already gone).</summary>
    [Parameter] public bool CanReadRuns { get; set; } = true;

    /// <summary>Which pane is open within the shell: "runs" (the invoice runs) or "dss" (comment sheets for DSS). One component each stays in the tree so switching panes keeps their loaded lists.</summary>
    private string _view = "runs";

    // The month the invoice-runs list and its front panel summarise, so the page opens on this month rather than
    // every run ever cut. Step back to reach earlier ones; "All months" restores the whole list.
    private int _month = DateTime.Today.Month;
    private int _year = DateTime.Today.Year;

    private List<InvoiceRunRow> _rows = new();
    private int _appliedVersion = -1;

    private static readonly GridSort _initialSort = new("period", true);

    /// <summary>
    /// Static and shared by every instance, so no column may capture instance state. Each one reads
    /// only the row.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceRunRow>> _columns =
    [
        new() { Key = "ref", Label = "Invoice run", Width = "200px", Value = r => r.Reference, Sub = r => r.ReferenceSub, Mono = true, Noun = "invoice run", SortValue = r => r.Reference, SortLabels = ("oldest first", "newest first") },
        new() { Key = "stream", FilterSection = "Money", Label = "Stream", Width = "150px", Value = r => r.Stream, Filter = true, Groupable = true, Noun = "stream", AllLabel = "Any stream" },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "190px", Value = r => r.Status, Filter = true, Groupable = true, Noun = "status", AllLabel = "Any status",
            Render = row => builder =>
            {
                builder.OpenComponent<DsStatusDot>(0);
                builder.AddComponentParameter(1, "Tone", FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(2, "Label", row.Status);
                builder.CloseComponent();
            },
        },
        new() { Key = "lines", Label = "Lines", Width = "120px", Value = r => r.Lines, Sub = r => r.LinesSub, Align = "end", Mono = true, Noun = "line count", SortValue = r => r.LinesSort, SortLabels = ("fewest first", "most first"), Sum = true, SumLabel = "lines", SumValue = r => r.LinesSort, SumFormat = n => n.ToString("N0") },
        new()
        {
            Key = "invoiced", FilterSection = "Money", Label = "Invoiced", Width = "170px", Value = r => r.Invoiced, Align = "end", Mono = true, Noun = "invoiced total",
            SortValue = r => r.InvoicedSort, SortLabels = ("smallest first", "largest first"),
            // Narrowed to a range, so the draft cell's dash (which only means it is not known yet) matches nothing.
            FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number, RangeValue = r => r.CarriesInvoiced ? r.InvoicedSort : null,
            // Card money: a draft's zero is real, so it sums.
            Sum = true, SumLabel = "invoiced", SumValue = r => r.InvoicedSum, SumFormat = n => FundingText.Cents(n),
            // The dash is not a zero: a draft has nothing invoiced yet, so it earns no red.
            Render = row => builder =>
            {
                builder.OpenElement(0, "span");
                // Runs with no invoiced figure get the muted style. Runs that carry one get no
                // extra class.
                builder.AddAttribute(1, "class", row.CarriesInvoiced ? string.Empty : "fp-k");
                builder.AddContent(2, row.Invoiced);
                builder.CloseElement();
            },
        },
        new() { Key = "period", FilterSection = "When", Label = "Period", Width = "180px", Value = r => r.Period, Mono = true, Tone = "muted", Noun = "period", SortValue = r => r.PeriodSort, FilterKind = GridFilterKind.Range, RangeValue = r => r.PeriodSort == 0 ? null : r.PeriodSort },
        new() { Key = "on", FilterSection = "When", Label = "Invoiced on", Width = "205px", Value = r => r.InvoicedOn, Sub = r => r.InvoicedOnSub, Mono = true, Tone = "muted", Noun = "invoice date", SortValue = r => r.InvoicedOnSort, FilterKind = GridFilterKind.Range, RangeValue = r => r.InvoicedOnSort == 0 ? null : r.InvoicedOnSort },
        GridColumn<InvoiceRunRow>.RecordId(r => r.Id),
    ];

    /// <summary>One segment of the pane control: its label and, where it counts a list, that count.</summary>
    private sealed record ViewSeg(string Key, string Label, int? Count);
}
