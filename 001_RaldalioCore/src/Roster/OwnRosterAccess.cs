namespace Raldalio.Core.Roster;

/// <summary>
/// What a contractor may do with their own taken shifts. Two things read
/// it: the open roster in the client's area, which lets them into their
/// schedule page at all, and the schedule page itself, which has the only
/// surface there is to book, change, cancel and invoice with.
///
/// A practice taking casuals on does not also get the keys to the hours,
/// so its reach starts at nobody. The person
/// decides whether a manager may also add shifts and meet their invoices,
/// and what the manager may see of the business.
/// </summary>
public sealed record OwnRosterAccess(
    int ClientId,
    int ReaderId,
    OwnRosterReach Reach,
    bool AddsOwnHours = false,
    bool InvoicesTicked = false,
    bool SendsInvoices = true,
    bool SeesAddress = true)
{
    /// <summary>Nobody of the practice may see who is in the roster.</summary>
    public static OwnRosterAccess Nobody(int clientId, int readerId) =>
        new(clientId, readerId, OwnRosterReach.None);

    /// <summary>Whether the open roster opens at all for them.</summary>
    public bool LetIn => Reach != OwnRosterReach.None;

    /// <summary>
    /// Whether they see a given contractor's name in the roster.
    /// </summary>
    public bool Sees(int contractorId) =>
        Reach is OwnRosterReach.Owner or OwnRosterReach.SeesAll or OwnRosterReach.Helps ||
        (Reach == OwnRosterReach.OwnWork && contractorId == ReaderId);

    /// <summary>Whether they see the bookings themselves.</summary>
    public bool Books =>
        Reach is OwnRosterReach.Owner or OwnRosterReach.Helps ||
        (Reach == OwnRosterReach.OwnWork && AddsOwnHours);

    /// <summary>Whether they may change this contractor's booking.</summary>
    public bool Changes(int contractorId) =>
        Reach is OwnRosterReach.Owner or OwnRosterReach.Helps ||
        (Reach == OwnRosterReach.OwnWork && AddsOwnHours && contractorId == ReaderId);

    /// <summary>
    /// Whether they may change the roster itself: who may do the work, the
    /// agency and department behind it, the recipe, the address, the notes.
    /// Those are co-workers, not hours, and they are the contractor's own
    /// to set. Cancelling a client's concrete shift also stays theirs, so
    /// <c>Books</c> does not imply this.
    /// </summary>
    public bool Manages => Reach == OwnRosterReach.Owner;

    /// <summary>
    /// Whether they may decide what about the client's share of the hours
    /// gets invoiced. Always when it is theirs to decide.
    /// </summary>
    public bool DecidesInvoices => Reach == OwnRosterReach.Owner ||
                                   (Reach == OwnRosterReach.OwnWork && InvoicesTicked);

    /// <summary>Whether they may see what the client pays for these hours.</summary>
    public bool SeesCost => Reach is OwnRosterReach.Owner or OwnRosterReach.Helps;

    /// <summary>
    /// Whether they may see what the week costs altogether. The same test
    /// as the page that totals the hours, so the roster links only where
    /// the page goes; the bookings behind are this <c>SeesCost</c>.
    /// </summary>
    public bool SeesWeekCost => OwnRosterRules.SeesWeekCost(Reach);
}
