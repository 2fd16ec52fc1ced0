/*
 * Holds a manager's unsaved edits to the check-in and check-out settings on top of the settings
 * last read from the API, and turns them into page text and a save request. Rows and Groups give
 * the page its layout, and each key is read through Value: a drafted number, else the value
 * ValueOf reads off Saved. Type and Set record edits, keeping unparseable text apart so the box
 * can show it and Problem can report it. SaveAsync checks FirstProblem, sends Request, then
 * replaces Saved and clears the draft. The caption, Words and NameOf helpers turn keys and numbers
 * into the sentences the page and the upcoming-changes list show.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The draft behind Admin › Roster › Check-in and check-out. It holds only what the manager typed,
/// over the settings as last read, and sends a body with just those fields, so nothing the manager
/// did not touch is changed.
/// </summary>
public sealed class AttendanceSettingsDraft
{
    /// <summary>
    /// The page heading.
    /// </summary>
    public const string Title = "Check-in and check-out";
    /// <summary>
    /// The text under the heading. It states the start-date rule that From and FromCaption carry
    /// out.
    /// </summary>
    public const string Sub = "When the phone offers Check in and Check out, what it asks the staff member, what makes a shift wait in Variance review, and what the staff member writes before checking out. Each change starts on the date you choose; shifts before it keep the settings they had.";

    /// <summary>
    /// Group names, each used as both a Spec.Group and an entry in Groups, so a row appears under a
    /// heading only when its Group string matches one of these.
    /// </summary>
    public const string CheckingIn = "Checking in", CheckingOut = "Checking out",
        Where = "Where the staff member is", Writing = "Notes and journal entries at check-out",
        Trends = "Trends", ByType = "By service type";
    /// <summary>
    /// The text under the per-service-type section, whose rows use DraftedRule, TypeChoices and
    /// FactName rather than Rows.
    /// </summary>
    public const string ByTypeSub = "What each service type's clients need at check-out. A type left as it is follows the settings above, except QUAVAVAN types, which ask for a note written during every shift and the client's routines.";

    /// <summary>How a row is edited: a number, a yes/no, one of fixed choices, or a pick from the
    /// note categories read off the settings.</summary>
    public enum RowKind { Number, YesNo, Choice, Pick }

    /// <summary>
    /// One editable setting. Key must match a case in ValueOf and a field set in Request, or the
    /// row reads as zero and is never sent. Unit is the text beside a number box. Choices is needed
    /// on every Choice row, because Words dereferences it with the null-forgiving operator.
    /// </summary>
    public sealed record Spec(string Key, string Group, string Name, RowKind Kind, string Unit = "",
        IReadOnlyList<(int Value, string Name)>? Choices = null);

    /// <summary>The numbers in page order.</summary>
    public static readonly IReadOnlyList<Spec> Rows =
    [
        new("CheckInOpensMinutes", CheckingIn, "Check-in opens", RowKind.Number, "min before the start"),
        new("ReviewLateInMinutes", CheckingIn, "Late check-in", RowKind.Number, "min after the start"),
        new("CheckInMissedMinutes", CheckingIn, "Check-in missed", RowKind.Number, "min after the start"),
        new("MissedCheckInAlertMinutes", CheckingIn, "Team leaders told of a missing check-in", RowKind.Number, "min after the start"),
        new("ReviewEarlyOutMinutes", CheckingOut, "Early check-out", RowKind.Number, "min before the end"),
        new("ReviewLateOutMinutes", CheckingOut, "Late check-out", RowKind.Number, "min after the end"),
        new("CheckOutOpenHours", CheckingOut, "Check-out closes", RowKind.Number, "hours after the end"),
        new("NoCheckOutMinutes", CheckingOut, "Check-out missed", RowKind.Number, "min after the end"),
        new("CheckOutMissedOnNextCheckIn", CheckingOut, "The next check-in marks a missed check-out", RowKind.YesNo),
        new("ApproveCleanCheckOut", CheckingOut, "Approve a clean shift at its check-out", RowKind.YesNo),
        new("LocationAtMissedCheckOut", CheckingOut, "Read the phone's location when a check-out is missed", RowKind.YesNo),

        new("ReviewFarMetres", Where, "Away from the place", RowKind.Number, "metres"),
        new("GpsAccuracyHintMetres", Where, "Weak location", RowKind.Number, "metres"),
        new("ReviewAccuracyAllowanceMetres", Where, "Allowance for the phone's accuracy", RowKind.Number, "metres"),
        new("BetterFixMinutes", Where, "A better location counts", RowKind.Number, "min after the tap"),

        new("CheckOutDocumentation", Writing, "Documentation at check-out", RowKind.Choice, Choices:
        [
            (1, "Not asked"),
            (2, "Asked, can be written after"),
            (3, "Needed before check-out"),
        ]),
        new("DocumentationKind", Writing, "Which document counts", RowKind.Choice, Choices:
        [
            (1, "Journal entry on SIL, else a note"),
            (2, "Either"),
            (3, "Journal entry"),
            (4, "Note"),
        ]),
        new("DocumentationLookBackDays", Writing, "How far back a document counts", RowKind.Number, "days"),
        // The choices are the note categories read live off the settings.
        new("MedicationNoteCategory", Writing, "Medication notes go under", RowKind.Pick),

        new("TrendTimes", Trends, "Needs a look after", RowKind.Number, "times"),
        new("TrendPercent", Trends, "And on at least", RowKind.Number, "% of shifts"),
        new("TrendWeeks", Trends, "Over", RowKind.Number, "weeks"),
        new("TrendMinShifts", Trends, "Only from", RowKind.Number, "shifts"),
        new("TrendCountFar", Trends, "Count taps read far away", RowKind.YesNo),
    ];

    /// <summary>The order the groups sit on the page.</summary>
    public static readonly IReadOnlyList<string> Groups = [CheckingIn, CheckingOut, Where, Writing, Trends];

    /// <summary>
    /// Parsed values that differ from Saved, by key. A key that is absent follows Saved, and Set
    /// removes a key once it is typed back to its saved value.
    /// </summary>
    private readonly Dictionary<string, int> _draft = new(StringComparer.Ordinal);
    /// <summary>
    /// Raw text that did not parse as a whole number, by key. Set and Type each remove the key from
    /// the other dictionary, so a key is in at most one of the two.
    /// </summary>
    private readonly Dictionary<string, string> _unreadable = new(StringComparer.Ordinal);

    /// <summary>The seeds the page compares against.</summary>
    public static readonly RosterSettings Seeds = RosterSettings.Defaults;

    /// <summary>
    /// Replaced only by SaveAsync. Ranges, note categories, service types and dates are all read
    /// from it.
    /// </summary>
    public ApptAttendanceSettingsDto Saved { get; private set; }

    /// <summary>
    /// Starts with no edits, so every key reads its saved value until Set or Type is called.
    /// </summary>
    public AttendanceSettingsDraft(ApptAttendanceSettingsDto saved) { Saved = saved; }

    /// <summary>
    /// Drafted keys plus unreadable keys not already counted. For example, two parsed edits and one
    /// box holding "abc" give 3.
    /// </summary>
    public int Changes => _draft.Count + _unreadable.Keys.Count(k => !_draft.ContainsKey(k));

    /// <summary>
    /// An unreadable key falls back to its saved value here. OffSeed, Shows and DraftedRule
    /// therefore see the last good number while the box shows the typed text.
    /// </summary>
    public int Value(string key) => _draft.TryGetValue(key, out var v) ? v : ValueOf(Saved, key);

    /// <summary>
    /// True for both parsed and unreadable edits, so a box holding bad text still marks its row as
    /// changed.
    /// </summary>
    public bool Changed(string key) => _draft.ContainsKey(key) || _unreadable.ContainsKey(key);

    /// <summary>Whether the value differs from the seed.</summary>
    public bool OffSeed(string key) => Value(key) != SeedOf(key);

    /// <summary>The box's text: the number, or what the manager typed until it reads.</summary>
    public string Text(string key) =>
        _unreadable.TryGetValue(key, out var typed) ? typed : Value(key).ToString(CultureInfo.InvariantCulture);

    /// <summary>The range the API sent for the key, else the local one, else anything from 0.</summary>
    public (int Min, int Max) Range(string key)
    {
        // A range sent with the settings takes precedence over the local table, so the server's
        // limits are the ones checked.
        var r = Saved.Ranges.FirstOrDefault(r => r.Key == key);
        if (r is not null) return (r.Min, r.Max);
        // With neither range known, any value from 0 up is accepted.
        return AttendanceWindows.SettingRanges.TryGetValue(key, out var range) ? range : (0, int.MaxValue);
    }

    /// <summary>What is wrong with this number, in words a manager can act on, or null.</summary>
    public string? Problem(string key)
    {
        // Unparseable text always gets a message, and it quotes the same range the number would be
        // checked against.
        if (_unreadable.ContainsKey(key)) return $"Type a whole number from {Range(key).Min} to {Range(key).Max}.";
        // A key that was not edited reports nothing, even when its saved value lies outside the
        // range.
        if (!_draft.TryGetValue(key, out var v)) return null;
        var (min, max) = Range(key);
        // Both ends are inclusive. With a range of 0 to 120, 120 passes and 121 gives "Choose 0 to
        // 120."
        return v >= min && v <= max ? null : $"Choose {min} to {max}.";
    }

    /// <summary>The first problem on the page with its row's name, or null when the whole page
    /// would go through.</summary>
    public string? FirstProblem => Rows.Select(r => Problem(r.Key) is string p ? $"{r.Name}: {p}" : null)
        .FirstOrDefault(p => p is not null);

    /// <summary>
    /// Records a parsed value and drops any unreadable text for the key. A value equal to the saved
    /// one removes the key from the draft, so typing 15 back over a saved 15 leaves Changes
    /// unchanged.
    /// </summary>
    public void Set(string key, int value)
    {
        _unreadable.Remove(key);
        if (value == ValueOf(Saved, key)) _draft.Remove(key);  // back to what was saved, not a change
        else _draft[key] = value;
    }

    /// <summary>
    /// Takes the box's raw text. A whole number goes through Set. Anything else leaves the key
    /// unreadable, holding the trimmed text, until a later Type or Set parses.
    /// </summary>
    public void Type(string key, string? typed)
    {
        // A null is treated as empty, which fails to parse, so clearing the box makes the key
        // unreadable rather than dropping the edit.
        var raw = (typed ?? "").Trim();
        // NumberStyles.Integer allows surrounding whitespace and a leading sign, but not group
        // separators or decimals. So "1,000" and "2.5" become unreadable, while " -5 " parses to
        // -5 and is then caught by Problem.
        if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
        {
            // The return skips the unreadable branch below. Set has already removed any earlier
            // unreadable text.
            Set(key, n);
            return;
        }
        // The earlier parsed value is dropped so that Request never sends it alongside text the
        // manager has since replaced.
        _draft.Remove(key);
        _unreadable[key] = raw;
    }

    /// <summary>The earliest date the changes can start on, as the server says.</summary>
    public DateTime Earliest => Saved.EarliestFrom.Date;
    /// <summary>The date the changes start on: the one chosen, else the earliest.</summary>
    public DateTime From => _from ?? Earliest;
    /// <summary>
    /// False when no day was picked or the picked day was the earliest.
    /// </summary>
    public bool FromChosen => _from is not null;
    /// <summary>
    /// Null means the changes start on Earliest. SetFrom stores null for the earliest day, so From
    /// follows Earliest when Saved is replaced.
    /// </summary>
    private DateTime? _from;

    /// <param name="day">A local day, or null for the earliest.</param>
    public void SetFrom(DateTime? day) =>
        _from = day.HasValue && day.Value.Date != Earliest ? day.Value.Date : null;

    /// <summary>The date's caption: when the changes take effect, and why the earliest may be later
    /// than today.</summary>
    public string FromCaption =>
        $"The changes apply to shifts from this day on; shifts before it keep the settings they had. The earliest is {Day(Earliest)}" +
        (Earliest > Saved.On.Date ? ", because payroll has closed the days before it." : " (today).");

    /// <summary>
    /// Throws away all edits and the chosen date. Saved is left as it is, so every key reads its
    /// saved value again.
    /// </summary>
    public void Discard()
    {
        _draft.Clear();
        _unreadable.Clear();
        _from = null;
    }

    /// <summary>
    /// A drafted value or null. Unreadable keys and keys typed back to their saved value both give
    /// null, so they are left out of the body.
    /// </summary>
    private int? Cut(string key) => _draft.TryGetValue(key, out var v) ? v : null;

    /// <summary>The body for the changed ones only: absent sends nothing, so the server keeps
    /// what it has. The date is not a draft field, so it is always the date the page showed.</summary>
    public ApptAttendanceSettingsRequest Request()
    {
        // From is always sent. Yes/no rows become true when the drafted number is non-zero, and
        // choice rows are cast through byte to their enums. For example, a drafted
        // CheckOutDocumentation of 3 is sent as (AttendanceDocumentation)3.
        var request = new ApptAttendanceSettingsRequest
        {
            From = From,
            CheckInOpensMinutes = Cut("CheckInOpensMinutes"),
            ReviewLateInMinutes = Cut("ReviewLateInMinutes"),
            CheckInMissedMinutes = Cut("CheckInMissedMinutes"),
            MissedCheckInAlertMinutes = Cut("MissedCheckInAlertMinutes"),
            ReviewEarlyOutMinutes = Cut("ReviewEarlyOutMinutes"),
            ReviewLateOutMinutes = Cut("ReviewLateOutMinutes"),
            CheckOutOpenHours = Cut("CheckOutOpenHours"),
            NoCheckOutMinutes = Cut("NoCheckOutMinutes"),
            CheckOutMissedOnNextCheckIn = Cut("CheckOutMissedOnNextCheckIn") is { } mis ? mis != 0 : null,
            ApproveCleanCheckOut = Cut("ApproveCleanCheckOut") is { } lap ? lap != 0 : null,
            LocationAtMissedCheckOut = Cut("LocationAtMissedCheckOut") is { } eloc ? eloc != 0 : null,
            ReviewFarMetres = Cut("ReviewFarMetres"),
            GpsAccuracyHintMetres = Cut("GpsAccuracyHintMetres"),
            ReviewAccuracyAllowanceMetres = Cut("ReviewAccuracyAllowanceMetres"),
            BetterFixMinutes = Cut("BetterFixMinutes"),
            CheckOutDocumentation = Cut("CheckOutDocumentation") is { } doc ? (AttendanceDocumentation)(byte)doc : null,
            DocumentationKind = Cut("DocumentationKind") is { } kind ? (AttendanceDocumentKind)(byte)kind : null,
            DocumentationLookBackDays = Cut("DocumentationLookBackDays"),
            MedicationNoteCategory = Cut("MedicationNoteCategory"),
            TrendTimes = Cut("TrendTimes"),
            TrendPercent = Cut("TrendPercent"),
            TrendWeeks = Cut("TrendWeeks"),
            TrendMinShifts = Cut("TrendMinShifts"),
            TrendCountFar = Cut("TrendCountFar") is { } tfar ? tfar != 0 : null,
        };
        // Only keys with a colon are gathered here. None of the fixed Rows keys has one, so these
        // are the per-service-type facts, sent under their drafted keys.
        var types = _draft
            .Where(d => d.Key.Contains(':'))
            .ToDictionary(d => d.Key, d => d.Value);
        // Null rather than an empty dictionary, so no service-type field is sent when no type was
        // edited.
        request.ServiceTypes = types.Count > 0 ? types : null;
        return request;
    }

    /// <summary>Write the drafted fields and take the server's answer as saved, or read the settings
    /// again when the answer is missing or is for another day. Throws with the server's words when
    /// it refuses; the draft is kept to be corrected and tried again.</summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // Validation happens before any call, and the message names the row, for example "Late
        // check-in: Choose 0 to 120." Only keys in Rows are checked here.
        if (FirstProblem is { } bad) throw new InvalidOperationException(bad);
        // The request is built from the draft as it stands when the call is made.
        var result = await api.UpdateAttendanceSettingsAsync(Request());
        // A refusal throws before Saved or the draft is touched, so the manager can correct the
        // values and save again.
        if (result.Problem is { } problem) throw new InvalidOperationException(problem);
        // The returned settings, which may be missing.
        var t = result.Settings;
        // The returned settings are used only when they are for the same day as those already
        // shown. Otherwise, or when none came back, a fresh read replaces Saved.
        Saved = (t is not null && t.On.Date == Saved.On.Date) ? t : await api.GetAttendanceSettingsAsync();
        // Clearing comes after Saved is replaced, so every key then reads the newly saved value
        // and Changes drops to zero.
        Discard();
    }

    /// <summary>A key's value in the settings: one of the fixed rows, a service type's fact, or zero
    /// for a key the settings do not carry.</summary>
    public static int ValueOf(ApptAttendanceSettingsDto s, string key) => key switch
    {
        "CheckInOpensMinutes" => s.CheckInOpensMinutes,
        "ReviewLateInMinutes" => s.ReviewLateInMinutes,
        "CheckInMissedMinutes" => s.CheckInMissedMinutes,
        "MissedCheckInAlertMinutes" => s.MissedCheckInAlertMinutes,
        "ReviewEarlyOutMinutes" => s.ReviewEarlyOutMinutes,
        "ReviewLateOutMinutes" => s.ReviewLateOutMinutes,
        "CheckOutOpenHours" => s.CheckOutOpenHours,
        "NoCheckOutMinutes" => s.NoCheckOutMinutes,
        "CheckOutMissedOnNextCheckIn" => s.CheckOutMissedOnNextCheckIn ? 1 : 0,
        "ApproveCleanCheckOut" => s.ApproveCleanCheckOut ? 1 : 0,
        "LocationAtMissedCheckOut" => s.LocationAtMissedCheckOut ? 1 : 0,
        "ReviewFarMetres" => s.ReviewFarMetres,
        "GpsAccuracyHintMetres" => s.GpsAccuracyHintMetres,
        "ReviewAccuracyAllowanceMetres" => s.ReviewAccuracyAllowanceMetres,
        "BetterFixMinutes" => s.BetterFixMinutes,
        "CheckOutDocumentation" => (int)s.CheckOutDocumentation,
        "DocumentationKind" => (int)s.DocumentationKind,
        "DocumentationLookBackDays" => s.DocumentationLookBackDays,
        "MedicationNoteCategory" => s.MedicationNoteCategory,
        "TrendTimes" => s.TrendTimes,
        "TrendPercent" => s.TrendPercent,
        "TrendWeeks" => s.TrendWeeks,
        "TrendMinShifts" => s.TrendMinShifts,
        "TrendCountFar" => s.TrendCountFar ? 1 : 0,
        _ => ServiceTypeCheckOut.Parse(key) is ({ } fact, var id)
            && s.ServiceTypes.FirstOrDefault(t => t.ServiceTypeId == id) is { } type
                ? ServiceTypeCheckOut.ValueOf(RuleOf(type), fact)
                : 0,
    };

    /// <summary>One service type's row as a rule.</summary>
    public static ServiceTypeCheckOut.Rule RuleOf(ApptServiceTypeCheckOutDto t) =>
        new(t.When, t.Needs, t.Days, t.Routines);

    /// <summary>The type's row, with the drafted facts over its own.</summary>
    public ServiceTypeCheckOut.Rule DraftedRule(ApptServiceTypeCheckOutDto t) => new(
        (AttendanceDocumentation)(byte)Value(ServiceTypeCheckOut.Key(ServiceTypeCheckOut.Fact.DocumentWhen, t.ServiceTypeId)),
        (AttendanceDocumentNeed)(byte)Value(ServiceTypeCheckOut.Key(ServiceTypeCheckOut.Fact.DocumentKind, t.ServiceTypeId)),
        Value(ServiceTypeCheckOut.Key(ServiceTypeCheckOut.Fact.DocumentDays, t.ServiceTypeId)),
        Value(ServiceTypeCheckOut.Key(ServiceTypeCheckOut.Fact.Routines, t.ServiceTypeId)) != 0);

    /// <summary>Whether any of the type's facts is drafted.</summary>
    public bool TypeChanged(ApptServiceTypeCheckOutDto t) =>
        ServiceTypeCheckOut.Facts.Any(
            f => _draft.ContainsKey(ServiceTypeCheckOut.Key(f, t.ServiceTypeId)));

    /// <summary>The choices a service type's fact offers.</summary>
    public static IReadOnlyList<(int Value, string Name)> TypeChoices(ServiceTypeCheckOut.Fact fact) => fact switch
    {
        ServiceTypeCheckOut.Fact.DocumentWhen => [
            (3, "Before check-out"),
            (2, "After check-out allowed"),
            (1, "Not required"),
        ],
        ServiceTypeCheckOut.Fact.DocumentKind =>
        [
            (2, "A note"), (1, "A journal entry"), (3, "Either")
        ],
        ServiceTypeCheckOut.Fact.DocumentDays =>
        [
            .. new (int Value, string Name)[] { (0, "Written this shift") },
            .. Enumerable.Range(1, 31).Select(d => (d, d == 1 ? "In the last day" : $"In the last {d} days")),
        ],
        _ => [
            (1, "Routines asked"), (0, "No routines"),
        ],
    };

    /// <summary>
    /// The label for a service-type fact. Any fact other than the first three is labelled as the
    /// routines question.
    /// </summary>
    public static string FactName(ServiceTypeCheckOut.Fact fact) => fact switch
    {
        ServiceTypeCheckOut.Fact.DocumentWhen => "When it is needed",
        ServiceTypeCheckOut.Fact.DocumentKind => "What counts",
        ServiceTypeCheckOut.Fact.DocumentDays => "How recent",
        _ => "Routines at check-out",
    };

    /// <summary>The categories a pick offers, in the manager's order, read live off the settings.</summary>
    public IReadOnlyList<(int Value, string Name)> PickChoices(string key) => key switch
    {
        "MedicationNoteCategory" => [
            (0, "The first client category"),
            .. Saved.NoteCategories.Select(c => (c.Id, c.Name)),
            .. Saved.MedicationNoteCategory > 0 && Saved.NoteCategories.All(c => c.Id != Saved.MedicationNoteCategory)
                ? new[] { (Saved.MedicationNoteCategory, "A category no longer listed") }
                : Array.Empty<(int, string)>(),
        ],
        _ => Array.Empty<(int, string)>(),
    };

    /// <summary>A key's value in the seeds, or zero for a key they do not carry.</summary>
    public static int SeedOf(string key) =>
        AttendanceWindows.SettingRanges.ContainsKey(key) ? AttendanceWindows.ValueOf(Seeds, key) : 0;

    /// <summary>The page's own words for a wait-time: a whole hour spoken in the hour, not 180 min.</summary>
    public static string Minutes(int minutes)
    {
        // Below an hour, only minutes are shown, for example 45 gives "45 min".
        if (minutes < 60) return minutes + " min";
        // Integer division. 135 gives 2 hours.
        var hours = minutes / 60;
        // The minutes left over, so 135 leaves 15.
        var rest = minutes % 60;
        // 135 gives "2 h 15 min", and 180 gives "3 h" with no minutes part.
        return rest != 0 ? $"{hours} h {rest} min" : hours + " h";
    }

    /// <summary>
    /// A value in words, checked in this order: a service-type fact uses its TypeChoices name, a
    /// yes/no row gives Yes or No, a choice row uses its Choices name, then a unit by key, and
    /// anything else is read as minutes. A missing choice gives a default tuple whose Name is null,
    /// so the number itself is shown. For example, ("ReviewFarMetres", 200) gives "200 m", and
    /// ("CheckInOpensMinutes", 120) falls through to Minutes and gives "2 h".
    /// </summary>
    public static string Words(string key, int value) =>
        ServiceTypeCheckOut.Parse(key) is ({ } fact, _)
            ? TypeChoices(fact).FirstOrDefault(c => c.Value == value).Name ?? value.ToString(CultureInfo.InvariantCulture)
            : Rows.FirstOrDefault(r => r.Key == key) is { Kind: RowKind.YesNo }
                ? (value != 0 ? "Yes" : "No")
                : Rows.FirstOrDefault(r => r.Key == key) is { Kind: RowKind.Choice } r
                    ? r.Choices!.FirstOrDefault(c => c.Value == value).Name ?? value.ToString(CultureInfo.InvariantCulture)
                    : key switch
                    {
                        "CheckOutOpenHours" => value == 1 ? "1 h" : value + " h",
                        "ReviewFarMetres" or "GpsAccuracyHintMetres" or "ReviewAccuracyAllowanceMetres" => value + " m",
                        "DocumentationLookBackDays" => value == 1 ? "1 day" : value + " days",
                        "TrendTimes" => value == 1 ? "1 time" : value + " times",
                        "TrendPercent" => value + "%",
                        "TrendWeeks" => value == 1 ? "1 week" : value + " weeks",
                        "TrendMinShifts" => value == 1 ? "1 shift" : value + " shifts",
                        _ => Minutes(value),
                    };

    /// <summary>A settings key's name on the page. A key the page no longer shows names itself
    /// rather than blanking.</summary>
    public string NameOf(string key) =>
        ServiceTypeCheckOut.Parse(key) is ({ } fact, var id)
            ? $"{Saved.ServiceTypes.FirstOrDefault(t => t.ServiceTypeId == id)?.Name ?? "A service type"}: {FactName(fact)}"
            : Rows.FirstOrDefault(r => r.Key == key)?.Name
                ?? Saved.Ranges.FirstOrDefault(r => r.Key == key)?.Label
              ?? key;

    /// <summary>Under the number: what it means for the staff member at this value.</summary>
    public static string Caption(string key, int v) => key switch
    {
        "CheckInOpensMinutes" => v == 0
            ? "Staff can check in from the moment the shift starts, not before. Check-out opens at the start too."
            : $"Staff can check in from {Minutes(v)} before the shift starts, not earlier. Check-out opens at the start.",
        "ReviewLateInMinutes" =>
            $"A staff member who checks in more than {Minutes(v)} after the start is asked why they are late, and the shift waits in Variance review.",
        "CheckInMissedMinutes" =>
            $"With no check-in {Minutes(v)} after the start, the phone stops offering Check in and offers Check out instead, and the shift waits in Variance review.",
        "MissedCheckInAlertMinutes" =>
            $"With no check-in {Minutes(v)} after the start, the staff member's team leaders get a notification. Not sent while the staff member has said they cannot come, or is running late and their time to arrive has not passed.",
        "ReviewEarlyOutMinutes" =>
            $"A staff member who checks out more than {Minutes(v)} before the end chooses why (the client was not home, refused or ended the support) and writes a note. Their team leaders are told.",
        "ReviewLateOutMinutes" =>
            $"A staff member who checks out more than {Minutes(v)} after the end chooses why (they forgot, or the shift went longer). A note is up to them.",
        "CheckOutOpenHours" =>
            $"The phone offers Check out until {Words(key, v)} after the end. After that the staff member tells the time they left instead, for their team leader to check.",
        "NoCheckOutMinutes" =>
            $"A staff member checked in with no check-out {Minutes(v)} after the end has missed their check-out, and the shift waits in Variance review.",
        "CheckOutMissedOnNextCheckIn" => v != 0
            ? "Yes: checking in to the next shift without checking out of the last one marks the last one's check-out as missed straight away."
            : "No: a check-out is missed only once the time above has passed, even when the staff member has checked in somewhere else.",
        "LocationAtMissedCheckOut" => v != 0
            ? "Yes: when a check-out is missed, the staff member's phone reads its location once, even with Raldalio closed, and the shift shows how far from its place that was. Nothing is read at any other time. The phone needs location allowed all the time, and the staff member is told in the phone's Settings."
            : "No: the phone reads its location only at a tap the staff member makes.",
        "ReviewFarMetres" =>
            $"A check-in or check-out more than {v} m from the shift's place, after allowing for how accurate the phone says it is, waits in Variance review. The staff member can say where they are, and the tap is always kept.",
        "GpsAccuracyHintMetres" =>
            $"A location the phone says is less accurate than {v} m is shown to the staff member as weak, so they can wait for a better one. The tap is kept either way.",
        "ReviewAccuracyAllowanceMetres" => v == 0
            ? "A tap further from the place than the distance above is away from it, however rough the phone says its location is (the old app's way)."
            : $"Up to {v} m of how rough the phone says its location is comes off a tap's distance before it counts as away from the place, so an honest rough reading near the edge is not flagged.",
        "BetterFixMinutes" => v == 0
            ? "Only the location read at the tap counts for its place."
            : $"When a tap was away from the place, a better location the phone sends within {Minutes(v)} (Refresh Location) counts for its place when it is nearer.",
        "ApproveCleanCheckOut" => v != 0
            ? "Yes: a shift checked in and out on the phone, on time and at the place, with nothing for review to check, is approved at its check-out, as the old app did. Anything else waits in Variance review."
            : "No: every shift with a check-in waits in Variance review, where the manager approves each one.",
        "CheckOutDocumentation" => v switch
        {
            1 => "Check-out asks for no note or journal entry.",
            2 => "The phone asks for a note or journal entry about each client at check-out, and the staff member may check out first and write it afterwards.",
            _ => "Check out is not offered until the staff member has written a note or journal entry about each client on the shift.",
        },
        "DocumentationKind" => v switch
        {
            1 => "A journal entry on a supported independent living (SIL) shift, and a note on any other, as the old app asked.",
            2 => "A note or a journal entry, whichever the staff member writes.",
            3 => "A journal entry on every shift.",
            _ => "A note on every shift.",
        },
        "DocumentationLookBackDays" =>
            $"A note or journal entry the staff member wrote about the client in the last {Words(key, v)} counts.",
        "MedicationNoteCategory" => v == 0
            ? "When a staff member leaves the medication tick unticked at check-out, the note they write goes to each client's notes under the first client category in the list. The tick is asked only on types set to ask it, in Admin › Reference › Shift types."
            : "When a staff member leaves the medication tick unticked at check-out, the note they write goes to each client's notes under this category. The tick is asked only on types set to ask it, in Admin › Reference › Shift types.",
        "TrendTimes" =>
            $"On Roster › Trends a staff member reads Needs a look once one thing (late in, leaving early, leaving late, missed taps, a low client rating) happens {Words(key, v)} or more in the period.",
        "TrendPercent" =>
            $"As well as that many times, it must be {v}% or more of their shifts, so someone working many shifts is judged the same as someone working few.",
        "TrendWeeks" =>
            $"Trends opens on the last {Words(key, v)}. A manager can still pick another period on the tab.",
        "TrendMinShifts" =>
            $"With fewer than {Words(key, v)} in the period, a staff member reads Too few shifts, never Needs a look.",
        "TrendCountFar" => v != 0
            ? "Yes: a check-in or check-out read far from the place counts toward Needs a look, except at a place whose pin may be wrong."
            : "No: a tap read far from the place is shown on Trends but never counts toward Needs a look, as a rough phone reading is not the staff member's doing.",
        _ => "",
    };

    /// <summary>Whether the row is shown: which document counts and how far back are hidden while
    /// check-out asks for no document.</summary>
    public bool Shows(string key) =>
        key is not ("DocumentationKind" or "DocumentationLookBackDays")
        || Value("CheckOutDocumentation") != 1;

    /// <summary>One line per change still to start, by the setting's name and in words.</summary>
    public string UpcomingLine(ApptSettingChangeDto c) =>
        $"From {Day(c.From)} · {NameOf(c.Key)}: " +
        (c.Before is { } was ? $"{ValueWords(c.Key, was)} to {ValueWords(c.Key, c.Value)}" : ValueWords(c.Key, c.Value));

    /// <summary>
    /// Pick rows are named from PickChoices, which Words cannot reach because it is static. For
    /// example, MedicationNoteCategory 0 reads "The first client category". Every other row goes
    /// through Words.
    /// </summary>
    private string ValueWords(string key, int value) =>
        Rows.FirstOrDefault(r => r.Key == key)?.Kind == RowKind.Pick
            ? PickChoices(key).FirstOrDefault(c => c.Value == value).Name ?? value.ToString(CultureInfo.InvariantCulture)
            : Words(key, value);

    /// <summary>A start date as the manager reads it.</summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);
}
