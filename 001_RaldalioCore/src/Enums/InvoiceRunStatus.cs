namespace Raldalio.Core.Enums;

/// <summary>
/// Values follow the run's lifecycle, from Generated to Reconciled.
/// </summary>
public enum InvoiceRunStatus
{
    /// <summary>Calculated and reviewed, not yet approved for invoicing.</summary>
    Generated = 1,

    /// <summary>Approved; the invoice file has been produced.</summary>
    Invoiced = 2,

    /// <summary>Some lines carry a validation message; the rest are paid.</summary>
    PartiallyReconciled = 3,

    /// <summary>Every line matched and paid.</summary>
    Reconciled = 4,
    Draft = Generated,
    Issued = Invoiced,
    PartiallyPaid = PartiallyReconciled,
    Calculated = Generated,
    Cancelled = 6,
    TakenBack = 7,
}
