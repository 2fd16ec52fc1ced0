using Raldalio.Application.DTOs.Documents;
using Raldalio.Client.Import;

namespace Raldalio.Client.Profile;

/// <summary>
/// Files that hold the same information being keyed on the payroll form: employment papers,
/// the form itself, and a passport.
/// </summary>
public static class PayrollFormFiles
{
	public static readonly IReadOnlyList<string> Headings = ["Employment", "PayrollForm", "Passport"];

	/// <summary>
	/// The person's files of the kinds that hold employment information, newest first, one group
	/// per filing of the form.
	/// </summary>
	public static IReadOnlyList<Group> From(IEnumerable<DocumentListDto> documents)
	{
		// Only files whose description is "From " followed by a reference are grouped; other files
		// of these categories are left out.
		var groups = new List<Group>();

		// References are compared ignoring case, so "From ab1" and "From AB1" fall into the same
		// filing.
		groups.AddRange( documents
			.Where( d => Headings.Contains( d.Category, StringComparer.OrdinalIgnoreCase )
				&& d.Description is { } reference && reference.StartsWith( FromWord, StringComparison.Ordinal ) && reference.Length > FromWord.Length )
			.GroupBy( d => d.Description![FromWord.Length..].Trim(), StringComparer.OrdinalIgnoreCase )
			.OrderByDescending( g => g.Max( d => d.UploadedAt ) )
			.Select( g => new Group( g.Key, [.. g.OrderBy( d => d.UploadedAt ).ThenBy( d => d.OriginalFileName, StringComparer.CurrentCulture )] ) ) );

		return groups;
	}

	private const string FromWord = "From ";

	/// <summary>One filing of the form, and the files attached to it.</summary>
	public sealed record Group(string Reference, IReadOnlyList<DocumentListDto> Files);
}
