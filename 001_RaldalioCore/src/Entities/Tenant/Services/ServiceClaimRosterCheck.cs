using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// What the GST's own read of a service, for a particular claim, what it has
    /// compared with the period's shifts in the NHD, and what it has concluded.
    ///
    /// <para>One row per (claim, agency) — an agency without FMS no-ops the check and has
    /// nothing to record — and the latest comparison wins, because a second agency's
    /// comparison is made against a different FMS rather than a different answer to the
    /// same one.</para>
    ///
    /// <para>Navigation to the claim, and the claim's own reverse navigation, are
    /// maintained in code rather than from an include: <see cref="ServiceClaim"/> will
    /// carry a <c>ServiceClaimRosterCheck</c> collection once the Lodge check lands
    /// and Npgsql's inversion trap applies — no-FK, see TENANT FK-TRAP.</para>
    /// </summary>
    public class ServiceClaimRosterCheck
    {
        /// <summary>
        /// Together with AgencyId this forms the one-row-per-pair key, and a later comparison
        /// overwrites the earlier one.
        /// </summary>
        public int ServiceClaimId { get; set; }
        public int AgencyId { get; set; }

        /// <summary>Denormalised off the agreement's client, because the check screen
        /// reads it in order to open the NHD it is comparing against.</summary>
        public int ClientId { get; set; }

        /// <summary>
        /// Whether the invoice's own detail lines were read against the roster before
        /// comparing the service period to a shift span — the March 2026
        /// claim's rows ran 16 to 22 March against a service of 16 March to 23 April,
        /// which no amount of invoice-to-agreement checking could ever see, because the
        /// invoice agreed with itself.
        ///
        /// <para>A <b>per-line-reading floor</b>, and that is the only thing this column
        /// claims to be: claim-level billed hours still count shifts by the invoice's
        /// sleepover <b>window</b> rather than its hours, so a SleepOver-type line says
        /// nothing and this stays false even after every remaining line is read and they
        /// all agree.</para>
        /// </summary>
        public bool ReadLines { get; set; }

        /// <summary>What the comparison concluded. All four states are stored rather
        /// than "skipped" being represented by the absence of a row (the
        /// missing-row law — a missing row tells an auditor nothing about whether the
        /// control ran).</summary>
        public AgencyManualAnswer ManualAnswer { get; set; }

        /// <summary>The entry's neighbours, which lives in a different module from the
        /// claim. Required where the check says there is something to say,
        /// because "Yes" with nobody behind it is exactly what the citation
        /// archive exists to prevent — and the design's own default was leaving it out.</summary>
        public string? Note { get; set; }

        /// <summary>What was found, in plain words, as the plan's own truth rule asks
        /// ("0 shifts found; service 25 Dec–30 Apr") — written at check time because it
        /// is about that moment rather than any later one, the same reasoning
        /// the diagnostic set gives. Null until a check has been run.</summary>
        public string? Summary { get; set; }

        /// <summary>
        /// This can be null where the check ran without a user.
        /// </summary>
        public int? CheckedBy { get; set; }
        /// <summary>
        /// This is not nullable, so it is set whenever a row is written, including for a skipped
        /// answer.
        /// </summary>
        public DateTime CheckedAt { get; set; }
    }
}
