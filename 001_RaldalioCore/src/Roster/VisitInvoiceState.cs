namespace Raldalio.Core.Roster
{
  /// <summary>
  /// Where the visit stands for invoicing.
  /// </summary>

  public enum VisitInvoiceState : byte
  {
    /// <summary>
    /// Listed high to low; the assigned numbers are the values.
    /// </summary>
    Invoiced = 5,
    InInvoiceRun = 4,
    ToInvoice = 3,
    NotYet = 2,
    NotCharged = 1,
    NotClaimed = NotCharged,
    ReadyToInvoice = ToInvoice,
  }
}
