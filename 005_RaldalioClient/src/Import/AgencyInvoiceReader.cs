using System.Linq;
using System.Text.RegularExpressions;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;

namespace Raldalio.Client.Import;

/// <summary>
/// Reads an agency's invoice (or attendance truth) PDF - the yardstick an agency
/// bills by - and reduces it to the shifts worked, so a provider can check a
/// claim against it.
///
/// These PDFs have no reliable ruling lines (a borderless table), so the rows are
/// read positionally through <see cref="ServiceAuthorisationPdfReader"/>, then
/// handed to <see cref="Read(System.Collections.Generic.IReadOnlyList{(int Page,
/// string Text)})"/> — a pure text step, which is what is tested.
/// </summary>
public static partial class AgencyInvoiceReader
{
    /// <summary>Read an invoice PDF; an unreadable file yields "nothing", never an exception.</summary>
    public static AgencyInvoiceReading Read(Stream pdf)
    {
        // Any failure while reading the PDF, including a damaged or non-PDF stream, becomes
        // Nothing; no partial lines are kept.
        try
        {
            var lines = ServiceAuthorisationPdfReader
                .Read(pdf)
                .Select(r => (r.Page, string.Join("  ", r.Cells.Select(c => c.Text.Trim()))))
                .ToList();
            return Read(lines);
        }
        catch (Exception)
        {
            return AgencyInvoiceReading.Nothing;
        }
    }

    /// <summary>Reduce the lines of an invoice (in page order) to its shifts.</summary>
    public static AgencyInvoiceReading Read(IReadOnlyList<(int Page, string Text)> lines)
    {
        var text = lines.Select(l => l.Text).ToList();
        // Text is built before the empty check, but an empty input returns Nothing with no text at
        // all.
        if (lines.Count == 0) return AgencyInvoiceReading.Nothing;

        // The per-client weekly review worksheet: a Day / Date / Start / Finish / hours
        // sheet with AM/PM times, a Personnel line per worker.
        if (text.Any(t => DailyHeader().IsMatch(t))) return Daily(lines, text);

        // The timesheet that supports the worksheet: Work Date / Start Time / End Time /
        // Attendance Type, a Payee Name line per person, one line per attendance. Read
        // those under the payee's own name, which is checked against the candidates the
        // sheet lists.
        //
        // **Only "Normal" attendance is read** – nothing else is a shift. An attendance
        // type that is not Normal is still a worked span, and upholding the claim while
        // ignoring them would read a service hour short; they are held back and named,
        // so none goes quietly.
        if (text.Any(t => AttendanceHeader().IsMatch(t))) return Attendance(lines, text);

        // A coded sheet: dated lines that carry a CGL or SO code.
        if (text.Any(t => DateLine().IsMatch(t) && Code().IsMatch(t))) return Coded(lines, text);

        // A schedule or a timesheet of another shape: its text kept, no shifts.
        return AgencyInvoiceReading.Nothing with { Text = text };
    }

    // ------------------------------------------------------------ the worksheet

    private static AgencyInvoiceReading Daily(
        IReadOnlyList<(int Page, string Text)> lines,
        List<string> text)
    {
        var found = new List<AgencyInvoiceLine>();

        // Who these shifts are for: the Personnel line on the shift's page.
        var worker = new Dictionary<int, string?>();
        foreach (var (page, line) in lines)
        {
            var match = Personnel().Match(line);
            // A later Personnel line on the same page replaces an earlier one; rows on a page
            // without one carry no name.
            if (match.Success)
                worker[page] = match.Groups["p"].Value.Trim();
        }

        foreach (var (page, line) in lines)
        {
            var match = DailyRow().Match(line);
            // A row with a day name but a date that is not d/M/yyyy is passed over rather than
            // failing the sheet.
            if (!match.Success || !TryDate(match.Groups["d"].Value, out var day))
                continue;

            // The first and last AM/PM times on the row are the shift's Start and End.
            var times = AmPm().Matches(match.Groups["rest"].Value)
                .Select(t => TryClock(t.Value))
                .Where(t => t != null)
                .Select(t => t!.Value)
                .ToList();
            if (times.Count < 2) continue;

            // With one or more times between them, the middle ones are ignored; a single time on
            // the row gives no shift.
            found.Add(Span(day, times[0], times[^1], worker.GetValueOrDefault(page)));
        }

        // A sheet with a recognised header but no readable rows reports layout Nothing, while
        // still carrying its text.
        return new AgencyInvoiceReading(
            found.Count > 0 ? AgencyInvoiceLayout.Worksheet : AgencyInvoiceLayout.Nothing,
            found,
            [],
            text);
    }

    // ------------------------------------------------------------ the timesheet

    private static AgencyInvoiceReading Attendance(
        IReadOnlyList<(int Page, string Text)> lines,
        List<string> text)
    {
        // Who these lines are for: the candidates named between the column header and
        // the Sub Total. A line is matched to a candidate by the name it carries.
        var named = new List<string>();
        var inList = false;

        foreach (var (_, line) in lines)
        {
            if (CandidateHeader().IsMatch(line)) { inList = true; continue; }
            if (!inList) continue;
            // Only the first candidate block is read; the list stops at the first Sub Total after
            // the header.
            if (SubTotal().IsMatch(line)) break;

            named.Add(line);
        }

        // The words of the names, so both ways of writing a name - given name first or
        // surname first - match the rows under it.
        var names = named.SelectMany(Words).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var found = new List<AgencyInvoiceLine>();
        var skipped = new List<string>();

        // Whose attendance this is, from the "Payee Name" line above its rows.
        string? payee = null;
        int? payeePage = null;

        foreach (var (page, line) in lines)
        {
            // The payee is cleared at each page break, so rows on a page without its own Payee
            // Name line are read with no name rather than the previous page's.
            if (payeePage != page)                       // a new page carries its own
            { payeePage = page; payee = null; }

            var named1 = PayeeName().Match(line);
            if (named1.Success)
            {
                payee = named1.Groups["p"].Value.Trim();
                continue;
            }

            var match = AttendanceRow().Match(line);
            if (!match.Success || !TryDate(match.Groups["d"].Value, out var day)) continue;

            var start = TryClock(match.Groups["s"].Value);
            var end = TryClock(match.Groups["e"].Value);
            if (start is null || end is null) continue;

            var shift = Span(day, start.Value, end.Value, payee);
            var type = match.Groups["t"].Value.Trim();

            // With no payee or no candidate list, every row counts as the payee's. Otherwise each
            // word of the payee (of two letters or more) must appear among the candidates' words,
            // in any order, so "Smith, Jane" matches "Jane Smith".
            var mine = payee is null || names.Count == 0 || Words(payee).All(names.Contains);

            // Only a "Normal" attendance is a shift; anything else is carried, and named,
            // rather than uphold the claim against an attendance the claimant did not bill
            // and silently give up a claimed service hour.
            if (string.Equals(type, "Normal", StringComparison.OrdinalIgnoreCase) && mine)
                found.Add(shift);
            else
            {
                var prefix = payee is { Length: > 0 } ? payee + ", " : string.Empty;
                skipped.Add(
                    $"Skipped: {prefix}{AgencyInvoiceRules.Day(shift.Start)}, " +
                    $"{AgencyInvoiceRules.Times(shift.Start, shift.End)}, attendance type " +
                    $"\"{type}\".{(mine
                        ? " Only Normal attendance is matched."
                        : " Only Normal attendance is matched, and this timesheet is not on the invoice's lines.")}");
            }
        }

        return new AgencyInvoiceReading(
            found.Count > 0 ? AgencyInvoiceLayout.AttendanceTruth : AgencyInvoiceLayout.Nothing,
            found, skipped, text);
    }

    // ---------------------------------------------------- the coded sheet (OCR)

    private static AgencyInvoiceReading Coded(
        IReadOnlyList<(int Page, string Text)> lines,
        List<string> text)
    {
        // Join the lines the sheet wraps across, so each shift falls on one.
        var wrapped = new List<string>();
        foreach (var (_, line) in lines)
        {
            if (DateLine().IsMatch(line))
            {
                wrapped.Add(line);
                continue;
            }
            if (wrapped.Count == 0)
                continue;
            var last = wrapped[^1];
            // A row already holding two 24-hour clocks has its Start and Finish, so later lines
            // are no longer glued to it; footer lines are never glued, which keeps totals out of a
            // shift.
            if (last is not null &&
                !Footer().IsMatch(line) &&
                Clock24().Matches(last).Count < 2)
                wrapped[^1] = last + "  " + line;
        }

        var found = new List<(AgencyInvoiceLine Span, bool Coded)>();
        var skipped = 0;
        foreach (var w in wrapped)
        {
            // Travel, kilometre and errand lines are counted, not read, so the note below can say
            // they were left out without listing each.
            if (NotAShift().IsMatch(w)) { skipped++; continue; }
            if (!TryDate(DateLine().Match(w).Groups["d"].Value, out var day)) continue;

            var clocks = Clock24().Matches(w)
                .Select(t => TryClock(t.Value))
                .Where(t => t != null)
                .Select(t => t!.Value)
                .Take(2)                                   // the shift's Start and Finish
                .ToList();
            if (clocks.Count < 2) continue;

            // A sleepover: an SO code, or the word itself on the line.
            var code = Code().Match(w);
            // The && binds before ||, so the word "sleepover" marks the line even with a CGL code
            // or no code at all.
            var coded = code.Success && code.Value.StartsWith("SO", StringComparison.OrdinalIgnoreCase)
                        || w.Contains("sleepover", StringComparison.OrdinalIgnoreCase);

            // The person's name follows the code.
            string? named;
            // The name is looked for only after the code, up to the first digit; a line without a
            // code carries no name.
            if (code.Success &&
                CodedPerson().Match(w[(code.Index + code.Length)..]) is { Success: true } p)
                named = p.Groups["p"].Value.Trim();
            else
                named = null;

            found.Add((Span(day, clocks[0], clocks[1], named), coded));
        }

        // In order of start, so back-to-back shifts sit together.
        var ordered = found.OrderBy(s => s.Span.Start).ToList();
        var merged = new List<AgencyInvoiceLine>();
        var mergedCoded = false;
        foreach (var (span, coded) in ordered)
        {
            if (merged.Count > 0)
            {
                var last = merged[^1];
                // A shift running on into a sleepover: one shift. Only the same person's
                // shifts are joined - somebody else's sleepover is never read as whoever
                // is nearby.
                if (last.End == span.Start && (coded || mergedCoded) &&
                    (last.Person is null || span.Person is null ||
                     string.Equals(last.Person, span.Person, StringComparison.OrdinalIgnoreCase)))
                {
                    // The earlier name wins; the later one fills in only when the first was
                    // unnamed.
                    merged[^1] = last with { End = span.End, Sleepover = true, Person = last.Person ?? span.Person };
                    // The flag follows the newest piece, so a chain only keeps growing while its
                    // latest span or the next one is coded.
                    mergedCoded = coded;
                    continue;
                }
            }
            merged.Add(coded ? span with { Sleepover = true } : span);
            mergedCoded = coded;
        }

        var note = skipped > 0
            ? new[] { "Left out, as they are not shifts: travel time, kilometres and errands lines. They stay on the claim's amount." }
            : Array.Empty<string>();

        return new AgencyInvoiceReading(
            merged.Count > 0 ? AgencyInvoiceLayout.CodedAttendanceTruth : AgencyInvoiceLayout.Nothing,
            merged, note, text);
    }

    private static AgencyInvoiceLine Span(DateTime day, TimeSpan start, TimeSpan end, string? person)
    {
        var starts = day.Date + start;
        var finish = day.Date + end;
        // An end at or before the start is taken as past midnight: 22:00 to 06:00 on 4/1 gives 4/1
        // 22:00 to 5/1 06:00. Equal times therefore read as a full 24 hours.
        if (finish <= starts) finish = finish.AddDays(1);        // an overnight
        return new AgencyInvoiceLine(starts, finish, string.IsNullOrWhiteSpace(person) ? null : person, false);
    }

    private static bool TryDate(string text, out DateTime day) =>
        DateTime.TryParseExact(
            text.Trim(),
            ["d/M/yyyy", "dd/MM/yyyy"],
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None,
            out day);

    /// <summary>A clock as the time field reads it, or one with am/pm: "7:00am".</summary>
    private static TimeSpan? TryClock(string text)
    {
        // Spaces are removed and the case lowered, so "7:00 AM" becomes "7:00am" before either
        // parse; the time field's own format is tried first.
        var raw = text.Trim().ToLowerInvariant().Replace(" ", string.Empty);

        if (TimeFieldText.TryParse(raw, out var clock))
            return clock;

        // Both "h" and "hh" are offered so "7:00am" and "07:00am" both parse.
        return DateTime.TryParseExact(
            raw,
            ["h:mmtt", "hh:mmtt"],
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None,
            out var stamp)
               ? stamp.TimeOfDay
               : null;
    }

    /// <summary>The words of a name, single letters left out.</summary>
    private static IEnumerable<string> Words(string text) =>
        Regex.Split(text, @"[^A-Za-z'\-]+").Where(w => w.Length > 1);

    // ----------------------------------------------------------------- patterns

    [GeneratedRegex(@"^\s*Day\s+Date\s+Start\b.*\bFinish\b", RegexOptions.IgnoreCase)]
    private static partial Regex DailyHeader();

    // "Monday  4/1/2027  7:00 am ..."
    [GeneratedRegex(@"^\s*(?:Mon|Tues|Wednes|Thurs|Fri|Satur|Sun)day\s+(?<d>\d{1,2}/\d{1,2}/\d{4})(?<rest>.*)$", RegexOptions.IgnoreCase)]
    private static partial Regex DailyRow();

    // A clock with am/pm: "7:00 am", "3:30pm".
    [GeneratedRegex(@"\b\d{1,2}:\d{2}\s*[ap]m\b", RegexOptions.IgnoreCase)]
    private static partial Regex AmPm();

    /// <summary>
    /// The name stops at the first run of two or more spaces, which is where the next cell begins
    /// once cells are joined.
    /// </summary>
    [GeneratedRegex(@"^\s*Personnel:\s*(?<p>.+?)(?:\s{2,}|$)", RegexOptions.IgnoreCase)]
    private static partial Regex Personnel();

    // The timesheet: "Work Date  Start Time  End Time  Attendance Type", then rows.
    [GeneratedRegex(@"\bWork Date\b.*\bAttendance Type\b", RegexOptions.IgnoreCase)]
    private static partial Regex AttendanceHeader();

    [GeneratedRegex(@"^\s*Cost Centre\s+Candidate\b", RegexOptions.IgnoreCase)]
    private static partial Regex CandidateHeader();

    [GeneratedRegex(@"^\s*Sub\s*Total\b", RegexOptions.IgnoreCase)]
    private static partial Regex SubTotal();

    [GeneratedRegex(@"\bPayee Name\s+(?<p>.+?)\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex PayeeName();

    // One attendance: its Work Date, Start Time, End Time, Attendance Type, Quantity (Hrs)
    // and Total. The \s+ runs tolerate the multiple spaces the columns sit at.
    [GeneratedRegex(@"^\s*(?<d>\d{1,2}/\d{1,2}/\d{4})\s+(?<s>\d{1,2}:\d{2})\s+(?<e>\d{1,2}:\d{2})\s+(?<t>.+?)\s+\d+\.\d{2}\s+\d+\.\d{2}\s*$")]
    private static partial Regex AttendanceRow();

    // A dated line: 3/3/2027, 7:00 am - 3:00 pm, CGL Social community access ...
    [GeneratedRegex(@"^\s*(?<d>\d{1,2}/\d{1,2}/\d{4})\b")]
    private static partial Regex DateLine();

    // A 24-hour clock: 09:30, 16:00, or one with am/pm: 3:00 pm, 3:00pm.
    [GeneratedRegex(@"\b(?:[01]?\d|2[0-3]):[0-5]\d(?:\s*[ap]m)?\b", RegexOptions.IgnoreCase)]
    private static partial Regex Clock24();

    // CGL1..CGL12 and the SO codes; an SO code is a sleepover.
    [GeneratedRegex(@"\b(?:CGL|SO)\d{1,2}\b", RegexOptions.IgnoreCase)]
    private static partial Regex Code();

    // After the code, the person's name, up to the next number.
    [GeneratedRegex(@"^\s*(?<p>[A-Za-z][A-Za-z' .\-]*?)\s+\d")]
    private static partial Regex CodedPerson();

    // Travel, mileage and errands are real lines but not shifts.
    [GeneratedRegex(@"(?i)\btravel\b|\bkilomet|\bkms?\b|\bdistance\b|\berrands?\b")]
    private static partial Regex NotAShift();

    /// <summary>
    /// This matches "total" anywhere as a word, so a wrapped line holding it is never appended to a
    /// shift.
    /// </summary>
    [GeneratedRegex(@"(?i)\b(?:sub\s*total|total|gst|balance|amount due|payment)\b")]
    private static partial Regex Footer();
}
