namespace Raldalio.Core.People;

/// <summary>
/// The per-login ticks on a contractor login (3E.1, D69.2.3). The same stored
/// number as the client login, a different page (D69.2.2) and a different
/// default: a newly created contractor login gets Send invoices only (D69.2.4).
/// </summary>
[Flags]
public enum ContractorLoginTicks : uint
{
    /// <summary>
    /// This shares the stored number with ClientLoginTicks, so the same bit means different things
    /// depending on which enum reads it.
    /// </summary>
    None = 0,

    /// <summary>Sending invoices in the portal's Send invoice page (D69.6.1).</summary>
    SendInvoices = 1u << 0,

    /// <summary>The work address in the address block; notes and the site map follow on 3G.4 (D69.2.3.1).</summary>
    SeeAddress = 1u << 1,

    /// <summary>Every tick set: how a login recorded before the column existed gets a name (the StringFlag default is under BL 21.15, so those carry zero).</summary>
    All = SendInvoices | SeeAddress
}
