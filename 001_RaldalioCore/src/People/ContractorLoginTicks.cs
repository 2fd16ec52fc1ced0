namespace Raldalio.Core.People;

/// <summary>
/// The per-login ticks on a contractor login. The same stored
/// number as the client login, a different page and a different
/// default: a newly created contractor login gets Send invoices only.
/// </summary>
[Flags]
public enum ContractorLoginTicks : uint
{
    /// <summary>
    /// This shares the stored number with ClientLoginTicks, so the same bit means different things
    /// depending on which enum reads it.
    /// </summary>
    None = 0,

    /// <summary>Sending invoices in the portal's Send invoice page.</summary>
    SendInvoices = 1u << 0,

    /// <summary>The work address in the address block; notes and the site map follow.</summary>
    SeeAddress = 1u << 1,

    /// <summary>Every tick set: how a login recorded before the column existed gets a name (the StringFlag default is under it, so those carry zero).</summary>
    All = SendInvoices | SeeAddress
}
