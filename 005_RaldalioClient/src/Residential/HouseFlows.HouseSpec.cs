/*
 * Builds the form description for each house-level record action, or returns null when the action
 * has no form here. `For` passes an action id and a context through a fixed chain of per-area
 * builders and returns the first non-null result. `HouseSpec` ends that chain and covers the house
 * itself, residents, rooms, absences, staff stints, house notes and the briefing look-back. Each
 * branch reads the house snapshot `c.House` and, where the action is about one record, the
 * selected record on `c` (absence, resident, former stay, room, stint, note or briefing). It
 * returns null when that record is missing. Several branches compute warnings and a closing flag
 * from live counts, so the same action can produce a different form from one house state to the
 * next.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

/// <summary>
/// Where a record action goes: a form with the action's own fields on it, or nothing at all.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// Each builder is tried in the order written, and the first non-null result wins. A builder
    /// that returned a spec for an id it does not own would hide every builder after it.
    /// `HouseSpec` comes last, so its ids are reached only when every other builder returns null.
    /// An id nobody handles gives null.
    /// </summary>
    public static Spec? For(string id, Ctx c) =>
        MoneyFor(id, c) ?? PropertyFor(id, c) ?? SafetyFor(id, c) ?? FireFor(id, c)
        ?? DamageFor(id, c) ?? LayoutFor(id, c) ?? MedsFor(id, c) ?? SitesFor(id, c)
        ?? TeamFor(id, c) ?? SiteNotesFor(id, c) ?? StaffingFor(id, c) ?? ResidentTimesFor(id, c)
        ?? HouseSpec(id, c);

    /// <summary>
    /// House records: the house itself, who lives and works there, and their absences.
    /// </summary>
    private static Spec? HouseSpec(string id, Ctx c)
    {
        // `p` is the house snapshot. Every branch reads it, so it must not be null for any id that
        // reaches this method.
        var p = c.House;
        // Today's date, converted once with `Iso`. Date fields use it as their default value.
        var today = Iso(p.Today);

        // A switch statement, not a switch expression. Any id without a matching case, and any
        // case whose `when` guard fails, leaves the switch and reaches the final `return null`.
        switch (id)
        {
            // ---------- the house
            case HouseCreate:
                // The new-house fields come from `NewHouseFields(null)` and are spread ahead of an
                // info-toned notice. The notice does not stop the form from being saved.
                return new(id, "Add a house", "New house", "Add house",
                [
                    .. NewHouseFields(null),
                    new("warn", Kind.Warn, "Adding the house also makes its team under Houses, with the leader above it.",
                        Tone: "info"),
                ], false, "House added");

            case HouseReopen:
                return new(id, "Reopen this house", p.Name, "Reopen house",
                [
                    Reason("Why it is reopening"),
                ], false, "House reopened");

            // Every field is seeded from the current house. Numbers are formatted with the
            // invariant culture. Any status other than `Inactive` shows as "Active". A missing
            // certification expiry leaves the date empty.
            case HouseEdit:
                return new(id, "Edit house details", p.Name, "Save details",
                [
                    new("name", Kind.Text, "Name", true, p.Name, Note: "Renaming also renames the house team."),
                    new("code", Kind.Text, "Short code", true, p.ShortCode, Mono: true),
                    new("capacity", Kind.Number, "Capacity", true, p.Capacity.ToString(Inv), Mono: true),
                    new("rooms", Kind.Number, "Total rooms", false, p.TotalRooms.ToString(Inv), Mono: true),
                    new("clientRooms", Kind.Number, "Client rooms", false, p.ClientRooms.ToString(Inv), Mono: true),
                    new("phone", Kind.Text, "Phone", false, p.Phone, Mono: true),
                    new("status", Kind.Pick, "Status", true,
                        p.Status == HouseStatus.Inactive ? "Inactive" : "Active", Opts("Active", "Inactive"), Mono: true),
                    new("cert", Kind.Pick, "Certification", true, CertValue(p.CertificationStored),
                        Opts("Certified", "Provisional", "Not certified"), Mono: true),
                    new("certExpiry", Kind.Date, "Certification expiry", false,
                        p.CertificationExpiry is { } exp ? Iso(exp) : null, Mono: true),
                    new("notes", Kind.Area, "Notes", false, p.Notes),
                ], false, "House details saved");

            case HouseAddress:
                return new(id, "Change address", p.Name, "Save address",
                [
                    AddressOf(p.Address),
                ], false, "Address saved");

            case HouseClose:
            {
                // Residents and staff stints are counted from the snapshot lists as they stand.
                // Together they decide whether closing is blocked.
                var residents = p.Residents.Count;
                var staffers = p.Staff.Count;
                // Closing counts as blocked when either count is above zero. For example, 2
                // residents and 0 staff gives 2 > 0, so `blocked` is true.
                var blocked = residents + staffers > 0;
                var consequences = new List<Field>();
                // Each clause is built only when its count is above zero, and null clauses are
                // filtered out before the join. With 2 residents and no staff, only the resident
                // clause remains, so no " and " appears.
                if (blocked)
                    consequences.Add(new("warn", Kind.Warn,
                        "Before " + Code(p) + " can close: " +
                        string.Join(" and ", new[]
                        {
                            residents > 0 ? ResidentialCentreRules.Plural(residents, "resident is placed", "residents are placed") : null,
                            staffers > 0 ? ResidentialCentreRules.Plural(staffers, "person holds a staff stint", "people hold staff stints") : null,
                        }.Where(x => x != null)) +
                        ". End them first; team members are ended in Teams.", Tone: "error"));
                // The reason field is added even when closing is blocked. `blocked` is passed as
                // the spec's last argument, beside the `true` flag this destructive-style action
                // uses.
                consequences.Add(Reason("Why the house is closing"));
                return new(id, "Close this house", p.Name, "Close house", consequences, true, "House closed", blocked);
            }

            case HouseTenancy:
            {
                // A house with no tenancy record falls back to a new default tenancy, so every
                // field starts from that object's defaults. Rent and bond use the "0.00" format,
                // so 350 becomes "350.00". A null frequency or method becomes "", which matches
                // the "Not recorded" option. Otherwise the enum's `ToString` must equal an option
                // value such as "DirectDebit".
                var t = p.Tenancy ?? new();
                return new(id, "Edit tenancy", p.Name, "Save tenancy",
                [
                    new("landlord", Kind.Text, "Landlord", false, t.Landlord, Mono: true),
                    new("reference", Kind.Text, "Reference", false, t.Reference, Mono: true),
                    new("rent", Kind.Money, "Rent", false, t.Rent?.ToString("0.00", Inv), Mono: true),
                    new("frequency", Kind.Pick, "Frequency", false,
                        t.Frequency?.ToString() ?? "",
                        [new("", "Not recorded"), new("Weekly", "Weekly"), new("Fortnightly", "Fortnightly"), new("Monthly", "Monthly")],
                        Mono: true),
                    new("method", Kind.Pick, "Method", false,
                        t.Method?.ToString() ?? "",
                        [
                            new("", "Not recorded"), new("AutomaticPayment", "Automatic payment"),
                            new("DirectDebit", "Direct debit"), new("DirectCredit", "Direct credit"), new("Manual", "Manual"),
                        ],
                        Mono: true),
                    new("day", Kind.Number, "Payment day", false, t.PaymentDay?.ToString(Inv), Mono: true,
                        Note: "1 to 31"),
                    new("first", Kind.Date, "First payment", false,
                        t.FirstPayment is { } fp ? Iso(fp) : null, Mono: true),
                    new("bond", Kind.Money, "Bond", false, t.Bond?.ToString("0.00", Inv), Mono: true),
                    new("advance", Kind.Toggle, "Paid in advance", false, t.InAdvance ? "1" : null),
                    new("pm", Kind.Text, "Property manager", false, t.ManagerName),
                    new("pmPhone", Kind.Text, "Property manager phone", false, t.ManagerPhone, Mono: true),
                    new("pmEmail", Kind.Text, "Property manager email", false, t.ManagerEmail, Mono: true),
                ], false, "Tenancy saved");
            }

            case IncidentReport:
            {
                // Residents still in the `MovingIn` state are left out. Each option's value is the
                // client id in invariant format.
                var residents = p.Residents
                    .Where(r => r.State != PlacementState.MovingIn)
                    .Select(r => new Option(r.ClientId.ToString(Inv), r.Name)).ToList();
                // With no eligible resident, the form holds only the info notice, and
                // `residents.Count == 0` sets the last flag. Otherwise the first resident is
                // preselected.
                return new(id, "Report an incident", "At " + p.Name, "Continue to the report",
                    residents.Count == 0
                        ? [new("warn", Kind.Warn, "Nobody lives here yet.", Tone: "info")]
                        : [
                            new("client", Kind.Pick, "Resident", true, residents[0].Value, residents),
                            new("where", Kind.Info, "", false, null, null, null, null, null, null, [("Where", p.Name)]),
                            new("next", Kind.Warn, "The incident report opens in Forms with the resident set.", Tone: "info"),
                        ],
                    false, "Incident report started", residents.Count == 0);
            }

            // ---------- residents

            case Place:
            {
                // Occupancy counts only the residents that `HouseRules.CountsInOccupancy` accepts.
                // That is not the same as `p.Residents.Count`.
                var housedNow = p.Residents.Count(r => HouseRules.CountsInOccupancy(r.State));
                var fields = new List<Field>
                {
                    new("client", Kind.Person, "Resident", true,
                        Placeholder: "Search people you can manage", Parent: "residents"),
                    new("entry", Kind.Date, "Entry date", true, today, Mono: true,
                        Note: "May be dated ahead. They read Moving in until then."),
                    new("room", Kind.Pick, "Room", false, "",
                        [new("", "No room yet"), .. FreeRooms(p)], Mono: true),
                    new("notes", Kind.Area, "Notes"),
                };
                // The full-house check is a warning, not a block, because no last flag is passed.
                // Example: capacity 6 with 6 housed makes 6 >= 6 true, and the text reads "full: 6
                // of 6. Placing makes it 7 of 6."
                if (housedNow >= p.Capacity)
                    fields.Add(new("warn", Kind.Warn,
                        Code(p) + " is full: " + housedNow + " of " + p.Capacity + ". Placing makes it " +
                        (housedNow + 1) + " of " + p.Capacity + "."));
                return new(id, "Place a resident", "At " + p.Name, "Place resident", fields, false, "Resident placed");
            }

            case AbsenceRecord:
            {
                // Unlike the incident list, this list includes every resident, even those still
                // moving in.
                var residents = p.Residents
                    .Select(r => new Option(r.ClientId.ToString(Inv), r.Name)).ToList();
                return new(id, "Record an absence", "At " + p.Name, "Record absence",
                [
                    new("client", Kind.Pick, "Resident", true, c.Resident?.ClientId.ToString(Inv) ?? residents.FirstOrDefault()?.Value,
                        residents),
                    new("reason", Kind.Pick, "Kind of absence", true, null,
                        p.AbsenceReasons.Select(r => new Option(r.Id.ToString(Inv), r.Name)).ToList()),
                    new("from", Kind.Date, "From", true, today, Mono: true),
                    new("fromTime", Kind.Time, "From time", false, null, Placeholder: "Optional", Mono: true),
                    new("back", Kind.Date, "Return", false, null, Placeholder: "Optional", Mono: true),
                    new("backTime", Kind.Time, "Return time", false, null, Placeholder: "Optional", Mono: true),
                    new("notes", Kind.Area, "Notes"),
                ], false, "Absence recorded");
            }

            case AbsenceCorrect:
            {
                // Correcting needs a selected absence. Without one the method returns null, and
                // because this is the last builder in `For`, the action gets no form.
                if (c.Absence is not { } a) return null;
                // Each field is seeded from the stored absence. The optional date and time parts
                // stay empty when absent, rather than being defaulted.
                return new(id, "Correct absence", a.Resident, "Save absence",
                [
                    new("reason", Kind.Pick, "Kind of absence", true, a.ReasonId.ToString(Inv),
                        p.AbsenceReasons.Select(r => new Option(r.Id.ToString(Inv), r.Name)).ToList()),
                    new("from", Kind.Date, "From", true, Iso(a.StartDate), Mono: true),
                    new("fromTime", Kind.Time, "From time", false, a.StartTime is { } ft ? Iso(ft) : null, Mono: true),
                    new("back", Kind.Date, "Return", false, a.ReturnDate is { } rd ? Iso(rd) : null, Mono: true),
                    new("backTime", Kind.Time, "Return time", false, a.ReturnTime is { } rt ? Iso(rt) : null, Mono: true),
                    new("notes", Kind.Area, "Notes", false, a.Notes),
                ], false, "Absence saved");
            }

            case AbsenceReturned:
            {
                if (c.Absence is not { } a) return null;
                return new(id, "Mark returned", a.Resident, "Mark returned",
                [
                    new("info", Kind.Info, "", false, null, null, null, null, null, null,
                    [
                        ("Away since", ResidentialCentreRules.When(a.StartDate, a.StartTime)),
                        ("Kind of absence", a.Reason),
                    ]),
                    new("back", Kind.Date, "Returned", true, today, Mono: true, Note: "Not later than now."),
                    new("backTime", Kind.Time, "Time", false, Iso(p.Now.TimeOfDay), Mono: true),
                ], false, "Marked returned");
            }

            case AbsenceDelete:
            {
                if (c.Absence is not { } a) return null;
                return new(id, "Delete absence", a.Resident, "Delete absence",
                [
                    Reason("Reason"),
                ], true, "Absence deleted");
            }

            case RoomChange:
            {
                if (c.Resident is not { } r) return null;
                var options = FreeRooms(p, r.RoomId);
                // The current room id is passed to `FreeRooms`. The title reads "Assign room" when
                // the resident has no room and "Change room" otherwise.
                return new(id, r.RoomId is null ? "Assign room" : "Change room", r.Name, "Save room",
                [
                    new("info", Kind.Info, "", false, null, null, null, null, null, null, [("Room now", r.Room ?? "No room")]),
                    options.Count == 0
                        ? new("warn", Kind.Warn, "No room is free: every room is held or under maintenance.", Tone: "error")
                        : new("room", Kind.Pick, "Move to", true, options[0].Value, options),
                ], false, "Room saved", options.Count == 0);
            }

            case Unassign:
            {
                if (c.Resident is not { } r) return null;
                return new(id, "Take out of room", r.Name, "Take out of room",
                [
                    new("info", Kind.Info, "", false, null, null, null, null, null, null, [("Room", r.Room ?? "")]),
                    new("leave", Kind.Seg, "Leave the room", false, "Available", Availability),
                ], false, "Room unassigned");
            }

            case RoomEdit:
            {
                if (c.Room is not { } ro) return null;
                var fields = new List<Field>();
                // A held room gets a notice instead of an availability choice, so its state is not
                // offered for editing here. An unheld room shows its current `Availability` as the
                // selected segment.
                if (ro.Held)
                {
                    fields.Add(new("warn", Kind.Warn,
                        "Held by " + (ro.Occupant ?? "a resident") + ", so it stays " + ResidentialCentreRules.RoomStateWord(ro.State) + ".",
                        Tone: "info"));
                }
                else
                {
                    fields.Add(new("state", Kind.Seg, "Availability", false,
                        ro.Availability.ToString(), Availability));
                }
                // Label, notes and accessibility notes follow in that order for both held and
                // unheld rooms. Only the label is required.
                fields.Add(new("label", Kind.Text, "Label", true, ro.Label));
                fields.Add(new("notes", Kind.Area, "Notes", false, ro.Notes));
                fields.Add(new("access", Kind.Area, "Accessibility", false, ro.AccessibilityNotes));
                return new(id, "Edit room", ro.Label, "Save room", fields, false, "Room saved");
            }

            case RoomAdd:
                return new(id, "Add a room", "At " + p.Name, "Add room",
                [
                    new("label", Kind.Text, "Label", true, null, Placeholder: "Room 4"),
                    new("state", Kind.Seg, "Availability", false, "Available", Availability),
                    new("notes", Kind.Area, "Notes"),
                    new("access", Kind.Area, "Accessibility"),
                ], false, "Room added");

            case RoomDelete:
            {
                if (c.Room is not { } ro) return null;
                return new(id, "Delete room", ro.Label, "Delete room",
                [
                    Reason("Reason"),
                ], true, "Room deleted");
            }

            case RoomAssign:
            {
                if (c.Room is not { } ro) return null;
                // Only residents counted in occupancy are offered. Each option's value is the
                // placement id, not the client id used elsewhere. A resident who already has a
                // room shows with a suffix, for example "Resident (in Room 2)".
                var living = p.Residents
                    .Where(r => HouseRules.CountsInOccupancy(r.State))
                    .Select(r => new Option(r.PlacementId.ToString(Inv), r.Name + (r.Room is { } x ? " (in " + x + ")" : "")))
                    .ToList();
                // With nobody eligible, only the info notice is shown and the last flag is set.
                return new(id, "Assign a resident", ro.Label, "Assign room",
                    living.Count == 0
                        ? [new("warn", Kind.Warn, "Nobody living here can be moved into this room.", Tone: "info")]
                        : [new("who", Kind.Pick, "Resident", true, living[0].Value, living)],
                    false, "Room assigned", living.Count == 0);
            }

            case Move:
            {
                if (c.Resident is not { } r) return null;
                var fields = new List<Field>
                {
                    new("info", Kind.Info, "", false, null, null, null, null, null, null,
                        [("From", p.Name), ("Since", ResidentialCentreRules.Day(r.EntryDate))]),
                };
                // The destination starts at the first other house, if any. When `p.OtherHouses` is
                // empty, the list is empty and the last flag passed below is true.
                fields.Add(new("to", Kind.Pick, "To", true,
                    p.OtherHouses.FirstOrDefault()?.Id.ToString(Inv),
                    p.OtherHouses.Select(o => new Option(o.Id.ToString(Inv), o.Name)).ToList()));
                fields.Add(new("date", Kind.Date, "Move date", true, today, Mono: true));
                // When this house holds the resident's primary team, a required team pick is
                // added. It starts at "" ("Choose a team"), so a real team has to be chosen.
                if (r.HouseIsPrimary)
                    fields.Add(new("team", Kind.Pick, "New primary team", true, "", [new("", "Choose a team"), .. Teams(r.OtherTeams)],
                        p.TeamName + " is their primary team today."));
                // `AddPlannedAbsences` appends to the same list after the team pick. The same call
                // appears in the exit branch.
                AddPlannedAbsences(fields, p, r.ClientId);
                return new(id, "Move to another house", r.Name, "Move resident", fields, false,
                    "Resident moved", p.OtherHouses.Count == 0);
            }

            case ClearExit:
            {
                // The property pattern matches only a selected resident whose `ExitDate` is set,
                // and binds it to `e`. A resident with no planned exit gets no form.
                if (c.Resident is not { ExitDate: { } e } r) return null;
                return new(id, "Clear planned exit", r.Name, "Clear planned exit",
                [
                    new("info", Kind.Info, "", false, null, null, null, null, null, null,
                        [("Planned exit", ResidentialCentreRules.Day(e))]),
                    Reason("Reason"),
                ], false, "Planned exit cleared");
            }

            case Exit:
            {
                if (c.Resident is not { } r) return null;
                // "When" starts at "Planned" if an exit date already exists and at "Now"
                // otherwise. The date field is conditional on "Planned" and defaults to the stored
                // exit date or, failing that, tomorrow.
                var fields = new List<Field>
                {
                    new("when", Kind.Seg, "When", false,
                        r.ExitDate is null ? "Now" : "Planned", Opts("Now", "Planned")),
                    new("date", Kind.Date, "Exit date", true, r.ExitDate is { } e ? Iso(e) : Iso(p.Today.AddDays(1)),
                        Note: "A later day. They stay until then.", Mono: true, Cond: ("when", "Planned")),
                    new("reason", Kind.Pick, "End reason", true,
                        p.EndReasons.FirstOrDefault(e => !e.IsMove)?.Id.ToString(Inv),
                        p.EndReasons.Where(e => !e.IsMove).Select(e => new Option(e.Id.ToString(Inv), e.Name)).ToList(), Mono: true),
                    new("note", Kind.Area, "Note"),
                };
                // The exit branch repeats the move branch's primary-team rule, with the same
                // required "Choose a team" start.
                if (r.HouseIsPrimary)
                    fields.Add(new("team", Kind.Pick, "New primary team", true, "", [new("", "Choose a team"), .. Teams(r.OtherTeams)],
                        p.TeamName + " is their primary team today."));
                AddPlannedAbsences(fields, p, r.ClientId);
                return new(id, "Exit", r.Name, "Save exit", fields, false, "Exit saved");
            }

            case Remove:
            {
                if (c.Resident is not { } r) return null;
                return new(id, "Remove a stay recorded in error", r.Name, "Remove stay",
                [
                    new("warn", Kind.Warn,
                        "The stay leaves the house and the profile. House history keeps a row saying it was " +
                        "removed, by you.", Tone: "error"),
                    Reason("Why it was recorded in error"),
                ], true, "Stay removed");
            }

            case Correct:
            {
                // A current resident is checked first. Its exit date is a planned one and may be
                // left empty.
                if (c.Resident is { } r)
                    return new(id, "Correct dates", r.Name, "Save dates",
                    [
                        new("entry", Kind.Date, "Entry date", true, Iso(r.EntryDate), Mono: true),
                        new("exit", Kind.Date, "Planned exit", false, r.ExitDate is { } e ? Iso(e) : null,
                            Mono: true, Note: "Empty for none"),
                        Reason("Why the dates are wrong"),
                    ], false, "Dates corrected");

                // A former stay is used only when no current resident is selected. Here the exit
                // date is required, because a closed stay always has one.
                if (c.Former is not { } f) return null;
                return new(id, "Correct dates", f.Name, "Save dates",
                [
                    new("entry", Kind.Date, "Entry date", true, Iso(f.EntryDate), Mono: true),
                    new("exit", Kind.Date, "Exit date", true, Iso(f.ExitDate), Mono: true),
                    Reason("Why the dates are wrong"),
                ], false, "Dates corrected");
            }

            case Reopen:
            {
                // Reopening needs a former stay. Its exit date, end reason and room at exit are
                // shown, and missing values read "Not recorded" and "None".
                if (c.Former is not { } f) return null;
                return new(id, "Reopen a stay", f.Name, "Reopen stay",
                [
                    new("info", Kind.Info, "", false, null, null, null, null, null, null,
                    [
                        ("Exit", ResidentialCentreRules.Day(f.ExitDate)),
                        ("End reason", f.EndReason ?? "Not recorded"),
                        ("Room at exit", f.RoomAtExit ?? "None"),
                    ]),
                    new("warn", Kind.Warn, "The stay reopens with no room.", Tone: "info"),
                    Reason("Why the exit was wrong"),
                ], false, "Stay reopened");
            }

            // ---------- staff

            case StaffAdd:
                // The person search uses "staff" as its `Parent`, while resident placement uses
                // "residents".
                return new(id, "Add staff", "At " + p.Name, "Add to house",
                [
                    new("user", Kind.Person, "Person", true,
                        Placeholder: "Search staff and contractors", Parent: "staff"),
                    new("start", Kind.Date, "Starts", true, today, Note: "May be dated ahead.", Mono: true),
                ], false, "Added to the house");

            case StaffEnd:
            {
                if (c.Stint is not { } s) return null;
                var fields = new List<Field>
                {
                    new("when", Kind.Seg, "When", false, "Now", Opts("Now", "Planned")),
                    new("end", Kind.Date, "Last day", true, Iso(p.Today.AddDays(1)),
                        Mono: true, Cond: ("when", "Planned")),
                };
                // The replacement team pick appears only when this house is the person's primary.
                // Its note changes depending on whether this house is their only team.
                if (s.HouseIsPrimary)
                    fields.Add(new("team", Kind.Pick, "Replacement team", true, "", [new("", "Choose a team"), .. Teams(s.OtherTeams)],
                        s.HouseIsOnlyTeam
                            ? p.TeamName + " is this person's only team."
                            : p.TeamName + " is their primary team today."));
                // The last flag is true only when this house is the person's primary and only
                // team, no other team can be chosen, and `p.Viewer.CanCreateOrClose` is false. If
                // any one of these fails, the form stays open.
                return new(id, "End at this house", s.Name, "Save end", fields, false, "End saved",
                    s.HouseIsPrimary && s.HouseIsOnlyTeam && s.OtherTeams.Count == 0 && !p.Viewer.CanCreateOrClose);
            }

            // ---------- house notes and look-back

            case NoteAdd:
            {
                // Both adding and editing depend on `c.Notes`. Without it the method returns null,
                // and `NoteSpec` builds the form in both cases.
                if (c.Notes is not { } n) return null;
                // A null existing note is passed for a new note. Editing passes the note being
                // changed.
                return NoteSpec(id, "Add a house note", "At " + p.Name, n, null, p);
            }

            // The `when` guard matches only a selected note whose `CanChange` is true. A missing
            // or locked note falls out of the switch to the final null.
            case NoteEdit when c.Note is { CanChange: true } note:
            {
                if (c.Notes is not { } n) return null;
                return NoteSpec(id, "Edit house note", note.Title, n, note, p);
            }

            // Deleting uses the same `CanChange` guard, but it does not need `c.Notes`.
            case NoteDelete when c.Note is { CanChange: true } deletable:
            {
                return new(id, "Delete house note", deletable.Title, "Delete note",
                [
                    new("warn", Kind.Warn,
                        "It leaves the house's notes and briefing. House history keeps a row saying it " +
                        "was deleted.", Tone: "error"),
                ], true, "Note deleted");
            }

            // The look-back form exists only when a briefing is in context.
            case Lookback when c.Briefing is { } b:
                return new(id, "Briefing look-back", "At " + p.Name, "Save look-back",
                [
                    new("org", Kind.Seg, "Values", false, b.Lookback.Overridden ? "This house" : "The organisation's", Opts("The organisation's", "This house")),
                    new("houseNotes", Kind.Number, "House notes, days", true, b.Lookback.HouseNotes.ToString(Inv), Mono: true, Cond: ("org", "This house")),
                    new("residentNotes", Kind.Number, "Notes about residents, days", true, b.Lookback.ResidentNotes.ToString(Inv), Mono: true, Cond: ("org", "This house")),
                    new("hazards", Kind.Number, "Hazards, days", true, b.Lookback.Hazards.ToString(Inv), Mono: true, Cond: ("org", "This house")),
                    new("incidents", Kind.Number, "Incidents, days", true, b.Lookback.Incidents.ToString(Inv), Mono: true, Cond: ("org", "This house")),
                    new("note", Kind.Info, "", false, null, null, null, null, null, null, [("Organisation", "2, 2, 14 and 14 days")]),
                    Reason("Why this house differs"),
                ], false, "Look-back saved");
        }
        // Reached by unknown ids and by note cases whose guards failed. Null tells `For` that no
        // form applies.
        return null;
    }
}
