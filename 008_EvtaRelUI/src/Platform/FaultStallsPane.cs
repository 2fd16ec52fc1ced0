/*
 * Shows the server's recorded query-performance stalls, either as a sortable, filterable list or
 * as one opened stall with its facts, processlist snapshots, affected routes and review state. The
 * render tree picks between the two by whether _record is set. OnInitializedAsync registers with
 * the cascading freshness tracker and loads the list, and OnParametersSetAsync opens whatever
 * stall id the parent passes in. Opening a stall writes the new id back to the parent through
 * OnOpenIdChanged, and Back writes null. A refresh or a successful review reloads the open stall
 * without announcing it and reloads the list.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net;

namespace EvtaRel.UI.Platform;

/// <summary>
/// Stalls — every query-performance stall the server recorded, newest first. A row opens into the stall itself:
/// its facts, the snapshots of what the database was doing while it was open, and the requests caught in it.
///
/// <para>The open stall's header carries every action — Back to the list, Copy, and Mark reviewed once the stall
/// has ended. Copy takes the whole record as plain text; the screen shows a statement cut at 400 characters and
/// says so.</para>
/// </summary>
public class FaultStallsPane : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The stall id the parent wants open. OnParametersSetAsync compares it with _opened, so a
    /// render that passes the same id again does not fetch it again.
    /// </summary>
    [Parameter] public long? OpenId { get; set; }
    /// <summary>
    /// Gets the id when a row click opens a stall and null when Back is pressed. It is not raised
    /// when a refresh or a review reloads the stall already open.
    /// </summary>
    [Parameter] public EventCallback<long?> OnOpenIdChanged { get; set; }
    /// <summary>
    /// Gets the number of listed stalls that have no end time, meaning stalls still running. It
    /// gets null when the list call returned null.
    /// </summary>
    [Parameter] public EventCallback<int?> OnCount { get; set; }
    /// <summary>
    /// Optional; when no tracker cascades in, nothing registers for refresh and the pane loads only
    /// at start, on Try again and after a review.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The registration handle from the freshness tracker. Loaded is reported on it after each
    /// successful list read, and Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// The last list response. A later failed load does not clear it, but while _error is set the
    /// list view shows the error in place of the grid.
    /// </summary>
    private StallQueue? _queue;
    /// <summary>
    /// While this is set the pane renders the open stall instead of the list. Only OpenAsync sets
    /// it and only BackAsync clears it.
    /// </summary>
    private StallRecord? _record;
    /// <summary>
    /// Message for the list view, written by LoadAsync and OpenAsync and cleared at the start of
    /// every LoadAsync. It is rendered only while no stall is open.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Index of the chosen snapshot in the open record. Each load of a stall resets it to 0, and
    /// Shown clamps it to the snapshots that exist.
    /// </summary>
    private int _snap;
    private bool _copied;
    private bool _reviewing;
    private string? _reviewError;
    /// <summary>
    /// The last id taken from the OpenId parameter. BackAsync clears it so that the parent passing
    /// the same id again reopens that stall.
    /// </summary>
    private long? _opened;
    /// <summary>
    /// The grid shows this loading message until the first LoadAsync finishes. The finally block
    /// then sets it to null for good, so later reloads keep the old rows on screen.
    /// </summary>
    private GridLoading? _loading = new("Reading the stalls");

    /// <summary>
    /// The key "when" matches the first column, and Descending puts the newest start at the top.
    /// </summary>
    private static readonly GridSort _byStart = new("when", Descending: true);
    /// <summary>
    /// Rows are keyed by stall id, so the grid can match a row across list reloads.
    /// </summary>
    private static readonly Func<StallRow, object> _rowKey = r => r.Id;

    /// <summary>
    /// Renders one of two layouts inside the outer div: the open-stall card when _record is set,
    /// otherwise the list card. Sequence numbers are fixed constants that the renderer diffs
    /// against, and the same numbers repeat inside the snapshot and request loops.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fsv");
        if (_record is { } rec)
        {
            var s = rec.Stall;
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fsv-card");
            // The warning strip appears only when the processlist read was Limited, because then
            // only this API's own connections appear in the snapshots below.
            if (rec.ProcessList == ProcessListScope.Limited)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "fsv-warnstrip");
                builder.AddAttribute(6, "role", "status");
                builder.AddContent(7, "Only this API's own connections were visible. The account reading the processlist has no PROCESS privilege on this server, so a statement in the old system, the mobile API or a backup cannot be named.");
                builder.CloseElement();
            }

            // Header: back, title, copy and review.
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "fsv-rec-head");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "tm-btn");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
            builder.AddAttribute(14, "title", "Back to the stalls");
            builder.AddMarkupContent(15, "← All stalls");
            builder.CloseElement();

            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "fsv-rec-titles");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "fsv-rec-title-row");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "fsv-rec-title");
            builder.AddContent(23, ServerRules.StallHeading(s));
            builder.CloseElement();
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "fsv-chip");
            // A stall with no end time is still running and gets the "bad" tone; a null value
            // leaves the attribute off.
            builder.AddAttribute(27, "data-tone", s.EndUtc is null ? "bad" : null);
            builder.AddContent(28, ServerRules.StallState(s));
            builder.CloseElement();
            builder.OpenComponent<DsRecordId>(30);
            builder.AddComponentParameter(31, "Kind", "Stall");
            builder.AddComponentParameter(32, "Id", (object)s.Id);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "fsv-k");
            builder.AddContent(36, ServerRules.Nz(s.StartUtc, "dddd"));
            builder.AddMarkupContent(37, " · ");
            builder.AddContent(38, rec.Server);
            builder.AddMarkupContent(39, " · every app on the server");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "tm-btn");
            // CopyTitle builds the full copy text to measure it, and it runs once for the title
            // and again for the aria-label on every render of the card.
            builder.AddAttribute(44, "title", CopyTitle(rec));
            builder.AddAttribute(45, "aria-label", CopyTitle(rec));
            // The handler copies the record captured in this render, so a reload during the copy
            // does not change what goes on the clipboard.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(rec)));
            builder.AddContent(47, _copied ? "Copied" : "Copy stall");
            builder.CloseElement();
            // A polite live region: a screen reader announces "Stall copied" while _copied is
            // true, and the text empties again when the flag resets.
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "fq-sr");
            builder.AddAttribute(51, "role", "status");
            builder.AddAttribute(52, "aria-live", "polite");
            builder.AddContent(53, _copied ? "Stall copied" : "");
            builder.CloseElement();
            // Reviewing is offered only for a stall that has ended and is not yet reviewed, so a
            // running stall has no review button.
            if (!s.Reviewed && s.EndUtc is not null)
            {
                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "class", "ds-btn-primary");
                // The button is disabled while a review request is in flight, so a second click
                // cannot send another before the first settles.
                builder.AddAttribute(57, "disabled", _reviewing);
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReviewAsync(s)));
                builder.AddContent(59, _reviewing ? "Marking…" : "Mark reviewed");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "fsv-scroller");

            // Facts.
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "fsv-sec");
            builder.AddAttribute(65, "data-first", "1");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "fsv-facts");
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "fsv-fr");
            builder.AddMarkupContent(70, "<span class=\"fsv-k\">Started</span>");
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "fsv-v");
            builder.AddContent(73, ServerRules.Nz(s.StartUtc, "d MMM HH:mm:ss"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "fsv-fr");
            builder.AddMarkupContent(77, "<span class=\"fsv-k\">Lasted</span>");
            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "fsv-v");
            // The duration is the end time minus the start time. A stall with no end time reads
            // "Still running".
            builder.AddContent(80, s.EndUtc is { } end ? ServerRules.Duration(end - s.StartUtc) : "Still running");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "fsv-fr");
            builder.AddMarkupContent(84, "<span class=\"fsv-k\">Requests affected</span>");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "fsv-v");
            builder.AddContent(87, s.RequestsAffected.ToString("N0"));
            builder.AddMarkupContent(88, " · slowest ");
            builder.AddContent(89, ServerRules.Duration(s.SlowestMs));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "fsv-fr");
            builder.AddMarkupContent(93, "<span class=\"fsv-k\">What held it</span>");
            builder.OpenElement(94, "span");
            builder.AddAttribute(95, "class", "fsv-v");
            builder.AddContent(96, ServerRules.HeldBy(s, rec.ProcessList));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // What the database was doing.
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "fsv-sec");
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "fsv-sh");
            builder.AddMarkupContent(102, "<span class=\"fsv-st\">What the database was doing</span>");
            // Shown returns null when the record has no snapshots; then the section header gets no
            // count line and no picker.
            if (Shown(rec) is { } head)
            {
                builder.OpenElement(103, "span");
                builder.AddAttribute(104, "class", "fsv-k");
                builder.AddContent(105, head.TotalConnections.ToString("N0"));
                builder.AddContent(106, " connections at ");
                builder.AddContent(107, ServerRules.Nz(head.AtUtc, "HH:mm:ss"));
                builder.AddMarkupContent(108, " · one snapshot a minute");
                builder.CloseElement();
                builder.AddMarkupContent(109, "<span class=\"fsv-gap\"></span>");
                // The snapshot picker appears only with two or more snapshots. With one, that
                // snapshot is shown and there is nothing to pick.
                if (rec.Snapshots.Count > 1)
                {
                    builder.OpenComponent<DsSegment>(110);
                    builder.AddComponentParameter(111, "Options", SnapshotOptions(rec));
                    builder.AddComponentParameter(112, "Value", _snap.ToString());
                    // Option values are the snapshot indices as strings (see SnapshotOptions), so
                    // the chosen value parses straight back into _snap.
                    builder.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _snap = int.Parse(v)));
                    builder.AddComponentParameter(114, "AriaLabel", "Snapshot");
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();
            if (Shown(rec) is { } snapshot)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "fsv-snap");
                builder.AddMarkupContent(117, "<div class=\"fsv-sr\" data-head=\"1\"><span>Connection</span><span>App</span><span>Statement</span><span style=\"text-align:right\">Waiting</span></div>");
                foreach (var group in snapshot.Groups)
                {
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "fsv-sgroup");
                    builder.AddContent(120, group.Plain);
                    builder.OpenElement(121, "em");
                    builder.AddMarkupContent(122, "· ");
                    builder.AddContent(123, group.State);
                    builder.CloseElement();
                    builder.CloseElement();
                    foreach (var conn in group.Connections)
                    {
                        builder.OpenElement(124, "div");
                        builder.AddAttribute(125, "class", "fsv-sr");
                        // Marks a connection the snapshot flagged as a blocker, so styling can
                        // pick it out from the connections waiting on it.
                        builder.AddAttribute(126, "data-blocker", conn.IsBlocker ? "1" : "0");
                        builder.OpenElement(127, "span");
                        builder.AddAttribute(128, "class", "fsv-sc");
                        builder.AddContent(129, (object)conn.Id);
                        builder.CloseElement();
                        builder.OpenElement(131, "span");
                        builder.AddAttribute(132, "class", "fsv-sa");
                        builder.AddContent(133, conn.App);
                        builder.CloseElement();
                        // CutStatement returns the text to show and, only when it shortened the
                        // statement, a note saying so. The title attribute below keeps the whole
                        // statement for hover.
                        var (shownText, cutNote) = ServerRules.CutStatement(conn.Statement);
                        builder.OpenElement(134, "span");
                        builder.AddAttribute(135, "class", "fsv-sqw");
                        builder.OpenElement(136, "span");
                        builder.AddAttribute(137, "class", "fs-stmt");
                        builder.AddAttribute(138, "title", conn.Statement);
                        builder.AddContent(139, shownText);
                        builder.CloseElement();
                        if (cutNote is not null)
                        {
                            builder.OpenElement(140, "span");
                            builder.AddAttribute(141, "class", "fsv-sqn");
                            builder.AddContent(142, cutNote);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.OpenElement(144, "span");
                        builder.AddAttribute(145, "class", "fsv-sw");
                        // A connection with no waiting time shows a dash. Otherwise the whole
                        // seconds get an "s" suffix, for example 42 becomes "42s".
                        builder.AddContent(146, conn.WaitingSeconds is { } secs ? $"{secs}s" : "—");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.AddMarkupContent(148, "<p class=\"fsv-note\">Statements are stored as their shape — every value is replaced by a ? before the snapshot is written, so nothing a client typed and no name or NHI leaves the database. A long one is cut at 400 characters here and says so; the row holds the whole shape, and Copy stall carries it. An app reads Unknown where the connection's database user is not one this server has been told about. Waiting is how long that connection had been in its state when the snapshot was taken.</p>");
            }
            else
            {
                // Reached when the record holds no snapshots at all.
                builder.AddMarkupContent(149, "<span class=\"fsv-k\">No snapshot was taken — the stall ended before the first one, which is taken at most once a minute.</span>");
            }
            builder.CloseElement();

            // Requests caught in it.
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "fsv-sec");
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "fsv-sh");
            builder.AddMarkupContent(155, "<span class=\"fsv-st\">Requests caught in it</span>");
            builder.OpenElement(156, "span");
            builder.AddAttribute(157, "class", "fsv-k");
            builder.AddContent(158, s.RequestsAffected.ToString("N0"));
            builder.AddContent(159, " requests across ");
            builder.AddContent(160, s.RoutesAffected.ToString("N0"));
            builder.AddMarkupContent(161, " routes · ");
            // When every affected route came back as a row this reads "every route". Otherwise it
            // names the row count: 12 routes affected with 10 rows returned reads "the 10 worst".
            builder.AddContent(162, rec.Requests.Count == s.RoutesAffected ? "every route" : $"the {rec.Requests.Count} worst");
            builder.CloseElement();
            builder.CloseElement();
            if (rec.Requests.Count > 0)
            {
                builder.OpenElement(163, "div");
                builder.AddAttribute(164, "class", "fsv-rqw");
                builder.AddMarkupContent(165, "<div class=\"fsv-rq\" data-head=\"1\"><span>Route</span><span style=\"text-align:right\">Calls</span><span style=\"text-align:right\">Slowest</span></div>");
                foreach (var request in rec.Requests)
                {
                    builder.OpenElement(166, "div");
                    builder.AddAttribute(167, "class", "fsv-rq");
                    builder.OpenElement(168, "span");
                    builder.AddAttribute(169, "class", "fs-stmt");
                    builder.AddContent(170, request.Route);
                    builder.CloseElement();
                    builder.OpenElement(172, "span");
                    builder.AddAttribute(173, "class", "fsv-sw");
                    builder.AddContent(174, request.Calls.ToString("N0"));
                    builder.CloseElement();
                    builder.OpenElement(176, "span");
                    builder.AddAttribute(177, "class", "fsv-sw");
                    builder.AddContent(178, ServerRules.Duration(request.SlowestMs));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // Review.
            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "fsv-sec");
            builder.AddMarkupContent(182, "<div class=\"fsv-sh\"><span class=\"fsv-st\">Review</span></div>");
            builder.OpenElement(183, "span");
            builder.AddAttribute(184, "class", "fsv-v");
            builder.AddContent(185, ServerRules.StallReview(s));
            builder.CloseElement();
            // Set only by ReviewAsync, so a failed review shows its reason under the review state,
            // inside the stall card.
            if (_reviewError is { } reviewError)
            {
                builder.OpenElement(222, "p");
                builder.AddAttribute(223, "class", "fq-partial");
                builder.AddAttribute(224, "role", "alert");
                builder.AddContent(225, reviewError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The list view: a card head, then either the load error with a retry button or the
            // grid.
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "fsv-card");
            builder.OpenComponent<DsCardHead>(188);
            builder.AddComponentParameter(189, "Title", "Stalls");
            // The scope hint appears only once a list response has arrived, since it needs the
            // queue's server.
            builder.AddComponentParameter(190, "Hint", _queue is { } queue ? ServerRules.ScopeLine(queue.Server) : null);
            builder.AddComponentParameter(191, "Class", "fsv-head");
            builder.CloseComponent();
            // A failed load replaces the grid with the message. Try again runs LoadAsync again,
            // which clears the error before it retries.
            if (_error is { } error)
            {
                builder.OpenElement(192, "div");
                builder.AddAttribute(193, "class", "fsv-sec");
                builder.AddAttribute(194, "data-first", "1");
                builder.OpenElement(195, "p");
                builder.AddAttribute(196, "class", "fq-partial");
                builder.AddAttribute(197, "role", "alert");
                builder.AddContent(198, error);
                builder.CloseElement();
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "pgfail-actions");
                builder.OpenElement(202, "button");
                builder.AddAttribute(203, "type", "button");
                builder.AddAttribute(204, "class", "ds-btn-primary");
                builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                builder.AddContent(206, "Try again");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<DsDataGrid<StallRow>>(207);
                builder.AddComponentParameter(208, "StateKey", "platform.faults.stalls");
                builder.AddComponentParameter(209, "Columns", (IReadOnlyList<GridColumn<StallRow>>)_columns);
                // Until a list response arrives, the grid gets an empty row list rather than null.
                builder.AddComponentParameter(210, "Rows", (IReadOnlyList<StallRow>?)_queue?.Stalls ?? Array.Empty<StallRow>());
                builder.AddComponentParameter(211, "Title", "Stalls");
                builder.AddComponentParameter(212, "RowKey", _rowKey);
                // A row click opens the stall and announces its id to the parent.
                builder.AddComponentParameter(213, "OnRowClick", EventCallback.Factory.Create<StallRow>(this, r => OpenAsync(r.Id)));
                builder.AddComponentParameter(214, "SearchPlaceholder", "Search a blocker or a wait");
                builder.AddComponentParameter(215, "InitialSort", _byStart);
                builder.AddComponentParameter(216, "Loading", _loading);
                builder.AddComponentParameter(217, "CopyRows", true);
                builder.AddComponentParameter(218, "Note", "A stall runs from the first request past the 5-second trigger to the last one that completed. Snapshots of the processlist are taken at most once a minute by a background task on its own connection, so a stall shorter than that has none. Kept 90 days, then deleted.");
                builder.AddComponentParameter(219, "CountNoun", new GridCountNoun("stall", "stalls"));
                builder.AddComponentParameter(220, "EmptyTitle", "Nothing has stalled");
                builder.AddComponentParameter(221, "EmptyNote", "Stalls are recorded when requests queue on the database; an empty list means none has.");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The tracker is registered only when none has been registered yet; the pill then calls
        // RefreshForPillAsync.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Opens the stall only when the parent passes an id different from the last one taken from
        // the parameter. A null OpenId leaves the pane as it is.
        if (OpenId is { } id && id != _opened)
        {
            _opened = id;
            await OpenAsync(id);
        }
    }

    /// <summary>
    /// Releases the freshness registration so the tracker no longer calls into this pane once it is
    /// gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// What the refresh pill does: the list, and the open stall with it — a stall that was open a tick ago may
    /// have aged out, since stalls are kept 90 days.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // Reloads the list first, then the open stall if there is one, without announcing the id
        // again because it has not changed.
        await LoadAsync();
        if (_record is { } r)
        {
            await OpenAsync(r.Stall.Id, announce: false);
        }
        // The pill calls this from outside the component's own event handling, so the render
        // request goes through InvokeAsync to run on the renderer's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // The error is cleared before the call, so a retry that succeeds shows the grid again.
        _error = null;
        try
        {
            _queue = await Api.GetStallsAsync();
            // Counts rows with no end time, meaning stalls still running, and passes the count to
            // the parent. A null response passes null.
            await OnCount.InvokeAsync(_queue?.Stalls.Count(r => r.EndUtc == null));
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A 404 from the list endpoint is read as an API build that does not have it yet, so
            // the message asks for a deploy rather than showing the raw error.
            _error = "The server could not answer — it is running a build older than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            _error = $"The stalls could not be read. {ex.ToUserMessage()}";
        }
        finally
        {
            // The loading state ends after the first attempt whatever its outcome, so a failure
            // shows the error rather than a grid still loading.
            _loading = null;
        }
    }

    /// <summary>
    /// Loads one stall into the card. A row click announces the new id to the parent; a refresh or a review
    /// reloads the open stall without announcing it.
    /// </summary>
    private async Task OpenAsync(long id, bool announce = true)
    {
        try
        {
            var record = await Api.GetStallAsync(id);
            // A stall that is gone leaves _record as it was and writes the message to _error,
            // which the list view shows.
            if (record is null)
            {
                _error = "That stall is no longer on file — stalls are kept 90 days, then deleted.";
                return;
            }
            _record = record;
            // Each newly loaded stall starts on its first snapshot, with the copy confirmation and
            // any review error cleared.
            _snap = 0;
            _copied = false;
            _reviewError = null;
            // Only a row click announces. Refresh and review pass announce false, since the parent
            // already holds this id.
            if (announce)
            {
                await OnOpenIdChanged.InvokeAsync(id);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a network error, lands in _error with a message for the user,
            // and the card shown does not change.
            _error = $"That stall could not be opened. {ex.ToUserMessage()}";
        }
    }

    /// <summary>
    /// Leaving the stall for the list.
    /// </summary>
    private async Task BackAsync()
    {
        // Clearing the record switches the render back to the list. Clearing _opened lets the
        // parent reopen this same id later.
        _record = null;
        _copied = false;
        _opened = null;
        await OnOpenIdChanged.InvokeAsync(null);
    }

    /// <summary>
    /// Clamps the chosen index into range. With 3 snapshots and _snap at 5 it shows index 2, and
    /// with no snapshots it returns null.
    /// </summary>
    private StallSnapshot? Shown(StallRecord rec) =>
        rec.Snapshots.Count == 0 ? null : rec.Snapshots[Math.Clamp(_snap, 0, rec.Snapshots.Count - 1)];

    /// <summary>
    /// One picker option per snapshot, valued by its index as a string and labelled with the
    /// snapshot's time as HH:mm:ss.
    /// </summary>
    private static IReadOnlyList<DsSegment.Option> SnapshotOptions(StallRecord rec) =>
        rec.Snapshots.Select((s, i) => new DsSegment.Option(i.ToString(), ServerRules.Nz(s.AtUtc, "HH:mm:ss"), null, null, false)).ToList();

    /// <summary>
    /// What <see cref="FaultCopy.Stall"/> puts on the clipboard — the whole record, every snapshot and every
    /// request row, so the header can say how much Copy is about to take.
    /// </summary>
    private static string CopyTitle(StallRecord rec)
    {
        // Measures the copy text in UTF-8 bytes and divides by 1024. For example, 3,584 bytes
        // gives 3.5 KB in the button's title.
        var kb = System.Text.Encoding.UTF8.GetByteCount(FaultCopy.Stall(rec)) / 1024.0;
        return $"Copy the stall — its facts, every snapshot and the requests caught in it — as plain text · {kb:0.0} KB";
    }

    private async Task CopyAsync(StallRecord rec)
    {
        try
        {
            // Writes the whole record as FaultCopy.Stall formats it, not the 400-character cut the
            // screen shows.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", FaultCopy.Stall(rec));
        }
        catch
        {
            // A failed clipboard write returns quietly, leaving the button on "Copy stall" with no
            // confirmation.
            return;
        }
        _copied = true;
        // Renders now so "Copied" shows during the delay, then renders again after 1.5 seconds to
        // put the label back.
        StateHasChanged();
        await Task.Delay(1500);
        _copied = false;
        StateHasChanged();
    }

    /// <summary>
    /// Marks the stall reviewed. On success it reloads the open stall so its review state and
    /// button update, then the list so the review column matches.
    /// </summary>
    private async Task ReviewAsync(StallRow stall)
    {
        _reviewing = true;
        _reviewError = null;
        try
        {
            // A false result is a refusal, not an exception, and it gets its own message below.
            if (await Api.MarkStallReviewedAsync(stall.Id))
            {
                // The stall is reloaded first, then the list. A failed list reload writes to
                // _error, which shows only after going back to the list.
                await OpenAsync(stall.Id, announce: false);
                await LoadAsync();
            }
            else
            {
                _reviewError = "That stall could not be marked reviewed.";
            }
        }
        catch (Exception ex)
        {
            _reviewError = $"That stall could not be marked reviewed. {ex.ToUserMessage()}";
        }
        finally
        {
            // The button is enabled again after success, refusal or exception alike.
            _reviewing = false;
        }
    }

    /// <summary>
    /// Grid columns for the list. "when" is the default sort and shows how long the stall lasted.
    /// "waiting" reads "No snapshot" when none was taken. "hold" names the table, or "No table
    /// named" when only the app is known, or "Not visible". The restart and review columns are
    /// filters under the Status section.
    /// </summary>
    private static readonly List<GridColumn<StallRow>> _columns =
    [
        new()
        {
            // This key must match the one in _byStart for the list to open sorted by start time.
            Key = "when",
            Label = "When",
            Width = "170px",
            Mono = true,
            Noun = "start",
            Value = r => ServerRules.Nz(r.StartUtc, "d MMM HH:mm:ss"),
            SortValue = r => r.StartUtc,
            SortLabels = ("oldest first", "newest first"),
            Sub = r => ServerRules.Nz(r.StartUtc, "dddd") + " · " + (r.EndUtc is { } e ? "lasted " + ServerRules.Duration(e - r.StartUtc) : "running now"),
        },
        new()
        {
            Key = "reqs",
            Label = "Requests affected",
            Width = "148px",
            Mono = true,
            Tone = "muted",
            Noun = "requests affected",
            Value = r => r.RequestsAffected.ToString("N0"),
            SortValue = r => r.RequestsAffected,
            SortLabels = ("fewest first", "most first"),
            Sub = r => "slowest " + ServerRules.Duration(r.SlowestMs),
        },
        new()
        {
            Key = "waiting", FilterSection = "What", Label = "What was waiting", Width = "210px",
            Noun = "wait", Value = r => r.Waiting ?? "No snapshot", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "hold", FilterSection = "What", Label = "What was holding it", Width = "minmax(230px,1fr)",
            Noun = "blocker",
            Value = r => r.HoldTable ?? (r.HoldApp is not null ? "No table named" : "Not visible"),
            Sub = r => r.HoldApp ?? "—", Filter = true,
        },
        new()
        {
            Key = "restart", FilterSection = "Status", Label = "Restart", Width = "150px", Tone = "muted",
            Noun = "restart", Value = r => r.RestartInside ? "Restarted inside it" : "Not restarted", Filter = true,
        },
        new()
        {
            Key = "review", FilterSection = "Status", Label = "Review", Width = "128px",
            Noun = "review state", Value = ServerRules.StallState, Filter = true,
        },
        GridColumn<StallRow>.RecordId(r => r.Id),
    ];
}
