/*
 * Shows the funded clients who are overspending as a selectable list, with the selected client's
 * spend by week beside it and, on demand, one claim opened in full. OnParametersSetAsync rebuilds
 * the rows from Rows and Managers on each parameter set, and loads the weeks for whichever row
 * Selected resolves to. SelectAsync, RefreshAsync and the retry button all go through LoadAsync,
 * which records the document it is fetching in _loadingDoc so a late reply for an earlier client
 * is dropped. A claim picked in the weeks view goes to OpenClaimAsync, and its result or failure
 * message is drawn below the weeks. The freshness registration is made once and is released in
 * Dispose.
 */
namespace EvtaRel.UI.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Raldalio.Application.DTOs.Funding;
    using Raldalio.Application.DTOs.Services;
    using Raldalio.Client;
    using Raldalio.Client.Funding;
    using EvtaRel.UI.Components;
    using EvtaRel.UI.Funding;
    using EvtaRel.UI.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    /// The clients overspending, and a click-through to the selected client's weeks.
    public class GmOverFunding : ComponentBase, IDisposable
    {
        /// <summary>
        /// When true, the card head gets no visible title and the section is named by aria-label
        /// instead of aria-labelledby.
        /// </summary>
        [CascadingParameter(Name = "DashAreaHosted")] public bool Hosted { get; set; }
        /// <summary>
        /// Read again on each parameter set and turned into _rows together with Managers.
        /// </summary>
        [Parameter, EditorRequired] public IReadOnlyList<FundingAuthorisationRowDto> Rows { get; set; } = Array.Empty<FundingAuthorisationRowDto>();
        [Parameter] public IReadOnlyDictionary<int, string> Managers { get; set; } = new Dictionary<int, string>();
        /// The cohort's name, for the summary under the heading.
        [Parameter] public string ScopeLabel { get; set; } = "All teams";
        [Parameter] public RenderFragment? Actions { get; set; }
        [Parameter] public EventCallback OnBack { get; set; }
        [Parameter] public string BackLabel { get; set; } = "← Support managers";
        [Parameter] public bool CanReview { get; set; }
        [Parameter] public bool CanFinance { get; set; }
        [Parameter] public bool CanPay { get; set; }

        [Inject] NavigationManager Nav { get; set; } = default!;
        [Inject] IRaldalioApiClient Api { get; set; } = default!;
        /// <summary>
        /// The tracker calls RefreshAsync through the source registered here, and is told when a
        /// weeks load succeeds.
        /// </summary>
        [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
        FreshnessSource? _freshnessSource;

        /// <summary>
        /// Rebuilt from Rows and Managers on every parameter set, in the order
        /// GmDashboardFigures.OverFundingRows returns.
        /// </summary>
        List<GmOverFundingRow> _rows = new List<GmOverFundingRow>();
        /// <summary>
        /// Null until a row is clicked. Selected then falls back to the first row.
        /// </summary>
        int? _selectedDoc;
        /// <summary>
        /// Null while a load is running, after a failed load and when the document was not found.
        /// </summary>
        ServiceDocumentClaimsDto? _claims;
        string? _claimsFailure;
        ClaimPanel? _claim;
        string? _claimFailure;
        /// <summary>
        /// The document most recently asked for. It is never cleared after a load, so it also stops
        /// OnParametersSetAsync from starting the same load again.
        /// </summary>
        int? _loadingDoc;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "gof");
            // Blazor leaves out an attribute whose value is null, so only one of these two naming
            // attributes is written.
            builder.AddAttribute(2, "aria-labelledby", Hosted ? null : "gof-title");
            builder.AddAttribute(3, "aria-label", Hosted ? "Clients overspending" : null);
            builder.OpenComponent<DsCardHead>(4);
            builder.AddComponentParameter(5, "Title", Hosted ? null : "Clients overspending");
            builder.AddComponentParameter(6, "Id", "gof-title");
            builder.AddComponentParameter(7, "Size", "body");
            builder.AddComponentParameter(8, "Hint", Sub);
            builder.AddComponentParameter(9, "Rule", true);
            builder.AddComponentParameter(10, "Class", "gof-head");
            builder.AddComponentParameter(11, "Actions", (RenderFragment)(head =>
            {
                // The Excel button appears only when there is at least one row to export.
                if (_rows.Count > 0)
                {
                    head.OpenComponent<DsExcelButton>(12);
                    head.AddComponentParameter(13, "Label", "Clients overspending");
                    head.AddComponentParameter(14, "Note", $"{_rows.Count} clients");
                    // The file name carries today's date, for example "Clients overspending
                    // 2024-03-05".
                    head.AddComponentParameter(15, "FileName", $"Clients overspending {DateTime.Today:yyyy-MM-dd}");
                    head.AddComponentParameter(16, "Build", new Func<Task<byte[]>>(ExcelAsync));
                    head.AddComponentParameter(17, "Title", "Export the clients overspending to Excel, with each one's funding figures");
                    head.CloseComponent();
                }
                if (Actions is not null)
                {
                    head.OpenElement(18, "span");
                    head.AddAttribute(19, "class", "gof-acts");
                    head.AddContent(20, Actions);
                    head.CloseElement();
                }
                if (OnBack.HasDelegate)
                {
                    head.OpenElement(21, "button");
                    head.AddAttribute(22, "type", "button");
                    head.AddAttribute(23, "class", "ds-btn-control gof-back");
                    // Wrapped so the parent's OnBack runs on a click, with this component as the
                    // receiver.
                    head.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
                    head.AddContent(25, BackLabel);
                    head.CloseElement();
                }
            }));
            builder.CloseComponent();

            // With no rows there is no list and no detail pane, only this message.
            if (_rows.Count == 0)
            {
                builder.AddMarkupContent(26, "<p class=\"gof-none\">Every funded client in this scope is inside their allocation for the period so far.</p>");
            }
            else
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "gof-body");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "gof-list");
                builder.AddAttribute(31, "role", "listbox");
                builder.AddAttribute(32, "aria-label", "Clients overspending, most over first");
                foreach (var row in _rows)
                {
                    var r = row;
                    builder.OpenElement(33, "button");
                    builder.AddAttribute(34, "type", "button");
                    builder.AddAttribute(35, "class", "gof-row");
                    builder.AddAttribute(36, "role", "option");
                    // Compared against Selected rather than _selectedDoc, so the first row is
                    // marked selected before any click.
                    builder.AddAttribute(37, "aria-selected", r.Source.ServiceDocumentId == Selected?.Source.ServiceDocumentId ? "true" : "false");
                    // A null value leaves data-late off rows that are not Late.
                    builder.AddAttribute(38, "data-late", r.Late ? "1" : null);
                    builder.AddAttribute(39, "title", "Show " + r.Name + "'s spend by week");
                    // The lambda captures this row's copy, so each button selects its own client.
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(r)));
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "gof-row-n");
                    builder.AddContent(43, r.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(44, " ");
                    builder.OpenElement(45, "span");
                    builder.AddAttribute(46, "class", "gof-row-p");
                    builder.AddContent(47, r.PercentLine);
                    builder.CloseElement();
                    builder.AddMarkupContent(48, " ");
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "gof-row-s");
                    builder.AddContent(51, r.Line);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Selected is never null while rows exist, so the detail pane always shows beside
                // a non-empty list.
                if (Selected is { } sel)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "gof-detail");
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "gof-client");
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "gof-titles");
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "gof-name");
                    builder.AddContent(60, sel.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(61, " ");
                    builder.OpenElement(62, "span");
                    builder.AddAttribute(63, "class", "gof-sub");
                    builder.AddContent(64, sel.Facts);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(65, " ");
                    builder.OpenElement(66, "a");
                    builder.AddAttribute(67, "class", "gof-link");
                    builder.AddAttribute(68, "href", $"/people/{sel.Source.ServiceClientId}");
                    builder.AddContent(69, "Open profile");
                    builder.CloseElement();
                    builder.AddMarkupContent(70, " ");
                    builder.OpenElement(71, "a");
                    builder.AddAttribute(72, "class", "gof-link");
                    builder.AddAttribute(73, "href", $"/people/{sel.Source.ServiceClientId}?tab=funding");
                    builder.AddContent(74, "Open funding");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(75, " ");

                    builder.OpenComponent<SpendByWeekView>(76);
                    // _claims and _claimsFailure are both null while a load runs, which is how the
                    // weeks view gets its loading state.
                    builder.AddComponentParameter(77, "Claims", _claims);
                    builder.AddComponentParameter(78, "Label", sel.Source.ServiceName);
                    builder.AddComponentParameter(79, "Failure", _claimsFailure);
                    builder.AddComponentParameter(80, "OnClaim", EventCallback.Factory.Create<ServiceClaimListDto>(this, OpenClaimAsync));
                    // Retry reloads the row that is selected now, through the same stale-reply
                    // guard.
                    builder.AddComponentParameter(81, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(sel)));
                    builder.CloseComponent();

                    // An open claim is drawn in place of any claim failure, and both are cleared
                    // when the client changes.
                    if (_claim is { } claim)
                    {
                        builder.OpenElement(82, "div");
                        builder.AddAttribute(83, "class", "gof-claim");
                        builder.OpenComponent<ClaimPanelView>(84);
                        builder.AddComponentParameter(85, "Panel", claim);
                        builder.AddComponentParameter(86, "CanPopOut", false);
                        builder.AddComponentParameter(87, "CanReview", CanReview);
                        builder.AddComponentParameter(88, "CanFinance", CanFinance);
                        builder.AddComponentParameter(89, "CanPay", CanPay);
                        builder.AddComponentParameter(90, "BackTitle", "Back to " + sel.Name + "'s week");
                        // Clearing _claim takes the view back to the client's weeks without a
                        // reload.
                        builder.AddComponentParameter(91, "OnBack", EventCallback.Factory.Create(this, () => { _claim = null; }));
                        builder.AddComponentParameter(92, "OnOpenClient", EventCallback.Factory.Create(this,
                            () => { Nav.NavigateTo($"/people/{claim.ServiceClientId}?tab=funding"); }));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else if (_claimFailure is { } failure)
                    {
                        builder.OpenComponent<DsStateInlineError>(93);
                        builder.AddComponentParameter(94, "Title", "That claim did not open");
                        builder.AddComponentParameter(95, "Message", failure);
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Releases the freshness registration, so the tracker stops calling RefreshAsync after the
        /// component is gone.
        /// </summary>
        public void Dispose() => _freshnessSource?.Dispose();

        /// <summary>
        /// Called by the freshness tracker. It reloads the selected client's weeks, then uses
        /// InvokeAsync to re-render on the renderer's context.
        /// </summary>
        async Task RefreshAsync()
        {
            if (Selected is { } selected) await LoadAsync(selected);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Suppose _selectedDoc is 42 but a refresh leaves no row for document 42. The first row is
        /// then selected, and null is returned only when there are no rows.
        /// </summary>
        GmOverFundingRow? Selected
            => _rows.FirstOrDefault(r => r.Source.ServiceDocumentId == _selectedDoc)
            ?? _rows.FirstOrDefault();

        /// <summary>
        /// The summary used under the heading and as the export's subtitle.
        /// </summary>
        string Sub => GmDashboardFigures.OverFundingSub(ScopeLabel, _rows);

        /// One row a client, with the figures beside the percentage, so the sheet reads as the list.
        Task<byte[]> ExcelAsync()
        {
            var parts = new GridExportPart<GmOverFundingRow>[]
            {
                XlsxSheet.Column<GmOverFundingRow>("Client", r => r.Name),
                XlsxSheet.Column<GmOverFundingRow>("Service and manager", r => r.Line),
                XlsxSheet.Column<GmOverFundingRow>("Support manager", r => r.Source.CoordinatorName),
                XlsxSheet.Column<GmOverFundingRow>("Service", r => r.Source.ServiceName),
                XlsxSheet.Column<GmOverFundingRow>("Service authorisation from", r => FundingText.Day(r.Source.StartDate)),
                XlsxSheet.Column<GmOverFundingRow>("Service authorisation to", r => FundingText.Day(r.Source.EndDate)),
                XlsxSheet.Column<GmOverFundingRow>("% over allowed to date", r => r.Percent),
                XlsxSheet.Money<GmOverFundingRow>("Over by", r => r.Source.Variance, true),
                XlsxSheet.Money<GmOverFundingRow>("Annual allocation", r => r.Source.AnnualAllocation, true),
                XlsxSheet.Money<GmOverFundingRow>("Allocation", r => r.Source.Allocation, true),
                XlsxSheet.Money<GmOverFundingRow>("Spent", r => r.Source.Spent, true),
                XlsxSheet.Money<GmOverFundingRow>("Allowed to date", r => r.Source.AllowedToDate, true),
                XlsxSheet.Money<GmOverFundingRow>("Remaining", r => r.Source.Remaining, true),
                XlsxSheet.Money<GmOverFundingRow>("Weekly share", r => r.Source.WeeklyBudget, false),
                XlsxSheet.Money<GmOverFundingRow>("Spent a week", r => r.Source.WeeklySpend, false),
                XlsxSheet.Column<GmOverFundingRow>("Weeks gone", r => r.Source.WeeksElapsed),
                XlsxSheet.Column<GmOverFundingRow>("Weeks left", r => r.Source.WeeksLeft),
                XlsxSheet.Column<GmOverFundingRow>("Over by a quarter", r => r.Late ? "Yes" : "No"),
            };
            // Built synchronously and returned as a completed task, one sheet row for each entry
            // in _rows, in list order.
            return Task.FromResult(XlsxSheet.Build("Clients overspending", Sub, "Clients overspending", parts, _rows));
        }

        protected override async Task OnParametersSetAsync()
        {
            // The ??= registers only on the first parameter set that has a tracker, so later
            // parameter sets do not register again.
            _freshnessSource ??= Freshness?.Register(RefreshAsync);
            _rows = GmDashboardFigures.OverFundingRows(Rows, Managers);
            // Example: on first render _claims and _loadingDoc are null, so the first row's weeks
            // load. A re-render while that load runs finds _loadingDoc equal to the row's document
            // and starts nothing.
            if (Selected is { } selected && _claims?.ServiceDocumentId != selected.Source.ServiceDocumentId
                && _loadingDoc != selected.Source.ServiceDocumentId)
            {
                // Any open claim or claim failure belonged to the client shown before, so both are
                // dropped before the new load.
                _claim = null;
                _claimFailure = null;
                await LoadAsync(selected);
            }
        }

        async Task SelectAsync(GmOverFundingRow row)
        {
            // Clicking the row already selected does nothing, so an open claim panel stays open.
            if (row.Source.ServiceDocumentId == _selectedDoc) return;
            _selectedDoc = row.Source.ServiceDocumentId;
            _claim = null;
            _claimFailure = null;
            await LoadAsync(row);
        }

        /// The number of rows is whatever clients actually have authorisations — a manager
        /// reads few, central management reads thousands — so the weeks fetch is a click-through
        /// for the one named, never a sweep of them all.
        async Task LoadAsync(GmOverFundingRow row)
        {
            var doc = row.Source.ServiceDocumentId;
            // Set before the await, so a later load for another client replaces it and this load's
            // reply is discarded.
            _loadingDoc = doc;
            _claims = null;
            _claimsFailure = null;
            // Re-renders at once so the weeks view shows the cleared state while the request runs.
            StateHasChanged();
            try
            {
                var claims = await Api.GetClaimsForDocumentAsync(doc);
                // Example: the user clicks client A, then client B before A's reply arrives.
                // _loadingDoc is now B, so A's reply is dropped here.
                if (_loadingDoc != doc) return;
                _claims = claims;
                // Only a successful load is reported to the freshness tracker.
                if (claims is not null) _freshnessSource?.Loaded();
                // A null reply is treated as the document being gone, not as an error.
                if (claims is null)
                    _claimsFailure = "The service authorisation was not found. "
                        + "It may have been removed since the dashboard was read.";
            }
            catch (Exception ex)
            {
                // Errors from a load that another load has replaced are dropped in the same way.
                if (_loadingDoc == doc) _claimsFailure = ex.ToUserMessage();
            }
        }

        /// A week's claim, opened to read the claim's own totals and what they are made of.
        /// It is looked up in the register for the day it was processed, or for its own date
        /// where that is missing.
        async Task OpenClaimAsync(ServiceClaimListDto claim)
        {
            // Only the earlier failure is cleared. An open claim stays until a new one replaces
            // it.
            _claimFailure = null;
            try
            {
                // Uses DateProcessed when it is present and later than 1 January 1900, otherwise
                // the claim's own Date. The time of day is dropped, so a value of 1900-01-01 falls
                // back to Date.
                var day = (claim.DateProcessed is { } at && at > new DateTime(1900, 1, 1) ? at : claim.Date).Date;
                // The same day is passed as both ends, so the register returned covers that one
                // day.
                var listed = await Api.GetFundingClaimsAsync(day, day);
                // The claim is matched by Id among that day's entries. With no match, a message
                // sends the user to the client's funding tab.
                if (listed.FirstOrDefault(r => r.Id == claim.Id) is { } dto) _claim = new ClaimPanel(dto);
                else _claimFailure = "The claim is not in the register for the day it was processed. "
                    + "Open the client's funding to find it.";
            }
            catch (Exception ex)
            {
                // A failed lookup leaves _claim as it was and shows this message when no claim is
                // open.
                _claimFailure = ex.ToUserMessage();
            }
        }
    }
}
