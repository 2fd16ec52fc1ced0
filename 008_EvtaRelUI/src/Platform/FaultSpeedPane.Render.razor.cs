/*
 * Builds the Speed pane's markup by hand in a render tree. It has an optional slow-server control,
 * a card header with the reading pickers, an optional period strip and one body view. The body is
 * picked by a chain of branches over _kind, ByMonth and several error fields, and the first match
 * wins, so the order of the branches decides which view shows. Each picker either writes straight
 * into component state or calls SetAppAsync, PickSpan or OpenFlowRow, through EventCallbacks bound
 * to this component, so each pick is followed by a fresh render of this tree. Data comes from
 * fields filled elsewhere in the partial class, and every retry path calls LoadAsync.
 */
using System;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

// The faults page's Speed pane: how quickly the app answers its own calls.
// Beside it, Simulate a slow server.
public partial class FaultSpeedPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Each Open call must be matched by its Close call in the same order. The sequence numbers are
    /// fixed literals, one per call site, so Blazor's diff can match the same frame across renders
    /// even when branches appear or disappear.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre-pane fs");

        // Slow is read once into a local, so the ValueChanged lambda below captures this same
        // instance rather than reading Slow again when the option is clicked. When Slow is null
        // the whole simulation block is left out.
        SlowServerSimulation? slow = Slow;
        if (slow is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fs-sim");
            // AddMarkupContent inserts the string as raw HTML rather than escaped text, so the
            // fixed heading and explanation go in as a single static frame.
            builder.AddMarkupContent(4, "<div class=\"fs-sim-text\"><h2 class=\"fs-title\">Simulate a slow server</h2>"
                + "<span class=\"fs-k\">Every call this app makes waits before it is sent. This app only; nobody else is slowed, and it "
                + "is off when the app closes. Start or leave a view-as to see the opening screen.</span></div>");
            builder.OpenComponent<DsSegment>(5);
            builder.AddComponentParameter(6, "Options", SlowOptions);
            // The on state and the delay share one string. It is "off" when the simulation is not
            // on, and otherwise the key that SlowKey builds from the current delay.
            builder.AddComponentParameter(7, "Value", slow.IsOn ? SlowKey(slow.Delay) : "off");
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                // Option keys other than "off" are read as whole seconds: "5" becomes
                // TimeSpan.FromSeconds(5), and "off" becomes TimeSpan.Zero. A key that is not an
                // integer string makes int.Parse throw, so every key in SlowOptions except "off"
                // has to be one.
                slow.Set(value == "off" ? TimeSpan.Zero : TimeSpan.FromSeconds(int.Parse(value)));
            }));
            builder.AddComponentParameter(9, "AriaLabel", "How long each call waits");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The card holds the header, the optional period strip and exactly one body from the
        // branch chain below. It is closed by the first of the two CloseElement calls at the end.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "fs-card");

        builder.OpenComponent<DsCardHead>(12);
        builder.AddComponentParameter(13, "Title", SpeedRules.Title(_kind));
        builder.AddComponentParameter(14, "Hint", _countLine);
        builder.AddComponentParameter(15, "Class", "fs-head");
        // Actions is a RenderFragment, a delegate that writes into whatever builder the header
        // hands it. That is why its frames (sequences 17 to 26) are written against actions and
        // not against the outer builder.
        builder.AddComponentParameter(16, "Actions", (RenderFragment)(actions =>
        {
            if (AppReading)
            {
                actions.OpenComponent<DsSegment>(17);
                actions.AddComponentParameter(18, "Options", AppOptions);
                // A null _app is shown as the empty-string key, and the handler maps an empty
                // string back to null, so "no app chosen" round-trips through the segment. The
                // lambda returns SetAppAsync's Task, so the callback awaits it before this
                // component renders again.
                actions.AddComponentParameter(19, "Value", _app ?? string.Empty);
                actions.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    (string value) => SetAppAsync(value.Length == 0 ? null : value)));
                actions.AddComponentParameter(21, "AriaLabel", "Which app");
                actions.CloseComponent();
            }
            actions.OpenComponent<DsSegment>(22);
            actions.AddComponentParameter(23, "Options", ReadingOptions);
            // _kind.ToString() gives the enum member name and Enum.Parse reads it back. The
            // ReadingOptions keys therefore have to be the member names exactly, because this
            // overload is case-sensitive and throws on an unknown name.
            actions.AddComponentParameter(24, "Value", _kind.ToString());
            actions.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) =>
            {
                // The handler only sets _kind. Because the callback's receiver is this component,
                // a render follows, and the branch chain below then picks the matching body.
                _kind = Enum.Parse<SpeedReadingKind>(value);
            }));
            actions.AddComponentParameter(26, "AriaLabel", "Which reading to show");
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        // The period strip is drawn only when HasMonths is true. The current pick comes from
        // _span, and a new pick goes through PickSpan.
        if (HasMonths)
        {
            builder.OpenComponent<DsKindStrip>(27);
            builder.AddComponentParameter(28, "Segments", SpanSegments);
            builder.AddComponentParameter(29, "Value", _span);
            // PickSpan is wrapped in an Action<string> so that the factory's synchronous overload
            // is chosen.
            builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(PickSpan)));
            builder.AddComponentParameter(31, "AriaLabel", "Which period");
            builder.AddComponentParameter(32, "Bare", true);
            builder.CloseComponent();
        }

        // For ScreenLoads and Lag, the month branches come before the per-screen branches. So when
        // ByMonth is true these kinds always show the month view, and their grids further down are
        // reached only when ByMonth is false. Both month views get the same _months, _monthsError
        // and _loading; only Kind differs.
        if (_kind == SpeedReadingKind.ScreenLoads && ByMonth)
        {
            builder.OpenComponent<FaultSpeedMonthsView>(33);
            builder.AddComponentParameter(34, "Kind", SpeedReadingKind.ScreenLoads);
            builder.AddComponentParameter(35, "Months", _months);
            builder.AddComponentParameter(36, "Error", _monthsError);
            builder.AddComponentParameter(37, "Loading", _loading);
            builder.AddComponentParameter(38, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_kind == SpeedReadingKind.Lag && ByMonth)
        {
            builder.OpenComponent<FaultSpeedMonthsView>(39);
            builder.AddComponentParameter(40, "Kind", SpeedReadingKind.Lag);
            builder.AddComponentParameter(41, "Months", _months);
            builder.AddComponentParameter(42, "Error", _monthsError);
            builder.AddComponentParameter(43, "Loading", _loading);
            builder.AddComponentParameter(44, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_kind == SpeedReadingKind.Sittings)
        {
            builder.OpenComponent<FaultSittingsView>(45);
            builder.AddComponentParameter(46, "Reading", _sittings);
            builder.AddComponentParameter(47, "Error", _sittingsError);
            builder.AddComponentParameter(48, "Months", _months);
            builder.AddComponentParameter(49, "MonthsError", _monthsError);
            builder.AddComponentParameter(50, "ByMonth", ByMonth);
            builder.AddComponentParameter(51, "App", _app);
            builder.AddComponentParameter(52, "Loading", _loading);
            builder.AddComponentParameter(53, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_kind == SpeedReadingKind.Connections)
        {
            builder.OpenComponent<FaultConnectionsView>(54);
            builder.AddComponentParameter(55, "Reading", _connections);
            builder.AddComponentParameter(56, "Error", _connectionsError);
            builder.AddComponentParameter(57, "Months", _months);
            builder.AddComponentParameter(58, "MonthsError", _monthsError);
            builder.AddComponentParameter(59, "ByMonth", ByMonth);
            builder.AddComponentParameter(60, "App", _app);
            builder.AddComponentParameter(61, "Loading", _loading);
            builder.AddComponentParameter(62, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_kind == SpeedReadingKind.ScreenLoads)
        {
            // Each table-backed reading checks in this order: its error, then a reading whose
            // Ready is false, then the grid. `_loads is { Ready: false }` is false while _loads is
            // null, so before the first load the grid renders with empty rows and the Loading
            // flag, not the pending note.
            if (_loadsError is { } loadsError)
                RenderFailure(builder, 63, loadsError);
            else if (_loads is { Ready: false })
                RenderPending(builder, 75, "The screen_loads table is not on this database yet. Run scripts/pending/screen-loads-01.sql; until then the apps keep their loads and sends them once it is there.");
            else
            {
                builder.OpenComponent<DsDataGrid<ScreenLoadRow>>(79);
                builder.AddComponentParameter(80, "StateKey", "platform.faults.speed.loads");
                builder.AddComponentParameter(81, "Columns", _loadColumns);
                // A null _loads gives an empty row array here and an empty Note below, so the grid
                // can render before any reading has arrived.
                builder.AddComponentParameter(82, "Rows", _loads?.Screens ?? Array.Empty<ScreenLoadRow>());
                builder.AddComponentParameter(83, "Title", "Screen loads");
                builder.AddComponentParameter(84, "RowKey", _loadKey);
                builder.AddComponentParameter(85, "SearchPlaceholder", "Search a screen");
                builder.AddComponentParameter(86, "InitialSort", _byP95);
                builder.AddComponentParameter(87, "Loading", _loading);
                builder.AddComponentParameter(88, "CopyRows", true);
                builder.AddComponentParameter(89, "Note", _loads is { } loads ? SpeedRules.ScreenLoadsNote(loads) : string.Empty);
                builder.AddComponentParameter(90, "CountNoun", new GridCountNoun("screen", "screens"));
                builder.AddComponentParameter(91, "EmptyTitle", SpeedRules.EmptyTitle(SpeedReadingKind.ScreenLoads));
                builder.AddComponentParameter(92, "EmptyNote", SpeedRules.EmptyNote(SpeedReadingKind.ScreenLoads));
                builder.CloseComponent();
            }
        }
        else if (_kind == SpeedReadingKind.Lag)
        {
            // Lag follows the same order as screen loads: _lagsError first, then a reading that
            // isn't ready, then the grid.
            if (_lagsError is { } lagsError)
                RenderFailure(builder, 93, lagsError);
            else if (_lags is { Ready: false })
                RenderPending(builder, 105, "The screen_lags table is not on this database yet. Run scripts/pending/screen-lags-01.sql; until then the apps keep their counts and sends them once it is there.");
            else
            {
                builder.OpenComponent<DsDataGrid<ScreenLagRow>>(109);
                builder.AddComponentParameter(110, "StateKey", "platform.faults.speed.lag");
                builder.AddComponentParameter(111, "Columns", _lagColumns);
                builder.AddComponentParameter(112, "Rows", _lags?.Screens ?? Array.Empty<ScreenLagRow>());
                builder.AddComponentParameter(113, "Title", "Freezes and lag");
                builder.AddComponentParameter(114, "RowKey", _lagKey);
                builder.AddComponentParameter(115, "SearchPlaceholder", "Search a screen");
                builder.AddComponentParameter(116, "InitialSort", _byFrozen);
                builder.AddComponentParameter(117, "Loading", _loading);
                builder.AddComponentParameter(118, "CopyRows", true);
                builder.AddComponentParameter(119, "Note", _lags is { } lags ? SpeedRules.LagNote(lags) : string.Empty);
                builder.AddComponentParameter(120, "CountNoun", new GridCountNoun("screen", "screens"));
                builder.AddComponentParameter(121, "EmptyTitle", SpeedRules.EmptyTitle(SpeedReadingKind.Lag));
                builder.AddComponentParameter(122, "EmptyNote", SpeedRules.EmptyNote(SpeedReadingKind.Lag));
                builder.CloseComponent();
            }
        }
        else if (_kind == SpeedReadingKind.Editors)
        {
            // The Editors kind has two views. When OpenFlow is non-null, one editor's field grid
            // replaces the list of editors. Errors and a table that isn't ready still take
            // precedence over both views.
            if (_editorsError is { } editorsError)
                RenderFailure(builder, 123, editorsError);
            else if (_editors is { Ready: false })
                RenderPending(builder, 135, "The editor_trails table is not on this database yet. Run scripts/pending/editor-trails-01.sql; until then the apps keep their counts and sends them once it is there.");
            else if (OpenFlow is { } flow)
            {
                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "fs-head");
                builder.OpenElement(141, "button");
                builder.AddAttribute(142, "type", "button");
                builder.AddAttribute(143, "class", "tm-btn");
                builder.AddAttribute(144, "title", "Back to the editors");
                // The back button only clears _openFlow. The callback is bound to this component,
                // so a render follows straight after.
                builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _openFlow = null; }));
                builder.AddContent(146, "← All editors");
                builder.CloseElement();
                builder.OpenElement(148, "h3");
                builder.AddAttribute(149, "class", "fs-title");
                // The heading and the summary line for the chosen editor come from
                // EditorTrailRules, using flow.Flow and the whole flow.
                builder.AddContent(150, EditorTrailRules.FlowName(flow.Flow));
                builder.CloseElement();
                builder.OpenElement(152, "span");
                builder.AddAttribute(153, "class", "fs-k");
                builder.AddContent(154, EditorTrailRules.FlowLine(flow));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<DsDataGrid<EditorFieldRow>>(156);
                builder.AddComponentParameter(157, "StateKey", "platform.faults.speed.editorfields");
                builder.AddComponentParameter(158, "Columns", _fieldColumns);
                // The field rows come straight from the chosen flow, not from a separate load.
                builder.AddComponentParameter(159, "Rows", flow.Fields);
                builder.AddComponentParameter(160, "ShowTitle", true);
                builder.AddComponentParameter(161, "Title", "Fields");
                builder.AddComponentParameter(162, "RowKey", _fieldKey);
                builder.AddComponentParameter(163, "SearchPlaceholder", "Search a field");
                builder.AddComponentParameter(164, "InitialSort", _byPlace);
                builder.AddComponentParameter(165, "CopyRows", true);
                builder.AddComponentParameter(166, "Note", "Times in counts each time the keyboard went into a field, and came back to counts those after the first in a sitting. Time in it is the average for each time in, each stay cut at five minutes. Jumped back to names the fields above this one that people went back up to from it, the most first: a field often jumped back to from below may belong further down, or be easy to miss.");
                builder.AddComponentParameter(167, "CountNoun", new GridCountNoun("field", "fields"));
                builder.AddComponentParameter(168, "EmptyTitle", "No fields gone into");
                builder.AddComponentParameter(169, "EmptyNote", "Every sitting of this editor was opened and closed without going into a field.");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsDataGrid<EditorFlowRow>>(170);
                builder.AddComponentParameter(171, "StateKey", "platform.faults.speed.editors");
                builder.AddComponentParameter(172, "Columns", _flowColumns);
                builder.AddComponentParameter(173, "Rows", _editors?.Flows ?? Array.Empty<EditorFlowRow>());
                builder.AddComponentParameter(174, "Title", "Editors");
                builder.AddComponentParameter(175, "RowKey", _flowKey);
                builder.AddComponentParameter(176, "SearchPlaceholder", "Search an editor");
                builder.AddComponentParameter(177, "InitialSort", _bySittings);
                builder.AddComponentParameter(178, "Loading", _loading);
                builder.AddComponentParameter(179, "CopyRows", true);
                // Clicking a row hands the EditorFlowRow to OpenFlowRow. The factory wraps it as a
                // synchronous Action, like PickSpan above.
                builder.AddComponentParameter(180, "OnRowClick", EventCallback.Factory.Create<EditorFlowRow>(this, new Action<EditorFlowRow>(OpenFlowRow)));
                builder.AddComponentParameter(181, "Note", _editors is { } editors ? EditorTrailRules.Note(editors) : string.Empty);
                builder.AddComponentParameter(182, "CountNoun", new GridCountNoun("editor", "editors"));
                builder.AddComponentParameter(183, "EmptyTitle", "Nothing sent yet");
                builder.AddComponentParameter(184, "EmptyNote", "No computer has sent its editor trails in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that counts them may simply be waiting for the first sends.");
                builder.CloseComponent();
            }
        }
        else if (_kind == SpeedReadingKind.Feedback)
        {
            // The Feedback branch shows an error from _feedbackError, and otherwise checks
            // _feedbackOpens.Ready before showing its grid.
            if (_feedbackError is { } feedbackError)
                RenderFailure(builder, 185, feedbackError);
            else if (_feedbackOpens is { Ready: false })
                RenderPending(builder, 197, "The feedback_opens table is not on this database yet. Run scripts/pending/editor-trails-01.sql; until then the apps keep their counts and sends them once it is there.");
            else
            {
                builder.OpenComponent<DsDataGrid<FeedbackOpenRow>>(201);
                builder.AddComponentParameter(202, "StateKey", "platform.faults.speed.feedback");
                builder.AddComponentParameter(203, "Columns", _feedbackColumns);
                builder.AddComponentParameter(204, "Rows", _feedbackOpens?.Screens ?? Array.Empty<FeedbackOpenRow>());
                builder.AddComponentParameter(205, "Title", "Send feedback");
                builder.AddComponentParameter(206, "RowKey", _feedbackKey);
                builder.AddComponentParameter(207, "SearchPlaceholder", "Search a screen");
                builder.AddComponentParameter(208, "InitialSort", _byOpened);
                builder.AddComponentParameter(209, "Loading", _loading);
                builder.AddComponentParameter(210, "CopyRows", true);
                builder.AddComponentParameter(211, "Note", _feedbackOpens is { } opens ? EditorTrailRules.FeedbackNote(opens) : string.Empty);
                builder.AddComponentParameter(212, "CountNoun", new GridCountNoun("screen", "screens"));
                builder.AddComponentParameter(213, "EmptyTitle", "Nothing sent yet");
                builder.AddComponentParameter(214, "EmptyNote", "No computer has sent where Send feedback was opened in this window. The counts go with the screen loads, on sign-out, on closing and every four hours.");
                builder.CloseComponent();
            }
        }
        else if (_kind == SpeedReadingKind.Friction)
        {
            // Friction passes its reading, error and loading state to FaultFrictionView. There is
            // no error or readiness check here before the view is opened.
            builder.OpenComponent<FaultFrictionView>(215);
            builder.AddComponentParameter(216, "Reading", _friction);
            builder.AddComponentParameter(217, "Error", _frictionError);
            builder.AddComponentParameter(218, "Loading", _loading);
            builder.AddComponentParameter(219, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if ((_kind is SpeedReadingKind.Requests or SpeedReadingKind.Queries) && ServerError is { } serverError)
        {
            RenderFailure(builder, 220, serverError);
        }
        else if (_kind == SpeedReadingKind.Requests)
        {
            builder.OpenComponent<DsDataGrid<RequestSpeedRow>>(232);
            builder.AddComponentParameter(233, "StateKey", "platform.faults.speed.requests");
            builder.AddComponentParameter(234, "Columns", _requestColumns);
            // A null _requests gives an empty route list, and the grid shows the loading state and
            // then its empty text.
            builder.AddComponentParameter(235, "Rows", _requests?.Routes ?? Array.Empty<RequestSpeedRow>());
            builder.AddComponentParameter(236, "Title", "Requests");
            builder.AddComponentParameter(237, "RowKey", _requestKey);
            builder.AddComponentParameter(238, "SearchPlaceholder", "Search a route");
            builder.AddComponentParameter(239, "InitialSort", _byP95);
            builder.AddComponentParameter(240, "Loading", _loading);
            builder.AddComponentParameter(241, "CopyRows", true);
            builder.AddComponentParameter(242, "Note", "One row per route template — GET api/clients/{id} is one row whatever the id was. Timed in the API by middleware and rolled up every 5 minutes, so nothing is written per request. Counts and percentiles cover every app on this server, not this organisation, and are read at the rollup's bin resolution. The bar is a log scale.");
            builder.AddComponentParameter(243, "CountNoun", new GridCountNoun("route", "routes"));
            builder.AddComponentParameter(244, "EmptyTitle", SpeedRules.EmptyTitle(SpeedReadingKind.Requests));
            builder.AddComponentParameter(245, "EmptyNote", SpeedRules.EmptyNote(SpeedReadingKind.Requests));
            builder.CloseComponent();
        }
        else if (_kind == SpeedReadingKind.Queries)
        {
            builder.OpenComponent<DsDataGrid<SlowQueryRow>>(246);
            builder.AddComponentParameter(247, "StateKey", "platform.faults.speed.queries");
            builder.AddComponentParameter(248, "Columns", _queryColumns);
            // The query rows come from _queries; the Note is built by SpeedRules.QueriesNote only
            // once a reading exists.
            builder.AddComponentParameter(249, "Rows", _queries?.Queries ?? Array.Empty<SlowQueryRow>());
            builder.AddComponentParameter(250, "Title", "Queries");
            builder.AddComponentParameter(251, "RowKey", _queryKey);
            builder.AddComponentParameter(252, "SearchPlaceholder", "Search a query or a table");
            builder.AddComponentParameter(253, "InitialSort", _byMedian);
            builder.AddComponentParameter(254, "Loading", _loading);
            builder.AddComponentParameter(255, "CopyRows", true);
            builder.AddComponentParameter(256, "Note", _queries is { } queries ? SpeedRules.QueriesNote(queries) : string.Empty);
            builder.AddComponentParameter(257, "CountNoun", new GridCountNoun("query", "queries"));
            builder.AddComponentParameter(258, "EmptyTitle", SpeedRules.EmptyTitle(SpeedReadingKind.Queries));
            builder.AddComponentParameter(259, "EmptyNote", SpeedRules.EmptyNote(SpeedReadingKind.Queries));
            builder.CloseComponent();
        }
        else if (_error is { } error)
        {
            RenderFailure(builder, 260, error);
        }
        else if (_kind == SpeedReadingKind.Actions)
        {
            // Actions and the screens grid below both read from _reading and share _note; they
            // differ only in which rows and columns they show.
            builder.OpenComponent<DsDataGrid<ActionSpeedRow>>(272);
            builder.AddComponentParameter(273, "StateKey", "platform.faults.speed.actions");
            builder.AddComponentParameter(274, "Columns", _actionColumns);
            builder.AddComponentParameter(275, "Rows", _reading?.Actions ?? Array.Empty<ActionSpeedRow>());
            builder.AddComponentParameter(276, "Title", "Actions");
            builder.AddComponentParameter(277, "RowKey", _actionKey);
            builder.AddComponentParameter(278, "SearchPlaceholder", "Search an action or a screen");
            builder.AddComponentParameter(279, "InitialSort", _byP95);
            builder.AddComponentParameter(280, "Loading", _loading);
            builder.AddComponentParameter(281, "CopyRows", true);
            builder.AddComponentParameter(282, "Note", _note);
            builder.AddComponentParameter(283, "CountNoun", new GridCountNoun("action", "actions"));
            builder.AddComponentParameter(284, "EmptyTitle", SpeedRules.EmptyTitle(SpeedReadingKind.Actions));
            builder.AddComponentParameter(285, "EmptyNote", SpeedRules.EmptyNote(SpeedReadingKind.Actions));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsDataGrid<ScreenStayRow>>(286);
            builder.AddComponentParameter(287, "StateKey", "platform.faults.speed.screens");
            builder.AddComponentParameter(288, "Columns", _screenColumns);
            builder.AddComponentParameter(289, "Rows", _reading?.Screens ?? Array.Empty<ScreenStayRow>());
            builder.AddComponentParameter(290, "Title", "Time on screen");
            builder.AddComponentParameter(291, "RowKey", _screenKey);
            builder.AddComponentParameter(292, "SearchPlaceholder", "Search a screen");
            builder.AddComponentParameter(293, "InitialSort", _byP95);
            builder.AddComponentParameter(294, "Loading", _loading);
            builder.AddComponentParameter(295, "CopyRows", true);
            builder.AddComponentParameter(296, "Note", _note);
            builder.AddComponentParameter(297, "CountNoun", new GridCountNoun("screen", "screens"));
            builder.AddComponentParameter(298, "EmptyTitle", SpeedRules.EmptyTitle(SpeedReadingKind.Screens));
            builder.AddComponentParameter(299, "EmptyNote", SpeedRules.EmptyNote(SpeedReadingKind.Screens));
            builder.CloseComponent();
        }

        // These close the fs-card div opened under sequence 11 and then the centre-pane div opened
        // under sequence 1, in that order.
        builder.CloseElement();
        builder.CloseElement();
    }

    // A reading that failed: the message, and a way to ask again.
    private void RenderFailure(RenderTreeBuilder builder, int sequence, string message)
    {
        // OpenRegion starts a fresh sequence space. The inner numbers 0 to 10 therefore cannot
        // clash with the caller's numbers, and the same helper can be called from several
        // branches, each with its own outer sequence.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "fq-partial");
        // role="alert" makes assistive technology announce the failure message at once.
        builder.AddAttribute(2, "role", "alert");
        builder.AddContent(3, message);
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pgfail-actions");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "ds-btn-primary");
        // Try again calls LoadAsync, the same method the child views get as OnRetry. This helper
        // is an instance method because the callback needs this component as its receiver.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddContent(10, "Try again");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // A reading whose table is not on this database yet.
    private static void RenderPending(RenderTreeBuilder builder, int sequence, string message)
    {
        // RenderPending is static because it wires no handler. role="status" asks screen readers
        // to announce the text politely, without interrupting.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "fq-partial");
        builder.AddAttribute(2, "role", "status");
        builder.AddContent(3, message);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
