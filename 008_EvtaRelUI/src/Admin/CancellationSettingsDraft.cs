using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The organisation's cancellation settings, as one worksheet, together with the day on which
/// they start. Following <see cref="ClaimSettingsDraft" /> and
/// <see cref="ModuleSettingsDraft" />: this does not call the API while it is being edited,
/// every edit is counted, and the caller shows the grid number this says. The one shape unlike
/// those drafts is the date, which is part of the settings rather than of the title bar: the
/// service on <see cref="ApptCancellationSettingsDto.EarliestFrom" /> says how far back the change
/// may go, and <see cref="UpcomingLine" /> words the changes already on their way. Each entry
/// under the grid says what it means, because the names alone do not.
/// </summary>
public sealed class CancellationSettingsDraft
{
    public const string Title = "Cancellations";

    public const string Sub =
        "When a client's cancellation is late: paid to the staff member and claimed as rostered. " +
        "The roster decides it from these settings, and service agreements can say them with their cancellation tokens. " +
        "Each change starts on the date you choose; shifts before it keep the settings they had.";

    /// <summary>
    /// Only rows whose figure differs from the saved one are kept here, because Set removes a row
    /// that goes back to its saved figure; so the request carries changed rows only.
    /// </summary>
    private readonly Dictionary<string, int> _draft = new(StringComparer.Ordinal);
    /// <summary>
    /// Words that could not be read as a figure, kept so the field can show them back and Problem
    /// can name them. A key is never in both dictionaries at once: Set and Type each remove it from
    /// the other.
    /// </summary>
    private readonly Dictionary<string, string> _unreadable = new(StringComparer.Ordinal);
    /// <summary>
    /// Null means the earliest allowed day, so a later Saved.EarliestFrom moves the default along
    /// with it.
    /// </summary>
    private DateTime? _from;

    /// <summary />
    public CancellationSettingsDraft(ApptCancellationSettingsDto saved) => Saved = saved;

    /// <summary>The figures in force in the tenant today, as the service returned them.</summary>
    public ApptCancellationSettingsDto Saved { get; private set; }

    /// <summary>
    /// The number the title bar shows: every row that differs from its saved figure, and every
    /// row that holds words rather than a figure.
    /// </summary>
    public int Changes => _draft.Count + _unreadable.Keys.Count(k => !_draft.ContainsKey(k));

    /// <summary>The value a row now holds, or the saved one if it has not been touched.</summary>
    public int Value(string key) => _draft.TryGetValue(key, out var v) ? v : SavedValue(key);

    /// <summary>
    /// A service key reads its hours from Saved.Services, and a service with no entry there reads
    /// 0, which Words and Caption show as the organisation's notice. Any other key reads
    /// Saved.Values, and an absent key there is also 0.
    /// </summary>
    private int SavedValue(string key) => NoticeRules.ServiceOf(key) is { } service
        ? Saved.Services.FirstOrDefault(s => s.ServiceTypeId == service)?.Hours ?? 0
        : Saved.Values.GetValueOrDefault(key);

    /// <summary>Whether a row has been edited, so the page can say so beside it.</summary>
    public bool Changed(string key) => _draft.ContainsKey(key) || _unreadable.ContainsKey(key);

    /// <summary>Whether a row holds something other than its built-in rule, so the page can offer to put them back.</summary>
    public bool OffSeed(string key) => NoticeRules.ServiceOf(key) is { }
        ? Value(key) != 0
        : Value(key) != CancellationSettingRules.ValueOf(RosterSettings.Defaults, key);

    /// <summary>The rule the worksheet is holding, read back as one, for its preview.</summary>
    public CancellationTerms Terms => new(Value("NoticeSuggestHours"),
        Value("NoticeWorkingDays") != 0, Value("NoticeCutoffMinutes"), Value("HolidayNoticeOn") != 0,
        Value("HolidayNoticeFrom"), Value("HolidayNoticeTo"), Value("HolidayNoticeBy"));

    /// <summary>The words a row holds now: a day as "20 Dec", a time as "14:30".</summary>
    public string Text(string key, RowKind kind)
    {
        // Unreadable words win over any figure, so the field keeps showing what was typed until it
        // is replaced.
        if (_unreadable.TryGetValue(key, out var typed)) return typed;
        // Time treats 0 as empty, so midnight cannot be shown as a cut-off. The Day conversion
        // uses 2024, a leap year, so a stored 229 still reads as 29 Feb.
        var v = Value(key);
        return kind switch
        {
            RowKind.Time => v <= 0 ? "" : $"{v / 60:00}:{v % 60:00}",
            RowKind.Day => NoticeRules.Date(2024, v) is { } d ? d.ToString("d MMM", CultureInfo.InvariantCulture) : "",
            _ => v.ToString(CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// What is wrong with a row, said about that row's own scale rather than the whole day
    /// minute-of-the-day gets: 48 hours is a reasonable notice and 5:30 a reasonable cut-off,
    /// where "between 0 and 1439" tells someone neither.
    /// </summary>
    public string Problem(string key)
    {
        // Unreadable words are reported before any range or holiday check, because there is no
        // figure to check.
        if (_unreadable.ContainsKey(key))
        {
            // The hour notice and every service notice share one message, since both are typed as
            // whole hours.
            if (NoticeRules.ServiceOf(key) is { } || key == "NoticeSuggestHours")
                return "Type a whole number of hours from 0 to 1344.";
            return key == "NoticeCutoffMinutes"
                ? "Choose a time, or leave it empty to keep the time of day."
                : "Type a day and month, such as 20 Dec.";
        }
        // The cancel-by day is only checked against the period while the holiday rule is on. With
        // it off, the three days may disagree without blocking a save.
        if (key == "HolidayNoticeBy" && Value("HolidayNoticeOn") != 0 &&
            CancellationSettingRules.HolidayProblem(Value("HolidayNoticeFrom"), Value("HolidayNoticeTo"),
                Value(key)) is { } holiday) return holiday;
        // Untouched rows are taken as valid: only an edited figure is range-checked.
        return _draft.TryGetValue(key, out var v)
            ? CancellationSettingRules.RangeProblem(key, v)
            : null;
    }

    /// <summary>
    /// The problem the page says it cannot save past: the first one, whether a field still holds
    /// words rather than a figure, which is the reason for Save being greyed out.
    /// </summary>
    public string FirstProblem => Changes == 0
        ? null
        : Rows.Select(r => Problem(r.Key) is { } p ? r.Name + ": " + p : null)
            .Concat(Saved.Services.Select(s => Problem(NoticeRules.ServiceKey(s.ServiceTypeId)) is { } p
                ? s.Name + ": " + p : null))
            .FirstOrDefault(p => p != null);

    /// <summary>Sets a row to a figure, and stops offering the words it replaced.</summary>
    public void Set(string key, int value)
    {
        // A typed figure replaces the words, so the row stops counting as unreadable.
        _unreadable.Remove(key);
        // Setting a row back to its saved figure drops the edit, so Changes falls back without a
        // separate undo.
        if (value == SavedValue(key)) _draft.Remove(key);
        else _draft[key] = value;
    }

    /// <summary>
    /// Takes what a clock field gives back (a "14:30" or an empty string) or a typed day
    /// ("20 Dec", "20/12") into the figure, or remembers the words so the page can say what
    /// is wrong with them.
    /// </summary>
    public void Type(string key, RowKind kind, string typed)
    {
        // Null is treated as empty, which for Time means 0 (no cut-off) rather than a problem.
        var s = (typed ?? "").Trim();
        // Each kind yields null when it cannot be read. For example, "14:30" becomes 870 minutes,
        // "20 Dec" becomes 1220, and "25:00" or "31/2" become null. The time check also rules out
        // whole days and negative spans.
        var value = kind switch
        {
            RowKind.Time => s.Length == 0
                ? 0
                : TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out var t) &&
                  t >= TimeSpan.Zero && t < TimeSpan.FromDays(1)
                    ? (int?)t.TotalMinutes
                    : null,
            RowKind.Day => DateTime.TryParseExact(s, ["d MMM", "d MMMM", "d/M"],
                    CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)
                ? (int?)(d.Month * 100 + d.Day)
                : null,
            _ => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
                ? (int?)n
                : null,
        };
        // A readable figure goes through Set, so it also drops the row if the figure matches the
        // saved one.
        if (value is { } v) Set(key, v);
        else
        {
            // Any earlier figure is dropped, so Value falls back to the saved figure while the
            // words are on show.
            _draft.Remove(key);
            _unreadable[key] = s;
        }
    }

    /// <summary>The earliest day the change can start on: the service's ruling, today at the latest.</summary>
    public DateTime Earliest => Saved.EarliestFrom.Date;

    /// <summary>The day the change starts on, defaulting to the earliest one allowed.</summary>
    public DateTime From => _from ?? Earliest;
    public bool FromChosen => _from is not null;

    /// <summary>Sets the day, or puts it back to the earliest one allowed when asked.</summary>
    public void SetFrom(DateTime? day) => _from = day is { } d && d.Date != Earliest ? d.Date : null;

    /// <summary>What a day change means, said under it.</summary>
    public string FromCaption =>
        "The changes apply to shifts from this day on; shifts before it keep the settings they had. " +
        "The earliest is " + Day(Earliest) + (Earliest > Saved.On.Date
            ? ", because payroll has closed the days before it."
            : " (today).");

    /// <summary>Drops every edit and puts the day back to the earliest one allowed.</summary>
    public void Discard()
    {
        _draft.Clear();
        _unreadable.Clear();
        _from = null;
    }

    /// <summary>The request a save would send: the changed rows and the day they start on.</summary>
    public ApptCancellationSettingsRequest Request() => new()
    {
        From = From,
        Values = new Dictionary<string, int>(_draft, StringComparer.Ordinal),
    };

    /// <summary>
    /// Saves the changes and adopts the settings the service returned: the day it recorded, which
    /// may be later than the one asked for, and the figures with it, rather than assuming its own
    /// validation let everything through unchanged.
    /// </summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // This repeats the page's greyed-out Save, so a call made anyway never sends rows holding
        // words or figures out of range.
        if (FirstProblem is { } problem) throw new InvalidOperationException(problem);
        var result = await api.UpdateCancellationSettingsAsync(Request());
        // A refused save comes back with the settings untouched and the reason in the text, in
        // the words it gives. Thrown, it would be a connection error the grid does not name;
        // adopting it as the saved figures instead would wipe the edits without anything saying why.
        if (result.Problem is { } refused) throw new InvalidOperationException(refused);
        // The settings the service returns are adopted when they are for the same day as the
        // saved ones; otherwise they are loaded afresh.
        Saved = result.Settings is { } s && s.On.Date == Saved.On.Date
            ? s
            : await api.GetCancellationSettingsAsync();
        // Discarding after adopting also resets the start day, so the next edit defaults to the
        // new earliest day.
        Discard();
    }

    /// <summary>
    /// A setting as a sentence about this organisation rather than as a reference: "48 hours"
    /// rather than "PT48H", "Yes" rather than "1". For the left panel, where a row of changes
    /// needs to read like what it does.
    /// </summary>
    public string Words(string key, int value) => NoticeRules.ServiceOf(key) is { }
        ? value <= 0 ? "the organisation's" : NoticeRules.Span(value)
        : key switch
        {
            "NoticeSuggestHours" => NoticeRules.Span(value),
            "NoticeCutoffMinutes" => value > 0 ? NoticeRules.Clock(value) : "the same time of day",
            "HolidayNoticeFrom" or
                "HolidayNoticeTo" or
                "HolidayNoticeBy" => NoticeRules.DayWords(value),
            _ => value == 0 ? "No" : "Yes",
        };

    /// <summary>What a key stands for, as the staff would name it: "Notice for Respite", not "ServiceNoticeHours5".</summary>
    public string NameOf(string key) => NoticeRules.ServiceOf(key) is { } id
        ? "Notice for " + (Saved.Services.FirstOrDefault(s => s.ServiceTypeId == id)?.Name ?? "a service type")
        : Rows.FirstOrDefault(r => r.Key == key)?.Name ?? key;

    /// <summary>What a setting does, said under its field: the notice row about what told later means, the rest about what they are for.</summary>
    public string Caption(string key, int v)
    {
        // The notice and cut-off are read from the worksheet, not the saved figures, so captions
        // follow unsaved edits. For example, with 48 hours and 870 minutes, the working-days
        // caption says "by Friday at 14:30".
        var hours = Value("NoticeSuggestHours");
        var cut = Value("NoticeCutoffMinutes");
        return key switch
        {
            // "Notice needed" alone is a reference; say what the number does, including what
            // being told too late costs, which is the whole point of the field.
            "NoticeSuggestHours" => NoticeRules.Span(v) +
                " before the start. Told later, the cancellation is late: the staff member is paid and the time is claimed. " +
                "In hours: one day is 24, one week 168, two weeks 336.",
            "NoticeWorkingDays" => v == 0
                ? "No: the deadline is exactly " + NoticeRules.Span(hours) + " before the start, whatever day that is."
                : $"Yes: where {NoticeRules.Span(hours)} before the start falls on a Saturday, Sunday or public holiday, " +
                  $"the deadline moves back to the working day before. A Monday shift must be cancelled by Friday" +
                  (cut > 0 ? " at " + NoticeRules.Clock(cut) : "") + ", or Thursday when Friday is a public holiday.",
            "NoticeCutoffMinutes" => v > 0
                ? "A deadline moved back off a weekend or public holiday is at " + NoticeRules.Clock(v) + " on that working day."
                : "Left empty, a deadline moved back keeps its time of day: a Monday 10am shift is due by Friday 10am.",
            "HolidayNoticeOn" => v != 0
                ? "Yes: support in the period below must be cancelled by its cancel-by day, however far ahead it is. Later, it is late."
                : "No: the period has no rule of its own.",
            "HolidayNoticeFrom" => "The first day of the holiday period.",
            "HolidayNoticeTo" => "The last day of the holiday period. Before the first day, it runs over the new year.",
            "HolidayNoticeBy" => cut > 0
                ? "Support in the period must be cancelled by " + NoticeRules.DayWords(v) + " at " + NoticeRules.Clock(cut)
                : "Support in the period must be cancelled by " + NoticeRules.DayWords(v) + ".",
            "ServiceNoticeOn" => v != 0
                ? "Yes: a service type with its own notice below uses it in place of the organisation's. " +
                  "A shift with clients on different service types is cancelled at the longest of their notices."
                : "No: every service type has the organisation's notice. The notices below are kept for when it is turned on.",
            _ => v <= 0 ? "The organisation's notice, " + NoticeRules.Span(hours) + "." : NoticeRules.Span(v) + " before the start.",
        };
    }

    /// <summary>One upcoming change as a sentence about this organisation.</summary>
    public string UpcomingLine(ApptSettingChangeDto c)
    {
        // With a previous figure, this reads "48 hours to 72 hours"; without one, it gives the new
        // figure alone.
        var ago = c.Before is { } b ? Words(c.Key, b) + " to " + Words(c.Key, c.Value) : Words(c.Key, c.Value);
        return $"From {Day(c.From)} · {NameOf(c.Key)}: {ago}";
    }

    /// <summary>A day as the staff see it, in New Zealand: 3 Sep 2026.</summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// What each row is called, what kind of value it holds, and the section it is shown under.
    /// </summary>
    public static readonly IReadOnlyList<Spec> Rows =
    [
        new("NoticeSuggestHours", "Notice needed", RowKind.Hours, "Notice"),
        new("NoticeWorkingDays", "Weekends and public holidays move it back", RowKind.YesNo, "Notice"),
        new("NoticeCutoffMinutes", "Moved to this time", RowKind.Time, "Notice"),

        new("HolidayNoticeOn", "Holiday period", RowKind.YesNo, "Holiday period"),
        new("HolidayNoticeFrom", "Period starts", RowKind.Day, "Holiday period"),
        new("HolidayNoticeTo", "Period ends", RowKind.Day, "Holiday period"),
        new("HolidayNoticeBy", "Cancel by", RowKind.Day, "Holiday period"),

        new("ServiceNoticeOn", "Notice by service type", RowKind.YesNo, "Service types"),
    ];

    /// <summary>How a row's value is typed and read back. Service notices are not rows: there is one per service.</summary>
    public enum RowKind
    {
        /// <summary>A whole number of hours.</summary>
        Hours,
        /// <summary>0 or 1, shown as No or Yes.</summary>
        YesNo,
        /// <summary>A page-fixed time of day, as minutes past midnight; 0, which is midnight itself, is empty.</summary>
        Time,
        /// <summary>A day and month, as a month-day number, such as Dec 20 coming out as 1220.</summary>
        Day,
    }

    /// <summary>One row: its key, its label, what kind of value it holds, and the section it is shown under.</summary>
    public sealed record Spec(string Key, string Name, RowKind Kind, string Group);
}
