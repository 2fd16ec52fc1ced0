using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One line of a claim as it was billed, and what the agency's roster found for it
    /// the last time the claim was checked.
    ///
    /// <para>The billed side is denormalised because a claim's lines can be changed or
    /// lost entirely while the result of the check has to stand —
    /// <see cref="ServiceClaimRosterCheck"/> holds the caught, which holds one of these.
    /// The outcome is denormalised off the parcel <see cref="State"/> was read from,
    /// for the same reason <see cref="ShiftId"/> is a number rather than a foreign key:
    /// shifts are deleted when a roster's hours change, and a check result has to keep
    /// standing rather than unwinding with them.</para>
    /// </summary>
    public class ServiceClaimRosterLine
    {
        /// <summary>
        /// These rows are ordered by Position within a claim, not by Id.
        /// </summary>
        public int Id { get; set; }
        public int ServiceClaimId { get; set; }

        /// <summary>Zero-based position in the source — the stable ordering key.</summary>
        public int Position { get; set; }

        /// <summary>
        /// State and Resolution are copied onto the row at check time and do not follow the shift
        /// later.
        /// </summary>
        public AgencyLineState State { get; set; }
        public AgencyLineResolution Resolution { get; set; }

        /// <summary>The shift the agency read this band from, or null where there was no
        /// shift behind it — the caught line, or an encumbrance with no published
        /// time. Plain data, no foreign key (a check has to survive a shift being
        /// deleted when a roster's hours change).</summary>
        public int? ShiftId { get; set; }
        /// <summary>
        /// This line's result is kept even if the shift it was read from is deleted.
        /// </summary>
        public bool Locks { get; set; }

        public DateTime? InvoiceStart { get; set; }
        /// <summary>
        /// These are the billed times copied from the invoice line when it was checked. The
        /// RosterStart and RosterEnd values that follow come from the shift.
        /// </summary>
        public DateTime? InvoiceEnd { get; set; }

        public string? Person { get; set; }
        /// <summary>
        /// This is set on sleepover lines; ReadLines on the check stays false when such lines are
        /// present.
        /// </summary>
        public bool Sleepover { get; set; }
        public DateTime? RosterStart { get; set; }
        public DateTime? RosterEnd { get; set; }
    }
}
