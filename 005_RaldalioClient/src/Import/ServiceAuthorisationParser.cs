using System.Globalization;
using System.Text.RegularExpressions;

namespace Raldalio.Client.Import;

/// <summary>
/// Reads a funder's service authorisation into a <see cref="ServiceAuthorisationPdf"/>.
///
/// It refuses anything that is not one. A service agreement has a client details block
/// and a services table too — if the two documents were not checked apart, dropping an
/// agreement in would be turned into a live service line.
/// </summary>
public static class ServiceAuthorisationParser
{
    /// <summary>The document marker. Every authorisation carries it; no agreement does.</summary>
    private const string Header = "Service Authorisation";

    /// <summary>The services table has no visible grid — this line ends it.</summary>
    private const string TableTerminator = "Please note";

    /// <summary>
    /// The most vertical distance a description is allowed to run on for. Anything
    /// further down the page is not a continuation of the row above.
    /// </summary>
    private const double ContinuationGap = 20d;

    /// <summary>
    /// The block that holds the contact details the funder has on file for the client.
    /// </summary>
    private const string CommunicationLabel = "Communication Details:";

    // ── Contact details ───────────────────────────────────────────────────────────
    //
    // The contact details are read from the communication block, or failing that from
    // the first phone label that carries a value. The numbers themselves are found by
    // their shape, since the block may be flattened onto one line.

    /// <summary>Labels a phone number may stand against, tried in order.</summary>
    private static readonly string[] PhoneLabels =
    {
        "Mobile:", "Mobile Phone:", "Cell:", "Cell Phone:",
        "Phone:", "Telephone:", "Contact Number:", "Contact Phone:", "Home Phone:",
    };

    /// <summary>A phone number as the funder writes one — a leading 0, an area or mobile prefix, then the number.</summary>
    private static readonly Regex PhoneShape = new(
        @"(?<!\d)(0\d{1,2}[\s\-]?\d{3}[\s\-]?\d{3,4})(?!\d)", RegexOptions.Compiled);

    /// <summary>
    /// What a mobile is called where the block labels it.
    /// </summary>
    private static readonly string[] MobileWords = { "mobile", "cell", "txt", "text" };

    /// <summary>The columns a service authorisation is checked for before it is trusted.</summary>
    private static readonly string[] RequiredLabels =
    {
        "Purchase Order No:", "Provider Name:", "Client Details:", "Name:", "NHI:",
        "Date of Birth:", "Services:", "Service Description",
    };

    private static readonly Regex NhiShape = new(
        @"^[A-HJ-NP-Z]{3}[0-9]{2}(?:[0-9]{2}|[A-HJ-NP-Z]{2})$",
        RegexOptions.Compiled);

    /// <summary>Day-first dates.</summary>
    private static readonly string[] DateFormats = { "dd/MM/yyyy", "d/MM/yyyy", "dd/M/yyyy", "d/M/yyyy" };

    public static ServiceAuthorisationPdf Parse(IReadOnlyList<PdfRow> rows)
    {
        var result = new ServiceAuthorisationPdf();

        // Classification first: a service agreement carries a "Client Details:" title
        // and a services table, but never this header.
        var isAuthorisation = rows.Any(r =>
            r.Cells.Any(c => c.Text.StartsWith(Header, StringComparison.OrdinalIgnoreCase)));
        if (!isAuthorisation)
        {
            result.RejectionReason =
                "This file is not a Service Authorisation — it has no Service Authorisation header.";
            return result;
        }

        // The label check is a substring search across all the text joined together. "Name" is
        // also satisfied by "Provider Name", so it does not prove that each label stands on its
        // own.
        var flat = string.Join(" ", rows.SelectMany(r => r.Cells).Select(c => c.Text));
        result.MissingLabels = RequiredLabels.Where(l =>
            !flat.Contains(l.TrimEnd(':'), StringComparison.OrdinalIgnoreCase)).ToList();
        if (result.MissingLabels.Count > 0)
        {
            result.RejectionReason =
                $"This looks like a service authorisation but {result.MissingLabels.Count} " +
                $"expected field(s) are missing: {string.Join(", ", result.MissingLabels)}";
            return result;
        }

        result.IsServiceAuthorisation = true;

        result.PurchaseOrderNumber = Value(rows, "Purchase Order No:");
        // "Date:" is matched exactly against a row's first cell, so "Date of Birth:" is never
        // taken as the issue date.
        result.IssuedDate = Date(Value(rows, "Date:"));
        result.ClientName = Value(rows, "Name:");
        // A document that has been through OCR reads the NHI and the CSC number with
        // their rows swapped, so the row each number is printed against is not trustworthy.
        result.Nhi = NhiByShape(Value(rows, "NHI:"), Value(rows, "CSC Number:"));
        result.DateOfBirth = Date(Value(rows, "Date of Birth:"));
        result.Address = Value(rows, "Address:");
        result.CommunicationDetails = Value(rows, CommunicationLabel);
        // Only when there is no communication block do the phone labels get tried, in the order of
        // PhoneLabels. The first labelled value wins.
        ReadPhones(result, result.CommunicationDetails ?? FirstValue(rows, PhoneLabels));
        result.CscNumber = Value(rows, "CSC Number:");
        result.CscExpiry = Date(Value(rows, "CSC Expiry:"));
        result.ServiceCoordinator = Value(rows, "Service Coordinator:");
        result.SpaLevel = Value(rows, "SPA Level:");
        result.HostTier = Value(rows, "Host Tier:");

        result.Services = ReadServicesTable(rows);
        return result;
    }

    /// <summary>The first non-empty value found against any of the given labels.</summary>
    private static string? FirstValue(IReadOnlyList<PdfRow> rows, string[] labels)
    {
        foreach (var label in labels)
        {
            var value = Value(rows, label);
            if (value is not null && value.Length > 0)
                return value;
        }
        return null;
    }

    /// <summary>
    /// Read the phone number out of a line of contact details, which an authorisation may
    /// carry flattened onto one line where the labels no longer introduce the numbers.
    ///
    /// Read by shape rather than by label, and the first number on the line is the one
    /// taken. It is the mobile unless the text before it calls it a home or landline number.
    /// </summary>
    private static void ReadPhones(ServiceAuthorisationPdf result, string? line)
    {
        if (string.IsNullOrWhiteSpace(line)) return;

        var numbers = PhoneShape.Matches(line);
        result.NumbersOnThePage = numbers.Count;
        if (numbers.Count == 0) return;

        var first = numbers[0];
        var digits = first.Groups[1].Value.Trim();
        // The label is the text before the first number. In "Home 09 … Mobile 021 …" that label is
        // "home", and the mobile's own number is never reached.
        var label = line[..first.Index].ToLowerInvariant();

        // Where the block names the number, that is the whole of it.
        var mobile = label.Contains("home") || label.Contains("land");
        // If a mobile word appears anywhere before the number, it is filed as a mobile even when
        // "home" also appears there. A number with no label at all is taken as a mobile.
        if (MobileWords.Any(label.Contains) || !mobile)
            result.Mobile = digits;
        else
            result.HomePhone = digits;
    }

    /// <summary>
    /// The NHI among a set of candidates — read by shape and by checksum.
    ///
    /// A document that has been through OCR reads the NHI and the CSC number with their
    /// rows swapped, so the cell a label points at is not reliable. Each candidate is
    /// checked against the NHI shape — three letters, two digits, then two more digits
    /// or two letters — and among the shapes that match, the one that also satisfies the
    /// NHI check digit is the NHI. Failing that, the first candidate of the right shape
    /// is taken.
    /// </summary>
    public static string? NhiByShape(params string?[] candidates)
    {
        string? firstShaped = null;
        foreach (var cell in candidates)
        {
            // Spaces are stripped and the text is upper-cased, so "abc 1234" is tested as
            // "ABC1234".
            var text = (cell ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            if (text.Length == 0 || !NhiShape.IsMatch(text)) continue;

            // A candidate that passes the check digit wins at once. A shaped one that fails it is
            // kept only as the fallback.
            if (Raldalio.Core.Validation.NhiFormat.IsValid(text)) return text;
            firstShaped ??= text;
        }

        return firstShaped;
    }

    /// <summary>
    /// The value that follows <paramref name="label"/> — on the same row, or a hanging
    /// indent directly below it. The first hit wins (it is the client's own block).
    /// </summary>
    private static string? Value(IReadOnlyList<PdfRow> rows, string label)
    {
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // A label row needs a value cell beside it. A label standing alone on its row is
            // skipped, and the search carries on down the page.
            if (row.Cells.Count < 2) continue;
            if (!string.Equals(row.Cells[0].Text, label, StringComparison.OrdinalIgnoreCase)) continue;

            var valueX = row.Cells[1].X;
            var value = row.Cells[1].Text;

            // A value too long for its column wraps on its own line, hanging under the
            // one it belongs to. Take those too, while the indentation holds — the Address
            // in particular runs across two rows.
            for (var j = i + 1; j < rows.Count; j++)
            {
                var next = rows[j];
                if (next.Page != row.Page || next.Cells.Count != 1) break;
                // Continuation rows must hold one cell within 2 points of the value's x-position
                // and sit on the same page.
                if (Math.Abs(next.Cells[0].X - valueX) > 2d) break;
                value += ' ' + next.Cells[0].Text;
            }

            return !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;
        }
        return null;
    }

    // ── The services table ───────────────────────────────────────────────────────

    /// <summary>
    /// The service rows. The grid has no ruled lines, so columns are recovered from the
    /// x-position of the header cells: a word takes the column whose header starts at or
    /// before it.
    /// </summary>
    private static List<ServiceAuthorisationLine> ReadServicesTable(IReadOnlyList<PdfRow> rows)
    {
        var lines = new List<ServiceAuthorisationLine>();

        var headerIndex = -1;
        for (var i = 0; i < rows.Count; i++)
        {
            // The header is the first row holding this exact cell text. A "Service Description"
            // cell elsewhere on the page therefore counts too.
            if (rows[i].Cells.Any(c => c.Text.Equals("Service Description", StringComparison.OrdinalIgnoreCase)))
            {
                headerIndex = i;
                break;
            }
        }
        if (headerIndex < 0) return lines;

        var header = rows[headerIndex];

        // The rate column may be headed "Service Rate" or just "Rate", so both are tried.
        double? Col(string name) => header.Cells
            .Where(c => c.Text.StartsWith(name, StringComparison.OrdinalIgnoreCase))
            .Select(c => (double?)c.X).FirstOrDefault();

        // Columns whose header is absent are dropped, and the rest are sorted left to right.
        // AssignToColumns relies on that order.
        var bounds = new[]
        {
            ("description", Col("Service Description")),
            ("serviceId", Col("ServiceID")),
            ("units", Col("Units")),
            ("frequency", Col("Frequency")),
            ("rate", Col("Service Rate") ?? Col("Rate")
                ?? header.Cells.Where(c => c.Text.Trim().Equals("Service", StringComparison.OrdinalIgnoreCase))
                    .Select(c => (double?)c.X).FirstOrDefault()),
            ("start", Col("Start Date")),
            ("review", Col("Review Date")),
        }
        .Where(b => b.Item2 is not null)
        .Select(b => (Name: b.Item1, X: b.Item2!.Value))
        .OrderBy(b => b.X)
        .ToList();

        if (bounds.Count == 0) return lines;

        var previous = header.Y;
        var pageOfPrevious = header.Page;

        for (var i = headerIndex + 1; i < rows.Count; i++)
        {
            var row = rows[i];
            // The table may run onto the next page, but never skips a page. A row two or more
            // pages beyond the last anchor ends it.
            if (row.Page > pageOfPrevious + 1) break;

            // The table ends at its terminator; the rows after it are not services.
            if (row.Cells.Any(c => c.Text.StartsWith(TableTerminator, StringComparison.OrdinalIgnoreCase)))
                break;

            // A lone "Rate" cell is the second line of the rate column's header, not a row.
            if (row.Cells.Count == 1 && row.Cells[0].Text.Equals("Rate", StringComparison.OrdinalIgnoreCase))
                continue;

            var columns = AssignToColumns(row, bounds);
            columns.TryGetValue("serviceId", out var serviceCode);
            columns.TryGetValue("start", out var startText);
            columns.TryGetValue("review", out var reviewText);

            var start = Date(startText);
            var review = Date(reviewText);

            // A row is a service only if it has a code-shaped ServiceID and both dates parse.
            // Anything else is either a wrapped description or is dropped.
            if (!IsServiceCode(serviceCode) || start is null || review is null)
            {
                // A description too long for its column wraps onto a line of its own,
                // hanging under the one it belongs to. Such a line carries no service
                // code and sits on the same page, directly under the row it continues.
                if (lines.Count > 0 && string.IsNullOrWhiteSpace(serviceCode)
                    && row.Page == pageOfPrevious
                    && previous - row.Y <= ContinuationGap
                    && columns.TryGetValue("description", out var extra)
                    && !string.IsNullOrWhiteSpace(extra))
                {
                    lines[^1].Description = (lines[^1].Description + " " + extra).Trim();
                    previous = row.Y;
                }
                continue;
            }

            columns.TryGetValue("description", out var description);
            columns.TryGetValue("units", out var units);
            columns.TryGetValue("frequency", out var frequency);
            columns.TryGetValue("rate", out var rate);

            // A service row becomes the anchor that continuation lines are measured from.
            previous = row.Y;
            pageOfPrevious = row.Page;

            lines.Add(new ServiceAuthorisationLine
            {
                Description = description,
                ServiceId = serviceCode!.Trim().ToUpperInvariant(),
                Units = Decimal(units),
                Frequency = frequency,
                Rate = Decimal(rate),
                StartDate = start,
                ReviewDate = review,
            });
        }

        return lines;
    }

    /// <summary>
    /// The ServiceID cell of a real row is a code like SC01 or SC01-82 — letters, digits,
    /// sometimes a hyphen. That is what separates a service row from a wrapped half.
    /// </summary>
    private static bool IsServiceCode(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        var t = text.Trim();
        // Two to twenty characters of letters, digits or hyphens, with at least one letter.
        // "SC01-82" passes, while "2024" and "12.5" do not.
        if (t.Length is < 2 or > 20) return false;
        if (t.Contains(' ')) return false;
        var hasLetter = false;
        foreach (var c in t)
        {
            if (char.IsLetter(c)) hasLetter = true;
            else if (!char.IsDigit(c) && c != '-') return false;
        }
        return hasLetter;
    }

    /// <summary>
    /// Give each word of a row to the column its x-position falls under. A word takes the
    /// right-most column whose header starts at or to the left of it — a few points of slack
    /// absorb the gap a right aligned figure has between its own start and its header's.
    /// </summary>
    private static Dictionary<string, string> AssignToColumns(
        PdfRow row, IReadOnlyList<(string Name, double X)> bounds)
    {
        var cellsByColumn = new Dictionary<string, List<string>>();
        foreach (var word in row.Words)
        {
            // A word left of every header falls into the left-most column rather than being
            // dropped.
            var columnName = bounds[0].Name;
            for (var c = bounds.Count - 1; c >= 0; c--)
            {
                // With 3 points of slack, a word at x=97 still lands in a column whose header
                // starts at 100.
                if (word.X >= bounds[c].X - 3d)
                {
                    columnName = bounds[c].Name;
                    break;
                }
            }

            if (!cellsByColumn.TryGetValue(columnName, out var bucket))
                cellsByColumn[columnName] = bucket = new List<string>();
            bucket.Add(word.Text);
        }

        // Words keep their left-to-right order within each column, and are joined with single
        // spaces.
        return cellsByColumn.ToDictionary(kv => kv.Key,
            kv => string.Join(" ", kv.Value).Trim());
    }

    public static DateTime? Date(string? text)
        => string.IsNullOrWhiteSpace(text)
           || !DateTime.TryParseExact(text.Trim(), DateFormats, CultureInfo.InvariantCulture,
                  DateTimeStyles.None, out var d)
            ? null
            : d;

    public static decimal? Decimal(string? text)
        => string.IsNullOrWhiteSpace(text)
           || !decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d)
            ? null
            : d;
}
