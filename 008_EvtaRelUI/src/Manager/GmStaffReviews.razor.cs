/*
 * Draws a card with a sortable, filterable grid that has one row per support manager, counting
 * their staff's reviews that are final, overdue or due within 30 days, and showing the longest
 * overdue one. The card head builds its hint from ScopeLabel and shows a back button only when
 * OnBack has a handler. Row clicks go to the parent through OnRow, and SelectedKey highlights a
 * row by its Key. The column list is built by the static Columns method and cached in _columns;
 * OnParametersSet rebuilds it only when Term changes, because only the final-probation heading
 * depends on that wording. The shared Count helper draws each numeric count cell.
 */
using System;
using System.Collections.Generic;
using Raldalio.Core.StaffReviews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager
{
    /// <summary>
    /// <b>Staff due or overdue for a performance review</b> — one row per support manager, with
    /// counts of their staff's reviews, so clicking a row takes the page into that manager's staff.
    /// <para/>
    /// The table keeps its own remembered state under the key <c>manager.dashboard.staffreviews</c>.
    /// </summary>
    public class GmStaffReviews : ComponentBase
    {
        /// <summary>
        /// THE BOX — the card head with title and hint; when hosted in a dashboard area the heading
        /// is left out and the section carries an aria label instead.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Same Hosted rule as the roster chart: only one of aria-labelledby and aria-label is
            // written, because null attributes are left out.
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "gm-ch");
            __builder.AddAttribute(2, "aria-labelledby", Hosted ? null : "gmsr-title");
            __builder.AddAttribute(3, "aria-label", Hosted ? "Staff reviews by support manager" : null);
            __builder.OpenComponent<EvtaRel.UI.Components.DsCardHead>(4);
            __builder.AddComponentParameter(5, "Title", (object)(Hosted ? null : "Staff reviews by support manager"));
            __builder.AddComponentParameter(6, "Id", (object)"gmsr-title");
            __builder.AddComponentParameter(7, "Size", (object)"body");
            // With the default scope the hint reads "All teams · most overdue first".
            __builder.AddComponentParameter(8, "Hint", (object)(ScopeLabel + " · most overdue first"));
            __builder.AddComponentParameter(9, "Rule", (object)true);
            __builder.AddComponentParameter(10, "Class", (object)"gm-ch-h");
            __builder.AddComponentParameter(11, "Actions", (RenderFragment)((__builder2) => {
                // With no handler bound, the Actions fragment renders nothing.
                if (OnBack.HasDelegate)
                {
                    __builder2.OpenElement(12, "button");
                    __builder2.AddAttribute(13, "type", "button");
                    __builder2.AddAttribute(14, "class", "jr-back");
                    // The parent's callback is bound directly as the click handler.
                    __builder2.AddAttribute(15, "onclick", OnBack);
                    __builder2.AddMarkupContent(16, "← Support managers");
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(17, "\r\n    ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "gm-grid gmsr-grid");
            __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<GmReviewRow>>(20);
            __builder.AddComponentParameter(21, "StateKey", (object)"manager.dashboard.staffreviews");
            // The same list instance is passed on every render until Term changes, and then a new
            // list replaces it.
            __builder.AddComponentParameter(22, "Columns", (object)(_columns));
            __builder.AddComponentParameter(23, "Rows", (object)(Rows));
            __builder.AddComponentParameter(24, "Title", (object)"Support managers");
            __builder.AddComponentParameter(25, "Searchable", (object)(false));
            // The grid starts sorted on the overdue column, and then on the oldest column. Both
            // GridSort values use true for their flag.
            __builder.AddComponentParameter(26, "InitialSort", (object)(_initialSort));
            __builder.AddComponentParameter(27, "InitialThen", (object)(_initialThen));
            // Rows are identified by r.Key, the same kind of value that SelectedKey holds.
            __builder.AddComponentParameter(28, "RowKey", (object)((Func<GmReviewRow, object>)((GmReviewRow r) => { return r.Key; })));
            __builder.AddComponentParameter(29, "SelectedKey", (object)SelectedKey);
            __builder.AddComponentParameter(30, "OnRowClick", EventCallback.Factory.Create<GmReviewRow>(this, OnRow));
            __builder.AddComponentParameter(31, "TotalNote", (object)"support managers");
            __builder.AddComponentParameter(32, "EmptyTitle", (object)"No support managers in this scope");
            __builder.AddComponentParameter(33, "EmptyNote", (object)"Narrow or widen the team scope above.");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        [CascadingParameter(Name = "DashAreaHosted")]
        public bool Hosted { get; set; }

        [Parameter, EditorRequired]
        public IReadOnlyList<GmReviewRow> Rows { get; set; } = Array.Empty<GmReviewRow>();

        /// <summary>The team scope shown in the hint.</summary>
        [Parameter]
        public string ScopeLabel { get; set; } = "All teams";

        [Parameter]
        public string? SelectedKey { get; set; }

        [Parameter]
        public EventCallback<GmReviewRow> OnRow { get; set; }

        /// <summary>
        /// The backlink to the support managers; the button shows only when a handler is set.
        /// </summary>
        [Parameter]
        public EventCallback OnBack { get; set; }

        /// <summary>
        /// Which words the period headings use; resolved through <c>StaffPeriodWords.Apply</c>.
        /// </summary>
        [Parameter]
        public StaffPeriodTerm Term { get; set; }

        // Count | tone (when something must be done): error = a final review is pending, warn =
        // overdue. An empty count shows its zero word in grey, so it is never loud.
        private static RenderFragment Count(int value, string zero, string? tone = null) => value == 0
            ? (RenderFragment)(b =>
            {
                // A zero count always shows the zero word in the gm-none style and ignores the
                // tone, so an empty cell never draws attention.
                b.OpenElement(34, "span");
                b.AddAttribute(35, "class", "gm-none");
                b.AddContent(36, zero);
                b.CloseElement();
                b.AddMarkupContent(37, "\r\n");
            })
            : b =>
            {
                // A null tone, as in the due-soon column, drops data-tone. With tone "warn", 1234
                // shows as "1,234" in that tone under en-US.
                b.OpenElement(38, "span");
                b.AddAttribute(39, "class", "gm-num");
                b.AddAttribute(40, "data-tone", tone);
                b.AddContent(41, value.ToString("N0"));
                b.CloseElement();
            };

        // ── The columns — computed, not assembled ────────
        //
        // The column set is rebuilt whenever Term changes, so the period heading follows the
        // chosen wording.

        protected override void OnParametersSet()
        {
            // On the first pass Term is often default, which matches _columnsTerm's default, so
            // the list from the field initializer is kept as it is.
            if (Term == _columnsTerm) return;
            _columnsTerm = Term;
            _columns = Columns(Term);
        }

        /// <summary>
        /// Starts at default(StaffPeriodTerm), the same term _columns is first built with, so the
        /// two agree before OnParametersSet ever runs.
        /// </summary>
        private StaffPeriodTerm _columnsTerm;
        private List<GridColumn<GmReviewRow>> _columns = Columns(default);

        /// <summary>
        /// Static and read-only, so every instance hands the grid the same sort objects.
        /// </summary>
        private static readonly GridSort _initialSort = new GridSort("overdue", true);
        private static readonly GridSort _initialThen = new GridSort("oldest", true);

        /// <summary>
        /// Each call builds a new list. Only the finals label changes with term, through
        /// StaffPeriodWords.Apply.
        /// </summary>
        private static List<GridColumn<GmReviewRow>> Columns(StaffPeriodTerm term) => new()
        {
            new GridColumn<GmReviewRow> { Key = "who", FilterSection = "Who", Label = "Support manager", Width = "minmax(180px,1.3fr)", Value = r => r.SupportManager, FilterKind = GridFilterKind.Picker, Noun = "support manager" },
            new GridColumn<GmReviewRow> { Key = "team", FilterSection = "Who", Label = "Team", Width = "minmax(130px,0.8fr)", Value = r => r.Team, FilterKind = GridFilterKind.List, Groupable = true, Noun = "team" },
            new GridColumn<GmReviewRow>
            {
                Key = "staff", Label = "Staff", Width = "88px", Align = "end", Groupable = false, Value = r => r.Staff.ToString("N0"), SortValue = r => r.Staff, Noun = "staff count", SortLabels = ("fewest first", "most first"),
                Render = r => b =>
                {
                    // The cell shows the grouped staff count, while SortValue gives the grid the
                    // raw int. Sorting therefore works on numbers and not on the formatted text.
                    b.OpenElement(42, "span");
                    b.AddAttribute(43, "class", "gm-num");
                    b.AddContent(44, r.Staff.ToString("N0"));
                    b.CloseElement();
                },
            },
            new GridColumn<GmReviewRow> { Key = "finals", Label = StaffPeriodWords.Apply("Final probation", term), Width = "132px", Align = "end", Groupable = false, Value = r => r.Finals.ToString(), SortValue = r => r.Finals, Noun = "final review count", SortLabels = ("fewest first", "most first"), Render = r => Count(r.Finals, "None", "error") },
            new GridColumn<GmReviewRow> { Key = "overdue", Label = "Overdue", Width = "104px", Align = "end", Groupable = false, Value = r => r.Overdue.ToString(), SortValue = r => r.Overdue, Noun = "overdue count", SortLabels = ("fewest first", "most first"), Render = r => Count(r.Overdue, "None", "warn") },
            new GridColumn<GmReviewRow> { Key = "soon", Label = "Due in 30 days", Width = "128px", Align = "end", Groupable = false, Value = r => r.Soon.ToString(), SortValue = r => r.Soon, Noun = "due count", SortLabels = ("fewest first", "most first"), Render = r => Count(r.Soon, "None") },

            new GridColumn<GmReviewRow>
            {
                Key = "oldest",
                Label = "Longest overdue",
                Width = "minmax(190px,1.1fr)",
                Groupable = false,
                Tone = "muted",
                Value = r => r.Overdue == 0 ? "None overdue" : $"{r.LongestOverdueDays} days · {r.LongestOverdueName}",
                SortValue = r => r.LongestOverdueDays,
                Noun = "age",
                SortLabels = ("newest first", "longest first"),
                Render = r => r.Overdue == 0
                    ? (RenderFragment)(b => b.AddMarkupContent(45, "<span class=\"gm-none\">None overdue</span>\r\n"))
                    : b =>
                    {
                        // This branch runs only when Overdue is above zero. Any row with no
                        // overdue reviews shows "None overdue", whatever LongestOverdueDays holds,
                        // yet still sorts by that value.
                        b.OpenElement(46, "span");
                        b.AddAttribute(47, "class", "gm-stack");
                        b.OpenElement(48, "span");
                        b.AddAttribute(49, "class", "gm-num");
                        // The error tone starts at 30 days: 30 gets it, 29 does not.
                        b.AddAttribute(50, "data-tone", r.LongestOverdueDays >= 30 ? "error" : null);
                        // Exactly 1 gets the singular form. Any other value is grouped, so 1234
                        // reads "1,234 days" under en-US.
                        b.AddContent(51, r.LongestOverdueDays == 1 ? "1 day" : $"{r.LongestOverdueDays:N0} days");
                        b.CloseElement();
                        b.AddMarkupContent(52, "\r\n                    ");
                        b.OpenElement(53, "span");
                        b.AddAttribute(54, "class", "gm-stack-sub");
                        // The name of the longest-overdue review sits under the day count in the
                        // stacked cell.
                        b.AddContent(55, r.LongestOverdueName);
                        b.CloseElement();
                        b.CloseElement();
                    },
            },
        };
    }
}
