namespace Raldalio.Client.Import;

/// <summary>
/// Reads a Payroll Information Form off its rows, as <see cref="PdfInput"/> positions them.
///
/// Each field is a label with its value printed beneath it, starting at the label's indent, so a
/// label takes the value from the first such cell in the rows just below it, and is left empty
/// where that cell is another label. Files attached to the page appear under a heading
/// ("Other attached files:") that is not a label at all.
/// </summary>
public static class PayrollFormParser
{
    private const string Header = "PAYROLL INFORMATION";

    /// <summary>
    /// Every field the form is supposed to carry. A file missing one of these is not taken for
    /// this form — it is reported, naming what is missing, rather than saved short of a field
    /// nobody then notices has no value.
    /// </summary>
    private static readonly string[] RequiredLabels =
    {
        "First Name", "Last Name", "Date of Birth", "Email Address",
        "Mobile Phone Number", "IRD Number", "Tax Code",
    };

    private const string NextOfKinHeading = "Next of Kin";
    private const string DocumentsHeading = "Upload Documents";
    /// <summary>
    /// Vertical reach below a label's row, in the same units as PdfRow.Y; Y falls going down the
    /// page.
    /// </summary>
    private const double ValueGap = 26;
    /// <summary>
    /// How far right of the label's start a value beneath it may begin.
    /// </summary>
    private const double IndentTolerance = 14;

    private static readonly string[] DateFormats = { "dd/MM/yyyy", "d/MM/yyyy", "dd/M/yyyy", "d/M/yyyy" };

    public static PayrollFormPdf? Parse(IReadOnlyList<PdfRow> rows)
    {
        var form = new PayrollFormPdf();

        // Any cell starting with the heading will do, so a heading with more words after it on the
        // same cell still counts.
        var isForm = rows.Any(r => r.Cells.Any(c => c.Text.StartsWith(Header, StringComparison.OrdinalIgnoreCase)));
        if (!isForm)
        {
            form.RejectionReason = "This file is not a Payroll Information Form — it has no payroll heading.";
            return form;
        }

        // A label counts as present if its text appears anywhere, even inside a longer label or a
        // value, so this check is looser than the field lookups below.
        var flat = string.Join(" ", rows.SelectMany(r => r.Cells).Select(c => c.Text));
        form.MissingLabels = RequiredLabels
            .Where(label => !flat.Contains(label, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // A form missing a required label is rejected whole; none of its fields are read.
        if (form.MissingLabels.Count > 0)
        {
            form.RejectionReason = $"This looks like a payroll form but {form.MissingLabels.Count} "
                + $"expected field(s) are missing: {string.Join(", ", form.MissingLabels)}";
            return form;
        }
        form.IsPayrollForm = true;

        // The next-of-kin block repeats "First Name" and "Last Name", so anything searched for
        // after the first of those would land in it. Each block is searched on its own.
        var kinHeading = FindHeading(rows, NextOfKinHeading);
        var docsHeading = FindHeading(rows, DocumentsHeading);
        // With no kin heading the main area runs to the documents heading, or else to the end of
        // the page.
        var mainArea = new Scope(rows, 0, kinHeading ?? docsHeading ?? rows.Count);
        // The kin area starts at its own heading row and stops at the documents heading if there
        // is one.
        var kinArea = kinHeading is null ? null : new Scope(rows, kinHeading.Value, docsHeading ?? rows.Count);

        form.Title = mainArea.Value("Title");
        form.FirstName = mainArea.Value("First Name");
        form.LastName = mainArea.Value("Last Name");
        form.PreferredName = mainArea.Value("Preferred Name if Different from above");
        // A date that fits none of the formats becomes null, just as a blank one does.
        form.DateOfBirth = Date(mainArea.Value("Date of Birth"));
        form.StreetAddress = mainArea.Value("Street address");
        form.Suburb = mainArea.Value("Suburb");
        form.City = mainArea.Value("City");
        form.Postcode = mainArea.Value("Postcode");
        form.Email = mainArea.Value("Email Address");
        form.Mobile = mainArea.Value("Mobile Phone Number");
        form.HomePhone = mainArea.Value("Home Phone Number");
        form.ResidencyStatus = mainArea.Value("Residency Status");
        form.Languages = mainArea.Value("What languages can you have a fluent conversation in?");
        form.Ethnicity = mainArea.Value("Ethnicity");
        form.IrdNumber = mainArea.Value("IRD Number");
        form.TaxCode = mainArea.Value("Tax Code");
        form.BankName = mainArea.Value("Bank Name");
        form.AccountNumber = mainArea.Value("Account Number");
        form.LicenceType = mainArea.Value("Licence Type");
        form.LicenceNumber = mainArea.Value("Drivers Licence Number");
        form.LicenceExpiry = Date(mainArea.Value("Licence Expiry Date"));

        if (kinArea is not null)
        {
            form.NextOfKin = new PayrollNextOfKin
            {
                FirstName = kinArea.Value("First Name"),
                LastName = kinArea.Value("Last Name"),
                Relationship = kinArea.Value("Relationship"),
                StreetAddress = kinArea.Value("Street address"),
                Suburb = kinArea.Value("Suburb"),
                City = kinArea.Value("City"),
                Postcode = kinArea.Value("Postcode"),
                Phone = kinArea.Value("Next of Kin Phone Number"),
                AlternativeContact = kinArea.Value("Emergency/Alternative Contact Number"),
            };
        }

        // Searched over every row, not just one area, and only the first matching row is used.
        form.AttachedFiles = ReadAttachments(rows);
        return form;
    }

    /// <summary>
    /// "Title*" and "Date of Birth?" are labels; "Mr" and "In English ok" are values. The marker
    /// is the difference.
    /// </summary>
    private static bool IsALabel(string text) => text.TrimEnd().EndsWith('*') || text.TrimEnd().EndsWith('?');

    /// <summary>The row a section's heading sits in. Label matching is per-scope so a repeated label does not bleed across sections.</summary>
    private static int? FindHeading(IReadOnlyList<PdfRow> rows, string heading)
    {
        for (int i = 0; i < rows.Count; i++)
            if (rows[i].Cells.Any(c => c.Text.Trim().Equals(heading, StringComparison.OrdinalIgnoreCase)))
                return i;
        return null;
    }

    /// <summary>"Other attached files:" is a heading followed by the files, comma-separated.</summary>
    private static List<string> ReadAttachments(IReadOnlyList<PdfRow> rows)
    {
        foreach (var row in rows)
        {
            var text = string.Join(" ", row.Cells.Select(c => c.Text));
            var at = text.IndexOf("Other attached files:", StringComparison.OrdinalIgnoreCase);
            // Only text after the heading on the same row is read; files that wrap onto the next
            // row are not picked up.
            if (at >= 0)
                return text[(at + "Other attached files:".Length)..]
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Where(f => f.Length > 0).ToList();
        }
        return new List<string>();
    }

    /// <summary>
    /// Day-first formats only, read in the invariant culture, so 03/04/2001 is 3 April; a value
    /// with a time or two-digit year is null.
    /// </summary>
    private static DateTime? Date(string? value)
        => string.IsNullOrWhiteSpace(value)
           || !DateTime.TryParseExact(value.Trim(), DateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d)
            ? (DateTime?)null
            : d;

    /// <summary>
    /// A band of rows, searched label-to-value. The value belongs to the label's cell and is the
    /// first cell in the rows within <see cref="ValueGap"/> beneath it that starts at the label's
    /// indent, give or take <see cref="IndentTolerance"/>.
    /// </summary>
    private sealed class Scope
    {
        private readonly IReadOnlyList<PdfRow> _rows;
        private readonly int _from;
        private readonly int _to;

        public Scope(IReadOnlyList<PdfRow> rows, int from, int to)
        {
            _rows = rows;
            _from = from;
            _to = to;
        }

        public string? Value(string label)
        {
            for (int r = _from; r < _to; r++)
            {
                if (!Find(_rows[r].Cells, c => Matches(c.Text, label), out var cell)) continue;

                // Stops at the first row further than ValueGap below the label, or at the scope's
                // end, so a value is never taken from another area.
                for (int below = r + 1; below < _to && _rows[below].Y > _rows[r].Y - ValueGap; below++)
                    if (Find(_rows[below].Cells, c => c.X >= cell.X - 2 && c.X <= cell.X + IndentTolerance, out var wrapped))
                        return IsALabel(wrapped.Text) ? null : wrapped.Text.Trim() is { Length: > 0 } t ? t : null;
                // Only the first row that holds the label is tried; a later row with the same
                // label is never reached.
                return null;
            }
            return null;
        }

        private static bool Find(IReadOnlyList<PdfCell> cells, System.Func<PdfCell, bool> match, out PdfCell found)
        {
            foreach (var cell in cells)
                if (match(cell)) { found = cell; return true; }
            found = default;
            return false;
        }

        /// <summary>The label's own cell, and not a longer one that merely starts with it.</summary>
        private static bool Matches(string cell, string label)
            => cell.StartsWith(label, StringComparison.OrdinalIgnoreCase)
               && (cell.Length == label.Length || !char.IsLetterOrDigit(cell[label.Length]));
    }
}
