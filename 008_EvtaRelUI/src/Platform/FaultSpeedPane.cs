/*
 * Builds the column definitions for nine grids of speed and usage readings: screen loads, screen
 * lag, editor flows, editor fields, feedback opens, request routes, slow queries, actions and
 * screen stays. The constructor sets the pane's starting state and then fills one column list per
 * row type. Each GridColumn maps a row to its display text and, where set, a sub-line, a sort
 * value, a summed total or a custom render fragment. The values are lambdas, so nothing is read
 * from a row at construction time; each is run per row when the grid asks for it. Formatting and
 * band maths are handed to SpeedRules, ScreenLoadBands, EditorTrailRules, EditorTrailBands and
 * ServerRules.
 */
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Platform;

public partial class FaultSpeedPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Sets every field in one pass, with no parameters and no I/O, so the column lists exist
    /// before the component first renders. The only work here is building objects and lambdas.
    /// </summary>
    public FaultSpeedPane()
    {
        // The pane starts on the "recent" span.
        _span = "recent";
        // The loading state carries the message shown while readings are fetched.
        _loading = new GridLoading("Reading what the app has timed");
        // The count line and note start as empty strings rather than null.
        _countLine = string.Empty;
        // Left empty until there is something to say.
        _note = string.Empty;

        // Screen load columns. The 95th percentile column sorts on P95 * 1,000,000 + SlowestMs, so
        // rows in the same band are ordered by their slowest load. For example, band 3 with a
        // slowest of 4,200 ms gives 3,004,200, which sorts above band 3 with 900 ms (3,000,900).
        // The tie-break only holds while SlowestMs stays under 1,000,000. The "Waiting on
        // Raldalio" share is only worked out when AverageMs is above zero; otherwise it reads "no
        // calls", so it never divides by zero.
        _loadColumns =
        [
            new GridColumn<ScreenLoadRow>
            {
                // Screen is the grid's picker filter under the "Where" section. It sets no
                // SortValue or SortLabels, unlike the numeric columns below, and it sets no Sum.
                Key = "screen", FilterSection = "Where", Label = "Screen", Width = "minmax(220px,1fr)", Noun = "screen",
                FilterKind = GridFilterKind.Picker, Value = r => r.Screen,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "opens", Label = "Opens", Width = "96px", Mono = true, Tone = "muted", Noun = "opens",
                SortLabels = ("fewest first", "most first"), Sum = true, SumValue = r => r.Opens, SumFormat = n => n.ToString("N0"), SumLabel = "opens",
                Value = r => r.Opens.ToString("N0"), SortValue = r => r.Opens,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "median", Label = "Median", Width = "110px", Mono = true, Tone = "muted", Noun = "median",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => ScreenLoadBands.Label(r.Median), SortValue = r => r.Median,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "p95", Label = "95th percentile", Width = "186px", Noun = "the 95th percentile",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => ScreenLoadBands.Label(r.P95),
                SortValue = r => r.P95 * 1_000_000L + r.SlowestMs,
                Render = r => builder =>
                {
                    // Sequence numbers 0, 1 and 2 are fixed literals, as Blazor's render tree
                    // diffing expects, so the same frame keeps the same number on every render.
                    builder.OpenComponent<SpeedReadingCell>(0);
                    // The cell's Ms is not a raw duration but SpeedRules.BandMs built from the
                    // band and the slowest load. The sort key above also pairs P95 with SlowestMs.
                    // The P95 * 1_000_000L product is done in long, because the L suffix widens
                    // it, so a large band cannot overflow int.
                    builder.AddComponentParameter(1, "Ms", SpeedRules.BandMs(r.P95, r.SlowestMs));
                    // The text is the band label, the same one the Value lambda gives, so the
                    // plain and rendered views of this column agree.
                    builder.AddComponentParameter(2, "Text", ScreenLoadBands.Label(r.P95));
                    // Closes the component opened at sequence 0, and every OpenComponent here
                    // needs its matching CloseComponent.
                    builder.CloseComponent();
                },
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "average", Label = "Average", Width = "96px", Mono = true, Tone = "muted", Noun = "average load",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.AverageMs), SortValue = r => r.AverageMs,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "server", Label = "Waiting on Raldalio", Width = "150px", Mono = true, Tone = "muted",
                Noun = "time waiting on Raldalio", SortLabels = ("least first", "most first"),
                Value = r => SpeedRules.Duration(r.AverageServerMs),
                Sub = r => r.AverageMs > 0 ? $"{Math.Round(100.0 * r.AverageServerMs / r.AverageMs):0}% of the load" : "no calls",
                SortValue = r => r.AverageServerMs,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "calls", Label = "Calls", Width = "84px", Mono = true, Tone = "muted", Noun = "calls per load",
                SortLabels = ("fewest first", "most first"),
                Value = r => r.CallsPerOpen.ToString("0.#"), SortValue = r => r.CallsPerOpen,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "slowest", Label = "Slowest", Width = "100px", Mono = true, Tone = "muted", Noun = "slowest load",
                SortLabels = ("quickest first", "slowest first"), Value = r => SpeedRules.Duration(r.SlowestMs), SortValue = r => r.SlowestMs,
            },
            new GridColumn<ScreenLoadRow>
            {
                Key = "left", Label = "Left before loaded", Width = "150px", Mono = true, Tone = "muted",
                Noun = "loads left early", SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.LeftEarly, SumFormat = n => n.ToString("N0"), SumLabel = "left early",
                Value = r => r.LeftEarly.ToString("N0"), SortValue = r => r.LeftEarly,
            },
        ];

        // Lag columns for ScreenLagRow. Several columns pick their sort value to match the
        // headline figure, but "Time frozen" sorts on the total frozen time while its cell is
        // given the longest single freeze. The slow presses column uses the same million-times
        // tie-break as the load percentile. For example, 2 slow presses with a longest of 350 ms
        // give 2,000,350, which sorts above 2 presses with a longest of 120 ms (2,000,120), as
        // long as the longest press stays under 1,000,000 ms.
        _lagColumns =
        [
            new GridColumn<ScreenLagRow>
            {
                // The sub-line under each screen name comes from SpeedRules.OpensLine, which takes
                // the whole row.
                Key = "screen", FilterSection = "Where", Label = "Screen", Width = "minmax(220px,1fr)", Noun = "screen",
                FilterKind = GridFilterKind.Picker, Value = r => r.Screen,
                Sub = r => SpeedRules.OpensLine(r),
            },
            new GridColumn<ScreenLagRow>
            {
                Key = "freezes", Label = "Freezes", Width = "150px", Mono = true, Tone = "muted", Noun = "freezes",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Freezes, SumFormat = n => n.ToString("N0"), SumLabel = "freezes",
                Value = r => r.Freezes.ToString("N0"),
                Sub = r => r.Freezes == 0 ? "none" : $"{r.PageFreezes:N0} page, {r.HostFreezes:N0} window",
                SortValue = r => r.Freezes,
            },
            new GridColumn<ScreenLagRow>
            {
                Key = "frozen", Label = "Time frozen", Width = "200px", Noun = "time frozen",
                SortLabels = ("least first", "most first"),
                Value = r => SpeedRules.FrozenLine(r),
                SortValue = r => r.FreezeMs,
                Render = r => builder =>
                {
                    // Same fixed-sequence render as the other SpeedReadingCell columns. This one
                    // passes both Ms and Text.
                    builder.OpenComponent<SpeedReadingCell>(0);
                    // Ms is FreezeLongestMs, the longest single freeze, while SortValue is
                    // FreezeMs, the total. So sorting by this column can order a row with many
                    // short freezes above one with a single long freeze, even though the cell
                    // reads shorter.
                    builder.AddComponentParameter(1, "Ms", r.FreezeLongestMs);
                    // The text is the same SpeedRules.FrozenLine used as this column's Value.
                    builder.AddComponentParameter(2, "Text", SpeedRules.FrozenLine(r));
                    // Closes the SpeedReadingCell opened at sequence 0.
                    builder.CloseComponent();
                },
            },
            new GridColumn<ScreenLagRow>
            {
                Key = "presses", Label = "Slow presses", Width = "170px", Mono = true, Tone = "muted", Noun = "slow presses",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.SlowPresses, SumFormat = n => n.ToString("N0"), SumLabel = "slow presses",
                Value = r => r.SlowPresses.ToString("N0"),
                Sub = r => SpeedRules.PressesLine(r),
                SortValue = r => r.SlowPresses * 1_000_000L + r.SlowPressLongestMs,
            },
            new GridColumn<ScreenLagRow>
            {
                Key = "rate", Label = "Redraws", Width = "150px", Mono = true, Tone = "muted", Noun = "redraws a minute",
                SortLabels = ("fewest first", "most first"),
                Value = r => SpeedRules.PerMinute(r.RendersPerMinute), Sub = r => $"{r.Renders:N0} in all",
                SortValue = r => r.RendersPerMinute,
            },
            new GridColumn<ScreenLagRow>
            {
                Key = "slowdraws", Label = "Slow redraws", Width = "150px", Mono = true, Tone = "muted", Noun = "slow redraws",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.SlowRenders, SumFormat = n => n.ToString("N0"), SumLabel = "slow redraws",
                Value = r => r.SlowRenders.ToString("N0"),
                Sub = r => r.SlowRenders == 0 ? "none" : "slowest " + SpeedRules.Duration(r.SlowRenderLongestMs),
                SortValue = r => r.SlowRenders,
            },
            new GridColumn<ScreenLagRow>
            {
                Key = "busiest", Label = "Busiest components", Width = "minmax(260px,1fr)", Tone = "muted", Noun = "busiest components",
                Value = r => SpeedRules.Busiest(r, 3),
                Sub = r => SpeedRules.SlowestParts(r),
            },
        ];

        // Editor flow columns for EditorFlowRow. Percentages and per-sitting rates are formatted
        // through EditorTrailRules with the sitting count passed alongside. The sort values still
        // use the raw SavedPercent, StraightDownPercent and per-sitting figures. "Median time"
        // sorts on MedianBand, a band index rather than milliseconds, and the text is that band's
        // label from EditorTrailBands. The "Jumps back up" and "Scroll reversals" values append "
        // a sitting" to whatever PerSitting returns.
        _flowColumns =
        [
            new GridColumn<EditorFlowRow>
            {
                // The main text is the name from EditorTrailRules.FlowName, and the raw Flow key
                // is shown as the sub-line beneath it. This is the grid's picker filter under
                // "Where".
                Key = "flow", FilterSection = "Where", Label = "Editor", Width = "minmax(220px,1fr)", Noun = "editor",
                FilterKind = GridFilterKind.Picker, Value = r => EditorTrailRules.FlowName(r.Flow),
                Sub = r => r.Flow,
            },
            new GridColumn<EditorFlowRow>
            {
                Key = "sittings", Label = "Sittings", Width = "220px", Mono = true, Tone = "muted", Noun = "sittings",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Sittings, SumFormat = n => n.ToString("N0"), SumLabel = "sittings",
                Value = r => r.Sittings.ToString("N0"),
                Sub = r => EditorTrailRules.SittingsLine(r),
                SortValue = r => r.Sittings,
            },
            new GridColumn<EditorFlowRow>
            {
                Key = "saved", Label = "Saved", Width = "90px", Mono = true, Tone = "muted", Noun = "saved",
                SortLabels = ("least first", "most first"),
                Value = r => EditorTrailRules.Percent(r.SavedPercent, r.Sittings),
                SortValue = r => r.SavedPercent,
            },
            new GridColumn<EditorFlowRow>
            {
                Key = "median", Label = "Median time", Width = "120px", Mono = true, Tone = "muted", Noun = "median time",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => EditorTrailBands.Label(r.MedianBand), SortValue = r => r.MedianBand,
            },
            new GridColumn<EditorFlowRow>
            {
                Key = "straight", Label = "Straight down", Width = "130px", Mono = true, Tone = "muted", Noun = "filled straight down",
                SortLabels = ("least first", "most first"),
                Value = r => EditorTrailRules.Percent(r.StraightDownPercent, r.Sittings),
                Sub = r => $"{r.StraightDown:N0} of {r.Sittings:N0}",
                SortValue = r => r.StraightDownPercent,
            },
            new GridColumn<EditorFlowRow>
            {
                Key = "jumps", Label = "Jumps back up", Width = "minmax(220px,1fr)", Tone = "muted",
                Noun = "jumps back up a sitting", SortLabels = ("fewest first", "most first"),
                Value = r => EditorTrailRules.PerSitting(r.BackJumpsPerSitting, r.Sittings) + " a sitting",
                Sub = r => EditorTrailRules.TopJump(r),
                SortValue = r => r.BackJumpsPerSitting,
            },
            new GridColumn<EditorFlowRow>
            {
                Key = "scroll", Label = "Scroll reversals", Width = "140px", Mono = true, Tone = "muted",
                Noun = "scroll reversals a sitting", SortLabels = ("fewest first", "most first"),
                Value = r => EditorTrailRules.PerSitting(r.ScrollReversalsPerSitting, r.Sittings) + " a sitting",
                Sub = r => $"{r.ScrollReversals:N0} in all",
                SortValue = r => r.ScrollReversalsPerSitting,
            },
        ];

        // Field columns for EditorFieldRow. This grid has no column with a FilterSection or
        // picker. The "Left blank" sort maps rows with SavedSeen of 0 to -1.0, below any real
        // share, so they sort below 0% rows. For example, 3 blank out of 12 saves sorts at 0.25.
        // The "Time in it" column shows "—" and no sub-line when Visits is 0, though it still
        // sorts on AverageMs. "Jumped back to" sorts on the sum of Jumps across JumpedBackTo,
        // which is 0 for an empty list, and the result is cast to IComparable.
        _fieldColumns =
        [
            new GridColumn<EditorFieldRow>
            {
                // Place shows "—" when it equals double.MaxValue. Because the sort uses the raw
                // value, those rows sort after every real place on "first first". Real places use
                // "0.#": 2.5 shows "2.5" and 3.0 shows "3".
                Key = "place", Label = "Place", Width = "72px", Mono = true, Tone = "muted",
                Noun = "place on the form", SortLabels = ("first first", "last first"),
                Value = r => r.Place < double.MaxValue ? r.Place.ToString("0.#") : "—",
                SortValue = r => r.Place,
            },
            new GridColumn<EditorFieldRow> { Key = "field", Label = "Field", Width = "minmax(200px,1fr)", Noun = "field", Value = r => r.Key },
            new GridColumn<EditorFieldRow>
            {
                Key = "times", Label = "Times in", Width = "170px", Mono = true, Tone = "muted", Noun = "times in",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Visits, SumFormat = n => n.ToString("N0"), SumLabel = "times in",
                Value = r => r.Visits.ToString("N0"),
                Sub = r => EditorTrailRules.ReturnsLine(r),
                SortValue = r => r.Visits,
            },
            new GridColumn<EditorFieldRow>
            {
                Key = "returns", Label = "Came back to", Width = "120px", Mono = true, Tone = "muted",
                Noun = "times came back to", SortLabels = ("fewest first", "most first"),
                Value = r => r.ReturnVisits.ToString("N0"),
                SortValue = r => r.ReturnVisits,
            },
            new GridColumn<EditorFieldRow>
            {
                Key = "blank", Label = "Left blank", Width = "150px", Mono = true, Tone = "muted", Noun = "left blank",
                SortLabels = ("least first", "most first"),
                Value = r => EditorTrailRules.BlankLine(r),
                SortValue = r => r.SavedSeen == 0 ? -1.0 : (double)r.LeftBlank / r.SavedSeen,
            },
            new GridColumn<EditorFieldRow>
            {
                Key = "time", Label = "Time in it", Width = "110px", Mono = true, Tone = "muted", Noun = "time in it each time",
                SortLabels = ("least first", "most first"),
                Value = r => r.Visits == 0 ? "—" : SpeedRules.Duration(r.AverageMs),
                Sub = r => r.Visits == 0 ? null : "each time",
                SortValue = r => r.AverageMs,
            },
            new GridColumn<EditorFieldRow>
            {
                Key = "jumped", Label = "Jumped back to", Width = "minmax(220px,1fr)", Tone = "muted", Noun = "jumped back to",
                Value = r => EditorTrailRules.JumpedBack(r),
                SortValue = r => (IComparable)r.JumpedBackTo.Sum(j => j.Jumps),
            },
        ];

        // Feedback columns for FeedbackOpenRow. Opened and Sent are both summed.
        _feedbackColumns =
        [
            new GridColumn<FeedbackOpenRow>
            {
                // Screen is the picker filter under "Where", with no sort key.
                Key = "screen", FilterSection = "Where", Label = "Screen", Width = "minmax(220px,1fr)", Noun = "screen",
                FilterKind = GridFilterKind.Picker, Value = r => r.Screen,
            },
            new GridColumn<FeedbackOpenRow>
            {
                Key = "opened", Label = "Opened", Width = "110px", Mono = true, Tone = "muted", Noun = "times opened",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Opened, SumFormat = n => n.ToString("N0"), SumLabel = "opened",
                Value = r => r.Opened.ToString("N0"), SortValue = r => r.Opened,
            },
            new GridColumn<FeedbackOpenRow>
            {
                Key = "sent", Label = "Sent", Width = "150px", Mono = true, Tone = "muted", Noun = "sent",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Sent, SumFormat = n => n.ToString("N0"), SumLabel = "sent",
                Value = r => r.Sent.ToString("N0"),
                Sub = r => r.Opened != 0 ? $"{r.SentPercent:0}% of opens" : null,
                SortValue = r => r.Sent,
            },
        ];

        // Request route columns for RequestSpeedRow. Calls and errors are summed. Median,
        // percentile and slowest sort on raw milliseconds, and "When it was slowest" sorts on the
        // raw SlowestAtUtc value. Its text goes through ServerRules.Nz with a "d MMM HH:mm"
        // pattern, giving a day, short month name and 24-hour time.
        _requestColumns =
        [
            new GridColumn<RequestSpeedRow>
            {
                // Route is the picker filter, and it sits under the "What" section rather than
                // "Where".
                Key = "route", FilterSection = "What", Label = "Route", Width = "minmax(250px,1fr)", Mono = true, Noun = "route",
                FilterKind = GridFilterKind.Picker, Value = r => r.Route,
            },
            new GridColumn<RequestSpeedRow>
            {
                Key = "calls", Label = "Calls", Width = "104px", Mono = true, Tone = "muted", Noun = "calls",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Calls, SumFormat = n => n.ToString("N0"), SumLabel = "calls",
                Value = r => r.Calls.ToString("N0"), SortValue = r => r.Calls,
            },
            new GridColumn<RequestSpeedRow>
            {
                Key = "errors", Label = "Errors", Width = "98px", Mono = true, Tone = "muted", Noun = "errors",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Errors, SumFormat = n => n.ToString("N0"), SumLabel = "errors",
                Value = r => r.Errors.ToString("N0"), SortValue = r => r.Errors,
            },
            new GridColumn<RequestSpeedRow>
            {
                Key = "median", Label = "Median", Width = "104px", Mono = true, Tone = "muted", Noun = "median",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.MedianMs), SortValue = r => r.MedianMs,
            },
            new GridColumn<RequestSpeedRow>
            {
                Key = "p95", Label = "95th percentile", Width = "186px", Noun = "the 95th percentile",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.P95Ms),
                SortValue = r => r.P95Ms,
                Render = r => builder =>
                {
                    // Unlike the screen load column, this render passes only Ms and no Text
                    // parameter, so the cell gets just the millisecond reading.
                    builder.OpenComponent<SpeedReadingCell>(0);
                    // Ms here is the raw P95Ms, the same value the column sorts on.
                    builder.AddComponentParameter(1, "Ms", r.P95Ms);
                    // Closes the cell opened at sequence 0.
                    builder.CloseComponent();
                },
            },
            new GridColumn<RequestSpeedRow>
            {
                Key = "slowest", Label = "Slowest", Width = "108px", Mono = true, Tone = "muted", Noun = "slowest call",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.SlowestMs), SortValue = r => r.SlowestMs,
            },
            new GridColumn<RequestSpeedRow>
            {
                Key = "when", Label = "When it was slowest", Width = "150px", Mono = true, Tone = "muted",
                Noun = "when it was slowest", SortLabels = ("oldest first", "newest first"),
                Value = r => ServerRules.Nz(r.SlowestAtUtc, "d MMM HH:mm"), SortValue = r => r.SlowestAtUtc,
            },
        ];

        // Slow query columns for SlowQueryRow. The query column draws its own two-line cell
        // instead of using Value and Sub. The routes column reduces the route list to a single
        // label and sets Filter = true with no sort key. 0 routes gives "No route", 1 gives that
        // route itself, and 3 gives "3 routes".
        _queryColumns =
        [
            new GridColumn<SlowQueryRow>
            {
                // Table may be null, and both the Sub lambda and the custom render fall back to
                // the same "no table named" text, so the two views match.
                Key = "shape", Label = "Query", Width = "minmax(300px,1fr)", Mono = true, Noun = "query",
                Value = r => r.Shape,
                Sub = r => r.Table ?? "no table named",
                Render = r => builder =>
                {
                    // The outer span with class fsv-cell2 wraps the two lines. Sequence numbers 0
                    // to 7 are fixed literals, one per frame.
                    builder.OpenElement(0, "span");
                    // The class is set on the outer span opened at sequence 0.
                    builder.AddAttribute(1, "class", "fsv-cell2");
                    // The shape goes in a b element as the first line.
                    builder.OpenElement(2, "b");
                    // The fq-shape class marks the shape line.
                    builder.AddAttribute(3, "class", "fq-shape");
                    // The full shape also goes in the title attribute, so a browser tooltip shows
                    // the whole text when hovered.
                    builder.AddAttribute(4, "title", r.Shape);
                    // The same shape is the visible content.
                    builder.AddContent(5, r.Shape);
                    // Closes the b element before the second line opens.
                    builder.CloseElement();
                    // The second line is a plain span under the shape.
                    builder.OpenElement(6, "span");
                    // Repeats the null fallback used by Sub.
                    builder.AddContent(7, r.Table ?? "no table named");
                    // Closes the inner span.
                    builder.CloseElement();
                    // Closes the outer span. The three open calls and three close calls must stay
                    // paired.
                    builder.CloseElement();
                },
            },
            new GridColumn<SlowQueryRow>
            {
                Key = "hits", Label = "Times over the threshold", Width = "148px", Mono = true, Tone = "muted", Noun = "slow runs",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Hits, SumFormat = n => n.ToString("N0"), SumLabel = "slow runs",
                Value = r => r.Hits.ToString("N0"), SortValue = r => r.Hits,
            },
            new GridColumn<SlowQueryRow>
            {
                Key = "median", Label = "Median of those", Width = "186px", Noun = "the median of the slow runs",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.MedianMs), SortValue = r => r.MedianMs,
                Render = r => builder =>
                {
                    // The median of the slow runs is drawn as a SpeedReadingCell with only Ms.
                    builder.OpenComponent<SpeedReadingCell>(0);
                    // Ms is MedianMs, the column's sort value, so the cell reading and the order
                    // agree.
                    builder.AddComponentParameter(1, "Ms", r.MedianMs);
                    // Closes the cell opened at sequence 0.
                    builder.CloseComponent();
                },
            },
            new GridColumn<SlowQueryRow>
            {
                Key = "slowest", Label = "Slowest", Width = "110px", Mono = true, Tone = "muted", Noun = "slowest run",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.SlowestMs), SortValue = r => r.SlowestMs,
            },
            new GridColumn<SlowQueryRow>
            {
                Key = "routes", FilterSection = "What", Label = "Ran under", Width = "152px", Tone = "muted", Noun = "routes",
                Value = r => r.Routes.Count switch { 0 => "No route", 1 => r.Routes[0], var n => $"{n} routes" }, Filter = true,
            },
            new GridColumn<SlowQueryRow>
            {
                Key = "seen", Label = "Last seen", Width = "150px", Mono = true, Tone = "muted", Noun = "last seen",
                SortLabels = ("oldest first", "newest first"),
                Value = r => ServerRules.Nz(r.LastSeenUtc, "d MMM HH:mm"), SortValue = r => r.LastSeenUtc,
            },
        ];

        // Action columns for ActionSpeedRow. Runs and failures are summed, and the timing columns
        // sort on raw milliseconds.
        _actionColumns =
        [
            new GridColumn<ActionSpeedRow>
            {
                // The action name is the picker filter under "What". The screen is its sub-line,
                // also declared as a GridSubField keyed "where" and labelled "Where in the app".
                Key = "action", FilterSection = "What", Label = "Action", Width = "230px", Noun = "action",
                FilterKind = GridFilterKind.Picker, Value = r => r.Action, Sub = r => r.Screen,
                SubField = new GridSubField("where", "Where in the app", "where", null, true, null, true),
            },
            new GridColumn<ActionSpeedRow>
            {
                Key = "runs", Label = "Runs", Width = "104px", Mono = true, Tone = "muted", Noun = "runs",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Runs, SumFormat = n => n.ToString("N0"), SumLabel = "runs",
                Value = r => r.Runs.ToString("N0"), SortValue = r => r.Runs,
            },
            new GridColumn<ActionSpeedRow>
            {
                Key = "median", Label = "Median", Width = "104px", Mono = true, Tone = "muted", Noun = "median",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.MedianMs), SortValue = r => r.MedianMs,
            },
            new GridColumn<ActionSpeedRow>
            {
                Key = "p95", Label = "95th percentile", Width = "186px", Noun = "the 95th percentile",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.P95Ms),
                SortValue = r => r.P95Ms,
                Render = r => builder =>
                {
                    // Same Ms-only render as the request and action percentiles.
                    builder.OpenComponent<SpeedReadingCell>(0);
                    builder.AddComponentParameter(1, "Ms", r.P95Ms);
                    builder.CloseComponent();
                },
            },
            new GridColumn<ActionSpeedRow>
            {
                Key = "slowest", Label = "Slowest", Width = "112px", Mono = true, Tone = "muted", Noun = "slowest run",
                SortLabels = ("quickest first", "slowest first"),
                Value = r => SpeedRules.Duration(r.SlowestMs), SortValue = r => r.SlowestMs,
            },
            new GridColumn<ActionSpeedRow>
            {
                Key = "failed", Label = "Failed", Width = "104px", Mono = true, Tone = "muted", Noun = "failures",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Failed, SumFormat = n => n.ToString("N0"), SumLabel = "failed",
                Value = r => r.Failed.ToString("N0"), SortValue = r => r.Failed,
            },
        ];

        // Screen stay columns for ScreenStayRow. The sort labels read shortest and longest, since
        // these are stays rather than loads. The sub-line under the screen name says "1 person"
        // only when People is exactly 1. Any other count, including 0, uses the plural with N0
        // grouping, such as "1,204 people".
        _screenColumns =
        [
            new GridColumn<ScreenStayRow>
            {
                // The screen is the picker filter under "Where", with no sort key.
                Key = "screen", FilterSection = "Where", Label = "Screen", Width = "260px", Noun = "screen",
                FilterKind = GridFilterKind.Picker, Value = r => r.Screen,
                Sub = r => r.People == 1 ? "1 person" : $"{r.People:N0} people",
            },
            new GridColumn<ScreenStayRow>
            {
                Key = "opens", Label = "Opens", Width = "104px", Mono = true, Tone = "muted", Noun = "opens",
                SortLabels = ("fewest first", "most first"), Sum = true,
                SumValue = r => r.Opens, SumFormat = n => n.ToString("N0"), SumLabel = "opens",
                Value = r => r.Opens.ToString("N0"), SortValue = r => r.Opens,
            },
            new GridColumn<ScreenStayRow>
            {
                Key = "median", Label = "Median stay", Width = "116px", Mono = true, Tone = "muted", Noun = "median stay",
                SortLabels = ("shortest first", "longest first"),
                Value = r => SpeedRules.Duration(r.MedianMs), SortValue = r => r.MedianMs,
            },
            new GridColumn<ScreenStayRow>
            {
                Key = "p95", Label = "95th percentile", Width = "186px", Noun = "the 95th percentile",
                SortLabels = ("shortest first", "longest first"),
                Value = r => SpeedRules.Duration(r.P95Ms),
                SortValue = r => r.P95Ms,
                Render = r => builder =>
                {
                    // Draws the stay percentile as a SpeedReadingCell with only Ms, set from
                    // P95Ms, the same value the column sorts on.
                    builder.OpenComponent<SpeedReadingCell>(0);
                    builder.AddComponentParameter(1, "Ms", r.P95Ms);
                    builder.CloseComponent();
                },
            },
            new GridColumn<ScreenStayRow>
            {
                Key = "longest", Label = "Longest stay", Width = "116px", Mono = true, Tone = "muted", Noun = "longest stay",
                SortLabels = ("shortest first", "longest first"),
                Value = r => SpeedRules.Duration(r.LongestMs), SortValue = r => r.LongestMs,
            },
        ];
    }
}
