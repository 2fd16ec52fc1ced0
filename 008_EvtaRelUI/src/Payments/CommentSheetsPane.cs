/*
 * Shows one region's DSS comments sheet for the month given by the Month and Year parameters,
 * loading it through DssSheetsApi into _regional and deriving every tab, count, caption and
 * side-panel card from that one sheet on each render. The grid shows either the sheet's items,
 * filtered by _tab, or DSS's payment lines. Writes go through ActAsync, which sets _busy and
 * leaves an error or a notice; afterwards the pane either takes the sheet the server returns or
 * reloads it. Loads carry a _ticket, so an answer that a newer load has overtaken is dropped. The
 * month moves only through the parent: the pane reports steps through OnStep, and
 * OnParametersSetAsync reloads when new parameters arrive. Items open in a DssItemWorkflow drawer,
 * whose Changed, Saved and Closed events re-render, reload or close the pane.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Residential;
using Raldalio.Core;
using Raldalio.Core.Enums;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Payments.Workflows;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// The area's DSS comments sheet for a month. Its items are worked through until they are
/// processed, and DSS's payment notification is read against the sheet. The area's houses
/// share the sheet, so there is one table for the area.
///
/// A viewer gets the tabs and the download, and none of the controls that write.
/// </summary>
public class CommentSheetsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Serves both as the size check before reading and as the limit passed to OpenReadStream, so a
    /// 12,000,000-byte file is turned away with a message before any of it is read.
    /// </summary>
    const long MaxPdfBytes = 10_000_000;

    (int Month, int Year) _shownMonth;
    /// <summary>
    /// Two-way state for the area picker's dropdown; OpenChanged writes it, and PickRegionAsync
    /// closes it.
    /// </summary>
    bool _areaOpen;
    /// <summary>
    /// The loaded sheet. It is null before the first answer and after a failed load, and Houses,
    /// Items and most derived values then fall back to empty lists or null.
    /// </summary>
    RegionalDssSheetDto? _regional;
    /// <summary>
    /// True while ActAsync or the PDF read runs. It disables the submit tab, the drop target, the
    /// file input and the contributions button, so a second write cannot start from them.
    /// </summary>
    bool _busy;
    /// <summary>
    /// Opens the submit confirmation. The submit tab only sets it; SubmitRegionAsync clears it
    /// before writing.
    /// </summary>
    bool _confirmSubmit;
    /// <summary>
    /// A load failure's message. The item grid shows it in its Failure slot, with a Try again
    /// button that reloads.
    /// </summary>
    string? _failure;
    /// <summary>
    /// The last action's error, shown as an alert above the grid. Each new action clears it.
    /// </summary>
    string? _actionError;
    /// <summary>
    /// The last action's success message, shown as a status line. It is cleared by the same steps
    /// that clear _actionError.
    /// </summary>
    string? _notice;
    /// <summary>
    /// Raised by each LoadRegionAsync. A load whose ticket no longer matches when its answer
    /// arrives discards that answer.
    /// </summary>
    int _ticket;
    /// <summary>
    /// The drawer's workflow. Non-null opens the drawer, and the workflow's Closed event sets it
    /// back to null.
    /// </summary>
    DssItemWorkflow? _workflow;
    /// <summary>
    /// The hand-added item awaiting delete confirmation. Non-null opens the delete dialog.
    /// </summary>
    DssCommentSheetItemDto? _deleting;
    /// <summary>
    /// The registration with the cascaded FreshnessTracker. It is made once in OnInitializedAsync,
    /// told after each successful load, and disposed with the pane.
    /// </summary>
    FreshnessSource? _freshnessSource;
    /// <summary>
    /// The area on screen. It changes through the picker and also to whatever region a read payment
    /// notification belongs to.
    /// </summary>
    ResidentialRegion _region = ResidentialRegion.Northern;
    string _tab = "todo";
    /// <summary>
    /// Starts true so the first render shows the grid's loading state and hides the submit tab
    /// until the first answer.
    /// </summary>
    bool _loading = true;

    /// <summary>
    /// Initial sort for the item grid, on the "house" column key.
    /// </summary>
    static readonly GridSort _byHouse = new("house", false);

    /// <summary>
    /// Payment-line columns. Missing recorded days and authorised rates sort as -1, below any real
    /// value. Contribution's second line is empty when the recorded figure equals DSS's, "Recorded
    /// …" when it differs, and "None recorded" when there is none. Only the Paid column sums.
    /// </summary>
    static readonly IReadOnlyList<GridColumn<DssPaymentLineDto>> _paidColumns =
    [
        new GridColumn<DssPaymentLineDto> { Key = "house", Label = "House", Width = "130px", Filter = true, Groupable = true,
            Value = r => r.HouseName ?? r.BranchId ?? string.Empty },
        new GridColumn<DssPaymentLineDto> { Key = "resident", Label = "Resident", Width = "180px", Value = r => r.Name },
        new GridColumn<DssPaymentLineDto> { Key = "nhi", Label = "NHI", Width = "100px", Mono = true, Value = r => r.Nhi },
        new GridColumn<DssPaymentLineDto> { Key = "days", Label = "Days paid", Width = "100px", Align = "end",
            Value = r => r.Days.ToString(), SortValue = r => r.Days },
        new GridColumn<DssPaymentLineDto> { Key = "recorded", Label = "Days in records", Width = "130px", Align = "end",
            Value = r => r.RecordedDays?.ToString() ?? "", SortValue = r => r.RecordedDays.GetValueOrDefault(-1) },
        new GridColumn<DssPaymentLineDto> { Key = "contract", Label = "Contract rate", Width = "120px", Align = "end", Mono = true,
            Value = r => FundingText.Cents(r.ContractRate), SortValue = r => r.ContractRate },
        new GridColumn<DssPaymentLineDto> { Key = "authorised", Label = "Authorised rate", Width = "130px", Align = "end", Mono = true,
            Value = r => Money(r.AuthorisedRate), Sub = r => r.ExceptionRate ? "Exception rate" : null,
            SortValue = r => r.AuthorisedRate.GetValueOrDefault(-1m) },
        new GridColumn<DssPaymentLineDto> { Key = "contribution", Label = "Contribution", Width = "130px", Align = "end", Mono = true,
            Value = r => FundingText.Cents(r.ContributionTotal),
            Sub = r => r.RecordedContribution is { } recorded
                ? (recorded == r.ContributionTotal ? null : "Recorded " + FundingText.Cents(recorded))
                : "None recorded",
            SortValue = r => r.ContributionTotal },
        new GridColumn<DssPaymentLineDto> { Key = "subsidy", Label = "Subsidy rate", Width = "120px", Align = "end", Mono = true,
            Value = r => FundingText.Cents(r.SubsidyRate), SortValue = r => r.SubsidyRate },
        new GridColumn<DssPaymentLineDto> { Key = "total", Label = "Paid", Width = "120px", Align = "end", Mono = true,
            Value = r => FundingText.Cents(r.Total), SortValue = r => r.Total,
            Sum = true, SumValue = r => r.Total, SumFormat = n => FundingText.Cents(n) },
        new GridColumn<DssPaymentLineDto> { Key = "check", Label = "Check", Filter = true,
            Value = r => r.Problems.Count == 0 ? "Matches the records" : string.Join(" ", r.Problems) },
    ];

    /// <summary>
    /// Item columns. Status reads left off first, then processed, so a left-off processed item
    /// shows "Left off". Source reads ManualEntry first, then RecordChanged, then Edited, so an
    /// edited line whose record then changed shows "Edited · records changed".
    /// </summary>
    static readonly IReadOnlyList<GridColumn<DssCommentSheetItemDto>> _itemColumns =
    [
        new GridColumn<DssCommentSheetItemDto> { Key = "house", Label = "House", Width = "150px", Filter = true, Groupable = true,
            Value = r => r.SiteName?.Trim() ?? string.Empty },
        new GridColumn<DssCommentSheetItemDto> { Key = "resident", Label = "Resident", Width = "180px", Value = r => r.ClientName ?? string.Empty },
        new GridColumn<DssCommentSheetItemDto> { Key = "nhi", Label = "NHI", Width = "110px", Mono = true, Value = r => r.ClientNhi ?? string.Empty },
        new GridColumn<DssCommentSheetItemDto> { Key = "date", Label = "Date", Width = "200px", Value = When, SortValue = r => r.EventDate },
        new GridColumn<DssCommentSheetItemDto> { Key = "type", Label = "Type", Width = "160px", Filter = true,
            Value = r => DssLeaveText.EventType(r.EventType) },
        new GridColumn<DssCommentSheetItemDto> { Key = "description", Label = "Comment", Value = r => r.Description },
        new GridColumn<DssCommentSheetItemDto> { Key = "status", Label = "Status", Width = "120px", Filter = true,
            Value = r => r.LeftOff ? "Left off" : r.Processed ? "Processed" : "To process" },
        new GridColumn<DssCommentSheetItemDto> { Key = "source", Label = "Source", Width = "150px", Filter = true,
            Value = r => r.ManualEntry ? "Added by hand" : r.RecordChanged ? "Edited · records changed" : r.Edited ? "Edited" : "From records" },
    ];

    /// <summary>
    /// Used only by ExportAsync to save the CRSS file.
    /// </summary>
    [Inject] IDownloadSaver Downloads { get; set; } = default!;
    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Optional. When the cascade supplies one, OnInitializedAsync registers a reload that it can
    /// trigger.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The month on screen; the carrier pages it.</summary>
    [Parameter] public int Month { get; set; } = DateTime.Today.Month;

    /// <summary>
    /// Paired with Month. Both are read through _month and _year, and OnParametersSetAsync reloads
    /// when the pair changes.
    /// </summary>
    [Parameter] public int Year { get; set; } = DateTime.Today.Year;

    /// <summary>
    /// Whether the area's sheet may be marked submitted. Enforced on the server, this chooses
    /// whether the control is shown.
    /// </summary>
    [Parameter] public bool CanSubmit { get; set; }

    /// <summary>
    /// Whether items may be worked: left on or off the sheet, marked processed, deleted when
    /// added by hand, and DSS's payment notification read.
    /// </summary>
    [Parameter] public bool CanManage { get; set; }

    /// <summary>Reports the to-process tally to the page's view tabs.</summary>
    [Parameter] public EventCallback<int?> ToProcessChanged { get; set; } = default!;
    /// <summary>
    /// Reports a window move, with the step: -1 Prev, 1 Next. The strip's chevrons arrive
    /// here; the carrier moves the month.
    /// </summary>
    [Parameter] public EventCallback<int> OnStep { get; set; } = default!;
    /// <summary>The strip's Today chip.</summary>
    [Parameter] public EventCallback OnThisMonth { get; set; } = default!;

    /// <summary>The carrier's view tabs, rendered at the start of the tab row.</summary>
    [Parameter] public RenderFragment? ViewTabs { get; set; }

    /// <summary>Something was recorded or changed, or the sheet was reloaded.</summary>
    [Parameter] public EventCallback StateChanged { get; set; } = default!;

    /// <summary>
    /// Builds the pane in document order: the header card, the tab row, the error and notice lines,
    /// the grid, and the side panel. The drawer and both confirmation dialogs follow, and they stay
    /// in the tree with their Open state bound to fields.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rost pi-rost");

        // The header takes labels for the month and its neighbours. Its chevrons and Today chip
        // pass straight through to the parent's OnStep and OnThisMonth; the pane itself never
        // changes Month or Year.
        __builder.OpenComponent<RosterHeaderCard>(2);
        __builder.AddComponentParameter(3, "DateLabel", DssLeaveText.Period(Month, Year));
        __builder.AddComponentParameter(4, "PrevLabel", MonthName(-1));
        __builder.AddComponentParameter(5, "NextLabel", MonthName(1));
        __builder.AddComponentParameter(6, "Caption", Caption);
        __builder.AddComponentParameter(7, "AwayFromToday", !IsThisMonth);
        __builder.AddComponentParameter(8, "OnStep", EventCallback.Factory.Create<int>(this, OnStep));
        __builder.AddComponentParameter(9, "OnToday", EventCallback.Factory.Create(this, OnThisMonth));
        __builder.AddComponentParameter(10, "Subject", AreaPicker);
        __builder.AddComponentParameter(11, "Right", StateRight);
        __builder.CloseComponent();

        // The tab row: the carrier's view tabs, then which items, then the submit control.
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "dks");
        __builder.AddAttribute(15, "data-compact", "1");
        // The parent's view tabs come first in the row, ahead of the pane's own item tabs.
        __builder.AddContent(16, ViewTabs);
        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "class", "dks-end");
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "class", "dks-row");
        __builder.AddAttribute(22, "role", "tablist");
        __builder.AddAttribute(23, "aria-label", "Which items");
        // One strip tab per entry from Tabs. Clicking one sets _tab, and because the callback's
        // receiver is this pane, the pane re-renders after the handler runs.
        foreach (var (value, label, count) in Tabs)
        {
            __builder.OpenComponent<DsStripTab>(24);
            __builder.AddComponentParameter(25, "Label", label);
            // "All" yields a null count, so that tab has no number. The others are formatted with
            // group separators.
            __builder.AddComponentParameter(26, "Count", count?.ToString("N0"));
            __builder.AddComponentParameter(27, "On", _tab == value);
            __builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create(this, () => { _tab = value; }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();

        // The submit control needs a loaded sheet, the CanSubmit permission, at least one house
        // DssLeaveText counts as submittable, and no load in progress. Clicking it only opens the
        // confirmation.
        if (_regional is { } submittable && CanSubmit && DssLeaveText.SubmittableSites(submittable) > 0 && !_loading)
        {
            __builder.AddMarkupContent(29, "<span class=\"dks-sep\" aria-hidden=\"true\"></span>");
            __builder.OpenComponent<DsStripTab>(30);
            __builder.AddComponentParameter(31, "Label", "Mark submitted");
            __builder.AddComponentParameter(32, "Plain", true);
            __builder.AddComponentParameter(33, "Disabled", _busy);
            __builder.AddComponentParameter(34, "Title", "Lock the month once the sheet has gone to DSS");
            __builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create(this, () => { _confirmSubmit = true; }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // Shown as an alert so assistive technology announces it.
        if (_actionError is { } error)
        {
            __builder.OpenElement(36, "p");
            __builder.AddAttribute(37, "class", "pd-line");
            __builder.AddAttribute(38, "data-tone", "error");
            __builder.AddAttribute(39, "role", "alert");
            __builder.AddContent(40, error);
            __builder.CloseElement();
        }
        // A polite status line for success messages such as "Saved …".
        if (_notice is { } notice)
        {
            __builder.OpenElement(41, "p");
            __builder.AddAttribute(42, "class", "pd-line");
            __builder.AddAttribute(43, "role", "status");
            __builder.AddContent(44, notice);
            __builder.CloseElement();
        }

        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "body");
        __builder.OpenElement(47, "div");
        __builder.AddAttribute(48, "class", "card");
        __builder.OpenElement(49, "div");
        __builder.AddAttribute(50, "class", "pi-grid");
        // The payment grid replaces the items only when the "paid" tab is chosen and a payment
        // exists. If _tab is "paid" but the sheet has no payment, the item grid shows the whole
        // sheet through Shown's default.
        if (_tab == "paid" && _regional?.Payment is { } payment)
        {
            __builder.OpenComponent<DsDataGrid<DssPaymentLineDto>>(51);
            __builder.AddComponentParameter(52, "StateKey", "payments.dss.payment");
            __builder.AddComponentParameter(53, "Columns", _paidColumns);
            __builder.AddComponentParameter(54, "Rows", (IReadOnlyList<DssPaymentLineDto>)payment.Lines);
            // Payment rows are keyed by NHI.
            __builder.AddComponentParameter(55, "RowKey", (Func<DssPaymentLineDto, object>)(r => r.Nhi));
            __builder.AddComponentParameter(56, "RowActions", (Func<DssPaymentLineDto, IReadOnlyList<GridMenuItem>>)PaidActionsFor);
            __builder.AddComponentParameter(57, "SearchPlaceholder", "Search DSS's payment");
            __builder.AddComponentParameter(58, "CountNoun", new GridCountNoun("resident paid", "residents paid"));
            __builder.AddComponentParameter(59, "EmptyTitle", "DSS's payment has no paid lines yet");
            __builder.AddComponentParameter(60, "EmptyNote", "Load page 1 of the notification, the residents DSS paid.");
            // The distinct keys keep the two grids as separate instances, so switching tabs does
            // not carry one grid's state into the other.
            __builder.SetKey("pay.dss.payment");
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenComponent<DsDataGrid<DssCommentSheetItemDto>>(61);
            __builder.AddComponentParameter(62, "StateKey", "payments.dss.area-items");
            __builder.AddComponentParameter(63, "Columns", _itemColumns);
            __builder.AddComponentParameter(64, "Rows", Shown);
            __builder.AddComponentParameter(65, "RowKey", (Func<DssCommentSheetItemDto, object>)(r => r.Id));
            // A row click opens that item in the drawer, read-only when its house's sheet is
            // locked or the user cannot manage.
            __builder.AddComponentParameter(66, "OnRowClick", EventCallback.Factory.Create<DssCommentSheetItemDto>(this, r => OpenItemAsync(r)));
            __builder.AddComponentParameter(67, "RowActions", (Func<DssCommentSheetItemDto, IReadOnlyList<GridMenuItem>>)ActionsFor);
            __builder.AddComponentParameter(68, "InitialSort", _byHouse);
            // A GridLoading value is passed only while a load runs; null returns the grid to its
            // rows, its failure or its empty state.
            __builder.AddComponentParameter(69, "Loading", _loading ? new GridLoading("Loading the area's sheet", null) : null);
            __builder.AddComponentParameter(70, "Failure", FailureContent);
            __builder.AddComponentParameter(71, "SearchPlaceholder", "Search the sheet");
            __builder.AddComponentParameter(72, "CountNoun", new GridCountNoun("item", "items"));
            __builder.AddComponentParameter(73, "EmptyTitle", EmptyTitle);
            __builder.AddComponentParameter(74, "EmptyNote", EmptyNote);
            __builder.SetKey("pay.dss.items");
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // The side panel: what needs a look, the month's numbers, DSS's payment, the houses.
        __builder.OpenElement(76, "aside");
        __builder.AddAttribute(77, "class", "hp pi-side");
        __builder.AddAttribute(78, "data-c", "wide");
        __builder.AddAttribute(79, "aria-label", "Side panel");
        __builder.OpenElement(80, "div");
        __builder.AddAttribute(81, "class", "hp-v");
        __builder.AddAttribute(82, "data-sz", "panel");
        __builder.OpenElement(83, "div");
        __builder.AddAttribute(84, "class", "hp-hd");
        __builder.OpenElement(85, "div");
        __builder.AddAttribute(86, "class", "hp-hr");
        __builder.OpenElement(87, "span");
        __builder.AddAttribute(88, "class", "hp-ttl");
        __builder.AddContent(89, DssLeaveText.Period(Month, Year));
        __builder.AddMarkupContent(90, " · ");
        __builder.AddContent(91, TerminalText.Region(_region));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(93, "div");
        __builder.AddAttribute(94, "class", "hp-bd");

        // Both lists are worked out from the rows on each access. The card appears only when
        // either has an entry, and its badge counts both.
        var needCount = Needs.Count + PaymentNeeds.Count;
        if (needCount > 0)
        {
            // Taken once into a local so the loop below works on a single computation of the list.
            var needs = Needs;
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "hp-card");
            __builder.AddAttribute(97, "data-t", "warn");
            __builder.OpenElement(98, "div");
            __builder.AddAttribute(99, "class", "hp-ct");
            __builder.OpenElement(100, "b");
            __builder.AddMarkupContent(101, "Needs a look · ");
            __builder.AddContent(102, needCount);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(104, "div");
            __builder.AddAttribute(105, "class", "hp-sec");
            // Payment needs come first. They concern payment lines, not items, so clicking one
            // switches to the "paid" tab rather than opening a drawer.
            foreach (var (descriptor, reason) in PaymentNeeds)
            {
                __builder.OpenElement(106, "button");
                __builder.AddAttribute(107, "type", "button");
                __builder.AddAttribute(108, "class", "hp-row pi-need");
                __builder.AddAttribute(109, "data-t", "warn");
                __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "paid"; }));
                __builder.AddMarkupContent(111, "<i aria-hidden=\"true\"></i>");
                __builder.OpenElement(112, "span");
                __builder.AddContent(113, descriptor);
                __builder.OpenElement(114, "small");
                __builder.AddContent(115, reason);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(116, "<b></b>");
                __builder.CloseElement();
            }
            // Item needs open the item itself in the drawer.
            foreach (var (item, descriptor, reason) in needs)
            {
                __builder.OpenElement(117, "button");
                __builder.AddAttribute(118, "type", "button");
                __builder.AddAttribute(119, "class", "hp-row pi-need");
                __builder.AddAttribute(120, "data-t", "warn");
                __builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenItemAsync(item)));
                __builder.AddMarkupContent(122, "<i aria-hidden=\"true\"></i>");
                __builder.OpenElement(123, "span");
                __builder.AddContent(124, descriptor);
                __builder.OpenElement(125, "small");
                __builder.AddContent(126, reason);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(127, "<b></b>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // This month
        var onSheet = OnSheet;
        __builder.OpenElement(128, "div");
        __builder.AddAttribute(129, "class", "hp-card");
        __builder.AddMarkupContent(130, "<div class=\"hp-ct\"><b>This month</b></div>");
        __builder.OpenElement(131, "div");
        __builder.AddAttribute(132, "class", "hp-sec");
        // Counts distinct residents and ignores items with no ClientId. For example, three items
        // for one resident plus one item without a client count as 1.
        CountRow(__builder, 133, "Residents on the sheet", onSheet.Select(i => i.ClientId).Where(c => c.HasValue).Distinct().Count());
        // These tallies use OnSheet, so left-off items are not counted.
        CountRow(__builder, 140, "Admissions", onSheet.Count(i => i.EventType == DssEventType.Admission));
        CountRow(__builder, 147, "Discharges", onSheet.Count(i => i.EventType == DssEventType.Discharge));
        CountRow(__builder, 154, "Away in the month", onSheet.Count(i => i.EventType == DssEventType.Away));
        CountRow(__builder, 161, "Added by hand", onSheet.Count(i => i.ManualEntry));
        __builder.CloseElement();
        __builder.CloseElement();

        // DSS's payment
        if (_regional is { } paidArea && (paidArea.Payment is not null || CanManage))
        {
            // The payment card appears when a payment is recorded, or when the user can manage and
            // so needs the drop target to load one.
            __builder.OpenElement(167, "div");
            __builder.AddAttribute(168, "class", "hp-card");
            __builder.OpenElement(169, "div");
            __builder.AddAttribute(170, "class", "hp-ct");
            __builder.AddMarkupContent(171, "<b>DSS payment</b>");
            // The PN reference is shown only when it is a non-empty string.
            if (paidArea.Payment?.PnId is { Length: > 0 } pn)
            {
                __builder.OpenElement(172, "span");
                __builder.AddAttribute(173, "class", "hp-k");
                __builder.AddContent(174, "PN ");
                __builder.AddContent(175, pn);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            if (paidArea.Payment is { } pay)
            {
                __builder.OpenElement(176, "div");
                __builder.AddAttribute(177, "class", "hp-sec");
                __builder.OpenElement(178, "div");
                __builder.AddAttribute(179, "class", "hp-row");
                __builder.AddMarkupContent(180, "<i aria-hidden=\"true\"></i>");
                __builder.OpenElement(181, "span");
                __builder.AddContent(182, "Paid");
                __builder.OpenElement(183, "small");
                __builder.AddContent(184, PaymentWhen(pay));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(185, "b");
                // The approved total is shown when present; otherwise the paid total is.
                __builder.AddContent(186, FundingText.Cents(pay.ApprovedTotal ?? pay.PaidTotal));
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(188, "div");
                __builder.AddAttribute(189, "class", "hp-row");
                __builder.AddMarkupContent(190, "<i aria-hidden=\"true\"></i>");
                __builder.AddMarkupContent(191, "<span>Residents paid</span>");
                __builder.OpenElement(192, "b");
                __builder.AddContent(193, pay.Lines.Count);
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(195, "div");
                __builder.AddAttribute(196, "class", "hp-row");
                // A null value leaves the attribute off, so the row is only flagged when ToCheck
                // is above zero.
                __builder.AddAttribute(197, "data-t", pay.ToCheck > 0 ? "warn" : null);
                __builder.AddMarkupContent(198, "<i aria-hidden=\"true\"></i>");
                __builder.AddMarkupContent(199, "<span>Not matching the records</span>");
                __builder.OpenElement(200, "b");
                __builder.AddContent(201, pay.ToCheck);
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(203, "div");
                __builder.AddAttribute(204, "class", "hp-row");
                __builder.AddMarkupContent(205, "<i aria-hidden=\"true\"></i>");
                __builder.AddMarkupContent(206, "<span>DSS's comments</span>");
                __builder.OpenElement(207, "b");
                __builder.AddContent(208, pay.Comments.Count);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                if (CanManage)
                {
                    // Counts lines DSS's contribution could be applied to. The button is drawn
                    // only when there is at least one.
                    var usable = pay.Lines.Count(l => l.CanUseContribution);
                    if (usable > 0)
                    {
                        __builder.OpenElement(209, "div");
                        __builder.AddAttribute(210, "class", "hp-sec");
                        __builder.OpenElement(211, "button");
                        __builder.AddAttribute(212, "type", "button");
                        __builder.AddAttribute(213, "class", "hp-row pi-need");
                        __builder.AddAttribute(214, "disabled", _busy);
                        // The click sends the matching lines of the payment rendered here.
                        // UseContributionsAsync then reduces them to distinct resident ids.
                        __builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => UseContributionsAsync(pay.Lines.Where(l => l.CanUseContribution))));
                        __builder.AddMarkupContent(216, "<i aria-hidden=\"true\"></i>");
                        __builder.OpenElement(217, "span");
                        __builder.AddContent(218, "Use DSS's contributions");
                        __builder.OpenElement(219, "small");
                        // One usable line reads "1 resident's recorded contribution…"; three read
                        // "3 residents' recorded contributions…".
                        __builder.AddContent(220, usable == 1 ? "1 resident's recorded contribution is missing or differs"
                            : usable + " residents' recorded contributions are missing or differ");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(222, "b");
                        __builder.AddContent(223, usable);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }

                if (pay.Comments.Count > 0)
                {
                    __builder.OpenElement(224, "div");
                    __builder.AddAttribute(225, "class", "hp-sec");
                    foreach (var c in pay.Comments)
                    {
                        __builder.OpenElement(226, "div");
                        __builder.AddAttribute(227, "class", "hp-row");
                        // Comments DSS addresses to the provider are flagged. They also appear
                        // under "Needs a look" through PaymentNeeds.
                        __builder.AddAttribute(228, "data-t", c.AsksUs ? "warn" : null);
                        __builder.AddMarkupContent(229, "<i aria-hidden=\"true\"></i>");
                        __builder.OpenElement(230, "span");
                        __builder.AddContent(231, c.Name);
                        __builder.OpenElement(232, "small");
                        __builder.AddContent(233, c.Text);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(234, "<b></b>");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }

            // Only managers can read a notification in. The drop target and the picker both end in
            // ReadPaymentAsync.
            if (CanManage)
            {
                // A drop target as well as a picker: a notification that went to two pages
                // reads the same dropped as chosen.
                __builder.OpenComponent<DsFileDrop>(235);
                __builder.AddComponentParameter(236, "Class", "pi-funder-drop pi-pay-drop");
                __builder.AddComponentParameter(237, "Enabled", !_busy);
                __builder.AddComponentParameter(238, "data-drop-hint", "Drop DSS's payment notification");
                __builder.AddAttribute(239, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenElement(240, "span");
                    b.AddAttribute(241, "class", "pi-funder-drop-text");
                    b.OpenElement(242, "span");
                    b.AddAttribute(243, "class", "pi-funder-drop-t");
                    // Once a payment is recorded, the wording invites another page rather than a
                    // first one.
                    b.AddContent(244, paidArea.Payment == null ? "Drop DSS's payment notification here" : "Load another page");
                    b.CloseElement();
                    b.AddMarkupContent(246, "<span class=\"fp-k\">The PDF DSS sends with the payment: the residents paid, DSS's comments, or both.</span>");
                    b.CloseElement();

                    b.OpenElement(248, "label");
                    b.AddAttribute(249, "class", "fp-btn pi-funder-file");
                    b.AddContent(250, _busy ? "Reading…" : "Choose the PDF");
                    b.OpenComponent<InputFile>(252);
                    // Several files may be chosen at once. ReadPaymentAsync merges every page into
                    // one request.
                    b.AddComponentParameter(253, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ReadPaymentAsync));
                    b.AddComponentParameter(254, "accept", ".pdf,application/pdf");
                    b.AddComponentParameter(255, "multiple", true);
                    b.AddComponentParameter(256, "disabled", _busy);
                    b.AddComponentParameter(257, "aria-label", "Choose DSS's payment notification");
                    b.CloseComponent();
                    b.CloseElement();
                }));
                __builder.CloseComponent();
            }

            __builder.CloseElement();
        }

        // Houses
        if (_regional is { } a)
        {
            __builder.OpenElement(258, "div");
            __builder.AddAttribute(259, "class", "hp-card");
            __builder.OpenElement(260, "div");
            __builder.AddAttribute(261, "class", "hp-ct");
            __builder.AddMarkupContent(262, "<b>Houses</b>");
            __builder.OpenElement(263, "span");
            __builder.AddAttribute(264, "class", "hp-k");
            __builder.AddContent(265, "Region ID ");
            __builder.AddContent(266, string.IsNullOrWhiteSpace(a.RegionId) ? "not recorded" : a.RegionId);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(268, "div");
            __builder.AddAttribute(269, "class", "hp-sec");
            // One row per house: its trimmed name, its sheet status in words, and its item count.
            foreach (var h in a.Sites)
            {
                __builder.OpenElement(270, "div");
                __builder.AddAttribute(271, "class", "hp-row");
                __builder.AddMarkupContent(272, "<i aria-hidden=\"true\"></i>");
                __builder.OpenElement(273, "span");
                __builder.AddContent(274, h.SiteName?.Trim());
                __builder.OpenElement(275, "small");
                __builder.AddContent(276, DssLeaveText.SheetStatus(h.Status));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(277, "b");
                __builder.AddContent(278, h.ItemCount);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // The drawer follows _workflow. Its body is built only while a flow exists, so a closed
        // drawer renders nothing inside.
        __builder.OpenComponent<DsWorkflowDrawer>(280);
        __builder.AddComponentParameter(281, "Workflow", _workflow);
        __builder.AddAttribute(282, "ChildContent", (RenderFragment)(b =>
        {
            if (_workflow is { } flow)
            {
                b.OpenComponent<CommentSheetItemBody>(283);
                b.AddComponentParameter(284, "Flow", flow);
                b.CloseComponent();
            }
        }));
        __builder.CloseComponent();

        // The submit confirmation. Its body summarises the loaded sheet and is empty when nothing
        // is loaded.
        __builder.OpenComponent<DsConfirm>(286);
        __builder.AddComponentParameter(287, "Open", _confirmSubmit);
        __builder.AddComponentParameter(288, "Title", $"Mark the {TerminalText.Region(_region)} area's {DssLeaveText.Period(Month, Year)} sheet submitted?");
        __builder.AddComponentParameter(289, "Body", _regional is { } toSubmit ? DssLeaveText.SubmitSummary(toSubmit, TerminalText.Region(_region)) : string.Empty);
        __builder.AddComponentParameter(290, "ConfirmLabel", "Mark submitted");
        __builder.AddComponentParameter(291, "OnConfirm", EventCallback.Factory.Create(this, SubmitRegionAsync));
        __builder.AddComponentParameter(292, "OnCancel", EventCallback.Factory.Create(this, () => { _confirmSubmit = false; }));
        __builder.CloseComponent();

        // Deleting is offered only for hand-added items. ActionsFor gives records-derived lines
        // "Leave off the sheet" instead, which this body text describes.
        __builder.OpenComponent<DsConfirm>(294);
        __builder.AddComponentParameter(295, "Open", _deleting is not null);
        __builder.AddComponentParameter(296, "Title", "Delete this item?");
        __builder.AddComponentParameter(297, "Body", "It is taken off the sheet for good. A line from the records is left off instead, and can be put back.");
        __builder.AddComponentParameter(298, "ConfirmLabel", "Delete item");
        __builder.AddComponentParameter(299, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        __builder.AddComponentParameter(300, "OnCancel", EventCallback.Factory.Create(this, () => { _deleting = null; }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Uses six sequence numbers, from at to at+5. Callers start at 133, 140, 147, 154 and 161,
    /// seven apart, so their ranges do not overlap, and the payment card's 167 follows them. The
    /// label goes in as markup.
    /// </summary>
    static void CountRow(RenderTreeBuilder b, int at, string label, int n)
    {
        b.OpenElement(at, "div");
        b.AddAttribute(at + 1, "class", "hp-row");
        b.AddMarkupContent(at + 2, "<i aria-hidden=\"true\"></i>");
        b.AddMarkupContent(at + 3, "<span>" + label + "</span>");
        b.OpenElement(at + 4, "b");
        b.AddContent(at + 5, n);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Read straight from the parameters on each access, not from _shownMonth.
    /// </summary>
    int _month => Month;

    int _year => Year;

    /// <summary>
    /// Drives the header's AwayFromToday flag, which lets the Today chip show when the pane is on
    /// another month.
    /// </summary>
    bool IsThisMonth => _month == DateTime.Today.Month && _year == DateTime.Today.Year;

    /// <summary>
    /// Builds the chevron label for the month DssLeaveText.Step gives. The year is added only when
    /// that month falls in another year, so a step within the year reads just the month name.
    /// </summary>
    string MonthName(int delta)
    {
        var (m, y) = DssLeaveText.Step(_month, _year, delta);
        var d = new DateTime(y, m, 1);
        return y == _year ? d.ToString("MMMM", NzCulture.Nz) : d.ToString("MMMM yyyy", NzCulture.Nz);
    }

    /// <summary>
    /// Every item not left off, rebuilt on each access. The counts, caption, needs and most tabs
    /// all start from it.
    /// </summary>
    IReadOnlyList<DssCommentSheetItemDto> OnSheet => Items.Where(i => !i.LeftOff).ToList();

    IReadOnlyList<DssCommentSheetItemDto> Shown => _tab switch
    {
        "todo" => OnSheet.Where(i => !i.Processed).ToList(),
        "done" => OnSheet.Where(i => i.Processed).ToList(),
        "off" => Items.Where(i => i.LeftOff).ToList(),
        _ => OnSheet,
    };

    // A tab is just its word and the count; the strip's caption carries the noun.
    IEnumerable<(string Value, string Label, int? Count)> Tabs
    {
        // The "Left off" tab is listed while any item is left off, and also while it is the
        // current tab, so it does not vanish under the user. The "paid" tab appears only once a
        // payment is recorded.
        get
        {
            yield return ("todo", "To process", OnSheet.Count(i => !i.Processed));
            yield return ("done", "Processed", OnSheet.Count(i => i.Processed));
            if (Items.Any(i => i.LeftOff) || _tab == "off") yield return ("off", "Left off", Items.Count(i => i.LeftOff));
            yield return ("all", "All", null);

            // What DSS paid for the month, once its notification has been read.
            var paid = _regional?.Payment;
            if (paid != null) yield return ("paid", "DSS payment", paid.Lines.Count);
        }
    }

    /// <summary>
    /// For 12 items on the sheet with 5 unprocessed, it reads "12 items · 5 to process". It is
    /// empty until a sheet has loaded.
    /// </summary>
    string Caption => _regional is not null
        ? $"{OnSheet.Count} {(OnSheet.Count == 1 ? "item" : "items")} · {OnSheet.Count(i => !i.Processed)} to process"
        : string.Empty;

    /// <summary>
    /// The items that need a look: an edit the records have moved on from, or someone still
    /// away. Read from the rows, never stored, so it cannot get behind the record.
    /// </summary>
    List<(DssCommentSheetItemDto Item, string Descriptor, string Reason)> Needs
    {
        // A record change outranks still being away, so each item gives at most one reason. The
        // label falls back from the resident's name to the trimmed house name, then to "Sheet".
        get
        {
            var list = new List<(DssCommentSheetItemDto, string, string)>();
            foreach (var i in OnSheet)
            {
                var identity = (i.ClientName ?? i.SiteName?.Trim() ?? "Sheet")
                    + " · " + DssLeaveText.EventType(i.EventType).ToLowerInvariant();
                string? reason = null;
                if (i.RecordChanged) reason = i.RecordText == null ? "Edited, and the records no longer give this line"
                    : "Edited, and the records have changed since";
                else if (i.EventType == DssEventType.Away && i.EndDate is null) reason = "Still away: tell DSS when they return";

                if (reason != null) list.Add((i, identity, reason));
            }
            return list;
        }
    }

    /// <summary>
    /// Lists, in order: payment lines with problems (each giving only its first problem), residents
    /// on the sheet that DSS did not pay, and DSS comments addressed to the provider. The list is
    /// empty when no payment is recorded.
    /// </summary>
    List<(string Descriptor, string Reason)> PaymentNeeds
    {
        get
        {
            var pay = _regional?.Payment;
            if (pay == null) return new();
            var list = new List<(string, string)>();
            list.AddRange(pay.Lines.Where(l => l.Problems.Count > 0).Select(l => ((string)(l.Name + " · DSS payment"), l.Problems[0])));
            list.AddRange(pay.NotPaid.Select(n => ((string)(n.Name + " · DSS payment"), "On the sheet at " + n.HouseName + ", and not on DSS's payment")));
            list.AddRange(pay.Comments.Where(c => c.AsksUs).Select(c => ((string)(c.Name + " · DSS asks"), c.Text)));
            return list;
        }
    }

    /// <summary>
    /// The notification's own date is preferred. Without one, the time the payment was recorded is
    /// shown.
    /// </summary>
    static string PaymentWhen(DssPaymentDto pay)
        => pay.NotifiedOn is { } notified ? "Notified " + Date(notified) : "Recorded " + Date(pay.RecordedAt);

    /// <summary>
    /// A missing rate reads "Not recorded" instead of a zero amount.
    /// </summary>
    static string Money(decimal? v) => v is null ? "Not recorded" : FundingText.Cents(v.Value);

    /// <summary>
    /// Day, short month name and four-digit year, in the NZ culture.
    /// </summary>
    static string Date(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// An item with an end date shows a range; otherwise it shows the event date alone.
    /// </summary>
    static string When(DssCommentSheetItemDto r)
        => r.EndDate is { } end ? Date(r.EventDate) + " to " + Date(end) : Date(r.EventDate);

    // DSS's notification, read here in the browser. `GetMultipleFiles` lets a notification
    // that went to two pages come over as one reading: each may carry part of the
    // remittance and part of its comments.
    async Task ReadPaymentAsync(InputFileChangeEventArgs e)
    {
        // Both messages are cleared first, so the outcome of this read is the only one shown.
        _notice = _actionError = null;
        // Starts from the region and month on screen. The PDF reader fills in the paid lines and
        // comments, and the server's answer can still name a different month or region.
        var request = new RecordDssPaymentRequest { Region = _region, Month = _month, Year = _year };
        _busy = true;
        try
        {
            // The four-file limit comes from GetMultipleFiles, which throws when more files were
            // chosen. The catch below reports that as an unreadable file.
            foreach (var file in e.GetMultipleFiles(4))
            {
                // A file over the limit stops the whole read. The return inside try still runs the
                // finally, so _busy is cleared.
                if (file.Size > MaxPdfBytes)
                {
                    _actionError = file.Name + " is far larger than DSS's payment notification. Check it is the right file.";
                    return;
                }

                // Each file is copied whole into memory and rewound before reading. Without the
                // rewind, the reader would start at the end of the copied stream.
                using var copy = new MemoryStream();
                await using (var s = file.OpenReadStream(MaxPdfBytes))
                    await s.CopyToAsync(copy);
                copy.Position = 0;
                // Every file adds to the same request, so the remittance on one page and the
                // comments on another arrive as a single reading.
                DssPaymentNotificationPdf.Read(copy, file.Name, request);
            }
        }
        catch (Exception ex)
        {
            // Any failure while reading or parsing ends the read with this message, and nothing is
            // sent to the server.
            _actionError = "That file could not be read as DSS's payment notification: " + ex.Message;
            return;
        }
        finally
        {
            _busy = false;
        }

        // With no paid lines and no comments, there is nothing to record, and the user is asked
        // for the right PDF.
        if (request.Paid.Count == 0 && request.Comments.Count == 0)
        {
            _actionError = "Nothing in that file reads as DSS's payment notification. Choose the PDF DSS sends with the payment: the residents it paid, or its comments.";
            return;
        }

        RecordDssPaymentResult? result = null;
        // The server answers with the sheet for the area and month the notification covers,
        // and how many items it ticked off as acknowledged.
        if (!await ActAsync(async () => result = await DssSheetsApi.RecordDssPaymentAsync(Api, request))) return;

        // Reached only when ActAsync succeeded, which means the assignment in the lambda ran.
        var sheet = result!.Sheet;
        // Counts months from the month on screen to the notification's month. For month 11 of year
        // Y on screen and month 1 of Y+1 read in, (12(Y+1)+1) − (12Y+11) gives 2.
        var stepped = (sheet.Year * 12 + sheet.Month) - (_year * 12 + _month);
        // The pane takes the notification's region and sheet directly, even when it differs from
        // the area on screen.
        _region = sheet.Region;
        _regional = sheet;
        // The payment tab opens only when the notification carried paid lines; a comments-only
        // reading keeps the current tab.
        if (sheet.Payment?.Lines?.Count > 0) _tab = "paid";
        // Matches the server's count of acknowledged items: 0, 1 and larger numbers each get their
        // own wording.
        var ticked = result.Acknowledged switch
        {
            0 => "Nothing new to tick off.",
            1 => "1 item is ticked off as acknowledged by DSS.",
            var n => n + " items are ticked off as acknowledged by DSS.",
        };
        _notice = $"Recorded DSS's payment notification for the {TerminalText.Region(sheet.Region)} area, "
            + DssLeaveText.Period(sheet.Month, sheet.Year) + ". " + ticked;
        if (stepped != 0)
        {
            // Hold the rows on the month that was read, and step the shared window with
            // them: a notification may cover a month other than the one on screen.
            _shownMonth = (sheet.Month, sheet.Year);
            // _shownMonth was already set to the new month, so when the parent passes it back as
            // parameters, OnParametersSetAsync sees a match. It then neither clears this notice
            // nor reloads.
            await OnStep.InvokeAsync(stepped);
        }
        // Reports the new to-process tally and the change to the parent, as after any load.
        await ToProcessChanged.InvokeAsync(ToProcess);
        await StateChanged.InvokeAsync();
    }

    /// <summary>
    /// Lists every value of ResidentialRegion and marks the current one as pressed. A choice goes
    /// through PickRegionAsync.
    /// </summary>
    RenderFragment AreaPicker => __b =>
    {
        __b.OpenComponent<SubjectPicker>(0);
        __b.AddAttribute(1, nameof(SubjectPicker.Label), "Area");
        // Locked areas included: checking a submitted sheet is the point, and the lock is
        // enforced where the sheet is written, so the picker has nothing to protect.
        __b.AddAttribute(2, nameof(SubjectPicker.CanPick), true);
        __b.AddAttribute(3, nameof(SubjectPicker.Open), _areaOpen);
        __b.AddAttribute(4, nameof(SubjectPicker.OpenChanged), EventCallback.Factory.Create<bool>(this, o => _areaOpen = o));
        __b.AddAttribute(5, nameof(SubjectPicker.Name), TerminalText.Region(_region) + " area");
        // One house reads "1 house"; any other count, zero included, is pluralised.
        __b.AddAttribute(6, nameof(SubjectPicker.Sub), Houses.Count == 1 ? "1 house" : Houses.Count + " houses");
        __b.AddAttribute(7, nameof(SubjectPicker.ChildContent), (RenderFragment)(b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "pl");
            foreach (var region in Enum.GetValues<ResidentialRegion>())
            {
                b.OpenElement(2, "button");
                b.AddAttribute(3, "type", "button");
                b.AddAttribute(4, "data-on", region == _region ? "1" : "0");
                b.AddAttribute(5, "aria-pressed", region == _region ? "true" : "false");
                b.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => PickRegionAsync(region)));
                b.AddContent(7, TerminalText.Region(region));
                b.AddContent(8, " area");
                b.CloseElement();
            }
            b.CloseElement();
        }));
        __b.CloseComponent();
    };

    /// <summary>
    /// The strip's state: submitted and locked as it was sent to DSS, or still following the
    /// records until it is marked submitted.
    /// </summary>
    RenderFragment? StateRight => _regional is { } a
        ? Raldalio.Client.Residential.DssLeaveText.AreaLocked(a)
            ? (RenderFragment)(_ => { _.OpenComponent<DsChip>(0); _.AddComponentParameter(1, "Label", "Submitted"); _.AddComponentParameter(2, "Tone", "muted"); _.CloseComponent();
                _.AddMarkupContent(3, "<span class=\"ds-datebar-k\">Locked as it was sent to DSS</span>"); })
            : _ => { _.OpenComponent<DsChip>(0); _.AddComponentParameter(1, "Label", "Not submitted"); _.AddComponentParameter(2, "Tone", "good"); _.CloseComponent();
                _.AddMarkupContent(3, "<span class=\"ds-datebar-k\">Follows the records until it is marked submitted</span>"); }
        : null;

    /// <summary>
    /// Whether an item can be added to the area's sheet at all: somebody who can work it, at
    /// an area whose sheet has not been submitted, with at least one house.
    /// </summary>
    public bool CanAddItem =>
        CanManage && _regional is { } a && !DssLeaveText.AreaLocked(a) && a.Sites.Count > 0;

    /// <summary>Opens the item workflow for a new line.</summary>
    public Task AddItemAsync() => OpenItemAsync(null);

    /// <summary>
    /// The export menu's item: the area's CRSS comments sheet, the file DSS takes. Null when
    /// no area is loaded or nothing is on the sheet.
    /// </summary>
    public DsExportMenu.Item? CrssFile => _regional is { } a && OnSheet.Count > 0
        ? new DsExportMenu.Item(
            "CRSS comments sheet",
            async () =>
            {
                // Hands _notice back to the export menu: "Saved …" after a save, or null when the
                // save was cancelled or failed, since ExportAsync clears it first.
                await ExportAsync();
                return _notice;
            },
            TerminalText.Region(_region) + " · " + DssLeaveText.Period(Month, Year),
            $"Save the {TerminalText.Region(_region)} area's CRSS comments sheet for {DssLeaveText.Period(Month, Year)}, the file DSS takes",
            null,
            false)
        : null;

    // The month the shown rows belong to is read from the parameters, so the area is
    // reloaded only after a move that really did arrive.
    protected override async Task OnParametersSetAsync()
    {
        // Nothing to do while the parameters still name the month already shown, including a month
        // that ReadPaymentAsync stepped to itself.
        if (_shownMonth == (Month, Year)) return;

        // _shownMonth begins as (0, 0), which no real month can equal, so this marks the first
        // parameter set.
        var first = _shownMonth == (0, 0);
        _shownMonth = (Month, Year);
        if (first) return; // the initial set, which OnInitializedAsync already loaded

        // Closes any open drawer and clears messages before loading. The old rows stay on screen
        // until the new answer replaces them.
        Clear();
        await LoadRegionAsync();
    }

    /// <summary>
    /// Falls back to empty lists, so counts and loops work before a sheet has loaded.
    /// </summary>
    IReadOnlyList<RegionalDssSiteSummaryDto> Houses => _regional?.Sites ?? new List<RegionalDssSiteSummaryDto>();
    IReadOnlyList<DssCommentSheetItemDto> Items => _regional?.Items ?? new List<DssCommentSheetItemDto>();

    /// <summary>
    /// Null when no sheet is loaded, so the parent's tab can tell "unknown" apart from zero. It
    /// counts items that are neither processed nor left off.
    /// </summary>
    int? ToProcess => _regional?.Items.Count(i => !i.Processed && !i.LeftOff);

    /// <summary>
    /// No houses at all gets its own title, ahead of an empty sheet.
    /// </summary>
    string EmptyTitle => !Houses.Any()
        ? "No houses in the " + TerminalText.Region(_region) + " area"
        : "Nothing on the area's sheet";
    string EmptyNote => !Houses.Any()
        ? "No open house is priced in this area for the month."
        : _tab == "todo" && OnSheet.Any()
            ? "Every item is processed."
            : "No resident with a residential service stayed at the area's houses this month.";

    /// <summary>
    /// Finds the item's house by SheetId. No matching house, or a house without a status, counts as
    /// unlocked.
    /// </summary>
    bool IsLocked(DssCommentSheetItemDto item)
    {
        var status = Houses.FirstOrDefault(s => s.SheetId == item.SheetId)?.Status;
        return status is { } s && DssLeaveText.IsLocked(s);
    }

    /// <summary>
    /// Passed to the item grid only while a load failure is recorded. Try again runs
    /// LoadRegionAsync, which clears the failure first.
    /// </summary>
    RenderFragment? FailureContent => _failure is not null
        ? __b =>
        {
            __b.OpenComponent<DsStateInlineError>(0);
            __b.AddAttribute(1, nameof(DsStateInlineError.Title), "The area's sheet did not load");
            __b.AddAttribute(2, nameof(DsStateInlineError.Message), _failure);
            __b.AddAttribute(3, nameof(DsStateInlineError.ChildContent), (RenderFragment)(c =>
            {
                c.OpenElement(10, "button");
                c.AddAttribute(11, "class", "pctl");
                c.AddAttribute(12, "type", "button");
                c.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadRegionAsync));
                c.AddContent(14, "Try again");
                c.CloseElement();
            }));
            __b.CloseComponent();
        }
        : null;

    /// <summary>
    /// Ends the freshness registration so the tracker no longer calls into this pane.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Registers once, because of ??=. The registered callback reloads and then re-renders through
    /// InvokeAsync, which runs StateHasChanged on the renderer's context. The first load starts
    /// here, before the first OnParametersSetAsync.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadRegionAsync();
            await InvokeAsync(StateHasChanged);
        });
        return LoadRegionAsync();
    }

    /// <summary>
    /// Closes the drawer and clears both messages. _regional and _tab are left as they are.
    /// </summary>
    void Clear()
    {
        _workflow = null;
        _notice = _actionError = null;
    }

    /// <summary>
    /// Always closes the picker. Choosing the area already shown does not reload.
    /// </summary>
    async Task PickRegionAsync(ResidentialRegion region)
    {
        _areaOpen = false;
        if (region == _region) return;
        _region = region;
        Clear();
        await LoadRegionAsync();
    }

    /// <summary>
    /// A fresh request for the current region and month on each access, used by submitting and by
    /// the item workflow.
    /// </summary>
    GenerateRegionalDssRequest Area => new() { Region = _region, Month = _month, Year = _year };

    // A load that a later one overtook drops its answer.
    async Task LoadRegionAsync()
    {
        // Takes a ticket before awaiting. A later load raises _ticket, and this one then drops its
        // answer.
        var ticket = ++_ticket;
        _loading = true;
        _failure = null;
        try
        {
            var sheet = await DssSheetsApi.GetRegionalDssSheetAsync(Api, _region, _month, _year);
            // A stale answer returns here and leaves _loading and the callbacks to the newer load,
            // which will finish them.
            if (ticket != _ticket) return;
            _regional = sheet;
            // Tells the freshness tracker the sheet is current, but only after a successful,
            // current load.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (ticket != _ticket) return;
            // A failed load clears the sheet, so the grid shows the failure instead of rows from
            // another month or area.
            _regional = null;
            _failure = ExceptionUserMessageExtensions.ToUserMessage(ex);
        }
        // Reached only by the current load, on success or failure. Both paths then report the
        // tally and the change to the parent.
        _loading = false;
        await ToProcessChanged.InvokeAsync(ToProcess);
        await StateChanged.InvokeAsync();
    }

    /// <summary>
    /// Runs one server write. It returns true only when the write completed. A thrown exception
    /// becomes _actionError and returns false. The finally always clears _busy.
    /// </summary>
    async Task<bool> ActAsync(Func<Task> write)
    {
        _busy = true;
        _actionError = null;
        _notice = null;
        try
        {
            await write();
            return true;
        }
        catch (Exception ex)
        {
            _actionError = ExceptionUserMessageExtensions.ToUserMessage(ex);
            return false;
        }
        finally
        {
            _busy = false;
        }
    }

    async Task SubmitRegionAsync()
    {
        // The dialog closes before the write, so a failure appears in the error line rather than
        // inside the dialog.
        _confirmSubmit = false;
        RegionalDssSheetDto? answer = null;
        if (!await ActAsync(async () => answer = await DssSheetsApi.SubmitRegionalDssSheetsAsync(Api, Area))) return;

        // Takes the server's answer as the sheet, so the locked state shows without a separate
        // reload. A failed submit returns above and leaves the sheet as it was.
        _regional = answer;
        _notice = "The area's sheet is marked submitted and is locked.";
        await ToProcessChanged.InvokeAsync(ToProcess);
        await StateChanged.InvokeAsync();
    }

    async Task ExportAsync()
    {
        // With no sheet loaded, there is nothing to export, and the call returns silently.
        if (_regional is not { } a) return;

        // The file name uses the loaded sheet's month and year, which can differ from Month and
        // Year while a load is still in progress.
        var name = CrssCommentsFile.FileName(TerminalText.Region(_region), a.Month, a.Year);
        _actionError = _notice = null;
        try
        {
            // The file bytes are built from the loaded sheet and saved as a single download.
            await Downloads.SaveAsync([(name, CrssCommentsFile.Bytes(a))]);
            _notice = "Saved " + name + ".";
        }
        catch (SaveCancelledException)
        {
        }
        catch (Exception ex)
        {
            _actionError = "The DSS sheet was not saved: " + ex.Message;
        }
    }

    /// <summary>
    /// A null item means a new line. The lock is then the whole area's lock; for an existing item,
    /// it is the lock on its own house's sheet.
    /// </summary>
    async Task OpenItemAsync(DssCommentSheetItemDto? item)
    {
        _actionError = null;
        var locked = item is null
            ? _regional is { } a && DssLeaveText.AreaLocked(a)
            : IsLocked(item);

        IReadOnlyList<DssResidentDto> residents = Array.Empty<DssResidentDto>();
        var residentsFailed = false;
        // Residents are fetched only when a new line can really be added. A failure is passed to
        // the workflow as a flag instead of stopping the drawer from opening.
        if (item is null && !locked && CanManage)
        {
            try
            {
                residents = await DssSheetsApi.GetAreaDssResidentsAsync(Api, _region, _month, _year);
            }
            catch
            {
                residentsFailed = true;
            }
        }

        // Only houses whose sheet has no status, or an unlocked one, are offered to the workflow.
        var open = Houses.Where(h => h.Status is not { } s || !DssLeaveText.IsLocked(s)).ToList();
        // The workflow is read-only when the user cannot manage or the sheet is locked. The single
        // | evaluates both bools, which for this case gives the same result as ||.
        var flow = new DssItemWorkflow(Api, Area, item, residents, open, !CanManage | locked, residentsFailed);
        // The workflow's events can fire outside a render, so each one goes through InvokeAsync
        // and its task is discarded.
        flow.Changed += () => _ = InvokeAsync(StateHasChanged);
        // A save reloads the sheet, so the grid, counts and needs reflect the server before the
        // re-render.
        flow.Saved += saved => _ = InvokeAsync(async () =>
        {
            await LoadRegionAsync();
            StateHasChanged();
        });
        flow.Closed += () =>
        {
            _workflow = null;
            _ = InvokeAsync(StateHasChanged);
        };
        _workflow = flow;
        // Forces a render, because AddItemAsync can reach here from outside the pane's own event
        // handlers.
        StateHasChanged();
    }

    /// <summary>
    /// Offers the single contribution action only to managers, and only on lines that allow it;
    /// every other line gets an empty menu.
    /// </summary>
    IReadOnlyList<GridMenuItem> PaidActionsFor(DssPaymentLineDto line)
    {
        if (!CanManage || !line.CanUseContribution) return Array.Empty<GridMenuItem>();

        return [new GridMenuItem("Use DSS's contribution", () => _ = UseContributionsAsync([line]), false, null)];
    }

    async Task UseContributionsAsync(IEnumerable<DssPaymentLineDto> lines)
    {
        // Keeps only lines with a resident id and drops duplicate ids. Two lines for one resident
        // plus a line with no id give one id, and no ids at all means nothing is sent.
        var ids = lines.Where(l => l.ClientId.HasValue).Select(l => l.ClientId!.Value).Distinct().ToList();
        if (ids.Count == 0) return;

        RegionalDssSheetDto? answer = null;
        if (!await ActAsync(async () => answer = await DssSheetsApi.UseDssContributionsAsync(Api,
                new UseDssContributionsRequest { Region = _region, Month = _month, Year = _year, ClientIds = ids })))
            return;

        // The server returns the updated sheet, which replaces the one shown without a reload.
        _regional = answer;
        // The notice wording follows the number of distinct residents sent, not the number of
        // lines.
        _notice = ids.Count == 1
            ? "DSS's contribution is recorded as the resident's own, on their Services tab."
            : $"DSS's contributions are recorded as {ids.Count} residents' own, on their Services tabs.";
        await StateChanged.InvokeAsync();
    }

    IReadOnlyList<GridMenuItem> ActionsFor(DssCommentSheetItemDto item)
    {
        // Locked or read-only items get no menu. A left-off item can only be put back.
        if (!CanManage || IsLocked(item)) return Array.Empty<GridMenuItem>();

        if (item.LeftOff)
            return [new GridMenuItem("Put back on the sheet",
                () => _ = UpdateAsync(item, new UpdateDssCommentSheetItemRequest { LeftOff = false }), false, null)];

        // Every working item can toggle processed. Edited items can also revert to the records'
        // wording. Hand-added items can be deleted, after confirmation through _deleting; lines
        // from the records are left off instead.
        var actions = new List<GridMenuItem>
        {
            new(item.Processed ? "Mark as to process" : "Mark processed", () => _ = SetProcessedAsync(item, !item.Processed), false, null),
        };
        if (item.Edited)
            actions.Add(new GridMenuItem("Use the records' wording",
                () => _ = UpdateAsync(item, new UpdateDssCommentSheetItemRequest { UseRecordText = true }), false, null));
        if (item.ManualEntry)
            actions.Add(new GridMenuItem("Delete item", () =>
            {
                _deleting = item;
                StateHasChanged();
            }, true, null));
        else
            actions.Add(new GridMenuItem("Leave off the sheet",
                () => _ = UpdateAsync(item, new UpdateDssCommentSheetItemRequest { LeftOff = true }), false, null));
        return actions;
    }

    /// <summary>
    /// A thin wrapper that sends only the Processed change through UpdateAsync.
    /// </summary>
    Task SetProcessedAsync(DssCommentSheetItemDto item, bool processed)
        => UpdateAsync(item, new UpdateDssCommentSheetItemRequest { Processed = processed });

    /// <summary>
    /// Called fire-and-forget from menu lambdas, so the work is dispatched through InvokeAsync. The
    /// sheet reloads even when the write failed, and the error from ActAsync survives the load
    /// because LoadRegionAsync does not clear it.
    /// </summary>
    Task UpdateAsync(DssCommentSheetItemDto item, UpdateDssCommentSheetItemRequest change)
        => InvokeAsync(async () =>
        {
            await ActAsync(() => DssSheetsApi.UpdateDssSheetItemAsync(Api, item.Id, change));
            await LoadRegionAsync();
            if (_tab == "off" && !Items.Any(i => i.LeftOff)) _tab = "todo";
            StateHasChanged();
        });

    async Task DeleteAsync()
    {
        // Taken into a local and cleared before the write, so the dialog closes whether or not the
        // delete succeeds.
        var item = _deleting;
        if (item is null) return;

        _deleting = null;
        await ActAsync(() => DssSheetsApi.DeleteDssSheetItemAsync(Api, item.Id));
        // Reloads after the attempt either way, so the grid matches the server even when the
        // delete failed.
        await LoadRegionAsync();
    }
}
