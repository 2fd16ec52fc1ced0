using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceDocument
    {
        /// <summary>
        /// This is the length limit for ExceptionRateReason.
        /// </summary>
        public const int ExceptionRateReasonMax = 500;
        /// <summary>
        /// This is the length limit for PurchaseOrderNumber.
        /// </summary>
        public const int PurchaseOrderMax = 40;

        /// <summary>
        /// This is the agreement id that claims, receipts, skips and lines point back to.
        /// </summary>
        public int Id { get; set; }

        public int ServiceLineId { get; set; }
        public virtual ServiceLine? ServiceLine { get; set; }

        public ServiceDocumentType DocumentType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// The column is not nullable, so HasReceivedDate is what tells an entered date from one
        /// filled in by the server.
        /// </summary>
        public DateTime ReceivedDate { get; set; }
        /// <summary>What the portal shows as when an agreement was entered (migration 000350) —
        /// the recorded time where there is one, the date where it is all there is.
        ///
        /// <para>A computed property rather than a stored one, for the usual
        /// reasons: no new column, no backfill, and nothing for a date correction to leave stale.
        /// <see cref="ReceivedDate"/> is the date the agency received it; shoving a time onto
        /// that would change what "received" means, and the whole point of this change is that
        /// it shouldn't.</para>
        /// </summary>
        public DateTime EnteredOn => CreatedBy.HasValue && CreatedAt > DateTime.MinValue ? CreatedAt : ReceivedDate;
        /// <summary>
        /// This is stored separately from StartDate and ProcessedDate.
        /// </summary>
        public DateTime EffectiveDate { get; set; }
        public DateTime ProcessedDate { get; set; }
        public DateTime PlanSubmittedDate { get; set; }
        /// <summary>
        /// The hours and the annual allocation are float, and AllocationUnits converts
        /// AnnualAllocation to decimal, so float precision carries into the unit figure.
        /// </summary>
        public float WeeklyHours { get; set; }
        public float CoordinationHours { get; set; }
        public float AnnualAllocation { get; set; }

        
        /// <summary>The SIL band a day of a residential agreement is priced under.
        /// Null for SDA and every other kind — those are priced by their own rate and must
        /// not be read against the residential catalogue.</summary>
        public ResidentialBand? Band { get; set; }

        /// <summary>The agreement's disability type, held on the agreement and read
        /// for both of its facets — the SIL band and the SDA Design Category share one money
        /// and one tier, so a Robust fact funds SIL and SDA together, and the
        /// disability flag is a clause on the SIL band rather than a band in its own right.
        /// Null on SDA (which carries a Design Category) and on every agreement that predates
        /// this column — those keep the base rate, since an agreement that never said
        /// is the same as one whose key stopped resolving.</summary>
        public ResidentialDisabilityType? DisabilityType { get; set; }

        /// <summary>The daily rate the agreement is priced at, set directly. Zero means
        /// the band's standard price and exists ONLY for agreements entered before the
        /// residential model, which is the single softening of the refusal: silently
        /// repricing an arrangement nobody entered is invoicing a client at a rate they never
        /// agreed, whereas declining is not. New residential agreements and imports
        /// must supply a band with a catalogue rate instead.</summary>
        public decimal DailyRate { get; set; }

        /// <summary>Why this agreement is priced above the band's standard rate. Null and
        /// empty both mean the band's standard price. Stored as NULL rather than empty so one
        /// predicate — <c>IS NULL OR = ''</c> — matches both, and every agreement that
        /// predates this column reads as standard without a backfill.</summary>
        public string? ExceptionRateReason { get; set; }

        /// <summary>
        /// Only null counts as "no exception rate" here, so an empty string would read as an
        /// exception rate. That differs from the documented rule that null and empty both mean the
        /// standard price.
        /// </summary>
        public bool HasExceptionRate => ExceptionRateReason != null;

        /// <summary>The SIL purchase-unit code the agreement is funded under, where the
        /// provider doesn't purchase in the nationally standard set. Null and empty
        /// both mean the standard set — stored as NULL, so one
        /// predicate reads both and every agreement that predates this column reads as
        /// standard without a backfill.</summary>
        public string? PurchaseUnitCode { get; set; }

        /// <summary>The NDIS purchase order number (PON) this agreement is loaded against,
        /// where one exists — the number the agency bills the NDIA by, and the field Central
        /// Link's payment export carries against PON. NDIS-specific and specific
        /// ONLY to a core-supports Service Agreement: the number a client's Service Agreement
        /// is carried to Finance against. Deliberately not a general "purchase order" field,
        /// and it does not apply to NDS SIL or SDA, whose arrangements are keyed on fund type
        /// and purchase unit, not a PON. This is NOT a National Product Number — no
        /// PON currently corresponds to one — and this field is deliberately not named or
        /// described as a product/catalogue number. Null and empty both mean none recorded;
        /// stored as NULL for the same reason as <see cref="ExceptionRateReason"/>, so one
        /// <c>IS NULL OR = ''</c> predicate reads both and every agreement that predates this
        /// column reads as not-recorded without a backfill. A disability-support agreement
        /// with no PON is queued as an email instead and simply blocks the provider group's
        /// submission — this is not a validation gate and does NOT block save.</summary>
        public string? PurchaseOrderNumber { get; set; }

        public ReasonForExit ReasonForExit { get; set; }
        public string? OutcomesAchieved { get; set; }
        /// <summary>
        /// SuccessorServiceLineId names the service line that follows on after an exit.
        /// </summary>
        public int? SuccessorServiceLineId { get; set; }
        public virtual ServiceLine? SuccessorServiceLine { get; set; }
        public DateTime ExitLetterSentDate { get; set; }
        public bool IsExitNotice { get; set; }
        /// <summary>
        /// DateTime.MinValue stands for "no letter sent", because the column cannot be null.
        /// </summary>
        public bool HasExitLetterBeenSent => ExitLetterSentDate > DateTime.MinValue;

        // An allocation is *worked out from the agreement* — one annual figure for the
        // whole service, never separate weekday / weeknight / weekend amounts — and MAY be
        // AMENDED, REPLACED or RE-ASSIGNED, every move recorded via FundingReassignment and the
        // agreement's headline [AnnualAllocationUnits] re-derived. The computer derives the FIRST
        // allocation (FundingCalculationEngine); the amendment UX is its own corridor
        // NEVER hand-entered as a standalone number, and a
        // manual edit must NEVER silently change the baseline.
        /// <summary>The agreement's total value in allocation units. No new column, because
        /// [AnnualAllocation] is dollars and units are always a whole number of those dollars
        /// — so this and that can never disagree, and the legacy dollar column and every calculation
        /// over it are untouched.</summary>
        public decimal AllocationUnits => Raldalio.Core.Funding.AllocationUnits.FromDollars((decimal)AnnualAllocation);

        public string? Notes { get; set; }

        public int? SubmittedBy { get; set; }
        public DateTime? SubmittedAt { get; set; }

        // ==============================================================================
        // APPROVAL STATE — split off [PaymentsApproved].
        // [PaymentsApproved] is internal draft work; THIS is the agency's approval of the
        // agreement OR OF A SPECIFIC ENTITLEMENT. This block is the agreement's;
        // a funding decision on an individual ENTITLEMENT carries its own APPROVED State — an
        // explicit, non-nullable state on the entitlement's resolved value, approved or denied —
        // whose resolved boundary is approved before its calculated annual amount reaches
        // Actual Allocation. An ABSENT / missing / unreadable value is NEVER a grant; an agreement
        // that predates the column reads as none of these until someone assigns it.
        // ==============================================================================
        public int? ApprovedBy { get; set; }

        /// <summary>
        /// DeclinedBy, DeclinedAt and DeclineReason are a separate trio from the approval fields.
        /// </summary>
        public int? DeclinedBy { get; set; }
        public DateTime? DeclinedAt { get; set; }
        public string? DeclineReason { get; set; }

        /// <summary>
        /// A null CreatedBy makes EnteredOn fall back to ReceivedDate.
        /// </summary>
        public int? CreatedBy { get; set; }

        /// <summary>
        /// Any agreement with a band set counts as residential. One with no band never does,
        /// whatever its DocumentType says.
        /// </summary>
        public bool IsResidential => Band != null;

        /// <summary>
        /// This defaults to local DateTime.Now, so a row built without an explicit value takes the
        /// server's local clock time.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// This is initialised to an empty list, so it is never null on a new instance.
        /// </summary>
        public virtual ICollection<ServiceClaim> Claims { get; set; } = new List<ServiceClaim>();
        /// <summary>
        /// An exit document shows only its end date. Every other type shows the start and end as
        /// dd/MM/yyyy.
        /// </summary>
        public string ServicePeriod => DocumentType == ServiceDocumentType.ServiceExit
            ? $"{EndDate:dd/MM/yyyy}"
            : $"{StartDate:dd/MM/yyyy} - {EndDate:dd/MM/yyyy}";
        /// <summary>
        /// This rounds the day span divided by seven to whole weeks, and never goes below zero. For
        /// example, 1 Jan to 20 Jan is 19 days, 2.71 weeks, which gives 3. An end date before the
        /// start gives 0.
        /// </summary>
        public int WeeksOfService => Math.Max(0, (int)Math.Round((EndDate - StartDate).TotalDays / 7));
        /// <summary>
        /// Only the date parts are compared, both ends are inclusive, and the check uses local
        /// DateTime.Today.
        /// </summary>
        public bool IsActive => StartDate.Date <= DateTime.Today && EndDate.Date >= DateTime.Today;

        // Whether the portal recorded a received date on the screen:
        // true where the user ENTERED one — even the reason-for-exit auto-fill — and
        // false where the authoring surface nulled the date and the server filled in
        // the creation day. The column itself is not nullable (the screen always posts
        // a value), so without this flag the two cases are indistinguishable later and
        // an exit-group member can never reach its sibling's received date.
        public bool HasReceivedDate { get; set; } = true;
    }
}
