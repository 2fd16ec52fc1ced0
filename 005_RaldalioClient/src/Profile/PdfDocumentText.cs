namespace Raldalio.Client.Profile;

/// <summary>Reads the text out of a PDF, for the screens that act on a file rather than show it.</summary>
public static class PdfDocumentText
{
	public static string Read(byte[] bytes)
	{
		// Rows from the PDF reader become one line each, cells joined by two spaces so that the
		// zone search can strip spaces back out.
		using var stream = new MemoryStream( bytes );
		var rows = Raldalio.Client.Import.ServiceAuthorisationPdfReader.Read( stream );
		return string.Join( '\n', rows.Select( r => string.Join( "  ", r.Cells.Select( c => c.Text ) ) ) );
	}

	/// <summary>Whether what was read is text rather than the picture of text.</summary>
	public static bool HasText(string? text) =>
		text is not null && text.Count( char.IsLetter ) >= 40;
}
