using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// A single excess bank entry for a client: the hours delivered in one week
/// and how much of them has been applied.
/// </summary>
public class ExcessBankEntry
{
	public int Id { get; set; }

	public int ClientId { get; set; }

	public int ServiceLineId { get; set; }
	/// <summary>
	/// The service document the entry belongs to.
	/// </summary>
	public int ServiceDocumentId { get; set; }

	/// <summary>
	/// The contract the entry relates to, if any.
	/// </summary>
	public int? ContractId { get; set; }

	/// <summary>
	/// The first day of the week the services were delivered in.
	/// </summary>
	public DateTime WeekStart { get; set; }

	/// <summary>
	/// Together with WeekStart this bounds the window that TotalHours covers.
	/// </summary>
	public DateTime WeekEnd { get; set; }

	/// <summary>
	/// All hours delivered in this window.
	/// </summary>
	public decimal TotalHours { get; set; }

	/// <summary>
	/// The hours of this entry that have been applied.
	/// </summary>
	public decimal AppliedHours { get; set; }

	/// <summary>
	/// The hours of this entry still to be applied.
	/// </summary>
	public decimal RemainingHours { get; set; }

	/// <summary>
	/// Where the entry is in the bank.
	/// </summary>
	public ExcessBankStatus Status { get; set; }

	/// <summary>
	/// The invoice line the entry was applied to, if any.
	/// </summary>
	public int? InvoiceLineId { get; set; }

	/// <summary>
	/// The bank the entry was charged to, if any.
	/// </summary>
	public int? Pc3BankId { get; set; }

	public DateTime CreatedAt { get; set; }
}
