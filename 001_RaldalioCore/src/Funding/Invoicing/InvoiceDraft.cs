using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// An invoice being prepared: its lines, what the prepper has to look at,
/// and its totals.
/// </summary>
public sealed class InvoiceDraft
{
    /// <summary>
    /// An Egl stream carries no GST in Totals.
    /// </summary>
    public InvoiceStream Stream { get; init; }

    /// <summary>The authorisation period the amounts come from.</summary>
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }

    /// <summary>The contract the invoice is for, where there is one.</summary>
    public int? ContractId { get; init; }

    /// <summary>Lines that will go on the invoice, in the order found.</summary>
    public IEnumerable<InvoiceDraftLine> OnInvoice =>
        Lines.Where(l => l.Disposition == InvoiceLineDisposition.OnInvoice);

    /// <summary>The subtotal of the lines on the invoice, GST at 15% (none on an EGL invoice), and the total.</summary>
    public (decimal Subtotal, decimal Gst, decimal Total) Totals()
    {
        // The subtotal is rounded to cents before GST is taken from it. A subtotal of 100.00 gives
        // GST 15.00 and a total of 115.00.
        var subtotal = Math.Round(OnInvoice.Sum(l => l.Amount), 2);
        // For NZ invoices, add GST.
        // For EGL, there is no GST.
        var gst = Stream is InvoiceStream.Egl ? 0m
            : Math.Round(subtotal * 0.15m, 2);

        // The total is rounded again so the three figures stay in cents.
        return (subtotal, gst, Math.Round(subtotal + gst, 2));
    }

    public List<InvoiceDraftLine> Lines { get; } = [];

    /// <summary>What the prepper has to look at before printing.</summary>
    public List<InvoiceDraftAlert> Alerts { get; } = [];
}
