using System.Text.RegularExpressions;

namespace Raldalio.Client.Profile;

/// <summary>
/// The photo page of a passport, read from its machine readable zone.
/// </summary>
public sealed record PassportZone(
	string Number,
	string Nationality,
	string Surname,
	string GivenNames,
	DateTime? DateOfBirth,
	DateTime? Expires,
	string IssuingState = "");

/// <summary>
/// Reads the two lines of text printed along the foot of a passport's data page.
/// </summary>
public static class PassportMrz
{
	private static readonly Regex Line1 = new(
		@"^P[A-Z<][A-Z<]{3}[A-Z<]{30,}$", RegexOptions.Compiled);

	private static readonly Regex Line2 = new(
		@"^[A-Z0-9<]{9}[0-9<][A-Z<]{3}[0-9<]{6}[0-9<][MFX<][0-9<]{6}[0-9<]", RegexOptions.Compiled);

	/// <summary>
	/// The MRZ found in <paramref name="text"/>, or null when there is none.
	/// </summary>
	public static PassportZone? Find(string? text)
	{
		// Empty or blank text has no zone to find, so the split below is skipped.
		if (string.IsNullOrWhiteSpace( text ))
			return null;

		// Every line is stripped of spaces and read in upper case before matching, so a zone
		// spread out by PDF extraction still measures 44 characters; anything shorter than 40
		// cannot be a zone line.
		var lines = text
			.Split( '\n' )
			.Select( Normalise )
			.Where( l => l.Length >= 40 )
			.ToList();

		// The first line must be directly followed by the second; a pair that fails its check
		// digit lets the search go on to later lines.
		for (var i = 0; i < lines.Count - 1; i++)
		{
			if (!Line1.IsMatch( lines[i] ) || !Line2.IsMatch( lines[i + 1] ))
				continue;

			var read = Read( lines[i], lines[i + 1] );
			if (read is not null)
				return read;
		}

		return null;
	}

	private static PassportZone? Read(string first, string second)
	{
		// The document number carries its own check digit; a zone that fails it is not read.
		var checkable = second.Substring( 0, 9 );

		if (!Checks( checkable, second[9] ))
			return null;

		// Skips the "P", the type letter and the three letter issuing state, so names start at
		// index 5.
		var names = first.Substring( "P<".Length + 3 ).Split( "<<", 2 );

		var surname = names[0].Replace( '<', ' ' ).Trim();
		var given = names.Length > 1
			? names[1].Replace( '<', ' ' ).Trim()
			: string.Empty;

		// A trailing run of K left after the names is filler, not part of them.
		given = Regex.Replace( given, @"\s+K*\s*$", string.Empty ).Trim();
		// Joins the spaces left from single filler signs between given names into one.
		given = Regex.Replace( given, @"\s{2,}", " " );

		return new PassportZone(
			Number: checkable.Replace( "<", string.Empty ),
			Nationality: second.Substring( 10, 3 ).Replace( "<", string.Empty ),
			Surname: surname,
			GivenNames: given,
			DateOfBirth: Checks( second.Substring( 13, 6 ), second[19] ) ? Date( second.Substring( 13, 6 ), birth: true ) : null,
			Expires: Checks( second.Substring( 21, 6 ), second[27] ) ? Date( second.Substring( 21, 6 ), birth: false ) : null,
			IssuingState: first.Substring( 2, 3 ).Replace( "<", string.Empty ));
	}

	/// <summary>
	/// Guillemets and full width brackets that OCR or fonts put in place of filler are mapped back
	/// to '&lt;' before spaces are removed.
	/// </summary>
	private static string Normalise(string line) => Regex
		.Replace( line.Trim().ToUpperInvariant().Replace( "«", "<<" ).Replace( "‹", "<" ).Replace( "＜", "<" ), @"\s+", string.Empty );

	/// <summary>The ICAO 9303 check, weights 7, 3, 1 around the ring, mod 10.</summary>
	public static bool Checks(string field, char check)
	{
		if (!char.IsDigit( check ))
			return false;

		int[] weights = [7, 3, 1];
		var sum = 0;

		for (var i = 0; i < field.Length; i++)
		{
			// Digits count as themselves, letters A to Z as 10 to 35, filler as 0; any other
			// character fails the check.
			var value = field[i] switch
			{
				>= '0' and <= '9' => field[i] - '0',
				>= 'A' and <= 'Z' => field[i] - 'A' + 10,
				'<' => 0,
				_ => -1,
			};

			if (value < 0)
				return false;

			// For example "L898902C3" sums to 171, so its check digit is 1.
			sum += value * weights[i % 3];
		}

		// The check must be a digit; a filler in the check position is rejected above.
		return sum % 10 == check - '0';
	}

	/// <summary>
	/// Two digit years are windowed the way a printed date is read: forward for an expiry,
	/// which never predates today, and back for a birth date, which can.
	/// </summary>
	private static DateTime? Date(string yymmdd, bool birth)
	{
		if (!int.TryParse( yymmdd[..2], out var year )
			|| !int.TryParse( yymmdd[2..4], out var month )
			|| !int.TryParse( yymmdd[4..], out var day ))
		{
			return null;
		}

		// With today in 2025 the pivot is 25: a birth year of 30 reads as 1930, 20 as 2020; an
		// expiry of 30 always reads as 2030.
		var pivot = DateTime.Today.Year % 100;
		var century = birth && year > pivot ? 1900 : 2000;
		year += century;

		// The century is applied before this test so that 29 February is judged in the right year.
		if (month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth( year, month ))
			return null;

		return new DateTime( year, month, day );
	}
}
