/*
 * Builds what a carer sees for one house: the editor spec for a noticeboard note, and read-only
 * records for a current resident, a former resident, a room, an absence and a staff or contractor
 * stint. Each record pairs labelled rows with a list of actions. Those actions are gated by the
 * viewer's permissions on the house, the item's own Manageable flag or state, and usually the
 * house status. Missing values become fixed words such as "None" or "Not recorded" rather than
 * blanks.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    /// <summary>
    /// The one editor for a house noticeboard note. The category and the audience a carer writes
    /// to are menus, and a new note may be posted to the other houses as well.
    /// </summary>
    static Spec NoteSpec(
        string id, string eyebrow, string title, HouseNotesDto ns, HouseNoteDto? n, HouseDto h)
    {
        // The category defaults to the edited note's category, otherwise to the first category.
        // With no categories, the default is null and the menu is empty.
        List<Field> f =
        [
            new("category", Kind.Menu, "Category", true,
                n?.CategoryId.ToString(Inv) ?? ns.Categories.FirstOrDefault()?.Id.ToString(Inv),
                [.. ns.Categories.Select(c => new Option(c.Id.ToString(Inv), c.Name))]),
            new("title", Kind.Text, "Title", true, n?.Title, Hint: "Up to 500 characters"),
            new("body", Kind.Area, "Note", true, n?.Body),
        ];
        // The audience menu appears only when there is a real choice. With zero or one writable
        // tier no field is added, so WritableTiers[0] is never read on an empty list.
        if (ns.WritableTiers.Count > 1)
            f.Add(new("tier", Kind.Menu, "Who can read it", false,
                (n?.TierId ?? ns.WritableTiers[0].Id).ToString(Inv),
                [.. ns.WritableTiers.Select(t => new Option(t.Id.ToString(Inv), t.Name))]));
        // Cross-posting is offered only for a new note and only when the house has sibling houses.
        // Edits stay on this house.
        if (n is null && h.OtherHouses.Count > 0)
            f.Add(new("also", Kind.Check, "Also post to", false,
                Options: [.. h.OtherHouses.Select(o => new Option(o.Id.ToString(Inv), o.Name))]));
        // Only an edit gets this notice, since a new note has no readers yet.
        if (n is not null)
            f.Add(new("warn", Kind.Warn,
                "Saving returns it to the briefing of everyone who has read it.", Opt: "info"));
        return new(id, eyebrow, title, "Save note", f, WhenDone: "Note saved");
    }

    /// <summary>A certification status as the word a carer's form asks of the renewal.</summary>
    static string CertValue(HouseCertificationStatus s) => s switch
    {
        HouseCertificationStatus.Provisional => "Provisional",
        HouseCertificationStatus.Certified => "Certified",
        _ => "Not certified",
    };

    /// <summary>
    /// A warning and a choice, only when the person has planned absences at the house,
    /// so ending the stay asks whether those absences should be cancelled as well.
    /// </summary>
    static void AddPlannedAbsences(List<Field> fields, HouseDto h, int clientId)
    {
        // Only this client's absences still in the Planned state count. They are sorted by start
        // date so the warning reads in order.
        List<AbsenceRowDto> planned = h.Absences
            .Where(a => a.ClientId == clientId && a.State == AbsenceState.Planned)
            .OrderBy(a => a.StartDate).ToList();
        // Nothing is added when there is nothing to cancel, so the end-of-stay form asks no
        // question.
        if (planned.Count == 0) return;
        // With two absences this reads "They have 2 planned absences: " followed by "reason, start
        // to return" entries joined by "; " and ending in ".". With one it says "a planned
        // absence", and the " to …" part is dropped when there is no return date.
        fields.Add(new(
            "warn", Kind.Warn,
            "They have " + (planned.Count == 1 ? "a planned absence" :
                planned.Count + " planned absences") + ": " +
            string.Join("; ", planned.Select(a =>
                a.Reason + ", " + ResidentialCentreRules.Short(a.StartDate) +
                (a.ReturnDate is { } r ? " to " + ResidentialCentreRules.Short(r) : ""))) + ".",
            false, Opt: null));
        // The segmented choice defaults to "Cancel them".
        fields.Add(new(
            "absences", Kind.Seg, "Planned absences after the date", false, "Cancel them",
            Opts("Cancel them", "Keep them")));
    }

    /// <summary>Where the shared client profile lives.</summary>
    public static string ProfileRoute(int personId) => "/people/" + personId;

    /// <summary>Everything the carer may do with a resident's stay at one house.</summary>
    public static Record ResidentRecord(HouseDto h, ResidentRowDto r, HousePropertyDto? p = null)
    {
        HouseViewerDto v = h.Viewer;
        List<Act> acts = [];
        // Placement changes need the permission, a manageable row and a house that is not
        // Inactive.
        if (v.CanChangeResidents && r.Manageable && h.Status != HouseStatus.Inactive)
        {
            // Labels follow the current state, e.g. "Assign room" when no room is set.
            acts.Add(new(RoomChange, r.RoomId is null ? "Assign room" : "Change room"));
            if (r.RoomId is not null) acts.Add(new(Unassign, "Take out of room"));
            acts.Add(new(Exit, r.ExitDate is null ? "Exit" : "Change planned exit"));
            if (r.ExitDate is not null) acts.Add(new(ClearExit, "Clear planned exit"));
            if (h.OtherHouses.Count > 0) acts.Add(new(Move, "Move to another house"));
            acts.Add(new(Correct, "Correct dates"));
        }
        // Recording an absence ignores Manageable and the house status. It is only barred once the
        // stay has Exited.
        if (v.CanChangeAbsences && r.State != PlacementState.Exited)
            acts.Add(new(AbsenceRecord, "Record an absence"));
        if (v.CanSetStaffing && r.Manageable && h.Status != HouseStatus.Inactive)
            acts.Add(new(OwnStaff, "Staffing"));
        // Removal skips the house-status check, so it stays available on an Inactive house.
        if (v.CanRemovePlacements && r.Manageable)
            acts.Add(new(Remove, "Remove stay recorded in error", Danger: true));
        // In "Away now", a resident not away shows "Here". Otherwise it shows the reason (or
        // "Away") plus ", since" and the date when that is known.
        List<(string, string)> rows =
        [
            ("Room", r.Room ?? "No room"),
            ("Stay", ResidentialCentreRules.Stay(r, h.Today)),
            ("Entry", ResidentialCentreRules.Day(r.EntryDate)),
            ("Planned exit", r.ExitDate is { } e ? ResidentialCentreRules.Day(e) : "None"),
            ("Away now", !r.AwayNow ? "Here"
                : (r.AwayReason ?? "Away") +
                  (r.AwaySince is { } s ? ", since " + ResidentialCentreRules.Short(s) : "")),
            ("Phone", r.Phone ?? "Not recorded"),
            ("Staff", OwnStaffLine(r.OwnStaff)),
            ("Hours", HoursLine(r)),
        ];
        // The staffing note row is added only when staffing exists and carries a note.
        if (r.OwnStaff?.Note is { } stNote) rows.Add(("Staffing note", stNote));
        // The belongings section is included only when a property register was passed in. The
        // client id is the profile link target.
        return new(
            "Resident at " + Code(h), r.Name, rows, acts, r.Checklist,
            p is null ? null : new[] { BelongingsOf(p, r.ClientId) },
            r.ClientId, "Open profile");
    }

    /// <summary>
    /// The articles this person holds at the home, from the house's property register.
    /// </summary>
    static Section BelongingsOf(HousePropertyDto p, int clientId)
    {
        // Removed articles are skipped and the rest sorted by name. Blank parts drop out of the
        // detail, so category "Clothing" with only a description "Blue coat" gives "Clothing ·
        // Blue coat".
        List<Line> lines = [.. p.Belongings
            .Where(b => b.ClientId == clientId && !b.Removed).OrderBy(b => b.Name)
            .Select(b => new Line(b.Name,
                string.Join(" · ", new[] { b.Category, b.Location, b.Value is { } v ? ResidentialCentreRules.Money(v) : null, b.Description }.
                    Where(x => !string.IsNullOrWhiteSpace(x))), []))];
        // The count is passed as text, with a message for an empty list.
        return new("Belongings", lines.Count.ToString(Inv), lines, "None on the register.");
    }

    /// <summary>A stayer's history after they left.</summary>
    public static Record FormerRecord(HouseDto h, FormerResidentDto f)
    {
        List<Act> acts = [];
        // Unlike ResidentRecord, this requires the house to be Active, not merely not Inactive.
        if (h.Viewer.CanChangeResidents && f.Manageable && h.Status == HouseStatus.Active)
        {
            // Reopening is offered only when the row says the stay can be reopened. Correcting
            // dates needs no such flag.
            if (f.CanReopen) acts.Add(new(Reopen, "Reopen stay"));
            acts.Add(new(Correct, "Correct dates"));
        }
        // Nulls stand where ResidentRecord passes the checklist and belongings, so a former
        // resident has neither.
        return new(
            "Former resident", f.Name,
            new[]
            {
                ("Entry", ResidentialCentreRules.Day(f.EntryDate)),
                ("Exit", ResidentialCentreRules.Day(f.ExitDate)),
                ("End reason", f.EndReason ?? "Not recorded"),
                ("Room at exit", f.RoomAtExit ?? "None"),
            }, acts, null, null, f.ClientId, "Open profile");
    }

    /// <summary>A room, and what it asks of the carer.</summary>
    public static Record RoomRecord(HouseDto h, RoomRowDto rm)
    {
        List<Act> acts = [];
        // An Inactive house offers no room actions at all.
        if (h.Status != HouseStatus.Inactive)
        {
            if (h.Viewer.CanChangeHouse) acts.Add(new(RoomEdit, "Edit room"));
            // Assignment needs a free room that is in use, and at least one resident to choose
            // from.
            if (h.Viewer.CanChangeResidents && !rm.Held && rm.State != RoomState.OutOfUse &&
                h.Residents.Count > 0) acts.Add(new(RoomAssign, "Assign a resident"));
            if (h.Viewer.CanDeleteRooms && !rm.Held) acts.Add(new(RoomDelete, "Delete room", Danger: true));
        }
        // If the room is held but no occupant name is given, it shows "A resident". OccupantId may
        // be null, leaving no profile to open.
        return new(
            "Room at " + Code(h), rm.Label,
            new[]
            {
                ("State", ResidentialCentreRules.RoomStateWord(rm.State)),
                ("Occupant", rm.Occupant ?? (rm.Held ? "A resident" : "None")),
                ("Notes", rm.Notes ?? "None"),
                ("Accessibility", rm.AccessibilityNotes ?? "None"),
            }, acts, null, null, rm.OccupantId, "Open the occupant's profile");
    }

    /// <summary>An absence at the house.</summary>
    public static Record AbsenceRecordView(HouseDto h, AbsenceRowDto a)
    {
        List<Act> acts = [];
        // "Mark returned" applies only while Away, but any manageable absence can be corrected.
        if (h.Viewer.CanChangeAbsences && a.Manageable)
        {
            if (a.State == AbsenceState.Away) acts.Add(new(AbsenceReturned, "Mark returned"));
            acts.Add(new(AbsenceCorrect, "Correct"));
        }
        // Deletion uses its own permission, separate from changing absences.
        if (h.Viewer.CanDeleteAbsences && a.Manageable)
            acts.Add(new(AbsenceDelete, "Delete absence", Danger: true));
        // The heading joins the state word and reason with " · ". Notes falls back to "Not shown"
        // when the reason is hidden, else "None". RecordedAt is converted to local time before
        // formatting.
        return new(
            ResidentialCentreRules.AbsenceStateWord(a.State) + " · " + a.Reason, a.Resident,
            new[]
            {
                ("From", ResidentialCentreRules.When(a.StartDate, a.StartTime)),
                ("Return", a.ReturnDate is { } rd ? ResidentialCentreRules.When(rd, a.ReturnTime)
                    : "No return date"),
                ("Notes", a.Notes ?? (a.ReasonHidden ? "Not shown" : "None")),
                ("Recorded", (a.RecordedBy ?? "Someone") + " · " +
                    ResidentialCentreRules.Day(a.RecordedAt.ToLocalTime())),
            }, acts, null, null, a.ClientId, "Open profile");
    }

    /// <summary>A houseworker or a contractor at the home.</summary>
    public static Record StintRecord(HouseDto h, StintRowDto s)
    {
        List<Act> acts = [];
        // A Removed stint cannot be ended. The label becomes "Change the end" once an end date
        // exists.
        if (h.Viewer.CanChangeStaff && s.Manageable && s.State != StintState.Removed)
            acts.Add(new(StaffEnd, s.EndDate is null ? "End at this house" : "Change the end"));
        // The second row switches its label: contractors show their company, staff show "Kind:
        // Staff".
        List<(string, string)> rows =
        [
            ("Position", s.Position ?? "Not recorded"),
            (s.Contractor ? "Company" : "Kind", s.Contractor ? (s.Company ?? "Not recorded") : "Staff"),
            ("Work phone", s.Phone ?? "Not recorded"), ("Work email", s.Email ?? "Not recorded"),
        ];
        // The start row appears only with a known start date, worded "Starts here" for Upcoming
        // stints.
        if (s.StartDate is { } st)
            rows.Add((s.State == StintState.Upcoming ? "Starts here" : "At this house since", ResidentialCentreRules.Day(st)));
        rows.Add(("Ends here", s.EndDate is { } e ? ResidentialCentreRules.Day(e) : "No end set"));
        // Other houses appear only when there are any, joined with commas.
        if (s.AlsoAt.Count > 0) rows.Add(("Also works at", string.Join(", ", s.AlsoAt)));
        // The profile link gets the user id only when the stint is Openable. Otherwise it gets
        // null.
        return new(
            (s.Contractor ? "Contractor" : "Staff") + " at " + Code(h), s.Name, rows, acts,
            null, null, s.Openable ? s.UserId : null, "Open profile");
    }
}
