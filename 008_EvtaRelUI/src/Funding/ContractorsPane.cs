/*
 * Shows the funding contractors, provider row included, either as a searchable grid or as one
 * contractor's detail panel, with an edit drawer rendered beneath either view. Rows come from
 * FetchAsync, which maps each contractor DTO to a ContractorRow. Narrow then hides archived rows
 * unless they are switched on, and OnRefreshed counts them for the toggle button. Edits open
 * through Mount, and a save reloads the data and reopens the same panel from the fresh rows. An
 * outside caller can open one record by setting RequestedId and is told through RequestHandled
 * whether it was found.
 */
using Raldalio.Application.DTOs.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding.Workflows;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace EvtaRel.UI.Funding
{
    // ── The panes — the bodies under the module strip. Tables and panels move
    //    fully; every edit lives in a workflow drawer (Funding/Workflows/), so
    //    a pane never carries a draft or an IsSaving flag of its own. What a
    //    pane does own is the grid and the open panel; the drawer renders
    //    through DsWorkflowDrawer. A write is re-read before the grid
    //    repaints. ──

    /// <summary>Contractors — the provider is a row here (IsProvider).
    /// Rows arrive as FundingContractorDto, which carries the
    /// contact/IRD columns.</summary>
    public class ContractorsPane : FundingPaneBase<ContractorRow, ContractorPanel>
    {
        /// <summary>
        /// Set by the reference capture once the grid renders; until then BuildExport returns null.
        /// </summary>
        private DsDataGrid<ContractorRow>? _grid;

        /// <summary>
        /// Starts on the name column, which orders by NameSort rather than the displayed Name.
        /// </summary>
        private static readonly GridSort _initialSort = new("name", false);
        /// <summary>
        /// Static, so every pane instance shares one column list; phone and email switch sorting
        /// off, and the IRD column supplies its own sort labels.
        /// </summary>
        private static readonly IReadOnlyList<GridColumn<ContractorRow>> _columns = new[]
        {
            new GridColumn<ContractorRow>
            {
                Key = "name", Label = "Contractor", Width = "minmax(190px,1.4fr)",
                Value = r => r.Name, Sub = r => r.Sub, SortValue = r => r.NameSort,
                Noun = "contractor",
            },
            new GridColumn<ContractorRow> { Key = "company", Label = "Company",
                Width = "minmax(170px,1.2fr)", Value = r => r.Company, Tone = "muted", Noun = "company" },
            new GridColumn<ContractorRow> { Key = "phone", Label = "Phone", Width = "140px",
                Value = r => r.Phone, Mono = true, Tone = "muted", Sortable = false },
            new GridColumn<ContractorRow> { Key = "email", Label = "Email", Width = "minmax(190px,1.4fr)",
                Value = r => r.Email, Tone = "muted", Sortable = false },
            new GridColumn<ContractorRow> { Key = "ird", Label = "IRD number", Width = "130px",
                Value = r => r.Ird, Mono = true, Tone = "muted",
                SortLabels = ("0–9", "9–0"), Noun = "IRD number" },
            GridColumn<ContractorRow>.RecordId(r => r.Id),
        };

        // Archived contractors stay hidden until asked.
        private bool _showArchived;
        /// <summary>
        /// Filled by OnRefreshed and read by the Actions fragment to decide whether the archive
        /// toggle shows and what count it carries.
        /// </summary>
        private int _archivedInScope;

        /// <summary>
        /// Handed unchanged to the detail panel as OnOpenPayment.
        /// </summary>
        [Parameter] public EventCallback<int> OpenPayment { get; set; }

        // The payment workflows live off this pane → inert without one.
        [Parameter] public bool CanOpenPayment { get; set; }

        /// <summary>
        /// Handed unchanged to the detail panel.
        /// </summary>
        [Parameter] public EventCallback<string[]> OnAllClaims { get; set; }

        // A record asked for from outside the pane; RequestHandled reports whether it was found.
        [Parameter] public int? RequestedId { get; set; }
        /// <summary>
        /// Raised with true when the requested id matched a loaded row and false otherwise.
        /// </summary>
        [Parameter] public EventCallback<bool> RequestHandled { get; set; }

        /// <summary>
        /// At most one workflow is held at a time: Mount replaces it and its Closed handler clears
        /// it.
        /// </summary>
        private WfWorkflow? _workflow;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// keep them constant and unique when adding frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The pattern copies Panel into a local, so the pop-out lambda closes over the panel
            // shown in this render.
            if (Panel is { } panel)
            {
                builder.OpenComponent<ContractorPanelView>(0);
                builder.AddComponentParameter(1, "Panel", panel);
                builder.AddComponentParameter(2, "CanOpenPayment", CanOpenPayment);
                builder.AddComponentParameter(3, "CanPopOut", Popout.CanPopOut);
                builder.AddComponentParameter(4, "OnPopOut", EventCallback.Factory.Create(this,
                    () => PopOut("contractor", panel.Id, "Contractor · " + panel.Name, panel)));
                builder.AddComponentParameter(5, "OnBack", EventCallback.Factory.Create(this, ClosePanel));
                builder.AddComponentParameter(6, "OnOpenPayment", OpenPayment);
                builder.AddComponentParameter(7, "OnAllClaims", OnAllClaims);
                builder.AddComponentParameter(8, "OnEditProvider",
                    EventCallback.Factory.Create<ProviderScope>(this, EditProvider));
                builder.AddComponentParameter(9, "OnEditContractor",
                    EventCallback.Factory.Create<ContractorScope>(this, EditContractor));
                builder.CloseComponent();
            }
            else
            {
                // Without an open panel the grid is shown instead, so the grid and the detail view
                // never render together.
                builder.OpenComponent<DsDataGrid<ContractorRow>>(10);
                builder.AddComponentParameter(11, "StateKey", "funding.contractors");
                builder.AddComponentParameter(12, "TeamMenu", TeamMenu);
                builder.AddComponentParameter(13, "OutsideTeam", OutsideTeam);
                builder.AddComponentParameter(14, "TeamLabel", TeamLabel);
                builder.AddComponentParameter(15, "Columns", _columns);
                builder.AddComponentParameter(16, "Rows", Rows);
                // Rows are keyed by Id, so the grid keeps row identity across reloads.
                builder.AddComponentParameter(17, "RowKey", new Func<ContractorRow, object>(r => r.Id));
                builder.AddComponentParameter(18, "SearchPlaceholder", "Search contractor, company or IRD number");
                builder.AddComponentParameter(19, "InitialSort", _initialSort);
                builder.AddComponentParameter(20, "OnRowClick", EventCallback.Factory.Create<ContractorRow>(this,
                    r => Open(new ContractorPanel(r.Source))));
                builder.AddComponentParameter(21, "RowMenu",
                    new Func<ContractorRow, IReadOnlyList<GridMenuItem>>(RowMenuOf));
                builder.AddComponentParameter(22, "Loading", Loading);
                builder.AddComponentParameter(23, "Failure", FailureContent);
                builder.AddComponentParameter(24, "Note",
                    "the first row is the provider itself — the payee behind every client's Provider account · a contractor is the party being paid; how each is paid for a client is a payment information record on the next tab · a family payee reads Not recorded for company and IRD number");
                builder.AddComponentParameter(25, "TotalNote", "contractors");
                builder.AddComponentParameter(26, "EmptyTitle", "No contractors yet");
                builder.AddComponentParameter(27, "EmptyNote",
                    "A contractor is created the first time one is named on a payment information record.");
                builder.AddAttribute(28, "Actions", (RenderFragment)(actions =>
                {
                    // The button also stays while archived rows are shown, so they can be hidden
                    // again after the count drops to zero.
                    if (_archivedInScope > 0 || _showArchived)
                    {
                        actions.OpenElement(29, "button");
                        actions.AddAttribute(30, "type", "button");
                        actions.AddAttribute(31, "class", "pctl");
                        actions.AddAttribute(32, "aria-pressed", _showArchived ? "true" : "false");
                        actions.AddAttribute(33, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, ToggleArchivedAsync));
                        // With 1234 archived rows in scope this reads "Show archived (1,234)" in a
                        // culture using comma separators, because N0 adds group separators and no
                        // decimals.
                        actions.AddContent(34, _showArchived ? "Hide archived" : $"Show archived ({_archivedInScope:N0})");
                        actions.CloseElement();
                    }
                }));
                builder.AddComponentReferenceCapture(35, grid => _grid = (DsDataGrid<ContractorRow>)grid);
                builder.CloseComponent();
            }

            // The drawer sits outside both branches, so a workflow opened from the detail panel
            // stays visible; with no workflow it is given null.
            builder.OpenComponent<DsWorkflowDrawer>(36);
            builder.AddComponentParameter(37, "Workflow", _workflow);
            // The body is chosen by the workflow's runtime type; any other WfWorkflow renders an
            // empty body.
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(body =>
            {
                if (_workflow is ProviderEditWorkflow provider)
                {
                    body.OpenComponent<ProviderEditBody>(39);
                    body.AddComponentParameter(40, "Flow", provider);
                    body.CloseComponent();
                }
                else if (_workflow is ContractorEditWorkflow contractor)
                {
                    body.OpenComponent<ContractorEditBody>(41);
                    body.AddComponentParameter(42, "Flow", contractor);
                    body.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Null when there is no failure, so the grid gets no error fragment; its Try again button
        /// reruns the load through RetryAsync.
        /// </summary>
        private RenderFragment? FailureContent => Failure is null ? null : builder =>
        {
            builder.OpenComponent<DsStateInlineError>(43);
            builder.AddComponentParameter(44, "Title", "The contractors did not load");
            builder.AddComponentParameter(45, "Message", Failure);
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(47, "button");
                content.AddAttribute(48, "class", "pctl");
                content.AddAttribute(49, "type", "button");
                content.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                content.AddContent(51, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        };

        protected override string LoadingTitle => "Loading the contractors";

        /// <summary>
        /// Each DTO becomes one row, in the order the API returned them.
        /// </summary>
        protected override async Task<List<ContractorRow>> FetchAsync() =>
            (await Api.GetFundingContractorsAsync()).Select(r => new ContractorRow(r)).ToList();

        /// <summary>The provider edit form, created from the detail itself: this
        /// caller already holds the dto, so there is no second lookup.</summary>
        private void EditProvider(ProviderScope scope)
        {
            // Does nothing unless the open panel's source carries a Provider detail.
            if (Panel?.Source.Provider is not { } provider) return;
            Mount(new ProviderEditWorkflow(Api, provider, scope));
        }

        /// <summary>A contractor's own contact detail, edited here.</summary>
        private void EditContractor(ContractorScope scope)
        {
            // Refuses the provider row, so the contractor form only ever edits a non-provider
            // payee.
            if (Panel?.Source is not { IsProvider: false } payee) return;
            Mount(new ContractorEditWorkflow(Api, payee, scope));
        }

        /// <summary>
        /// Each handler is attached before the workflow is stored, so the drawer never shows a
        /// workflow whose events are not yet handled.
        /// </summary>
        private void Mount(WfWorkflow workflow)
        {
            workflow.Changed += StateHasChanged;
            // The saved payload is ignored; the handler always reloads everything and then reopens
            // the panel.
            workflow.Saved += _ => ReloadAfterProviderWriteAsync();
            // Clearing the field and repainting is what removes the drawer.
            workflow.Closed += () => { _workflow = null; StateHasChanged(); };
            _workflow = workflow;
        }

        // ── archived rows stay out of the grid unless shown ──

        protected override IEnumerable<ContractorRow> Narrow(IEnumerable<ContractorRow> inScope) =>
            _showArchived ? inScope : inScope.Where(r => !r.Inactive);

        /// <summary>
        /// Counts Inactive rows in the list it is given, so the toggle can report how many rows
        /// Narrow is hiding.
        /// </summary>
        protected override void OnRefreshed(IReadOnlyList<ContractorRow> inScope) =>
            _archivedInScope = inScope.Count(r => r.Inactive);

        private Task ToggleArchivedAsync()
        {
            // Flips the flag before refreshing, so Narrow runs again with the new setting.
            _showArchived = !_showArchived;
            return RefreshAsync();
        }

        // After an edit the row may carry new detail, and the open panel still
        // holds the old one until it is reopened from a fresh load.
        private async Task ReloadAfterProviderWriteAsync()
        {
            // The id is taken before the reload so the same record can be found among the new
            // rows.
            int? id = Panel?.Id;
            await RetryAsync();
            // If the record is no longer among the loaded rows, the panel is not reopened.
            if (id is { } reopen &&
                All.FirstOrDefault(r => r.Id == reopen) is { } fresh)
                Open(new ContractorPanel(fresh.Source));
            StateHasChanged();
        }

        /// <summary>
        /// Exports whatever the captured grid produces under the name "Contractors".
        /// </summary>
        public Raldalio.Client.Export.CsvExport? BuildExport() => _grid?.BuildExport("Contractors");

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Without a requested id, only the base parameter handling runs.
            if (RequestedId is not { } id) return;
            // Loading is awaited first, because the lookup reads All.
            await EnsureLoadedAsync();
            var requested = All.FirstOrDefault(r => r.Id == id);
            if (requested is not null)
                Open(new ContractorPanel(requested.Source));
            // Reported after any Open, with false when nothing matched.
            await RequestHandled.InvokeAsync(requested is not null);
        }

        /// <summary>
        /// A parameterless public constructor, as Blazor uses to create the component.
        /// </summary>
        public ContractorsPane() { }

        /// <summary>
        /// Team scoping uses the row's TeamIds array.
        /// </summary>
        protected override int[] TeamIdsOf(ContractorRow row) => row.TeamIds;

        /// <summary>
        /// The row menu is empty when pop-out is not available; otherwise its one item opens the
        /// row in a new window, built from the row's source DTO.
        /// </summary>
        private IReadOnlyList<GridMenuItem> RowMenuOf(ContractorRow row) =>
            !Popout.CanPopOut
                ? Array.Empty<GridMenuItem>()
                : new[] { new GridMenuItem("Open in a new window", () =>
                    PopOut("contractor", row.Id, "Contractor · " + row.Name,
                        new ContractorPanel(row.Source))) };
    }

}
