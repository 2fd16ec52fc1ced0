namespace EvtaRel.UI.Payroll
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Raldalio.Application.DTOs.Payroll;
    using Raldalio.Client;
    using Raldalio.Core;
    using EvtaRel.UI.Components;
    using EvtaRel.UI.Forms;
    using EvtaRel.UI.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;

    /// <summary>
    /// A run's adjustments: the approved leave cash-outs and the pay queries, in one grid. Opening a
    /// pay query shows it on a drawer for payroll to decide; opening a leave cash-out shows its form
    /// in place of the list.
    /// </summary>
    public class PayrollPayQueries : ComponentBase, IDisposable
    {
        /// <summary>The kind of a leave cash-out, as the list shows it.</summary>
        private const string CashOutKind = "Leave cash-out";

        /// <summary>The kind of a pay query, as the list shows it.</summary>
        private const string QueryKind = "Pay query";

        /// <summary>The leave cash-out's record whose form is open, if any; opening one swaps the list for that form until it closes.</summary>
        private int? _openForm;

        /// <summary>The subscription to the page's refreshes, held until the page goes.</summary>
        private FreshnessSource? _freshnessSource;

        /// <summary>The pay queries on the run, or null while they load; a failed read keeps the last list showing.</summary>
        private List<PayRunPayQueryDto>? _rows;

        /// <summary>The message when the pay queries did not load.</summary>
        private string? _error;

        /// <summary>The pay query whose form is open in the drawer, if any.</summary>
        private PayRunPayQueryDto? _open;

        /// <summary>Draws the error, the open form, the grid and the open pay query's drawer.</summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The error shows above the rest rather than in place of it, so a failed reload still
            // shows the last rows loaded.
            if (this._error is { } error)
            {
                builder.OpenComponent<DsStateInlineError>(0);
                builder.AddComponentParameter(1, "Title", "The pay queries did not load");
                builder.AddComponentParameter(2, "Message", error);
                builder.CloseComponent();
            }

            // The form draws before the hidden grid, so both sit in the tree together while a form
            // is open.
            if (this._openForm is { } form)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "pay-claim");
                builder.OpenComponent<FormRecordView>(5);
                builder.AddComponentParameter(6, "Id", form);
                builder.AddComponentParameter(7, "BackTo", "Adjustments");
                builder.AddComponentParameter(8, "OnBack", EventCallback.Factory.Create(this, () => { this._openForm = null; }));
                // A form may open another record; that swaps the open form in place without
                // returning to the list.
                builder.AddComponentParameter(9, "OnOpen", EventCallback.Factory.Create<int>(this, (int i) => { this._openForm = i; }));
                // Keyed by the record, so opening another form from this one builds a fresh view
                // rather than reusing the last one's state.
                builder.SetKey(form);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pay-grid");
            // The grid stays in the tree and is only hidden while a form is open, so its sort,
            // filters and scroll survive going to the form and back.
            builder.AddAttribute(12, "style", this._openForm.HasValue ? "display:none" : null);
            builder.OpenComponent<DsDataGrid<Adjustment>>(13);
            builder.AddComponentParameter(14, "StateKey", "payroll.run.adjustments");
            builder.AddComponentParameter(15, "Columns", this._columns);
            builder.AddComponentParameter(16, "Rows", this.Rows);
            builder.AddComponentParameter(17, "Loading", this.Reading ? new GridLoading("Reading the adjustments", null) : null);
            // The key is prefixed by kind ("c12" and "q12"), because a leave request and a pay
            // query can share a record id and the grid would otherwise treat them as one row.
            builder.AddComponentParameter(18, "RowKey", new Func<Adjustment, object>(a => a.Key));
            builder.AddComponentParameter(19, "Tiles", Tiles);
            builder.AddComponentParameter(20, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(21, "OnRowClick", EventCallback.Factory.Create<Adjustment>(this, this.Open));
            builder.AddComponentParameter(22, "SearchPlaceholder", "Search a staff member or a reference");
            builder.AddComponentParameter(23, "CountNoun", new GridCountNoun("adjustment", "adjustments"));
            builder.AddComponentParameter(24, "Note", "The approved leave cash-outs and pay queries. Key each cash-out into PaySauce with this run; ending the run takes it off its balance and closes its form as Paid out. Open a pay query to change the shift, key the difference in PaySauce and mark it done, or decline it naming the rule; those still with the manager follow the approved ones.");
            builder.AddComponentParameter(25, "EmptyTitle", "No adjustments");
            builder.AddComponentParameter(26, "EmptyNote", "No approved leave cash-out is waiting on the pay run, and no pay query is waiting for payroll or a manager.");
            builder.CloseComponent();
            builder.CloseElement();

            // The drawer draws over whatever else shows; closing it only clears the open query,
            // and nothing reloads.
            if (this._open is { } open)
            {
                builder.OpenComponent<PayrollPayQueryDrawer>(27);
                builder.AddComponentParameter(28, "Query", open);
                builder.AddComponentParameter(29, "Start", this.Start);
                builder.AddComponentParameter(30, "End", this.End);
                builder.AddComponentParameter(31, "CanDecide", this.CanDecide);
                builder.AddComponentParameter(32, "DecideOff", this.DecideOff);
                builder.AddComponentParameter(33, "OnClose", EventCallback.Factory.Create(this, () => { this._open = null; }));
                builder.AddComponentParameter(34, "OnDecided", EventCallback.Factory.Create(this, this.DecidedAsync));
                builder.CloseComponent();
            }
        }

        /// <summary>The first day of the run's payable window.</summary>
        [Parameter, EditorRequired]
        public DateTime Start { get; set; }

        /// <summary>The last day of the run's payable window.</summary>
        [Parameter, EditorRequired]
        public DateTime End { get; set; }

        /// <summary>Whether the signed-in account may decide the pay queries.</summary>
        [Parameter]
        public bool CanDecide { get; set; }

        /// <summary>Why the decisions are off, for an account that may not decide, else nothing.</summary>
        [Parameter]
        public string? DecideOff { get; set; }

        /// <summary>The run's approved leave cash-outs in its window, or null while they load; a failed read shows none.</summary>
        [Parameter]
        public IReadOnlyList<PayRunCashOutDto>? CashOuts { get; set; }

        /// <summary>Whether the leave cash-outs did not load; the run's other adjustments show without them.</summary>
        [Parameter]
        public bool CashOutsFailed { get; set; }

        /// <summary>
        /// Still reading while the pay queries have neither rows nor an error, or the cash-outs are
        /// null and not marked failed; a failed read on either side counts as done, so the grid
        /// never spins on a load that ended badly.
        /// </summary>
        private bool Reading => (this._rows == null && this._error == null) || (this.CashOuts == null && !this.CashOutsFailed);

        /// <summary>The run's adjustments, the cash-outs and then the pay queries, shaped for the grid.</summary>
        private IReadOnlyList<Adjustment> Rows
        {
            get
            {
                var rows = new List<Adjustment>();
                // Cash-outs come first, then pay queries; a null list, still loading or failed,
                // adds none.
                rows.AddRange((this.CashOuts ?? Array.Empty<PayRunCashOutDto>()).Select(c => new Adjustment(
                    $"c{c.RecordId}",
                    CashOutKind,
                    c.RecordId,
                    c.Reference,
                    c.Name,
                    c.Code,
                    c.TypeName,
                    (DateTime?)null,
                    "Cash out " + c.AmountWords,
                    c.ApprovedAt,
                    false,
                    Query: null)));
                // A pay query carries its DTO as Query, which is what makes Open show the drawer
                // instead of a form.
                rows.AddRange((this._rows ?? new List<PayRunPayQueryDto>()).Select(q => new Adjustment(
                    $"q{q.RecordId}",
                    QueryKind,
                    q.RecordId,
                    q.Reference,
                    q.Name,
                    q.Code,
                    q.Kind,
                    q.Day,
                    q.Asked,
                    q.ApprovedAt,
                    q.WithManager,
                    q)));
                return rows;
            }
        }

        /// <summary>
        /// Rows without a Query are leave cash-outs; their record id is the leave request whose
        /// form opens in place of the list.
        /// </summary>
        private void Open(Adjustment a)
        {
            PayRunPayQueryDto? query = a.Query;
            if (query != null)
            {
                this._open = query;
            }
            else
            {
                this._openForm = a.RecordId;
            }
        }

        [CascadingParameter]
        public FreshnessTracker? Freshness { get; set; }

        protected override Task OnInitializedAsync()
        {
            // Registers only once; with ??= a second initialisation keeps the first subscription
            // instead of leaking another. With no tracker cascaded, the page loads once and never
            // refreshes.
            this._freshnessSource ??= this.Freshness?.Register(this.LoadAsync);
            return this.LoadAsync();
        }

        public void Dispose()
        {
            this._freshnessSource?.Dispose();
        }

        private async Task LoadAsync()
        {
            // Clears the last error first, so a reload that succeeds drops the message; on failure
            // the rows keep whatever last loaded.
            this._error = null;
            try
            {
                this._rows = await this.Api.GetPayRunPayQueriesAsync();
                // Tells the tracker the refresh landed only on success, so a failed read is not
                // reported as fresh.
                this._freshnessSource?.Loaded();
            }
            catch (Exception e)
            {
                // Say why the pay queries are not there, naming any exception's detail, instead of a generic line.
                this._error = e.ToUserMessage();
            }

            // Goes through InvokeAsync because the tracker may call this off the renderer's
            // context.
            await this.InvokeAsync(this.StateHasChanged);
        }

        private async Task DecidedAsync()
        {
            // Noting one paid or declining one takes it off the list and closes its drawer.
            this._open = null;
            // Closing the drawer before reloading means the list refresh never redraws a drawer
            // for a query that has just left the list.
            await this.LoadAsync();
        }

        [Inject]
        private IRaldalioApiClient Api { get; set; } = null!;

        /// <summary>The run's adjustments in the list: the cash-outs and the pay queries, though their detail differs.</summary>
        /// <param name="Key">A key distinct from the record ids, which a leave request and a pay query may repeat.</param>
        /// <param name="Kind">Leave cash-out or pay query, the Type tab and the count name a row by.</param>
        /// <param name="RecordId">The form's record: the leave request for a leave cash-out, the pay query for one.</param>
        /// <param name="Reference">The form's PaySauce reference, when it has one.</param>
        /// <param name="Name">The staff member's name as it reads.</param>
        /// <param name="Code">The staff member's code.</param>
        /// <param name="About">The leave type the cash-out is of, or the kind of shift the query is about.</param>
        /// <param name="Day">The pay query's shift day; a cash-out has none.</param>
        /// <param name="Asked">What it is about, out loud.</param>
        /// <param name="ApprovedAt">When it was approved, the date the list sorts by.</param>
        /// <param name="WithManager">Whether the query waits on a manager rather than payroll's desk.</param>
        /// <param name="Query">The pay query the drawer opens, null for a leave cash-out whose form opens instead.</param>
        private sealed record Adjustment(
            string Key,
            string Kind,
            int RecordId,
            string? Reference,
            string Name,
            string? Code,
            string About,
            DateTime? Day,
            string Asked,
            DateTime? ApprovedAt,
            bool WithManager,
            PayRunPayQueryDto? Query);

        /// <summary>The adjustment kinds as one tab column, in order, each labelled for the count beside it, and grouped by in that order.</summary>
        private static readonly GridTiles<Adjustment> Tiles = new()
        {
            Column = "type",
            Order = new[] { CashOutKind, QueryKind },
            LabelFor = (v, n) => v == CashOutKind
                ? (n == 1 ? "Leave cash-out" : "Leave cash-outs")
                : (n == 1 ? "Pay query" : "Pay queries"),
        };

        /// <summary>The culture the dates read in.</summary>
        private static readonly CultureInfo Nz = NzCulture.Nz;

        /// <summary>
        /// An instance field rather than static, though the lambdas need no instance; the same
        /// array goes to the grid on every render.
        /// </summary>
        private readonly IReadOnlyList<GridColumn<Adjustment>> _columns = new[]
        {
            new GridColumn<Adjustment>
            {
                // The Key "type" is the column the Tiles name, so the tabs and grouping follow
                // this column.
                Key = "type", FilterSection = "What", Label = "Kind", Width = "130px", Filter = true, Groupable = true, Noun = "kind",
                Value = a => a.Kind,
            },
            new GridColumn<Adjustment>
            {
                Key = "name", FilterSection = "Who", Label = "Staff member", Width = "minmax(170px,1.2fr)", Filter = true, Groupable = true, Noun = "staff member",
                Value = a => a.Name,
                Sub = a => a.Code,
            },
            new GridColumn<Adjustment>
            {
                Key = "kind", FilterSection = "What", Label = "About", Width = "150px", Filter = true, Groupable = true, Noun = "subject",
                Value = a => a.About,
            },
            new GridColumn<Adjustment>
            {
                Key = "day", Label = "Shift", Width = "110px", Mono = true, Noun = "shift day", SortLabels = ("earliest first", "latest first"),
                Value = a => a.Day is { } day ? day.ToString("d MMM yy", Nz) : "—",
                SortValue = a => a.Day ?? DateTime.MinValue,
            },
            new GridColumn<Adjustment>
            {
                Key = "asked", Label = "Asked", Width = "minmax(180px,1.4fr)", Noun = "ask",
                Value = a => a.Asked,
            },
            new GridColumn<Adjustment>
            {
                Key = "ref", Label = "Form", Width = "130px", Mono = true, Noun = "form",
                Value = a => a.Reference ?? $"#{a.RecordId}",
            },
            new GridColumn<Adjustment>
            {
                Key = "approved", Label = "Approved", Width = "130px", Mono = true, Noun = "approval date", SortLabels = ("earliest first", "latest first"),
                Value = a => a.WithManager ? "With the manager" : a.ApprovedAt is { } at ? at.ToString("d MMM yy", Nz) : "—",
                SortValue = a => a.ApprovedAt ?? DateTime.MinValue,
            },
            GridColumn<Adjustment>.RecordId(a => a.RecordId, "ID", true),
        };
    }
}
