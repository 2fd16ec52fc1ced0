using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Import;

/// <summary>
/// Reads a batch of service authorisations and, for the ones that are ready, imports them.
///
/// <para>A file that is not imported stays in the queue and is counted as remaining — losing it silently would
/// make the bulk import a way of discarding input.</para>
/// </summary>
public class BulkAuthorisationQueue
{
    private readonly ServiceAuthorisationImporter _importer;
    private readonly IServiceAuthorisationLookup _lookup;
    private readonly IAuthorisationWriter _writer;

    public BulkAuthorisationQueue(ServiceAuthorisationImporter importer, IServiceAuthorisationLookup lookup, IAuthorisationWriter writer)
    {
        _importer = importer;
        _lookup = lookup;
        _writer = writer;
    }

    /// <summary>One queued file: where it came from and a way to open it.</summary>
    public sealed record QueuedFile(string FileName, Func<Stream> Open);

    /// <summary>Reads every file. Nothing is written here.</summary>
    public async Task<List<BulkImportRow>> ReadAsync(IEnumerable<QueuedFile> files, CancellationToken cancellationToken = default)
    {
        var rows = new List<BulkImportRow>();

        // The documents on each line in the batch, read once per line however many files land on it. The same file dropped twice,
        // or two files for the same funding, has to be able to see the record as it was when this batch started.
        var documentsByLine = new Dictionary<int, IReadOnlyList<ServiceDocumentListDto>>();

        foreach (var file in files)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ServiceAuthorisationImportPreview preview;
            try
            {
                // The stream is closed before classifying. A failure to open the file is reported
                // the same way as a failure to read it.
                await using var stream = file.Open();
                preview = await _importer.PreviewAsync(stream, cancellationToken);
            }
            catch (Exception ex)
            {
                // A row with no preview can never be Ready, so the unreadable file stays counted
                // as remaining.
                rows.Add(new BulkImportRow
                {
                    FileName = file.FileName,
                    Status = BulkImportStatus.NoMatch,
                    Note = "This file could not be read at all (" + ex.GetType().Name + "). If it is a scan rather than a "
                         + "generated service authorisation, there is no text in it to read and it has to be entered by hand.",
                });
                continue;
            }

            // Only lines matched to an existing service line are looked up. The cache means each
            // line costs one call per batch, however many files name it.
            foreach (var id in preview.Lines.Select(l => l.ExistingServiceLineId).Where(id => id.HasValue).Select(id => id!.Value).Distinct())
            {
                if (!documentsByLine.ContainsKey(id))
                {
                    documentsByLine[id] = await _lookup.GetLineDocumentsAsync(id, cancellationToken);
                }
            }

            // Classification only sees the record as it stood before this batch, because nothing
            // is written during ReadAsync.
            var (status, note) = BulkImportRules.Classify(preview, documentsByLine);
            var first = preview.Lines.FirstOrDefault();
            var attachTo = new List<int>();

            if (status == BulkImportStatus.AlreadyRecorded)
            {
                // What was recorded with nothing attached gets this file; what was recorded with its file attached is a genuine
                // duplicate.
                var recorded = BulkImportRules.RecordedDocumentsFor(preview, documentsByLine);
                // When there is nothing recorded to match, the row keeps the AlreadyRecorded
                // status and the note Classify gave it.
                if (recorded != null)
                {
                    foreach (var id in recorded)
                    {
                        // This is one call per recorded document, made only for rows already
                        // judged AlreadyRecorded.
                        var fileCount = await _lookup.GetDocumentFileCountAsync(id, cancellationToken);
                        if (fileCount == 0)
                        {
                            attachTo.Add(id);
                        }
                    }

                    // A single document with no file turns the row into an attach-only import.
                    // Documents that already have a file are left alone.
                    if (attachTo.Count > 0)
                    {
                        status = BulkImportStatus.Ready;
                        note = BulkImportRules.AttachNote(attachTo.Count);
                    }
                    else
                    {
                        status = BulkImportStatus.AlreadyRecorded;
                        note = "A service authorisation covering this period is already on that line, with its file attached. Not imported "
                             + "twice.";
                    }
                }
            }

            rows.Add(new BulkImportRow
            {
                FileName = file.FileName,
                Preview = preview,
                Status = status,
                Note = note,
                ServiceClientId = preview.ServiceClientId,
                ClientName = preview.MatchedClientName,
                Nhi = preview.Source.Nhi,
                ServiceLineId = first?.ExistingServiceLineId,
                ServiceName = ServiceNameOf(preview),
                Period = PeriodOf(first),
                Allocation = AllocationOf(first),
                CoordinationBefore = BulkImportRules.CoordinationBefore(first, documentsByLine),
                Documents = status == BulkImportStatus.Ready && attachTo.Count == 0
                    ? preview.Lines.Where(l => l.Document != null).Select(l => l.Document!).ToList()
                    : new List<CreateServiceDocumentRequest>(),
                AttachTo = attachTo,
                Collision = BulkImportRules.Collision(status, preview, documentsByLine),
            });

            // A preview holds the full extracted text of the file, and there can be a great many of them in one batch.
            preview = null!;
        }

        return rows;
    }

    /// <summary>Imports the rows that are ready. Rows change as they do, so the caller's list is the same list it passed in.</summary>
    public async Task<BulkImportResult> ImportReadyAsync(
        IList<BulkImportRow> rows,
        Func<BulkImportRow, byte[]> fileOf,
        CancellationToken cancellationToken = default)
    {
        var imported = 0;
        var failures = new List<string>();

        // The list is copied first because each row's status changes inside the loop.
        foreach (var row in rows.Where(r => r.IsReady).ToList())
        {
            cancellationToken.ThrowIfCancellationRequested();

            var bytes = fileOf(row);
            // Nothing is written for this row. It is counted as a failure and left to be finished.
            if (bytes == null || bytes.Length == 0)
            {
                row.Status = BulkImportStatus.OpenToFinish;
                row.Note = "The file is no longer held, so nothing was written. Remove the row and drop the file again.";
                failures.Add($"{row.FileName}: the file is no longer held.");
                continue;
            }

            // Documents this import has created so far. Compensated on failure — one wave per file, never one wave for the batch.
            var created = new List<int>();
            try
            {
                foreach (var document in row.Documents)
                {
                    var id = await _writer.CreateServiceDocumentAsync(document, cancellationToken);
                    // The id is recorded before the attach, so a failed attach still deletes the
                    // document it was meant for.
                    created.Add(id);
                    using var _ = Continuation.Begin();
                    await _writer.AttachFileAsync(id, row.FileName, bytes!, cancellationToken);
                }

                // A line with no document of its own in this file: the file goes onto the one on the record. The form fields are
                // left exactly as they were.
                foreach (var id in row.AttachTo)
                {
                    using var _ = created.Count > 0 ? Continuation.Begin() : null;
                    await _writer.AttachFileAsync(id, row.FileName, bytes!, cancellationToken);
                }

                // The state Retry Unfinished needs to resume instead of repeating, kept on the row. Each entry names the line it
                // was written against.
                row.Added.Clear();
                // Zip pairs the documents and ids in order. On success both lists have the same
                // length.
                row.Added.AddRange(row.Documents.Zip(created, (document, id) => (document.ServiceLineId, id)));
                // Attach entries are only kept when the row has a service line id. Otherwise Added
                // holds only created documents.
                if (row.ServiceLineId is int line)
                {
                    row.Added.AddRange(row.AttachTo.Select(id => (line, id)));
                }

                row.Note = row.AttachesOnly
                    ? row.AttachTo.Count == 1
                        ? "The file was attached to the service authorisation already recorded."
                        : $"The file was attached to the {row.AttachTo.Count} service authorisations already recorded."
                    : "Imported. It is on the client's record now.";
                row.Status = BulkImportStatus.Imported;
                imported++;
            }
            catch (Exception ex)
            {
                // Retract only what this row created. Anything that cannot be taken back out is on the line without the file.
                var leftBehind = new List<int>();
                // Only documents created by this row are deleted. Files already attached to
                // existing documents stay attached. The delete ignores the caller's token, so a
                // cancellation that broke the row still gets rolled back.
                foreach (var id in created)
                {
                    try
                    {
                        using var _ = Continuation.Begin();
                        await _writer.DeleteServiceDocumentAsync(id, CancellationToken.None);
                    }
                    catch
                    {
                        leftBehind.Add(id);
                    }
                }

                // Cancellation is caught here too. The row becomes OpenToFinish, and the next
                // row's check then stops the run.
                row.Status = BulkImportStatus.OpenToFinish;
                failures.Add(leftBehind.Count == 0
                    ? $"{row.FileName}: {ex.Message}"
                    : $"{row.FileName}: {ex.Message} {leftBehind.Count} service authorisation(s) it created ({string.Join(", ", leftBehind)}) could not be taken back out "
                      + "and are on the line without the file.");
            }
        }

        // Remaining is every row in the list not imported by this call, including rows that were
        // never ready.
        return new BulkImportResult(imported, rows.Count - imported, failures);
    }

    /// <summary>
    /// What the row's file actually put on the record: the service its first line funded, and how many more lines it named beside it.
    /// </summary>
    private static string ServiceNameOf(ServiceAuthorisationImportPreview preview)
    {
        var named = preview.Lines
            .Select(l => l.ServiceTypeName ?? l.Source.ServiceId)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();
        // For example, the names A, B and C give "A + 2 more". With no names at all the result is
        // null.
        return named.Count switch
        {
            0 => null,
            1 => named[0],
            _ => named[0] + " + " + (named.Count - 1) + " more",
        };
    }

    private static string PeriodOf(ServiceAuthorisationImportLine line)
    {
        // Both dates are needed; if either is missing there is no period.
        if (line?.Source.StartDate is not DateTime start || line.Source.ReviewDate is not DateTime end) return null;
        return $"{start:d MMM yy} – {end:d MMM yy}";
    }

    private static string AllocationOf(ServiceAuthorisationImportLine line)
    {
        var doc = line?.Document;
        if (doc == null) return null;
        // The dimensions the authorisation actually fills.
        var parts = new List<string>();
        // Zero or negative values are left out. For example, 7.5 hours and 12000 give "7.5 hrs /
        // wk · $12,000 / yr", with the digit grouping taken from the current culture.
        if (doc.WeeklyHours > 0) parts.Add($"{doc.WeeklyHours:0.##} hrs / wk");
        if (doc.AnnualAllocation > 0) parts.Add($"${doc.AnnualAllocation:N0} / yr");
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }
}
