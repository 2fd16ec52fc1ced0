/*
 * Holds the data a record export is built from: claim rows, question-and-answer sections grouped
 * into forms, and a request record carrying every list a kind of export might use. The request's
 * Count reports how many items the export holds by reading only the list or lists that match its
 * Kind.
 */
namespace EvtaRel.UI.Profile;
using System;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Forms;

public sealed record ExportClaim(string Reference, string Payee, string Purpose, string Period, string Status, decimal Excl, decimal Gst, bool GstUnsplit, DateTime Entered, DateTime? Paid, string ToIrd, string Note);
public sealed record ExportSection(string Heading, global::System.Collections.Generic.IReadOnlyList<(string Question, string Answer)> Answers);
/// <summary>A completed form with its answers, by section.</summary>
public sealed record ExportForm(FormListRowDto Row, global::System.Collections.Generic.IReadOnlyList<ExportSection> Sections);

/// <summary>
/// What a record export is built from; <see cref="Kind"/> decides which of the lists it holds.
/// </summary>
public sealed record RecordExportRequest(RecordExportKind Kind)
{
    /// <summary>
    /// The list properties default to empty arrays, so Count works when only the kind's own list is
    /// set.
    /// </summary>
    public IReadOnlyList<PersonNoteDto> Notes { get; init; } = Array.Empty<PersonNoteDto>();
    public IReadOnlyList<FormListRowDto> Forms { get; init; } = Array.Empty<FormListRowDto>();
    public IReadOnlyList<ExportClaim> Claims { get; init; } = Array.Empty<ExportClaim>();
    public IReadOnlyList<PersonHistoryRow> History { get; init; } = Array.Empty<PersonHistoryRow>();
    public string Applied { get; init; } = string.Empty;
    /// <summary>
    /// Unlike Applied, this and the other unset strings below start as null.
    /// </summary>
    public string Line { get; init; }

    // ---- the other sheets ----
    public IReadOnlyList<string> TierOrder { get; init; } = Array.Empty<string>();
    public string SheetTitle { get; init; }
    public IReadOnlyList<ExportFigure> Figures { get; init; } = Array.Empty<ExportFigure>();
    public IReadOnlyList<ExportFacts> Facts { get; init; } = Array.Empty<ExportFacts>();
    public ExportTable? Table { get; init; }
    public string Footnote { get; init; }
    public string Source { get; init; }

    /// <summary>
    /// For Sheet with 3 figures, 2 facts, a table with no rows and a non-blank footnote, Count is
    /// 3+2+1+1=7. A table always adds at least 1. Any kind not matched above counts History.
    /// </summary>
    public int Count => Kind switch
    {
        RecordExportKind.Note or RecordExportKind.Notes => Notes.Count,
        RecordExportKind.Form or RecordExportKind.Forms => Forms.Count,
        RecordExportKind.Claim or RecordExportKind.Claims => Claims.Count,
        RecordExportKind.Sheet => Figures.Count + Facts.Count + (Table is null ? 0 : System.Math.Max(Table.Rows.Count, 1)) + (string.IsNullOrWhiteSpace(Footnote) ? 0 : 1),
        _ => History.Count,
    };
}
