/*
 * Shows the accident and incident reports for one leave request and lets a permitted viewer link
 * one or start a new one. OnParametersSetAsync reads the reports through the API client whenever
 * the request id changes or the caller passes a new After object, and BuildRenderTree draws them
 * from the stored result. LinkAsync and StartAsync both go through SetAsync, which sends the
 * change, takes the returned list as the new state and opens a started report through OnOpen. A
 * cascaded freshness tracker can also ask for a re-read, which is skipped while a change is being
 * sent. The _busy and _failure fields are shared by all these paths.
 */
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The accident and incident reports a leave request can be linked to: each report's reference
/// or type, the day, its detail and status, and whether it is the linked one. A manager may link
/// a report, or start an accident or client incident report when none is linked yet.
///
/// Takes: RecordId - the leave request. Writing - whether the viewer may link one or start one.
///        OnOpen - opens the report, so the caller can show it.
/// </summary>
public class FormLeaveReportPart : ComponentBase, IDisposable
{
    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-lv");
        builder.AddAttribute(2, "aria-live", "polite");
        // A failure message is shown above whatever else is drawn. A failed read leaves the
        // earlier list in place, so old reports can appear under the error.
        if (_failure is { } failure)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "fm-lv-bad");
            builder.AddAttribute(5, "role", "alert");
            builder.AddContent(6, failure);
            builder.CloseElement();
        }
        if (_reports is null)
        {
            // The loading text appears only while nothing has been read and no failure is held, so
            // a failed first read shows just the error.
            if (_failure is null)
                builder.AddMarkupContent(7, "<span class=\"fm-k\" role=\"status\">Reading the reports…</span>");
        }
        else
        {
            // Only the first linked report counts. Its presence decides both the "not filed" note
            // and whether the start buttons appear further down.
            var linked = _reports.Reports.FirstOrDefault(r => r.Linked);
            if (linked is not null && !linked.Filed)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "fm-lv-call");
                builder.AddAttribute(10, "role", "note");
                builder.AddMarkupContent(11, "<b>The report is not filed yet</b>\n");
                builder.OpenElement(12, "span");
                builder.AddContent(13, "Finish and send ");
                // When the linked report has no reference, the sentence reads "Finish and send the
                // report before…".
                builder.AddContent(14, linked.Reference ?? "the report");
                builder.AddContent(15, " before the leave can be approved.");
                builder.CloseElement();
                builder.CloseElement();
            }
            if (_reports.Reports.Count == 0)
            {
                builder.AddMarkupContent(16, "<span class=\"fm-k\">No accident or incident reports to link yet. Start one, or ask whoever wrote it to send it.</span>");
            }
            else
            {
                builder.OpenElement(17, "ul");
                builder.AddAttribute(18, "class", "fm-lv-reports");
                builder.AddAttribute(19, "aria-label", "Accident and incident reports");
                foreach (var report in _reports.Reports)
                {
                    builder.OpenElement(20, "li");
                    builder.AddAttribute(21, "class", "fm-lv-report");
                    builder.AddAttribute(22, "data-on", report.Linked ? "1" : "0");

                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "fm-lv-top");
                    builder.OpenElement(25, "button");
                    builder.AddAttribute(26, "type", "button");
                    builder.AddAttribute(27, "class", "fm-lnk");
                    builder.AddAttribute(28, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(report.Id)));
                    builder.AddContent(29, report.Reference ?? report.TypeName);
                    builder.CloseElement();
                    if (report.Linked)
                    {
                        builder.OpenComponent<DsChip>(30);
                        builder.AddComponentParameter(31, "Label", "Linked");
                        builder.AddComponentParameter(32, "Tone", "good");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(33, "\n");

                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "fm-k");
                    // Empty or null parts are dropped before joining. For example, a type, a day
                    // and a status with no detail give three pieces joined by " · ", with no
                    // doubled separator.
                    var parts = new[] { report.TypeName, FormThreadWords.Day(report.Day), report.Detail, report.Status };
                    builder.AddContent(36, string.Join(" · ", parts.Where(s => !string.IsNullOrEmpty(s))));
                    builder.CloseElement();

                    // A link button appears only on reports that are not yet linked, and only when
                    // the viewer is writing and the server allows linking.
                    if (Writing && _reports.CanLink && !report.Linked)
                    {
                        builder.OpenElement(37, "button");
                        builder.AddAttribute(38, "type", "button");
                        builder.AddAttribute(39, "class", "fm-btn");
                        // While a change is being sent, every action button is disabled, so a
                        // second click cannot send a competing request.
                        builder.AddAttribute(40, "disabled", _busy);
                        builder.AddAttribute(41, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => LinkAsync(report.Id)));
                        builder.AddContent(42, "Link this report");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Start buttons appear only when no report is linked. Once a report is linked, whether
            // linked here or started, these buttons are no longer drawn.
            if (Writing && _reports.CanLink && linked is null)
            {
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "fm-lv-acts");
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "type", "button");
                builder.AddAttribute(47, "class", "fm-btn");
                builder.AddAttribute(48, "disabled", _busy);
                builder.AddAttribute(49, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => StartAsync("accident")));
                builder.AddContent(50, "Start an accident report");
                builder.CloseElement();
                builder.AddMarkupContent(51, "\n");
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "class", "fm-btn");
                builder.AddAttribute(55, "disabled", _busy);
                builder.AddAttribute(56, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => StartAsync("incident")));
                builder.AddContent(57, "Start a client incident report");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>Own the subscription</summary>
    public void Dispose() => _freshnessSource?.Dispose();
    /// <summary>
    /// The freshness tracker asks for a re-read: the reports are read again unless a change is
    /// under way, and the part is redrawn.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // This is skipped while a link or start is being sent, so a background re-read cannot
        // overwrite the list SetAsync is about to set. It is also skipped before a real request id
        // is known.
        if (_busy || RecordId <= 0) return;
        await ReadAsync();
        // The tracker calls from outside Blazor's own event flow, so the redraw is marshalled
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>The leave request whose reports these are</summary>
    [Parameter, EditorRequired] public int RecordId { get; set; }
    /// <summary>The viewer may link and start reports</summary>
    [Parameter] public bool Writing { get; set; }
    /// <summary>A report was opened, a new one among them</summary>
    [Parameter] public object? After { get; set; }
    /// <summary>
    /// A value the caller changes to have the reports read again; a different instance re-reads,
    /// the same one does not.
    /// </summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }
    /// <summary>Where it rereads with a sheet open (null outside a sheet)</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// The last After object seen. It is compared by reference, so a new read is triggered only by
    /// handing over a different instance.
    /// </summary>
    private object? _after;
    /// <summary>
    /// The registration with the freshness tracker. It is made once and released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // The ??= keeps a single registration. When no tracker cascades, this stays null and the
        // attempt is repeated on each parameter set.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (RecordId <= 0) return;
        // Reread only when another request is shown OR the caller hands a new After value.
        var afterChanged = After is not null && !ReferenceEquals(After, _after);
        // The stored value is updated even when After is null. A later non-null object therefore
        // counts as changed, even if it is the same one that was passed before the null.
        _after = After;
        // For example, if id 7 is already read, passing id 7 with the same After object returns
        // here. Passing id 7 with a new After object, or passing id 8, reads again.
        if (_readFor == RecordId && !afterChanged) return;
        // The id is recorded before the await, so a parameter set arriving during the read for the
        // same id does not start a second read.
        _readFor = RecordId;
        await ReadAsync();
    }

    private LeaveReportsDto? _reports;
    private int _readFor;

    private async Task ReadAsync()
    {
        try
        {
            // A null reply is treated as an empty list that cannot be linked. The part then shows
            // the "no reports" text and no start buttons.
            _reports = await Api.GetLeaveReportsAsync(RecordId)
                       ?? new LeaveReportsDto { Reports = [], CanLink = false };
            _failure = null;
            // The tracker is told the data is fresh only after a successful read, never after a
            // failure.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = $"The reports could not be read: {ex.ToClause()}"; }
    }

    private Task LinkAsync(int reportId) => SetAsync(new LeaveReportRequest { ReportId = reportId });

    private Task StartAsync(string typeKey) => SetAsync(new LeaveReportRequest { TypeKey = typeKey });

    private async Task SetAsync(LeaveReportRequest request)
    {
        // Because the click callbacks are created with this component as the receiver, the part
        // redraws when the call first yields, so the disabled state and cleared error show during
        // the send.
        _busy = true;
        _failure = null;
        try
        {
            var result = await Api.SetLeaveReportAsync(RecordId, request);
            // The reply can carry a problem and a new list together. Both are applied, so the
            // updated list shows with the message.
            if (result.Problem is { } problem) _failure = problem;
            if (result.Reports is { } reports) _reports = reports;
            // A newly started report is opened straight away through the caller's OnOpen.
            if (result.StartedId is { } id) await OnOpen.InvokeAsync(id);
        }
        catch (Exception ex) { _failure = ex is ApiException api ? api.Message : "The server did not answer. Nothing was changed."; }
        finally { _busy = false; }
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    private string? _failure;
    private bool _busy;
}
