/*
 * Builds one of two money panes for a house by hand-writing the render tree. The Costs pane is a
 * fixed notice. Otherwise the Fund pane shows one of three things in turn: a loading state while
 * Fund is null, a placeholder when no fund exists, or a data grid of fund entries. The static
 * helpers below turn each entry into the grid's display text, filter values and sort keys.
 * Clicking a row raises OnOpen with the entry kind and the entry's id, and the parent decides what
 * to open.
 */
using System.Globalization;
using System.Linq;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Residential;

/// The Fund pane and the Costs pane.
public class HouseMoneyPane : ComponentBase
{
    /// <summary>
    /// Used both as the kind sent through OnOpen and as the singular noun in the grid's row count.
    /// </summary>
    public const string EntryKind = "entry";

    [Parameter, EditorRequired] public HouseDto House { get; set; } = default!;

    /// Fund or Costs.
    [Parameter] public string Pane { get; set; } = default!;

    /// The loaded fund, with its entries.
    [Parameter] public HouseFundDto? Fund { get; set; }

    /// <summary>
    /// Carries a kind and a record id; this pane only ever sends EntryKind with a FundEntryDto.Id.
    /// </summary>
    [Parameter] public EventCallback<(string Kind, int RecordId)> OnOpen { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The match is exact, so any other value, including null, falls through to the fund view.
        if (Pane == "Costs")
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rs-placeholder");
            builder.OpenComponent<DsStrokeIcon>(2);
            builder.AddComponentParameter(3, "Kind", "receipt");
            builder.AddComponentParameter(4, "Size", "18px");
            builder.CloseComponent();
            builder.AddMarkupContent(5,
                "\n<b>House costs are filed as forms from the move to EvtaRel</b>\n"
                + "<span>Rent, repairs and other costs the house does not pay from its fund keep going through SiteTerminal and the old system until then. Finance checks and pays them there.</span>");
            builder.CloseElement();
            return;
        }

        // Null means the fund is not loaded yet. It is checked before Exists is read, which would
        // throw on a null Fund.
        if (Fund is null)
        {
            builder.OpenComponent<DsStateLoading>(6);
            builder.AddComponentParameter(7, "Label", "Loading the fund");
            builder.CloseComponent();
            return;
        }

        if (!Fund.Exists)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "rs-placeholder");
            builder.OpenComponent<DsStrokeIcon>(10);
            builder.AddComponentParameter(11, "Kind", "money");
            builder.AddComponentParameter(12, "Size", "18px");
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n<b>No fund is set up for this house</b>\n");
            builder.OpenElement(14, "span");
            // CanDecide only changes the hint text; this pane offers no setup action itself.
            builder.AddContent(15, Fund.CanDecide
                ? "Set it up from the band above: its name, the card it is paid to, and the top-up."
                : "Someone who manages house funds sets it up.");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<DsDataGrid<FundEntryDto>>(16);
        builder.AddComponentParameter(17, "StateKey", "residential.fund");
        builder.AddComponentParameter(18, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(19, "Columns", _columns);
        builder.AddComponentParameter(20, "Rows", (IReadOnlyList<FundEntryDto>)Fund.Entries);
        builder.AddComponentParameter(21, "RowKey", new Func<FundEntryDto, object>(r => r.Id));
        // Starts sorted on the date column, which orders rows by the Sortable key rather than by
        // the displayed day.
        builder.AddComponentParameter(22, "InitialSort", new GridSort("date", true));
        builder.AddComponentParameter(23, "OnRowClick",
            EventCallback.Factory.Create<FundEntryDto>(this, r => OnOpen.InvokeAsync((EntryKind, r.Id))));
        builder.AddComponentParameter(24, "SearchPlaceholder", "Search entries");
        builder.AddComponentParameter(25, "CountNoun", new GridCountNoun(EntryKind, "entries"));
        builder.AddComponentParameter(26, "EmptyTitle", "No entries yet");
        builder.AddComponentParameter(27, "Note",
            "Entries are never edited. A correction adds a reversal and a replacement; both stay here.");
        // A fixed key keeps the same grid instance across renders rather than letting Blazor match
        // it by position.
        builder.SetKey("rs.fund");
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a top line, an optional sub line and an optional tone through the shared
    /// ResidentialCentre helper.
    /// </summary>
    private static RenderFragment Two(string top, string sub, string? tone = null)
        => ResidentialCentre.Two(top, sub, tone);

    /// Date first, then when the entry was recorded, then the row.
    private static string Sortable(FundEntryDto e)
        => e.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
          + e.RecordedAt.ToString("HHmmssfff", CultureInfo.InvariantCulture)
          + e.Id.ToString("D9");

    /// <summary>
    /// Only receipts not marked removed count, and any attached receipt outranks the ReceiptMissing
    /// flag. For example, two receipts with one removed give "1 receipt". With none attached, the
    /// text is "Missing" or "Not needed".
    /// </summary>
    private static string ReceiptWord(FundEntryDto e)
    {
        var attached = e.Receipts.Count(r => !r.Removed);
        return attached > 0 ? attached == 1 ? "1 receipt" : attached + " receipts"
             : e.ReceiptMissing ? "Missing" : "Not needed";
    }

    /// <summary>
    /// The checks run in order, so a reversed entry shows only its reversal even if it also cancels
    /// or corrects another. For example, ReversedBy 42 with ReplacedBy set gives "Reversed by entry
    /// 42, corrected". Null means no sub line.
    /// </summary>
    private static string? Marked(FundEntryDto e)
        => e.ReversedBy is { } by ? $"Reversed by entry {by}" + (e.ReplacedBy is not null ? ", corrected" : "")
         : e.Reverses is { } of ? $"Cancels entry {of}"
         : e.Replaces is { } was ? $"Correction of entry {was}"
         : e.LegacySiteExpenseId is { } link ? $"Linked to SiteTerminal expense {link}"
         : null;

    /// <summary>
    /// Expression-bodied, so a new column list is built on each read. Sort keys are strings that
    /// compare in text order. Sortable joins the date, the recording time to milliseconds and a
    /// nine-digit id, so entries on the same day order by when they were recorded, then by id. The
    /// amount key adds 1,000,000 and pads to ten digits: -250 becomes "0000999750.00" and 1200
    /// becomes "0001001200.00", which keeps text order equal to numeric order.
    /// </summary>
    private static IReadOnlyList<GridColumn<FundEntryDto>> _columns =>
    [
        new()
        {
            // The date column cannot be grouped. Its sub line falls back to "A staff member" when
            // RecordedBy is null.
            Key = "date", Label = "Date", Width = "minmax(120px,0.6fr)", Noun = "date", Groupable = false,
            Value = r => ResidentialCentreRules.Day(r.Date), SortValue = Sortable, SortLabels = ("oldest first", "newest first"),
            Render = r => Two(ResidentialCentreRules.Day(r.Date), r.RecordedBy ?? "A staff member"),
        },
        new()
        {
            Key = "what", Label = "What", Width = "minmax(240px,1.6fr)", Value = r => r.Description,
            Render = r => Two(r.Description, Marked(r), r.ReversedBy.HasValue ? "muted" : null),
        },
        // Who entered the entry, or nobody.
        new()
        {
            Key = "staff", FilterSection = "What", Label = "Staff member", Width = "minmax(140px,0.8fr)",
            Filter = true, Groupable = true, Noun = "staff member",
            Value = r => r.StaffUserId.HasValue ? r.StaffName ?? "A staff member" : "Nobody",
            Render = r => Two(r.StaffUserId.HasValue ? r.StaffName ?? "A staff member" : "Nobody",
                null, r.StaffUserId.HasValue ? null : "muted"),
        },
        new()
        {
            Key = "type", FilterSection = "What", Label = "Type", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true,
            Noun = "type", Value = HouseFlows.EntryWord,
        },
        new()
        {
            Key = "receipt", FilterSection = "Money", Label = "Receipt", Width = "minmax(100px,0.5fr)", Filter = true,
            Noun = "receipt", Value = ReceiptWord,
            Render = r => Two(ReceiptWord(r), null,
                r.ReceiptMissing ? "warn" : ReceiptWord(r) == "Not needed" ? "muted" : null),
        },
        new()
        {
            // Signed, so a top-up, a reversal and a spend all read the way
            // they change the balance.
            Key = "amount", Label = "Amount", Width = "minmax(110px,0.5fr)", Align = "end",
            Value = r => HouseFlows.Signed(r.Amount), SortValue = r => (r.Amount + 1_000_000m).ToString("0000000000.00", CultureInfo.InvariantCulture),
            Render = r => Two(HouseFlows.Signed(r.Amount), null,
                r.Amount > 0m && r.Origin != HouseFundEntryOrigin.SiteTerminal ? "ok" : null),
        },
        new() { Key = "balance", Label = "Balance", Width = "minmax(110px,0.5fr)", Align = "end", Sortable = false, Tone = "muted", Value = r => ResidentialCentreRules.Money(r.Balance) },
        GridColumn<FundEntryDto>.RecordId(r => r.Id),
    ];
}
