namespace Raldalio.Client.Appointments;

/// <summary>One row of the details block: a label and what it has to say.</summary>
public sealed record DetailRow(string Label, string Value, string Tone = "", string? Kind = null);

/// <summary>The rows the details block says each kind of shift in.</summary>
public static class DetailRows
{
    /// <summary>The words the day notes block cannot be renamed in.</summary>
    public const string ManagementNotesLabel = "Management notes";
    /// <summary>
    /// The booking's words: the shift's allocation, the hours charged, the
    /// expenses and the mileage. Each thing carries its own status word, and
    /// where nothing is to bill the row is still there, because absent and
    /// never-decided mean different things.
    /// </summary>
    public static IReadOnlyList<DetailRow> PayCharge(Raldalio.Application.DTOs.AppointmentCentre.ApptPayChargeDto p)
    {
        var rows = new List<DetailRow>();
        foreach (var r in p.Pay)
        {
            // Only the "Delivered" and "Remainder" rows carry a time span, and only when both ends
            // are set; every other pay row is just its label.
            var span = r.Label is "Delivered" or "Remainder" && r.Start is { } a && r.End is { } b
                ? " " + RosterView.Span(a, b) : "";
            // A row with no hours shows its words alone, so a zero-hour row never reads as a
            // duration of nothing.
            rows.Add(new DetailRow(r.Label + span,
                r.Hours > 0 ? DetailWords.Dur(r.Hours) + " · " + r.Words : r.Words));
        }
        foreach (var c in p.Charge)
        {
            // The client's first name is added only when more than one client is charged; a single
            // charge row stays plain "Charge".
            var label = p.Charge.Count > 1 ? "Charge · " + DetailWords.First(c.ClientName) : "Charge";
            // For a charged row, empty parts are dropped before joining, so a missing service or
            // status leaves no doubled separator.
            var words = c.Charged
                ? string.Join(" · ", new[] { DetailWords.Dur(c.Hours), c.Service, c.Words }.Where(w => !string.IsNullOrEmpty(w)))
                : c.Words ?? "No";
            rows.Add(new DetailRow(label, words));
        }
        // The Km row appears only when there is wording for it; an empty string is treated the
        // same as null.
        if (p.KmWords is { Length: > 0 } kmw)
            rows.Add(new DetailRow("Km", kmw));
        return rows;
    }
    /// <summary>
    /// What a booked car is for: when it is booked, what it covers, whether
    /// it repeats, and who booked it.
    /// </summary>
    public static IReadOnlyList<DetailRow> Car(Raldalio.Application.DTOs.AppointmentCentre.ApptVisitCarDto car)
    {
        var rows = new List<DetailRow>
        {
            new("Booked", car.AllDay ? "All day · " + RosterView.Span(car.Start, car.End) : RosterView.Span(car.Start, car.End)),
        };
        // An all-day booking covers the whole day already, so the Covers row is skipped for it.
        if (!car.AllDay && car.Covers is { Length: > 0 } cov)
            rows.Add(new DetailRow("Covers", cov));
        if (car.Repeats) rows.Add(new DetailRow("Repeats", "Goes with every shift in this repeat"));
        // The count gets a plural "s" only above one, so 1 reads "1 more shift" and 3 reads "3
        // more shifts".
        if (car.AlsoCount > 0) rows.Add(new DetailRow("Also", car.AlsoCount + " more shift" + (car.AlsoCount > 1 ? "s" : "") + " that day"));
        if (car.BookedBy is { Length: > 0 } by) rows.Add(new DetailRow("Booked by", by));
        // This row is always added, because travel by pool car never earns personal mileage.
        rows.Add(new DetailRow("Travel by", "Pool car · no personal mileage"));
        return rows;
    }
    /// <summary>
    /// The well's words: what the shift is in. Staff, clients, the shift
    /// type and the rest are labelled rows, each saying only what the shift
    /// actually has: no place row when there is no place, nothing about
    /// mileage, no service type or notes row that would only say there is
    /// none. Sharing a place across the day is the only thing the page
    /// decides here, because people repeat a place every shift.
    /// </summary>
    public static IReadOnlyList<DetailRow> Appointment(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftDetailDto d, Raldalio.Application.DTOs.AppointmentCentre.ApptKindDto? kind)
    {
        var c = d.Card;
        // Staff and client rows are always present, so an unassigned or clientless shift still
        // says so.
        var rows = new List<DetailRow>
        {
            new("Staff", c.WorkerName ?? "Nobody yet"),
            c.Clients.Count switch
            {
                0 when c.OtherClients > 0 => new DetailRow("Clients", Others(c.OtherClients)),
                0 => new DetailRow("Client", "No client"),
                1 when c.OtherClients == 0 || d.AsClient => new DetailRow("Client", c.Clients[0].ClientName + PartWords(c, c.Clients[0])),
                _ => new DetailRow("Clients", string.Join(" · ", c.Clients.Select(v => v.ClientName + " " + RosterView.Span(v.Start, v.End))) + (c.OtherClients > 0 && !d.AsClient ? " · " + Others(c.OtherClients) : "")),
            },
        };
        var typeName = kind?.Name ?? "Shift";
        // The category is appended only when a kind is known and its category has words, giving
        // for example "Visit · Personal care".
        if (kind is not null && DetailWords.Category(kind.Category) is { } cat) typeName += " · " + cat;
        // The kind's colour goes in the Kind slot, with "grey" when there is no kind.
        rows.Add(new DetailRow("Shift type", typeName, "", kind?.Colour ?? "grey"));
        if (c.ByPhone)
            rows.Add(new DetailRow("Place", string.Join(" · ", new[] { "By phone", c.PlaceName, c.PlaceAddress }.Where(s => !string.IsNullOrWhiteSpace(s)))));
        rows.Add(new DetailRow("Repeats", Repeats(c)));
        // Service types are de-duplicated, so two clients on the same service give one entry.
        var services = c.Clients.Select(v => v.ServiceType).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
        rows.Add(new DetailRow("Service type", services.Count > 0 ? string.Join(" · ", services) : "None"));
        if (c.Holiday is { } hd)
            rows.Add(new DetailRow("Public holiday", hd switch
            {
                Raldalio.Core.Roster.HolidayDecision.Worked => "Worked",
                Raldalio.Core.Roster.HolidayDecision.WorkedNotWorkingDay => "Worked, not their working day",
                _ => "Taken",
            }));
        rows.AddRange(Together(d));
        // The old-system notes are gathered first because an empty "None" notes row is shown only
        // when neither they nor the management notes exist.
        var pcHistory = PcNotes(d).ToList();
        if (!string.IsNullOrWhiteSpace(c.Notes))
            rows.Add(new DetailRow("Notes", c.Notes.Trim()));
        else if (pcHistory.Count == 0 && string.IsNullOrWhiteSpace(d.InternalNotes))
            rows.Add(new DetailRow("Notes", "None"));
        // Management notes keep the fixed label so the day notes block can find them.
        if (!string.IsNullOrWhiteSpace(d.InternalNotes))
            rows.Add(new DetailRow(ManagementNotesLabel, d.InternalNotes.Trim()));
        rows.AddRange(pcHistory);
        return rows;
    }
    /// <summary>
    /// Which part of a shared shift a client has, named only when there is
    /// one and it differs from the whole shift.
    /// </summary>
    public static string PartWords(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto c, Raldalio.Application.DTOs.AppointmentCentre.ApptVisitLineDto line) =>
        Raldalio.Core.Roster.ShiftRules.ClientPart(c.ShiftStart ?? c.Start, c.ShiftEnd ?? c.End, line.Start, line.End) is var (s, e)
            ? " · their part " + RosterView.Span(s, e) + " (" + DetailWords.Hm(e - s) + ")" : "";
    /// <summary>
    /// The old system's words on this person at this time, each kind with
    /// its own words, and each line saying whose and when where they are not
    /// this shift's client's whole shift. A shift's own notes run on one
    /// line, with nobody who wrote them let on at all. A plain read.
    /// </summary>
    public static IEnumerable<DetailRow> PcNotes(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftDetailDto d)
    {
        var c = d.Card;
        foreach (var n in d.PcNotes)
        {
            // The client's name is left off only when the note belongs to the shift's single
            // client and no other clients are hidden.
            var whose = n.ClientName is { Length: > 0 } cn
                && (c.Clients.Count != 1 || c.OtherClients != 0 || c.Clients[0].ClientName != cn) ? " · " + DetailWords.First(cn) : "";
            // The time is added only when the note's span differs from the shift's own.
            var when = n.Start != c.Start || n.End != c.End ? " · " + RosterView.Span(n.Start, n.End) : "";
            if (n.Note is { Length: > 0 } note) yield return new DetailRow("Notes from the old system" + whose + when, note);
            if (n.MileageNotes is { Length: > 0 } miles) yield return new DetailRow("Mileage notes from the old system" + whose + when, miles);
            if (n.InternalNotes is { Length: > 0 } mgmt) yield return new DetailRow("Management notes from the old system" + whose + when, mgmt);
        }
    }
    /// <summary>A drive-on ends at the shift's other end, and the page says so.</summary>
    public sealed record PlacePair(PlaceEnd Start, PlaceEnd Finish, string? DriveOn)
    {
        /// <summary>One begin-to-end pair names one place, not two.</summary>
        public string StartLabel => Finish is null ? "Starts and finishes at" : "Starts at";
    }
    /// <summary>
    /// The day's place pairs, each end with its full address wherever there
    /// is one: a place without an address still names itself, and an
    /// addressed ad-hoc place has no name to show and shows its address.
    /// Blank where there is nothing of it, so a pair with nothing in it is
    /// not there.
    /// </summary>
    public sealed record PlaceEnd(string Name, string? Address);

    /// <summary>
    /// Nulls where there is nothing to say, these being the wire's words and
    /// not what any page renders.
    /// </summary>
    public static PlacePair? Places(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto c)
    {
        // A phone shift has no start place, so it gets no pair at all.
        var start = c.ByPhone ? null : EndOf(c.PlaceName, c.PlaceAddress);
        if (start is null) return null;
        // A finish place is named only when it differs from the start; the same id, or none, means
        // one place.
        var finish = c.EndPlaceId is not { } endId || endId == c.PlaceId ? null : EndOf(c.EndPlaceName, c.EndPlaceAddress);
        // The drive-on sentence exists exactly when there is a separate finish place.
        return new(start, finish, finish is null ? null : "Travel to the next shift is measured from " + finish.Name + ".");
    }
    private static PlaceEnd? EndOf(string? name, string? address)
    {
        string? n = string.IsNullOrWhiteSpace(name) ? null : name.Trim();
        string? a = string.IsNullOrWhiteSpace(address) ? null : address.Trim();
        // A name wins when there is one; an address on its own stands in as the name with no
        // address beside it; with neither there is no end.
        return n is null ? a is null ? null : new PlaceEnd(a, null) : new PlaceEnd(n, a);
    }

    /// <summary>How many clients a shift was repeated for beyond the one.</summary>
    public static string Others(int n) => n + " other client" + (n == 1 ? "" : "s");

    /// <summary>
    /// What the shift repeats as, in the one phrase, "on Mon, Wed until 4 Jun",
    /// a repeat of what its owner or burst repeats as, and the plain words
    /// only where there is no type to say.
    /// </summary>
    public static string Repeats(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto c)
    {
        if (c.RepeatsLine is { Length: > 0 } line)
        {
            // A leading "Repeats · " is removed because the row label already says Repeats.
            var words = line.StartsWith("Repeats · ", StringComparison.Ordinal) ? line["Repeats · ".Length..] : line;
            return words + AnotherDay(c);
        }
        if (c.Repeats is { Length: > 0 } r)
            return r + (c.SeriesSince is { } since ? " · since " + DetailWords.ShortDay(since) : "") + AnotherDay(c);
        return "Does not repeat";
    }
    /// <summary>
    /// The rest of the shift's week, which leaving its date on its own said
    /// nowhere: a repeat never moves, so the date of the shift in the list
    /// is the date of every shift in the repeat. Where the date is this
    /// shift's own it repeats its own day, and where it is the client's
    /// shift, whose day this is may not be. One clause either way, the words
    /// of the recall and of the client's week, which had the right thing all
    /// along.
    /// </summary>
    private static string AnotherDay(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto c) =>
        c.ClientSide || c.OccurrenceDate is not { } d || d.Date == c.Start.Date ? "" : " · this week on another day";

    /// <summary>
    /// Who else shares this shift, and the handover: nothing in the draw
    /// says a shared shift is shared or a handover is being given. An
    /// assignment that has since been given back still has a time in it,
    /// each worked by its own person, and that is where it says what is
    /// booked: covering a shift that is off this week, say, has nothing
    /// against it now, but between those two times that person is somewhere
    /// else, which is worth saying; and a shift given back with another
    /// three weeks still running has two portions of the week out of the
    /// single one there is, which whoever is looking needs to know.
    /// </summary>
    public static IEnumerable<DetailRow> Together(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftDetailDto d)
    {
        var c = d.Card;
        if (c.LinkKind is { } link)
            yield return new DetailRow("Linked shifts", link + " · " + Raldalio.Core.Roster.OverlapRules.RoleWord(c.Role)
                + (c.LinkedWith.Count > 0 ? " · with " + string.Join(", ", c.LinkedWith) : "")
                + " · they move and cancel together, and each keeps their own");
        if (DetailWords.SharedShift(d))
            yield return new DetailRow("Shared shift", "One staff member, " + DetailWords.ClientCount(c) + " clients, the time split between them");
        // A handover row needs both who is handing over and when, and runs from this shift's start
        // until then.
        if (c.HandoverFrom is { } handingOver && c.HandoverUntil is { } until)
            yield return new DetailRow("Handover", "Starts before " + handingOver + " leaves · " + RosterView.Span(c.Start, until) + " together");
        // Covering is shown only once someone is assigned and a vacated worker is named.
        if (c.WorkerId is not null && c.VacatedWorkerName is { } vacated)
            yield return new DetailRow("Covering for",
                (c.OpenWhy is { Length: > 0 } why2 && why2.StartsWith(vacated, StringComparison.Ordinal) ? why2 : vacated + (c.OpenWhy is { Length: > 0 } why ? " · " + why : ""))
                + (BookedFor(c) is { } booked ? " · " + booked : ""));
        if (c.Clash) yield return new("Clash", "Two paid shifts for " + (c.WorkerName ?? "this staff member")
            + " at once. A person cannot save this; it came in from an import. Move or remove one", "err");
    }
    /// <summary>The time the tag on a shift in the list says its worker is booked for.</summary>
    public static string? BookedFor(Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto c) =>
        c.VacatedStart is not { } vs || c.VacatedEnd is not { } ve ? null
        : (vs.Date == c.Start.Date ? "booked " : DetailWords.Day(vs) + " ") + RosterView.Span(vs, ve);
    /// <summary>The change and what it was about, with who made it and when.</summary>
    public static (string Day, string At, string What) History(Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto h)
    {
        string what = h.Summary is { Length: > 0 } s ? s : h.Action;
        // The reason is quoted only when the summary doesn't already contain it, compared without
        // regard to case.
        if (h.Reason is { Length: > 0 } why && !what.Contains(why, StringComparison.OrdinalIgnoreCase)) what += " · “" + why + "”";
        return (DetailWords.ShortDay(h.At), RosterView.Clock(h.At), what + (h.By is { Length: > 0 } by ? " · " + by : ""));
    }
    /// <summary>
    /// The category defaults to "Expense" and an empty reference is dropped; the amount is null
    /// when there is none.
    /// </summary>
    public static (string What, string Status, string? Amount) Expense(Raldalio.Application.DTOs.AppointmentCentre.ApptVisitExpenseDto x) =>
        (string.Join(" · ", new[] { x.Category ?? "Expense", x.Reference }.Where(s => !string.IsNullOrEmpty(s))),
            x.State, x.Amount is { } a ? DetailWords.Money(a) : null);
}
