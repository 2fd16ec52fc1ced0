/*
 * Describes, for one client, what attendance documentation is needed and whether it has been met.
 * The enum value is sent together with its display text.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptDocumentNeedDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";

    public AttendanceDocumentNeed Needs { get; set; }
    public string NeedsWords { get; set; } = "";

    /// <summary>
    /// When defaults to BeforeCheckOut and Writable to true. An instance built without setting them
    /// therefore reads as writable and due before check-out.
    /// </summary>
    public AttendanceDocumentation When { get; set; } = AttendanceDocumentation.BeforeCheckOut;

    public bool Sil { get; set; }
    public bool Writable { get; set; } = true;
    public int Days { get; set; }
    public bool EachShift { get; set; }
    public bool Met { get; set; }
    public DateTime? LastJournalAt { get; set; }
    public DateTime? LastNoteAt { get; set; }
    public string? NotWritableWhy { get; set; }
    public string? InsteadWhy { get; set; }
}
