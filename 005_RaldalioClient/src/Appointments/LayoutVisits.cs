using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The board already shaped each visit for the picture: what colour it carries
/// in the key, where to write it, and whether there are other clients on it.
/// </summary>
public static class LayoutVisits
{
    /// <summary>
    /// A null absence list means nobody is flagged as away or placed in a zone. Each card is shaped
    /// separately, so the output has one entry per card, in the same order.
    /// </summary>
    public static IReadOnlyList<LayoutVisit> FromCards(
        IEnumerable<ApptShiftCardDto> shifts,
        IReadOnlyDictionary<int, ApptKindDto> kinds,
        IReadOnlyList<ApptAbsenceDto>? absences = null) =>
        [.. shifts.Select(s => FromCard(s, kinds, absences))];

    /// <summary>
    /// The place name wins over the address for both the start and the end place. The suburb is
    /// worked out from whichever of the two was used.
    /// </summary>
    public static LayoutVisit FromCard(
        ApptShiftCardDto s,
        IReadOnlyDictionary<int, ApptKindDto> kinds,
        IReadOnlyList<ApptAbsenceDto>? absences = null)
    {
        // A card with its own work ignores the kind table, so its kind stays null and it never
        // counts as a sleepover or as at the house. An unknown kind id also gives null rather than
        // throwing.
        ApptKindDto? kind = s.Own is null ? kinds.GetValueOrDefault(s.KindId) : null;
        // The name falls back from the card's own type, to the kind table, to the word "Shift", so
        // every visit always has a kind name.
        string kindName = s.Own?.TypeName ?? kind?.Name ?? "Shift";

        // A visit with nobody on it that has not been deleted is a gap.
        bool gap = s.WorkerId is null && s.State != ShiftState.Deleted;

        // Cover fields and gap fields exclude each other. On a gap the vacated name means who
        // left, while on a staffed visit the same name means who is being covered. Cover reason
        // and word also need a vacated worker id.
        return new LayoutVisit
        {
            Key = s.Key,
            Start = s.Start,
            End = s.End,
            ShiftStart = s.ShiftStart,
            ShiftEnd = s.ShiftEnd,
            WorkerId = s.WorkerId,
            WorkerName = s.WorkerName,
            VacatedName = gap ? s.VacatedWorkerName : null,
            VacatedLeft = gap && s.OpenReason == OpenReason.Termination,
            // Only from a leave or a training day - not from a request left to
            // resolve, which says somebody is still on it.
            WorkerAway = gap && !s.OpenLapsed
                && s.OpenReason is OpenReason.Leave or OpenReason.Training,
            CoverForName = gap ? null : s.VacatedWorkerName,
            CoverWhy = gap || s.VacatedWorkerId is null ? null : s.OpenWhy,
            CoverWord = gap || s.VacatedWorkerId is null ? null : s.VacatedWord,
            Title = s.MeetingTitle ?? (
                s.OnSharedRoster && s.Clients.Count == 0 && s.OtherClients > 0
                    ? RosterShareRules.Unnamed(s.OtherClients)
                    // Own work is named by what it is, not by whoever it is with.
                    : kindName),
            Clients = [.. s.Clients.Select(c => new LayoutClient
            {
                Id = c.ClientId,
                Name = c.ClientName,
                Start = c.Start,
                End = c.End,
                Outcome = c.Outcome,
                CancelledBy = c.CancelledBy,
                Service = c.ServiceType,
                Away = ClientAway(c.ClientId, s, absences)
            })],
            OtherClients = s.ClientSide ? 0 : s.OtherClients,
            HouseName = s.GroupName,
            KindName = kindName,
            KindColour = s.Own is null ? kind?.Colour ?? "grey" : "green",
            Sleepover = kind is not null && kind.Category == WorkCategory.Sleepover,
            AtHouse = kind?.AtHouse == true,
            Place = s.PlaceName ?? FirstLine(s.PlaceAddress),
            Suburb = RosterView.SuburbAfter(s.PlaceName ?? FirstLine(s.PlaceAddress), s.PlaceSuburb),
            PlaceId = s.PlaceId,
            EndPlaceId = s.EndPlaceId,
            EndPlace = s.EndPlaceName ?? FirstLine(s.EndPlaceAddress),
            EndSuburb = RosterView.SuburbAfter(s.EndPlaceName ?? FirstLine(s.EndPlaceAddress), s.EndPlaceSuburb),
            StartedAtPlaceId = s.StartedAtPlaceId,
            StartedAtWords = s.StartedAtWords,
            FinishedAtPlaceId = s.FinishedAtPlaceId,
            FinishedAtWords = s.FinishedAtWords,
            Phase = s.State switch
            {
                ShiftState.Delivered => VisitPhase.Approved,
                ShiftState.Deleted => VisitPhase.Removed,
                _ => s.AwaitsReview ? VisitPhase.AwaitingReview
                   : s.Auto ? VisitPhase.ApprovedAutomatically
                   : VisitPhase.Planned
            },
            Outcome = s.Outcome,
            CancelledBy = s.CancelledBy,
            Paid = s.Paid,
            Clash = s.Clash,
            ReplacesKey = s.ReplacesShiftId is { } r ? $"s{r}" : null,
            AskedAboutCancelled = s.AskedAboutCancelled,
            Critical = s.CoverPriority == CoverPriority.Critical,
            OpenWhy = gap ? s.OpenWhy : null,
            OpenLapsed = gap && s.OpenLapsed,
            ZoneWord = RosterView.ZoneHit(s, absences),
            LinkKind = s.LinkKind,
            IsSupervision = s.Supervision is not null,
            OnTheDayCorrections = s.OnTheDayCorrections,
            LinkRole = s.LinkKind is { } ? OverlapRules.LinkWord(s.LinkKind, s.Role) : null,
            // Handed over between two people rather than covered - worth drawing,
            // since without it a change of hands reads as a gap nobody was there for.
            Handover = s.HandoverFrom is not null,
            DuringSupport = s.DuringSupport,
            Contractor = s.Contractor,
            Invoiced = s.Invoiced,
            Holiday = s.Holiday,
            SeriesRule = s.SeriesId is not null ? s.Repeats ?? "" : null,
            Note = string.IsNullOrWhiteSpace(s.Notes) ? null : s.Notes.Trim(),
            ManagementNote = string.IsNullOrWhiteSpace(s.InternalNotes) ? null : s.InternalNotes.Trim(),
            ReassignedTo = Links(s.ReassignedTo),
            CoveredBy = Links(s.CoveredBy),
            ReassignedFrom = Links(s.ReassignedFrom),
            Covering = Links(s.Covering)
        };
    }

    /// <summary>
    /// Each link keeps only its key, title, times and words; the list is rebuilt, so the card's own
    /// list is never handed to the view.
    /// </summary>
    private static List<LayoutLink> Links(List<ApptInPlaceDto> links) =>
        [.. links.Select(l => new LayoutLink(l.Key, l.Title, l.Start, l.End, l.Words))];

    /// <summary>
    /// Whether a client's band should carry a note that they are away during the visit.
    /// </summary>
    public static bool ClientAway(
        int clientId, ApptShiftCardDto s, IReadOnlyList<ApptAbsenceDto>? absences) =>
        absences is not null && absences.Any(a =>
            a.IsClient
            && a.PersonId == clientId
            && a.Start < s.End && a.End > s.Start);

    /// <summary>
    /// The shaded blocks already shaped, one per placed row.
    /// </summary>
    public static IReadOnlyList<LayoutZone> FromAbsences(IEnumerable<ApptAbsenceDto> absences) =>
        [.. absences.Select(FromAbsence)];

    /// <summary>
    /// The first rule that matches wins. A client is always ClientAway, then leave, then hard or
    /// auto-declining blocks. Only what is left can be lunch or training. Only leave can be unpaid;
    /// every other kind counts as paid.
    /// </summary>
    public static LayoutZone FromAbsence(ApptAbsenceDto a) => new()
    {
        Kind = a.IsClient ? ZoneKind.ClientAway
            : a.Kind == AbsenceKind.Leave ? ZoneKind.Leave
            : a.Enforcement is BlockEnforcement.Block or BlockEnforcement.AutoDecline
                ? ZoneKind.Unavailable
                // Lunch is recognised by its label.
                : string.Equals(a.Label.Trim(), "Lunch", StringComparison.OrdinalIgnoreCase)
                ? ZoneKind.Lunch
                : ZoneKind.TrainingOrMeeting,
        PersonId = a.PersonId,
        IsClient = a.IsClient,
        Start = a.Start,
        End = a.End,
        Label = a.Label,
        Abbreviation = a.Abbreviation,
        Paid = a.Kind != AbsenceKind.Leave || a.Paid,
        Note = a.IsClient ? a.Note : null,
        Took = [.. a.Took.Select(t => new LayoutTook(t.Date, t.Name))]
    };

    /// <summary>
    /// A blank address gives null. Otherwise the text before the first comma is kept, so "12 Oak
    /// St, Northside" becomes "12 Oak St", and an address with no comma is kept whole.
    /// </summary>
    private static string? FirstLine(string? address) =>
        string.IsNullOrWhiteSpace(address) ? null : address.Split(',')[0].Trim();
}
