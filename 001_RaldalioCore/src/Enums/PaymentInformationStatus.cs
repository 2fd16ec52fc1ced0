namespace Raldalio.Core.Enums;

/// <summary>
/// Lifecycle of dated payment-information records. Old records detach from the
/// active-setups list by status and dates rather than by removal.
/// </summary>
public enum PaymentInformationStatus
{
    /// <summary>Usable, subject to the document's effective date.</summary>
    Active = 0,

    /// <summary>
    /// OnHold and Archived carry no description here.
    /// </summary>
    OnHold = 1,

    Archived = 2,
}
