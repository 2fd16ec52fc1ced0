/*
 * Entity classes for shifts between a client and a contractor: the shift itself, people linked to
 * a client, invoices for a period, and invoice lines that hold each shift's times, hours, rate and
 * amount. A shift has an InvoiceId and a line has a ShiftId, so each side points at the other.
 */
using System;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	public class OwnRosterShift {
		public int Id { get; set; }
		public int ClientId { get; set; }
		public int ContractorId { get; set; }
		public int? PaymentInformationId { get; set; }
		public int? ServiceLineId { get; set; }
		public int? ClientShiftTypeId { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public int? PlaceId { get; set; }
		public int? EndPlaceId { get; set; }
		/// <summary>
		/// Rate is nullable on both the shift and the invoice line, while a line's Hours and Amount
		/// must have a value.
		/// </summary>
		public decimal? Rate { get; set; }
		public string? Notes { get; set; }
		public int? RepeatId { get; set; }
		public int RepeatEvery { get; set; }
		/// <summary>
		/// Version starts at 1 on a new instance, unlike the Version counters on ApptGroup and
		/// ApptPlannedTime, which start at 0.
		/// </summary>
		public int Version { get; set; } = 1;
		public int? InvoiceId { get; set; }
		public DateTime? CancelledAt { get; set; }
		public int? CancelledBy { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}

	public class OwnRosterPerson {
		public int Id { get; set; }
		public int ClientId { get; set; }
		public int PersonId { get; set; }
		public OwnRosterPersonKind Kind { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? EndedAt { get; set; }
		public int? EndedBy { get; set; }
	}

	public class OwnRosterInvoice {
		public int Id { get; set; }
		public string Number { get; set; } = "";
		public int ClientId { get; set; }
		public int ContractorId { get; set; }
		public int? PaymentInformationId { get; set; }
		public int? ServiceLineId { get; set; }
		public DateTime PeriodFrom { get; set; }
		public DateTime PeriodTo { get; set; }
		public decimal Hours { get; set; }
		public decimal Amount { get; set; }
		public decimal Gst { get; set; }
		public OwnInvoiceState State { get; set; }
		/// <summary>
		/// SentAt is not nullable, so a row whose SentAt was never set holds DateTime.MinValue.
		/// </summary>
		public DateTime SentAt { get; set; }
		public int? SentBy { get; set; }
		public DateTime? DecidedAt { get; set; }
		public int? DecidedBy { get; set; }
		public string? ReturnReason { get; set; }
		public int? ServiceClaimId { get; set; }
		public DateTime? ClaimedAt { get; set; }
	}

	public class OwnRosterInvoiceLine {
		public int Id { get; set; }
		public int InvoiceId { get; set; }
		public int ShiftId { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public decimal Hours { get; set; }
		public decimal? Rate { get; set; }
		public decimal Amount { get; set; }
		public string TypeName { get; set; } = "";
	}
}
