namespace Raldalio.Core.People;

/// <summary>
/// The per-login ticks on a client (family) login, each an integer in the flags
/// column and a tickbox on the portal, in page order. They gate
/// only the face a login wears on the client portal; no tick touches the stored
/// secret or the sign-in path. These are login-wide; per-client
/// flags appear later as a client grid.
/// </summary>
[Flags]
public enum ClientLoginTicks : uint
{
    /// <summary>
    /// Each tick is one bit of a uint, bits 0 to 17.
    /// </summary>
    None = 0,
    RosterSee = 1u << 0,
    RosterAsk = 1u << 1,
    // The family flags, the contractor set's page order.
    OwnRosterSee = 1u << 2,
    /// <summary>Family: book into the roster without an item occurring.</summary>
    OwnRosterBook = 1u << 3,
    OwnRosterInvoices = 1u << 4,
    FundingSee = 1u << 5,
    Claims = 1u << 6,
    PlanSee = 1u << 7,
    PlanChange = 1u << 8,
    MedicationSee = 1u << 9,
    ContactDetails = 1u << 10,
    Documents = 1u << 11,
    Notes = 1u << 12,
    DetailsSee = 1u << 13,
    HealthSee = 1u << 14,
    MentalHealthSee = 1u << 15,
    NotesSee = 1u << 16,
    /// <summary>
    /// JournalSee is bit 17, the highest in use. Bits 18-31 are free.
    /// </summary>
    JournalSee = 1u << 17,

    /// <summary>Every tick set: the default for a newly created login.</summary>
    All = RosterSee | RosterAsk | OwnRosterSee | OwnRosterBook | OwnRosterInvoices | FundingSee
        | Claims | PlanSee | PlanChange | MedicationSee | ContactDetails | Documents
        | Notes | DetailsSee | HealthSee | MentalHealthSee | NotesSee | JournalSee
}
