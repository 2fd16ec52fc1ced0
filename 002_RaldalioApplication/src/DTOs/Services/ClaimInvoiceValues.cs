namespace Raldalio.Application.DTOs.Services;

/// <summary>Why: the fields of one invoice, read off a file or typed against it: what was invoiced, from, to, including or plus GST; and who it is from and about. Every field may be empty, because a part of the printed past can be, and a left out field must stay left out.</summary>
public class ClaimInvoiceValues
{
    /// <summary>
    /// Text rather than a number, so leading zeros and letters on a printed invoice number survive.
    /// </summary>
    public string? InvoiceNumber { get; set; }
    /// <summary>
    /// Null means the amount was not read or typed, which is not the same as an amount of zero.
    /// </summary>
    public decimal? Amount { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    /// <summary>
    /// Nullable, so "no GST shown" (false) stays apart from "not read" (null).
    /// </summary>
    public bool? GstShown { get; set; }
    public string? PayeeName { get; set; }
    public string? PayeeGstNumber { get; set; }
    public string? ClientName { get; set; }
    public string? NhiNumber { get; set; }
    public string? BankAccount { get; set; }
}
