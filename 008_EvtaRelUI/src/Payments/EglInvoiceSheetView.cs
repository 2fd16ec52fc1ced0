/*
 * Renders one invoice as a single div: the provider and funder address blocks, a definition list
 * of header fields, a table with one row per claim, and a totals list. EglInvoiceSheet supplies
 * the fixed address lines and does all the formatting of dates, periods and money. The outer div's
 * element reference is captured into Element on each render, so code holding this component can
 * reach the drawn sheet. Block, Pair and Cell each wrap their markup in a region, so their inner
 * sequence numbers can restart at 0 without clashing with the caller's.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Funding.Invoicing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payments;

/// <summary>
/// One client's EGL invoice, laid out as the printed sheet: the provider, the funder billed, the
/// claims it draws, and the subtotal, GST and total. <see cref="Element"/> is the sheet that the
/// export prepares and prints.
/// </summary>
public class EglInvoiceSheetView : ComponentBase
{
    [Parameter, EditorRequired] public EglInvoiceDto Invoice { get; set; } = null!;

    [Parameter] public DateTime InvoiceDate { get; set; }

    public ElementReference Element { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The totals come from the same Claims the table lists and are worked out once, before any
        // markup, so the totals list always matches the rows drawn. With no claims, Totals
        // receives an empty sequence.
        var (subtotal, gst, total) = EglInvoiceSheet.Totals(Invoice.Claims.Select(c => c.Amount));
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "egl-sheet");
        // The capture comes after the class attribute and before the first child, which is the
        // order Blazor requires. Number 24 is simply the next one unused in this method. Element
        // keeps its default until the first render has run.
        builder.AddElementReferenceCapture(24, e => Element = e);
        Block(builder, 2, "egl-from", EglInvoiceSheet.From);
        Block(builder, 3, "egl-to", EglInvoiceSheet.BillTo);
        builder.OpenElement(4, "dl");
        builder.AddAttribute(5, "class", "egl-head");
        Pair(builder, 6, "Invoice", Invoice.InvoiceNumber);
        Pair(builder, 7, "Date", EglInvoiceSheet.Date(InvoiceDate));
        Pair(builder, 8, "Client", Invoice.ClientName ?? "");
        Pair(builder, 9, "NHI", Invoice.Nhi ?? "");
        builder.CloseElement();
        builder.OpenElement(10, "table");
        builder.AddAttribute(11, "class", "egl-lines");
        builder.AddMarkupContent(12, "<thead><tr><th>Period</th><th>Purpose</th><th>Contractor</th><th>Amount</th></tr></thead>");
        builder.OpenElement(13, "tbody");
        foreach (var claim in Invoice.Claims)
        {
            builder.OpenElement(14, "tr");
            // Rows are keyed by ClaimId so Blazor matches each row to its claim across renders
            // instead of by position. ClaimIds must be unique within one invoice, because Blazor
            // rejects duplicate keys among siblings.
            builder.SetKey(claim.ClaimId);
            Cell(builder, 15, EglInvoiceSheet.Period(claim.Start, claim.End));
            Cell(builder, 16, claim.Purpose);
            Cell(builder, 17, claim.Contractor ?? "");
            Cell(builder, 18, EglInvoiceSheet.Money(claim.Amount));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(19, "dl");
        builder.AddAttribute(20, "class", "egl-totals");
        Pair(builder, 21, "Subtotal", EglInvoiceSheet.Money(subtotal));
        Pair(builder, 22, "GST", EglInvoiceSheet.Money(gst));
        Pair(builder, 23, "Total", EglInvoiceSheet.Money(total));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The region gives this block its own sequence numbering, so the inner 0 to 3 repeat safely
    /// for each block and each line inside the loop.
    /// </summary>
    private static void Block(RenderTreeBuilder builder, int seq, string css, IReadOnlyList<string> lines)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "address");
        builder.AddAttribute(1, "class", css);
        foreach (var line in lines)
        {
            builder.OpenElement(2, "div");
            builder.AddContent(3, line);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Pair(RenderTreeBuilder builder, int seq, string label, string value)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "dt");
        builder.AddContent(1, label);
        builder.CloseElement();
        builder.OpenElement(2, "dd");
        builder.AddContent(3, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Cell(RenderTreeBuilder builder, int seq, string text)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "td");
        builder.AddContent(1, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
