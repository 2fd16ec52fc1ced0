namespace Raldalio.Core.Enums;

/// <summary>Whether a claim has been invoiced to its funder.</summary>
public enum ClaimInvoiceStatus
{
    NotInvoiced,
    Invoiced,
    Excluded,
    Pending = NotInvoiced,
}
