/*
 * Holds the fixed catalogue behind the Built-in values admin page, worded for staff who read it:
 * the settings every shift type has, what a shift carries, what review checks, leave and
 * availability, pay rules, funding states and the shared words. The catalogue is a tree of tabs,
 * each holding groups, each holding items, and an item may carry a list of choices, a note and
 * chips. Private builder methods assemble one tab apiece, and the Tabs property caches the
 * finished list on its first read. Search, counting and the chip wording all walk that one cached
 * tree, so a tab added to Tabs is searched and counted with no other change. Wherever another type
 * owns a value's label, the label is read from it, so a choice here reads the same as that type's
 * own wording.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Appointments;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Funding.Invoicing;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Static, with no state but the cached tab list, so any member can be called with no setup. The
/// public Means and Word helpers are the same switches the tab builders call, so a choice's wording
/// on this page and any other caller's wording come from one place. The nested records at the foot
/// of the class are the whole shape of the page: Tab, Group, Item, Choice and Chip.
/// </summary>
public static class BuiltInValues
{
    /// <summary>
    /// Matched against a search needle in Matches, ignoring case, so a needle such as "built" or
    /// "values" offers this page even when no item holds it.
    /// </summary>
    public const string Title = "Built-in values";

    /// <summary>
    /// Null until Tabs is first read. After that it holds the finished list, so the seven tab
    /// builders, and every enum lookup and rules call they make, run once rather than on each
    /// search, count or render.
    /// </summary>
    private static IReadOnlyList<Tab>? s_tabs;

    /// <summary>
    /// The list order is the page's tab order, and it also decides TabOf: a needle found in two
    /// tabs resolves to the earlier one here, so Shift types wins over Funding for a word held in
    /// both. The builders run only when ??= finds the field null, which is on the first read.
    /// </summary>
    public static IReadOnlyList<Tab> Tabs => s_tabs ??=
    [
        TypesTab(), VisitsTab(), ReviewTab(), LeaveTab(), PayTab(), ClaimsTab(), WordsTab(),
    ];

    /// <summary>
    /// Flattens every tab's groups into one stream of items, the way Matches searches them. It is
    /// lazy: nothing is copied, and each enumeration walks the cached tabs afresh. Choices inside
    /// an item are not items, so they are reached through Holds but are never counted, here or in
    /// Count.
    /// </summary>
    public static IEnumerable<Item> Items => Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items);

    /// <summary>How many values in all, the number the page shows when there is no search, so the
    /// tabs sum to what they do not say apart.</summary>
    public static int Count => Tabs.Sum(t => t.Count);

    /// <summary>Which tab <paramref name="needle"/> is in, for the Admin nav's search. Null where
    /// nothing in Built-in values holds it.</summary>
    public static Tab? TabOf(string needle) => Tabs.FirstOrDefault(t =>
        t.Groups.SelectMany(g => g.Items).Any(i => Holds(i, needle)));

    /// <summary>Whether Built-in values should offer itself in the Admin nav's search: its own title,
    /// or any value in it. Deliberately not a lead or a group title, so that a needle like "type"
    /// or "support" does not send every search to this page besides the pages already named for it.</summary>
    public static bool Matches(string needle) =>
        Title.Contains(needle, StringComparison.OrdinalIgnoreCase)
        || Items.Any(i => Holds(i, needle));

    /// <summary>
    /// An item holds a needle when its name, the word of any of its choices, or its note contains
    /// the needle, ignoring case. Its explanation (What), its ReadBy and each choice's meaning are
    /// not searched, so long prose does not make the page match common words. A null note gives a
    /// null result from ?., which == true turns into false. An empty needle is contained in every
    /// string, so every item holds it: TabOf("") returns the first tab and Matches("") is true.
    /// </summary>
    private static bool Holds(Item i, string needle) =>
        i.Name.Contains(needle, StringComparison.OrdinalIgnoreCase)
        || i.Choices.Any(c => c.Word.Contains(needle, StringComparison.OrdinalIgnoreCase))
        || i.Note?.Contains(needle, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// One shared empty list, passed as Choices by every item that explains itself in prose with no
    /// answers to pick, such as Name, Colour and the pay rules. Such items allocate no list of
    /// their own, and their Choices has a Count of zero rather than being null, so code reading an
    /// item never needs a null check on it.
    /// </summary>
    private static readonly IReadOnlyList<Choice> None = [];

    /// <summary>
    /// Yes and No build the two choices of a yes/no setting: a fixed word and the caller's meaning.
    /// Every yes/no setting therefore shows the same two words in the same case, and a search for
    /// "yes" finds each of them.
    /// </summary>
    private static Choice Yes(string means) => new("Yes", means);
    /// <summary>
    /// Paired with Yes. Where a setting lists both, Yes comes first only because each call site
    /// writes it first; nothing here orders them.
    /// </summary>
    private static Choice No(string means) => new("No", means);

    /// <summary>How a setting takes its answer, for the chip each item carries.</summary>
    public enum When
    {
        /// <summary>Chosen when the type is made and never changed.</summary>
        FixedOnceMade,
        /// <summary>Changed freely, and applies straight away.</summary>
        StraightAway,
        /// <summary>Changed from a date: shifts before it keep what they had.</summary>
        FromADate,
    }

    /// <summary>The chip's word for how a setting takes its answer. On every item, so the word and
    /// its colour are worked out once, here, rather than at each of the settings.</summary>
    public static string WhenWord(When w) => w switch
    {
        When.FixedOnceMade => "Fixed once made",
        When.StraightAway => "Changes straight away",
        _ => "Changes from a date",
    };

    /// <summary>Unset reads normally, fixed reads muted, a dated change reads as the one it is.</summary>
    public static string? WhenTone(When w) => w switch
    {
        When.FixedOnceMade => "muted",
        When.FromADate => "info",
        _ => null,
    };

    /// <summary>How a type's setting takes its answer. Behaviour is chosen when the type is made; a
    /// setting that changes what a shift of the type <em>is</em> - whether it is recorded at all, so
    /// whether it is claimed or paid - takes its answer from a date; every other change reaches the
    /// type's new shifts only. Naming, tags and repeats are office preference, so a change makes no
    /// date for them.</summary>
    public static When WhenOf(AppointmentTypeDraft.Field f) =>
        f == AppointmentTypeDraft.Field.Category ? When.FixedOnceMade
        : AppointmentTypeDraft.Dated.Contains(f) ? When.FromADate
        : When.StraightAway;

    /// <summary>
    /// Builds one shift type setting. The item's name comes from the draft's own FieldName, so the
    /// page and the type editor name a field alike, and its single chip says how a change to that
    /// field takes effect: WhenOf picks the case, WhenWord gives the text and WhenTone the colour.
    /// Field is kept on the item as well. For Category the chip reads "Fixed once made" in the
    /// muted tone; for a field in Dated it reads "Changes from a date" in the info tone; any other
    /// field reads "Changes straight away" with no tone. ReadBy and the note pass through
    /// unchanged.
    /// </summary>
    private static Item Setting(
        AppointmentTypeDraft.Field f, string what, IReadOnlyList<Choice> choices, string readBy,
        string? note = null) =>
        new(AppointmentTypeDraft.FieldName(f), what, choices, readBy, note,
        [
            new Chip(WhenWord(WhenOf(f)), WhenTone(WhenOf(f))),
        ],
        Field: f);

    /// <summary>One behaviour's meaning, as the behaviour choice box explains it.</summary>
    public static string BehaviourMeans(WorkCategory c) => c switch
    {
        WorkCategory.Support =>
            "Support for a client, on one of their service lines. Its shifts carry the client's routines, and a second support worker with the same client at the same time is read as a handover.",
        WorkCategory.Sleepover =>
            "A night at a client's. It is drawn across the night and carries the client's routines like a support shift. On a public holiday the pay run pays it under the sleepover holiday codes.",
        WorkCategory.Coordination =>
            "Coordination for a client, mostly away from them. One booked while a support worker is with the same client is shown as during their support, not as a handover.",
        WorkCategory.Review =>
            "A review of a client's support. Supervisions were booked as a review before the Supervision type, and a review linked to another staff member is still read as a supervision.",
        WorkCategory.StaffTime =>
            "Time that is not for a client: training, meetings, administration. It carries no client's routines.",
        WorkCategory.Meeting =>
            "A staff meeting on the roster. There is one type of it, Raldalio meeting, made by Raldalio (the Meeting type under Staff time is a different, hand-booked thing): a meeting's Setup in Meetings puts it on the roster for the people chosen there, the drive to it is measured from the shift before like any shift's, and scanning the table card at the venue is the attendance, and the only way the shift is paid: one with no scan is marked as not gone ahead when the meeting ends. It is never booked from the type list.",
        WorkCategory.Supervision =>
            "A supervision: two named people, the staff member and the supervisor, and its own Supervision page. There is one Supervision type, made by Raldalio, and it is booked from the Supervision switch, not the type list.",
        _ => WorkKindSettings.BehaviourWhy(c),
    };

    /// <summary>Every behaviour, in the order the choice box lists them: those a type can be made at
    /// first, then the rest.</summary>
    public static IReadOnlyList<WorkCategory> Behaviours =>
    [
        .. WorkKindSettings.Addable,
        .. Enum.GetValues<WorkCategory>().Distinct().Where(c => !WorkKindSettings.Addable.Contains(c)),
    ];

    /// <summary>
    /// Builds the Shift types tab in two groups: what the type is and how it is booked, then what a
    /// shift of it is paid, claimed and checked in on. Every item in both groups goes through
    /// Setting, so each carries a When chip worked out from its field rather than written by hand;
    /// changing which fields are in Dated changes the chips here with no edit to this method.
    /// Several choice lists take their words from AppointmentTypeDraft helpers such as ClientsWord,
    /// LeaveWord, PayFromWord, CheckInWord and KmWord, so the words match the type editor's.
    /// </summary>
    private static Tab TypesTab()
    {
        // The behaviour choices are built first, once per build, in the order Behaviours gives:
        // the behaviours a type can be made with, then the rest. Each pairs the behaviour's name
        // from WorkKindSettings with its meaning from BehaviourMeans, and the finished list is
        // passed to the Category setting alone.
        var behaviours = Behaviours.Select(c => new Choice(
            WorkKindSettings.BehaviourName(c), BehaviourMeans(c))).ToList();
        // Tab arguments are positional: key, label, lead, then groups. Each group is a title, a
        // lead and its items, and each Setting call runs field, explanation, choices, who reads
        // it, then an optional note. The group leads are shown, not searched, so the words in them
        // never send a search to this page.
        return new(
            "types", "Shift types",
            "Every shift type has these settings. Each type takes its own answers, set one type at a time in Reference › Shift types; what the settings are and what their answers do is built in.",
        [
            new("The type",
                "What the type is, what it is called and how it is booked. Only what it works like is fixed; the rest changes straight away, on every shift of it.",
            [
                Setting(AppointmentTypeDraft.Field.Category,
                    "What the roster does with a shift of the type: how it is drawn, which rules apply to it and which pages open it. Every type works like one of these. It is chosen when the type is made and never changes, because changing it would change the meaning of every shift already booked.",
                    behaviours,
                    "The roster, the house roster, client routines, overlaps and handovers, the Supervision page and the pay run's public holiday rules."),
                Setting(AppointmentTypeDraft.Field.Name,
                    "What the type is called on every card, picker, timesheet and export. The organisation chooses it. Renaming a type renames every shift of it, past days included; History keeps the name each entry was written with. Two types may share a name only when their tags differ.",
                    None,
                    "Everywhere a shift of the type is shown."),
                Setting(AppointmentTypeDraft.Field.Colour,
                    "The type's colour on the roster: the strip down the left of the card in the Plain look, and the card's fill in the Coloured look, where the strip shows the shift's stage instead. Two types may share a colour, because the name is on every card.",
                    None,
                    "The roster, the house roster and the phone's roster."),
                Setting(AppointmentTypeDraft.Field.Clients,
                    "Whether a shift of the type is booked for a client.",
                    [
                        new(AppointmentTypeDraft.ClientsWord(WorkClientRule.Required), "Booked for a client, on one of their service lines. It cannot be booked without one."),
                        new(AppointmentTypeDraft.ClientsWord(WorkClientRule.Optional), "Booked with a client or without one."),
                        new(AppointmentTypeDraft.ClientsWord(WorkClientRule.None), "Never booked for a client: time the staff member spends on something else."),
                    ],
                    "Booking a shift.",
                    "A supervision is always booked for the staff member and the supervisor, with no client."),
                Setting(AppointmentTypeDraft.Field.Tags,
                    "The organisation's own words for grouping its types, shown beside the type's name in every picker. Two types may share a name when their tags differ. The organisation adds, renames and retires its tags in Reference › Shift types. Three tags are built in: Residential, One client sign-in and Office, which can be renamed but never retired.",
                    [
                        new("Residential", "Booked for a house: the shift is on the house's roster and its card carries the house mark."),
                        new("One client sign-in", "Signing in during your own shift of the type, with one client, shows that client only."),
                        new("Office", "A shift of the type starts at the staff member's own office, from their profile, else the booker's office, else the organisation's only office, where it would start at the client's home. The client's home can still be picked."),
                        new("Any other tag", "A word only: it groups the type and tells it apart from another of the same name. It changes nothing a shift does."),
                    ],
                    "Booking a shift, Residential's house roster, signing in, and every picker of types.",
                    "A supervision is never at a house."),
                Setting(AppointmentTypeDraft.Field.CountsTowardSite,
                    "Whether a shift of the type with a resident and a staff member counts toward the resident's site's cover and hours when it is not a house type, wherever it is held: One to One booked for a resident by a staff member from elsewhere, say.",
                    [
                        Yes("Its shifts with a resident and a staff member count toward the resident's site's cover, its gaps and the Hours panel, wherever they are held, whoever is on them. They do not have to be on the house's staff. An open shift away from the site counts for nothing."),
                        No("Its shifts at a house are drawn on the house roster and add nothing to the site's cover or hours."),
                    ],
                    "Residential's house and site rosters: Cover, gaps and Hours.",
                    "Asked only of a type that is not at a house, since a house type already counts. A supervision is never at a house."),
                Setting(AppointmentTypeDraft.Field.CanRepeat,
                    "Whether a new shift of the type can be booked to repeat.",
                    [
                        Yes("Booking a shift of it offers Repeats: every week, or every 2, 3 or 4 weeks."),
                        No("A shift of it is booked one at a time: Repeats is not offered, and a repeat of it is refused. Repeats already running keep going."),
                    ],
                    "Booking a shift, on the PC and the phone, and turning a single shift into a repeat.",
                    "A supervision repeats as the supervision flow books it, so it is not asked."),
                Setting(AppointmentTypeDraft.Field.ChangedFreely,
                    "Whether shifts of the type are office time, changed freely until payroll closes their pay period.",
                    [
                        Yes("Office time with no client support: a shift of it is edited, moved, grouped or removed at any time, before or after, approved or not, with no reason asked, until its pay period closes. It is removed, never cancelled. Client hour limits still apply."),
                        No("A shift of it follows the usual roster rules: the change cut-off, review once it has ended, and a reason for a late change."),
                    ],
                    "The roster's Edit, Remove and drag on the PC, the phone and the Residential Terminal.",
                    "A supervision keeps its own flow, so it is not asked. Coordination Office is the case it was made for."),
                Setting(AppointmentTypeDraft.Field.TravelInside,
                    "Whether the drive to a shift of the type counts inside the shift's own time, for staff on a salary whose day is booked back to back: a shift of it can start straight after the one before.",
                    [
                        Yes("A shift of it can start straight after the one before: the booking check asks no travel gap before it and gives no long gap warning. The shift after it still needs its own gap, unless its type says the same."),
                        No("The booking check asks for enough time to drive to a shift of it from the one before, and warns of a long gap."),
                    ],
                    "Booking a shift, on the PC and the phone, Suggested staff, moving a supervision, and the day's journey on the roster.",
                    "Travel pay and mileage are not changed by it."),
                Setting(AppointmentTypeDraft.Field.NoCheckOutNote,
                    "Whether checking out of a shift of the type asks for a note or journal entry about its clients, for work that is not a support session, such as coordination work with a client.",
                    [
                        Yes("Checking out asks for no note or journal entry, whatever each client's service type asks. Routines their service type answers are still asked."),
                        No("Checking out asks for the note or journal entry each client's service type asks for in the check-in and check-out settings."),
                    ],
                    "Checking out, on the PC and the phone, and the review of a check-out that was not clean.",
                    "A staff member may still write a note or journal entry: it is not asked, not refused."),
                Setting(AppointmentTypeDraft.Field.DoneAtHome,
                    "Whether a shift of the type is done where the staff member is, at their own home, such as induction modules or online training done in their own time.",
                    [
                        Yes("A shift of it starts and finishes at the staff member's own home, from their profile, never an office. Nobody drives to it, so it has no travel legs, no km and no travel time, and the next shift is driven to from wherever they were before it."),
                        No("A shift of it starts at the first client's home, or with no client at the staff member's office, and is driven to like any other."),
                    ],
                    "Booking a shift, on the PC and the phone, the shift's mileage breakdown, the day's journey on the roster, and the km the pay run pays.",
                    "A different place can still be picked when booking, and then the shift is driven to as usual. A staff member with no home address on their profile cannot be booked on it until one is saved."),
                Setting(AppointmentTypeDraft.Field.ShownToClient,
                    "Whether its clients see a shift of the type, even when it is claimed against them, such as a supervision, which is booked with no client and is claimed against the clients talked about when it is finished.",
                    [
                        Yes("A shift of it is on its clients' roster, their Dashboard and their phone. They can open it, are asked how it went once it ends, and are told when it is booked, moved, changed or cancelled."),
                        No("A shift of it is the staff's time alone. It is not on its clients' roster, Dashboard or phone, they cannot open it, and they are never told of it or asked how it went. Supervision starts as No."),
                    ],
                    "The client's roster, on their profile and when they sign in, their Dashboard's shifts card, the phone app, the how did it go question, and every notification to a client about a shift.",
                    "It is still paid and claimed as the type says, and is on the client's timesheet for the office. The staff on it see it as usual."),
                Setting(AppointmentTypeDraft.Field.OnTheDayCorrections,
                    "Whether the staff member on a shift of the type, or a manager who may change it, can put it right once its day has come, for staff work with a client that needs no check-in and are approved automatically when they end.",
                    [
                        Yes("From the shift's day on, Did not go ahead is offered on it: it stays on the roster, marked as did not go ahead, and is not paid or claimed against the client. On its day alone, Correct the times is offered too: its start and finish are moved inside the time booked, with a reason, and the pay and the claim follow."),
                        No("Once its day has come, what happened is put right in Variance review, or by changing the decision."),
                    ],
                    "The roster's right-click menu and the shift's own page on the PC, the shift on the phone, the pay run, support claims and SIL invoices.",
                    "Before the shift's day it is removed as any shift is. Neither is offered behind the pay fence, once payroll has closed its pay period. Not asked of a supervision."),
                Setting(AppointmentTypeDraft.Field.OnLeave,
                    "What happens to a booked shift of the type when the staff member's leave over it is approved.",
                    [
                        new(AppointmentTypeDraft.LeaveWord(WorkOnLeave.OpensForCover), "The shift stays booked, open for someone else to cover."),
                        new(AppointmentTypeDraft.LeaveWord(WorkOnLeave.Removed), "The shift comes off the roster."),
                    ],
                    "Approving a leave form."),
            ]),
            new("What a shift is owed",
                "What a shift of the type is paid, claimed and checked in on. A change takes the day it starts: shifts before it keep what they had, and no change reaches into a pay period payroll has closed.",
            [
                Setting(AppointmentTypeDraft.Field.Paid,
                    "Whether the staff member is paid for a shift of the type.",
                    [
                        Yes("Its shifts are paid to the staff member through the pay run."),
                        No("Its shifts show on the roster and the timesheet, and nothing goes to payroll."),
                    ],
                    "The pay run, timesheets and leave forms."),
                Setting(AppointmentTypeDraft.Field.PayFrom,
                    "Where a paid shift's pay code comes from. Asked only when the type is paid.",
                    [
                        new(AppointmentTypeDraft.PayFromWord(WorkPayCodeFrom.Kind),
                            "Every shift is paid under the type's own pay code, whoever the client is."),
                        new(AppointmentTypeDraft.PayFromWord(WorkPayCodeFrom.Funding),
                            "Each shift is paid under the pay code its client's service type carries, so one type can pay differently for different clients. A shift with no funded client falls back to the type's own code."),
                    ],
                    "The pay run.",
                    "A shift worked or taken on a public holiday, or one where the staff member was stood down, is paid under the organisation's holiday or stood-down code, whatever the type says."),
                Setting(AppointmentTypeDraft.Field.PayCode,
                    "The type's own pay code: one of the organisation's pay codes, the codes set up in PaySauce. Under its own code it pays every shift; from funding it pays a shift with no funded client, such as a supervision.",
                    None,
                    "The pay run.",
                    "A paid type under its own code cannot be saved without one: its shifts would go to payroll with no code, and the pay run is refused while any does."),
                Setting(AppointmentTypeDraft.Field.Billable,
                    "Whether a shift of the type is claimed against the client's funding.",
                    [
                        Yes("Its shifts are claimed against the client's funding."),
                        No("Its shifts are not claimed."),
                    ],
                    "Claims and invoices.",
                    "Claims and invoices still read each shift as the old system's type it matches, so this does not change a claim yet, and a type added in Raldalio matches none, so it is not claimed. A shift worked on a public holiday earns bank hours whether it is claimed or not."),
                Setting(AppointmentTypeDraft.Field.CheckIn,
                    "Whether the staff member checks in and out of a shift of the type.",
                    [
                        new(AppointmentTypeDraft.CheckInWord(WorkCheckIn.Phone), "The staff member checks in and out on the phone app. On time, the shift is approved automatically; late, early or away from the place, it goes to review."),
                        new(AppointmentTypeDraft.CheckInWord(WorkCheckIn.None), "Nobody checks in. The shift is approved automatically once it ends."),
                    ],
                    "The phone app, Variance review and approvals."),
                Setting(AppointmentTypeDraft.Field.MeasuresPlace,
                    "Whether where the phone is matters when the staff member checks in. Asked only when the type checks in by phone.",
                    [
                        Yes("A check-in or check-out away from the shift's place sends the shift to review."),
                        No("Only the times are checked."),
                    ],
                    "The phone app and Variance review."),
                Setting(AppointmentTypeDraft.Field.NoTimePenalty,
                    "Whether a late check-in or an early check-out costs anything, for work like a medication call, where the rostered time is only the shortest shift. Asked only when the type checks in by phone.",
                    [
                        Yes("The staff member is not asked why they are late or early, the shift does not go to review for it, and it is paid as rostered."),
                        No("A late check-in asks for a note and an early check-out for a reason, both go to review, and an early check-out may be paid to the check-out."),
                    ],
                    "The phone app, the PC's check-in and check-out, and Variance review. A late check-out and a missed check-out are judged either way."),
                Setting(AppointmentTypeDraft.Field.MedicationTick,
                    "Whether check-out asks if the client took their supervised medication. Asked only when the type checks in by phone.",
                    [
                        Yes("Check-out asks it. Left unticked, the staff member writes a note before checking out: it goes to each client's notes, under the category in Admin › Settings › Check-in and check-out, and the shift goes to review as Medication not confirmed."),
                        No("Check-out does not ask about medication."),
                    ],
                    "The phone app, the PC's check-out, the client's notes and Variance review."),
                Setting(AppointmentTypeDraft.Field.Km,
                    "How the mileage for a shift of the type is worked out.",
                    [
                        new(AppointmentTypeDraft.KmWord(WorkKmPolicy.Routed), "Mileage is worked out from the day's drives between shifts."),
                        new(AppointmentTypeDraft.KmWord(WorkKmPolicy.ClaimedOnly), "Only the km the staff member claims on the shift are paid."),
                        new(AppointmentTypeDraft.KmWord(WorkKmPolicy.None), "No mileage is paid for it."),
                    ],
                    "Variance review and the pay run.",
                    "A shift held by phone pays no mileage, whatever the type says."),
                Setting(AppointmentTypeDraft.Field.Travel,
                    "Whether the drive to a shift of the type is paid as travel time.",
                    [
                        Yes("The drive to its shifts is paid as travel time."),
                        No("The drive is not paid as travel time. Mileage is paid either way."),
                    ],
                    "Variance review and the pay run.",
                    "It does nothing while the organisation does not pay travel time (Admin › Settings › Travel time). A shift's own travel setting comes first, then the client's, then the type's."),
            ]),
        ]);
    }

    /// <summary>
    /// Builds the Pay tab. Unlike Shift types, its items are written out directly, so none of them
    /// carries a chip or a Field. Several items use their choices to list the steps of a rule
    /// rather than answers to pick: under Which code a shift takes, the four choices are in the
    /// order their own text says they are tried, public holiday decision first and the type's own
    /// code last. Items with no answers pass None, say who reads them as the fourth argument, and
    /// keep any exception or limit in the note, which search reads.
    /// </summary>
    private static Tab PayTab() => new(
        "pay", "Pay",
        "How the pay run turns approved shifts and leave into the PaySauce file. The pay codes are the organisation's own, set up in PaySauce; which one a shift takes, and the rules around it, are built in.",
    [
        new("Pay codes",
            "Every paid shift goes to payroll under one of the organisation's pay codes.",
        [
            new("Which code a shift takes",
                "The first of these that applies.",
            [
                new("Public holiday decision", "A shift decided Worked or Taken on a public holiday takes the holiday worked or holiday taken code. A sleepover takes the sleepover versions of them."),
                new("Stood down", "A shift the staff member was stood down from takes the stood-down code."),
                new("The client's funding", "A type paid from the client's funding takes the code of the first client on the shift who has a service line, is not marked Not paid, and whose outcome pays."),
                new("The type's own code", "Otherwise, the shift type's own pay code."),
            ],
                "The pay run.",
                "A paid shift with no code is paid nothing, and the pay run names it until it has one."),
            new("Where each code is set",
                "Which screen chooses each of the codes.",
            [
                new("Shift types", "Reference › Shift types, from a date."),
                new("Travel time", "Admin › Settings › Travel time."),
                new("Leave types, public holidays and stood down", "No screen yet: they are set for the organisation by support, from a date."),
            ],
                "The pay run."),
        ]),
        new("Public holidays",
            "What a shift on a public holiday earns besides its pay.",
        [
            new("Bank hours",
                "A shift worked on a public holiday that is claimed against a client's funding and went ahead earns the staff member bank hours.",
                None, "The pay run.",
                "Only on the holiday the shift starts on, and at most 8 hours a day."),
            new("Sleepover allowance",
                "A sleepover with a public holiday decision, Worked or Taken, is paid the $23.95 allowance.",
                None, "The pay run.",
                "A sleepover running into a public holiday with no decision of its own is Worked by rule."),
            new("No decision",
                "A paid shift starting on a public holiday with no Worked or Taken decision is paid as ordinary time, with no bank hours.",
                None, "The pay run, which lists them as Holiday shifts with no decision."),
        ]),
        new("Mileage and travel",
            "What a staff member is paid for driving.",
        [
            new("Mileage",
                "The km an approved shift is owed, worked out as its type says. The commute deduction, 10 km unless the organisation says otherwise, comes off each drive that starts or ends at home.",
                None, "The pay run: one Mileage line per staff member a fortnight, to a tenth of a km, at PaySauce's rate.",
                $"A shift in a pool car pays no personal mileage. Salaried staff are paid none. A shift confirmed in the old system keeps the old system's km."),
            new("Travel time",
                "The drive between two shifts, paid as travel time when the organisation pays it. Each drive is rounded up to the organisation's step and paid up to its cap a shift.",
                None, "The pay run: one line per staff member a day, rounded up to the quarter hour.",
                $"The drive from home is not paid as travel. Time over the cap is not travel. Salaried staff are paid none. The switch, the code, the cap and the step are in Admin › Settings › Travel time."),
        ]),
        new("The pay run",
            "How a fortnight is paid.",
        [
            new("Who is paid",
                "Staff with a staff role, not terminated before the fortnight starts, and not set to be left out of payroll.",
                None, "The pay run."),
            new("Hours",
                "A shift is paid for its planned span, rounded to the quarter hour, or to the check-out where review said Pay to check-out. Time a paid cancellation already pays is not paid again.",
                None, "The pay run and timesheets."),
            new("Phone allowance",
                "A staff member on a phone plan with hours in the fortnight is paid one unit of phone allowance, or two over 40 hours.",
                None, "The pay run."),
            new("Expense claims",
                "Every approved expense claim is paid in the fortnight's file.",
                None, "The pay run."),
            new("What stops the file",
                "The file is not made while any of these are left.",
            [
                new("Shifts awaiting review", "Paid shifts in the fortnight that are over but not approved."),
                new("Shifts still to happen", "Paid shifts in the fortnight that have not ended."),
                new("Paid shifts with no pay code", "Approved and paid, with no code from their funding or their type."),
                new("Leave over a day", "Leave of more than 24 hours in one go, which would pay every hour of it as one line."),
                new("Paid leave with no pay code", "Paid leave whose leave type has no pay code."),
                new("Retired pay codes", "Pay lines that would go to PaySauce under a retired code."),
                new("Leave step processed", "The leave balances for the fortnight have not been processed."),
            ],
                "The pay run's Generate step.",
                "An administrator can make the file anyway, and that is recorded, except over the pay codes: a paid shift or paid leave with no code, or a retired code refuses Generate and the file for everybody. Making it closes the fortnight: its decisions are frozen, and a shift approved after it is paid late with the next run, as Approved late."),
            new("Yours to decide",
                "Listed for the person running pay, and they do not stop the file.",
            [
                new("Duplicate pay codes", "Pay lines under a code that another active code has the same name as. Both export correctly."),
                new("Approved late, for this run", "Shifts from an earlier fortnight approved after its pay period closed: on the file as pay arrears where it can be, the rest keyed into PaySauce by hand."),
                new("Holiday shifts with no decision", "Paid as ordinary time."),
                new("Staff with no pay rate", "Hourly staff with no pay rate held: their hours are in the file as usual, but a shift of theirs approved late is keyed by hand."),
            ],
                "The pay run's Generate step."),
        ]),
    ]);

    /// <summary>
    /// Gives the meaning of each claim status, for the Claim status choices in the Funding tab,
    /// whose words come from ClaimStatusText.Label. Any status not named in an arm falls to the
    /// last one, which describes money set aside against a future cost rather than paid out, so a
    /// value added to the enum reads that way until it is given an arm of its own.
    /// </summary>
    public static string ClaimStatusMeans(ServiceClaimStatus s) => s switch
    {
        ServiceClaimStatus.Pending => "Recorded. Nothing has happened to it yet.",
        ServiceClaimStatus.PaymentSubmitted => "In the current direct credit. It cannot be changed.",
        ServiceClaimStatus.OnHold => "Parked on purpose, for a query on the payee invoice or a missing receipt. The direct credit passes over it.",
        ServiceClaimStatus.Denied => "Denied by the reviewer. It draws nothing from the funding.",
        ServiceClaimStatus.Paid => "Paid out. It cannot be changed. Only a paid claim is invoiced to the funder.",
        ServiceClaimStatus.Credit => "A credit back to the client.",
        ServiceClaimStatus.Refunded => "Money returned to the funder. It cannot be changed.",
        ServiceClaimStatus.Future => "Dated ahead: committed, and not yet drawn.",
        ServiceClaimStatus.PayInAdvance => "Paid before the service was delivered.",
        _ => "Set aside against a future cost rather than paid out.",
    };

    /// <summary>What a service category's funding is: a sum, hours or a daily rate.</summary>
    public static string CategoryMeans(ServiceCategory c) => c switch
    {
        ServiceCategory.Standard =>
            "A sum granted for a period, which claims are made against.",
        ServiceCategory.SIL =>
            "Supported independent living: hours, not money.",
        ServiceCategory.QUAVAVAN =>
            "Choice in Community Living: an annual allocation, which claims are made against.",
        ServiceCategory.Residential =>
            "A band and a daily rate, with no hours.",
        ServiceCategory.VHN =>
            "Very high needs: a sum, which claims are made against.",
        ServiceCategory.EGL =>
            "Enabling Good Lives: a sum, which claims are made against.",
        ServiceCategory.RPS => "Private support, paid privately rather than by a funder: hours.",
        ServiceCategory.SILSetup => "Setting up supported independent living: hours.",
        _ => "Setting up Choice in Community Living: a sum, which claims are made against.",
    };

    /// <summary>
    /// Reads a service line status's display word from the service line list DTO, by making a
    /// throwaway instance with only Status set and reading its StatusDisplay. The Funding tab's
    /// Service line status choices are built this way, so their words are whatever that DTO gives
    /// for each status, with no second table of words to keep in step.
    /// </summary>
    public static string LineStatusWord(ServiceLineStatus s) =>
        new Raldalio.Application.DTOs.Services.ServiceLineListDto { Status = s }.StatusDisplay;

    /// <summary>
    /// Builds the Funding tab in three groups: funding, claims and invoices. Where a whole enum is
    /// listed, choices are projected from Enum.GetValues, one per value in the enum's order; Claim
    /// status adds Distinct so two names sharing a value give one choice. Invoicing shows FFS as
    /// SIL and BulkFunding as Bulk funding, every other value by its own name, with an empty
    /// meaning. Left out drops OnInvoice, since a line on the invoice is not left out. Hand-written
    /// lists still take their labels from the rules class owning each value.
    /// </summary>
    private static Tab ClaimsTab() => new(
        "claims", "Funding",
        "How a client's funding is held, claimed against and invoiced. The organisation's service types are in Reference › Service types; what a claim, a line and an invoice can be is built in.",
    [
        new("Funding",
            "A client's funding is a service line, with the funder's documents on it.",
        [
            new("Service category",
                "What a service type's funding is: it decides what its service authorisations carry and how it is spent. Each service type has one.",
                Enum.GetValues<ServiceCategory>()
                    .Select(c => new Choice(c.ToString(), CategoryMeans(c)))
                    .ToList(),
                "Service lines, claims, invoices and the pay code a funded shift takes."),
            new("Service line status",
                "Where a client's service line stands.",
            [
                new(LineStatusWord(ServiceLineStatus.Active), "Active and authorised."),
                new(LineStatusWord(ServiceLineStatus.AwaitingSA), "Made from a referral. No service authorisation has arrived yet."),
                new(LineStatusWord(ServiceLineStatus.OnHold), "Paused, for a hospital stay or travel, without ending. Nothing new is booked on it."),
                new(LineStatusWord(ServiceLineStatus.PendingExit), "An exit is raised and waits for a general manager."),
                new(LineStatusWord(ServiceLineStatus.Exited), "Finished, approved by a general manager. Nothing new is booked on it."),
            ],
                "The roster, claims and the client's Services tab."),
            new("Document",
                "The funder's paperwork on a service line.",
            [
                new("Service authorisation", "Grants hours or money for a period. A claim needs one with an allocation above 0."),
                new("Request", "Kept from the old system; not used since 2023."),
                new("Hold", "Kept from the old system; a hold is now its own record."),
                new("Exit", "Ends the line, with its reason, outcomes and the exit letter."),
            ],
                "Claims, invoices and the client's Services tab."),
            new("Invoicing",
                "How a service line is invoiced: it decides which invoice it goes on.",
                Enum.GetValues<InvoicingType>()
                    .Select(t => new Choice(
                        t == InvoicingType.FFS ? "SIL" : t == InvoicingType.BulkFunding ? "Bulk funding" : t.ToString(),
                        string.Empty))
                    .ToList(),
                "Invoices.",
                "Fee for service was renamed SIL."),
        ]),
        new("Claims",
            "A claim is money drawn from a client's funding.",
        [
            new("Claim status",
                "Where a claim has got to.",
                Enum.GetValues<ServiceClaimStatus>().Distinct()
                    .Select(s => new Choice(Raldalio.Application.DTOs.Services.ClaimStatusText.Label(s), ClaimStatusMeans(s)))
                    .ToList(),
                "Funding, Payments and invoices."),
            new("Claim review",
                "Where a claim held for review stands. Shown in place of its status until it is paid, denied or refunded.",
            [
                new("Awaiting review", "A review rule held it, and it waits on a manager."),
                new("Awaiting finance", "Its payee invoice's GST or addressee does not match the payee's record, and it waits on Finance."),
                new("Returned", "Handed back to whoever entered it, with a reason."),
                new("Reviewed", "A manager cleared it, and the next direct credit takes it."),
            ],
                "Funding › Review and Payments.",
                "A claim in review can still be changed: the change cancels the review and checks it again."),
            new("Review rule",
                "Set for each payee when they are approved: which of their claims are held for review.",
            [
                new("Every claim", "Every claim to the payee is held."),
                new("Over a limit", "Only a claim that takes the period's total over the limit is held."),
                new("No further review", "Nothing more is held. A payee's first claim is always reviewed."),
            ],
                "Funding › Review."),
            new("Purpose",
                "What a claim is for.",
                Enum.GetValues<FundingPurpose>()
                    .Select(p => new Choice(Raldalio.Application.DTOs.Services.FundingPurposeText.Label(p), string.Empty))
                    .ToList(),
                "Funding and the claim's statement.",
                "Administration and Accrual claims cannot be moved to another line."),
            new("Claim run",
                "The claims Raldalio makes itself.",
            [
                new(GenerationRules.Label(GenerationKind.Support), "Claims for the support delivered."),
                new(GenerationRules.Label(GenerationKind.AdminFee), "The organisation's admin fee, once or weekly as the service type says."),
                new(GenerationRules.Label(GenerationKind.SetupFee), "Setup fees."),
            ],
                "Payments › Claim runs."),
            new("Direct credit",
                "A direct credit paying claims to their payees.",
                Enum.GetValues<DirectCreditStatus>()
                    .Select(s => new Choice(Raldalio.Client.Funding.PaymentsText.BankPaymentStatus(s), s switch
                    {
                        DirectCreditStatus.Open =>
                            "Made over the confirmed claims. Its claims can still be taken back.",
                        DirectCreditStatus.FileMade =>
                            "The bank file is made and carried to the bank. Nothing is paid yet.",
                        _ => "Run: every claim on it is Paid.",
                    }))
                    .ToList(),
                "Payments."),
        ]),
        new("Invoices",
            "What the organisation invoices its funders.",
        [
            new("Invoice stream",
                "The funder an invoice run bills.",
            [
                new(InvoiceRules.Label(InvoiceStream.Quavavan), "Lines are service authorisations. Only paid claims are invoiced."),
                new(InvoiceRules.Label(InvoiceStream.Egl), "Lines are service authorisations. Only paid claims are invoiced."),
                new(InvoiceRules.Label(InvoiceStream.Sil), "Lines are contracts. It bills the claimed shift hours, rounded up to the quarter hour and capped at the weekly hours for the weeks; the rest is banked. Its funder sends a statement back to reconcile against."),
            ],
                "Invoices."),
            new("Invoice run",
                "Where an invoice run stands.",
            [
                new(InvoiceRules.StatusLabel(InvoiceRunStatus.Draft, InvoiceRunOrigin.Raised), "Its lines are built. Nothing is invoiced until the run is marked Invoiced."),
                new(InvoiceRules.StatusLabel(InvoiceRunStatus.Invoiced, InvoiceRunOrigin.Raised), "Invoiced to the funder."),
                new(InvoiceRules.StatusLabel(InvoiceRunStatus.PartiallyReconciled, InvoiceRunOrigin.Raised), "SIL only: matched to the funder's statement, with lines still unaccounted for."),
                new(InvoiceRules.StatusLabel(InvoiceRunStatus.Reconciled, InvoiceRunOrigin.Raised), "SIL only: every line matched the funder's statement."),
                new(InvoiceRules.StatusLabel(InvoiceRunStatus.Invoiced, InvoiceRunOrigin.Report), "A run from the old system's report history. On QUAVAVAN these could be run again over the same claims."),
            ],
                "Invoices."),
            new("Left out",
                "Why a line the run built is not on the invoice.",
                Enum.GetValues<InvoiceLineDisposition>()
                    .Where(d => d != InvoiceLineDisposition.OnInvoice)
                    .Select(d => new Choice(InvoiceRules.DispositionLabel(d), d switch
                    {
                        InvoiceLineDisposition.Excluded => "Found by the run: no service authorisation, no rate, or outside the period.",
                        InvoiceLineDisposition.NotEligible => "Held off by a person. QUAVAVAN only, while the run is a draft.",
                        InvoiceLineDisposition.WrittenOff => "A write-off against a credit, made by a person. QUAVAVAN only, while the run is a draft.",
                        InvoiceLineDisposition.PaidFromCredit => "Paid from the client's credit while it lasts.",
                        InvoiceLineDisposition.Settled => "The credit and what it covers match to the cent, so nothing is invoiced and the claims are marked invoiced.",
                        InvoiceLineDisposition.OverFunding => "Nothing is left on the service authorisation's funding, so billing it would be rejected. It stands as a shortfall until a credit settles it.",
                        InvoiceLineDisposition.BankedForTopUp => "SIL shifts past the end of their service, or locked late, banked by a person. Invoicing the run banks the hours; the next draft, or a top-up, invoices them on the service's line.",
                        _ => "Brought from the old system, which recorded that it was left out and not why.",
                    }))
                    .ToList(),
                "Invoices."),
            new("Rejected by the funder",
                "What happens to a QUAVAVAN line the funder rejected. A person chooses; it is never assumed.",
            [
                new(FunderRejectionRules.State(RejectionRoute.AwaitNasc), "The NASC loaded the service authorisation wrongly. Re-invoiced unchanged once they fix it."),
                new(FunderRejectionRules.State(RejectionRoute.CorrectDates), "Re-invoiced with corrected service dates."),
                new(FunderRejectionRules.State(RejectionRoute.NotRecoverable), "The funder will not pay it on this service authorisation. A shortfall a credit settles."),
                new(FunderRejectionRules.State(null), "Not chosen yet."),
            ],
                "Invoices.",
                "#NOELG suggests Not recoverable and #CDEAD suggests Dates to correct."),
        ]),
    ]);

    /// <summary>
    /// One row for each review exception the Variance review tab explains: the case, what raises
    /// it, and an optional effect on pay or on the suggestion, which becomes the item's note. The
    /// order here is the order shown. A null effect leaves the item with no note, so only the
    /// effect text, not the meaning, is searched for those. Being an expression-bodied property,
    /// each read builds a new list, though ReviewTab reads it once per build of the tabs.
    /// </summary>
    public static IReadOnlyList<(ShiftException Case, string Means, string? Effect)> Exceptions =>
    [
        (ShiftException.Reopened, "A shift already decided was put back to check, before its pay run started.",
            $"It takes no suggestion: somebody decided it before, and changing that is a person's call."),
        (ShiftException.LateIn, "The staff member checked in later than the organisation allows after the start.",
            $"Suggests Pay as planned. Never raised on a type set to Late or early, no penalty."),
        (ShiftException.EarlyOut, "The staff member checked out earlier than the organisation allows before the end, and gave no reason.",
            $"Suggests Pay to check-out. Never raised on a type set to Late or early, no penalty, which is paid as rostered."),
        (ShiftException.NoGpsIn, "The phone gave no location for a check-in or a check-out, or its location was too rough to judge: the accuracy it stated was wider than the distance allowed.",
            $"Suggests Pay as planned. Raised only on a type whose check-in measures the place."),
        (ShiftException.FarIn, "A check-in or a check-out was further from the shift's place than the organisation allows, after allowing for how accurate the phone's fix was.",
            "Suggests Pay as planned only when the place's pin looks wrong: most of at least 5 taps there in 12 weeks landed away from it. Raised only on a type whose check-in measures the place."),
        (ShiftException.MockLocation, "The phone said its location came from an app that fakes locations.", null),
        (ShiftException.EarlyFinishReason, "The staff member checked out early and gave a reason, which review shows.", null),
        (ShiftException.LateOut, "The staff member checked out later than the organisation allows after the end.", null),
        (ShiftException.NoShow, "The shift is over and the staff member neither checked in nor checked out.", null),
        (ShiftException.NoCheckIn, "The staff member checked out but never checked in.", null),
        (ShiftException.NoCheckOut, "The staff member checked in and never checked out, by the time the organisation allows after the end, or by their next check-in where the organisation says so.", null),
        (ShiftException.AttendedDespiteOutcome, "The staff member checked in to a shift recorded as not going ahead: cancelled, stood down or did not attend.", null),
        (ShiftException.EarlyIn, "The staff member checked in before check-in opened.",
            $"It changes no pay, because pay is as rostered."),
        (ShiftException.ClockUnverified, "The phone held the tap while it had no signal and sent it later, so its time is the phone's own clock, with nothing to check it by.",
            $"It changes no pay, because pay is as rostered."),
        (ShiftException.MedicationNotTaken, "The staff member left the medication tick unticked at check-out, on a type that asks it. Their note says why, and it is written to the client's notes too.",
            "Suggests Pay as planned: it changes no pay. Raised only on a type set to ask the medication tick."),
        (ShiftException.RoutineMissed, "A routine in the client's plan was due while the staff member was there, and it was not done: answered Not done at check-out, or not answered. Every shift in that window that did not do it shows it.",
            "It changes no pay. Only for standard routines: a Must do routine is Must do routine missed."),
        (ShiftException.MustDoMissed, "A Must do routine in the client's plan was due while the staff member was there, and it was not done: answered Not done at check-out, or not answered. Every shift in that window that did not do it shows it.",
            "Holds the shift for review with no suggestion, so Approve all as suggested leaves it. It changes no pay by itself, and it also goes to the client's team leader in the To do list."),
    ];

    /// <summary>
    /// Turns one exception row into an item with no choices and no ReadBy: the row's meaning
    /// becomes the explanation and its effect the note. For MockLocation, whose effect is null, the
    /// item has a name and an explanation only.
    /// </summary>
    private static Item ExceptionItem((ShiftException Case, string Means, string? Effect) e)
    {
        // The item's name is the case's label from ReviewRules.TypeOf, so the page and the review
        // rules name an exception with the same words, and a search for that label finds it.
        var type = ReviewRules.TypeOf(e.Case);
        // Whether the exception only informs, asked of ReviewRules rather than written here, so
        // the chip follows the review rules when they change.
        var informsOnly = ReviewRules.InformsOnly(e.Case);
        // An exception that informs only gets one muted Information only chip. Any other gets
        // Chips null rather than an empty list, the same as an item built with no chips at all.
        return new(type, e.Means, None, Note: e.Effect,
            Chips: informsOnly ? [new("Information only", "muted")] : null);
    }

    /// <summary>
    /// Reads a suggestion's label by building a ReviewRules.Suggestion of that kind with null for
    /// its second argument and taking its Label, so the choice words under Suggestion are exactly
    /// the labels that type produces for each kind.
    /// </summary>
    public static string SuggestionWord(ReviewRules.SuggestionKind k) =>
        new ReviewRules.Suggestion(k, null).Label;

    /// <summary>
    /// Builds the Variance review tab. Its first group is Exceptions projected through
    /// ExceptionItem, one item per row in the same order, so adding a row there adds an item here
    /// and to the page's count. The second group covers deciding a shift: the two suggestion labels
    /// from SuggestionWord, the basis choices projected from AttendanceBasis with Distinct so
    /// aliased values appear once, each worded by DetailWords.Basis and BasisMeans, and the
    /// fortnight states worded by ReviewRules.Words.
    /// </summary>
    private static Tab ReviewTab() => new(
        "review", "Variance review",
        "How a shift that has ended is checked before it is paid: what sends it to review, what review suggests, and what a decision rests on.",
    [
        new("What sends a shift to review",
            "Worked out from the staff member's check-in and check-out on the phone. Only a type that checks in by phone raises any of these, and a shift nobody had to go to raises only Checked in to a shift not going ahead. How late, how early and how far are the organisation's own, in Admin › Settings › Check-in and check-out; what each one is, is built in.",
            Exceptions.Select(ExceptionItem).ToList()),
        new("Deciding a shift",
            "What review offers, and what it asks for.",
        [
            new("Suggestion",
                "The decision the shift's facts point to. A reviewer can take it for many shifts at once; a shift with no suggestion is decided in its own detail.",
            [
                new(SuggestionWord(ReviewRules.SuggestionKind.AsPlanned), $"Paid for its rostered times. Suggested for a clean shift, and for a late check-in, no GPS fix, or a tap away from a place whose pin looks wrong."),
                new(SuggestionWord(ReviewRules.SuggestionKind.ToCheckOut), "Paid to the check-out, rounded down to the quarter hour from the start. Suggested for an early check-out with nothing else wrong, when at least a quarter hour is left to pay."),
            ],
                "Variance review."),
            new("How it is known",
                "Asked when a shift is approved with nothing recorded on the phone: how the reviewer knows it happened.",
                Enum.GetValues<AttendanceBasis>().Distinct()
                    .Select(b => new Choice(DetailWords.Basis(b), BasisMeans(b)))
                    .ToList(),
                "Variance review and the shift's History."),
            new("The fortnight",
                "Where a pay period stands, shown at the head of review.",
            [
                new(ReviewRules.Words(ReviewRules.PayRunState.NotWorkedYet), "It has not started."),
                new(ReviewRules.Words(ReviewRules.PayRunState.Open), "Today is in it, and decisions go into it."),
                new(ReviewRules.Words(ReviewRules.PayRunState.Closing), "It is over and its pay has not started. It stays open beside the next fortnight, and decisions still go into it."),
                new(ReviewRules.Words(ReviewRules.PayRunState.Closed), "Payroll has closed it. Nothing in it changes, and no dated change reaches into it."),
            ],
                "Variance review, the pay run and every dated setting."),
        ]),
    ]);

    /// <summary>
    /// Words for how an availability reason treats a shift booked over its time, used as the choice
    /// words under What it does to a shift. Block and BlockWithOverride are named; any other value
    /// reads Warns.
    /// </summary>
    public static string EnforcementWord(BlockEnforcement e) => e switch
    {
        BlockEnforcement.Block => "Blocks",
        BlockEnforcement.BlockWithOverride => "Blocks unless an administrator overrides",
        _ => "Warns",
    };

    /// <summary>
    /// Meaning of each attendance basis, for the How it is known choices. The last arm catches any
    /// basis not named above it, giving the wording for a shift nobody can vouch for.
    /// </summary>
    public static string BasisMeans(AttendanceBasis b) => b switch
    {
        AttendanceBasis.WorkerPhoned => "The staff member rang to say they were there.",
        AttendanceBasis.ClientConfirmed => "The client, or someone for them, said the shift happened.",
        AttendanceBasis.ManagerObserved => "A manager saw it happen.",
        AttendanceBasis.DeviceFault => "The phone failed, so nothing was recorded.",
        _ => "Nobody can say it happened.",
    };

    /// <summary>
    /// Builds the Leave and availability tab: leave states and leave pay, availability reasons and
    /// what they do to a booking, and the leave balances the pay run keeps. Only the enforcement
    /// choices are projected from an enum, with Distinct, pairing EnforcementWord with the second
    /// element of BlockRules.EnforcementWords, so each meaning comes from the roster's block rules
    /// rather than from text here. The other items are written by hand, with no chips, and the
    /// balance items keep their limits and order of taking in the note.
    /// </summary>
    private static Tab LeaveTab() => new(
        "leave", "Leave and availability",
        "Time a staff member or a client is away or kept free, and the leave balances the pay run keeps. The organisation's own leave types and availability reasons are in Reference; what they do is built in.",
    [
        new("Leave",
            "A staff member asks for leave on a Leave form, of one of the organisation's leave types.",
        [
            new("Leave state",
                "Where a staff member's leave stands.",
            [
                new("Asked", "Sent and not yet decided. It shows on the roster, and a shift booked over it is warned."),
                new("Approved", "Agreed. Each shift booked over it opens for cover or comes off the roster, as its shift type says."),
                new("Declined", "Refused. Nothing booked changes."),
                new("Cancelled", "Withdrawn. It no longer shows."),
            ],
                "Forms, the roster, Cover and the pay run."),
            new("Leave pay",
                $"Approved leave inside the fortnight is paid under its leave type's pay code, for its hours, with no mileage.",
                None, "The pay run.",
                "Leave of more than 24 hours in one go pays nothing and stops the pay file until it is fixed. Paid leave with no pay code stops it too. Parental leave is not paid: IRD pays it. Salaried staff are paid only their leave lines."),
        ]),
        new("Availability",
            "Times kept on a staff member's or a client's availability, each given one of the organisation's availability reasons. Every reason carries an answer to each of these.",
        [
            new("What the time is",
                "What a reason says about the time it is given to.",
            [
                new("Unavailable", "The staff member cannot work then."),
                new("Available", "A time the staff member can work. Once they have given any, the rest of their week reads May be asked."),
                new("Could cover", "A time the staff member could cover, if asked."),
            ],
                "The roster, Cover and booking a shift."),
            new("What it does to a shift",
                "What happens when a shift is booked over the time later. Nothing already booked is refused: it stays, flagged.",
                Enum.GetValues<BlockEnforcement>().Distinct()
                    .Select(e => new Choice(EnforcementWord(e), Raldalio.Core.Roster.BlockRules.EnforcementWords(e).Item2))
                    .ToList(),
                "Booking a shift."),
            new("Who it is for",
                "Who the reason can be given to.",
            [
                new("Staff", "Staff members only."),
                new("Clients", "Clients only: their time away."),
                new("Staff and clients", "Either."),
            ],
                "Availability."),
            new("A client's time away",
                $"A client's time away offers to cancel the shifts it covers: with notice, or as a late cancellation inside the notice hours, so paid and claimed as rostered. An open shift inside it is always cancelled with notice and comes off Cover. A shift inside the change cut-off is left for Variance review.",
                None, "Availability and the roster."),
        ]),
        new("Leave balances",
            "The three balances the pay run keeps for each staff member. Each holds what is entitled, which can be taken now, and what is accrued, which cannot be taken yet.",
        [
            new("AL4W",
                "Annual leave, in weeks. It accrues 4/52 of a week every week. On each work anniversary after the first year, up to 4 weeks move from accrued to entitled.",
                None, "The pay run's Leave step.",
                "Leave taken comes from the entitled balance first, then from the accrued, keeping 2 weeks of it; in the period an anniversary falls in, from the entitled balance only."),
            new("ALTHOL",
                "Alternative leave, in days: a day in lieu for a public holiday worked.",
                None, "The pay run's Leave step.",
                $"Taking one costs a whole day, however short the leave."),
            new("SICK",
                "Sick leave, in days. 10 days are granted 6 months after starting and on each anniversary of that, never taking the balance past 20.",
                None, "The pay run's Leave step."),
            new("Not enough leave",
                "Leave taken beyond the balance is flagged. Fix leave turns the part not covered into unpaid leave, under the Unpaid Leave or Unpaid Leave-Sick type.",
                None, "The pay run's Leave step."),
        ]),
    ]);

    /// <summary>
    /// One entry for each visit outcome shown under What happened to a shift, with its meaning and
    /// the old system's names for it, which ItemOf puts in the note. Whether each outcome is set
    /// before the shift, paid or claimed is not written here: the Outcome record asks the rules
    /// classes, so the chips follow those rules. The order here is the order shown, and each read
    /// builds a new list.
    /// </summary>
    public static IReadOnlyList<Outcome> Outcomes =>
    [
        new(VisitOutcome.CancelledWithNotice,
            "Cancelled by the notice deadline: 24 hours before the start by default, 4:30pm on the working day before where that is a weekend or public holiday, and 10 December for the holiday period (Settings, Cancellations). Nothing is paid or claimed and no mileage is owed. Other shifts the staff member does in its time are ordinary.",
            "Cancelled With Notice"),
        new(VisitOutcome.LateCancellationPaid,
            $"Cancelled after the notice deadline. The staff member is paid and the time claimed as rostered. Shifts the same staff member does inside its time are not paid or claimed again, though their mileage is, and their time past it is paid and claimed as usual. Mileage to the cancelled shift is owed only if the staff member had checked in.",
            $"Cancelled Without Notice, With or Without Mileage, and their Public Holiday versions; Cancelled Reassigned Against Existing Client; Sleepover cancelled without notice. The shifts done inside its time were One to One - NC."),
        new(VisitOutcome.CancelledRedeployed,
            $"The client's shift is cancelled and the support worker is moved to another client, whose shift is paid and claimed as usual. The cancelled shift is neither.",
            "Cancelled Reassigned Against New Client"),
        new(VisitOutcome.StoodDown,
            $"The staff member was told not to come. They are paid, under the organisation's stood-down pay code, and nothing is claimed.",
            "Rostered Off"),
        new(VisitOutcome.WorkerDidntTurnUp,
            $"Nobody went: the staff member did not attend. Nothing is paid or claimed.",
            "Staff Did Not Attend"),
        new(VisitOutcome.ClientNotHome,
            $"The support worker arrived and the client was not there. They are paid and the time claimed as rostered, with mileage. Other work they do in the shift's time is not paid or claimed again.",
            "Client Not Home, and its Public Holiday version"),
        new(VisitOutcome.ClientRefused,
            $"The support worker arrived and the client refused support. As Client not home: paid and claimed as rostered, with mileage, and other work in its time is not paid or claimed again.",
            "Client Refused Support, and its Public Holiday version"),
        new(VisitOutcome.EndedEarly,
            $"The client ended the shift early. The support worker is paid and the time claimed for the whole shift, and the cut says when they were free. Other work they do in the rest of the shift's time is not paid or claimed again.",
            "Client Ended Shift"),
        new(VisitOutcome.LeftEarly,
            $"The support worker left before the end, and the client did not end it. They are paid, and the time claimed, to the cut, the quarter hour before their check-out. The time after the cut is not claimed: whoever takes over is claimed for it on their own shift. Payroll's Pay to check-out and Variance review's suggestion record it.",
            "None: the old system had no outcome for it"),
    ];

    /// <summary>
    /// One outcome and its text. Name, SetBefore, Paid and Charged are computed on every read from
    /// Value through the rules classes, not stored, so the record holds no copy of them to drift
    /// from those rules. InPc3 holds the old system's names for the outcome, or null.
    /// </summary>
    public sealed record Outcome(VisitOutcome Value, string Means, string? InPc3)
    {
        /// <summary>The outcome's shared wording.</summary>
        public string Name => OutcomeRules.Name(Value);

        /// <summary>Whether the outcome is set before the shift starts rather than in review.</summary>
        public bool SetBefore => OutcomeRules.BeforeTheVisit(Value);

        /// <summary>
        /// Read from ShiftRules.OutcomePays, the shift rules' view of whether the outcome pays.
        /// </summary>
        public bool Paid => ShiftRules.OutcomePays(Value);
        /// <summary>
        /// Read from OutcomeRules.Charges, a different class from Paid. The two together pick one
        /// of the four MoneyWord wordings for the outcome's chip.
        /// </summary>
        public bool Charged => OutcomeRules.Charges(Value);
    }

    /// <summary>
    /// The chip word for when an outcome is set: before the shift when OutcomeRules.BeforeTheVisit
    /// says so, otherwise in Variance review. There is no third wording, so every outcome shows one
    /// of the two.
    /// </summary>
    public static string SetWord(Outcome o) => o.SetBefore ? "Set before the shift" : "Decided in Variance review";

    /// <summary>Whether an outcome is paid, and whether it is claimed, worded the same everywhere.</summary>
    public static string MoneyWord(bool paid, bool charged) => (paid, charged) switch
    {
        (true, true) => "Paid and claimed",
        (true, false) => "Paid, not claimed",
        (false, true) => "Claimed, not paid",
        (false, false) => "Not paid, not claimed",
    };

    /// <summary>
    /// Reads Paid and Charged off the outcome and hands them to the bool overload, whose switch
    /// covers all four combinations of two bools and so needs no fallback arm. An outcome that pays
    /// and is not claimed, for example, reads "Paid, not claimed".
    /// </summary>
    public static string MoneyWord(Outcome o) => MoneyWord(o.Paid, o.Charged);

    /// <summary>
    /// Builds an outcome's item: the name from OutcomeRules, the meaning as the explanation, no
    /// choices, and the old system's names as the note after "In the old system: ", so a search for
    /// an old name finds the outcome that replaced it. Each outcome in Outcomes supplies that text.
    /// Two chips follow: the set word in the muted tone, then the money word in the normal tone.
    /// </summary>
    private static Item ItemOf(Outcome o) => new(o.Name, o.Means, None,
        Note: $"In the old system: {o.InPc3}",
        Chips:
        [
            new(SetWord(o), "muted"),
            new(MoneyWord(o), null),
        ]);

    /// <summary>
    /// Builds the Shifts tab: how a shift stands and how it is approved, its outcomes, who is on
    /// it, and the switches set on one shift. The outcomes group is Outcomes projected through
    /// ItemOf, so its items, and the page's count, follow that list. Every other item in this tab
    /// is written by hand, with no chips, and the Stage choices are listed in the order a shift
    /// passes through them, from Open to Ended.
    /// </summary>
    private static Tab VisitsTab() => new(
        "visits", "Shifts",
        "What a booked shift carries besides its type: where it stands, how it was approved, what happened to it, who is on it, and the switches set on one shift alone.",
    [
        new("Where a shift stands",
            "Worked out from the clock and the shift's own facts, never typed in.",
        [
            new("Stage", "Where a booked shift stands against its start. It decides how the shift can be changed and what cancelling it means.",
            [
                new("Open", "Before the notice deadline (Settings, Cancellations). It is changed freely, and cancelling it is with notice."),
                new("Notice", "After the notice deadline, up to 15 minutes before the start. It is still changed freely, and cancelling it is a late cancellation, with a reason."),
                new("Under way", "From 15 minutes before the start to the end. Only its times and its staff member change, in Edit, with a reason. It is not cancelled: what happened is recorded instead."),
                new("Ended", "Over. What happened is decided in Variance review."),
            ],
                "The roster, the booking drawer and the cancel forms.",
                "Whether a cancellation is with notice or late is decided by the 24-hour line, not chosen."),
            new("Pending",
                "A new shift or a change waits 5 minutes before it counts. Meanwhile the staff member and the client do not see it, Send now ends the wait, and a shift still new can be deleted with no trace.",
                None, "The roster and the phone app."),
            new("Approval",
                "Whether a shift is approved, and how. Only an approved shift is paid, its mileage included.",
            [
                new("Approved by a manager", "A team leader or manager decided it in Variance review."),
                new("Approved automatically at check-out", "Checked in and out on the phone, on time and at the place, with nothing to look at. Only while Admin › Settings › Check-in and check-out says to approve a clean shift at its check-out."),
                new("Approved automatically after the end", "A shift of a type with no check-in, or one nobody had to go to: there is nothing to review, so it is approved once it ends."),
                new("Approved in the old system", "A shift brought across from the old system, approved there."),
            ],
                "Variance review, timesheets and the pay run."),
        ]),
        new("What happened to a shift",
            "Cancelled, not home, refused and the rest are not shift types. Each is an outcome set on a shift of any type, and its rules are built in. A shift with no outcome is Completed. Paid and claimed hold where the type itself is paid and claimed. The old system kept each as a type of its own, and its shifts are read as the type they were for with the outcome below.",
            Outcomes.Select(ItemOf).ToList()),
        new("Who is on it",
            "Who is on a shift, and how an open shift is filled.",
        [
            new("Staff on a shift",
                "A shift can have more than one staff member. The first is the lead and the rest are seconds, and every one of them is paid and claimed as the type says, however many there are.",
            [
                new("Lead", "The first staff member on the shift."),
                new("Second", "Any other staff member on it. Two support workers on one client, both claimed, is a 2:1, and the booking drawer asks why."),
                new("Buddy", "Only on buddy shifts brought from the old system: not claimed against the client. Saved again, it becomes a Second."),
            ],
                "Booking a shift, the pay run and claims."),
            new("Why a shift is open",
                "A shift with no staff member, kept with the reason it opened, and with the staff member who came off it after it is filled.",
            [
                new("New shift", "Booked with nobody on it yet."),
                new("Leave", "The staff member's leave over it was approved, and the type opens its shifts for cover."),
                new("Came off it", "The staff member was taken off the shift."),
                new("Could not come", "The staff member said on the phone that they could not come."),
                new("Handed over", "The staff member handed the shift over."),
                new("Did not attend", "The staff member did not turn up."),
                new("Left", "The staff member left the organisation."),
                new("Rule conflict", "A rule now stops the staff member taking it."),
                new("Holiday, still supported", "A public holiday the client is still supported on."),
            ],
                "The roster, Cover and the phone's available shifts."),
            new("Cover priority",
                "How urgently an open shift needs someone.",
            [
                new("Critical", "Listed first, and offered first."),
                new("High", "Ahead of standard."),
                new("Standard", "The usual."),
                new("Low", "Listed last."),
            ],
                "Cover and the phone's available shifts."),
        ]),
        new("Switches on one shift",
            "Set on a single shift, or a series, and taking the place of what the type or the client would say.",
        [
            new("Public holiday", "What a shift on a public holiday is.",
            [
                new("PH Worked", "The staff member works the holiday. Paid under the organisation's holiday worked code. A shift claimed against a client that someone went to earns bank hours, only on the holiday it starts on and at most 8 hours a day. Set by the import from the old system, or by the sleepover rule; no screen sets it yet."),
                new("PH Taken", "The staff member takes the holiday off. Paid under the organisation's holiday taken code, and not claimed. Set when a Leave form of the Public holiday type is approved."),
                new("No decision", "Paid as ordinary time, with no bank hours. The pay run lists it as a holiday shift with no decision."),
            ],
                "The roster and the pay run.",
                "A sleepover running into a public holiday with no decision of its own is PH Worked, paid under the sleepover holiday codes. A sleepover with either decision is paid the $23.95 allowance."),
            new("Travel time on the shift",
                "Whether the drive to this shift is paid as travel time, whatever the client and the type say.",
            [
                new("On", "The drive to it is paid as travel time."),
                new("Off", "It is not."),
                new("Not set", "The client's travel setting decides, and without one the type's."),
            ],
                "Variance review and the pay run.",
                "Only while the organisation pays travel time (Admin › Settings › Travel time)."),
            new("Not paid", "Set on one client's part of a shift. The shift pays the staff member nothing only when every client on it is Not paid. On a shared shift, one Not paid client cuts no hours: that client's funding is only passed over when choosing the pay code.",
                None, "The pay run and timesheets."),
            new("Not claimed", "Set on one client's part of a shift: that part is not claimed against the client, whatever the type says.",
                None, "Claims and the pay run's public holiday bank hours.",
                "Claims read it through the old system's NC types, such as One to One - NC, or the plain type where there is none."),
            new("By phone", "A supervision held by phone rather than in person.",
                None, "Mileage: a shift held by phone pays none."),
            new("Group split", "Set on a client group that shares its travel: how the group's km is shared between its clients.",
            [
                new("Even", "Each client takes the same share."),
                new("By hours", "Each client takes a share by their own hours on the shift."),
            ],
                "Mileage on group shifts."),
        ]),
    ]);

    /// <summary>
    /// Builds the Words tab from shared terms, in four groups, each a title, a lead and the terms
    /// in the order given. Each term's word, meaning, replaced word and note are read from the Term
    /// itself, so the wording is kept once, with the term, and this tab only arranges it.
    /// </summary>
    private static Tab WordsTab() => new(
        "words", "Words",
        "One word for each meaning, on the PC, the phone and in every message. A word with a dotted underline on a screen opens its meaning.",
    [
        WordGroup("The roster", "What is booked and what happens to it.",
            Raldalio.Client.Words.Terms.Shift, Raldalio.Client.Words.Terms.ShiftType,
            Raldalio.Client.Words.Terms.Rostered, Raldalio.Client.Words.Terms.AvailableShifts,
            Raldalio.Client.Words.Terms.CheckIn, Raldalio.Client.Words.Terms.DidNotAttend,
            Raldalio.Client.Words.Terms.LateCancellation, Raldalio.Client.Words.Terms.AwaitingReview,
            Raldalio.Client.Words.Terms.ApprovedAutomatically, Raldalio.Client.Words.Terms.Pending),
        WordGroup("People", "Who does the work.", Raldalio.Client.Words.Terms.StaffMember),
        WordGroup("Pay", "What staff are paid, and when.",
            Raldalio.Client.Words.Terms.Paid, Raldalio.Client.Words.Terms.PayPeriod,
            Raldalio.Client.Words.Terms.PayPeriodClosed, Raldalio.Client.Words.Terms.PayCode,
            Raldalio.Client.Words.Terms.Entitled, Raldalio.Client.Words.Terms.Accrued,
            Raldalio.Client.Words.Terms.AlternativeLeave),
        WordGroup("Funding", "What a client's funding pays for, and how payees and funders are paid.",
            Raldalio.Client.Words.Terms.Claimed, Raldalio.Client.Words.Terms.Invoiced,
            Raldalio.Client.Words.Terms.Invoice, Raldalio.Client.Words.Terms.PayeeInvoice,
            Raldalio.Client.Words.Terms.ServiceAuthorisation, Raldalio.Client.Words.Terms.Allocation,
            Raldalio.Client.Words.Terms.LeftToSpend, Raldalio.Client.Words.Terms.Denied,
            Raldalio.Client.Words.Terms.DirectCredit, Raldalio.Client.Words.Terms.Credit,
            Raldalio.Client.Words.Terms.WriteOff, Raldalio.Client.Words.Terms.SetupFee,
            Raldalio.Client.Words.Terms.ExpenseClaim, Raldalio.Client.Words.Terms.Refund,
            Raldalio.Client.Words.Terms.Reimbursement),
    ]);

    /// <summary>
    /// Wraps a title, a lead and any number of terms as a group, one item per term through
    /// WordItem, kept in argument order. Called with no terms, it gives an empty group that adds
    /// nothing to the count.
    /// </summary>
    private static Group WordGroup(string title, string lead, params Raldalio.Client.Words.Term[] terms) => new(
        title, lead,
        [.. terms.Select(WordItem)]);

    /// <summary>
    /// Makes a term's item: its word is the name and its meaning the explanation, with no choices
    /// and no ReadBy. Search therefore finds a term by its word, by the word it replaced or by its
    /// note, but not by its meaning.
    /// </summary>
    private static Item WordItem(Raldalio.Client.Words.Term t)
    {
        // Joins the replaced word and the term's note with one space, with OfType dropping
        // whichever is null. With Was "A" and Note "B" the result is "Replaces: A. B"; with Was
        // null it is "B"; with both null it is empty.
        var note = string.Join(" ", new[] { t.Was is null ? null : $"Replaces: {t.Was}.", t.Note }.OfType<string>());
        // An empty join means the term has neither a replaced word nor a note, so Note is set to
        // null rather than an empty string, and the item has no note.
        return new(t.Word, t.Means, None, Note: note.Length > 0 ? note : null);
    }

    /// <summary>Shown above the tabs, so they are not repeated in each one.</summary>
    public static IReadOnlyList<string> Rules { get; } =
    [
        "These values are built into Raldalio. They cannot be added, removed or renamed: the pay run, the phone app and the roster read each one by what it is, and these words are the ones every other screen uses.",
        "What an organisation sets is said on each item: its own shift types, leave types and availability reasons in Reference, and its times and switches in Admin › Settings.",
        "Claims and invoices still read each shift through the old system's type it matches, until they read the new shifts. Each item says where that matters.",
    ];

    /// <summary>
    /// A chip's Word is its text and Tone its colour key. The tones this class passes are muted,
    /// info and null, with null reading as the normal tone.
    /// </summary>
    public sealed record Chip(string Word, string? Tone = null);

    /// <summary>
    /// One answer to an item: the word shown and searched, and its meaning, shown but not searched.
    /// Some lists pass an empty meaning where the word says enough, such as Invoicing and Purpose.
    /// </summary>
    public sealed record Choice(string Word, string Means);

    /// <summary>
    /// One row on the page. Name, the choice words and Note are what search reads; What is the
    /// explanation and is not searched. Items built through Setting carry a Field and a When chip,
    /// others leave Field null, so Field tells a shift type setting from every other item.
    /// </summary>
    public sealed record Item(
        string Name,
        string What,
        IReadOnlyList<Choice> Choices,
        // Who reads it: the part of Raldalio that does what the choice says.
        string? ReadBy = null,
        string? Note = null,
        IReadOnlyList<Chip>? Chips = null,
        // On a shift type's settings, the field behind the item, for its When chip.
        AppointmentTypeDraft.Field? Field = null);

    /// <summary>
    /// A titled block inside a tab. Its title and lead are shown but not searched, so a needle
    /// matching only a lead or a group title finds nothing here, as the Matches summary requires.
    /// </summary>
    public sealed record Group(string Title, string Lead, IReadOnlyList<Item> Items);

    /// <summary>
    /// One tab. Key is the short lower-case name each builder gives it, Label its heading and Lead
    /// the text under the heading; Groups holds its blocks in display order.
    /// </summary>
    public sealed record Tab(string Key, string Label, string Lead, IReadOnlyList<Group> Groups)
    {
        /// <summary>
        /// The tab's items across all its groups. Choices inside an item are not counted, so a
        /// setting with four answers counts once, and the page's Count is the sum of these over
        /// every tab.
        /// </summary>
        public int Count => Groups.Sum(g => g.Items.Count);
    }
}
