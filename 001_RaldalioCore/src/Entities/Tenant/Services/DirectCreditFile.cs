namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// A record of a direct credit file that was created for a direct credit.
/// </summary>
public class DirectCreditFile
{
	public int Id { get; set; }

	/// <summary>
	/// The direct credit the file was made for.
	/// </summary>
	public int DirectCreditId { get; set; }

	/// <summary>
	/// The file's name in the export folder.
	/// </summary>
	public string FileName { get; set; } = string.Empty;

	/// <summary>
	/// A hash of the set of claims the file was made from.
	/// </summary>
	public string ClaimSetHash { get; set; } = string.Empty;

	public DateTime MadeOn { get; set; }

	public int? MadeById { get; set; }
}
