/*
 * Builds the column sets for the grids of the FaultSpeedPane component: field edit trails, screens
 * people were sent back from, HTTP routes, repeated SQL, actions, and time spent on screens. Each
 * method creates a new array on every call, so a caller gets fresh GridColumn objects each time.
 * Each column gets a name, a value to sort by, and cell text, and some also get markup; formatting
 * is handed to SpeedRules, ServerRules and EditorTrailRules. Count columns pass the value as
 * decimal with an N0 formatter and also set Sort to the raw count. _flowsNamed keeps only flows
 * whose Flow equals the given name exactly, and gives null when _flows is null.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Management;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform
{
    /// <summary>
    /// <para>What the fault and the speed say, in two passes.</para>
    ///
    /// <para>The faults: a field whose value was typed and left blank, a
    /// screen a person was sent back from.</para>
    ///
    /// <para>The speed: a route's answer time and errors, a database query run
    /// many times, an action and how long it took, a screen left open.</para>
    /// </summary>
    public partial class FaultSpeedPane : ComponentBase, IDisposable
    {
        /// <summary>
        /// <para>The flows whose name is <paramref name="open"/>.</para>
        /// </summary>
        private IReadOnlyList<EditorFlowRow>? _flowsNamed(string open)
            => _flows?.Where(f => f.Flow == open).ToList();

        /// <summary>
        /// <para>What someone typed into a field, how often they came back to
        /// it, and what came of it at the end.</para>
        /// </summary>
        private GridColumn<EditorFieldRow>[] _fieldColumns() => new[]
        {
            new GridColumn<EditorFieldRow>("Place",
                r => (IComparable?)r.Place)
                {
                    // The first argument is the column name, and Header is the text shown above
                    // it, so this column is named "Place" but headed "Where". Columns that never
                    // set Header, such as Visits, leave their heading to GridColumn.
                    Header = "Where",
                    HeaderColumnClass = "fsv-w-place",
                },
            new GridColumn<EditorFieldRow>("Field",
                r => r.Key)
                {
                    Header = "Field",
                    HeaderColumnClass = "fsv-w-field",
                },
            new GridColumn<EditorFieldRow>("Visits",
                r => (decimal)r.Visits,
                n => n.ToString("N0"),
                r => r.Visits.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    CellText = r => EditorTrailRules.ReturnsLine(r),
                    Sort = r => (IComparable?)r.Visits,
                },
            new GridColumn<EditorFieldRow>("Return",
                r => (IComparable?)r.ReturnVisits,
                r => r.ReturnVisits.ToString("N0"))
                {
                    Header = "Back",
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<EditorFieldRow>("Blanked",
                r => (IComparable?)(r.SavedSeen == 0 ? -1d : (double)r.LeftBlank / r.SavedSeen), // unmeasured under rows measured, never a row measured at zero
                r => EditorTrailRules.BlankLine(r))
                {
                    // The sort key is the share of saves that left the field blank. For example, 3
                    // blank saves out of 12 sort at 0.25, and 0 out of 12 sort at 0. A field with
                    // SavedSeen 0 sorts at -1, below both of those. The visible text comes from
                    // EditorTrailRules.BlankLine, not from this ratio. In the Average column that
                    // follows, a row with 0 visits shows "—" and no "each time" line.
                    Header = "Gone",
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<EditorFieldRow>("Average",
                r => (IComparable?)r.AverageMs,
                r => r.Visits == 0 ? "—" : SpeedRules.Duration(r.AverageMs),
                r => r.Visits != 0 ? "each time" : null)
                {
                    Header = "Save",
                    HeaderColumnClass = "fsv-num fsv-w-save",
                },
            new GridColumn<EditorFieldRow>("Undone",
                r => (IComparable?)r.JumpedBackTo.Sum(j => j.Jumps),
                r => EditorTrailRules.JumpedBack(r))
                {
                    Header = "Went back",
                    HeaderColumnClass = "fsv-w-undone",
                },
        };

        /// <summary>
        /// <para>A screen that was opened, and how often a person was sent
        /// back from it.</para>
        /// </summary>
        private GridColumn<FeedbackOpenRow>[] _openingFailureColumns() => new[]
        {
            new GridColumn<FeedbackOpenRow>("Screen",
                r => r.Screen)
                {
                    // Screen sorts by its string. In the "Sent back" column below, CellText adds a
                    // percentage line only when Opened is non-zero, so a screen never opened shows
                    // no percentage. SentPercent is read from the row rather than worked out from
                    // Sent/Opened here; for example, 12.4 prints "12% of opens".
                    Header = "Screen",
                    HeaderColumnClass = "fsv-w-screen",
                },
            new GridColumn<FeedbackOpenRow>("Opened",
                r => (decimal)r.Opened,
                n => n.ToString("N0"),
                r => r.Opened.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.Opened,
                },
            new GridColumn<FeedbackOpenRow>("Went back",
                r => (decimal)r.Sent,
                n => n.ToString("N0"),
                r => r.Sent.ToString("N0"))
                {
                    Header = "Sent back",
                    HeaderColumnClass = "fsv-num",
                    CellText = r => r.Opened != 0 ? $"{r.SentPercent:0}% of opens" : null,
                    Sort = r => (IComparable?)r.Sent,
                },
        };

        /// <summary>
        /// <para>An HTTP route, and how it did.</para>
        /// </summary>
        private GridColumn<RequestSpeedRow>[] _routeColumns() => new[]
        {
            new GridColumn<RequestSpeedRow>("Route",
                r => r.Route)
                {
                    // This column holds the route string but is headed "Screen". The query table's
                    // "Used by" column also uses that heading and the same fsv-w-route width
                    // class.
                    Header = "Screen",
                    HeaderColumnClass = "fsv-w-route",
                },
            new GridColumn<RequestSpeedRow>("Calls",
                r => (decimal)r.Calls,
                n => n.ToString("N0"),
                r => r.Calls.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.Calls,
                },
            new GridColumn<RequestSpeedRow>("Errors",
                r => (decimal)r.Errors,
                n => n.ToString("N0"),
                r => r.Errors.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.Errors,
                },
            new GridColumn<RequestSpeedRow>("Typical",
                r => (IComparable?)r.MedianMs,
                r => SpeedRules.Duration(r.MedianMs))
                {
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<RequestSpeedRow>("Slow",
                r => (IComparable?)r.P95Ms,
                r => SpeedRules.Duration(r.P95Ms),
                r => (RenderFragment)(__builder2 =>
{
    // The Slow column's third argument is markup: a SpeedReadingCell built from the P95 reading.
    // The second argument gives the same reading as Duration text.
    __builder2.OpenComponent<SpeedReadingCell>(308);
    // The P95Ms value is type-checked as int before it is boxed into the component's Ms parameter.
    __builder2.AddComponentParameter(309, "Ms", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(r.P95Ms));
    __builder2.CloseComponent();
    // A line break follows the component inside the same fragment.
    __builder2.AddMarkupContent(310, "\r\n");
}))
                {
                    // "Worst" after this shows SlowestMs as plain text with no SpeedReadingCell.
                    // "Worst at" sorts on SlowestAtUtc itself and passes it to ServerRules.Nz with
                    // the "d MMM HH:mm" pattern for display.
                    HeaderColumnClass = "fsv-num",
                    // The slowest one in twenty
                },
            new GridColumn<RequestSpeedRow>("Worst",
                r => (IComparable?)r.SlowestMs,
                r => SpeedRules.Duration(r.SlowestMs))
                {
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<RequestSpeedRow>("Worst at",
                r => (IComparable?)r.SlowestAtUtc,
                r => ServerRules.Nz(r.SlowestAtUtc, "d MMM HH:mm")),
        };

        /// <summary>
        /// <para>The SQL our screens ran a great many times.</para>
        /// </summary>
        private GridColumn<SlowQueryRow>[] _queryColumns() => new[]
        {
            new GridColumn<SlowQueryRow>("Shape",
                r => r.Shape)
            {
                // The column sorts on the query shape. CellText gives the table name, with "no
                // table named" when Table is null, and Cell draws both the shape and the table
                // into one two-line cell.
                Header = "Job",
                HeaderColumnClass = "fsv-w-where",
                CellText = r => r.Table ?? "no table named",
                Cell = r => (RenderFragment)(__builder2 =>
{
    // The outer fsv-cell2 span holds the bold shape and the table name as its two parts.
    __builder2.OpenElement(311, "span");
    __builder2.AddAttribute(312, "class", "fsv-cell2");
    __builder2.OpenElement(313, "b");
    __builder2.AddAttribute(314, "class", "fq-shape");
    // The full shape also goes into the title attribute, so it can be read on hover even when the
    // cell is narrow.
    __builder2.AddAttribute(315, "title", r.Shape);
    __builder2.AddContent(316, r.Shape);
    __builder2.CloseElement();
    __builder2.OpenElement(317, "span");
    // The table fallback here matches the CellText fallback above, so the text and the markup say
    // the same thing when Table is null.
    __builder2.AddContent(318, r.Table ?? "no table named");
    __builder2.CloseElement();
    __builder2.CloseElement();
    __builder2.AddMarkupContent(319, "\r\n");
}),
            },
            new GridColumn<SlowQueryRow>("Times",
                r => (decimal)r.Hits,
                n => n.ToString("N0"),
                r => r.Hits.ToString("N0"))
            {
                HeaderColumnClass = "fsv-num",
                Sort = r => (IComparable?)r.Hits,
            },
            new GridColumn<SlowQueryRow>("Usual",
                r => (IComparable?)r.MedianMs,
                r => SpeedRules.Duration(r.MedianMs),
                r => (RenderFragment)(__builder2 =>
{
    // In this table the median column also gets a SpeedReadingCell. In the route table only the
    // P95 column does.
    __builder2.OpenComponent<SpeedReadingCell>(320);
    __builder2.AddComponentParameter(321, "Ms", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(r.MedianMs));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(322, "\r\n");
}))
            {
                // "Used by" below turns the route list into one string: 0 routes give "No route",
                // 1 gives that route's own name, and 3 give "3 routes". It then sorts by that
                // string, not by the count.
                HeaderColumnClass = "fsv-num",
            },
            new GridColumn<SlowQueryRow>("Longest",
                r => (IComparable?)r.SlowestMs,
                r => SpeedRules.Duration(r.SlowestMs))
            {
                HeaderColumnClass = "fsv-num",
                // The single worst run
            },
            new GridColumn<SlowQueryRow>("Used by",
                r => r.Routes.Count == 0 ? "No route" : r.Routes.Count == 1 ? r.Routes[0] : $"{r.Routes.Count} routes")
            {
                Header = "Screen",
                HeaderColumnClass = "fsv-w-route",
            },
            new GridColumn<SlowQueryRow>("Last seen",
                r => (IComparable?)r.LastSeenUtc,
                r => ServerRules.Nz(r.LastSeenUtc, "d MMM HH:mm"))
            {
                HeaderColumnClass = "fsv-w-last",
            },
        };

        /// <summary>
        /// <para>A command a person ran on a screen: how often it was run, how
        /// long it took, and how often it failed.</para>
        /// </summary>
        private GridColumn<ActionSpeedRow>[] _actionColumns() => new[]
        {
            new GridColumn<ActionSpeedRow>("Action",
                r => r.Action)
                {
                    // Action and Screen are plain string columns. Runs and Failed are counts with
                    // N0 text and numeric Sort. Failed shows only the raw count, with no share of
                    // runs.
                    Header = "Action",
                    HeaderColumnClass = "fsv-w-action",
                },
            new GridColumn<ActionSpeedRow>("Screen",
                r => r.Screen)
                {
                    Header = "Screen",
                    HeaderColumnClass = "fsv-w-screen",
                },
            new GridColumn<ActionSpeedRow>("Runs",
                r => (decimal)r.Runs,
                n => n.ToString("N0"),
                r => r.Runs.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.Runs,
                },
            new GridColumn<ActionSpeedRow>("Typical",
                r => (IComparable?)r.MedianMs,
                r => SpeedRules.Duration(r.MedianMs))
                {
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<ActionSpeedRow>("Slow",
                r => (IComparable?)r.P95Ms,
                r => SpeedRules.Duration(r.P95Ms),
                r => (RenderFragment)(__builder2 =>
{
    // The P95 reading for an action is drawn with SpeedReadingCell, the same as for routes.
    __builder2.OpenComponent<SpeedReadingCell>(323);
    __builder2.AddComponentParameter(324, "Ms", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(r.P95Ms));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(325, "\r\n");
}))
                {
                    // The "Worst" column after this gives SlowestMs through SpeedRules.Duration
                    // only.
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<ActionSpeedRow>("Worst",
                r => (IComparable?)r.SlowestMs,
                r => SpeedRules.Duration(r.SlowestMs))
                {
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<ActionSpeedRow>("Failed",
                r => (decimal)r.Failed,
                n => n.ToString("N0"),
                r => r.Failed.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.Failed,
                },
        };

        /// <summary>
        /// <para>How long a person spent on a screen, per screen: its usual,
        /// its far end, and the longest it was left open.</para>
        /// </summary>
        private GridColumn<ScreenStayRow>[] _screenColumns() => new[]
        {
            new GridColumn<ScreenStayRow>("Screen",
                r => r.Screen)
                {
                    // In "People" below, the text is singular for exactly one person and otherwise
                    // N0-formatted, for example "1,234 people" under the current culture. Sort
                    // stays on the People count, so the order does not follow the wording.
                    Header = "Screen",
                    HeaderColumnClass = "fsv-w-screen",
                },
            new GridColumn<ScreenStayRow>("People",
                r => r.People == 1 ? "1 person" : $"{r.People:N0} people")
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.People,
                },
            new GridColumn<ScreenStayRow>("Opens",
                r => (decimal)r.Opens,
                n => n.ToString("N0"),
                r => r.Opens.ToString("N0"))
                {
                    HeaderColumnClass = "fsv-num",
                    Sort = r => (IComparable?)r.Opens,
                },
            new GridColumn<ScreenStayRow>("Typical",
                r => (IComparable?)r.MedianMs,
                r => SpeedRules.Duration(r.MedianMs))
                {
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<ScreenStayRow>("Slow",
                r => (IComparable?)r.P95Ms,
                r => SpeedRules.Duration(r.P95Ms),
                r => (RenderFragment)(__builder2 =>
{
    // The P95 time spent on a screen is drawn with SpeedReadingCell, like the route and action P95
    // columns.
    __builder2.OpenComponent<SpeedReadingCell>(326);
    __builder2.AddComponentParameter(327, "Ms", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(r.P95Ms));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(328, "\r\n");
}))
                {
                    // "Left open" below sorts on LongestMs, the longest single stay, and shows it
                    // as a Duration.
                    HeaderColumnClass = "fsv-num",
                },
            new GridColumn<ScreenStayRow>("Left open",
                r => (IComparable?)r.LongestMs,
                r => SpeedRules.Duration(r.LongestMs))
                {
                    Header = "Left open",
                    HeaderColumnClass = "fsv-num",
                },
        };
    }
}
