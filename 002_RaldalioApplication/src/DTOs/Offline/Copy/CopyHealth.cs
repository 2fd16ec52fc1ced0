/*
 * Immutable health snapshot holding an optional primary disability, disability ids and names,
 * condition and allergy entries; each list defaults to an empty array when not initialised.
 */
namespace Raldalio.Application.DTOs.Offline.Copy;

public sealed record CopyHealth
{
	public int? PrimaryDisabilityId { get; init; }

	public string? PrimaryDisabilityName { get; init; }

	public IReadOnlyList<int> DisabilityIds { get; init; } =
		Array.Empty<int>();

	public IReadOnlyList<string> Disabilities { get; init; } =
		Array.Empty<string>();

	public IReadOnlyList<CopyHealthEntry> Conditions { get; init; } =
		Array.Empty<CopyHealthEntry>();

	public IReadOnlyList<CopyAllergy> Allergies { get; init; } =
		Array.Empty<CopyAllergy>();

	/// <summary>
	/// Stored apart from Allergies; nothing in the record ties this flag to whether that list is
	/// empty.
	/// </summary>
	public bool AllergiesNoneKnown { get; init; }
}
