using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Employees' pay rates, taken from PaySauce's Employee Details export. Each row is a
/// person under their External Reference, with the Payment rate beside it.
///
/// No rate, no estimate: a person the export gives no rate for is reported as such, and
/// nothing is filled in for them.
/// </summary>
public static class PaySauceEmployeeExport
{
	public enum Effect { New, Changed, Same, NoRate, NotFound }

	/// <summary>One person, and the rate PaySauce pays them. Rate is null where PaySauce
	/// has no figure for the person, which is not the same as having a rate of nothing.</summary>
	public sealed record Person(string Code, string Name, decimal? Rate);

	public const string CodeHeading = "External Reference";
	public const string RateHeading = "Payment rate";

	public static (IReadOnlyList<Person> People, string Error) Read(string csv)
	{
		var rows = Rows(csv ?? "");
		if (rows.Count == 0) return (Array.Empty<Person>(), "The file is empty.");

		var head = rows[0].Select(h => h.Trim()).ToList();
		int Column(string heading) => head.FindIndex(h => String.Equals(h, heading, StringComparison.OrdinalIgnoreCase));

		var code = Column(CodeHeading);
		var per = Column(RateHeading);
		var last = Column("Last Name");
		var first = Column("First Name");

		// Without these the file is not PaySauce's export at all, and saying so beats
		// importing a file of columns taken for fields of people.
		if (code < 0 || per < 0)
			return (Array.Empty<Person>(), $"This is not PaySauce's Employee Details export: it has no \"{CodeHeading}\" or no \"{RateHeading}\" column.");

		var people = new List<Person>();
		foreach (var row in rows.Skip(1))
		{
			// A short row reads as blank in its missing cells rather than failing, so a row cut
			// short before the reference is skipped.
			string Cell(int c) => c >= 0 && c < row.Count ? row[c].Trim() : "";
			var codeValue = Cell(code);

			// Blank reference: not a person.
			if (codeValue.Length == 0) continue;

			// A rate that is not a number is an error, not "no rate": the two are not the
			// same thing.
			var raw = Cell(per).Replace("$", "").Replace(",", "");
			decimal? rate = null;
			if (raw.Length > 0)
			{
				// Invariant culture with "$" and "," removed first, so "$1,234.50" reads as
				// 1234.50 whatever the machine's locale.
				if (!Decimal.TryParse(raw, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || !PayRates.Sane(value))
					return (Array.Empty<Person>(), $"The pay rate \"{Cell(per)}\" beside {Cell(code)} is not dollars an hour.");
				rate = value;
			}

			people.Add(new Person(Cell(code), (Cell(first) + " " + Cell(last)).Trim(), rate));
		}

		if (people.Count == 0) return (Array.Empty<Person>(), "The file names nobody.");

		// Two employees under one reference cannot both be paid at one rate, and one of
		// them would be paid at the other's.
		var repeated = people.GroupBy(p => p.Code, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
		if (repeated is not null)
			return (Array.Empty<Person>(), $"The file names {repeated.Key} more than once.");

		return (people, null);
	}

	/// <summary>
	/// What importing the export would do to a person's rate. This answers what it finds
	/// and does not touch it.
	///
	///   Changed  -- the export's rate is not the one held
	///   New      -- the export's rate, and the person held none at all
	///   Same     -- both, and the same one
	///   NoRate   -- the export names the employee and gives no rate to hold
	///   NotFound -- the export does not name the employee
	/// </summary>
	public static Effect EffectOf(bool found, decimal? held, decimal? exported)
	{
		if (!found) return Effect.NotFound;
		if (exported is null) return Effect.NoRate;
		// A held rate compared with an exported one: 25.00 and 25.0 are equal as decimals and come
		// out Same.
		return held is null ? Effect.New : held == exported ? Effect.Same : Effect.Changed;
	}

	// RFC 4180: a quoted cell may hold commas, doubled quotes and line breaks, and
	// splitting on either would put the next person's figures onto this one.
	internal static List<List<string>> Rows(string csv)
	{
		var rows = new List<List<string>>();
		var row = new List<string>();
		var cell = new StringBuilder();
		var quoted = false;
		// A byte order mark left on the front would become part of the first heading, and
		// "External Reference" would then not be found.
		var text = csv.TrimStart('\uFEFF');

		for (var i = 0; i < text.Length; i++)
		{
			var ch = text[i];
			if (quoted)
			{
				// Inside quotes a doubled quote is one literal quote; the pair is consumed so the
				// second does not close the cell.
				if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
				else if (ch == '"') quoted = false;
				else cell.Append(ch);
				continue;
			}
			if (ch == '"') { quoted = true; continue; }
			if (ch == ',') { row.Add(cell.ToString()); cell.Clear(); continue; }
			if (ch == '\n' || ch == '\r')
			{
				// CRLF is one line break, not two, so a Windows file does not yield an empty row
				// between every pair of people.
				if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				row.Add(cell.ToString());
				cell.Clear();
				// Rows whose every cell is empty, such as blank lines or a trailing newline, are
				// dropped and never reach the reader as people.
				if (row.Any(x => x.Length > 0)) rows.Add(row);
				row = new List<string>();
				continue;
			}
			cell.Append(ch);
		}
		// The last row may have no closing line break, so it is flushed here.
		row.Add(cell.ToString());
		if (row.Any(x => x.Length > 0)) rows.Add(row);
		return rows;
	}
}
