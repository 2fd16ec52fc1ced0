/*
 * Shows the accident and incident reports that can be linked to one leave record and lets a writer
 * link one or start a new one. OnParametersSetAsync reads the list through ReadAsync when the
 * record or the After token changes, and the cascading FreshnessTracker calls RefreshForPillAsync
 * to read it again on each tick. LinkAsync and StartAsync both go through SetAsync, which sends
 * one LeaveReportRequest and takes the reply's list, problem text and started report id. _reports,
 * _failure and _busy are shared by all of these paths and by BuildRenderTree. _busy keeps a tick
 * from reading over a request that is still running.
 */
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>The accident and incident reports a leave record can be linked to. Everything
/// here comes from the server (<c>Api</c>); none of it is premade.
/// <para>There is no Refresh button: the <see cref="FreshnessTracker"/> re-reads this list
/// on its own tick.</para></summary>
public class PfLeaveReportPart : ComponentBase, IDisposable
{
    /// <summary>
    /// Shown when the server returns a list with no reports at all.
    /// </summary>
    public const string NoneWords = "No accident or incident reports to link yet. Start one below, or ask whoever wrote it to send it.";

    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    [Parameter, EditorRequired] public int RecordId { get; set; }
    [Parameter] public bool Writing { get; set; }

    /// <summary>The report to take over, by id.</summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    /// <summary>Whatever changed in the record since this card was last read, so the
    /// reports are read again.</summary>
    [Parameter] public object? After
    {
        get;
        set;
    }
    /// <summary>
    /// The After value seen on the last parameter pass, compared by reference so that only a new
    /// object forces a read.
    /// </summary>
    object? _after;

    /// <summary>The record's own freshness tracker, if it has one: each tick re-reads the
    /// leave's reports.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Set on the first parameter pass when a tracker cascades, and disposed with the component so
    /// the tracker stops calling back.
    /// </summary>
    FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-leave");
        builder.AddAttribute(2, "aria-live", "polite");
        // A failure shows above the list, and any list read earlier stays visible under it.
        if (_failure is { } failure)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "pf-note");
            builder.AddAttribute(5, "role", "alert");
            builder.AddContent(6, failure);
            builder.CloseElement();
        }
        // With no list yet, the reading note shows only while there is no failure. A failed first
        // read therefore shows the alert alone.
        if (_reports == null)
        {
            if (_failure == null)
            {
                builder.AddMarkupContent(7, "<p class=\"pf-note\" role=\"status\">Reading the reports…</p>");
            }
        }
        else
        {
            // Only the first linked report counts. It drives the "not filed" warning here and
            // hides the start buttons below.
            var linked = _reports.Reports.FirstOrDefault(r => r.Linked);
            // The warning needs a linked report whose Filed is false. With no linked report, or a
            // filed one, nothing is shown.
            if (linked is { Filed: false })
            {
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "pf-note");
                builder.AddAttribute(10, "role", "note");
                builder.AddMarkupContent(11, "<b>The report is not filed yet.</b> Finish and send ");
                builder.AddContent(12, linked.Reference ?? "the report");
                builder.AddContent(13, " before the leave can be approved.");
                builder.CloseElement();
            }
            if (_reports.Reports.Count == 0)
            {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "pf-note");
                builder.AddContent(16, NoneWords);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(17, "ul");
                builder.AddAttribute(18, "class", "pf-leave-list");
                builder.AddAttribute(19, "aria-label", "Accident and incident reports");
                foreach (var report in _reports.Reports)
                {
                    builder.OpenElement(20, "li");
                    builder.AddAttribute(21, "class", "pf-leave-row");

                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "type", "button");
                    builder.AddAttribute(24, "class", "pf-recent-row");
                    // The lambda captures this iteration's report, so each row opens its own id
                    // through OnOpen.
                    builder.AddAttribute(25, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(report.Id)));
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "pf-recent-ref");
                    // Reports with no reference are named by their type name instead.
                    builder.AddContent(28, report.Reference ?? report.TypeName);
                    builder.AddContent(29, report.Linked ? " (linked)" : "");
                    builder.CloseElement();
                    builder.AddMarkupContent(30, "\r\n ");
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "pf-meta");
                    // Empty or null parts are dropped before joining. For example, type
                    // "Accident", a date, no detail and status "Draft" give "Accident · <date> ·
                    // Draft", with the date in whatever form PfRules.Date returns.
                    builder.AddContent(33, string.Join(" · ",
                        new[] { report.TypeName, PfRules.Date(report.Day), report.Detail, report.Status }
                            .Where(s => !string.IsNullOrEmpty(s))));
                    builder.CloseElement();
                    builder.CloseElement();

                    // A row's Link button needs all three: the card is writing, the server says
                    // linking is allowed, and this report is not already the linked one.
                    if (Writing && _reports.CanLink && !report.Linked)
                    {
                        builder.OpenElement(34, "button");
                        builder.AddAttribute(35, "type", "button");
                        builder.AddAttribute(36, "class", "pf-btn");
                        builder.AddAttribute(37, "data-kind", "secondary");
                        // Disabled while SetAsync runs, so a second request cannot start before
                        // the first reply is in.
                        builder.AddAttribute(38, "disabled", _busy);
                        builder.AddAttribute(39, "aria-label", "Link " + (report.Reference ?? report.TypeName) + " to this leave");
                        builder.AddAttribute(40, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => LinkAsync(report.Id)));
                        builder.AddContent(41, "Link this report");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // The start buttons show only while no report is linked. Once a link exists they
            // disappear.
            if (Writing && _reports.CanLink && linked == null)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "pf-act-foot");
                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "type", "button");
                builder.AddAttribute(46, "class", "pf-btn");
                builder.AddAttribute(47, "data-kind", "plain");
                builder.AddAttribute(48, "disabled", _busy);
                builder.AddAttribute(49, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => StartAsync("accident")));
                builder.AddContent(50, "Start an accident report");
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n ");
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "class", "pf-btn");
                builder.AddAttribute(55, "data-kind", "plain");
                builder.AddAttribute(56, "disabled", _busy);
                builder.AddAttribute(57, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => StartAsync("incident")));
                builder.AddContent(58, "Start a client incident report");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Decides whether the list must be read again. A RecordId of zero or less never reads. A read
    /// happens when the record differs from the one last read, or when After is a new non-null
    /// object. Otherwise nothing is reread.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // A no-op when no tracker is cascading.
        _freshnessSource ??= Freshness?.Register(() => RefreshForPillAsync());

        if (RecordId <= 0)
        {
            return;
        }
        // For example, if After goes from object A to a new object B, changed is true. Passing A
        // again, or null, leaves changed false.
        var changed = After != null && !ReferenceEquals(After, _after);
        _after = After;
        // _readFor starts at 0 and records below 1 return early, so the first positive RecordId
        // always reads.
        if (_readFor == RecordId && !changed)
        {
            return;
        }
        _readFor = RecordId;
        await ReadAsync();
    }

    /// <summary>
    /// The record whose reports were last asked for. It is set before the await, so a parameter
    /// pass during the read does not start a second read for the same record.
    /// </summary>
    int _readFor;

    /// <summary>The <see cref="FreshnessSource"/>'s refresher. A no-op while a Start or Link
    /// is still carrying; a failure is <see cref="ReadAsync"/>'s to show.</summary>
    async Task RefreshForPillAsync()
    {
        // While a request is running, its reply owns _reports, so the tick is skipped rather than
        // overwriting it with an older read.
        if (_busy || RecordId <= 0)
        {
            return;
        }
        await ReadAsync();
        // The tick does not come from a UI event, so the component is told to re-render through
        // its dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    async Task ReadAsync()
    {
        try
        {
            // A null reply becomes an empty DTO, which ends the card's reading state instead of
            // leaving it waiting.
            _reports = await Api.GetLeaveReportsAsync(RecordId) ?? new LeaveReportsDto();
            _failure = null;
            // Deliberately in the try: a failed read does not report the list as current.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // The previous _reports is left in place, so the list read before stays shown under
            // the message.
            _failure = "The reports could not be read: " + ex.ToClause();
        }
    }

    LeaveReportsDto? _reports;
    string? _failure;
    bool _busy;

    // One asker for both the start and the link, so neither grows its own.
    Task LinkAsync(int reportId) => SetAsync(new LeaveReportRequest { ReportId = reportId });

    Task StartAsync(string typeKey) => SetAsync(new LeaveReportRequest { TypeKey = typeKey });

    async Task SetAsync(LeaveReportRequest request)
    {
        // Clearing the old failure first means only this request's outcome is shown.
        _busy = true;
        _failure = null;
        try
        {
            var reply = await Api.SetLeaveReportAsync(RecordId, request);
            // The reply can carry a problem, a fresh list and a started id together. Each part is
            // applied on its own, so a problem does not discard a fresh list.
            if (reply.Problem is { } problem)
            {
                _failure = problem;
            }
            if (reply.Reports is { } fresh)
            {
                _reports = fresh;
            }
            // A newly started report is handed to OnOpen right away, while _busy is still set.
            if (reply.StartedId is { } key)
            {
                await OnOpen.InvokeAsync(key);
            }
        }
        catch (Exception ex)
        {
            // API errors show their own message. Any other exception gets a fixed sentence saying
            // nothing changed.
            _failure = ex is ApiException ? ex.Message : "The server did not answer. Nothing was changed.";
        }
        finally
        {
            // Always reset, even after a failure, so the buttons become enabled again.
            _busy = false;
        }
    }
}
