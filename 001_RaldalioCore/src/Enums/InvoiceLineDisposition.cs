namespace Raldalio.Core.Enums;

/// <summary>
/// What became of one delivered line on one monthly invoice run.
/// </summary>
public enum InvoiceLineDisposition
{
    /// <summary>On the invoice, awaiting payment.</summary>
    OnInvoice = 1,

    /// <summary>Delivered but not eligible to bill (an administration-only session, for instance).</summary>
    NotEligible = 2,

    /// <summary>Left off the invoice on purpose, kept in the file as not to be charged.</summary>
    Excluded = 3,

    /// <summary>Formally no longer owed, so taken off the file.</summary>
    WrittenOff = 4,

    /// <summary>Paid in full from the client's credit balance.</summary>
    PaidFromCredit = 5,

    /// <summary>
    /// The members from 6 to 9 carry no description here.
    /// </summary>
    LeftOutUnrecorded = 6,

    Settled = 7,

    OverFunding = 8,

    BankedForTopUp = 9,
    AutoInvoicing = 10,
}
