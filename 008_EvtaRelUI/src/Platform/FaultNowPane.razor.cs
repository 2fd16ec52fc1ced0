/*
 * Shows how the server is doing right now against the past day, using one NowReading fetched
 * through the API client. The view has a live-stall banner, four summary cards, a 24-hour strip of
 * 95th-percentile bars with placed marks, an optional CPU strip and a list of server facts.
 * OnInitializedAsync registers with the cascading FreshnessTracker, loads once, then starts a
 * background loop that waits PollInterval and reloads on the renderer's dispatcher. LoadAsync is
 * the only place that sets _reading and _error, and BuildRenderTree reads those two fields to
 * choose between the error, loading, collecting and full views. Dispose stops the loop and
 * releases the freshness registration.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>
/// &quot;Right now&quot;: how the server is this instant, against what it has been for
/// the past day. Four cards, a 24-hour strip of the 95th percentile with its marks,
/// the server's CPU over the same day, and the facts about this server.
///
/// Polls every thirty seconds while it is on screen and the API can be reached.
/// The loop stops when the window closes or the pane is disposed.
/// </summary>
public class FaultNowPane : ComponentBase, IDisposable
{
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private FaultLiveCount FaultLive { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The wait before each reload in the polling loop, so the first poll comes thirty seconds
    /// after the initial load, not straight after it.
    /// </summary>
    internal static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Raised with running.Id from the live-stall banner's button, or with mark.StallId when a
    /// stall mark on the strip is clicked.
    /// </summary>
    [Parameter] public EventCallback<long?> OnOpenStall { get; set; }
    /// <summary>
    /// Raised only when a spike mark is clicked; start and deploy marks raise nothing.
    /// </summary>
    [Parameter] public EventCallback OnOpenFailures { get; set; }

    /// <summary>
    /// Optional; when no tracker cascades in, no registration is made and nothing is told when a
    /// load succeeds.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Its Closed token is linked into the poll loop's token; when absent, a default token is used,
    /// which never cancels, so only Dispose can stop the loop.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Created once in OnInitializedAsync, told Loaded after each successful load, and disposed in
    /// Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// After LoadAsync finishes, exactly one of _reading and _error is non-null: a reading clears
    /// the error, and every failure path nulls the reading and sets a message.
    /// </summary>
    private NowReading? _reading;
    private string? _error;
    /// <summary>
    /// Height in pixels of the bar track that BarPx and CpuBarPx scale into; both give every bar at
    /// least 2px.
    /// </summary>
    private const int TrackPx = 72;

    /// <summary>
    /// Produces a root div.fsv holding div.fsv-card; inside are the banner, the card head and a
    /// scroller whose content is picked by _error, then _reading. The three closes at the end shut
    /// the scroller, card and root.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fsv");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fsv-card");

        // The banner sits above the card head and appears whenever the reading carries a stall
        // that is in progress.
        StallRow? running = _reading?.StallsToday.InProgress;
        if (running is not null)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "fsv-live");
            builder.AddAttribute(6, "role", "status");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "style", "flex:1;min-width:0");
            // The null-forgiving operator holds here because running can only be non-null when
            // _reading is.
            builder.AddContent(9, ServerRules.LiveLine(running, _reading!.GeneratedUtc));
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "tm-btn");
            builder.AddAttribute(14, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenStall.InvokeAsync(running.Id)));
            builder.AddContent(15, "Open the snapshot");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<DsCardHead>(16);
        builder.AddComponentParameter(17, "Title", "Right now");
        // The hint stays null until the first reading arrives.
        builder.AddComponentParameter(18, "Hint",
            _reading is { } shown ? ServerRules.ScopeLine(shown.Server) : null);
        builder.AddComponentParameter(19, "Class", "fsv-head");
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\n");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "fsv-scroller");

        // The error view wins over any reading. Try again runs LoadAsync through an EventCallback,
        // so the pane re-renders while the load is in flight. Because LoadAsync clears _error
        // first and _reading is already null after a failure, the user sees "Reading the server…"
        // until the retry ends.
        if (_error is { } error)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "fsv-sec");
            builder.AddAttribute(25, "data-first", "1");
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "fq-partial");
            builder.AddAttribute(28, "role", "alert");
            builder.AddContent(29, error);
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "pgfail-actions");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "ds-btn-primary");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddContent(37, "Try again");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_reading is null)
        {
            builder.AddMarkupContent(38,
                "<div class=\"fsv-sec\" data-first=\"1\"><span class=\"fsv-k\" role=\"status\">Reading the server…</span></div>");
        }
        else
        {
            NowReading reading = _reading;

            // Without rollups, the cards and the p95 strip give way to a collecting message. The
            // CPU section and the facts sit outside this if/else, so they still render below it.
            if (!reading.HasRollups)
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "fsv-sec");
                builder.AddAttribute(41, "data-first", "1");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "fsv-empty");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "fsv-v");
                builder.AddContent(46, "Collecting since ");
                builder.AddContent(47, ServerRules.Nz(reading.CollectingSinceUtc, "HH:mm"));
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n");
                builder.AddMarkupContent(49,
                    "<span class=\"fsv-k\">The first reading lands within 5 minutes. Requests are being timed now; nothing has been rolled up yet.</span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The four cards.
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "fsv-sec");
                builder.AddAttribute(52, "data-first", "1");
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "fsv-reads");
                // Heads always yields four cards in a fixed order: requests, slow queries, stalls,
                // API uptime.
                foreach (Head head in Heads(reading))
                {
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "fsv-read");
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "fsv-rv");
                    builder.AddContent(59, head.Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(60, "\n");
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "fsv-k");
                    builder.AddContent(63, head.Label);
                    builder.CloseElement();
                    builder.AddMarkupContent(64, "\n");
                    builder.OpenElement(65, "span");
                    builder.AddAttribute(66, "class", "fsv-rs");
                    builder.AddContent(67, head.Sub);
                    // Word is an optional coloured chip placed between Sub and Sub2; its tone goes
                    // into data-tone for styling.
                    if (head.Word is { } word)
                    {
                        builder.OpenElement(68, "span");
                        builder.AddAttribute(69, "class", "fsv-word");
                        builder.AddAttribute(70, "data-tone", head.Tone);
                        builder.AddContent(71, word);
                        builder.CloseElement();
                    }
                    builder.AddContent(72, head.Sub2);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // The 24-hour strip.
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "fsv-sec");
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "fsv-sh");
                builder.AddMarkupContent(77, "<span class=\"fsv-st\">The last 24 hours</span>\n");
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "fsv-k");
                builder.AddContent(80, StripMeta(reading));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(81, "\n");

                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "fsv-strip");

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "fsv-marks");
                // One Placed per mark, in the same order as reading.Marks, each with a left offset
                // in percent.
                foreach (Placed placed in PlacedMarks(reading))
                {
                    ServerMark mark = placed.Mark;
                    // Only stall and spike marks lead anywhere; data-go marks them for styling.
                    // Start and deploy buttons still get a click handler, but ActivateAsync does
                    // nothing for them.
                    bool opens = mark.Kind is ServerMarkKind.Stall or ServerMarkKind.Spike;
                    builder.OpenElement(86, "button");
                    builder.AddAttribute(87, "type", "button");
                    builder.AddAttribute(88, "class", "fsv-mk");
                    builder.AddAttribute(89, "data-go", opens ? "1" : "0");
                    builder.AddAttribute(90, "title", mark.Label);
                    builder.AddAttribute(91, "aria-label", mark.Label);
                    // The invariant culture keeps the decimal separator a dot, as CSS needs. The
                    // "0.##" format keeps at most two decimals, so 37.456 becomes "37.46".
                    builder.AddAttribute(92, "style",
                        "left:" + placed.Left.ToString("0.##", CultureInfo.InvariantCulture) + "%");
                    builder.AddAttribute(93, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => ActivateAsync(mark)));
                    builder.OpenElement(94, "span");
                    builder.AddAttribute(95, "class", "fsv-glyph");
                    builder.AddAttribute(96, "data-kind", KindKey(mark.Kind));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(97, "\n");

                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "fsv-bars");
                builder.AddAttribute(100, "role", "img");
                builder.AddAttribute(101, "aria-label", StripLabel(reading));
                foreach (StripBucket bucket in reading.Strip)
                {
                    (string Label, string Tone)? band = ServerRules.Band(bucket.P95Ms);
                    builder.OpenElement(102, "span");
                    builder.AddAttribute(103, "class", "fsv-bar");
                    builder.AddAttribute(104, "data-tone", band?.Tone);
                    builder.AddAttribute(105, "data-empty", bucket.P95Ms is null ? "1" : "0");
                    builder.AddAttribute(106, "title", BarTitle(bucket));
                    // A bucket with no requests gets the 2px floor from BarPx and is flagged with
                    // data-empty.
                    builder.AddAttribute(107, "style", "height:" + BarPx(bucket.P95Ms) + "px");
                    builder.CloseElement();
                }
                builder.OpenElement(108, "span");
                builder.AddAttribute(109, "class", "fsv-rule");
                // A horizontal rule drawn at the height of 5000 ms, the same level StripLabel
                // counts as past Slow.
                builder.AddAttribute(110, "style", "bottom:" + BarPx(5000) + "px");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(111, "\n");

                builder.OpenElement(112, "div");
                builder.AddAttribute(113, "class", "fsv-axis");
                foreach (string tick in Axis(reading))
                {
                    builder.OpenElement(114, "span");
                    builder.AddContent(115, tick);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(116, "\n");
                builder.AddMarkupContent(117,
                    "<div class=\"fsv-legend\"><span class=\"fsv-lg\"><span class=\"fsv-glyph\" data-kind=\"stall\"></span>Stall</span>\n"
                    + "<span class=\"fsv-lg\"><span class=\"fsv-glyph\" data-kind=\"spike\"></span>Failure spike · this organisation</span>\n"
                    + "<span class=\"fsv-lg\"><span class=\"fsv-glyph\" data-kind=\"start\"></span>API start</span>\n"
                    + "<span class=\"fsv-lg\"><span class=\"fsv-glyph\" data-kind=\"deploy\"></span>Deploy</span></div>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The server's CPU, when it is read.
            if (reading.Cpu is { } cpu)
            {
                // The headline CPU word uses the machine-wide figure when there is one, and falls
                // back to the latest ApiPercent when HostPercent is null.
                decimal? hostNow = cpu.Latest?.HostPercent;
                (string, string)? cpuWord = ServerRules.CpuBand(hostNow ?? cpu.Latest?.ApiPercent);

                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "fsv-sec");
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "fsv-sh");
                builder.AddMarkupContent(122, "<span class=\"fsv-st\">Server CPU, the last 24 hours</span>\n");
                builder.OpenElement(123, "span");
                builder.AddAttribute(124, "class", "fsv-k");
                builder.AddContent(125, ServerRules.CpuNowLine(cpu));
                if (cpuWord is { } shownWord)
                {
                    builder.OpenElement(126, "span");
                    builder.AddAttribute(127, "class", "fsv-word");
                    builder.AddAttribute(128, "data-tone", shownWord.Item2);
                    builder.AddContent(129, shownWord.Item1);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(130, "\n");

                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "fsv-strip");
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "fsv-bars");
                builder.AddAttribute(135, "role", "img");
                builder.AddAttribute(136, "aria-label", ServerRules.CpuStripLabel(cpu));
                foreach (CpuBucket bucket in cpu.Strip)
                {
                    // Each bar's percent comes from CpuBarPercent; a null percent gives an empty
                    // 2px bar with no tone.
                    decimal? percent = ServerRules.CpuBarPercent(bucket);
                    (string, string)? tone = ServerRules.CpuBand(percent);
                    builder.OpenElement(137, "span");
                    builder.AddAttribute(138, "class", "fsv-bar");
                    builder.AddAttribute(139, "data-tone", tone?.Item2);
                    builder.AddAttribute(140, "data-empty", percent is null ? "1" : "0");
                    builder.AddAttribute(141, "title", ServerRules.CpuBarTitle(bucket));
                    builder.AddAttribute(142, "style", "height:" + CpuBarPx(percent) + "px");
                    builder.CloseElement();
                }
                builder.OpenElement(143, "span");
                builder.AddAttribute(144, "class", "fsv-rule");
                // The rule sits at 90 percent, the level the legend below names.
                builder.AddAttribute(145, "style", "bottom:" + CpuBarPx(90m) + "px");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(146, "\n");

                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "fsv-axis");
                // Same tick scheme as the p95 strip, but indexed over cpu.Strip, which may hold a
                // different number of buckets.
                foreach (string tick in CpuAxis(reading, cpu))
                {
                    builder.OpenElement(149, "span");
                    builder.AddContent(150, tick);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(151, "\n");

                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "fsv-legend");
                builder.OpenElement(154, "span");
                builder.AddAttribute(155, "class", "fsv-lg");
                builder.AddMarkupContent(156, "Average per 5 minutes, the whole machine · the rule is ");
                builder.AddContent(157, ServerRules.Percent(90m));
                builder.AddMarkupContent(158, ", where requests wait for a core · read once a minute, kept 30 days");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // This server's facts.
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "fsv-sec");
            builder.AddMarkupContent(161, "<div class=\"fsv-sh\"><span class=\"fsv-st\">This server</span></div>\n");
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "fsv-facts");
            // Facts always yields nine rows in a fixed order; a tag appears only when a row has a
            // warning to add.
            foreach (Fact fact in Facts(reading))
            {
                builder.OpenElement(164, "span");
                builder.AddAttribute(165, "class", "fsv-fr");
                builder.OpenElement(166, "span");
                builder.AddAttribute(167, "class", "fsv-k");
                builder.AddContent(168, fact.Label);
                builder.CloseElement();
                builder.AddMarkupContent(169, "\n");
                builder.OpenElement(170, "span");
                builder.AddAttribute(171, "class", "fsv-v");
                builder.AddContent(172, fact.Value);
                builder.CloseElement();
                if (fact.Tag is { } tag)
                {
                    builder.OpenElement(173, "span");
                    builder.AddAttribute(174, "class", "fsv-tag");
                    builder.AddContent(175, tag);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the scroller, the card and the root div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Registration comes before the first load so that load can already report Loaded. The ??=
    /// keeps a single registration.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
        // If the pane was disposed while the first load was awaited, Dispose has already run and
        // would never cancel a token source created now, so the loop is not started.
        if (!_disposed) StartPolling();
    }

    private CancellationTokenSource? _poll;
    private bool _disposed;

    private void StartPolling()
    {
        // Linked so that either the window closing or Dispose's Cancel ends the loop.
        CancellationTokenSource cts = CancellationTokenSource
            .CreateLinkedTokenSource(Lifetime?.Closed ?? default);
        _poll = cts;

        // The loop runs on a pool thread and is not awaited; it ends through cancellation.
        _ = Task.Run(async () =>
        {
            try
            {
                while (!cts.IsCancellationRequested)
                {
                    // Cancellation during the wait throws OperationCanceledException, which the
                    // catch below absorbs.
                    await Task.Delay(PollInterval, cts.Token);
                    // The reload goes to PollTurns.WhenReachableAsync with the connection state.
                    // InvokeAsync moves it onto the component's dispatcher, because this code runs
                    // off it and component state must change there. StateHasChanged is needed
                    // because no event handler is rendering for us.
                    await PollTurns.WhenReachableAsync(Connection,
                        () => InvokeAsync(async () =>
                        {
                            await LoadAsync();
                            StateHasChanged();
                        }));
                }
            }
            catch (OperationCanceledException)
            {
                // The page left, or the window closed.
            }
        }, cts.Token);
    }

    /// <summary>
    /// Cancels before disposing so the loop sees the cancellation. Nulling _poll makes a second
    /// Dispose harmless, and _disposed stops a first load that finishes late from starting the
    /// loop.
    /// </summary>
    public void Dispose()
    {
        _poll?.Cancel();
        _poll?.Dispose();
        _poll = null;
        _disposed = true;
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// Callback for the freshness tracker: reloads, then re-renders through InvokeAsync because the
    /// caller may not be on the component's dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Fetches one NowReading. On success it hands the reading to FaultLive.From and tells the
    /// freshness source it loaded. A null result, a 404, or any other exception each leave _reading
    /// null with a message for the error view.
    /// </summary>
    private async Task LoadAsync()
    {
        // Cleared first so the error view does not linger while a retry is in flight.
        _error = null;
        try
        {
            _reading = await Api.GetNowReadingAsync();
            if (_reading is { } now) { FaultLive.From(now); _freshnessSource?.Loaded(); }
            else _error = "The server returned no reading.";
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // The client is newer than the API it talks to. Say so and let
            // the deploy catch up — there is nothing a user can retry into.
            _reading = null;
            _error = "The server could not answer — it is running a build older "
                   + "than this screen. Deploy the API, then try again.";
        }
        catch (Exception ex)
        {
            // Any other failure keeps the generic prefix and appends the exception's user-facing
            // message from ToUserMessage.
            _reading = null;
            _error = "The server's readings could not be read. " + ex.ToUserMessage();
        }
    }

    /// <summary>
    /// The card's third line is Sub, then the optional Word chip, then Sub2. The defaults give no
    /// chip and an empty tail.
    /// </summary>
    private sealed record Head(
        string Label, string Value, string Sub,
        string? Word = null, string? Tone = null, string Sub2 = "");

    /// <summary>
    /// Tag is an optional note shown after the value; null means no note.
    /// </summary>
    private sealed record Fact(string Label, string Value, string? Tag = null);

    private static IEnumerable<Head> Heads(NowReading r)
    {
        (string Label, string Tone)? band = ServerRules.Band(r.LastHour.P95Ms);
        // The error tail pluralises on the count: 1 gives " · 1 error", 3 gives " · 3 errors". Sub
        // ends in a space so the band chip sits after it.
        yield return new Head(
            "Requests, last hour", r.LastHour.Requests.ToString("N0"),
            r.LastHour.P95Ms is { } p95
                ? $"95th percentile {ServerRules.Duration(p95)} "
                : "No requests ",
            band?.Label, band?.Tone,
            $" · {r.LastHour.Errors:N0} error{(r.LastHour.Errors == 1 ? "" : "s")}");

        SlowQueryWindow slow = r.SlowQueriesLastHour;
        (string Label, string Tone)? slowest = ServerRules.Band(slow.SlowestMs);
        // With no slow queries the card has no chip and no tail.
        yield return slow.Count == 0
            ? new Head("Slow queries, last hour", "0", "None in the last hour")
            : new Head(
                "Slow queries, last hour", slow.Count.ToString("N0"),
                $"Slowest {ServerRules.Duration(slow.SlowestMs.GetValueOrDefault())} ",
                slowest?.Label, slowest?.Tone,
                slow.SlowestTable is { } table ? " · " + table : "");

        StallsSummary stalls = r.StallsToday;
        StallRow? running = stalls.InProgress;
        // The cases are checked in order: a running stall first, then none today, then the last
        // known stall, and finally a bare count when there is a count but no last row. Each branch
        // yields exactly one card.
        if (running is not null)
        {
            yield return new Head(
                "Stalls today", stalls.Count.ToString("N0"),
                $"Started {ServerRules.Nz(running.StartUtc, "HH:mm")} · ",
                "Running now", "bad");
        }
        else if (stalls.Count == 0)
        {
            // The value reads "None today"; the subline shows the date and length of the previous
            // stall, or "None on record" when there is none.
            yield return new Head(
                "Stalls today", "None today",
                stalls.Last is { } prior
                    ? $"Last one {ServerRules.Local(prior.StartUtc).ToStamp("d MMM")}, "
                      + LastLength(prior)
                    : "None on record");
        }
        else if (stalls.Last is { } last)
        {
            // The "Unreviewed" chip, toned bad, appears only when the latest stall has not been
            // reviewed.
            yield return new Head(
                "Stalls today", stalls.Count.ToString("N0"),
                $"{ServerRules.Nz(last.StartUtc, "HH:mm")}, lasted {LastLength(last)} · ",
                last.Reviewed ? null : "Unreviewed",
                last.Reviewed ? null : "bad");
        }
        else
        {
            yield return new Head("Stalls today", stalls.Count.ToString("N0"), "");
        }

        ProcessLife p = r.Process;
        string warm = p.WarmupMs is { } w
            ? " · warm-up " + ServerRules.Duration(w)
            : "";
        // An abnormal previous stop becomes a warn chip with the warm-up after it. Otherwise the
        // stop text and warm-up are joined as plain subline text.
        yield return ServerRules.PreviousStopIsAbnormal(p.PreviousStop)
            ? new Head("API up since", ServerRules.Nz(p.StartedUtc, "HH:mm"),
                "", ServerRules.PreviousStop(p.PreviousStop), "warn", warm)
            : new Head("API up since", ServerRules.Nz(p.StartedUtc, "HH:mm"),
                ServerRules.PreviousStop(p.PreviousStop) + warm);
    }

    /// <summary>
    /// The length is EndUtc minus StartUtc as formatted by Duration, with an empty string if
    /// Duration gives null. A stall with no end reads "still running".
    /// </summary>
    private static string LastLength(StallRow s) => s.EndUtc is { } end
        ? ServerRules.Duration(end - s.StartUtc) ?? ""
        : "still running";

    private static IEnumerable<Fact> Facts(NowReading r)
    {
        ServerFacts f = r.Facts;
        yield return new Fact(
            "Environment", f.Environment ?? "Not set",
            f.Environment is null ? "Reads as Production, but nothing says so" : null);
        yield return new Fact("Version running", f.Version);
        yield return new Fact("Database",
            f.DatabaseVersion is { } db ? "MySQL " + db : "Not read");
        yield return new Fact(
            "SQL statement logging",
            f.SqlStatementLogging ? "On — every statement" : "Off",
            f.SqlStatementLogging ? "Logging is itself a cost here" : null);
        // The null-forgiving operator asserts that Duration returns text for this threshold.
        yield return new Fact("Slow-query threshold", ServerRules.Duration(f.SlowQueryThresholdMs)!);
        yield return new Fact(
            "Stall trigger",
            $"{ServerRules.Duration(f.StallTriggerMs)}, "
            + $"or {f.StallConcurrentSlowQueries} slow queries at once");
        yield return new Fact(
            "Connections visible", ServerRules.ScopeSentence(f.ProcessList),
            f.ProcessList == ProcessListScope.Limited
                ? "A blocker in the old system or the mobile API cannot be named"
                : null);
        // A count of 0 shows "0" with no tag; any positive count adds the note about missing
        // readings.
        yield return new Fact(
            "Captures dropped today", f.CapturesDroppedToday.ToString("N0"),
            f.CapturesDroppedToday > 0
                ? "The queue filled — some readings are missing"
                : null);
        // The tag appears whenever CollationProblem returns non-null, naming the wanted collation.
        yield return new Fact(
            "Connection collation", f.ConnectionCollation ?? "Not read",
            ServerRules.CollationProblem(f) is not null
                ? "Should be " + f.ConnectionCollationWanted
                : null);
    }

    // ---- The strip ----------------------------------------------------------

    private static string StripMeta(NowReading r)
    {
        // Counts only stall, start and deploy marks; spikes are left out of this line.
        int stalls = r.Marks.Count(m => m.Kind == ServerMarkKind.Stall);
        int restarts = r.Marks.Count(m => m.Kind == ServerMarkKind.Start);
        int deploys = r.Marks.Count(m => m.Kind == ServerMarkKind.Deploy);

        var parts = new List<string>();
        if (stalls > 0) parts.Add(Plural(stalls, "stall"));
        if (restarts > 0) parts.Add(Plural(restarts, "restart"));
        if (deploys > 0) parts.Add(Plural(deploys, "deploy"));
        // For example, 2 stalls and 1 deploy give "2 stalls, 1 deploy". If none of the three kinds
        // is present, such as when there are only spikes, the line says "no stalls".
        string marks = parts.Count == 0 ? "no stalls" : string.Join(", ", parts);

        return $"95th percentile per 5 minutes · {marks} · log scale, 100ms – 200s";
    }

    /// <summary>
    /// Adds an "s" for any count but 1: 1 gives "1 stall", 3 gives "3 stalls".
    /// </summary>
    private static string Plural(int n, string noun) => $"{n} {noun}{(n == 1 ? "" : "s")}";

    private static string StripLabel(NowReading r)
    {
        // The worst p95 among buckets that have one, or 0 when every bucket is empty or the strip
        // has no buckets.
        int worst = r.Strip.Where(b => b.P95Ms is not null)
                           .Select(b => b.P95Ms!.Value).DefaultIfEmpty(0).Max();
        // A null P95Ms compares false with >=, so empty buckets are never counted as slow.
        int slow = r.Strip.Count(b => b.P95Ms >= 5000);
        return $"The 95th percentile over the last 24 hours in 5-minute buckets."
               + $" Worst {ServerRules.Duration(worst)}; {slow} bucket"
               + (slow == 1 ? "" : "s") + " past Slow.";
    }

    /// <summary>
    /// Tooltip for one bar: the bucket start time, then either the p95 with the request count or
    /// "no requests".
    /// </summary>
    private static string BarTitle(StripBucket b)
    {
        string read = b.P95Ms is { } ms
            ? $"95th percentile {ServerRules.Duration(ms)} · {b.Requests:N0} requests"
            : "no requests";
        return $"{ServerRules.Nz(b.StartUtc, "HH:mm")} · {read}";
    }

    /// <summary>
    /// A null value gives 2px. Otherwise the share from LogShare is scaled by TrackPx and rounded,
    /// with a 2px floor so tiny values stay visible.
    /// </summary>
    private static int BarPx(int? ms) => ms is null
        ? 2
        : Math.Max(2, (int)Math.Round(ServerRules.LogShare(ms) * TrackPx));

    /// <summary>
    /// Linear in percent: 45 gives 0.45 × 72 = 32.4, so 32px. 150 is clamped to 100 and gives 72px.
    /// 1 gives 0.72, which rounds to 1 and is lifted to the 2px floor.
    /// </summary>
    private static int CpuBarPx(decimal? percent) => percent is null
        ? 2
        : Math.Max(2, (int)Math.Round(
            (double)Math.Clamp(percent.Value, 0m, 100m) / 100d * TrackPx));

    /// <summary>
    /// Same five ticks as Axis, taken from the CPU buckets: four bucket start times at the
    /// quarters, then "Now". An empty strip yields no ticks at all, not even "Now".
    /// </summary>
    private static IEnumerable<string> CpuAxis(NowReading r, CpuReading cpu)
    {
        if (cpu.Strip.Count == 0) yield break;
        for (int k = 0; k < 4; k++)
        {
            int at = Math.Min(cpu.Strip.Count - 1, k * cpu.Strip.Count / 4);
            yield return ServerRules.Nz(cpu.Strip[at].StartUtc, "HH:mm");
        }
        yield return "Now " + ServerRules.Nz(r.GeneratedUtc, "HH:mm");
    }

    /// <summary>
    /// Ticks are the start times of buckets at indices 0, n/4, n/2 and 3n/4, using integer
    /// division, followed by "Now" and the reading's time. With 288 buckets these are 0, 72, 144
    /// and 216. An empty strip yields nothing.
    /// </summary>
    private static IEnumerable<string> Axis(NowReading r)
    {
        if (r.Strip.Count == 0) yield break;
        for (int k = 0; k < 4; k++)
        {
            int at = Math.Min(r.Strip.Count - 1, k * r.Strip.Count / 4);
            yield return ServerRules.Nz(r.Strip[at].StartUtc, "HH:mm");
        }
        yield return "Now " + ServerRules.Nz(r.GeneratedUtc, "HH:mm");
    }

    /// <summary>
    /// Left is the horizontal offset in percent used for the mark's CSS left.
    /// </summary>
    private sealed record Placed(ServerMark Mark, double Left);

    /// <summary>
    /// Each mark's time is first placed on the day relative to GeneratedUtc, then the whole list
    /// goes through Spread. The result is read back by index, so it must line up one-to-one with
    /// r.Marks.
    /// </summary>
    private static IReadOnlyList<Placed> PlacedMarks(NowReading r)
    {
        var raw = r.Marks.Select(m => ServerRules.PositionOnDay(m.AtUtc, r.GeneratedUtc))
                         .ToList();
        IReadOnlyList<double> spread = ServerRules.Spread(raw, 1.5, 98.6, 0.6);
        return r.Marks.Select((m, i) => new Placed(m, spread[i])).ToList();
    }

    /// <summary>
    /// Gives the data-kind key that the legend glyphs also use; any kind other than stall, spike or
    /// deploy maps to "start".
    /// </summary>
    private static string KindKey(ServerMarkKind kind) => kind switch
    {
        ServerMarkKind.Stall => "stall",
        ServerMarkKind.Spike => "spike",
        ServerMarkKind.Deploy => "deploy",
        _ => "start",
    };

    /// <summary>
    /// A stall mark sends its StallId through OnOpenStall and a spike mark raises OnOpenFailures;
    /// every other kind does nothing.
    /// </summary>
    private async Task ActivateAsync(ServerMark mark)
    {
        if (mark.Kind == ServerMarkKind.Stall)
            await OnOpenStall.InvokeAsync(mark.StallId);
        else if (mark.Kind == ServerMarkKind.Spike)
            await OnOpenFailures.InvokeAsync();
    }
}
