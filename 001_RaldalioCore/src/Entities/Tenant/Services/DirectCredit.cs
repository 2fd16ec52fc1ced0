using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// One direct-entry file of claims to the funder, built from service claims.
/// </summary>
public class DirectCredit
{
	public int Id { get; set; }

	/// <summary>
	/// The reference of the direct credit.
	/// </summary>
	public string? Reference { get; set; }

	/// <summary>
	/// Who opened the direct credit.
	/// </summary>
	public int? OpenedById { get; set; }

	public DateTime OpenedOn { get; set; }

	/// <summary>
	/// Who built the file.
	/// </summary>
	public int? FileMadeById { get; set; }

	/// <summary>
	/// Set together with FileMadeById once the file is built.
	/// </summary>
	public DateTime? FileMadeOn { get; set; }

	/// <summary>
	/// The name of the built file.
	/// </summary>
	public string? FileName { get; set; }

	/// <summary>
	/// The date the claims are to be processed.
	/// </summary>
	public DateTime? ProcessingDate { get; set; }

	public int? RanById { get; set; }

	/// <summary>
	/// Set together with RanById once the claims are run.
	/// </summary>
	public DateTime? RanOn { get; set; }

	/// <summary>
	/// How many remittances were sent along with the claims.
	/// </summary>
	public int? RemittancesSent { get; set; }

	/// <summary>
	/// The claims in this direct credit.
	/// </summary>
	public virtual ICollection<ServiceClaim> Claims { get; set; } = [];

	/// <summary>
	/// Where the direct credit is in its life.
	/// </summary>
	public DirectCreditStatus Status { get; set; }

	/// <summary>
	/// What to call it when someone needs a name for it.
	/// </summary>
	public string Title => Reference ?? "The open direct credit";
}
