namespace Raldalio.Core.Enums;

/// <summary>
/// Where a run's lines and amounts came from, and which statement of record it belongs to
/// under the two-statements rule. A run raised in the app against
/// delivered services is an indicative calculation; a run created from a PC3 report is the
/// settlement record members are defended against.
/// </summary>
public enum InvoiceRunOrigin
{
    /// <summary>Raised in the app from delivered services. An indicative calculation, not a settlement record.</summary>
    Raised = 1,

    /// <summary>The submitted PC3 report's figures are the lines. The settlement record; carries its source-report link.</summary>
    Pc3Report = 2,
    Reported = Pc3Report,
    Report = Pc3Report,
    Generated = Raised,
    Online = Raised,
}
