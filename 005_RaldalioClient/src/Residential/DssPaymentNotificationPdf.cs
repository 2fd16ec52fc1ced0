using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client.Import;

namespace Raldalio.Client.Residential;

/// <summary>
/// Reads DSS payment notification PDFs - the header, the paid client lines and
/// the comments - into <see cref="RecordDssPaymentRequest"/>.
/// A client row is one PDF line, which is what draws the line between it and
/// the header and totals.
/// </summary>
public static partial class DssPaymentNotificationPdf
{
    /// <summary>
    /// Reads one payment notification PDF and adds it to <paramref name="into"/>.
    /// Header values already set are kept, so a later file only adds its
    /// clients and comments.
    /// </summary>
    public static void Read(Stream pdf, string fileName, RecordDssPaymentRequest into)
    {
        // Rows are parsed before the file name is recorded, so a parse that throws leaves the name
        // out of FileNames.
        Parse(ServiceAuthorisationPdfReader.Read(pdf), into);

        into.FileNames.Add(fileName);
    }

    /// <summary>Parses the lined-up rows in document order.</summary>
    public static void Parse(IReadOnlyList<PdfRow> rows, RecordDssPaymentRequest into)
    {
        var branchId = (string?)null;
        var branchName = (string?)null;
        // A fallback boundary for the surname/first-name split, used until a heading row carrying
        // "Surname" moves it.
        var firstNameX = 170d;
        var inComments = false;
        var comment = (DssPaymentComment?)null;

        foreach (var row in rows)
        {
            // Cells are joined with single spaces, so prefix tests and the comment pattern see one
            // flat line per PDF row.
            var text = string.Join(" ", row.Cells.Select(c => c.Text)).Trim();

            if (text.Length == 0)
            {
                continue;
            }

            // Everything after this heading is read as comments; no later row switches back to
            // header or client parsing.
            if (text.StartsWith("Comments relating to this payment notification", StringComparison.OrdinalIgnoreCase))
            {
                inComments = true;
                continue;
            }

            if (!inComments)
            {
                for (var i = 0; i < row.Cells.Count; i++)
                {
                    var label = row.Cells[i].Text.Trim();
                    // The value is the cell to the right of its label; a label in the last cell
                    // yields null and leaves the field unset.
                    var value = i + 1 < row.Cells.Count ? row.Cells[i + 1].Text.Trim() : null;

                    switch (label)
                    {
                        case "Region ID:":
                            // ??= keeps the first value seen across rows and files, so a repeated
                            // label never overwrites an earlier one.
                            into.RegionIdentifier ??= value;
                            break;
                        case "PN ID:":
                            into.PnId ??= value;
                            break;
                        case "Date:":
                            into.NotifiedOn ??= Day(value);
                            break;
                        case "From:":
                            into.PeriodStart ??= Day(value);
                            break;
                        case "To:":
                            into.PeriodEnd ??= Day(value);
                            break;
                        case "Contract Reference:":
                            into.ContractReference ??= value;
                            break;
                        case "Approved Total (incl GST):":
                            into.ApprovedTotal ??= Amount(value);
                            break;
                    }
                }

                // The column boundary between surname and first name, read off
                // the headings themselves.
                var firstName = row.Words.FirstOrDefault(w => w.Text == "First");

                // The heading row itself is never a client line, even when "First" is absent and
                // the boundary stays as it was.
                if (row.Words.Any(w => w.Text == "Surname"))
                {
                    if (firstName.Text is not null)
                    {
                        // Four points left of the "First" heading, so first names set slightly
                        // left of the heading still fall on its side.
                        firstNameX = firstName.X - 4;
                    }

                    continue;
                }

                if (text.StartsWith("Branch ID:", StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of four or more digits is taken as the branch ID; a line
                    // without one clears it to null.
                    branchId = Digits().Match(text) is { Success: true } digits ? digits.Value : null;

                    var at = text.IndexOf("Branch Name:", StringComparison.OrdinalIgnoreCase);
                    // Branch values carry forward to every paid line until the next Branch ID row
                    // replaces them.
                    branchName = at < 0 ? null : text[(at + "Branch Name:".Length)..].Trim();

                    continue;
                }

                if (PaidLine(row.Words, firstNameX, branchId, branchName) is { } paid)
                {
                    into.Paid.Add(paid);
                }

                // Header-section rows that are not client lines are dropped here, so they never
                // reach the comment logic.
                continue;
            }

            // A comment starts with its name and a colon; the lines after it
            // continue its text.
            if (PageNumber().IsMatch(text))
            {
                // A bare one- to three-digit line would otherwise be appended to the open
                // comment's text.
                continue; // the report's own page number line
            }

            if (CommentStart().Match(text) is { Success: true } start)
            {
                comment = new DssPaymentComment { Name = start.Groups[1].Value.Trim(), Text = start.Groups[2].Value.Trim() };
                into.Comments.Add(comment);
            }
            else if (comment is not null)
            {
                // A continuation line before any named comment has nowhere to go and is dropped.
                comment.Text = (comment.Text + " " + text).Trim();
            }
        }
    }

    static DssPaidLine? PaidLine(
        IReadOnlyList<PdfCell> words,
        double firstNameX,
        string? branchId,
        string? branchName)
    {
        // The NHI anchors the row - the name follows it, then the dates.
        int nhi = -1;

        for (var i = 0; i < words.Count; i++)
        {
            if (Nhi().IsMatch(words[i].Text))
            {
                nhi = i;
                break;
            }
        }

        if (nhi < 0)
        {
            return null;
        }

        var from = -1;

        for (var i = nhi + 1; i < words.Count; i++)
        {
            if (ShortDate().IsMatch(words[i].Text))
            {
                from = i;
                break;
            }
        }

        // The row needs from-date, to-date and a whole-number day count in that order; anything
        // else is not a client line.
        if (from < 0 || from + 2 >= words.Count || !int.TryParse(words[from + 2].Text, out var days))
        {
            return null;
        }

        // Cells that do not parse as amounts are skipped, so stray text among the figures does not
        // shift the positions.
        var amounts = words
            .Skip(from + 3)
            .Select(w => Amount(w.Text))
            .Where(v => v is not null)
            .Select(v => v!.Value)
            .ToList();

        // Four amounts are the least the row needs: contract rate, subsidy rate, supplement and
        // total.
        if (amounts.Count < 4)
        {
            return null;
        }

        // The name is every word between the NHI and the from-date; with from directly after the
        // NHI it is empty.
        var name = words.Skip(nhi + 1).Take(from - nhi - 1).ToList();

        // The contract rate leads; the subsidy rate, the supplement and the
        // total close the row.
        var contractRate = amounts[0];
        var subsidyRate = amounts[^3];

        // The word just before the NHI is taken as the DSS client ID; with the NHI first there is
        // none.
        var dssClientId = nhi > 0 ? words[nhi - 1].Text : null;

        return new DssPaidLine
        {
            BranchId = branchId,
            BranchName = branchName,
            DssClientId = dssClientId,
            Nhi = words[nhi].Text,
            Surname = Join(name.Where(w => w.X < firstNameX)),
            FirstName = Join(name.Where(w => w.X >= firstNameX)),
            FromDate = Day(words[from].Text),
            ToDate = Day(words[from + 1].Text),
            Days = days,
            ContractRate = contractRate,
            SubsidyRate = subsidyRate,

            // A fifth amount, where there is one, is the contribution total;
            // otherwise it is the difference of the rates.
            ContributionTotal = amounts.Count >= 5 ? amounts[^4] : contractRate - subsidyRate,
            Supplement = amounts[^2],
            Total = amounts[^1],
        };
    }

    static string? Join(IEnumerable<PdfCell> words)
    {
        var text = string.Join(" ", words.Select(w => w.Text)).Trim();
        return text.Length == 0 ? null : text;
    }

    // Day/month/year, with a two- or four-digit year.
    static DateTime? Day(string? value)
        => value is not null
            && DateTime.TryParseExact(
                value.Trim(),
                ["dd/MM/yyyy", "d/MM/yyyy", "dd/MM/yy", "d/MM/yy"],
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsed)
            ? parsed
            : null;

    /// <summary>
    /// "$1,234.50" becomes 1234.50; thousand separators and the dollar sign are removed before
    /// parsing.
    /// </summary>
    static decimal? Amount(string? value)
        => value is not null
           && decimal.TryParse(
               value.Trim().Replace("$", "").Replace(",", ""),
               NumberStyles.Number,
               CultureInfo.InvariantCulture,
               out var parsed)
            ? parsed
            : null;

    [GeneratedRegex(@"^[A-Z]{3}(\d{4}|\d{2}[A-Z]{2})$")]
    private static partial Regex Nhi();

    [GeneratedRegex(@"^\d{1,2}/\d{2}/\d{2,4}$")]
    private static partial Regex ShortDate();

    [GeneratedRegex(@"\d{4,}")]
    private static partial Regex Digits();

    [GeneratedRegex(@"^\d{1,3}$")]
    private static partial Regex PageNumber();

    /// <summary>
    /// The name must start with a capital and run at most five words before the colon, so ordinary
    /// sentences with a late colon stay continuations.
    /// </summary>
    [GeneratedRegex(@"^([A-Z][A-Za-z'\-]+(?: [A-Za-z'\-]+){0,4}):\s*(.+)$")]
    private static partial Regex CommentStart();
}
