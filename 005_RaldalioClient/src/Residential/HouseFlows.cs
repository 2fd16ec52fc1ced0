/*
 * Holds the string keys that name each residential form flow, plus the option lists and field
 * builders those forms share. Each Option pairs the value the form runner reads back with the
 * label a person sees. Some lists are built once from enums when the type initialises; others are
 * rebuilt on every call or read. The helpers format dates and times in invariant culture and turn
 * a house address into display words. They also decide whether an address can prefill the address
 * field or should instead warn that it is off the map.
 */
using System.Globalization;
using System.Web;

using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Residential;

/// <summary>
/// The flow keys of the residential Forms, and the fields and choices they share.
/// </summary>
public static partial class HouseFlows
{
    // What never changes: the keys.

    public const string HouseCreate = "house.create";
    /// <summary>
    /// Keys follow one pattern: an area prefix, a dot, then the action. Two keys that shared a
    /// value would land in the same flow, so each stays distinct.
    /// </summary>
    public const string HouseEdit = "house.edit";
    public const string HouseAddress = "house.address";
    public const string HouseTenancy = "house.tenancy";
    public const string HouseClose = "house.close";
    public const string HouseReopen = "house.reopen";
    public const string Place = "res.place";
    public const string Move = "res.move";
    public const string Exit = "res.exit";
    public const string RoomChange = "res.room";
    public const string Unassign = "res.unassign";
    public const string Correct = "res.correct";
    public const string ClearExit = "res.clearExit";
    public const string Reopen = "res.reopen";
    public const string Remove = "res.remove";
    public const string Checklist = "res.checklist";
    public const string RoomAdd = "room.add";
    public const string RoomEdit = "room.edit";
    public const string RoomDelete = "room.delete";
    public const string RoomAssign = "room.assign";
    public const string AbsenceRecord = "abs.record";
    public const string AbsenceReturned = "abs.returned";
    public const string AbsenceCorrect = "abs.correct";
    public const string AbsenceDelete = "abs.delete";
    public const string StaffAdd = "staff.add";
    public const string StaffEnd = "staff.end";
    public const string NoteAdd = "note.add";
    public const string NoteEdit = "note.edit";
    public const string NoteDelete = "note.delete";
    public const string Lookback = "brief.lookback";
    public const string IncidentReport = "inc.report";

    /// <summary>
    /// AddressOf uses this as the key of every address field it builds.
    /// </summary>
    public const string AddressKey = "address";

    public const string DamageAdd = "damage.add";
    public const string DamageEdit = "damage.edit";
    public const string DamageBook = "damage.book";
    public const string DamageBookClear = "damage.bookClear";
    public const string DamageRepair = "damage.repair";
    public const string DamageDocument = "damage.doc";
    public const string DamageDelete = "damage.delete";

    // The option values are the enum member names the runner parses.
    private static readonly IReadOnlyList<Option> Severities =
        Enum.GetValues<DamageSeverity>().Select(s => new Option(s.ToString(), DamageRules.SeverityWord(s))).ToList();
    /// <summary>
    /// Built the same way as Severities: one option per DamageStatus member in declaration order.
    /// The value is the member name and the label is DamageRules.StatusWord, computed once at type
    /// initialisation.
    /// </summary>
    private static readonly IReadOnlyList<Option> DamageStatuses =
        Enum.GetValues<DamageStatus>().Select(s => new Option(s.ToString(), DamageRules.StatusWord(s))).ToList();

    public const string FireLogAdd = "firelog.add";
    public const string FireLogEdit = "firelog.edit";
    public const string FireLogDelete = "firelog.delete";
    public const string LayoutUpload = "layout.upload";
    public const string LayoutRemove = "layout.remove";
    public const string MedDose = "med.dose";
    public const string MedCheck = "med.check";
    public const string MedSupply = "med.supply";

    // What can happen to a dose offered, given first; the runner parses the DoseStatus name.
    public static readonly IReadOnlyList<Option> DoseStatuses =
        new[] { Raldalio.Core.Medications.DoseStatus.Administered, Raldalio.Core.Medications.DoseStatus.Refused, Raldalio.Core.Medications.DoseStatus.Withheld,
            Raldalio.Core.Medications.DoseStatus.NotAvailable, Raldalio.Core.Medications.DoseStatus.Missed }
        .Select(s => new Option(s.ToString(), Raldalio.Core.Medications.MedicationRules.StatusWord(s))).ToList();
    // The runner reads each right by its value from the one "rights" field.
    public static readonly IReadOnlyList<Option> FiveRights =
    [
        new("patient", "Right person"), new("medication", "Right medicine"), new("dose", "Right dose"),
        new("route", "Right route"), new("time", "Right time"),
    ];

    public const string FundSpend = "fund.spend";
    public const string FundIn = "fund.in";
    public const string FundCorrect = "fund.correct";
    public const string FundReverse = "fund.reverse";
    public const string FundReceipt = "fund.receipt";
    public const string FundReceiptRemove = "fund.receiptRemove";
    public const string FundSetup = "fund.setup";
    public const string CostAdd = "cost.add";
    /// <summary>
    /// These three constants are display words, not dotted flow keys.
    /// </summary>
    public const string MoneyIn = "Money in";
    public const string AdjustmentWord = "Adjustment";
    public const string ReceiptTypes = "JPG, PNG, GIF or PDF, up to 10 MB";
    public const string AssetAdd = "asset.add";
    public const string AssetEdit = "asset.edit";
    public const string AssetRemove = "asset.remove";
    public const string BelongingAdd = "bel.add";
    public const string BelongingEdit = "bel.edit";
    public const string BelongingRemove = "bel.remove";
    public const string ItemEvent = "item.event";
    public const string ItemRestore = "item.restore";
    public const string ItemEventDelete = "item.eventDelete";
    public const string TaskAdd = "task.add";
    public const string TaskEdit = "task.edit";
    public const string TaskStart = "task.start";
    public const string TaskComplete = "task.complete";
    public const string TaskBook = "task.book";
    public const string TaskCancel = "task.cancel";
    public const string TaskReactivate = "task.reactivate";
    public const string TaskDelete = "task.delete";
    public const string CompletionEdit = "task.completionEdit";
    public const string CompletionDelete = "task.completionDelete";
    public const string InvoiceAdd = "task.invoice";
    public const string InvoiceRemove = "task.invoiceRemove";
    public const string UtilityOrTradeAdd = "ut.add";
    public const string UtilityEdit = "util.edit";
    public const string UtilityDelete = "util.delete";
    public const string TradeEdit = "trade.edit";
    public const string TradeDelete = "trade.delete";
    public const string HazardRaise = "haz.raise";
    public const string HazardEdit = "haz.edit";
    public const string HazardReview = "haz.review";
    public const string HazardPhoto = "haz.photo";
    public const string HazardPhotoDelete = "haz.photoDelete";
    public const string HazardClose = "haz.close";
    public const string HazardReopen = "haz.reopen";
    public const string HazardDelete = "haz.delete";
    public const string PlanEdit = "fire.plan";
    public const string PlanReview = "fire.review";
    public const string PlanDocument = "fire.doc";
    public const string PlanDocumentRemove = "fire.docRemove";
    public const string CodesChange = "codes.change";

    /// <summary>
    /// Formatting with the invariant culture keeps digits and separators the same whatever culture
    /// the current thread has.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Yields a four-digit year, a two-digit month and a two-digit day joined by hyphens, and drops
    /// the time of day.
    /// </summary>
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// In a TimeSpan custom format "hh" is the hours component only, so whole days are dropped and
    /// the backslash escapes the colon. For example, nine hours five minutes gives "09:05", and one
    /// day two hours thirty minutes gives "02:30".
    /// </summary>
    public static string Iso(TimeSpan t) => t.ToString("hh\\:mm", Inv);

    /// <summary>
    /// Every reason field shares the key "reason". Only the label varies, defaulting to "Reason",
    /// and true is passed after the label.
    /// </summary>
    private static Field Reason(string label = "Reason") => new("reason", Kind.Reason, label, true);

    /// <summary>
    /// Value and label are the same word, so the runner gets back exactly the word shown;
    /// Opts("Yes", "No") gives two such options.
    /// </summary>
    private static IReadOnlyList<Option> Opts(params string[] words) =>
        words.Select(w => new Option(w, w)).ToList();

    /// <summary>
    /// Being an expression-bodied property, it builds a new array on every read, and each value
    /// equals its label.
    /// </summary>
    private static IReadOnlyList<Option> Availability => new[] { new Option("Available","Available"), new Option("Maintenance","Maintenance"), new Option("Reserved","Reserved") };

    /// <summary>
    /// The id is written in invariant digits so the value reads back the same under any culture. An
    /// empty input gives an empty list.
    /// </summary>
    private static IReadOnlyList<Option> Teams(IEnumerable<HouseChoiceDto> teams) =>
        teams.Select(t => new Option(t.Id.ToString(CultureInfo.InvariantCulture), t.Name)).ToList();

    /// <summary>
    /// Lists rooms that are Vacant or Cleaning and not held. The room passed as except, usually
    /// the one the resident already has, is left out so it cannot be picked again. The value is the
    /// room id in invariant digits, and the label is the room label plus its state word, e.g. "Room
    /// 2 (Cleaning)".
    /// </summary>
    private static IReadOnlyList<Option> FreeRooms(HouseDto h, int? except = null) =>
        h.Rooms.Where(r => r.Id != except && r.State is RoomState.Vacant or RoomState.Cleaning && !r.Held)
            .Select(r => new Option(r.Id.ToString(CultureInfo.InvariantCulture), r.Label + " (" + ResidentialCentreRules.RoomStateWord(r.State) + ")"))
            .ToList();

    /// <summary>
    /// The ?? operator only replaces null, so an empty ShortCode is returned as it is rather than
    /// falling back to Name.
    /// </summary>
    private static string Code(HouseDto h) => h.ShortCode ?? h.Name;

    /// <summary>
    /// There are three cases. With no previous address, the field has no value and the caller's
    /// Note. With a mapped address, the value is its words and the caller's Note is kept. With an
    /// unmapped address that has words, the value is left empty and the Note is replaced by a
    /// warning naming the address, so the user must pick again. An unmapped address with a blank
    /// Line1 has no words and keeps the caller's Note.
    /// </summary>
    public static Field AddressOf(HouseAddressDto? was, string? Note = null, (string Date, string Time)? When = null) =>
        new(HouseFlows.AddressKey, Kind.Address, "Address", Required: true, Value: was is not null && HouseFlows.OnTheMap(was) ? HouseFlows.AddressWords(was) : null,
            Note: was is not null && !HouseFlows.OnTheMap(was) && HouseFlows.AddressWords(was) is { } words ? words + " is not on the map, so check-ins there cannot be measured. Pick the address from the list."
                : Note, When: When);

    /// <summary>
    /// Returns null when Line1 is blank. Otherwise the non-blank parts are trimmed and joined in
    /// order, so parts "A ", null, "B", "" and "C" give "A, B, C".
    /// </summary>
    public static string? AddressWords(HouseAddressDto a) =>
        string.IsNullOrWhiteSpace(a.Line1) ? null
            : string.Join(", ", new[] { a.Line1, a.Line2, a.Suburb, a.City, a.PostCode }.Where(p => !string.IsNullOrWhiteSpace(p))!.Select(p => p.Trim()));

    /// <summary>
    /// The answer comes from AttendanceWindows.HasFix on the stored latitude and longitude.
    /// AddressOf relies on it to choose between prefilling and warning.
    /// </summary>
    public static bool OnTheMap(HouseAddressDto a) => AttendanceWindows.HasFix(a.Latitude, a.Longitude);

    /// <summary>
    /// Each call returns a fresh list, so a caller can add or remove fields without touching
    /// another form's copy. Every field carries the same when. The address comes from
    /// AddressOf(null), so it starts empty with no note.
    /// </summary>
    private static List<Field> NewHouseFields((string Date, string Time)? when = null) => new()
    {
        new("name", Kind.Text, "Name", true, Placeholder: "8 Kauri Street", When: when),
        new("code", Kind.Text, "Short code", true, null, null, "Up to 6 letters, used on lists and the funder return", "KAU", when, null, null, null, true),
        new("capacity", Kind.Number, "Capacity", true, "2", null, null, null, when, null, null, null, true),
        AddressOf(null, When: when),
        new("phone", Kind.Text, "Phone", false, null, null, null, null, when, null, null, null, true),
        new("leader", Kind.Person, "House leader", true, null, null, null, "Search staff", when, null, null, "leaders"),
        new("rooms", Kind.Number, "Total rooms", false, null, null, null, null, when, null, null, null, true),
        new("clientRooms", Kind.Number, "Client rooms", false, null, null, null, null, when, null, null, null, true),
    };

    /// <summary>
    /// The same word is the last entry of HouseAreas, so comparing a picked area with this constant
    /// finds that choice.
    /// </summary>
    public const string SomewhereElse = "Somewhere else";

    /// <summary>
    /// The order here is the order the areas are offered. The list has five numbered bedrooms and
    /// ends with the catch-all.
    /// </summary>
    public static readonly IReadOnlyList<string> HouseAreas = ["Lounge", "Courtyard", "Kitchen", "Bathroom", "Toilet", "Front door", "Driveway", "Hallway", "Bedroom 1", "Bedroom 2", "Bedroom 3", "Bedroom 4", "Bedroom 5", SomewhereElse];

    public const string ResidentTimeAdd = "resident.time.add";
    public const string ResidentTimeEdit = "resident.time.edit";
    public const string ResidentTimeRemove = "resident.time.remove";
    private const string ResidentTimeInfo = "It is on the house roster and the resident's own. Nobody is rostered to it and it is not paid or billed. If someone needs to go with them, use Add staff on it.";

    public const string SiteNoteAdd = "site.note.add";
    public const string SiteNoteEdit = "site.note.edit";
    public const string SiteNoteDelete = "site.note.delete";

    public const string SiteCreate = "site.create";
    public const string SiteEdit = "site.edit";

    public const string SiteAddHouse = "site.addHouse";
    public const string SiteMoveHouse = "site.moveHouse";
    public const string NewHouse = "new";

    public const string ExistingHouses = "houses";
    /// <summary>
    /// Shares the value "own" with OwnStaffValue, so the two can be told apart only by the field
    /// they arrive in.
    /// </summary>
    public const string OwnSite = "own";

    public const string HouseOnItsOwnSite = "House added, on a site of its own";
    public const string WholeSite = "site";

    public const string SiteStaffing = "site.staffing";
    public const string OwnStaff = "res.ownStaff";
    public const string SharedStaff = "shared";
    public const string OwnStaffValue = "own";

    public const string BudgetKey = "weeklyHours";
    public const string ManagerKey = "manager";

    public const string HoursKey = "hours";

    public const string HoursFromKey = "hoursFrom";

    public const string HouseTeam = "house.team";

    public const string HouseTeamKeep = "house.teamKeep";

    public const string KindUtility = "Utility";
    public const string KindTrade = "Trade";
    public const string TypeAName = "other";
    public const string ByStaff = "A staff member";
    public const string BySomeoneElse = "Someone else";
    /// <summary>
    /// Both are comma-separated MIME type lists. Documents add PDF to the two image types that
    /// photos allow.
    /// </summary>
    public const string AcceptDocuments = "application/pdf,image/jpeg,image/png";
    public const string AcceptPhotos = "image/jpeg,image/png";

    /// <summary>
    /// The value is the stored key, and it can differ from the label: "Safety" shows as "Safety and
    /// wellbeing" and "Education" as "Study and work". All twelve are built once.
    /// </summary>
    private static readonly IReadOnlyList<Option> EventTypes = new[]
    {
        new Option("Money", "Money"), new Option("Employment", "Employment"), new Option("Property", "Property"), new Option("Income", "Income"),
        new Option("Safety", "Safety and wellbeing"), new Option("Transport", "Transport"), new Option("Documentation", "Documentation"),
        new Option("Education", "Study and work"), new Option("Leisure", "Leisure and social"), new Option("Personal", "Personal care"),
        new Option("Rest", "Rest"), new Option("Health", "Health")
    };
    /// <summary>
    /// Values are compact tokens such as "X1Perweek", while labels are readable phrases such as
    /// "Once a week". A value must stay as written, because it is what the runner gets back.
    /// </summary>
    private static readonly IReadOnlyList<Option> Frequencies = new[]
    {
        new Option("Allweek", "Every day"), new Option("Weekdays", "Every weekday"), new Option("Weekends", "Weekends only"),
        new Option("X1Permonth", "Once a month"), new Option("X1Perweek", "Once a week"), new Option("X2Perweek", "Twice a week"),
        new Option("X3Perweek", "Three times a week"), new Option("Nofixeddays", "No fixed days")
    };
    /// <summary>
    /// Only the first value differs from its label: "DD" is shown as "Debit card".
    /// </summary>
    private static readonly IReadOnlyList<Option> PaymentMethods = new[] { new Option("DD", "Debit card"), new Option("EFTPOS", "EFTPOS"), new Option("Cash", "Cash"), new Option("Other", "Other") };
    /// <summary>
    /// Likelihood and consequence choices follow the risk levels in order: the value is the level's
    /// number, as the sheet saves it, and the label is the hazard rule's word for it.
    /// </summary>
    private static readonly IReadOnlyList<Option> Likelihoods = Enum.GetValues<RiskLevel>().Select(r => new Option(((int)r).ToString(Inv), PropertyRules.LikelihoodWord(r))).ToList();
    /// <summary>
    /// Uses the same numbering as Likelihoods with the consequence word as label, so a level picked
    /// in either list yields the same number; a member whose numeric value is 3 gives the value
    /// "3".
    /// </summary>
    private static readonly IReadOnlyList<Option> Consequences = Enum.GetValues<RiskLevel>().Select(r => new Option(((int)r).ToString(Inv), PropertyRules.ConsequenceWord(r))).ToList();

}
