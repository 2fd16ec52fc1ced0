using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Client.Import;

/// <summary>The rules behind bulk import: how each row is classified, worded, ordered and opened.</summary>
/// <remarks>
/// A file that re-issues a service authorisation is not imported with the rest, and does
/// not block the rows around it. It opens in the add form instead, where the supersede is
/// confirmed by hand.
/// </remarks>
public static class BulkImportRules
{
    /// <summary>What is recorded against a row that has been added.</summary>
    public const string ImportedNote = "Imported. It is on the client's record now.";

    /// <summary>A line the client does not hold yet.</summary>
    public const string NewLineNote =
        "Matched one client, who holds no line of this service. Opens the add form, where the line and its service authorisation are added together. Import never makes a line.";

    /// <summary>One line of a file added, the rest not.</summary>
    public const string PartlyInNote =
        "Part of this file is on the client's record. Open it to add the rest; what is already recorded is skipped.";

    /// <summary>A row whose whole file is already on the client's record.</summary>
    public const string RecordedWithFileNote =
        "A service authorisation covering this period is already on that line, with its file attached. Not imported twice.";

    /// <summary>The explanation line above the queue.</summary>
    public const string QueueNote =
        "Nothing is written until you import. A row that is not ready opens the same add form the profile uses, prefilled from its file — there is no second set of fields here, and no second set of rules about what is required. Two possible clients counts as NO match rather than a guess, and a period overlapping one already recorded is refused rather than merged; both are left for a person, which is why they are still on this list.";

    /// <summary>The short word for a row's state.</summary>
    public static string WordFor(BulkImportStatus status) => status switch
    {
        BulkImportStatus.Ready => "Ready",
        BulkImportStatus.OpenToFinish => "Open to finish",
        BulkImportStatus.NoMatch => "No match — open it",
        BulkImportStatus.TwoPossiblePeople => "Two possible people",
        BulkImportStatus.NoMatchingLine => "New service line · open to add",
        BulkImportStatus.Overlaps => "Overlaps an existing one",
        BulkImportStatus.AlreadyRecorded => "Already recorded",
        BulkImportStatus.Imported => "Imported",
        BulkImportStatus.Reissue => "Re-issue · open to add",
        _ => "Unknown",
    };

    /// <summary>The tone a row reads in, the colour it reads in. The word is <see cref="WordFor"/>.</summary>
    public static string ToneFor(BulkImportStatus status) => status switch
    {
        BulkImportStatus.Ready or BulkImportStatus.Imported => "good",
        BulkImportStatus.AlreadyRecorded or BulkImportStatus.Reissue => "info",
        BulkImportStatus.OpenToFinish or BulkImportStatus.NoMatchingLine => "warn",
        _ => "bad",
    };

    /// <summary>A person's record on their Services tab, where a row that matched leads.</summary>
    public static string ServicesRoute(int serviceClientId) =>
        $"/people/{serviceClientId}?tab=services";

    /// <summary>What a row's own action opens — Nothing where it has none.</summary>
    /// <remarks>A New line opens the Drawer; Import never makes a line.</remarks>
    public static BulkRowOpens Opens(BulkImportStatus status, int? serviceClientId) => status switch
    {
        BulkImportStatus.NoMatch or BulkImportStatus.TwoPossiblePeople => BulkRowOpens.MatchClient,
        _ when !serviceClientId.HasValue => BulkRowOpens.Nothing,
        BulkImportStatus.Ready or BulkImportStatus.OpenToFinish
            or BulkImportStatus.NoMatchingLine or BulkImportStatus.Reissue => BulkRowOpens.Drawer,
        _ => BulkRowOpens.Nothing,
    };

    /// <summary>Where a row opens on the client's record, given the client it
    /// matched — null where it has no client yet, or where its action opens something else.</summary>
    public static string? OpenRoute(BulkImportStatus status, int? serviceClientId) =>
        serviceClientId.HasValue && Opens(status, serviceClientId.Value) == BulkRowOpens.Profile
            ? ServicesRoute(serviceClientId.Value)
            : null;

    /// <summary>The line an add is committed against, when the file is unambiguous.</summary>
    /// <remarks>
    /// One service, and exactly one open occurrence of it among the client's lines:
    /// that line is the one. More than one, or none, and the pick stays with a person.
    /// </remarks>
    public static int? LineToLock(
        ServiceAuthorisationImportPreview? preview,
        IEnumerable<Raldalio.Application.DTOs.Services.ServiceLineListDto> clientLines)
    {
        // This matches only a preview with exactly one line whose ServiceTypeId is set. A null
        // preview, no lines, two or more lines, or a line without a type all give null.
        if (preview?.Lines is not [{ ServiceTypeId: { } typeId }])
        {
            return null;
        }

        // Closed lines are never offered. Any other status counts as an open occurrence of the
        // service.
        var offered = clientLines.Where(l =>
            l.ServiceTypeId == typeId && l.Status != Core.Enums.ServiceLineStatus.Closed).ToList();

        // The lock holds only when exactly one open line carries the service. Zero or two such
        // lines leave the pick to a person.
        return offered is [var one] ? one.Id : null;
    }

    /// <summary>The headline above the drawer's add form.</summary>
    public static string ForClient(string name, string? nhi) =>
        string.IsNullOrWhiteSpace(nhi) ? $"For {name.Trim()}" : $"For {name.Trim()} · {nhi.Trim()}";

    /// <summary>The tools line: how many files were read, and "imported" only once one has been.</summary>
    public static string ReadLine(int files, int imported) =>
        (files == 1 ? "1 file read" : $"{files} files read")
        + (imported > 0 ? $" · {imported} imported" : string.Empty);

    /// <summary>A matched client's status after the last add, when the file may not be fully in yet.</summary>
    /// <remarks>
    /// A file's lines are saved one at a time, so some can be on the record while others
    /// were held back. The row's state says which were not added and why.
    /// </remarks>
    public static (BulkImportStatus Status, string Detail) AfterLastAdd(
        IReadOnlyList<PageService> notAdded)
    {
        // Nothing held back means the whole file is in.
        if (notAdded.Count == 0)
        {
            return (BulkImportStatus.Imported, ImportedNote);
        }

        // Each held-back line reads as its heading and its outcome word in lower case, joined by
        // "; ".
        var held = string.Join("; ", notAdded.Select(s => s.Heading + ", " + s.OutcomeWord.ToLowerInvariant()));
        // Overlaps is tested before LeftOut, so a file with both kinds of held-back line reads as
        // Overlaps. Its detail still lists every held line.
        if (notAdded.Any(s => s.Outcome == PageServiceOutcome.Overlaps))
        {
            return (BulkImportStatus.Overlaps,
                "Part of this file is on the client's record. Not added: " + held
                + ". An overlap double-counts hours, so it is refused rather than merged.");
        }
        if (notAdded.Any(s => s.Outcome == PageServiceOutcome.LeftOut))
        {
            return (BulkImportStatus.OpenToFinish,
                "Part of this file is on the client's record. Not added: " + held
                + ". Open it to pick the line for the rest; what is already recorded is skipped.");
        }
        // Held-back lines with neither outcome still leave the row Imported, with them named as
        // exceptions.
        return (BulkImportStatus.Imported, "Imported, except " + held + ".");
    }

    /// <summary>The picker header, for the state the row is in.</summary>
    public static string MatchHead(BulkImportStatus status) =>
        status == BulkImportStatus.TwoPossiblePeople
            ? "Two clients match this file"
            : "No client found in this file";

    /// <summary>What the picker says when its search finds nobody, or before anything is searched.</summary>
    public static string MatchNone(string query) =>
        string.IsNullOrWhiteSpace(query)
            ? "Search for the client this service authorisation is for."
            : "No client matches “" + query.Trim() + "”.";

    /// <summary>The order rows are worked in: what needs an answer first, what is settled last.</summary>
    public static int Rank(BulkImportStatus status) => status switch
    {
        BulkImportStatus.NoMatch => 0,
        BulkImportStatus.TwoPossiblePeople => 1,
        BulkImportStatus.Overlaps => 2,
        BulkImportStatus.Reissue => 3,
        BulkImportStatus.NoMatchingLine => 4,
        BulkImportStatus.OpenToFinish => 5,
        BulkImportStatus.AlreadyRecorded => 6,
        BulkImportStatus.Ready => 7,
        BulkImportStatus.Imported => 8,
        _ => 9,
    };

    /// <summary>Whether a status needs more from somebody than another one does.</summary>
    public static bool NeedsMoreThan(BulkImportStatus status, BulkImportStatus than) =>
        Rank(status) < Rank(than);

    /// <summary>Which status a file is shown its state by.</summary>
    /// <remarks>
    /// Within a file, a line that needs a new service line shows over an overlap, and an
    /// overlap over a re-issue. Every other status ranks by <see cref="Rank"/>.
    /// </remarks>
    public static bool ShowsOver(BulkImportStatus status, BulkImportStatus than) =>
        FileRank(status) < FileRank(than);

    /// <summary>
    /// Within one file a new service line outranks an overlap, and an overlap outranks a re-issue.
    /// That is the reverse of the queue's Rank, where Overlaps is 2, Reissue 3 and NoMatchingLine
    /// 4. Every other status keeps its Rank value, so NoMatch (0) and TwoPossiblePeople (1) still
    /// rank above all three, and none of the three ties with another status.
    /// </summary>
    private static int FileRank(BulkImportStatus status) => status switch
    {
        BulkImportStatus.NoMatchingLine => 2,
        BulkImportStatus.Overlaps => 3,
        BulkImportStatus.Reissue => 4,
        _ => Rank(status),
    };

    /// <summary>The state that has to be dealt with before anything made of these rows — the queue's one headline.</summary>
    public static BulkImportStatus Worst(IEnumerable<BulkImportStatus> statuses)
    {
        var worst = BulkImportStatus.Ready;
        var any = false;
        foreach (var status in statuses)
        {
            // The first status is always taken, even one ranking below Ready such as Imported or
            // an unknown value. Only later ones must need more. With no statuses at all the result
            // is Ready.
            if (!any || NeedsMoreThan(status, worst))
            {
                worst = status;
            }
            any = true;
        }
        return worst;
    }

    /// <summary>The rows in the order the queue reads them.</summary>
    public static List<BulkImportRow> InReadingOrder(IEnumerable<BulkImportRow> rows)
    {
        // OrderBy is stable, so rows of the same state keep the order they were given in.
        return rows.OrderBy(r => Rank(r.Status)).ToList();
    }

    /// <summary>Each state's tally, the words the queue heads it with.</summary>
    public static string TallyFor(BulkImportStatus status, int n) => status switch
    {
        BulkImportStatus.Ready => $"{n} ready",
        BulkImportStatus.OpenToFinish => $"{n} missing a field",
        BulkImportStatus.NoMatch => $"{n} not matched",
        BulkImportStatus.TwoPossiblePeople => $"{n} matched two people",
        BulkImportStatus.NoMatchingLine => $"{n} needing a new line",
        BulkImportStatus.Overlaps => $"{n} overlapping",
        BulkImportStatus.AlreadyRecorded => $"{n} already recorded",
        BulkImportStatus.Imported => $"{n} imported",
        BulkImportStatus.Reissue => $"{n} re-issued, open to add",
        _ => $"{n} unknown",
    };

    /// <summary>Whether a period overlaps any service authorisation already recorded on a line.</summary>
    /// <remarks>
    /// Kept here so a collision the user has to resolve by hand is known before the save
    /// refuses it: a row that is going to be refused is not offered in a bulk import, and
    /// one refusal does not stop the rows beside it.
    /// </remarks>
    public static bool Overlaps(
        DateTime start,
        DateTime end,
        IEnumerable<ServiceDocumentListDto> existing) =>
        existing.Any(d =>
            d.DocumentType == Core.Enums.ServiceDocumentType.ServiceAuthorisation
            && start.Date <= d.EndDate.Date
            && d.StartDate.Date <= end.Date);

    /// <summary>The document a row collided with, and the line it is on.</summary>
    /// <remarks>
    /// For an already-recorded row, the document carrying the same period; for an
    /// overlapping row, that one or else the first one it overlaps. Null for any other
    /// state, or where nothing is found.
    /// </remarks>
    public static (int LineId, ServiceDocumentListDto Document)? Collision(
        BulkImportStatus status,
        ServiceAuthorisationImportPreview preview,
        IReadOnlyDictionary<int, IReadOnlyList<ServiceDocumentListDto>> documentsByLine)
    {
        // Only these two states have a collision to point at. Every other state returns null
        // before the lines are looked at.
        if (status is not (BulkImportStatus.AlreadyRecorded or BulkImportStatus.Overlaps))
        {
            return null;
        }

        foreach (var line in preview.Lines)
        {
            // A line with no existing service line, no document, or no documents listed for its
            // line is passed over.
            if (line is { ExistingServiceLineId: { } existingLineId, Document: { } document }
                && documentsByLine.TryGetValue(existingLineId, out var onTheLine))
            {
                var record = RecordedAs(
                    document.StartDate,
                    document.EndDate,
                    onTheLine);
                // An exact-period match is preferred even for an overlapping row. An
                // AlreadyRecorded row whose line has no exact match yields nothing for that line.
                // The overlap test counts shared end days, so a period ending on the 31st overlaps
                // one starting on the 31st, but not one starting on the 1st.
                var answering = record
                    ?? (status == BulkImportStatus.Overlaps
                        ? onTheLine.FirstOrDefault(d =>
                            d.DocumentType == Core.Enums.ServiceDocumentType.ServiceAuthorisation
                            && document.StartDate.Date <= d.EndDate.Date
                            && d.StartDate.Date <= document.EndDate.Date)
                        : null);
                if (answering != null)
                {
                    // The first line in file order that has an answer decides, even if later lines
                    // also collide.
                    return (existingLineId, answering);
                }
            }
        }
        return null;
    }

    /// <summary>The same document, said the way the queue reads.</summary>
    public static string CollisionWords(BulkImportStatus status, ServiceDocumentListDto document) =>
        $"{WordFor(status)}: service authorisation {document.Id}, "
        + $"{document.StartDate.ToString("d MMM", NzCulture.Nz)}–{document.EndDate.ToString("d MMM", NzCulture.Nz)}";

    /// <summary>Where a collision opens — Services, on the line, the document's own
    /// drawer open.</summary>
    /// <remarks>The drawer, not the person: the row said collision, and nothing here
    /// acts without somebody.</remarks>
    public static string CollisionRoute(int serviceClientId, int lineId, int documentId) =>
        $"/people/{serviceClientId}?tab=services&line={lineId}&open=view:authorisation:{documentId}";

    /// <summary>The undo banner's way back — what has just been added, opened:
    /// the one document when that is all that came of it, the line when a row
    /// brought more than one on a single line.</summary>
    /// <remarks>
    /// <paramref name="lineId"/> is the line the add was made against. It stands only
    /// when nothing was added; where the documents are spread over several lines the
    /// route opens on none.
    /// </remarks>
    public static string AddedRoute(
        int serviceClientId,
        IReadOnlyList<(int LineId, int DocumentId)> added,
        int? lineId)
    {
        // A single added document opens its own drawer on its own line.
        if (added is [var one])
        {
            return CollisionRoute(serviceClientId, one.LineId, one.DocumentId);
        }

        var lines = added.Select(a => a.LineId).Distinct().ToList();
        // A single distinct line opens that line, so [(5,10),(5,11)] opens line 5. Two lines, as
        // in [(5,10),(6,11)], open on no line. Only an empty list falls back to the given lineId.
        var line = lines is [var onlyLine] ? onlyLine : (added.Count == 0 ? lineId : null);
        return line == null
            ? $"/people/{serviceClientId}?tab=services"
            : $"/people/{serviceClientId}?tab=services&line={line}";
    }

    /// <summary>
    /// Whether a service authorisation with exactly this period is already on the line.
    /// Only the two dates are compared, not the service type it was entered as.
    /// </summary>
    public static bool AlreadyRecorded(
        DateTime start, DateTime end, IEnumerable<ServiceDocumentListDto> existing) =>
        RecordedAs(start, end, existing) is not null;

    /// <summary>The service authorisation that already carries exactly this period, or null.</summary>
    public static ServiceDocumentListDto? RecordedAs(
        DateTime start, DateTime end,
        IEnumerable<ServiceDocumentListDto> existing) =>
        existing.FirstOrDefault(d =>
            d.DocumentType == Core.Enums.ServiceDocumentType.ServiceAuthorisation
            && d.StartDate.Date == start.Date
            && d.EndDate.Date == end.Date);

    /// <summary>
    /// The already-recorded document on each of the file's lines, when every one of them
    /// has one; null where the file has no lines, or any line has no such document yet.
    /// </summary>
    public static List<int>? RecordedDocumentsFor(
        ServiceAuthorisationImportPreview preview,
        IReadOnlyDictionary<int, IReadOnlyList<ServiceDocumentListDto>> documentsByLine)
    {
        // An empty file gives null rather than an empty list, so it never counts as wholly
        // recorded.
        if (preview.Lines.Count == 0)
        {
            return null;
        }

        var ids = new List<int>();
        foreach (var line in preview.Lines)
        {
            if (line.ExistingServiceLineId is not int lineId || line.Document is not { } doc)
            {
                return null;
            }
            if (!documentsByLine.TryGetValue(lineId, out var onLine))
            {
                // A line with no documents listed is treated as holding none, which makes the
                // whole result null.
                onLine = Array.Empty<ServiceDocumentListDto>();
            }
            var recorded = RecordedAs(doc.StartDate, doc.EndDate, onLine);
            if (recorded is null)
            {
                return null;
            }
            // Two lines answered by the same document add its id once.
            if (!ids.Contains(recorded.Id))
            {
                ids.Add(recorded.Id);
            }
        }
        return ids;
    }

    /// <summary>The note on an already-recorded row whose service authorisations have no file attached.</summary>
    public static string AttachNote(int count) =>
        (count == 1
            ? "Already recorded, with no file attached."
            : $"Already recorded, {count} service authorisations with no file attached.")
        + " Import attaches this file and changes nothing else.";

    /// <summary>The coordination hours of the latest service authorisation on the line that starts before this row's, or null where there is none.</summary>
    public static decimal? CoordinationBefore(
        ServiceAuthorisationImportLine? line,
        IReadOnlyDictionary<int, IReadOnlyList<ServiceDocumentListDto>> documentsByLine)
    {
        // Null unless the line names an existing service line, carries a document, and has a
        // document list.
        if (line?.ExistingServiceLineId is not int lineId || line.Document is not { } document
            || !documentsByLine.TryGetValue(lineId, out var onLine))
        {
            return null;
        }

        // Only authorisations starting strictly before this one count, so one with the same start
        // date is skipped. Exit notices are left out too. Among equal start dates the latest
        // received wins.
        return onLine
            .Where(d => d.DocumentType == Core.Enums.ServiceDocumentType.ServiceAuthorisation
                && !d.IsExitNotice
                && d.StartDate < document.StartDate)
            .OrderByDescending(d => d.StartDate)
            .ThenByDescending(d => d.ReceivedDate)
            .Select(d => (decimal?)d.CoordinationHours)
            .FirstOrDefault();
    }

    /// <summary>The Coordination column's word for a before/after figure.</summary>
    public static string CoordinationWord(decimal? hours) => hours switch
    {
        null => "Nothing before",
        0 => "None",
        _ => $"{hours.Value:0.##} hrs / wk",
    };

    /// <summary>Reads one row's state and the words it gives — the one place this lives, so the label and its tone cannot disagree.</summary>
    /// <remarks>
    /// A file that is not a Service Authorisation resolves to no client, so it is answered
    /// from the file's own word rather than as an unfinished service.
    /// </remarks>
    public static (BulkImportStatus Status, string Detail) Classify(
        ServiceAuthorisationImportPreview preview,
        IReadOnlyDictionary<int, IReadOnlyList<ServiceDocumentListDto>> documentsByLine)
    {
        // This check comes first. A file that is not an authorisation carries no client, so
        // without it the file would read as an ordinary no-match.
        if (!preview.Source.IsServiceAuthorisation)
        {
            return (BulkImportStatus.NoMatch,
                preview.Source.RejectionReason
                ?? "This file is not a Service Authorisation, so nothing could be read from it.");
        }

        // A duplicate NHI is known only from the problem text, matched ordinally. It is checked
        // before the client id, so it is never reported as a plain no-match.
        if (preview.Problems.Any(p => p.Contains("clients hold NHI", StringComparison.Ordinal)))
        {
            return (BulkImportStatus.TwoPossiblePeople,
                "Two clients hold this NHI. That is not a pick the importer makes — a service"
                + " authorisation against the wrong person takes money from what somebody has"
                + " left to spend. Resolve the duplicate record, then read the file again.");
        }

        // The first problem, when there is one, is the detail shown.
        if (!preview.ServiceClientId.HasValue)
        {
            return (BulkImportStatus.NoMatch,
                preview.Problems.FirstOrDefault()
                ?? "No client could be identified in this file. Opens prefilled with the match unresolved.");
        }

        // A name or birth-date mismatch stops the file before any line is classified.
        if (preview.ClientNameMismatch || preview.DateOfBirthMismatch)
        {
            return (BulkImportStatus.OpenToFinish,
                preview.Warnings.FirstOrDefault() ?? preview.Problems.FirstOrDefault()
                ?? "The file disagrees with the client record. Open it and check before adding.");
        }

        // A matched file with no lines cannot reach the per-line fold below.
        if (preview.Lines.Count == 0)
        {
            return (BulkImportStatus.OpenToFinish, "The service authorisation lists no services.");
        }

        // This is the state and wording a file keeps when every line classifies as Ready.
        var status = BulkImportStatus.Ready;
        var detail = "Read cleanly and matched one client. Imports with the rest.";
        foreach (var line in preview.Lines)
        {
            var (lineStatus, lineDetail) = ClassifyLine(line, documentsByLine);
            // The comparison is strict, so on a tie the earlier line keeps the file's state and
            // detail. The fold starts from Ready (7), so only a line needing more than Ready
            // changes it. For example, lines classified Reissue then NoMatchingLine give the file
            // NoMatchingLine (2 beats 4).
            if (ShowsOver(lineStatus, status))
            {
                status = lineStatus;
                detail = lineDetail;
            }
        }
        return (status, detail);
    }

    private static (BulkImportStatus Status, string Detail) ClassifyLine(
        ServiceAuthorisationImportLine line,
        IReadOnlyDictionary<int, IReadOnlyList<ServiceDocumentListDto>> documentsByLine)
    {
        // The checks run in a fixed order: service type, existing line, readable period, exact
        // duplicate, weekly refusal, re-issue, overlap, received date, units. The first that
        // applies decides the line.
        if (line.ServiceTypeId == null)
        {
            return (BulkImportStatus.OpenToFinish,
                line.Note ?? "The service on this file matches no service type we hold.");
        }

        // Either signal alone sends the line to the add form. Import never creates a line.
        if (line.Action == ImportLineAction.CreateLineAndDocument || line.ExistingServiceLineId == null)
        {
            return (BulkImportStatus.NoMatchingLine, NewLineNote);
        }

        var doc = line.Document;
        if (doc == null)
        {
            return (BulkImportStatus.OpenToFinish,
                line.Note ?? "The service authorisation period could not be read from this file.");
        }

        // TryGetValue leaves null when the line has no list, so the next statement substitutes an
        // empty one. The null-forgiving access holds because the check above returned on a null
        // id.
        documentsByLine.TryGetValue(line.ExistingServiceLineId!.Value, out var onLine);
        onLine ??= Array.Empty<ServiceDocumentListDto>();

        // An exact duplicate is answered before the weekly refusal and the overlap test. Otherwise
        // a duplicate would also read as refused or overlapping.
        if (AlreadyRecorded(doc.StartDate, doc.EndDate, onLine))
        {
            return (BulkImportStatus.AlreadyRecorded,
                "A service authorisation covering this period is already on that line. Not imported twice.");
        }

        // The same refusal the add form gives over the authorisation's week, said before the add.
        var weekly = AuthorisationWeek.Refusal(
            line.MondayizeStartDate, line.SundayizeEndDate,
            line.ServiceTypeName ?? "This service",
            doc.StartDate, doc.EndDate);
        // A refusal sends the line to the form, with the form's own wording plus "Opens
        // prefilled."
        if (weekly != null)
        {
            return (BulkImportStatus.OpenToFinish, weekly + " Opens prefilled.");
        }

        // A re-issue measured only in an annual allocation is decided on that measure,
        // any other on its weekly hours.
        var decision = line.SupersedeOnReissue
            ? (doc.AnnualAllocation > 0 && doc.WeeklyHours == 0
                ? ReissueSupersede.Decide(
                    true,
                    doc.StartDate,
                    doc.EndDate,
                    SupersedeMeasure.AnnualAllocation,
                    doc.AnnualAllocation,
                    onLine,
                    NzClock.Today)
                : ReissueSupersede.Decide(
                    true,
                    doc.StartDate,
                    doc.EndDate,
                    doc.WeeklyHours,
                    onLine,
                    NzClock.Today))
            : null;
        // The re-issue test comes before the overlap test, so a period that supersedes the one in
        // force reads as Reissue and not as a refused overlap. A decision of any other kind falls
        // through to the checks below.
        if (decision is { Kind: SupersedeKind.Supersedes })
        {
            return (BulkImportStatus.Reissue,
                "Re-issues the service authorisation in force. Not loaded with the rest, because"
                + " bulk import never supersedes on its own. Open the row to add it from this file."
                + " The form asks before it changes the one in force.");
        }

        // A file that collides with what is on the client's record is not queued as Ready.
        if (Overlaps(doc.StartDate, doc.EndDate, onLine))
        {
            return (BulkImportStatus.Overlaps,
                "This period overlaps a service authorisation already on the line. Refused"
                + " rather than merged, because an overlap double-counts hours in invoicing."
                + " The existing one is untouched.");
        }

        // A file with no received date is a file the importer could not read confidently.
        if (doc.ReceivedDate == default)
        {
            return (BulkImportStatus.OpenToFinish,
                "The date on the service authorisation could not be read, and the received date is"
                + " required — it decides which one is newest. Opens prefilled with it empty.");
        }

        // Units count as unread only when both measures are zero. Either one alone is enough to be
        // Ready.
        if (doc.WeeklyHours == 0 && doc.AnnualAllocation == 0)
        {
            return (BulkImportStatus.OpenToFinish,
                "Matched one client and one line, but the units could not be read. Opens prefilled.");
        }

        return (BulkImportStatus.Ready, "Read cleanly and matched one client. Imports with the rest.");
    }

    /// <summary>The closing note once a run has gone through — what was done, and what is left in front of somebody.</summary>
    public static string DoneNote(int imported, int remaining) =>
        $"{imported} service authorisation{(imported == 1 ? "" : "s")} imported. The remaining {remaining} "
        + (remaining == 1 ? "is" : "are")
        + " still here: open each one to finish it by hand, or remove it. Nothing"
        + " was changed on a row that was not ready, and nothing was merged — where a file overlapped or"
        + " duplicated something already recorded, the existing record is untouched.";
}
