using System;

namespace Raldalio.Core.Entities.Tenant.Outlook;

/// <summary>
/// One ledger row per this Raldalio item — per user, not shared. The
/// row IS the decision to publish, even before Graph confirms;
/// <see cref="EventId"/> is filled in by <c>CapturedSnapshot.RecordSent</c>
/// on a result. Carries no keys.
/// </summary>
public class OutlookCalendarSent
{
    /// <summary>
    /// The ledger row's own key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The user this ledger row is kept for; rows are never shared between users.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>key|<see cref="Hash"/>|<see cref="EventId"/>|local start, UTF-8.</summary>
    public string ItemKey { get; set; } = "";

    /// <summary>
    /// Empty until RecordSent fills it from a result.
    /// </summary>
    public string EventId { get; set; } = "";

    /// <summary>
    /// Compared against the item's current hash to decide whether the item must be sent again.
    /// </summary>
    public string Hash { get; set; } = "";

    /// <summary>When the hash left the box.</summary>
    public DateTime SentAt { get; set; }

    /// <summary>
    /// The event's part of the change number: the secret arm's
    /// three generations are not comparable with each other or with an
    /// account grant's change number (12) — observed live, oldest 316091988,
    /// middle 828090373, newest 1815606885, and the creation answer's
    /// 190900807 would go BACKWARDS from the next honest answer 190900808,
    /// which a grant of that creator's read would refuse as out of order —
    /// so the candidate is stamped at the creator's grant while the person
    /// is served the secret answer adopted at creation: refused every week
    /// from 2026-07-04 to 2026-07-20, and a reconciling pass can never know
    /// whether its card reached the person. Null on a row not yet answered,
    /// or where the answer named none, which keeps the token out of the
    /// Reconciled certificate.
    /// </summary>
    public string ChangeKey { get; set; }
}
