using System.Text.Json;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Pure questions about a shift being put together:
/// duration, roles, the open shift, titles.
/// </summary>
public static class DrawerBooking
{
    /// <summary>
    /// Opening a saved shift puts the working copy on the paper; every
    /// question after that reads only the copy. A draft is a
    /// copy of what Book returns, so the two serialise identically or a
    /// restored draft opens looking changed.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new();

    /// <summary>
    /// The copy goes through a JSON round trip, so it shares no lists with the source. A null
    /// result gives an empty request.
    /// </summary>
    public static ApptBookRequest Clone(ApptBookRequest b) =>
        JsonSerializer.Deserialize<ApptBookRequest>(JsonSerializer.Serialize(b, Json), Json) ?? new ApptBookRequest();

    public static ApptBookRequest New(DateTime start, DateTime? end, IReadOnlyList<int> staff, IReadOnlyList<int> clients, string residentKey, TimeSpan? clickLength = null) => new()
    {
        Start = start,
        End = end is { } e && e > start ? e : start + (clickLength is { } c && c > TimeSpan.Zero ? c : ClickLength.Of(120)),
        Staff = staff.Distinct().Select((id, i) => new ApptBookStaffDto { WorkerId = id, Role = i == 0 ? BookingRole.Primary : BookingRole.Support, Billable = true }).ToList(),
        Clients = clients.Distinct().Select(id => new ApptBookClientDto { ClientId = id }).ToList(),
        BillingSplit = ApptBillingSplit.Even,
        FromHoldKey = residentKey,
    };
    public static void NormaliseRoles(List<ApptBookStaffDto> staff)
    {
        for (int i = 0; i < staff.Count; i++)
        {
            // A Break entry is made billable before it becomes Support, so turning it back into a
            // working role does not leave it unbilled.
            if (staff[i].Role == BookingRole.Break) staff[i].Billable = true;
            // Roles follow list order: the first entry is always Primary and the rest Support.
            // Removing or reordering staff therefore moves the Primary role with it.
            staff[i].Role = i == 0 ? BookingRole.Primary : BookingRole.Support;
        }
    }

    /// <summary>
    /// Picking a worker for a client with nobody paper-blocking them (no
    /// 2:1, no female-only) is the click-to-book case: it puts them on and
    /// normalises roles.
    /// </summary>
    public static void PutOn(ApptBookRequest b, int workerId)
    {
        // Putting on a worker who is already on the visit does nothing, and roles are not
        // normalised again.
        if (b.Staff.Any(s => s.WorkerId == workerId)) return;
        // A worker slot that was opened but left empty is filled first, so a new row is added only
        // when no such slot exists.
        var open = b.Staff.FirstOrDefault(s => s.WorkerId == null);              // opened Add worker empty
        if (open != null) open.WorkerId = workerId; else b.Staff.Add(new ApptBookStaffDto { WorkerId = workerId, Role = b.Staff.Count == 0 ? BookingRole.Primary : BookingRole.Support });
        NormaliseRoles(b.Staff);
    }

    /// <summary>1:1: puts the worker on the paper as the only person there,
    /// and out of the drawer (the worker in focus is the client in
    /// context -- offering to move her is nonsense). 2:1 and anything with
    /// several people on the paper stay: the client has two staff, and
    /// choosing one of them does not remove the other. Billing is not
    /// asked about at all when there is only one worker.</summary>
    public static void Take(ApptBookRequest b, int workerId, bool swaps)
    {
        // A swap happens only when the paper holds exactly one worker who is set; an open seat or
        // several staff go through PutOn, which adds instead of replacing.
        if (swaps && b.Staff is [{ WorkerId: not null }]) SwapIn(b, workerId);
        else PutOn(b, workerId);
    }
    public static void SwapIn(ApptBookRequest b, int workerId)
    {
        // The incoming worker is removed first so that he cannot end up on the visit twice, once
        // in the first slot and once where he already was.
        b.Staff.RemoveAll(s => s.WorkerId == workerId);
        // If that removal left the list empty, the worker is added, and NormaliseRoles then makes
        // him Primary.
        if (b.Staff.Count == 0) b.Staff.Add(new ApptBookStaffDto { WorkerId = workerId });
        else b.Staff[0].WorkerId = workerId;
        NormaliseRoles(b.Staff);
    }

    /// <summary>The one change the drawer makes alone: the same shift now
    /// books that other person. Everything the coordinator
    /// built by hand -- a 2:1, a different room, a note, a tag, one caring
    /// job striking lines -- is what makes this no longer "only the worker
    /// changed", and anything else in the drawer then leads the save as
    /// Edit. The swap's own software flags do not count against it: the
    /// drawer raised them for a person the coordinator chose, and the
    /// server's Force carry is what limits a human to switching People.</summary>
    public static bool OnlyWorkerChanged(ApptBookRequest opened, ApptBookRequest now)
    {
        // A change counts only for the same saved visit with exactly one worker before and after,
        // and with that worker different; a new visit, a 2:1, or no change at all falls through to
        // Edit.
        if (opened.Key == null || opened.Key != now.Key || opened.Staff.Count != 1 || now.Staff.Count != 1
            || opened.Staff[0].WorkerId == now.Staff[0].WorkerId)
        {
            return false;
        }

        // Both copies have their staff, overrides, cover priority, scope and from-date blanked so
        // that only the rest of the visit is compared; any other difference, such as a note, a
        // room or the time, makes this false.
        ApptBookRequest a = Clone(opened), c = Clone(now);
        a.Staff = c.Staff = new();
        a.Overrides = c.Overrides = new();
        a.OpenSeatPriority = c.OpenSeatPriority = null;
        a.Scope = c.Scope = ApptEditScope.ThisOccurrence;
        a.FromDate = c.FromDate = null;
        // The two copies are compared as JSON text with the same options, so a field that
        // serialises differently on the two sides counts as a change even when it means the same
        // thing.
        return JsonSerializer.Serialize(a, Json) == JsonSerializer.Serialize(c, Json);
    }
    /// <summary>
    /// The Switch People server asks (0110): the drawer's reasons carried
    /// into the body -- SWAP_NO_SEAT for a client the person does not work
    /// with, CANCELLED_SEAT for a made seat only she may fill -- so the
    /// override the coordinator already ticked authorises the swap instead
    /// of tripping again on Save. The scope and 'from' it carries are the
    /// drawer's own.
    /// </summary>
    public static ApptChangeWorkerRequest ChangeWorker(ApptBookRequest b)
    {
        // Null here means the seat is left open, and only then does the cover priority go into the
        // request.
        var to = b.Staff.Count > 0 ? b.Staff[0].WorkerId : null;
        // A SwapNoSeat reason is looked up for the incoming worker only. If there is none, or the
        // seat is being left open, a CancelledSeat reason is used instead.
        string? reason = to is { } w ? DrawerChecks.ReasonOf(b.Overrides, ApptCheckCode.SwapNoSeat, w) : null;
        reason ??= DrawerChecks.ReasonOf(b.Overrides, ApptCheckCode.CancelledSeat);
        return new ApptChangeWorkerRequest
        {
            Key = b.Key ?? "",
            Version = b.Version,
            WorkerId = to,
            Reason = reason,
            Scope = b.Scope,
            FromDate = b.Scope == ApptEditScope.ThisAndAfter ? b.FromDate : null,
            Priority = to is null ? b.OpenSeatPriority : null,
            NoNotice = b.NoNotice,
        };
    }

    /// <summary>A drag or resize of the live copy. A move from a date is the
    /// server's own line: Edit decides.</summary>
    public static void Move(ApptBookRequest b, DateTime start, DateTime end)
    {
        b.Start = start; b.End = end;
        // After a drag, the change applies to this occurrence alone, so any ThisAndAfter scope and
        // from-date are cleared.
        b.Scope = ApptEditScope.ThisOccurrence;
        b.FromDate = null;
    }

    /// <summary>Book it again: everything the old visit had, onto another
    /// day. The new visit is new -- it has nothing to send Edit about.</summary>
    public static ApptBookRequest Again(ApptBookRequest b, DateTime day)
    {
        var c = Clone(b);
        // Clearing the key and setting Version to 0 makes the copy a new booking rather than an
        // edit of the old visit.
        c.Key = null; c.Version = 0;
        c.Scope = ApptEditScope.ThisOccurrence;
        c.FromDate = null;
        c.FromHoldKey = null;                    // a copy holds no pins
        c.Recurrence = null;                     // a copied visit is once
        c.Overrides = new();                     // reasons were for the old day
        c.TravelOverride = null;
        (c.Start, c.End) = DrawerTimes.MoveToDay(b.Start, b.End, day.Date);
        return c;
    }

    /// <summary>The paper, as the booking takes it: staff then
    /// clients, de-duplicated.</summary>
    public static IReadOnlyList<int> People(ApptBookRequest b) =>
        b.Staff.Where(s => s.WorkerId is not null).Select(s => s.WorkerId!.Value)
            .Concat(b.Clients.Select(c => c.ClientId))
            .Distinct().ToList();

    /// <summary>Title line: the client
    /// names, never "Support client N". An open shift
    /// with no client falls back to the greyed lead's own prompt.</summary>
    public static string Title(IReadOnlyList<string> clients, string lead) => clients.Count switch
    {
        0 => string.IsNullOrWhiteSpace(lead) ? "Open shift" : lead,
        1 => clients[0],
        2 => $"{clients[0]} and {clients[1]}",
        _ => $"{clients[0]} and {clients.Count - 1} others",
    };

    public static string PriorityWords(CoverPriority p) => p switch
    {
        CoverPriority.Critical => "Critical",
        CoverPriority.High => "High",
        CoverPriority.Low => "Low",
        _ => "Standard",
    };

    /// <summary>How a change from a date is sent. The visit keeps whatever
    /// it has until then; the own-past-edit check is the server's, and its
    /// sentence is what names the day.</summary>
    public static string FromWords(DateTime from) => $"From {from.ToString("ddd d MMM", RosterView.En)} on";
    /// <summary>
    /// Only the date parts are compared, so a visit earlier today still counts as today and gives
    /// no message.
    /// </summary>
    public static string? FromWhy(DateTime visitDay, DateTime today) =>
        visitDay.Date < today.Date ? "A change from a date starts today or later" : null;
}
