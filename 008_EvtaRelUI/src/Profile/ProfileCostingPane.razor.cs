/*
 * Shows a service line's saved costings, lets the user edit one at a time against the selected
 * service authorisation, and saves, deletes, prints or copies it to planned purchases.
 * BuildRenderTree works the open draft out once with Work and hands the result to the editor or
 * the side by side table, and to a hidden CostingSheet used for print and PDF. _saved holds the
 * loaded costings. _open says which one is open: 0 for "Now", a saved Id, or a negative number for
 * an unsaved draft. _draft holds its editable copy. Edits go through Change, which marks the draft
 * dirty; save, delete and copy call the API, reload, then reopen a draft from the fresh list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Costings for a service line: what its funding pays for in expenses and support, worked against the
/// selected service authorisation, saved, compared side by side and copied to planned purchases.
/// </summary>
public class ProfileCostingPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Sleepover is left out of the expense category choices. Sleepovers are entered in the support
    /// table through the two sleepover kinds in SupportKinds instead. The array is built once and
    /// shared by every instance.
    /// </summary>
    private static readonly PurchaseCategory[] Categories = Enum.GetValues<PurchaseCategory>()
        .Where(c => c != PurchaseCategory.Sleepover).ToArray();

    /// <summary>
    /// The segment keys "one" and "cmp" are the values _view holds. BuildRenderTree switches on
    /// "cmp", and Chips marks a chip as on only while _view is "one".
    /// </summary>
    private static readonly IReadOnlyList<DsSegmentScope.Segment> Views =
    [
        new("one", "One costing"),
        new("cmp", "Side by side"),
    ];

    /// <summary>
    /// Each option key is the CostingMode name, so the segment's Value can be draft.Mode.ToString()
    /// and ModePicked can turn the picked key back with Enum.Parse. SetWeeks is routed through
    /// UseSetWeeks so its date and weeks get defaults.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> ModeOptions =
    [
        new DsSegment.Option(nameof(CostingMode.WholeYear), "Whole year"),
        new DsSegment.Option(nameof(CostingMode.RestOfAuthorisation), "Rest of this service authorisation"),
        new DsSegment.Option(nameof(CostingMode.SetWeeks), "From a set date"),
    ];

    /// <summary>
    /// The kinds offered in each support row's Kind select, in display order. The option value is
    /// the enum value, which the select's onchange parses back by name. CardRate gives a rate card
    /// rate only for the two "Our" kinds, so picking a contractor kind never fills a rate.
    /// </summary>
    private static readonly (CostingLineKind Kind, string Label)[] SupportKinds =
    [
        (CostingLineKind.Ours, "Our support"),
        (CostingLineKind.OurSleepover, "Our sleepovers"),
        (CostingLineKind.Contractor, "Contractor"),
        (CostingLineKind.ContractorSleepover, "Contractor sleepovers"),
    ];

    /// A costing chip: a saved costing, or the record read "Now" (<see cref="Id"/> 0), each worked out
    /// where it stands.
    private sealed record Chip(int Id, string Name, string Sub, string Mode, CostingDraft Draft, CostingResult Result, bool On);

    /// One column of the side by side table.
    private sealed record Column(string Name, CostingDraft Draft, CostingResult Result);

    /// <summary>
    /// Set by the reference capture on the hidden sheet, which only renders once costings and
    /// claims are loaded and a draft exists. Until then SavePdfAsync and PrintAsync return without
    /// doing anything.
    /// </summary>
    private CostingSheet? _sheet;

    // The print module (plan-export.js), imported on first use.
    private IJSObjectReference? _printModule;

    /// <summary>
    /// Read on the first costings load and passed to the hidden sheet. _letterheadRead is set
    /// before the read, so it is not tried again on later loads, even when the read throws and
    /// LoadAsync reports it as a load failure.
    /// </summary>
    private Raldalio.Application.DTOs.Comms.CommsPrintLetterheadDto? _letterhead;
    private bool _letterheadRead;

    // The PDF, made in the background while the editor carries on: "Working" locks the button so two runs
    // cannot write half a file each, and the result says where the file went.
    private bool _pdfWorking;
    private string? _pdfSaved;
    private string? _pdfFailure;

    /// <summary>
    /// Null until the first load answers. While null the pane shows its loading state, New costing
    /// is disabled and the editor is not built. It is reset to null when LineId changes.
    /// </summary>
    private List<FundingCostingDto>? _saved;
    private string? _loadFailure;
    /// <summary>
    /// Shown under the result. Besides saving, DeleteAsync and CopyAsync put their failures here
    /// too, and any edit through Change clears it.
    /// </summary>
    private string? _saveFailure;
    private string? _flash;
    /// <summary>
    /// The LineId whose costings were last asked for. OnParametersSetAsync compares it with LineId
    /// to decide whether to reset and reload.
    /// </summary>
    private int _loadedLine;
    /// <summary>
    /// Which costing is open: 0 is the record read "Now", a positive number is a saved costing's
    /// Id, and a negative number is an unsaved draft numbered from _nextNew.
    /// </summary>
    private int _open;
    private CostingDraft? _draft;
    /// <summary>
    /// True while there are edits, or a new or duplicated draft, not yet saved. It decides whether
    /// Save and Undo show, hides Copy, and is what the editor registry sees through the tracking
    /// function set up in OnInitialized.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// Set while a save, delete or copy call is in flight. It disables those buttons, and SaveAsync
    /// also returns early on it, so a second click cannot start a second save.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// A non-null value opens the copy dialog. AskCopy fills it with the previewed steps, and both
    /// confirm and cancel set it back to null.
    /// </summary>
    private IReadOnlyList<PlanCopyStep>? _copySteps;
    private bool _askDelete;
    /// <summary>
    /// Registered with the cascaded freshness tracker on the first parameters set, told each time a
    /// load succeeds, and disposed with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;
    private string _view = "one";
    /// <summary>
    /// Handed out and then decremented each time a new, duplicated or edited "Now" draft is opened.
    /// The first gets -1, the next -2 and so on, so no two unsaved drafts share an _open value
    /// within this component's life.
    /// </summary>
    private int _nextNew = -1;

    [Inject] private IDocumentExport Export { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Changing it makes OnParametersSetAsync drop the loaded costings and the open draft, unsaved
    /// edits included, and load the new line's list.
    /// </summary>
    [Parameter, EditorRequired] public int LineId { get; set; }
    /// <summary>
    /// Until it arrives the pane shows its loading state. It supplies the authorisation dates, the
    /// pots behind the "Now" draft, the support left, and the spend rate used in Notes.
    /// </summary>
    [Parameter] public ServiceDocumentClaimsDto? Claims { get; set; }
    /// <summary>
    /// Only its rates are read here. They give the hourly and sleepover rate card rates that new
    /// support lines and the reset button use.
    /// </summary>
    [Parameter] public ServiceLineFundingDto? Funding { get; set; }
    /// <summary>
    /// Feeds the "Now" draft. Filtered to active purchases, it is also the before side of the copy
    /// preview built in AskCopy.
    /// </summary>
    [Parameter] public IReadOnlyList<PlannedPurchaseDto>? Planned { get; set; }
    [Parameter] public bool CanCopy { get; set; }
    /// <summary>
    /// Raised after a successful copy so the owner can refresh its planned purchases. The pane
    /// itself only reloads its costings.
    /// </summary>
    [Parameter] public EventCallback OnPlannedChanged { get; set; }
    [Parameter] public string Label { get; set; } = string.Empty;
    /// <summary>
    /// The cascading value named "GridExportScope" is used here as the client name in the printed
    /// sheet, its footer and the PDF file name. Null reads as empty.
    /// </summary>
    [CascadingParameter(Name = "GridExportScope")] public string? ClientName { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// When present, its Closed token is passed to the editor registry along with the dirty check.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// A single space between elements, at the caller's sequence number.
    /// </summary>
    private static void Space(RenderTreeBuilder builder, int sequence) => builder.AddMarkupContent(sequence, " ");

    /// <summary>
    /// Sequence numbers are literal constants for each place in the code, and the Blazor diff uses
    /// them to match frames between renders. Each helper method has its own number range, and loops
    /// reuse the same numbers for every item they render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard");
        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "Costings");
        // Null hides the count when no costings are saved or the list has not loaded yet.
        builder.AddComponentParameter(4, "Count", _saved is { Count: > 0 } list ? list.Count : (int?)null);
        builder.AddComponentParameter(5, "Class", "cst-head");
        builder.AddComponentParameter(6, "Hint", Label + " · kept by the service line, worked against the selected service authorisation");
        builder.AddAttribute(7, "Actions", (RenderFragment)(b =>
        {
            b.OpenComponent<DsSegmentScope>(8);
            b.AddComponentParameter(9, "Segments", Views);
            b.AddComponentParameter(10, "Value", _view);
            // Switching view only changes _view. The open draft, its edits and its dirty state
            // carry over, so a change made in one view shows in the other.
            b.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _view = v; }));
            b.AddComponentParameter(12, "AriaLabel", "Costing view");
            b.CloseComponent();
            Space(b, 13);
            b.OpenElement(14, "button");
            b.AddAttribute(15, "class", "ds-btn-primary");
            b.AddAttribute(16, "type", "button");
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewCosting));
            b.AddAttribute(18, "disabled", _saved is null);
            b.AddContent(19, "New costing");
            b.CloseElement();
        }));
        builder.CloseComponent();

        // A load failure is shown ahead of the loading state, with Try again calling LoadAsync
        // directly. LoadAsync clears the failure first, so the next render shows loading or the
        // chips.
        if (_loadFailure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(20);
            builder.AddComponentParameter(21, "Title", "The costings did not load");
            builder.AddComponentParameter(22, "Message", failure);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(24, "button");
                b.AddAttribute(25, "class", "pctl");
                b.AddAttribute(26, "type", "button");
                b.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                b.AddContent(28, "Try again");
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_saved is null || Claims is null)
        {
            builder.OpenComponent<DsStateLoading>(29);
            builder.AddComponentParameter(30, "Lines", 2);
            builder.AddComponentParameter(31, "Label", "Loading the costings");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "fsel");
            foreach (Chip chip in Chips())
            {
                RenderChip(builder, chip);
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Result and span are worked out once here and passed to the editor and to the hidden
        // sheet, so both show the same figures in the same render.
        if (_saved is not null && Claims is { } claims && _draft is { } draft)
        {
            CostingResult result = Work(draft);
            CostingSpan span = Span(draft);
            // Every mode but the whole year is costed against what is left on the authorisation up
            // to the span's end. For those modes the period column reads "To" and that day; a
            // whole year reads "A year".
            bool fromLeft = draft.Mode != CostingMode.WholeYear;
            string period = fromLeft ? "To " + FundingText.Day(span.To) : "A year";

            // The side by side table takes the editor's place. The hidden sheet below still
            // renders for the open draft, so print and PDF keep working in either view.
            if (_view == "cmp")
            {
                RenderCompared(builder);
            }
            else
            {
                RenderEditor(builder, claims, draft, result, span, fromLeft, period);
            }

            // The sheet stays in the page but is hidden from assistive technology. The print
            // module receives its Element and lays it out for printing.
            builder.OpenElement(724, "div");
            builder.AddAttribute(725, "class", "cst-hold");
            builder.AddAttribute(726, "aria-hidden", "true");
            builder.OpenComponent<CostingSheet>(727);
            builder.AddComponentParameter(728, "Draft", draft);
            builder.AddComponentParameter(729, "Result", result);
            // Saved is null for an unsaved draft or for "Now", and Changed carries the dirty flag.
            // The mode words, headline, explanation and notes come from the same draft and result
            // as the editor.
            builder.AddComponentParameter(730, "Saved", SavedOf(draft));
            builder.AddComponentParameter(731, "Changed", _dirty);
            builder.AddComponentParameter(732, "ClientName", ClientName ?? string.Empty);
            builder.AddComponentParameter(733, "LineLabel", Label);
            builder.AddComponentParameter(734, "AuthorisationWords", FundingText.Day(claims.StartDate) + " to " + FundingText.Day(claims.EndDate));
            builder.AddComponentParameter(735, "ModeWords", SpanWords(draft, span));
            builder.AddComponentParameter(736, "FromLeft", fromLeft);
            builder.AddComponentParameter(737, "PeriodWord", period);
            builder.AddComponentParameter(738, "Headline", Headline(result, draft));
            builder.AddComponentParameter(739, "Explain", Explain(result, draft));
            builder.AddComponentParameter(740, "Notes", Notes(result));
            builder.AddComponentParameter(741, "Letterhead", _letterhead);
            builder.AddComponentReferenceCapture(742, value => _sheet = (CostingSheet)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Both dialogs are always in the tree. Whether they show is driven by _copySteps and
        // _askDelete.
        RenderDialogs(builder);

        if (_flash is { } flash)
        {
            builder.OpenElement(785, "p");
            builder.AddAttribute(786, "class", "cst-flash");
            builder.AddAttribute(787, "role", "status");
            builder.AddContent(788, flash);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Clicking a chip opens that costing. A chip marks itself pressed only when it is the open one
    /// in the single costing view. Its last line shows the verdict swatch beside the headline for
    /// that costing.
    /// </summary>
    private void RenderChip(RenderTreeBuilder builder, Chip chip)
    {
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "pik");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "data-on", chip.On ? "1" : "0");
        builder.AddAttribute(38, "aria-pressed", chip.On ? "true" : "false");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Open(chip.Id); }));
        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "pik-1");
        builder.AddContent(42, chip.Name);
        builder.AddContent(43, " ");
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "pik-p");
        builder.AddContent(46, chip.Sub);
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 47);
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "pik-2");
        builder.AddContent(50, chip.Mode);
        builder.AddMarkupContent(51, " · ");
        builder.AddContent(52, SupportWords(chip.Result));
        builder.CloseElement();
        Space(builder, 53);
        builder.OpenElement(54, "span");
        builder.AddAttribute(55, "class", "pik-3");
        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "sw");
        builder.AddAttribute(58, "data-s", Tone(chip.Result.Verdict));
        builder.AddContent(59, Word(chip.Result.Verdict));
        builder.CloseElement();
        builder.AddContent(60, " ");
        builder.AddContent(61, Headline(chip.Result, chip.Draft));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Compared() is enumerated again for the header, for each FigureRow and for the verdict row,
    /// so every row rebuilds the chips and works each costing out afresh. The columns line up
    /// because Chips always yields in the same order.
    /// </summary>
    private void RenderCompared(RenderTreeBuilder builder)
    {
        builder.OpenElement(62, "section");
        builder.AddAttribute(63, "class", "pcard");
        builder.OpenComponent<DsCardHead>(64);
        builder.AddComponentParameter(65, "Title", "Side by side");
        builder.AddComponentParameter(66, "Hint", "each costing over a year, or over its own weeks against what is left on the service authorisation");
        builder.CloseComponent();
        Space(builder, 67);
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "cst-scroll");
        builder.OpenElement(70, "table");
        builder.AddAttribute(71, "class", "cst-cmp");
        builder.OpenElement(72, "thead");
        builder.OpenElement(73, "tr");
        builder.AddMarkupContent(74, "<th scope=\"col\"><span class=\"cst-sr\">Figure</span></th>");
        foreach (Column column in Compared())
        {
            builder.OpenElement(75, "th");
            builder.AddAttribute(76, "scope", "col");
            builder.AddContent(77, column.Name);
            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "cst-tag");
            builder.AddContent(80, ModeWord(column.Draft));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 81);
        builder.OpenElement(82, "tbody");
        // Only whole year columns have a package and an administration share to show. The other
        // modes cost from what is left, where administration is set aside at the start of the
        // period.
        FigureRow(builder, 83, "Annual package",
            c => c.Draft.Mode == CostingMode.WholeYear ? FundingText.Cents(c.Draft.AnnualAllocation) : "");
        FigureRow(builder, 88, "Administration",
            c => c.Draft.Mode == CostingMode.WholeYear ? $"{c.Draft.AdminPercentage:0.##}% · −{FundingText.Cents(c.Result.Administration)}" : "Set aside");
        // Total rows get the emphasis class, and spent rows get a minus sign before each cell.
        FigureRow(builder, 93, "For expenses and support", c => FundingText.Cents(c.Result.Available), total: true);
        FigureRow(builder, 98, "Expenses", c => FundingText.Cents(c.Result.Expenses), spent: true);
        FigureRow(builder, 103, "Support hours a week", c => Hours(c.Result.HoursAWeek));
        FigureRow(builder, 108, "Sleepovers a week", c => Hours(c.Result.SleepoversAWeek));
        FigureRow(builder, 113, "Support", c => FundingText.Cents(c.Result.Support), spent: true);
        FigureRow(builder, 118, "Buffer", c => FundingText.Cents(c.Result.Buffer), spent: true);
        FigureRow(builder, 123, "To spare", c => FundingText.Cents(c.Result.Spare), total: true);
        builder.OpenElement(133, "tr");
        builder.AddMarkupContent(134, "<th scope=\"row\"><span class=\"cst-sr\">Verdict</span></th>");
        foreach (Column column in Compared())
        {
            builder.OpenElement(135, "td");
            builder.OpenElement(136, "span");
            builder.AddAttribute(137, "class", "sw");
            builder.AddAttribute(138, "data-s", Tone(column.Result.Verdict));
            builder.AddContent(139, Word(column.Result.Verdict));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // One figure of the side by side table, a cell for each costing; spent figures read as taken off.
    private void FigureRow(RenderTreeBuilder builder, int sequence, string head, Func<Column, string> cell, bool spent = false, bool total = false)
    {
        // The row header uses offset 2 from the base sequence and each cell uses offsets 3 to 5.
        // Every column gets the same numbers because the cells come from a loop.
        builder.OpenElement(sequence, "tr");
        if (total) { builder.AddAttribute(sequence + 1, "class", "cst-t"); }
        builder.AddMarkupContent(sequence + 2, $"<th scope=\"row\">{head}</th>");
        foreach (Column column in Compared())
        {
            builder.OpenElement(sequence + 3, "td");
            if (spent) { builder.AddMarkupContent(sequence + 4, "−"); }
            builder.AddContent(sequence + 5, cell(column));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The fieldset wraps every figure input, so when Locked disables it the browser disables all
    /// form controls inside. The owner strip and the result panel sit outside it, so Duplicate,
    /// Print and Save as PDF stay usable on someone else's costing.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder, ServiceDocumentClaimsDto claims, CostingDraft draft,
        CostingResult result, CostingSpan span, bool fromLeft, string period)
    {
        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "cst-grid");
        builder.OpenElement(142, "section");
        builder.AddAttribute(143, "class", "pcard");
        builder.OpenComponent<DsCardHead>(144);
        builder.AddComponentParameter(145, "Title", string.IsNullOrWhiteSpace(draft.Name) ? "New costing" : draft.Name);
        builder.AddComponentParameter(146, "Hint", Byline(draft));
        builder.AddComponentParameter(147, "Class", "cst-head");
        builder.CloseComponent();

        // Only a saved costing has an owner strip. "Now" and unsaved drafts have no match in
        // SavedOf.
        if (SavedOf(draft) is { } saved)
        {
            RenderOwner(builder, saved);
        }

        builder.OpenElement(172, "fieldset");
        builder.AddAttribute(173, "class", "cst-lock");
        builder.AddAttribute(174, "disabled", Locked);
        builder.OpenElement(175, "legend");
        builder.AddAttribute(176, "class", "cst-sr");
        builder.AddContent(177, Locked ? "Costing figures, read only" : "Costing figures");
        builder.CloseElement();
        Space(builder, 178);
        builder.OpenElement(179, "div");
        builder.AddAttribute(180, "class", "cst-body");
        RenderFunding(builder, claims, draft, result, span, fromLeft);
        Space(builder, 288);
        RenderExpenses(builder, draft, result, period);
        Space(builder, 392);
        RenderSupport(builder, draft, result, period);
        Space(builder, 525);
        RenderNote(builder, draft);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 543);
        RenderResult(builder, draft, result, span, fromLeft, period);
        builder.CloseElement();
    }

    /// <summary>
    /// The maker reads "you" when the costing is the user's own. The last changer reads "you" only
    /// when the costing is the user's and the modifier name equals the maker name. All other names
    /// go through Person, and only the maker can get the client suffix.
    /// </summary>
    private void RenderOwner(RenderTreeBuilder builder, FundingCostingDto saved)
    {
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "cst-owner");
        builder.AddAttribute(150, "role", "note");
        builder.OpenElement(151, "span");
        builder.AddContent(152, "Made by ");
        builder.OpenElement(153, "b");
        builder.AddContent(154, saved.IsMine ? "you" : Person(saved.CreatedByName, saved.MadeByClient));
        builder.CloseElement();
        builder.AddContent(155, " on ");
        builder.AddContent(156, FundingText.Day(saved.CreatedAt.ToLocalTime()));
        builder.CloseElement();
        Space(builder, 157);
        builder.OpenElement(158, "span");
        builder.AddContent(159, "Last changed by ");
        builder.OpenElement(160, "b");
        builder.AddContent(161, saved.IsMine && saved.ModifiedByName == saved.CreatedByName ? "you" : Person(saved.ModifiedByName, false));
        builder.CloseElement();
        builder.AddContent(162, " on ");
        builder.AddContent(163, FundingText.Day(saved.ModifiedAt.ToLocalTime()));
        builder.CloseElement();
        if (!saved.IsMine)
        {
            builder.AddMarkupContent(164, "<span>Only the person who made it can change or delete it. Duplicate it to work on your own copy.</span>");
        }
        builder.AddMarkupContent(165, "<span class=\"pgap\"></span> ");
        builder.OpenElement(166, "button");
        builder.AddAttribute(167, "class", "pctl");
        builder.AddAttribute(168, "type", "button");
        builder.AddAttribute(169, "disabled", _busy);
        builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Duplicate));
        builder.AddContent(171, "Duplicate");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The name and mode come first. For a set date, the From date and the weeks follow. Then comes
    /// either what is left on the authorisation, read only, or the editable annual package and
    /// administration percentage. Last is the buffer, which applies in every mode.
    /// </summary>
    private void RenderFunding(RenderTreeBuilder builder, ServiceDocumentClaimsDto claims, CostingDraft draft,
        CostingResult result, CostingSpan span, bool fromLeft)
    {
        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "cst-sec");
        builder.OpenComponent<DsCardHead>(183);
        builder.AddComponentParameter(184, "Title", "Funding");
        builder.AddComponentParameter(185, "Size", "body");
        builder.AddComponentParameter(186, "Level", 3);
        builder.AddComponentParameter(187, "Hint", "from " + Label + " unless you change it");
        builder.CloseComponent();
        Space(builder, 188);
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "cst-form");
        builder.OpenElement(191, "label");
        builder.AddAttribute(192, "class", "cst-field");
        builder.AddMarkupContent(193, "<span>Name</span> ");
        builder.OpenElement(194, "input");
        builder.AddAttribute(195, "class", "cst-in");
        // The 100 character limit matches the length Duplicate cuts a "(copy)" name to.
        builder.AddAttribute(196, "maxlength", "100");
        builder.AddAttribute(197, "value", draft.Name);
        // A null value is stored as an empty name; SaveAsync later names a blank costing
        // "Costing".
        builder.AddAttribute(198, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Change(x => x.Name = (string?)e.Value ?? string.Empty)));
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 199);
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "cst-field");
        builder.AddMarkupContent(202, "<span id=\"cst-mode\">Costing for</span> ");
        builder.OpenComponent<DsSegment>(203);
        builder.AddComponentParameter(204, "Options", ModeOptions);
        builder.AddComponentParameter(205, "Value", draft.Mode.ToString());
        builder.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<string>(this, ModePicked));
        builder.AddComponentParameter(207, "LabelledBy", "cst-mode");
        builder.CloseComponent();
        Space(builder, 208);
        builder.OpenElement(209, "small");
        builder.AddContent(210, SpanWords(draft, span));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // For a set date, the From field is bounded by the authorisation's start and end, and it
        // shows the worked span's start rather than the stored SetFrom. Weeks run from 1 to 104,
        // the same range SetWeeksChanged clamps to.
        if (draft.Mode == CostingMode.SetWeeks)
        {
            builder.OpenElement(211, "div");
            builder.AddAttribute(212, "class", "cst-form");
            builder.OpenElement(213, "label");
            builder.AddAttribute(214, "class", "cst-field");
            builder.AddMarkupContent(215, "<span>From</span> ");
            builder.OpenComponent<DsDateField<string>>(216);
            builder.AddComponentParameter(217, "Class", "cst-in");
            builder.AddComponentParameter(218, "Min", claims.StartDate.ToString("yyyy-MM-dd"));
            builder.AddComponentParameter(219, "Max", claims.EndDate.ToString("yyyy-MM-dd"));
            builder.AddComponentParameter(220, "Value", span.From.ToString("yyyy-MM-dd"));
            builder.AddComponentParameter(221, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetFromChanged));
            builder.CloseComponent();
            builder.CloseElement();
            Space(builder, 222);
            builder.OpenElement(223, "label");
            builder.AddAttribute(224, "class", "cst-field");
            builder.AddMarkupContent(225, "<span>Weeks to check</span> ");
            builder.OpenElement(226, "input");
            builder.AddAttribute(227, "class", "cst-in cst-num");
            builder.AddAttribute(228, "type", "number");
            builder.AddAttribute(229, "min", "1");
            builder.AddAttribute(230, "max", 104);
            builder.AddAttribute(231, "step", "1");
            builder.AddAttribute(232, "value", draft.SetWeeks);
            builder.AddAttribute(233, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetWeeksChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(234, "div");
        builder.AddAttribute(235, "class", "cst-form");
        // In the modes costed from what is left, support left already counts every claim made,
        // pending and future, and administration is not asked for. Only the whole year lets the
        // package and administration be changed.
        if (fromLeft)
        {
            builder.OpenElement(236, "div");
            builder.AddAttribute(237, "class", "cst-field");
            builder.AddMarkupContent(238, "<span>Left on this service authorisation</span>");
            builder.OpenElement(239, "b");
            builder.AddAttribute(240, "class", "cst-num");
            builder.AddContent(241, FundingText.Cents(claims.Pots.SupportLeft));
            builder.CloseElement();
            builder.AddMarkupContent(242, "<small>after every claim made, pending and future</small>");
            builder.CloseElement();
            Space(builder, 243);
            builder.AddMarkupContent(244, "<div class=\"cst-field\"><span>Administration</span><b>Set aside at the start of the period</b></div>");
        }
        else
        {
            builder.OpenElement(245, "label");
            builder.AddAttribute(246, "class", "cst-field");
            builder.AddMarkupContent(247, "<span>Annual package</span> ");
            builder.OpenElement(248, "input");
            builder.AddAttribute(249, "class", "cst-in cst-num");
            builder.AddAttribute(250, "type", "number");
            builder.AddAttribute(251, "min", "0");
            builder.AddAttribute(252, "step", "0.01");
            builder.AddAttribute(253, "value", draft.AnnualAllocation);
            builder.AddAttribute(254, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Change(x => x.AnnualAllocation = Dec(e.Value))));
            builder.CloseElement();
            Space(builder, 255);
            builder.OpenElement(256, "small");
            // Compares the draft's package with the authorised allocation. Any difference, even a
            // cent, shows the authorised figure it was changed from.
            builder.AddContent(257, draft.AnnualAllocation != claims.Pots.AnnualAllocation
                ? "Changed from " + FundingText.Cents(claims.Pots.AnnualAllocation)
                : "The authorised allocation");
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 258);
            builder.OpenElement(259, "label");
            builder.AddAttribute(260, "class", "cst-field");
            builder.AddMarkupContent(261, "<span>Administration</span> ");
            builder.OpenElement(262, "select");
            builder.AddAttribute(263, "class", "cst-in");
            builder.AddAttribute(264, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Change(x => x.AdminPercentage = Dec(e.Value))));
            // AdminChoices always includes the line's own percentage and the draft's, so the
            // select can show the current value even when it is not a standard choice.
            foreach (decimal pct in AdminChoices(draft))
            {
                builder.OpenElement(265, "option");
                builder.AddAttribute(266, "value", pct);
                builder.AddAttribute(267, "selected", pct == draft.AdminPercentage);
                builder.AddContent(268, $"{pct:0.##}%");
                // Marks the option equal to the line's current administration percentage.
                builder.AddContent(269, pct == claims.Pots.AdminPercentage ? " (this line now)" : "");
                builder.CloseElement();
            }
            builder.CloseElement();
            Space(builder, 270);
            builder.OpenElement(271, "small");
            builder.AddContent(272, FundingText.Cents(result.Administration));
            builder.AddContent(273, " a year");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(274, "label");
        builder.AddAttribute(275, "class", "cst-field");
        builder.AddMarkupContent(276, "<span>Buffer for the unexpected</span> ");
        builder.OpenElement(277, "select");
        builder.AddAttribute(278, "class", "cst-in");
        builder.AddAttribute(279, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Change(x => x.BufferPercentage = Dec(e.Value))));
        // The buffer options come from CostingRules.Buffers, and zero reads as "None". The figure
        // below is the amount the worked result keeps back.
        foreach (decimal buffer in CostingRules.Buffers)
        {
            builder.OpenElement(280, "option");
            builder.AddAttribute(281, "value", buffer);
            builder.AddAttribute(282, "selected", buffer == draft.BufferPercentage);
            builder.AddContent(283, buffer == 0 ? "None" : $"{buffer:0}% of what is left for support");
            builder.CloseElement();
        }
        builder.CloseElement();
        Space(builder, 284);
        builder.OpenElement(285, "small");
        builder.AddContent(286, FundingText.Cents(result.Buffer));
        builder.AddContent(287, " kept back");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Expense rows keep their index in the full line list. That way edits and removals reach the
    /// right line even though support lines sit in the same list.
    /// </summary>
    private void RenderExpenses(RenderTreeBuilder builder, CostingDraft draft, CostingResult result, string period)
    {
        builder.OpenElement(289, "div");
        builder.AddAttribute(290, "class", "cst-sec");
        builder.OpenComponent<DsCardHead>(291);
        builder.AddComponentParameter(292, "Title", "Expenses");
        builder.AddComponentParameter(293, "Size", "body");
        builder.AddComponentParameter(294, "Level", 3);
        builder.AddComponentParameter(295, "Hint", "everything that is not support hours");
        builder.CloseComponent();
        Space(builder, 296);
        builder.OpenElement(297, "div");
        builder.AddAttribute(298, "class", "cst-scroll");
        builder.OpenElement(299, "table");
        builder.AddAttribute(300, "class", "cst-tbl");
        builder.OpenElement(301, "thead");
        builder.OpenElement(302, "tr");
        builder.AddMarkupContent(303, "<th scope=\"col\">Item</th>");
        builder.AddMarkupContent(304, "<th scope=\"col\">Category</th>");
        builder.AddMarkupContent(305, "<th scope=\"col\" class=\"r\">Amount</th>");
        builder.AddMarkupContent(306, "<th scope=\"col\">How often</th>");
        builder.AddMarkupContent(307, "<th scope=\"col\" class=\"r\">Weekly</th>");
        builder.OpenElement(308, "th");
        builder.AddAttribute(309, "scope", "col");
        builder.AddAttribute(310, "class", "r");
        builder.AddContent(311, period);
        builder.CloseElement();
        builder.AddMarkupContent(312, "<th scope=\"col\"><span class=\"cst-sr\">Remove</span></th>");
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 313);
        builder.OpenElement(314, "tbody");
        // Indexed gives the index in draft.Lines, not the row number in this table. SetKey uses
        // that same index, so Blazor matches rows by their place in the draft.
        foreach (var (line, i) in Indexed(CostingLineKind.Expense))
        {
            decimal weekly = CostingRules.Weekly(ToLine(line));
            // A one-off is counted once, at its full amount, rather than per week. For example, a
            // 400 one-off shows "Once" and 400, while a 20 weekly item over 52 weeks shows 20 and
            // 1,040.
            bool once = line.Frequency == PurchaseFrequency.OneOff;
            builder.OpenElement(315, "tr");
            // A null value leaves the attribute out, so only rows still as read from the planned
            // purchases carry data-plan. Any edit through Row clears FromPlan.
            builder.AddAttribute(316, "data-plan", line.FromPlan ? "1" : null);
            builder.SetKey(i);
            builder.OpenElement(317, "td");
            builder.OpenElement(318, "input");
            builder.AddAttribute(319, "class", "cst-in");
            builder.AddAttribute(320, "aria-label", line.FromPlan ? "Item, from the planned purchases" : "Item");
            builder.AddAttribute(321, "maxlength", "150");
            builder.AddAttribute(322, "value", line.Name);
            builder.AddAttribute(323, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Name = (string?)e.Value ?? string.Empty)));
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 324);
            builder.OpenElement(325, "td");
            builder.OpenElement(326, "select");
            builder.AddAttribute(327, "class", "cst-in");
            builder.AddAttribute(328, "aria-label", "Category");
            // The option value is the enum value rendered as its name, so Enum.Parse on that
            // string returns the chosen category.
            builder.AddAttribute(329, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Category = Enum.Parse<PurchaseCategory>((string)e.Value!))));
            foreach (PurchaseCategory category in Categories)
            {
                builder.OpenElement(330, "option");
                builder.AddAttribute(331, "value", category);
                builder.AddAttribute(332, "selected", category == line.Category);
                builder.AddContent(333, PurchaseText.Category(category));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 334);
            builder.OpenElement(335, "td");
            builder.AddAttribute(336, "class", "r");
            builder.OpenElement(337, "input");
            builder.AddAttribute(338, "class", "cst-in cst-num cst-w-amt");
            builder.AddAttribute(339, "type", "number");
            builder.AddAttribute(340, "min", "0");
            builder.AddAttribute(341, "step", "0.01");
            builder.AddAttribute(342, "aria-label", "Amount");
            builder.AddAttribute(343, "value", line.Amount);
            builder.AddAttribute(344, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Amount = Dec(e.Value))));
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 345);
            builder.OpenElement(346, "td");
            builder.OpenElement(347, "select");
            builder.AddAttribute(348, "class", "cst-in");
            builder.AddAttribute(349, "aria-label", "How often");
            builder.AddAttribute(350, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Frequency = Enum.Parse<PurchaseFrequency>((string)e.Value!))));
            foreach (PurchaseFrequency frequency in Enum.GetValues<PurchaseFrequency>())
            {
                builder.OpenElement(351, "option");
                builder.AddAttribute(352, "value", frequency);
                builder.AddAttribute(353, "selected", frequency == line.Frequency);
                builder.AddContent(354, PurchaseText.Frequency(frequency));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 355);
            builder.OpenElement(356, "td");
            builder.AddAttribute(357, "class", "r");
            builder.AddContent(358, once ? "Once" : FundingText.Cents(weekly));
            builder.CloseElement();
            Space(builder, 359);
            builder.OpenElement(360, "td");
            builder.AddAttribute(361, "class", "r");
            builder.AddContent(362, FundingText.Cents(once ? line.Amount : weekly * result.Weeks));
            builder.CloseElement();
            Space(builder, 363);
            builder.OpenElement(364, "td");
            builder.OpenElement(365, "button");
            builder.AddAttribute(366, "class", "cst-x");
            builder.AddAttribute(367, "type", "button");
            builder.AddAttribute(368, "title", "Remove " + line.Name);
            builder.AddAttribute(369, "aria-label", "Remove " + line.Name);
            builder.AddAttribute(370, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Remove(i); }));
            builder.AddMarkupContent(371, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        Space(builder, 372);
        builder.OpenElement(373, "tfoot");
        builder.OpenElement(374, "tr");
        // Footer totals come from the worked result, not from adding up the rows shown.
        builder.AddMarkupContent(375, "<td colspan=\"4\">Expenses</td>");
        builder.OpenElement(376, "td");
        builder.AddAttribute(377, "class", "r");
        builder.AddContent(378, FundingText.Cents(result.ExpensesWeekly));
        builder.CloseElement();
        builder.OpenElement(379, "td");
        builder.AddAttribute(380, "class", "r");
        builder.AddContent(381, FundingText.Cents(result.Expenses));
        builder.CloseElement();
        builder.AddMarkupContent(382, "<td></td>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 383);
        builder.OpenElement(384, "div");
        builder.AddAttribute(385, "class", "cst-under");
        builder.OpenElement(386, "button");
        builder.AddAttribute(387, "class", "cst-add");
        builder.AddAttribute(388, "type", "button");
        builder.AddAttribute(389, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddExpense));
        builder.AddContent(390, "+ Add an expense");
        builder.CloseElement();
        // The legend appears only while at least one expense is still as read from the planned
        // purchases.
        if (draft.Expenses.Any(l => l.FromPlan))
        {
            builder.AddMarkupContent(391, "<span class=\"cst-key\"><i aria-hidden=\"true\"></i>Read from the planned purchases</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Every line that is not an expense appears here, whether ours, a contractor's or a sleepover,
    /// in draft order.
    /// </summary>
    private void RenderSupport(RenderTreeBuilder builder, CostingDraft draft, CostingResult result, string period)
    {
        builder.OpenElement(393, "div");
        builder.AddAttribute(394, "class", "cst-sec");
        builder.OpenComponent<DsCardHead>(395);
        builder.AddComponentParameter(396, "Title", "Support");
        builder.AddComponentParameter(397, "Size", "body");
        builder.AddComponentParameter(398, "Level", 3);
        builder.AddComponentParameter(399, "Hint", RateCardWords());
        builder.CloseComponent();
        Space(builder, 400);
        builder.OpenElement(401, "div");
        builder.AddAttribute(402, "class", "cst-scroll");
        builder.OpenElement(403, "table");
        builder.AddAttribute(404, "class", "cst-tbl");
        builder.OpenElement(405, "thead");
        builder.OpenElement(406, "tr");
        builder.AddMarkupContent(407, "<th scope=\"col\">Who</th>");
        builder.AddMarkupContent(408, "<th scope=\"col\">Kind</th>");
        builder.AddMarkupContent(409, "<th scope=\"col\" class=\"r\">A week</th>");
        builder.AddMarkupContent(410, "<th scope=\"col\" class=\"r\">Rate</th>");
        builder.AddMarkupContent(411, "<th scope=\"col\" class=\"r\">Weekly</th>");
        builder.OpenElement(412, "th");
        builder.AddAttribute(413, "scope", "col");
        builder.AddAttribute(414, "class", "r");
        builder.AddContent(415, period);
        builder.CloseElement();
        builder.AddMarkupContent(416, "<th scope=\"col\"><span class=\"cst-sr\">Remove</span></th>");
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 417);
        builder.OpenElement(418, "tbody");
        foreach (var (line, i) in Indexed(null))
        {
            // Weekly cost is hours, or nights for sleepovers, times the rate. For example, 10
            // hours at 65 is 650 a week, and over 26 weeks the period column shows 16,900.
            decimal weekly = line.Hours * line.Rate;
            bool sleepover = CostingRules.IsSleepover(line.Kind);
            builder.OpenElement(419, "tr");
            builder.AddAttribute(420, "data-plan", line.FromPlan ? "1" : null);
            builder.SetKey(i);
            builder.OpenElement(421, "td");
            builder.OpenElement(422, "input");
            builder.AddAttribute(423, "class", "cst-in");
            builder.AddAttribute(424, "aria-label", line.FromPlan ? "Who, from the planned purchases" : "Who");
            builder.AddAttribute(425, "maxlength", "150");
            builder.AddAttribute(426, "value", line.Name);
            builder.AddAttribute(427, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Name = (string?)e.Value ?? string.Empty)));
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 428);
            builder.OpenElement(429, "td");
            builder.OpenElement(430, "select");
            builder.AddAttribute(431, "class", "cst-in");
            builder.AddAttribute(432, "aria-label", "Kind");
            builder.AddAttribute(433, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => SetKind(l, Enum.Parse<CostingLineKind>((string)e.Value!)))));
            foreach (var (kind, label) in SupportKinds)
            {
                builder.OpenElement(434, "option");
                builder.AddAttribute(435, "value", kind);
                builder.AddAttribute(436, "selected", line.Kind == kind);
                builder.AddContent(437, label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 438);
            builder.OpenElement(439, "td");
            builder.AddAttribute(440, "class", "r");
            builder.OpenElement(441, "span");
            builder.AddAttribute(442, "class", "cst-cell");
            builder.OpenElement(443, "input");
            builder.AddAttribute(444, "class", "cst-in cst-num cst-w-hrs");
            builder.AddAttribute(445, "type", "number");
            builder.AddAttribute(446, "min", "0");
            // Sleepover rows count whole nights, at most 7 a week. Other rows count hours, up to
            // 168 in quarter hours. These limits are browser hints only; SetKind also caps nights
            // at 7 when a row turns into a sleepover.
            builder.AddAttribute(447, "max", sleepover ? 7 : 168);
            builder.AddAttribute(448, "step", sleepover ? "1" : "0.25");
            builder.AddAttribute(449, "aria-label", sleepover ? "Nights a week" : "Hours a week");
            builder.AddAttribute(450, "value", line.Hours);
            builder.AddAttribute(451, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Hours = Dec(e.Value))));
            builder.CloseElement();
            Space(builder, 452);
            builder.OpenElement(453, "span");
            builder.AddAttribute(454, "class", "cst-unit");
            builder.AddAttribute(455, "aria-hidden", "true");
            builder.AddContent(456, sleepover ? "nights" : "hours");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 457);
            builder.OpenElement(458, "td");
            builder.AddAttribute(459, "class", "r");
            builder.OpenElement(460, "span");
            builder.AddAttribute(461, "class", "cst-cell");
            builder.OpenElement(462, "input");
            builder.AddAttribute(463, "class", "cst-in cst-num cst-w-rate");
            builder.AddAttribute(464, "type", "number");
            builder.AddAttribute(465, "min", "0");
            builder.AddAttribute(466, "step", "0.01");
            builder.AddAttribute(467, "aria-label", sleepover ? "Rate a night" : "Rate an hour");
            builder.AddAttribute(468, "value", line.Rate);
            builder.AddAttribute(469, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Row(i, l => l.Rate = Dec(e.Value))));
            builder.CloseElement();
            // The reset button shows only when this kind has a rate card rate and the row's rate
            // differs from it. Otherwise an empty spacer keeps the rate column aligned.
            decimal card = CardRate(line.Kind);
            if (card > 0 && line.Rate != card)
            {
                string back = "Back to the client's rate, " + FundingText.Cents(card);
                builder.OpenElement(470, "button");
                builder.AddAttribute(471, "class", "cst-x");
                builder.AddAttribute(472, "type", "button");
                builder.AddAttribute(473, "title", back);
                builder.AddAttribute(474, "aria-label", back);
                builder.AddAttribute(475, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => { Row(i, l => l.Rate = card); }));
                builder.AddMarkupContent(476, "↺");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(477, "<span class=\"cst-x-space\" aria-hidden=\"true\"></span>");
            }
            builder.CloseElement();
            builder.CloseElement();
            Space(builder, 478);
            builder.OpenElement(479, "td");
            builder.AddAttribute(480, "class", "r");
            builder.AddContent(481, FundingText.Cents(weekly));
            builder.CloseElement();
            Space(builder, 482);
            builder.OpenElement(483, "td");
            builder.AddAttribute(484, "class", "r");
            builder.AddContent(485, FundingText.Cents(weekly * result.Weeks));
            builder.CloseElement();
            Space(builder, 486);
            builder.OpenElement(487, "td");
            builder.OpenElement(488, "button");
            builder.AddAttribute(489, "class", "cst-x");
            builder.AddAttribute(490, "type", "button");
            builder.AddAttribute(491, "title", "Remove " + line.Name);
            builder.AddAttribute(492, "aria-label", "Remove " + line.Name);
            builder.AddAttribute(493, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Remove(i); }));
            builder.AddMarkupContent(494, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        Space(builder, 495);
        builder.OpenElement(496, "tfoot");
        builder.OpenElement(497, "tr");
        builder.AddMarkupContent(498, "<td colspan=\"2\">Support</td>");
        builder.OpenElement(499, "td");
        builder.AddAttribute(500, "class", "r");
        // The footer reads hours and nights from the worked result, not from the rows above.
        builder.AddContent(501, SupportWords(result));
        builder.CloseElement();
        builder.AddMarkupContent(502, "<td></td>");
        builder.OpenElement(503, "td");
        builder.AddAttribute(504, "class", "r");
        builder.AddContent(505, FundingText.Cents(result.SupportWeekly));
        builder.CloseElement();
        builder.OpenElement(506, "td");
        builder.AddAttribute(507, "class", "r");
        builder.AddContent(508, FundingText.Cents(result.Support));
        builder.CloseElement();
        builder.AddMarkupContent(509, "<td></td>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 510);
        builder.OpenElement(511, "div");
        builder.AddAttribute(512, "class", "cst-under");
        builder.OpenElement(513, "button");
        builder.AddAttribute(514, "class", "cst-add");
        builder.AddAttribute(515, "type", "button");
        builder.AddAttribute(516, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSupport));
        builder.AddContent(517, "+ Add support");
        builder.CloseElement();
        Space(builder, 518);
        builder.OpenElement(519, "button");
        builder.AddAttribute(520, "class", "cst-add");
        builder.AddAttribute(521, "type", "button");
        builder.AddAttribute(522, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSleepovers));
        builder.AddContent(523, "+ Add sleepovers");
        builder.CloseElement();
        if (draft.Support.Any(l => l.FromPlan))
        {
            builder.AddMarkupContent(524, "<span class=\"cst-key\"><i aria-hidden=\"true\"></i>Read from the planned purchases</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The grammar check is shown only while the costing can be edited.
    /// </summary>
    private void RenderNote(RenderTreeBuilder builder, CostingDraft draft)
    {
        builder.OpenElement(526, "div");
        builder.AddAttribute(527, "class", "cst-sec");
        builder.OpenComponent<DsCardHead>(528);
        builder.AddComponentParameter(529, "Title", "Note");
        builder.AddComponentParameter(530, "Size", "body");
        builder.AddComponentParameter(531, "Level", 3);
        builder.CloseComponent();
        Space(builder, 532);
        builder.OpenElement(533, "textarea");
        builder.AddAttribute(534, "class", "cst-in cst-note");
        builder.AddAttribute(535, "rows", "2");
        builder.AddAttribute(536, "aria-label", "Note");
        builder.AddAttribute(537, "placeholder", "What changed and why, and who it was talked through with");
        builder.AddAttribute(538, "value", draft.Note);
        builder.AddAttribute(539, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Change(x => x.Note = (string?)e.Value)));
        builder.CloseElement();
        if (!Locked)
        {
            builder.OpenComponent<DsGrammar>(540);
            builder.AddComponentParameter(541, "Value", draft.Note);
            builder.AddComponentParameter(542, "Label", "Costing note");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the headline and explanation from the verdict, a bar of shares, the weekly and period
    /// summary, and the notes. The action buttons below show or hide depending on whether the draft
    /// is saved, dirty and owned.
    /// </summary>
    private void RenderResult(RenderTreeBuilder builder, CostingDraft draft, CostingResult result, CostingSpan span, bool fromLeft, string period)
    {
        builder.OpenElement(544, "aside");
        builder.AddAttribute(545, "class", "cst-res");
        builder.OpenElement(546, "section");
        builder.AddAttribute(547, "class", "pcard cst-res-card");
        builder.OpenComponent<DsCardHead>(548);
        builder.AddComponentParameter(549, "Title", "Result");
        builder.AddComponentParameter(550, "Hint", fromLeft ? "to " + FundingText.Day(span.To) : "over a year");
        builder.AddComponentParameter(551, "Class", "cst-head-tight");
        builder.CloseComponent();
        Space(builder, 552);
        builder.OpenElement(553, "div");
        builder.AddAttribute(554, "class", "cst-verdict");
        builder.AddAttribute(555, "data-s", Tone(result.Verdict));
        builder.AddAttribute(556, "role", "status");
        builder.OpenElement(557, "b");
        builder.AddContent(558, Headline(result, draft));
        builder.CloseElement();
        Space(builder, 559);
        builder.OpenElement(560, "span");
        builder.AddContent(561, Explain(result, draft));
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 562);
        builder.OpenElement(563, "div");
        builder.AddAttribute(564, "class", "cst-bar");
        builder.AddAttribute(565, "aria-hidden", "true");
        builder.OpenElement(566, "i");
        builder.AddAttribute(567, "data-k", "support");
        // Each width is the part's share of what is available, clamped between 0 and 100 percent
        // by Share.
        builder.AddAttribute(568, "style", "width:" + Share(result.Support, result) + "%");
        builder.CloseElement();
        Space(builder, 569);
        builder.OpenElement(570, "i");
        builder.AddAttribute(571, "data-k", "expenses");
        builder.AddAttribute(572, "style", "width:" + Share(result.Expenses, result) + "%");
        builder.CloseElement();
        Space(builder, 573);
        builder.OpenElement(574, "i");
        builder.AddAttribute(575, "data-k", "buffer");
        builder.AddAttribute(576, "style", "width:" + Share(result.Buffer, result) + "%");
        builder.CloseElement();
        builder.CloseElement();
        Space(builder, 577);
        builder.AddMarkupContent(578, "<div class=\"cst-lgd\" aria-hidden=\"true\"><span><i data-k=\"support\"></i>Support</span><span><i data-k=\"expenses\"></i>Expenses</span><span><i data-k=\"buffer\"></i>Buffer</span><span><i data-k=\"spare\"></i>To spare</span></div> ");
        builder.OpenElement(579, "div");
        builder.AddAttribute(580, "class", "cst-sum");
        builder.AddMarkupContent(581, "<span></span>");
        builder.AddMarkupContent(582, "<span class=\"h\">Weekly</span>");
        builder.OpenElement(583, "span");
        builder.AddAttribute(584, "class", "h");
        builder.AddContent(585, period);
        builder.CloseElement();
        // For the modes costed from what is left, the summary starts from what is available. For a
        // whole year it starts from the package, takes administration off and shows what remains
        // for expenses and support.
        if (fromLeft)
        {
            builder.AddMarkupContent(586, "<span class=\"l\">Left on the service authorisation</span>");
            SumCell(builder, 587, "v", false, PerWeek(result.Available, result));
            SumCell(builder, 590, "v", false, FundingText.Cents(result.Available));
        }
        else
        {
            builder.AddMarkupContent(593, "<span class=\"l\">Annual package</span>");
            // PerWeek divides by the worked weeks, so a 52,000 package over 52 weeks shows 1,000 a
            // week. With no weeks, the weekly cell is blank.
            SumCell(builder, 594, "v", false, PerWeek(draft.AnnualAllocation, result));
            SumCell(builder, 597, "v", false, FundingText.Cents(draft.AnnualAllocation));
            Space(builder, 600);
            builder.OpenElement(601, "span");
            builder.AddAttribute(602, "class", "l");
            builder.AddContent(603, "Administration ");
            builder.AddContent(604, $"{draft.AdminPercentage:0.##}%");
            builder.CloseElement();
            SumCell(builder, 605, "v", true, PerWeek(result.Administration, result));
            SumCell(builder, 609, "v", true, FundingText.Cents(result.Administration));
            Space(builder, 613);
            builder.AddMarkupContent(614, "<span class=\"l t\">For expenses and support</span>");
            SumCell(builder, 615, "v t", false, PerWeek(result.Available, result));
            SumCell(builder, 618, "v t", false, FundingText.Cents(result.Available));
        }
        builder.AddMarkupContent(621, "<span class=\"l\">Expenses</span>");
        SumCell(builder, 622, "v", true, PerWeek(result.Expenses, result));
        SumCell(builder, 626, "v", true, FundingText.Cents(result.Expenses));
        Space(builder, 630);
        builder.OpenElement(631, "span");
        builder.AddAttribute(632, "class", "l");
        builder.AddContent(633, "Support, ");
        builder.AddContent(634, SupportWords(result));
        builder.CloseElement();
        // Support's weekly figure comes straight from the result rather than through PerWeek, so
        // it shows even when there are no weeks.
        SumCell(builder, 635, "v", true, FundingText.Cents(result.SupportWeekly));
        SumCell(builder, 639, "v", true, FundingText.Cents(result.Support));
        Space(builder, 643);
        builder.AddMarkupContent(644, "<span class=\"l\">Buffer</span>");
        SumCell(builder, 645, "v", true, PerWeek(result.Buffer, result));
        SumCell(builder, 649, "v", true, FundingText.Cents(result.Buffer));
        Space(builder, 653);
        builder.AddMarkupContent(654, "<span class=\"l t\">To spare</span>");
        SumCell(builder, 655, "v t", false, PerWeek(result.Spare, result));
        SumCell(builder, 658, "v t", false, FundingText.Cents(result.Spare));
        builder.CloseElement();

        // The notes come from the same worked result, so they change with every edit.
        foreach (string note in Notes(result))
        {
            builder.OpenElement(661, "p");
            builder.AddAttribute(662, "class", "cst-note-box");
            builder.AddContent(663, note);
            builder.CloseElement();
        }

        if (_saveFailure is { } saveFailure)
        {
            builder.OpenComponent<DsStateInlineError>(664);
            builder.AddComponentParameter(665, "Title", "Not saved");
            builder.AddComponentParameter(666, "Message", saveFailure);
            builder.CloseComponent();
        }

        builder.OpenElement(667, "div");
        builder.AddAttribute(668, "class", "cst-acts");
        // Save shows for a draft never saved, labelled as a new costing, or for a saved one with
        // unsaved changes.
        if (draft.Id is null || _dirty)
        {
            builder.OpenElement(669, "button");
            builder.AddAttribute(670, "class", "ds-btn-primary");
            builder.AddAttribute(671, "type", "button");
            builder.AddAttribute(672, "disabled", _busy);
            builder.AddAttribute(673, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(674, draft.Id is null ? "Save as a new costing" : "Save");
            builder.CloseElement();
        }
        // Undo applies only to a saved costing, since Discard restores from the saved list.
        if (_dirty && draft.Id is not null)
        {
            builder.OpenElement(675, "button");
            builder.AddAttribute(676, "class", "pctl");
            builder.AddAttribute(677, "type", "button");
            builder.AddAttribute(678, "disabled", _busy);
            builder.AddAttribute(679, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
            builder.AddContent(680, "Undo changes");
            builder.CloseElement();
        }
        // Copy is offered only for a saved costing with no unsaved changes. CopyAsync asks the
        // server to copy by Id, which copies the costing as it is saved.
        if (CanCopy && draft.Id is not null && !_dirty)
        {
            builder.OpenElement(681, "button");
            builder.AddAttribute(682, "class", "pctl");
            builder.AddAttribute(683, "type", "button");
            builder.AddAttribute(684, "disabled", _busy);
            builder.AddAttribute(685, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AskCopy));
            builder.AddContent(686, "Copy to planned purchases");
            builder.CloseElement();
        }
        // Save as PDF is disabled during any save, delete or copy, and while a PDF is being made.
        if (Export.CanSavePdf)
        {
            builder.OpenElement(687, "button");
            builder.AddAttribute(688, "class", "pctl");
            builder.AddAttribute(689, "type", "button");
            builder.AddAttribute(690, "disabled", _busy || _pdfWorking);
            builder.AddAttribute(691, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePdfAsync));
            builder.AddContent(692, _pdfWorking ? "Making the PDF…" : "Save as PDF");
            builder.CloseElement();
        }
        builder.OpenElement(693, "button");
        builder.AddAttribute(694, "class", "pctl");
        builder.AddAttribute(695, "type", "button");
        // Print is disabled only while the sheet is being turned into a PDF.
        builder.AddAttribute(696, "disabled", _pdfWorking);
        builder.AddAttribute(697, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddContent(698, "Print");
        builder.CloseElement();
        // Delete is offered only on the user's own saved costing.
        if (SavedOf(draft) is { IsMine: true })
        {
            builder.OpenElement(699, "button");
            builder.AddAttribute(700, "class", "pctl pctl-danger");
            builder.AddAttribute(701, "type", "button");
            builder.AddAttribute(702, "disabled", _busy);
            builder.AddAttribute(703, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _askDelete = true; }));
            builder.AddContent(704, "Delete");
            builder.CloseElement();
        }
        builder.CloseElement();

        // A saved PDF is shown ahead of a failure. SavePdfAsync clears both before each run, so
        // only the latest run's outcome appears.
        if (_pdfSaved is { } pdf)
        {
            builder.OpenElement(705, "span");
            builder.AddAttribute(706, "class", "cst-who");
            builder.AddAttribute(707, "role", "status");
            builder.AddContent(708, "Saved to Downloads as ");
            // Only the file name is shown. Open it passes the full path back to the document
            // export.
            builder.AddContent(709, Path.GetFileName(pdf));
            builder.AddContent(710, " ");
            builder.OpenElement(711, "button");
            builder.AddAttribute(712, "class", "cst-add");
            builder.AddAttribute(713, "type", "button");
            builder.AddAttribute(714, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Export.Open(pdf); }));
            builder.AddContent(715, "Open it");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_pdfFailure is { } pdfFailure)
        {
            builder.OpenElement(716, "span");
            builder.AddAttribute(717, "class", "cst-who");
            builder.AddAttribute(718, "role", "alert");
            builder.AddContent(719, "The PDF could not be made: ");
            builder.AddContent(720, pdfFailure);
            builder.CloseElement();
        }

        builder.OpenElement(721, "span");
        builder.AddAttribute(722, "class", "cst-who");
        builder.AddContent(723, ActionsNote(draft));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // A figure of the result summary; a spent figure reads as taken off.
    private static void SumCell(RenderTreeBuilder builder, int sequence, string css, bool spent, string text)
    {
        // Offsets 1 to 3 from the base are for the class, the minus sign and the text.
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", css);
        if (spent) { builder.AddMarkupContent(sequence + 2, "−"); }
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Both dialog titles use the open draft's name. Confirm runs CopyAsync or DeleteAsync, and
    /// cancel only clears the field that opened the dialog.
    /// </summary>
    private void RenderDialogs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsConfirm>(743);
        builder.AddComponentParameter(744, "Open", _copySteps is not null);
        builder.AddComponentParameter(745, "Title", "Copy “" + _draft?.Name + "” to planned purchases");
        builder.AddComponentParameter(746, "Body", CopyBody());
        builder.AddComponentParameter(747, "ConfirmLabel", "Copy to planned purchases");
        builder.AddComponentParameter(748, "OnConfirm", EventCallback.Factory.Create(this, CopyAsync));
        builder.AddComponentParameter(749, "OnCancel", EventCallback.Factory.Create(this, () => { _copySteps = null; }));
        builder.AddAttribute(750, "ChildContent", (RenderFragment)(b =>
        {
            // The fragment renders nothing while the copy dialog is closed.
            if (_copySteps is not { } steps) { return; }
            b.OpenElement(751, "ul");
            b.AddAttribute(752, "class", "cst-steps");
            foreach (PlanCopyStep step in steps)
            {
                b.OpenElement(753, "li");
                b.OpenElement(754, "span");
                b.AddAttribute(755, "class", "cst-step");
                b.AddAttribute(756, "data-k", step.Kind.ToString().ToLowerInvariant());
                b.AddContent(757, StepWord(step.Kind));
                b.CloseElement();
                Space(b, 758);
                b.OpenElement(759, "span");
                b.AddAttribute(760, "class", "cst-step-d");
                b.AddContent(761, step.Wanted.Name);
                b.OpenElement(762, "small");
                b.AddContent(763, PurchaseText.Category(step.Wanted.Category));
                b.AddMarkupContent(764, " · ");
                b.AddContent(765, PurchaseText.Frequency(step.Wanted.Frequency));
                // For a change step, the old name is added when the step renames an existing
                // purchase.
                b.AddContent(766, step.Existing is { } was && was.Name != step.Wanted.Name && step.Kind == PlanCopyKind.Change
                    ? " · was " + was.Name
                    : "");
                b.CloseElement();
                b.CloseElement();
                Space(b, 767);
                b.OpenElement(768, "span");
                b.AddAttribute(769, "class", "cst-step-a");
                // A changed amount shows the old amount struck through before the new one.
                if (step.Kind == PlanCopyKind.Change && step.Existing is { } old && old.Amount != step.Wanted.Amount)
                {
                    b.OpenElement(770, "s");
                    b.AddContent(771, FundingText.Cents(old.Amount));
                    b.CloseElement();
                }
                b.AddContent(772, FundingText.Cents(step.Wanted.Amount));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            Space(b, 773);
            b.AddMarkupContent(774, "<p class=\"cst-who\">A planned purchase is an intention, not a commitment: nothing here comes off what is left to spend until a claim is made.</p>");
        }));
        builder.CloseComponent();
        Space(builder, 775);
        builder.OpenComponent<DsConfirm>(776);
        builder.AddComponentParameter(777, "Open", _askDelete);
        builder.AddComponentParameter(778, "Title", "Delete “" + _draft?.Name + "”?");
        builder.AddComponentParameter(779, "Body", "Planned purchases already copied from it stay as they are.");
        builder.AddComponentParameter(780, "ConfirmLabel", "Delete");
        builder.AddComponentParameter(781, "Danger", true);
        builder.AddComponentParameter(782, "CancelLabel", "Keep it");
        builder.AddComponentParameter(783, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        builder.AddComponentParameter(784, "OnCancel", EventCallback.Factory.Create(this, () => { _askDelete = false; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Picking a set date goes through UseSetWeeks so a From date and a number of weeks are filled
    /// in. Any other mode just sets Mode, through Change, so "Now" becomes a new costing and a read
    /// only costing is left as it is.
    /// </summary>
    private void ModePicked(string key)
    {
        if (key == nameof(CostingMode.SetWeeks))
        {
            UseSetWeeks();
            return;
        }
        Change(x => x.Mode = Enum.Parse<CostingMode>(key));
    }

    /// <summary>
    /// Read on every use, so spans follow the current date while the pane stays open.
    /// </summary>
    private static DateTime Today => DateTime.Today;

    private decimal OurRate => RateCard(ServiceLimitType.HourlyRate);

    private decimal OurSleepoverRate => RateCard(ServiceLimitType.SleepoverRate);

    /// <summary>
    /// Takes the first rate of the given type with a positive value. With no funding or no such
    /// rate it gives 0, which every caller here treats as having no rate card rate.
    /// </summary>
    private decimal RateCard(ServiceLimitType type) =>
        Funding?.Rates.FirstOrDefault(r => r.LimitType == type && r.Value > 0)?.Value ?? 0;

    private decimal CardRate(CostingLineKind kind) => kind switch
    {
        CostingLineKind.Ours => OurRate,
        CostingLineKind.OurSleepover => OurSleepoverRate,
        _ => 0,
    };

    protected override void OnInitialized()
    {
        // The registry calls the function to ask whether there are unsaved edits: it names them
        // while _dirty is true and returns null otherwise. Without a Lifetime, the default token
        // is used, which never cancels.
        _tracked = Editors.Track(() => _dirty ? "Funding costing" : null, Lifetime?.Closed ?? default(CancellationToken));
    }

    /// <summary>
    /// The freshness registration and the editor tracking are released first. The print module is
    /// then told to finish, which puts the page back if it was prepared, and is disposed. JS errors
    /// are ignored here because the page or the connection may already be gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
        if (_printModule is null) { return; }
        try
        {
            await _printModule.InvokeVoidAsync("finish");
            await _printModule.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>
    /// Called by the freshness tracker from outside a render, so the render is requested through
    /// InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once; later parameter sets reuse the same source.
        if (_freshnessSource is null)
        {
            _freshnessSource = Freshness?.Register(RefreshForPillAsync);
        }
        // A new line drops the loaded list and the open draft, including any unsaved edits, before
        // loading.
        if (_loadedLine != LineId)
        {
            _loadedLine = LineId;
            _saved = null;
            _draft = null;
            _open = 0;
            _dirty = false;
            await LoadAsync();
        }
        // While "Now" is open and unchanged, it is rebuilt from the latest Claims, Planned and
        // Funding on every parameter set. An open saved draft or a dirty draft is left alone.
        if (_open == 0 && !_dirty)
        {
            _draft = NowDraft();
        }
    }

    private async Task LoadAsync()
    {
        _loadFailure = null;
        try
        {
            // LineId is copied before the await so that, if the line changes while the request is
            // out, the stale answer is dropped.
            int lineId = LineId;
            List<FundingCostingDto> saved = await Api.GetFundingCostingsAsync(lineId);
            if (lineId != LineId) { return; }
            _saved = saved;
            _freshnessSource?.Loaded();
            if (!_letterheadRead)
            {
                _letterheadRead = true;
                _letterhead = await AgreementSheet.ReadLetterheadAsync(Api);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from reading the letterhead, becomes the load failure
            // shown with Try again.
            _loadFailure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// With no claims there is no "Now" draft. Chips then shows no "Now" chip, and NewCosting
    /// starts from an empty draft.
    /// </summary>
    private CostingDraft? NowDraft() => Claims is null
        ? null
        : CostingDraft.Now(Claims.Pots.AnnualAllocation, Claims.Pots.AdminPercentage,
            Planned ?? Array.Empty<PlannedPurchaseDto>(), OurRate, OurSleepoverRate);

    private CostingSpan Span(CostingDraft d) => CostingPeriod.Of(d.Mode, d.SetFrom, d.SetWeeks, Claims, Today);

    /// <summary>
    /// With no claims, the costing is worked out over zero weeks with no support left.
    /// </summary>
    private CostingResult Work(CostingDraft d) =>
        CostingRules.WorkOut(d.Input(Claims?.Pots.SupportLeft ?? 0, Claims is null ? 0 : Span(d).Weeks));

    /// <summary>
    /// The "Now" chip comes first, then saved costings in the order the API returned them, then any
    /// unsaved draft. The open saved costing uses the edited draft, so its chip shows unsaved
    /// edits; the others are rebuilt from their saved form.
    /// </summary>
    private IEnumerable<Chip> Chips()
    {
        if (NowDraft() is { } now)
        {
            yield return new Chip(0, "Now", "From the record", ModeWord(now), now, Work(now), _view == "one" && _open == 0);
        }
        foreach (FundingCostingDto saved in _saved ?? new List<FundingCostingDto>())
        {
            CostingDraft draft = _open == saved.Id && _draft is not null ? _draft : CostingDraft.From(saved);
            yield return new Chip(saved.Id, draft.Name, Made(saved), ModeWord(draft), draft, Work(draft), _view == "one" && _open == saved.Id);
        }
        if (_open < 0 && _draft is { } fresh)
        {
            yield return new Chip(_open, string.IsNullOrWhiteSpace(fresh.Name) ? "New costing" : fresh.Name,
                "Not saved yet", ModeWord(fresh), fresh, Work(fresh), _view == "one");
        }
    }

    private IEnumerable<Column> Compared() => Chips().Select(c => new Column(c.Name, c.Draft, c.Result));

    /// <summary>
    /// Opening a chip always switches to the single costing view. Opening a different one drops the
    /// open draft's unsaved edits without asking.
    /// </summary>
    private void Open(int id)
    {
        _view = "one";
        if (id == _open) { return; }
        _saveFailure = null;
        _dirty = false;
        if (_open < 0) { _draft = null; }
        _open = id;
        // Id 0 rebuilds "Now" from the record. Any other id is looked up in the loaded list, where
        // ids that come from Chips are found.
        _draft = id == 0 ? NowDraft() : CostingDraft.From(_saved!.First(s => s.Id == id));
    }

    /// <summary>
    /// Only a draft with an Id can match, so "Now" and unsaved drafts give null.
    /// </summary>
    private FundingCostingDto? SavedOf(CostingDraft d) =>
        d.Id is int id ? _saved?.FirstOrDefault(s => s.Id == id) : null;

    /// <summary>
    /// A costing is read only when it is saved and was made by someone else. The user's own
    /// costings, "Now" and unsaved drafts are editable.
    /// </summary>
    private bool Locked => _draft is { } draft && SavedOf(draft) is { IsMine: false };

    /// <summary>
    /// Works on whatever draft is open, including someone else's read only costing. The copy opens
    /// as an unsaved draft of the user's own.
    /// </summary>
    private void Duplicate()
    {
        if (_draft is not { } draft) { return; }
        // A name like "Respite plan" becomes "Respite plan (copy)". Anything over 100 characters
        // is cut to fit the name field's limit.
        string name = draft.Name.Trim() + " (copy)";
        CostingDraft copy = draft.Copy(name.Length > 100 ? name[..100] : name);
        // Clearing the Id makes SaveAsync create a new costing rather than update the one it came
        // from.
        copy.Id = null;
        _view = "one";
        _saveFailure = null;
        _draft = copy;
        _open = _nextNew--;
        _dirty = true;
        Flash("Duplicated. Save it to keep it as your own costing.");
    }

    /// <summary>
    /// A new costing starts as a copy of "Now", or as an empty draft when there are no claims. It
    /// is dirty at once, so Save shows.
    /// </summary>
    private void NewCosting()
    {
        _view = "one";
        _saveFailure = null;
        _draft = (NowDraft() ?? new CostingDraft()).Copy("New costing");
        _open = _nextNew--;
        _dirty = true;
    }

    // Every edit goes through here: a read-only costing stays as it is, and the record read "Now"
    // becomes a new costing on its first change.
    private void Change(Action<CostingDraft> change)
    {
        // Locked drafts ignore every edit. When "Now" is edited, it is first copied into a new
        // costing with a fresh negative id, so the change lands on the copy and the "Now" chip
        // stays as read from the record.
        if (_draft is null || Locked) { return; }
        if (_draft.IsNow)
        {
            _draft = _draft.Copy("New costing");
            _open = _nextNew--;
        }
        change(_draft);
        _dirty = true;
        _saveFailure = null;
    }

    /// <summary>
    /// Keeps a date and weeks already set. Otherwise the date defaults to where the rest of the
    /// authorisation starts, given the last support claim's end, or to today with no claims, and
    /// the weeks default to 4.
    /// </summary>
    private void UseSetWeeks() => Change(x =>
    {
        x.Mode = CostingMode.SetWeeks;
        x.SetFrom ??= Claims is null
            ? Today
            : CostingRules.RestStart(Today, Claims.StartDate, CostingPeriod.LastSupportClaimEnd(Claims));
        x.SetWeeks ??= 4;
    });

    private void SetFromChanged(ChangeEventArgs e)
    {
        // A value that is not a date is ignored, leaving the draft unchanged and not dirty.
        if (DateTime.TryParse(Convert.ToString(e.Value), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime from))
        {
            Change(x => x.SetFrom = from.Date);
        }
    }

    /// <summary>
    /// Weeks are whole and kept between 1 and 104. For example, "3.7" gives 3, "0" and anything not
    /// a number give 1, and "200" gives 104.
    /// </summary>
    private void SetWeeksChanged(ChangeEventArgs e) =>
        Change(x => x.SetWeeks = (int)Math.Clamp(Math.Floor(Dec(e.Value)), 1m, 104m));

    /// <summary>
    /// Any edit to a row made here also stops it counting as read from the planned purchases.
    /// </summary>
    private void Row(int index, Action<CostingDraftLine> change) => Change(d =>
    {
        CostingDraftLine line = d.Lines[index];
        change(line);
        line.FromPlan = false;
    });

    /// <summary>
    /// Removing by index works because rows carry their index in the full line list, and the next
    /// render numbers them again.
    /// </summary>
    private void Remove(int index) => Change(d => d.Lines.RemoveAt(index));

    /// <summary>
    /// New expenses start weekly, under Other, with no amount.
    /// </summary>
    private void AddExpense() => Change(d => d.Lines.Add(new CostingDraftLine
    {
        Kind = CostingLineKind.Expense,
        Name = "New expense",
        Category = PurchaseCategory.Other,
        Frequency = PurchaseFrequency.Weekly,
    }));

    /// <summary>
    /// With an hourly rate card rate, the new line is our support at that rate. Without one, it is
    /// a contractor with no rate.
    /// </summary>
    private void AddSupport() => Change(d => d.Lines.Add(OurRate > 0
        ? new CostingDraftLine { Kind = CostingLineKind.Ours, Name = "Support worker", Rate = OurRate }
        : new CostingDraftLine { Kind = CostingLineKind.Contractor, Name = "Contractor" }));

    /// <summary>
    /// The same choice for sleepovers, made on the sleepover rate card rate.
    /// </summary>
    private void AddSleepovers() => Change(d => d.Lines.Add(OurSleepoverRate > 0
        ? new CostingDraftLine { Kind = CostingLineKind.OurSleepover, Name = "Sleepovers", Rate = OurSleepoverRate }
        : new CostingDraftLine { Kind = CostingLineKind.ContractorSleepover, Name = "Contractor" }));

    // A new kind takes its rate card rate; with none, a rate that no longer fits (hours to nights, or ours
    // to a contractor) is cleared. Sleepovers are at most seven a week.
    private void SetKind(CostingDraftLine line, CostingLineKind kind)
    {
        // Example: Ours at 65 switched to Contractor has no card rate and leaves ours, so its rate
        // becomes 0. A 10 hour line switched to OurSleepover takes the sleepover card rate, and
        // its count drops to 7.
        bool swapsUnit = CostingRules.IsSleepover(kind) != CostingRules.IsSleepover(line.Kind);
        bool leavesOurs = CostingRules.IsOurs(line.Kind) && !CostingRules.IsOurs(kind);
        line.Kind = kind;
        if (CardRate(kind) > 0)
        {
            line.Rate = CardRate(kind);
        }
        else if (swapsUnit || leavesOurs)
        {
            line.Rate = 0;
        }
        if (CostingRules.IsSleepover(kind) && line.Hours > 7)
        {
            line.Hours = 7;
        }
    }

    // The draft's lines with their place in it: of one kind, or every support line when no kind is given.
    private IEnumerable<(CostingDraftLine Line, int Index)> Indexed(CostingLineKind? kind) =>
        _draft!.Lines
            .Select((l, i) => (Line: l, Index: i))
            .Where(x => kind is { } k ? x.Line.Kind == k : x.Line.Kind != CostingLineKind.Expense);

    /// <summary>
    /// Maps a draft line to the CostingLine that CostingRules.Weekly works on.
    /// </summary>
    private static CostingLine ToLine(CostingDraftLine l) =>
        new(l.Kind, l.Name, l.Category, l.Amount, l.Frequency, l.Hours, l.Rate);

    /// <summary>
    /// Reads numbers in the invariant culture, so "1,250.50" gives 1250.50. Anything unparsable or
    /// negative gives 0, so every number field treats bad input as zero.
    /// </summary>
    private static decimal Dec(object? value) =>
        decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number)
        && number >= 0
            ? number
            : 0;

    /// <summary>
    /// Offers the standard percentages plus the line's current one and the draft's own, duplicates
    /// removed, in ascending order.
    /// </summary>
    private IEnumerable<decimal> AdminChoices(CostingDraft d) =>
        CostingRules.AdminPercentages
            .Append(Claims?.Pots.AdminPercentage ?? 0)
            .Append(d.AdminPercentage)
            .Distinct()
            .Order();

    /// <summary>
    /// Returns at once while another call is busy. The request is an update when the draft has an
    /// Id and a create otherwise; either way the list is reloaded and the saved costing reopened
    /// clean.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_draft is not { } d || _busy) { return; }
        _busy = true;
        _saveFailure = null;
        try
        {
            // A blank name is saved as "Costing" and stays on the draft even if the save then
            // fails.
            if (string.IsNullOrWhiteSpace(d.Name)) { d.Name = "Costing"; }
            if (d.Id is int id)
            {
                await Api.UpdateFundingCostingAsync(id, d.ToRequest());
            }
            else
            {
                // The new Id is set on the draft before reloading so the step below can find its
                // fresh copy.
                d.Id = await Api.CreateFundingCostingAsync(LineId, d.ToRequest());
            }
            await LoadAsync();
            _open = d.Id.Value;
            // Reopens from the reloaded list so the draft matches what the server keeps. If the
            // list does not hold it, the draft just saved stays open.
            _draft = _saved?.FirstOrDefault(s => s.Id == _open) is { } saved ? CostingDraft.From(saved) : d;
            _dirty = false;
            Flash("Costing saved");
        }
        catch (Exception ex)
        {
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Restores the saved form of the open costing. Undo is shown only for a saved draft, so there
    /// is a saved copy to go back to whenever that copy is still in the list.
    /// </summary>
    private void Discard()
    {
        if (_saved?.FirstOrDefault(s => s.Id == _open) is { } saved)
        {
            _draft = CostingDraft.From(saved);
        }
        _dirty = false;
        _saveFailure = null;
    }

    /// <summary>
    /// The dialog closes first. After deleting, the pane reloads and goes back to "Now".
    /// </summary>
    private async Task DeleteAsync()
    {
        _askDelete = false;
        if (_draft?.Id is not int id) { return; }
        _busy = true;
        try
        {
            await Api.DeleteFundingCostingAsync(id);
            await LoadAsync();
            _open = 0;
            _draft = NowDraft();
            _dirty = false;
            Flash("Costing deleted");
        }
        catch (Exception ex)
        {
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private void AskCopy()
    {
        if (_draft is null) { return; }
        // Only active planned purchases are passed in as what exists now.
        List<ExistingPlanned> existing = (Planned ?? Array.Empty<PlannedPurchaseDto>())
            .Where(p => p.IsActive)
            .Select(p => new ExistingPlanned(p.Id, p.Name, p.Category, p.Amount, p.Frequency))
            .ToList();
        // The steps are worked out here, from the draft on screen, only to preview the copy.
        // CopyAsync then asks the server to copy the saved costing by Id.
        _copySteps = CostingRules.PlanCopy(existing, _draft.CostingLines());
    }

    private async Task CopyAsync()
    {
        // The dialog closes before the call. A draft with no Id has nothing saved to copy, so
        // nothing happens.
        _copySteps = null;
        if (_draft?.Id is not int id) { return; }
        _busy = true;
        _saveFailure = null;
        try
        {
            CostingCopyResultDto done = await Api.CopyCostingToPlannedPurchasesAsync(id);
            await LoadAsync();
            await OnPlannedChanged.InvokeAsync();
            // The counts come from the server's answer, not from the preview.
            Flash($"Planned purchases now match “{_draft?.Name}”: {done.Added} added, {done.Changed} changed, {done.Stopped} stopped");
        }
        catch (Exception ex)
        {
            _saveFailure = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    // A short message that clears itself after three seconds, unless another has replaced it.
    private async void Flash(string words)
    {
        // Being async void, it returns to the caller at its first await and renders at once. After
        // three seconds it clears only if the text is still the same, so a newer message is left
        // in place.
        _flash = words;
        StateHasChanged();
        await Task.Delay(3000);
        if (_flash == words)
        {
            _flash = null;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Imported on first use and kept for the component's life; DisposeAsync finishes and releases
    /// it.
    /// </summary>
    private async Task<IJSObjectReference> PrintModuleAsync() =>
        _printModule ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/plan-export.js");

    /// <summary>
    /// Joins the words of a text with underscores, dropping runs of spaces. For example, "Rest of
    /// year" gives "Rest_of_year", and null gives an empty string.
    /// </summary>
    internal static string FileWord(string? text)
    {
        string[] words = (text ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return string.Join("_", words);
    }

    // The words that travel with the PDF: never the detail of the other clients (see CostingSheet.FooterMid).
    private string FooterLeft => CostingSheet.FooterLeft(ClientName ?? string.Empty, _draft?.Name ?? string.Empty);

    /// <summary>
    /// Built from the open draft, with whether it is saved and whether it has changes. PdfName adds
    /// "_NOT_SAVED" whenever it is not null.
    /// </summary>
    private string? FooterMid
    {
        get
        {
            CostingDraft? draft = _draft;
            return draft is null ? null : CostingSheet.FooterMid(draft, SavedOf(draft) is not null, _dirty);
        }
    }

    /// <summary>
    /// For example, client "Blue House" and costing "Whole year" give
    /// "Blue_House_Costing_Whole_year_", then today's date as yyyy-MM-dd, then ".pdf". With no
    /// client name, the client prefix and its underscore are left off.
    /// </summary>
    private string PdfName => $"{(FileWord(ClientName).Length > 0 ? FileWord(ClientName) + "_" : "")}" +
        $"Costing_{FileWord(_draft?.Name)}_{DateTime.Today:yyyy-MM-dd}{(FooterMid is null ? "" : "_NOT_SAVED")}.pdf";

    /// <summary>
    /// The modelled costing, saved as a PDF: the sheet is prepared for print with its footer, saved
    /// through the document export, and put back afterwards. The result is where the file went, or
    /// why it could not be made.
    /// </summary>
    private async Task SavePdfAsync()
    {
        if (_pdfWorking || _sheet is null) { return; }
        _pdfWorking = true;
        _pdfSaved = _pdfFailure = null;
        // Renders before the awaits so the button reads "Making the PDF…" and stays disabled while
        // the export runs.
        StateHasChanged();
        IJSObjectReference module = await PrintModuleAsync();
        try
        {
            await module.InvokeVoidAsync("prepare", _sheet.Element, FooterLeft, FooterMid);
            _pdfSaved = await Export.SavePdfAsync(PdfName, false);
        }
        catch (Exception ex)
        {
            _pdfFailure = ex.ToUserMessage();
        }
        finally
        {
            // Always switched back off, whatever happened, or the screen stays in printed form.
            try { await module.InvokeVoidAsync("finish"); } catch (JSException) { }
            _pdfWorking = false;
        }
    }

    /// <summary>
    /// Hands the sheet and the same footer texts to the module's print function. Unlike the PDF, it
    /// sets no working flag and reports no outcome.
    /// </summary>
    private async Task PrintAsync()
    {
        if (_sheet is null) { return; }
        await (await PrintModuleAsync()).InvokeVoidAsync("print", _sheet.Element, FooterLeft, FooterMid);
    }

    private IReadOnlyList<string> Notes(CostingResult r)
    {
        // Collects up to two notes: spare or missing hours of our support, when there is an hourly
        // rate card rate and weeks to cost, and a comparison with actual spending, when the
        // authorisation has spent anything.
        List<string> notes = [];
        if (OurRate > 0 && r.Weeks > 0)
        {
            // The figure reads as hours of our support the spare would pay for. For example, 3.5
            // reads as "3.5 more hours a week", and -2 reads as "take off about 2 hours a week".
            decimal capacity = CostingRules.HoursAWeekFor(r, OurRate);
            notes.Add(capacity >= 0
                ? $"What is spare would pay for {capacity:0.#} more hours a week of our support."
                : $"To fit the funding, take off about {-capacity:0.#} hours a week of our support, or the same in expenses.");
        }

        // Set the costing against what this service authorisation has actually spent.
        if (Claims?.SpendRate is { FortnightlyActual: > 0 } spend)
        {
            // The fortnightly figure is halved to a week. For example, 1,400 a fortnight is 700 a
            // week. Against a plan of 650 the gap is 50, which reads as 50 a week less than now;
            // against 703 the gap is under 5, which reads as about the same.
            decimal weekly = spend.FortnightlyActual / 2m;
            decimal planned = r.PlannedWeekly;
            decimal gap = weekly - planned;
            notes.Add($"This service authorisation has spent {FundingText.Cents(weekly)} a week so far. " +
                $"This costing plans {FundingText.Cents(r.PlannedWeekly)}" + (Math.Abs(gap) < 5
                    ? ", about the same."
                    : gap > 0
                        ? $", {FundingText.Cents(gap)} a week less than is being spent now. Check nothing has been left out."
                        : $", {FundingText.Cents(-gap)} a week more than now."));
        }

        return notes;
    }

    // A person whose name was not recorded reads as someone not recorded.
    private static string Person(string? name, bool client) =>
        name is { Length: > 0 } n ? n + (client ? " (client)" : "") : "someone not recorded";

    /// <summary>
    /// A set date reads as its weeks from its start day, both taken from the worked span.
    /// </summary>
    private string ModeWord(CostingDraft d) => d.Mode switch
    {
        CostingMode.RestOfAuthorisation => "Rest of this service authorisation",
        CostingMode.SetWeeks => $"{WeeksWord(Span(d).Weeks)} from {FundingText.Day(Span(d).From)}",
        _ => "Whole year",
    };

    /// <summary>
    /// 1 gives "1 week", 2.5 gives "2.5 weeks" and 0 gives "0 weeks".
    /// </summary>
    private static string WeeksWord(decimal weeks) => $"{weeks:0.#} {(weeks == 1 ? "week" : "weeks")}";

    private string SpanWords(CostingDraft d, CostingSpan span)
    {
        // The whole year always reads as 52 weeks, whatever the span.
        if (d.Mode == CostingMode.WholeYear) { return "52 weeks"; }

        string endWords = CostingPeriod.LastSupportClaimEnd(Claims) is { } last
            ? "The last support claim ran to " + FundingText.Day(last) + "."
            : "No support claim on this service authorisation yet.";
        // No weeks means either support is claimed to the end of the authorisation or the set date
        // falls after it, depending on the mode. The last claim's end is added in both cases.
        if (span.Weeks <= 0)
        {
            return (d.Mode == CostingMode.RestOfAuthorisation
                    ? "No weeks to cost: support is claimed to the end of this service authorisation. "
                    : "No weeks to cost: the date is after this service authorisation ends. ") + endWords;
        }
        string window = $"{FundingText.Day(span.From)} to {FundingText.Day(span.To)}, {WeeksWord(span.Weeks)}.";
        // When the span is cut short at the authorisation's end, the words say so before the last
        // claim's end.
        return span.CutShort
            ? window + " Stops where this service authorisation ends. " + endWords
            : window + " " + endWords;
    }

    private static string Hours(decimal hours) => hours.ToString("0.##");

    /// <summary>
    /// For example, 20 hours and 2 nights reads "20 hours and 2 nights a week". With no sleepovers,
    /// the nights part is left out.
    /// </summary>
    private static string SupportWords(CostingResult r)
    {
        string words = Hours(r.HoursAWeek) + " hours";
        if (r.SleepoversAWeek > 0) { words += " and " + Hours(r.SleepoversAWeek) + (r.SleepoversAWeek == 1 ? " night" : " nights"); }
        return words + " a week";
    }

    /// <summary>
    /// Lists only the rate card rates that are above zero. With neither, it gives just the general
    /// rule.
    /// </summary>
    private string RateCardWords()
    {
        List<string> parts = [];
        if (OurRate > 0) { parts.Add(FundingText.Cents(OurRate) + " an hour"); }
        if (OurSleepoverRate > 0) { parts.Add(FundingText.Cents(OurSleepoverRate) + " a night for sleepovers"); }
        return parts.Count == 0 ? "hours or nights a week times the rate"
            : "hours or nights a week times the rate; ours start at the client's rate card, " + string.Join(" and ", parts);
    }

    /// <summary>
    /// Tight and Over map to warn and bad, and every other verdict to ok. Word gives the matching
    /// label.
    /// </summary>
    private static string Tone(CostingVerdict v) => v switch
    {
        CostingVerdict.WithinReserve => "warn",
        CostingVerdict.Over => "bad",
        _ => "ok",
    };

    /// <summary>
    /// Over reads "Over", WithinReserve reads "Tight", and every other verdict reads "Within".
    /// </summary>
    private static string Word(CostingVerdict v) => v switch
    {
        CostingVerdict.Over => "Over",
        CostingVerdict.WithinReserve => "Tight",
        _ => "Within",
    };

    /// <summary>
    /// Spare is negative when over, so it is negated. For example, a Spare of -1,200 reads "Over
    /// by" with 1,200 as money, then "a year" or "before" the span's end.
    /// </summary>
    private string Headline(CostingResult r, CostingDraft d) => r.Verdict switch
    {
        CostingVerdict.Over => "Over by " + FundingText.Money(-r.Spare) +
            (d.Mode == CostingMode.WholeYear ? " a year" : " before " + FundingText.Day(Span(d).To)),
        CostingVerdict.WithinReserve => FundingText.Money(r.Spare) + " to spare",
        _ => "Within the funding",
    };

    /// <summary>
    /// The within text repeats the spare amount after the buffer, per year or up to the span's end.
    /// </summary>
    private string Explain(CostingResult r, CostingDraft d) => r.Verdict switch
    {
        CostingVerdict.Over => "This costing spends more than the funding allows. Take something out or ask for a funding review.",
        CostingVerdict.WithinReserve => "Within the funding with the buffer set aside, but only just.",
        _ => FundingText.Money(r.Spare) + (d.Mode == CostingMode.WholeYear ? " a year to spare" : " to spare before " + FundingText.Day(Span(d).To)) + " after the buffer.",
    };

    /// <summary>
    /// Blank when there are no weeks, which also avoids dividing by zero.
    /// </summary>
    private static string PerWeek(decimal total, CostingResult r) => r.Weeks <= 0 ? "" : FundingText.Cents(total / r.Weeks);

    private static string Share(decimal part, CostingResult r)
    {
        // For example, support of 30,000 out of 40,000 available gives "75". A part larger than
        // what is available is held at 100, and nothing available gives 0. The invariant culture
        // keeps a dot as the decimal point in the CSS width.
        decimal pct = r.Available <= 0 ? 0 : Math.Clamp(part / r.Available * 100, 0, 100);
        return pct.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The chip's second line: the maker's name, with the client suffix when made by the client, or
    /// "Saved" when no name was recorded.
    /// </summary>
    private static string Made(FundingCostingDto s) => s.CreatedByName is { Length: > 0 } name
        ? name + (s.MadeByClient ? " (client)" : "")
        : "Saved";

    /// <summary>
    /// Checked in order: "Now", then unsaved, then a saved costing not found in the list, which
    /// gives empty text. Otherwise it shows the changed, own or read only state, plus when and by
    /// whom it was copied to planned purchases.
    /// </summary>
    private string Byline(CostingDraft d)
    {
        if (d.IsNow) { return "Read from the record. Change a figure to make it a new costing."; }
        if (d.Id is null) { return "Not saved yet"; }
        FundingCostingDto? saved = _saved?.FirstOrDefault(x => x.Id == d.Id);
        if (saved is null) { return string.Empty; }

        string copied = saved.CopiedAt is { } at
            ? " · copied to planned purchases " + FundingText.Day(at.ToLocalTime()) +
              (saved.CopiedByName is null ? "" : " by " + saved.CopiedByName)
            : "";
        return (_dirty ? "Changed, not saved" : saved.IsMine ? "Your costing" : "Read only") + copied;
    }

    /// <summary>
    /// With copy rights, a dirty draft is told to save first and a clean one gets no note. Without
    /// copy rights, the note says who can copy.
    /// </summary>
    private string ActionsNote(CostingDraft d) => d.IsNow
        ? "Change a figure, or Save as a new costing, to keep a copy you can come back to."
        : CanCopy
            ? _dirty ? "Save first: Copy to planned purchases copies the costing as it is saved." : string.Empty
            : "Copying a costing to planned purchases is done by staff who can change planned purchases.";

    /// <summary>
    /// The dialog's label for each step kind; any kind other than Add, Change and Stop reads "No
    /// change".
    /// </summary>
    private static string StepWord(PlanCopyKind kind) => kind switch
    {
        PlanCopyKind.Add => "Add",
        PlanCopyKind.Change => "Change",
        PlanCopyKind.Stop => "Stop",
        _ => "No change",
    };

    /// <summary>
    /// Counts each kind of step in the preview for the dialog's summary line; with no preview it is
    /// empty.
    /// </summary>
    private string CopyBody()
    {
        if (_copySteps is null) { return string.Empty; }
        int Count(PlanCopyKind k) => _copySteps.Count(s => s.Kind == k);
        return $"The planned purchases on {Label} will match this costing: {Count(PlanCopyKind.Add)} to add, " +
            $"{Count(PlanCopyKind.Change)} to change, {Count(PlanCopyKind.Stop)} to stop and {Count(PlanCopyKind.Unchanged)} unchanged. " +
            "Stopped purchases are kept as stopped.";
    }
}
