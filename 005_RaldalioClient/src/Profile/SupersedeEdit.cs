using System.Text;
using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Profile;

/// <summary>
/// One period's planned state after the change the worker has asked for: its stored
/// from-date, to-date and figure replaced by what the worker asked for.
/// </summary>
public sealed record SupersedeEdit
{
    /// <summary>One edit to one period's dates and figure.</summary>
    public SupersedeEdit(ServiceDocumentListDto Original, DateTime NewStart, DateTime NewEnd,
        decimal NewFigure, bool InPlace)
    {
        // Measure is not a constructor argument; an edit built only through this constructor reads
        // its figures under the default measure.
        this.Original = Original;
        this.NewStart = NewStart;
        this.NewEnd = NewEnd;
        this.NewFigure = NewFigure;
        this.InPlace = InPlace;
    }

    /// <summary>The stored period this edit is about.</summary>
    public ServiceDocumentListDto Original { get; init; }

    /// <summary>The worker's from-date for this period.</summary>
    public DateTime NewStart { get; init; }

    /// <summary>The worker's to-date for this period.</summary>
    public DateTime NewEnd { get; init; }

    /// <summary>The worker's figure for this period, in <see cref="Measure"/>.</summary>
    public decimal NewFigure { get; init; }

    /// <summary>True when this period is changed in place.</summary>
    public bool InPlace { get; init; }

    /// <summary>See <see cref="SupersedeMeasure"/>.</summary>
    public SupersedeMeasure Measure { get; init; }

    /// <summary>The figure this document has today.</summary>
    public decimal OriginalFigure => ReissueSupersede.FigureOf(Measure, Original);

    /// <inheritdoc cref="NewFigure"/>
    public decimal NewHours => Measure == SupersedeMeasure.WeeklyHours ? NewFigure : Original.WeeklyHours;

    /// <inheritdoc cref="NewFigure"/>
    public decimal NewAllocation => Measure == SupersedeMeasure.AnnualAllocation ? NewFigure : Original.AnnualAllocation;

    /// <summary>True when this amendment reduces service for the client in this period.</summary>
    public Boolean ReducesAllocation => this.NewAllocation < this.Original.AnnualAllocation;

    /// <summary>Read out one figure.</summary>
    public string Say(decimal value) => ReissueSupersede.Figure(Measure, value);

    /// <summary>
    /// The line written to the notes of a period the change has superseded or
    /// changed in place — an append, never a replacement.
    /// </summary>
    public string NoteFor(DateTime changedOn, DateTime? receivedOn, string? source)
    {
        // A received date in 1900 or earlier counts as no date, so a placeholder value gives the
        // generic wording instead of a date.
        string subject = receivedOn is { Year: > 1900 } received
            ? "the service authorisation received " + ReissueSupersede.Long(received)
            : "a later service authorisation";
        // The purchase order part is left out when it is blank; otherwise it is trimmed and
        // follows the received date after a comma.
        string them = string.IsNullOrWhiteSpace(Original.PurchaseOrderNumber) ? string.Empty
            : ", PO " + Original.PurchaseOrderNumber.Trim();
        string was = $"{ReissueSupersede.Long(Original.StartDate)} – {ReissueSupersede.Long(Original.EndDate)} "
            + $"at {Say(OriginalFigure)}, received {ReissueSupersede.Long(Original.ReceivedDate)}{them}";
        // When the figure is unchanged, only the new end date is reported. Any change to the start
        // date is then left out of the note.
        string now = OriginalFigure == NewFigure
            ? "ends " + ReissueSupersede.Long(NewEnd)
            : $"{ReissueSupersede.Long(NewStart)} – {ReissueSupersede.Long(NewEnd)} at {Say(NewFigure)}";
        // The source text, trimmed, goes in brackets after the subject. Blank or null gives no
        // brackets.
        string suffix = string.IsNullOrWhiteSpace(source) ? string.Empty : " (" + source.Trim() + ")";

        // Example result: "Superseded <date> by a later service authorisation. Was <start> – <end>
        // at <figure>, received <date>, PO 123; now ends <date>."
        return $"Superseded {ReissueSupersede.Long(changedOn)} by {subject}{suffix}. "
            + $"Was {was}; now {now}.";
    }

    /// <summary>
    /// The notes a changed period carries after <see cref="NoteFor"/> is added — the
    /// existing note first and untouched, the change note appended at the end.
    /// </summary>
    public string NotesWith(String note) => 
        !String.IsNullOrWhiteSpace(this.Original.Notes)
            ? this.Original.Notes.TrimEnd() + Environment.NewLine + note
            : note;

    /// <summary>
    /// Measure is not deconstructed, matching the constructor, which does not take it either.
    /// </summary>
    public void Deconstruct(out ServiceDocumentListDto Original, out DateTime NewStart, out DateTime NewEnd,
        out decimal NewFigure, out bool InPlace)
    {
        Original = this.Original;
        NewStart = this.NewStart;
        NewEnd = this.NewEnd;
        NewFigure = this.NewFigure;
        InPlace = this.InPlace;
    }

    /// <summary>
    /// The derived figures print as well, so the printed text depends on Measure as well as on the
    /// stored period.
    /// </summary>
    private bool PrintMembers(StringBuilder builder) {
        builder.Append("Original = ");
        builder.Append((Object?)this.Original);
        builder.Append(", NewStart = ");
        builder.Append(this.NewStart.ToString());
        builder.Append(", NewEnd = ");
        builder.Append(this.NewEnd.ToString());
        builder.Append(", NewFigure = ");
        builder.Append(this.NewFigure.ToString());
        builder.Append(", InPlace = ");
        builder.Append(this.InPlace.ToString());
        builder.Append(", Measure = ");
        builder.Append(this.Measure.ToString());
        builder.Append(", OriginalFigure = ");
        builder.Append(this.OriginalFigure.ToString());
        builder.Append(", NewHours = ");
        // Outside its own measure, each derived figure falls back to the stored period's value.
        // With weekly hours 10 and new figure 12 under WeeklyHours, NewHours is 12 and
        // NewAllocation stays at the stored allocation.
        builder.Append(this.NewHours.ToString());
        builder.Append(", NewAllocation = ");
        builder.Append(this.NewAllocation.ToString());
        builder.Append(", ReducesAllocation = ");
        // This compares allocations only, so under the weekly-hours measure a cut in hours never
        // counts as a reduction.
        builder.Append(this.ReducesAllocation.ToString());
        return true;
    }
}
