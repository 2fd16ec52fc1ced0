/*
 * Turns house, register and notes data into the short strings, tab lists and counter cells the
 * residential screens render, without touching any screen state. The band register methods build
 * on one another: the note line joins the head line and the daily total, and each register row
 * gets a band cell, a rate, a detail line, a sub-line and a route from its own fields. The tab
 * builders read the viewer's permission flags on the data to decide which tabs exist, and PickTab
 * and Panes use the same key constants, so a key that HouseTabs leaves out falls back to Overview.
 * NotesBar and Bar produce the key-points cells for the Notes tab and for the other tabs. Every
 * method is static and pure, apart from the date passed into BandSub.
 */
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Enums;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

/// <summary>
/// The logic under the residential centre screens, apart from the screens
/// themselves: the tabs and panes a house shows — which ones a viewer is
/// allowed to see at all, and how many things are waiting on each — the
/// wording of a house's band register, and the notes in the key-points bar.
/// Every tab and pane is spelled once, so the codes a screen is keyed by are
/// the same ones a test names.
/// </summary>
public static partial class ResidentialCentreRules
{
    /// <summary>
    /// Lower-case tab keys are what selections, deep links and PickTab compare against; CentreMeta
    /// also passes Sites, Houses and Residents to Plural as its third argument.
    /// </summary>
    public const string Houses = "houses";
    public const string Attention = "attention";
    public const string Pharmacies = "pharmacies";
    public const string Overview = "overview";
    public const string Residents = "residents";
    public const string Notes = "notes";
    public const string MoneyTab = "money";
    public const string PropertyTab = "property";
    public const string SafetyTab = "safety";
    public const string Staff = "staff";
    public const string Roster = "roster";
    public const string History = "history";
    /// <summary>
    /// Pane constants are also the visible captions: PaneResidents labels the Residents tab, and
    /// each pane name heads its cell in NotesBar and Bar, so renaming one changes the caption in
    /// both places.
    /// </summary>
    public const string PaneResidents = "Residents";
    public const string PaneRooms = "Rooms";
    public const string PaneAbsences = "Absences";
    public const string PaneHouseNotes = "House notes";
    public const string PaneIncidents = "Incidents";
    public const string PaneReadBy = "Read by";
    public const string PaneFund = "Household Expenses";
    public const string PaneCosts = "Costs";
    public const string PaneAssets = "Assets";
    public const string PaneBelongings = "Belongings";
    public const string PaneMaintenance = "Maintenance";
    public const string PaneUtilities = "Utilities and trades";
    public const string PaneHazards = "Hazards";
    public const string PaneFire = "Fire safety";
    public const string PaneDamage = "Damage and repairs";
    public const string PaneCodes = "Codes";
    public const string MedsTab = "meds";
    public const string ReviewDueFlow = "med.review";
    public const string OfferAgain = "Offer again";
    public const string NotGivenHead = "Medicines not given in the last day";

    public const string Sites = "sites";
    public const string OwnSiteWord = "Its own site";

    /// <summary>
    /// The band is cast to its underlying integer, so a band whose enum value is 3 reads "Band 3".
    /// </summary>
    public static string BandWord(ResidentialBand band) => "Band " + (int)band;

    /// <summary>
    /// The shared code list's human caption for a disability-type code (0
    /// Intellectual / 1 Physical) — for display next to the raw purchase
    /// unit code a browse row also carries.
    /// </summary>
    public static string DisabilityWord(ResidentialDisabilityType type) =>
        type == ResidentialDisabilityType.Physical ? "Physical" : "Intellectual";

    /// <summary>
    /// The one line that sums a house's register up — how many residents
    /// are banded, and the daily total across the people who have a rate,
    /// where anybody has one.
    /// </summary>
    public static string BandsNote(HouseBandsDto bands)
    {
        // For a register of 4 rows, 3 banded, two of them with rates of 98.34 and 120, the result
        // is "3 of 4 residents banded · " followed by Money(218.34) and " a day". With no priced
        // row, only the head line is returned.
        var head = BandsHeadLine(bands);
        return DailyTotal(bands) is { } total ? $"{head} · {Money(total)} a day" : head;
    }

    /// <summary>
    /// One resident's daily service rate on the band page's roster — `$98.34
    /// a day` for a banded resident with a rate, `No daily rate` otherwise.
    /// </summary>
    public static string BandRate(HouseBandRowDto r) =>
        r.State == HouseBandState.Banded && r.DailyRate is { } rate ? $"{Money(rate)} a day" : "No daily rate";

    /// <summary>
    /// The disability type and the purchase code NDIA bills under — the two
    /// facts the line carries beside the rate, joined however many are
    /// recorded; `No disability type or purchase unit` on the rare
    /// authorisation neither was entered against.
    /// </summary>
    public static string BandMeta(HouseBandRowDto r)
    {
        // A missing disability type becomes null here, and the whitespace filter then removes it
        // along with a blank or whitespace-only purchase code, so a Physical row with a blank code
        // reads just "Physical".
        var parts = new List<string>
        {
            r.DisabilityType is { } type ? DisabilityWord(type) : null,
            r.PurchaseUnitCode,
        }.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        return parts.Count != 0 ? string.Join(" · ", parts) : "No disability type or purchase unit";
    }

    /// <summary>
    /// What the house's register says a day should cost: residents who
    /// have a band but no daily rate are left out of the figure; and null
    /// where nobody has one the house could price, since there is no total
    /// then.
    /// </summary>
    public static decimal? DailyTotal(HouseBandsDto bands)
    {
        // Only Banded rows count, so a row in another state that still carries a rate adds nothing
        // to the total; the filter also means every DailyRate read in the sum has a value.
        var priced = bands.Rows.Where(r => r.State == HouseBandState.Banded && r.DailyRate is not null).ToList();
        // Null rather than 0 when nothing is priced, which is what lets BandsNote leave off the "a
        // day" part.
        return priced.Count != 0 ? priced.Sum(r => r.DailyRate!.Value) : null;
    }

    /// <summary>
    /// The line above the register table: how many of the people it names
    /// are banded when some of them are not (`N of M residents banded`) and
    /// the plain count otherwise.
    /// </summary>
    public static string BandsHeadLine(HouseBandsDto bands)
    {
        // If 2 of 3 rows are banded, the line reads "2 of 3 residents banded". A single banded row
        // reads "1 resident banded", and an empty register reads "0 residents banded". The
        // singular depends only on the total, so a register with one unbanded row gives "0 of 1
        // resident banded".
        var banded = bands.Rows.Count(r => r.State == HouseBandState.Banded);
        var total = bands.Rows.Count;
        if (banded != total)
            return $"{banded} of {total}" + (total == 1 ? " resident banded" : " residents banded");
        return total + (total == 1 ? " resident banded" : " residents banded");
    }

    /// <summary>
    /// One register row's band cell — the band code on a banded line, or the
    /// prompt a resident without one is shown with, plus the tone class the
    /// screen paints it in (null for the ordinary line).
    /// </summary>
    public static (string Text, string? Tone) BandCell(HouseBandRowDto r) => r.State switch
    {
        HouseBandState.Banded => (BandWord(r.Band!.Value), null),
        HouseBandState.Unbanded => ("No band on the service authorisation", "warn"),
        HouseBandState.LapsedAuth => ("No service authorisation in force", "warn"),
        _ => ("No residential service", "warn"),
    };

    /// <summary>
    /// The second line of a register row: since when they have been here —
    /// or, if they arrive later, when they are due to — and, where an
    /// authorisation end is known, when it runs to (`authorised to 31 Aug
    /// 2026`) or, once it has lapsed, when it ended (`last service
    /// authorisation ended 31 Aug 2026`).
    /// </summary>
    public static string BandSub(HouseBandRowDto r, DateTime today)
    {
        // Only the dates are compared, so a person whose entry date is today reads "Since" and not
        // "Moves in".
        var since = $"{(r.EntryDate.Date > today.Date ? "Moves in " : "Since ")}{Day(r.EntryDate)}";
        // Unbanded rows still show "authorised to", because an authorisation exists without a
        // band. A row with no residential service shows only the since part, even when an
        // authorisation end is present.
        return r.AuthorisedTo is { } to
            ? r.State switch
            {
                HouseBandState.Banded or HouseBandState.Unbanded => $"{since} · authorised to {Day(to)}",
                HouseBandState.LapsedAuth => $"{since} · last service authorisation ended {Day(to)}",
                _ => since,
            }
            : since;
    }

    /// <summary>
    /// A count of the residents the register could not put a line in front
    /// of the viewer about, for the note above it — null where there were
    /// none.
    /// </summary>
    public static string? BandsNotShown(HouseBandsDto bands) =>
        bands.NotShown switch
        {
            0 => null,
            1 => "1 resident here is not shown.",
            var n => n + " residents here are not shown.",
        };

    /// <summary>
    /// Where a register row's person's page opens: on the services tab, with
    /// their residential support line highlighted when they have one.
    /// </summary>
    public static string BandRowRoute(HouseBandRowDto r) =>
        $"/people/{r.ClientId}?tab=services" + (r.ServiceLineId is { } l ? $"&line={l}" : "");

    /// <summary>
    /// The tabs the house directory offers: sites, houses, what needs
    /// attention, and the pharmacies for a viewer who may see them.
    /// </summary>
    public static IReadOnlyList<Tab> CentreTabs(HousesCentreDto c, int pharmacyRequests = 0) =>
    [
        new(Sites, "Sites", SiteList(c).Count.ToString(Nz), false, "pin"),
        new(Houses, "Houses", c.Houses.Count.ToString(Nz), false, "home"),
        new(Attention, "Needs attention", c.Attention.Count.ToString(Nz), c.Attention.Count > 0, "alert"),
        // The badge is the count of pharmacy requests awaiting, shown only
        // while there are any.
        .. c.Viewer.CanSeePharmacies
            ? new[] { new Tab(Pharmacies, "Pharmacies", pharmacyRequests > 0 ? pharmacyRequests.ToString(Nz) : null, pharmacyRequests > 0, "store") }
            : [],
    ];

    /// <summary>
    /// The house directory's summary line, with numbers only the client can
    /// sum: sites, houses, residents, how many are moving in and how many
    /// are away now.
    /// </summary>
    public static string CentreMeta(HousesCentreDto c)
    {
        // Residents sums only the current count, and people moving in are reported separately. The
        // moving-in clause is dropped at zero, but the away-now count always appears, even as "0
        // away now".
        var residents = c.Houses.Sum(h => h.Current);
        var moving = c.Houses.Sum(h => h.MovingIn);
        var awayNow = c.Houses.Sum(h => h.AwayNow);
        return $"{Plural(SiteList(c).Count, "site", Sites)} · {Plural(c.Houses.Count, "house", Houses)} · {Plural(residents, "resident", Residents)}"
            + (moving > 0 ? $", {moving} moving in" : "")
            + $" · {awayNow} away now";
    }

    /// <summary>
    /// The tabs the house view offers. Overview, Residents, Notes, Staff,
    /// Roster and History are always there; Medications, Money, Property
    /// and Safety only where the viewer may see them. Property counts the
    /// maintenance overdue or due soon and is emphasised while any is
    /// overdue; Safety counts the open hazards and is emphasised while any
    /// is high.
    /// </summary>
    public static IReadOnlyList<Tab> HouseTabs(HouseDto h, PlaceBoardDto? board = null) =>
    [
        new(Overview, "Overview", null, false, "layers"),
        new(Residents, PaneResidents, h.Residents.Count.ToString(Nz), false, "person"),
        // The placed people's medicines, carrying the count still to give.
        .. h.Viewer.CanSeeMedications ? new[] { ((Func<Tab>)(() =>
        {
            // An immediately invoked lambda builds the Medications tab, so the attention count is
            // worked out once and used for both the badge and the emphasis; a zero count gives no
            // badge.
            var att = MedsAttentionCount(board);
            return new Tab(MedsTab, "Medications", att > 0 ? att.ToString(Nz) : null, att > 0, "pulse");
        }))() } : [],
        new(Notes, "Notes", null, false, "note"),
        .. h.Viewer.CanSeeFund ? new[] { new Tab(MoneyTab, "Money", null, false, "money") } : [],
        .. h.Viewer.CanSeeProperty
            ? new[] { new Tab(PropertyTab, "Property",
                h.Property.MaintenanceOverdue + h.Property.MaintenanceDueSoon > 0
                    ? (h.Property.MaintenanceOverdue + h.Property.MaintenanceDueSoon).ToString(Nz)
                    : null,
                h.Property.MaintenanceOverdue > 0, "box") }
            : [],
        .. h.Viewer.CanSeeSafety
            ? new[] { new Tab(SafetyTab, "Safety", h.Property.OpenHazards > 0 ? h.Property.OpenHazards.ToString(Nz) : null, h.Property.HighHazards > 0, "shield") }
            : [],
        new Tab(Staff, "Staff", h.Staff.Count(s => s.State != StintState.Removed).ToString(Nz), false, "users"),
        new(Roster, "Roster", null, false, "clock"),
        new(History, "History", null, false, "clock"),
    ];

    /// <summary>
    /// The tab to open on when a saved selection or a deep link names one:
    /// Overview unless the tab is one this house offers.
    /// </summary>
    public static string PickTab(HouseDto h, string? wanted) =>
        HouseTabs(h).Any(t => t.Key == wanted) ? (wanted ?? Overview) : Overview;

    /// <summary>
    /// Tabs without panes (Overview, Staff, Roster, History, meds) return an empty list. Safety
    /// drops Codes only when a house is given and its viewer cannot see codes; with no house, all
    /// three Safety panes are returned. The lists come back in the order written here.
    /// </summary>
    public static IReadOnlyList<string> Panes(string? tab, HouseDto? h = null) => tab switch
    {
        Residents => [PaneResidents, PaneRooms, PaneAbsences],
        Notes => [PaneHouseNotes, PaneIncidents, PaneReadBy],
        MoneyTab => [PaneFund, PaneCosts],
        PropertyTab => [PaneAssets, PaneBelongings, PaneMaintenance, PaneDamage, PaneUtilities],
        SafetyTab when h is { Viewer.CanSeeCodes: false } => [PaneHazards, PaneFire],
        SafetyTab => [PaneHazards, PaneFire, PaneCodes],
        _ => [],
    };

    /// <summary>
    /// The notes the key-points bar shows on the Notes tab. House notes
    /// says how many there are and how recent the newest is; incidents says
    /// how many still wait on review, warning while any do; both read
    /// `Loading` while their data is on the way. Read by is shown only to a
    /// viewer who may see the handover receipts, and says how many posts
    /// are not yet read by everyone.
    /// </summary>
    public static IReadOnlyList<PaneCell> NotesBar(HouseNotesDto? notes, IReadOnlyList<HouseIncidentDto>? incidents, HouseBriefingDto? briefing)
    {
        // House notes and Incidents always get a cell, loaded or not, and Read by is added only
        // for a permitted viewer, so the list holds two or three cells.
        var cells = new List<PaneCell>();
        if (notes is not null)
            cells.Add(new PaneCell(PaneHouseNotes, notes.Notes.Count.ToString(Nz),
                notes.Notes.Count == 0 ? "None yet" : $"Latest {Short(Raldalio.Core.Time.NzClock.FromUtc(notes.Notes.Max(n => n.WrittenAt)))}"));
        else cells.Add(new PaneCell(PaneHouseNotes, "", "Loading"));
        if (incidents is not null)
        {
            var open = incidents.Count(i => i.Open);
            // "All closed" and "None" are told apart by whether any incident exists at all; only
            // open incidents give the warn tone.
            cells.Add(new PaneCell(PaneIncidents, incidents.Count.ToString(Nz),
                open > 0 ? $"{open} waiting on review" : incidents.Count > 0 ? "All closed" : "None", open > 0 ? "warn" : null));
        }
        else cells.Add(new PaneCell(PaneIncidents, "", "Loading"));
        // A briefing that is missing, or one whose viewer lacks receipt access, adds no cell at
        // all, not even a Loading one.
        if (briefing is { CanSeeReceipts: true })
        {
            // A post counts as waiting when any of its readers has no read time. A post with no
            // readers at all counts as read by everyone.
            var waiting = briefing.ReadBy.Count(r => r.Readers.Any(x => x.ReadAt is null));
            cells.Add(new PaneCell(PaneReadBy, briefing.ReadBy.Count.ToString(Nz),
                briefing.ReadBy.Count == 0 ? "Nothing posted lately"
                    : waiting > 0 ? $"{waiting} not read by everyone" : "Read by everyone",
                waiting > 0 ? "warn" : null));
        }
        return cells;
    }

    /// <summary>
    /// The counters under a tab's own heading: the Money tab's own, the
    /// Residents tab's three — residents, rooms and absences — and none for
    /// the other tabs.
    /// </summary>
    public static IReadOnlyList<PaneCell> Bar(HouseDto h, string tab)
    {
        // Money gets its own cells from MoneyBar; every tab other than Money and Residents gets
        // none.
        if (tab == MoneyTab) return MoneyBar(h);
        if (tab is PropertyTab or SafetyTab) return [];
        if (tab != Residents) return [];

        var current = h.Residents.Count(r => HouseRules.CountsInOccupancy(r.State));
        // Sorting by entry date puts the earliest arrival first, and that is the date quoted in
        // the occupancy line.
        var arriving = h.Residents.Where(r => r.State == PlacementState.Arranged).OrderBy(r => r.EntryDate).ToList();
        // Kept apart: a vacancy is a bed somebody could have, a room in
        // maintenance is one that is being worked on.
        var vacant = h.Rooms.Count(r => r.State == RoomState.Vacant);
        var out_ = h.Rooms.Count(r => r.State == RoomState.OutOfService);
        // When anyone is arriving, the line shows the arrivals in place of occupancy. Otherwise a
        // house with capacity 4 and 3 counted residents reads "3 of 4 · 1 free", and one with 4 or
        // more reads "· Full".
        var count = arriving.Count > 0
            ? $"{arriving.Count} moving in {Short(arriving[0].EntryDate)}"
            : $"{current} of {h.Capacity}" + (current >= h.Capacity ? " · Full" : $" · {h.Capacity - current} free");
        // With 0 vacant rooms and 1 out of service, this reads "None available · 1 in
        // maintenance"; a house with no rooms at all gets the fixed text.
        var rooms = h.Rooms.Count == 0
            ? "No rooms recorded"
            : string.Join(" · ", new[] { vacant > 0 ? $"{vacant} available" : "None available", out_ > 0 ? $"{out_} in maintenance" : null }.Where(x => x is not null));
        var living = h.Residents.Select(r => r.ClientId).ToHashSet();
        // Closed absences are left out, and so are absences of anyone not in the house's resident
        // list, so the cell only counts people listed here.
        var absences = h.Absences.Where(a => a.State != AbsenceState.Closed && living.Contains(a.ClientId)).ToList();
        var out2 = absences.Count(a => a.State == AbsenceState.Active);
        // Every open absence that is not Active counts as planned, so 1 active and 2 others read
        // "1 away now · 2 planned".
        var planned = absences.Count - out2;
        var plannedLine = out2 + planned == 0
            ? "Nobody away"
            : string.Join(" · ", new[] { out2 > 0 ? $"{out2} away now" : null, planned > 0 ? $"{planned} planned" : null }.Where(x => x is not null));

        // The Residents cell value adds arrivals to the counted residents, and it turns to the
        // error tone only when the counted residents exceed capacity. Rooms warns while any room
        // is out of service, and Absences warns while anyone is away now.
        return
        [
            new PaneCell(PaneResidents, (current + arriving.Count).ToString(Nz), count, current > h.Capacity ? "error" : null),
            new PaneCell(PaneRooms, h.Rooms.Count.ToString(Nz), rooms, out_ > 0 ? "warn" : null),
            new PaneCell(PaneAbsences, absences.Count.ToString(Nz), plannedLine, out2 > 0 ? "warn" : null),
        ];
    }
}
