using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// What one shift is called in a list: its type and its hours, and how a shift with several
/// clients is split into parts.
/// </summary>
public static class DrawerParts
{
    /// <summary>How much a fresh split off the end holds, before the hours are changed.</summary>
    public static readonly TimeSpan FirstLength = TimeSpan.FromHours(1);

    /// <summary>True when a multi-client shift is already written in parts.</summary>
    public static bool InParts(ApptBookRequest b) =>
        b.Clients.Count > 0 && b.Clients.All(c => c.Start.HasValue && c.End.HasValue);

    /// <summary>Only the client's work types still in use.</summary>
    public static IEnumerable<ApptClientShiftTypeDto> Types(IEnumerable<ApptClientShiftTypeDto> types) =>
        types.Where(t => t.IsActive);

    /// <summary>
    /// Gives every entry of a multi-client shift that has no hours of its own the next slice
    /// of the shift.
    /// </summary>
    public static void Fill(ApptBookRequest b)
    {
        // A lone client always covers the whole shift, and an empty or inverted span has no slice
        // to give out.
        if (b.Clients.Count < 2 || b.End <= b.Start) return;
        // The unset entries are copied first because each assignment changes which ends Next sees;
        // each newly filled entry moves the next one along.
        foreach (var c in b.Clients.Where(c => c.Start is null || c.End is null).ToList())
            (c.Start, c.End) = Next(b, c);
    }

    /// <summary>
    /// The time a person should start being booked into: where the latest of the other entries
    /// ends, or the start of the shift when that is already its end. The new entry takes
    /// <see cref="FirstLength"/> from there, clamped to the shift.
    /// </summary>
    public static (DateTime Start, DateTime End) Next(ApptBookRequest b, ApptBookClientDto? who = null)
    {
        // The entry being placed is left out so its own stale end cannot push it forward; with no
        // other ends set it starts at the shift's start.
        var next = b.Clients.Where(c => c != who && c.End is not null)
                            .Select(c => c.End!.Value).DefaultIfEmpty(b.Start).Max();
        // When the other entries already reach the shift's end there is no room left, so the new
        // slice wraps back to the start and overlaps.
        if (next >= b.End) next = b.Start;
        // Shift 9:00–12:00, others end at 11:30: the slice is 11:30–12:00, not 11:30–12:30.
        var end = next + FirstLength > b.End ? b.End : next + FirstLength;
        return (next, end);
    }

    /// <summary>
    /// Books a client into a span of the shift, or moves them if already on it; a span that covers
    /// the whole shift is stored as no hours only when that client is alone.
    /// </summary>
    public static void Add(ApptBookRequest b, int clientId, DateTime start, DateTime end, int? typeId = null)
    {
        // A span that reaches past either end of the shift counts as the whole shift.
        var whole = start <= b.Start && end >= b.End;
        var c = b.Clients.FirstOrDefault(x => x.ClientId == clientId);
        if (c is not null)
        {
            (c.Start, c.End) = whole && b.Clients.Count == 1 ? ((DateTime?)null, (DateTime?)null) : (start, end);
            // A missing type keeps the client's current one rather than clearing it.
            c.ClientShiftTypeId = typeId ?? c.ClientShiftTypeId;
            return;
        }
        // A single client still on the whole shift keeps the larger side left around the new one.
        if (b.Clients is [{ Start: null } current])
        {
            (current.Start, current.End) = start - b.Start >= b.End - end
                ? ((DateTime?)b.Start, start) : (end, b.End);
        }
        // Only the very first client on an empty shift may take the whole shift without hours;
        // later ones always carry their span.
        b.Clients.Add(new ApptBookClientDto
        {
            ClientId = clientId, ClientShiftTypeId = typeId,
            Start = whole && b.Clients.Count == 0 ? null : start,
            End = whole && b.Clients.Count == 0 ? null : end,
        });
    }

    /// <summary>
    /// The hours under a client's name, saying what they are: the whole shift or its own slice,
    /// with the client's type or the shift's.
    /// </summary>
    public static string Line(
        ApptBookRequest b,
        ApptBookClientDto c,
        IEnumerable<ApptKindDto> kinds,
        IEnumerable<ApptClientShiftTypeDto> types)
    {
        // A client's own type takes precedence; a type id not among the given types gives no name
        // rather than falling back to the shift's type.
        var type = c.ClientShiftTypeId is { } tid
            ? types.FirstOrDefault(x => x.Id == tid)?.Name
            : kinds.FirstOrDefault(k => k.Id == b.KindId)?.Name;
        // An entry with no hours of its own is the whole shift.
        var span = c?.Start is { } s && c.End is { } e ? SeriesRules.Span(s, e) : "The whole shift";
        return type is null ? span : span + " · " + type;
    }
}
