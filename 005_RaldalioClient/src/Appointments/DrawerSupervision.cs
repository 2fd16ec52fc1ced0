/*
 * Reshapes an appointment booking request into a supervision and edits its people rows in place.
 * The request's Staff list holds seats marked Staff or Supervisor. Into rebuilds whatever was
 * picked as one staff seat and one supervisor seat. The editing methods then change rows while
 * keeping the lead as the first Supervisor row. SupervisorFor fills an empty or clashing lead from
 * the staff member's team leader or else the asker. The remaining methods only read the request
 * and the choices passed in, to decide what to offer, whether people are still needed and what
 * words to show; nothing is kept between calls.
 */
namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

/// <summary>
/// Supervision books its people the other way round. Everywhere else the one asked
/// to do a piece of work is the first seat: of a usual shift, the care or the drive.
/// But a supervision supervises the people at it. The supervisor is the first seat,
/// the staff are under it.
///
/// Seats marked <see cref="BookingRole.Staff"/> are the staff being supervised;
/// seats marked <see cref="BookingRole.Supervisor"/> are the people doing it. Ordinary
/// work is all-Staff, which stays every other booking's whole meaning.
///
/// Both sides can hold more than one person: a supervisor to a group and two staff to
/// somebody. The lead is not the first row on the sheet but the first row on the
/// supervisors' side, so making another supervisor the lead moves him up to that row.
///
/// The supervision type is never offered in the type menu.
/// </summary>
public static class DrawerSupervision
{
    /// <summary>
    /// What these people are called. They are not workers: nobody is hired to supervise,
    /// a carer or a nurse who can is asked for it. Written once, so the drawer and a
    /// person's page say the same things.
    /// </summary>
    public const string StaffLabel = "Staff member";
    public const string SupervisorLabel = "Supervisor";

    /// <summary>
    /// What the front sheet says instead of a client when there is none, and why there
    /// is none. A supervision is not to somebody, but somebody's time is claimed for it,
    /// and that time is claimed against the people talked about and written up.
    /// </summary>
    public const string NoClientWords =
        "No client now. When the supervision is finished, its time is claimed against the clients you talked about.";

    /// <summary>
    /// What the supervisor list says about who is in it. Only people who can run one are
    /// offered; a care assistant is in the staff list because he can be supervised.
    /// </summary>
    public const string SupervisorNote = "Only people who can run supervisions are offered.";

    /// <summary>What the two sides of a supervision are asked about, written once.</summary>
    public const string StaffSide = "Staff";
    public const string SupervisorsSide = "Supervisors";

    /// <summary>
    /// What it is called once a second supervisor comes into the sheet: "Leads". Written
    /// once, so the sheet and somebody's diary say the same thing.
    /// </summary>
    public const string LeadWords = "Leads";
    public const string LeadNote = "The lead starts it, keeps it going and finishes it. The others join, write notes and can take the lead.";

    /// <summary>
    /// The supervision type, the one with <see cref="WorkCategory.Supervision"/>. There
    /// is at most one.
    /// </summary>
    public static ApptKindDto? Kind(IEnumerable<ApptKindDto> kinds)
        => kinds.FirstOrDefault(k => k.Category == WorkCategory.Supervision);

    /// <summary>
    /// Whether this is the supervision type. On the kind, not on the category, so a
    /// caller that has only the kind still sees staff and people who can supervise
    /// offered to it, instead of every care assistant.
    /// </summary>
    public static bool Is(ApptKindDto? kind)
        => kind is not null && kind.Category == WorkCategory.Supervision;

    /// <summary>
    /// Whether a type has been taken out of the catalogue: the office type, once a
    /// supervision type exists. Ordinary work is never retired here.
    /// </summary>
    public static bool Retired(ApptKindDto kind, IEnumerable<ApptKindDto> kinds)
        => kind.Category == WorkCategory.Office && kind.KmPolicy == WorkKmPolicy.Office
            && kinds.Any(Is);

    /// <summary>
    /// Whether a type belongs in the type menu: never the supervision type; otherwise the
    /// live catalogue, plus the type an appointment already has, so an old shift can
    /// still be opened and shown as itself.
    /// </summary>
    public static bool InTypeList(ApptKindDto kind, IEnumerable<ApptKindDto> kinds, int? ownKindId)
        => !Is(kind) && (kind.Id == ownKindId || !Retired(kind, kinds));

    /// <summary>Whether choosing this type changes the form away from a supervision.</summary>
    public static bool TypeChanges(ApptKindDto kind) => !Is(kind);

    /// <summary>
    /// <paramref name="officeId"/> is the one office, where there is only one: there is
    /// no office row to choose and nowhere to type the address, so the later gate would
    /// turn the book off with nothing on the screen to open, and nothing to say why.
    /// </summary>
    public static void Into(ApptBookRequest b, IReadOnlyList<ApptStaffChoiceDto> choices, int? officeId)
    {
        // Only workers already chosen count. Empty seats drop out through OfType and a person in
        // two seats counts once, so first appearance decides the order. For example, seats holding
        // 7, nothing, 7 and 9 give 7 then 9.
        var who = b.Staff.Select(s => s.WorkerId).OfType<int>().Distinct().ToList();
        var me = choices.FirstOrDefault(c => c.IsMe);

        int? staff = null, supervisor = null;
        // With two or more people the first becomes staff and the second supervisor; anyone after
        // the second is gone once the sheet is rebuilt below.
        if (who.Count >= 2)
        {
            staff = who[0]; supervisor = who[1];
        }
        else if (who.Count == 1 && me is not null && me.CanSupervise && who[0] == me.Id)
        {
            // Already on the sheet as the asker, who can supervise: the asker goes in as
            // the supervisor and the staff row stays open.
            supervisor = me.Id;
        }
        else if (who.Count == 1)
        {
            // A single person who is not a supervising asker becomes the staff member, whichever
            // seat they were in before.
            staff = who[0];
        }
        // Only an empty supervisor is filled. With nobody picked, staff is null, and SupervisorFor
        // can still return the asker.
        supervisor ??= SupervisorFor(staff, choices);

        // The sheet becomes exactly two seats, staff first, and either may be empty.
        b.Staff = [Seat(staff, BookingRole.Staff), Seat(supervisor, BookingRole.Supervisor)];
        // Supervision is internal and never leaves a one-to-one: whatever was picked for
        // the client before is gone. Otherwise the form would go on reading as claimable.
        b.Clients.Clear();
        b.OpenSeatPriority = null;
        // The single office is filled in only when neither a place nor an address was chosen, so a
        // place already picked is kept.
        if (b.PlaceId is null && string.IsNullOrWhiteSpace(b.PlaceAddress) && officeId is { } o)
            b.PlaceId = o;
    }

    /// <summary>
    /// Who normally supervises <paramref name="staff"/>: their own team leader, where
    /// that person can run one, so a supervision comes up correct before anybody touches
    /// it. Failing that, the asker, where they can run one and are not the staff member.
    /// </summary>
    public static int? SupervisorFor(int? staff, IReadOnlyList<ApptStaffChoiceDto> choices)
    {
        // Null when staff is null or not among the choices, which leaves only the asker fallback.
        var leader = choices.FirstOrDefault(c => c.Id == staff)?.LeaderId;
        // For example, staff 7 with leader 12 returns 12 only if 12 is in the choices with
        // CanSupervise. A leader id equal to the staff member's own is skipped.
        if (leader is int s && s != staff && choices.Any(c => c.Id == s && c.CanSupervise))
            return s;
        // With no asker who can supervise, or when the asker is the staff member, the result is
        // null and the lead row stays empty.
        var me = choices.FirstOrDefault(c => c.IsMe && c.CanSupervise && c.Id != staff);
        return me?.Id;
    }

    /// <summary>
    /// Put a person into a row. He leaves any other row he was in. The rows on the other
    /// side keep what is already there, the way a care pick keeps the care and the
    /// driver. The lead is the first supervisor row.
    /// </summary>
    public static void Pick(ApptBookRequest b, int row, int workerId, IReadOnlyList<ApptStaffChoiceDto> choices)
    {
        // A short sheet is padded to a staff seat and then a supervisor seat, so rows 0 and 1 can
        // always be written.
        while (b.Staff.Count < 2)
            b.Staff.Add(Seat(null, b.Staff.Count == 0 ? BookingRole.Staff : BookingRole.Supervisor));

        b.Staff[row].WorkerId = workerId;
        // The one picked as staff is never the lead as well, and an empty lead row is
        // filled: either way the lead falls back to whoever normally runs it.
        var lead = LeadRow(b);
        // Only a staff pick touches the lead. For example, with Staff 7 and Supervisor 12, picking
        // 12 as staff refills the lead from SupervisorFor(12), which never returns 12 itself.
        if (IsStaff(b.Staff[row]) && lead is int l
            && (b.Staff[l].WorkerId is null || b.Staff[l].WorkerId == workerId))
            b.Staff[l].WorkerId = SupervisorFor(workerId, choices);

        // One row a person, whichever side it came from.
        for (var i = 0; i < b.Staff.Count; i++)
            if (i != row && b.Staff[i].WorkerId == workerId)
                b.Staff[i].WorkerId = null;
    }

    /// <summary>The worker already written into a side: the first staff row for 0, otherwise the lead.</summary>
    public static int? In(ApptBookRequest b, int seat)
    {
        // Seat 0 means the first Staff row; any other number means the lead. With no such row the
        // index is -1 and the answer is null.
        var i = seat == 0
            ? b.Staff.FindIndex(IsStaff)
            : LeadRow(b) ?? -1;
        return i < 0 ? null : b.Staff[i].WorkerId;
    }

    /// <summary>Whether a row is one of the people being supervised, rather than one running it.</summary>
    public static bool IsStaff(ApptBookStaffDto row) => row.Role == BookingRole.Staff;

    /// <summary>
    /// The rows on one side, in order. Staff before their supervisor reads top-down the
    /// way people are told about themselves: who it is for, then who is running it.
    /// </summary>
    public static IReadOnlyList<int> Rows(ApptBookRequest b, bool staff)
        => Enumerable.Range(0, b.Staff.Count).Where(i => IsStaff(b.Staff[i]) == staff).ToList();

    /// <summary>
    /// The row of the supervisor who leads it: the first row on the supervisors' side.
    /// </summary>
    public static int? LeadRow(ApptBookRequest b)
    {
        // Rows keep their list order, so moving a Supervisor row earlier is what changes the lead.
        var i = b.Staff.FindIndex(r => !IsStaff(r));
        return i < 0 ? null : i;
    }

    /// <summary>Whether the sheet has more than two people's rows, which is when it becomes a group supervision.</summary>
    public static bool Group(ApptBookRequest b) => b.Staff.Count > 2;

    /// <summary>
    /// Another person, on one side or the other. A blank row to choose somebody from:
    /// a staff row goes after the last staff row, a supervisor row at the end.
    /// </summary>
    public static int Add(ApptBookRequest b, bool staff)
    {
        // For example, with Staff, Staff, Supervisor, a new staff row goes in at 2 and pushes the
        // supervisor to 3. With no staff rows it goes in at 0. Supervisor rows go at the end, so
        // the lead never moves.
        var at = staff ? (Rows(b, true) is { Count: > 0 } s ? s[s.Count - 1] + 1 : 0) : b.Staff.Count;
        b.Staff.Insert(at, Seat(null, staff ? BookingRole.Staff : BookingRole.Supervisor));
        return at;
    }

    /// <summary>
    /// Take a row off, but never the last one on its side: that one is only emptied.
    /// </summary>
    public static void Remove(ApptBookRequest b, int row)
    {
        // An index outside the sheet does nothing.
        if (row < 0 || row >= b.Staff.Count) return;
        // The count includes the row itself, so more than one means the side keeps a row. Emptying
        // the last keeps both sides present, and Needed then reports it as still to fill.
        if (Rows(b, IsStaff(b.Staff[row])).Count > 1) b.Staff.RemoveAt(row);
        else b.Staff[row].WorkerId = null;
    }

    /// <summary>
    /// A row left empty is taken off, or emptied where it is the last on its side.
    /// </summary>
    public static void DropEmpty(ApptBookRequest b, int row)
    {
        // A row that holds somebody is left alone.
        if (row >= 0 && row < b.Staff.Count && b.Staff[row].WorkerId is null) Remove(b, row);
    }

    /// <summary>
    /// Send one in instead: they lead. The supervisor row moves up to the lead's place,
    /// so the first supervisor row is always the lead.
    /// </summary>
    public static void MakeLead(ApptBookRequest b, int row)
    {
        // Staff rows and indexes outside the sheet are ignored; only a Supervisor row can be made
        // lead.
        if (row < 0 || row >= b.Staff.Count || IsStaff(b.Staff[row])) return;
        var lead = LeadRow(b);
        if (lead is not int l || l == row) return;

        // The row is moved, not swapped. Supervisor rows 1, 2 and 3, with 3 made lead, become 3,
        // 1, 2. Because the lead comes before the row, removing the row first leaves the lead
        // index unchanged.
        var who = b.Staff[row];
        b.Staff.RemoveAt(row);
        b.Staff.Insert(l, who);
    }

    /// <summary>
    /// Who one row can take: anybody not already in the sheet, not from an agency, and
    /// with the matching placement. A supervisor row is offered only people who can
    /// supervise; a staff row is offered everybody else as well.
    /// </summary>
    public static IReadOnlyList<ApptStaffChoiceDto> Options(
        IReadOnlyList<ApptStaffChoiceDto> choices, ApptBookRequest b, int row)
    {
        // A row past the end counts as a staff row, so a row not yet added offers everybody who
        // can be staff.
        var staff = row >= b.Staff.Count || IsStaff(b.Staff[row]);
        // This row's own person is not excluded, so the current choice stays in its own list.
        var others = b.Staff.Where((_, i) => i != row).Select(s => s.WorkerId).OfType<int>().ToHashSet();
        // Agency people and anybody whose Placement is not Walk are never offered, on either side.
        return choices.Where(c => !c.IsAgency && (staff || c.CanSupervise) && !others.Contains(c.Id)
            && c.Placement == ApptPlacement.Walk).ToList();
    }

    /// <summary>
    /// What to say about somebody on the sheet: their position, and on a supervisor row,
    /// whose team leader they are among the staff on the sheet.
    /// </summary>
    public static string? PositionWords(ApptStaffChoiceDto? person, int row, ApptBookRequest b,
        IReadOnlyList<ApptStaffChoiceDto> choices)
    {
        if (person is null) return null;
        // The first staff member on the sheet whose team leader this supervisor is.
        var lead = row < b.Staff.Count && !IsStaff(b.Staff[row])
            ? Rows(b, true).Select(i => b.Staff[i].WorkerId).OfType<int>()
                .Select(s => choices.FirstOrDefault(c => c.Id == s)).OfType<ApptStaffChoiceDto>()
                .FirstOrDefault(s => s.LeaderId == person.Id && s.Id != person.Id)
            : null;
        // Blank parts drop out before the join. A person with neither a position nor a staff
        // member they lead gives an empty string, not null.
        return string.Join(" · ", new[] { person.Position,
            lead is null ? null : BookingRules.First(lead.Name) + "'s team leader" }
            .Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// The chip title for a group supervision: the first names of the staff, the last
    /// one joined with "and".
    /// </summary>
    public static string? GroupTitle(IReadOnlyList<string> staffNames)
    {
        // Blank names are dropped before counting, so unnamed staff still give the plain title.
        var who = staffNames.Where(n => !string.IsNullOrWhiteSpace(n)).Select(BookingRules.First).ToList();
        // Three names give "Group supervision · " followed by the first two joined by a comma,
        // then " and " and the third.
        return who.Count switch
        {
            0 => "Group supervision",
            1 => "Group supervision · " + who[0],
            _ => "Group supervision · " + string.Join(", ", who.Take(who.Count - 1)) + " and " + who[^1],
        };
    }

    /// <summary>
    /// A blank name leaves just the word. Otherwise the name is used as given, not passed through
    /// BookingRules.First as GroupTitle does.
    /// </summary>
    public static string Title(string? staffName)
        => string.IsNullOrWhiteSpace(staffName) ? "Supervision" : "Supervision · " + staffName;

    /// <summary>
    /// Whether the sheet still needs somebody: a row is empty, nobody is staff on it, or
    /// nobody is running it.
    /// </summary>
    public static bool Needed(ApptBookRequest b)
        => b.Staff.Any(r => r.WorkerId is null) || Rows(b, true).Count == 0 || LeadRow(b) is null;

    /// <summary>
    /// One worker's next shift for the create sheet, from the same row the grid's
    /// summary strip builds from. The words are what the sheet prints and the tone is
    /// the one <see cref="DrawerChecks.TravelTone"/> gives, so the sheet and the strip
    /// say the same thing in the same colour. Nothing when the worker is not checked.
    /// </summary>
    public static (string Text, string Tone)? NextLine(ApptBookCheckDto? check, int workerId)
    {
        // No check, or a worker the check does not list, gives null, and the sheet shows no line.
        var worker = check?.Workers.FirstOrDefault(w => w.WorkerId == workerId);
        if (worker is null) return null;
        var travel = worker.Travel.FirstOrDefault(t => t.Side == ApptTravelSide.Next);
        // A checked worker with no Next travel entry still gets a line, with an empty tone.
        if (travel is null) return ("Nothing after it today", "");
        // The title falls back to "a shift", and the start time is added only when At is set.
        // Blank travel text drops out of the join.
        return (string.Join(" · ", new[] { "Next: " + (travel.Title ?? "a shift")
                + (travel.At is { } at ? ", starts " + SeriesRules.Clock(at) : ""), travel.Text }
            .Where(x => !string.IsNullOrWhiteSpace(x))), DrawerChecks.TravelTone(travel));
    }

    /// <summary>
    /// Every seat is billable, supervisor seats included; only Role tells the sides apart.
    /// </summary>
    private static ApptBookStaffDto Seat(int? workerId, BookingRole role) => new()
    {
        WorkerId = workerId,
        Role = role,
        Billable = true,
    };
}
