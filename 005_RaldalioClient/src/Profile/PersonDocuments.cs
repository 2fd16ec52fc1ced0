using Raldalio.Application.DTOs.Documents;
using Raldalio.Core.Documents;
using Raldalio.Core.Time;

namespace Raldalio.Client.Profile;

/// <summary>
/// What the Documents tab of a person shows, kept from the screen so it can be decided on.
/// </summary>
public static class PersonDocuments
{
	public const string Category = "General";

	public const string EmptyTitle = "No documents on this record";

	/// <summary>
	/// The person's files, as the screen lists them: HR owned evidence, training certificates,
	/// and a profile photo stay on the tab that owns them.
	/// </summary>
	public static IReadOnlyList<PersonDocumentRow> Rows(IEnumerable<DocumentListDto> files, bool isStaff) =>
		[.. files
			.Where( f => ShowsOnDocuments( f.Category, isStaff ) )
			.OrderByDescending( f => f.UploadedAt )
			.Select( Row )];

	/// <summary>
	/// Whether a file of this category is shown on the Documents tab.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Without staff access nothing is withheld by category; with it, HR paperwork and training
	/// certificates are left to the tabs that own them.
	/// </para>
	/// </remarks>
	public static bool ShowsOnDocuments(string category, bool isStaff)
	{
		// A profile photo is hidden from everyone, staff or not.
		if (string.Equals( category, "ProfilePhoto", StringComparison.OrdinalIgnoreCase ))
			return false;

		// Staff see HR owned files and training certificates on their own tabs, so only non staff
		// see them here.
		return !isStaff || (!IsHrOwned( category ) && !DocumentCategories.IsTrainingCertificate( category ));
	}

	/// <summary>
	/// Whether removal is offered. A file can also be removed by the person who filed it.
	/// </summary>
	public static bool MayRemove(bool holdsRemoveKeys, PersonDocumentRow file) =>
		holdsRemoveKeys || file.Source.FiledByYou;

	/// <summary>
	/// Whether a file of this category belongs with Human resources rather than here.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Anything the platform marks sensitive belongs there, as does any HR paperwork heading.
	/// </para>
	/// </remarks>
	public static bool IsHrOwned(string? category) =>
		DocumentCategories.IsSensitive( category )
		|| HrCredentialFiles.Paperwork.Contains( category ?? string.Empty, StringComparer.OrdinalIgnoreCase );

	public static PersonDocumentRow Row(DocumentListDto file)
	{
		var kind = Kind( file.OriginalFileName, file.ContentType );
		// A size of zero or less shows no size, and SubLine then shows the kind alone.
		var size = file.FileSize > 0 ? Size( file.FileSize ) : string.Empty;
		// Upload time is converted to New Zealand time before it is formatted, so the date shown
		// can differ from the UTC date.
		var stamp = NzStamp.ToStamp( NzClock.ToNz( file.UploadedAt ), "d MMM yyyy" );

		return new PersonDocumentRow(
			file.Id,
			string.IsNullOrWhiteSpace( file.OriginalFileName ) ? "Document" : file.OriginalFileName,
			kind,
			size,
			file.UploadedAt,
			stamp,
			file.UploadedByName ?? string.Empty,
			file);
	}

	/// <summary>
	/// What the file is, from its extension.
	/// </summary>
	public static string Kind(string? fileName, string? contentType)
	{
		var extension = System.IO.Path.GetExtension( fileName ?? string.Empty ).ToLowerInvariant();

		// The extension decides first; the content type is only consulted when the extension is
		// unknown or missing.
		var kind = extension switch
		{
			".pdf" => "PDF",
			".doc" or ".docx" or ".odt" or ".rtf" => "Word",
			".xls" or ".xlsx" or ".xlsm" or ".xlsb" or ".ods" or ".csv" => "Spreadsheet",
			".ppt" or ".pptx" or ".odp" => "Slides",
			".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" or ".webp" or ".tif" or ".tiff" or ".heic" => "Image",
			".msg" or ".eml" => "Email",
			".txt" => "Text",
			_ => null,
		};

		if (kind is not null)
			return kind;

		// Only PDF and image types are recognised from the content type; anything else is "File".
		var type = contentType ?? string.Empty;

		if (type.Equals( "application/pdf", StringComparison.OrdinalIgnoreCase ))
			return "PDF";

		if (type.StartsWith( "image/", StringComparison.OrdinalIgnoreCase ))
			return "Image";

		return "File";
	}

	/// <summary>
	/// The size, at the scale a person would say it.
	/// </summary>
	public static string Size(long bytes) => bytes switch
	{
		<= 0 => string.Empty,
		< 1024 => $"{bytes} B",
		< 1024 * 1024 => $"{bytes / 1024.0:0} KB",
		_ => $"{bytes / 1024.0 / 1024.0:0.#} MB",
	};

	/// <summary>
	/// What a card shows beneath the name.
	/// </summary>
	public static string SubLine(PersonDocumentRow row) =>
		row.Size.Length > 0 ? row.Kind + " · " + row.Size : row.Kind;

	/// <summary>
	/// The note beneath the file list, which says what does belong here.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The two audiences are told different things.
	/// </para>
	/// </remarks>
	public static string Note(bool isStaff) =>
		isStaff
			? "Files held against this person. Credentials with an expiry, such as a visa, licence or police check, are on Human resources with their dates, not here."
			: "Files held against this person. Service authorisations and exits are on Services, beside their line; funding documents are on Funding. A file uploaded here is not attached to any service.";

	/// <summary>
	/// What the empty state asks, whether or not there is anything to add.
	/// </summary>
	public static string EmptyNote(bool canAdd) =>
		canAdd
			? "Press Add document to upload the first one. PDF, Word, spreadsheet and image files."
			: "Nothing has been uploaded for this person.";

	/// <summary>
	/// What the Add document button says it does, which differs by who is signed on.
	/// </summary>
	public static string AddTitle(bool isStaff) =>
		isStaff
			? "Upload a file held against this person. Credentials and employment paperwork are filed on Human resources."
			: "Upload a file held against this person, not a service authorisation, which is added on Services.";

	/// <summary>
	/// This should be kept in step with the extensions Kind recognises, though .xlsm, .xlsb, .ppt,
	/// .pptx and .odp are recognised yet not offered here.
	/// </summary>
	public const string Accept =
		".pdf,.doc,.docx,.odt,.rtf,.xls,.xlsx,.ods,.csv,.txt,.png,.jpg,.jpeg,.gif,.bmp,.webp,.tif,.tiff,.heic,.msg,.eml";
}
