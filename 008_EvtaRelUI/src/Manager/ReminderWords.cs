using Raldalio.Application.DTOs.Manager;
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Users;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The words Reminders shows, and the choices they offer, in one place so the page
/// does not repeat a date rule or a by-hand ordinal. The date rules themselves live in
/// ReminderRules; what is here is the words and the little conveniences
/// (tomorrow at nine, this week, this month).
/// </summary>
public static class ReminderWords
{
    public const string Title = "Your reminders";
    public const string Empty = "Nothing on your list.";
    public const string NoDate = "No date";
    public const int SearchFrom = 6;
    public const string SearchNone = "Nothing on your list has those words.";
    public const string StillNeed = "Still need this?";
    public const string MustDoWord = "Must be done on the day";

    /// <summary>The toast's close button title: closing it does not clear the reminder.</summary>
    public const string ToastCloseTitle = "Close. It stays on your reminders list until it is done or snoozed.";

    /// <summary>The group summary speaks when more than this many reminders are due at once.</summary>
    public const int BatchRows = 6;

    /// <summary>The group summary's headline button: snooze every one of them to tomorrow at its own time.</summary>
    public const string BatchSnoozeAll = "Snooze all";
    /// <summary>
    /// The footnote explains what Snooze all does, and "its own time" is the clock each reminder
    /// already had.
    /// </summary>
    public const string BatchFoot = "Snooze all brings each one back tomorrow at its own time.";
    public const string BatchSnoozeThese = "Snooze these";
    public const string BatchShow = "Show";
    public const string BatchHide = "Hide";

    /// <summary>What sits between a person and their tab in a link's label — "Person › Tab".</summary>
    public const string TabSeparator = " › ";


    // ---- the toast ------------------------------------------------------------------

    /// <summary>Where the toast sits when the system has not chosen one. Bottom centre. The options
    /// themselves are PopUpPlaces', shared with every other toast, not redefined here.</summary>
    public const string ToastPlaceDefault = "bottom-centre";

    /// <summary>The places a toast can sit, in the order its settings offer them.</summary>
    public static IReadOnlyList<PopUpPlace> ToastPlaces => PopUpPlaces.All;

    /// <summary>Which place a toast sits in, read from where it was last set.</summary>
    public static string ToastPlaceKey(string? stored) => PopUpPlaces.Key(stored, ToastPlaceDefault);
    public static string ToastPlaceName(string key) => PopUpPlaces.Name(key, ToastPlaceDefault);

    // ---- what the page shows --------------------------------------------------------

    /// <summary>
    /// What the page shows for a search. Every word typed must appear, ignoring case, in the
    /// reminder's text or its link's label; close matches are not reached for.
    /// </summary>
    public static IReadOnlyList<PersonalReminderDto> Matching(IReadOnlyList<PersonalReminderDto> list, string query)
    {
        // An empty or punctuation-only query leaves the list as it was, the same instance, not a
        // copy.
        List<string> words = WordsOf(query, minLength: 1);
        if (words.Count == 0) return list;
        // The text and the link label are joined with a space, so a word cannot match across their
        // boundary.
        return list.Where(r => words.All(w =>
            (r.Text + " " + r.LinkLabel).Contains(w, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    /// <summary>
    /// Reminders that plainly say the same as what is being typed, for the notice that offers them
    /// instead of letting a repeat be typed again: at least two shared words of four letters
    /// or more, the closest first, at most three.
    /// </summary>
    public static IReadOnlyList<PersonalReminderDto> AlreadyHave(IReadOnlyList<PersonalReminderDto> list, string text)
    {
        List<string> words = WordsOf(text, minLength: 4);
        // A single long word is too weak a match, so fewer than two qualifying words offers
        // nothing.
        if (words.Count < 2) return [];
        return [.. list
            .Select(r => (r, shared: WordsOf(r.Text, 4).Intersect(words, StringComparer.OrdinalIgnoreCase).Count()))
            .Where(m => m.shared >= 2).OrderByDescending(m => m.shared).ThenBy(m => m.r.Id)
            .Take(3).Select(m => m.r)];
    }

    // The distinct words of a text, of at least the given length, ignoring case.
    private static List<string> WordsOf(string? text, int minLength) =>
        [.. System.Text.RegularExpressions.Regex.Split(text ?? string.Empty, @"[^\p{L}\p{N}]+")
            .Where(w => w.Length >= minLength).Distinct(StringComparer.OrdinalIgnoreCase)];

    /// <summary>
    /// The page's headline count, worded from how many reminders there are, with the number
    /// grouped the New Zealand way.
    /// </summary>
    public static string Sub(int count) => count switch
    {
        0 => "Nothing on your list",
        1 => "1 reminder, yours alone",
        _ => $"{count.ToString("N0", NzCulture.Nz)} reminders, yours alone",
    };

    /// <summary>A date as New Zealand writes it: "Wed 14 Jan".</summary>
    public static string Day(DateTime d) => d.ToString("ddd d MMM", NzCulture.Nz);

    /// <summary>A time of day as New Zealand writes it: "9:00am", never "09:00".</summary>
    public static string Clock(TimeSpan t)
    {
        // This is a 12-hour clock where midnight and noon read as 12. For example, 0:05 reads
        // "12:05am", 12:30 reads "12:30pm" and 13:05 reads "1:05pm".
        int h = t.Hours; int hour = h % 12 == 0 ? 12 : h % 12;
        return $"{hour}:{t.Minutes:00}{(h < 12 ? "am" : "pm")}";
    }

    /// <summary>Its time of day, or nothing when it cannot be read.</summary>
    public static TimeSpan? Time(PersonalReminderDto r) =>
        Raldalio.Core.Time.TimeFieldText.TryParse(r.DueTime, out TimeSpan t) ? t : null;

    /// <summary>
    /// The whole list, grouped Overdue / Today / No date / Upcoming, leaving out any group
    /// that is empty.
    ///
    /// Within a dated group the order is by date, then by time. An entry with a date but no
    /// time has no moment, so it sits with everything on that day but after the timed ones. The
    /// dateless group keeps the order they were put on the list, since none of them has anything
    /// else to be ordered by.
    /// </summary>
    public static IReadOnlyList<ReminderGroup> Groups(IEnumerable<PersonalReminderDto> list, DateTime today, int staleDays = 14)
    {
        // An entry with no readable time sorts as TimeSpan.MaxValue, so on any one day the timed
        // entries come first and the untimed ones after them.
        TimeSpan T(PersonalReminderDto r) => Time(r) ?? TimeSpan.MaxValue;
        var items = list.ToList();
        today = today.Date;
        // Overdue is ordered by date here; its time tiebreak is added where the group is built,
        // because ThenBy needs this ordered sequence.
        var overdue = items.Where(r => { var d = r.DueDate; return d.HasValue && d.Value.Date < today; }).OrderBy(r => r.DueDate);
        // Every dateless reminder is ordered by when it was added, with Id breaking ties. Both No
        // date and the stale rows in Today are taken from this one ordered list.
        var warn = items.Where(r => r.DueDate is null).OrderBy(r => r.AddedAt).ThenBy(r => r.Id).ToList();
        // Stale reminders are pulled out of the dateless list so they can be moved into Today and
        // asked about.
        var stale = warn.Where(r => IsStale(r, today, staleDays)).ToList();
        var groups = new List<ReminderGroup>();
        groups.Add(new ReminderGroup("Overdue", true, [.. overdue.ThenBy(T)]));
        // Today lists its stale reminders last — they want a decision.
        var todayRows = new List<PersonalReminderDto>();
        todayRows.AddRange(items.Where(r => r.DueDate is { } d && d.Date == today).OrderBy(T));
        // The stale rows go after the dated Today rows, so the decisions wait at the bottom of the
        // group.
        todayRows.AddRange(stale);
        groups.Add(new ReminderGroup("Today", false, todayRows));
        // Except drops the stale entries already placed in Today, so no dateless reminder shows in
        // both groups.
        groups.Add(new ReminderGroup(NoDate, false, [.. warn.Except(stale)]));
        groups.Add(new ReminderGroup("Upcoming", false, [.. items.Where(r => r.DueDate is { } d && d.Date > today).OrderBy(r => r.DueDate).ThenBy(T)]));
        // Empty groups are left out, so an empty list gives no groups at all rather than four
        // empty headings.
        return [.. groups.Where(g => g.Items.Count > 0)];
    }

    /// <summary>A reminder left alone for <paramref name="staleDays"/> — moved into Today and asked
    /// about.</summary>
    public static bool IsStale(PersonalReminderDto r, DateTime today, int staleDays) =>
        ReminderRules.IsStale(r.DueDate, r.AddedAt, today, staleDays);

    /// <summary>How long since the user put it down — for one with no due date.</summary>
    public static string AddedAgo(DateTime addedAt, DateTime today)
    {
        // Days are counted by ReminderRules. Zero and one get their own wording, and larger counts
        // are grouped in the NZ way, for example "1,200".
        int days = ReminderRules.DaysSinceAdded(addedAt, today);
        return days switch
        {
            0 => "Added today",
            1 => "Added 1 day ago",
            _ => "Added " + days.ToString("N0", NzCulture.Nz) + " days ago",
        };
    }

    /// <summary>What a snooze adds to the row's reading: nothing when it has not been snoozed,
    /// otherwise the date, and the time when it can be read, it was snoozed from.</summary>
    public static string Snoozed(PersonalReminderDto r)
    {
        // A reminder that is not marked snoozed adds nothing, even if a snoozed-from date is still
        // set.
        if (!r.Snoozed) return string.Empty;
        // A snooze with no from-date still says that it was snoozed, just without saying from
        // when.
        if (r.SnoozedFromDate is not { } date) return " · Snoozed";
        string time = Raldalio.Core.Time.TimeFieldText.TryParse(r.SnoozedFromTime, out TimeSpan t) ? " " + Clock(t) : string.Empty;
        return " · Snoozed from " + Day(date) + time;
    }

    /// <summary>What the row's right-hand reading says, and its tone — "Today 9:00am", "Was Wed 14 Jan · 2 days late",
    /// "Tomorrow", "Wed 14 Jan".
    ///
    /// The tone means something: "late" for what has lapsed, "now" for what is due now or has been left
    /// alone too long, and none for the rest.</summary>
    public static ReminderWhen When(PersonalReminderDto r, DateTime now, int staleDays = 14)
    {
        DateTime today = now.Date;
        if (r.DueDate is not { } due)
        {
            // No date: a reminder that has been left alone for a while becomes a question;
            // until then, only how long it has sat on the list.
            return IsStale(r, today, staleDays)
                ? new(AddedAgo(r.AddedAt, today) + " · " + StillNeed, "now")
                : new(AddedAgo(r.AddedAt, today), null);
        }
        // The clock is added only when the due time can be read, and a time that cannot be read
        // leaves the reading dateless of clock.
        string clock = Time(r) is { } t ? " " + Clock(t) : string.Empty;
        string snoozed = Snoozed(r);
        // Only whole calendar days are counted, ignoring the time. For example, due 12 Jan with
        // today 14 Jan gives -2, which reads "2 days late".
        int days = (due.Date - today).Days;
        // Negating the count gives a positive number for the words, and only exactly one day late
        // takes the singular.
        if (days < 0) return new ReminderWhen("Was " + Day(due) + clock + " · " + -days + (days == -1 ? " day" : " days") + " late" + snoozed, "late");
        if (days == 0)
            return Time(r) is { } at && at <= now.TimeOfDay
                ? new("Due now · " + Clock(at) + snoozed, "now")
                : new((r.DueBy ? "By today" : "Today") + clock + snoozed, null);
        // A "By …" date later than today always names its day, even when it is tomorrow.
        if (r.DueBy) return new("By " + Day(due) + clock + snoozed, null); // the reading a "By …" date carries instead of Tomorrow
        return new((days == 1 ? "Tomorrow" : Day(due)) + clock + snoozed, null);
    }

    // ---- the date choice ------------------------------------------------------------

    /// <summary>
    /// The quick picks for when something is due. What "this week" and "this month" mean is
    /// <see cref="ReminderRules"/>'.
    /// </summary>
    public static IReadOnlyList<DuePick> DuePicks(DateTime today)
    {
        today = today.Date;
        return new[]
        {
            new DuePick("Today", today),
            new DuePick("Tomorrow", today.AddDays(1)),
            new DuePick("This week", ReminderRules.ThisWeek(today), By: true),
            new DuePick("Next week", today.AddDays(7)),
            new DuePick("This month", ReminderRules.ThisMonth(today), By: true),
            new DuePick(NoDate, null),
        };
    }

    /// <summary>
    /// A reminder whose moment has come: always when its date has gone; on the day,
    /// once its time is reached (or at once when it has no time).
    /// </summary>
    public static bool IsDueNow(PersonalReminderDto r, DateTime now) =>
        r.DueDate?.Date is { } date && (date < now.Date || (date == now.Date && (Time(r) ?? TimeSpan.Zero) <= now.TimeOfDay));

    /// <summary>Its moment on the clock, for ordering entries. One with no date has none of its own,
    /// so it sorts after anything dated.</summary>
    public static DateTime DueAt(PersonalReminderDto r) =>
        (r.DueDate?.Date ?? DateTime.MaxValue.Date) + (Time(r) ?? TimeSpan.Zero);

    /// <summary>What an overdue or due row is marked with.</summary>
    public static string DueWord(PersonalReminderDto r, DateTime today) =>
        r.DueDate is { } d && d.Date < today ? "Overdue" : Time(r) is not null ? "Due now" : "Due today";

    /// <summary>
    /// How often a reminder comes back, worded for the line above its text. A monthly
    /// one that records how many months says those.
    /// </summary>
    public static string RepeatWord(ReminderRepeat repeat, int? everyMonths = null) => repeat switch
    {
        ReminderRepeat.Monthly when ReminderRules.EveryMonths(repeat, everyMonths) is { } months => $"Repeats every {months} months",
        ReminderRepeat.Monthly => "Repeats monthly",
        ReminderRepeat.Daily => "Repeats daily",
        ReminderRepeat.Weekly => "Repeats weekly",
        ReminderRepeat.Fortnightly => "Repeats fortnightly",
        ReminderRepeat.FourWeekly => "Repeats every 4 weeks",
        ReminderRepeat.Quarterly => "Repeats every 3 months",
        ReminderRepeat.Yearly => "Repeats yearly",
        _ => string.Empty,
    };

    /// <summary>The repeat choices for a reminder's own date — worded from that date.</summary>
    public static IReadOnlyList<(ReminderRepeat Repeat, string Word)> RepeatChoices(DateTime date) => new[]
    {
        (ReminderRepeat.None, "Does not repeat"),
        (ReminderRepeat.Daily, "Daily"),
        (ReminderRepeat.Weekly, "Weekly on " + date.ToString("dddd", NzCulture.Nz)),
        (ReminderRepeat.Fortnightly, "Fortnightly on " + date.ToString("dddd", NzCulture.Nz)),
        (ReminderRepeat.FourWeekly, "Every 4 weeks"),
        (ReminderRepeat.Monthly, "Monthly on the " + Ordinal(date.Day)),
        (ReminderRepeat.Quarterly, "Every 3 months"),
        (ReminderRepeat.Yearly, "Yearly on " + date.ToString("d MMMM", NzCulture.Nz)),
    };

    /// <summary>The months each value stands for, for the page's every-N-months dropdown: one to twelve.</summary>
    public static IReadOnlyList<(int Months, string Word)> EveryMonthsChoices()
    {
        List<(int Months, string Word)> choices = [];
        // The range gives the values 1 to 12, and only 1 takes the singular wording.
        choices.AddRange(Enumerable.Range(1, 12).Select(n => (n, n == 1 ? "Every month" : $"Every {n} months")));
        return [.. choices];
    }

    /// <summary>"1st / 2nd / 3rd / 4th / 11th / 21st / 22nd / 23rd / 24th …", for what a monthly
    /// repeat is worded by.</summary>
    public static string Ordinal(int n)
    {
        // 11, 12 and 13 take "th" despite their last digit, and so do 111 to 113. For example, 21
        // gives "21st" and 112 gives "112th".
        string suffix = n % 100 is > 10 and < 14 ? "th" : (n % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
        return n + suffix;
    }

    /// <summary>A linked record's place, worded — "Leave requests · Staff". A page's kind is left out.</summary>
    public static string LinkText(PersonalReminderDto r) =>
        "→ " + (r.LinkKind == "Page" || string.IsNullOrEmpty(r.LinkKind)
            ? r.LinkLabel
            : r.LinkLabel + " · " + r.LinkKind);

    /// <summary>Whether ticking it off rolls it to its next date or simply clears it — said on the
    /// button, because which one it is is the whole of the rule.</summary>
    public static string DoneTitle(PersonalReminderDto r) =>
        ReminderRules.Repeats(r.DueDate, r.Repeat)
            ? "Done — roll it to the next date"
            : "Done — clear it";

    // ---- snoozing -------------------------------------------------------------------

    /// <summary>
    /// The quick snooze choices, writing out each clock the same way the page writes its
    /// times. "In 1 hour" never runs past today: late in the evening it stops at 11:59pm.
    /// </summary>
    public static IReadOnlyList<SnoozeChoice> SnoozeChoices(DateTime now)
    {
        // This sum can go past 24 hours. For example, at 23:30 it is 24:30, and the line below
        // clamps it to 11:59pm on the same day.
        TimeSpan soon = now.TimeOfDay + TimeSpan.FromHours(1);
        TimeSpan last = new(23, 59, 0);
        // The clamp keeps "In 1 hour" on today's date, since the choice below always saves
        // now.Date.
        TimeSpan inAnHour = soon > last ? last : soon;
        TimeSpan nine = new(9, 0, 0);
        // Seconds and any fraction are dropped, so the clock the choice shows and the time it
        // saves are the same.
        TimeSpan clock = new(inAnHour.Hours, inAnHour.Minutes, 0);
        return new[]
        {
            new SnoozeChoice("In 1 hour", "Today " + Clock(clock), now.Date, clock),
            new SnoozeChoice("Tomorrow morning", Day(now.Date.AddDays(1)) + " " + Clock(nine), now.Date.AddDays(1), nine),
            new SnoozeChoice("Next week", Day(now.Date.AddDays(7)) + " " + Clock(nine), now.Date.AddDays(7), nine),
        };
    }

    /// <summary>
    /// The banner's snooze: the same choices, with "In 2 hours" after the first.
    /// </summary>
    public static IReadOnlyList<SnoozeChoice> QuickSnoozeChoices(DateTime now)
    {
        IReadOnlyList<SnoozeChoice> rest = SnoozeChoices(now);
        // Unlike "In 1 hour", two hours ahead is not clamped and can land on tomorrow. For
        // example, at 23:00 it gives 1:00am the next day, worded with that day's date.
        DateTime soon = now.AddHours(2);
        TimeSpan clock = new(soon.Hour, soon.Minute, 0);
        string when = (soon.Date == now.Date ? "Today " : Day(soon.Date) + " ") + Clock(clock);
        // The order is "In 1 hour", then "In 2 hours", then the rest in their own order.
        return new List<SnoozeChoice> { rest[0], new SnoozeChoice("In 2 hours", when, soon.Date, clock) }
            .Concat(rest.Skip(1)).ToList();
    }

    /// <summary>Snooze until a specific day, at 9am — the picker's own choice.</summary>
    public static SnoozeChoice SnoozeOn(DateTime day)
    {
        TimeSpan nine = new(9, 0, 0);
        return new("On " + Day(day.Date), Day(day.Date) + " " + Clock(nine), day.Date, nine);
    }

    // ---- what a row says back -------------------------------------------------------

    /// <summary>What ticking off a repeating reminder says it did — "Done. Back on Thu 15 Jan."</summary>
    public static string RolledFoot(DateTime next) => "Done. Back on " + Day(next) + ".";

    /// <summary>What ticking off a one-off reminder says it did.</summary>
    public static string ClearedFoot(string text) => "Cleared “" + text + "”.";

    /// <summary>What deleting a reminder says it did.</summary>
    public static string DeletedFoot(string text) => "Deleted “" + text + "”.";

    /// <summary>What keeping a reminder that was asked about says — and when it will be asked again.</summary>
    public static string KeptFoot(string text, int days) =>
        $"Kept “{text}”. Asking again in {days} {(days == 1 ? "day" : "days")}.";

    /// <summary>What a snooze says it did — "Snoozed to today 9:00am", "Snoozed to Thu 15 Jan 11:00am".</summary>
    public static string SnoozedFoot(DateTime date, TimeSpan time, DateTime today) =>
        "Snoozed to " + (date.Date == today ? "today" : Day(date)) + " " + Clock(time) + ".";

    /// <summary>The toast's kicker: how it is due, then when, then whether it has to be done on the day —
    /// "Overdue · Wed 14 Jan 9:00am · Must be done on the day".</summary>
    public static string ToastKicker(PersonalReminderDto r, DateTime today) =>
        string.Join(" · ", new[] { DueWord(r, today), DueMeta(r, today), r.MustDo ? MustDoWord : null }.Where(x => !string.IsNullOrEmpty(x)));

    /// <summary>When it is due, in the order a kicker reads — its clock, with the date before it only
    /// when the date has gone.</summary>
    private static string? DueMeta(PersonalReminderDto r, DateTime today)
    {
        string? at = Time(r) is { } clock ? Clock(clock) : null;
        // The date is put before the clock only when it has gone. Today's reminders show just the
        // clock, or nothing when they have no time.
        return r.DueDate?.Date is { } d && d < today
            ? Day(d) + (at is null ? "" : " " + at)
            : at;
    }

    /// <summary>Its Done button for the toast.</summary>
    public static string ToastDone(PersonalReminderDto r) =>
        ReminderRules.Repeats(r.DueDate, r.Repeat) ? "Done" : "Done, clear it";

    /// <summary>The toast's "N more due now" strip.</summary>
    public static string ToastMore(int others) => others <= 0 ? string.Empty : $"{others} more due now";

    /// <summary>The group summary's headline: how many reminders are due at once.</summary>
    public static string BatchTitle(int count) => count == 1 ? "1 reminder due" : $"{count} reminders due";

    /// <summary>
    /// This is the line for reminders beyond those listed in the group summary.
    /// </summary>
    public static string BatchMore(int more) => $"And {more} more, on your list";

    /// <summary>Tomorrow at the same clock — the group snooze's default for a reminder; 9am for
    /// one with no time.</summary>
    public static (DateTime day, TimeSpan time) SameTimeTomorrow(PersonalReminderDto r, DateTime today) =>
        (today.Date.AddDays(1), Time(r) ?? new TimeSpan(9, 0, 0));

    /// <summary>
    /// How the firing reminders split into the summary's two lines, each to be snoozed
    /// as a whole: anything lapsed on one, the rest on the other. Null when there are
    /// not more than <see cref="BatchRows"/>, or there is only one kind.
    /// </summary>
    public static IReadOnlyList<BatchGroup>? BatchGroups(IReadOnlyList<PersonalReminderDto> firing, DateTime today)
    {
        // The split is offered only when more than BatchRows fire at once. At BatchRows or fewer
        // there are no lines.
        if (firing.Count <= BatchRows) return null;
        List<PersonalReminderDto> late = [.. firing.Where(r => r.DueDate?.Date is { } d && d < today.Date)];
        // A reminder with no date compares as not earlier than today, so it falls into the Due
        // today line, not Overdue.
        List<PersonalReminderDto> dueToday = [.. firing.Where(r => !(r.DueDate?.Date < today.Date))];
        // When every firing reminder is of one kind, there is nothing to split, and null is
        // returned as for a small batch.
        return late.Count == 0 || dueToday.Count == 0 ? null :
        [
            new("late", "Overdue", late, true),
            new("today", "Due today", dueToday, false),
        ];
    }

    /// <summary>A row's second line: when it is due, and how many other reminders are waiting beside it.</summary>
    public static string BandMeta(PersonalReminderDto r, int others, DateTime today) =>
        string.Join(" · ", new[] { DueMeta(r, today), others > 0 ? $"{others} more" : null }.Where(x => !string.IsNullOrEmpty(x)));

    /// <summary>Its record, for saving it back — what the row says, in the shape the save reads.</summary>
    public static AddPersonalReminderRequest AsRequest(PersonalReminderDto r) => new()
    {
        Text = r.Text, AddedAt = r.AddedAt, DueDate = r.DueDate, DueBy = r.DueBy, DueTime = r.DueTime,
        Repeat = r.Repeat,
        RepeatMonths = ReminderRules.EveryMonths(r.Repeat, r.RepeatMonths) ?? (r.Repeat == ReminderRepeat.Monthly ? 1 : null),
        LinkRoute = r.LinkRoute, LinkLabel = r.LinkLabel, LinkKind = r.LinkKind,
        Urgent = r.Urgent, MustDo = r.MustDo, Snoozed = r.Snoozed, SnoozedFromDate = r.SnoozedFromDate, SnoozedFromTime = r.SnoozedFromTime,
    };

    /// <summary>
    /// A person's screen's own tabs, the ones a reminder can be
    /// sent to. "Client" and "Staff" are what a person is — what a link's
    /// <see cref="ReminderLink.Kind"/> records. Any other kind has none.
    /// </summary>
    public static IReadOnlyList<(string Tab, string Title)> ProfileTabs(string kind) => kind switch
    {
        "Client" => new[]
        {
            ("dashboard", "Dashboard"),
            ("information", "Information"), ("roster", "Roster"), ("services", "Services"),
            ("funding", "Funding"), ("health", "Health"), ("plan", "Plan"), ("forms", "Forms"),
            ("notes", "Notes"), ("history", "History"),
        },
        "Staff" => new[]
        {
            ("information", "Information"), ("roster", "Roster"), ("hr", "Human resources"),
            ("training", "Training"), ("payroll", "Payroll"), ("leave", "Leave balances"),
            ("supervisions", "Supervisions"), ("notes", "Notes"), ("journals", "Journals"),
            ("forms", "Forms"), ("history", "History"),
        },
        _ => Array.Empty<(string, string)>(),
    };

    /// <summary>Which tab a link lands on — whatever follows its
    /// route's "?tab=", or nothing when it has none.</summary>
    public static string? LinkTab(ReminderLink link)
    {
        // The match is ordinal and case-sensitive, so only "?tab=" written exactly like this
        // counts.
        int i = link.Route.IndexOf("?tab=", StringComparison.Ordinal);
        // Everything after "?tab=" is taken, including any later query parts.
        return i < 0 ? null : link.Route[(i + "?tab=".Length)..];
    }

    /// <summary>A link sent to a different one of a person's screens — the page rewrites both parts of
    /// the link together: its route's <c>?tab=</c> and its label's own "Person › Tab".
    /// A tab that is not one of this person's tabs is sent as the person's own screen with no tab.</summary>
    public static ReminderLink WithTab(ReminderLink link, string tab)
    {
        // The route is cut at its first '?', which drops any existing tab before the new one is
        // added.
        string route = link.Route.Split('?')[0];
        // Cutting at the separator keeps only the person's name, so an old "› Tab" is never
        // doubled.
        string person = link.Label.Split(TabSeparator)[0];
        // When no tab matches, FirstOrDefault gives a default tuple whose Title is null, which
        // sends the link to the person's own screen.
        string? title = ProfileTabs(link.Kind).FirstOrDefault(t => t.Tab == tab).Title;
        return title is null
            ? link with { Route = route, Label = person }
            : link with { Route = route + "?tab=" + tab, Label = person + TabSeparator + title };
    }

    /// <summary>Whether a link can be opened from here — it has a route, and when modules are known,
    /// the route guard lets it through.</summary>
    public static bool LinkOn(string route, Raldalio.Core.Modules.ModuleSet? modules,
        Raldalio.Core.Modules.ModuleLookups? owners = null) =>
        !string.IsNullOrWhiteSpace(route) && (modules is null || Raldalio.Client.Modules.ModuleRouteGuard.ForRoute(route, modules, false, owners) == Raldalio.Client.Modules.RouteAnswer.Ok);

    /// <summary>The pages of this install a reminder can be sent to — those of <see cref="Pages"/> whose
    /// route can be opened with these modules.</summary>
    public static IReadOnlyList<ReminderLink> PagesFor(Raldalio.Core.Modules.ModuleSet modules,
        Raldalio.Core.Modules.ModuleLookups? owners = null) =>
        [.. Pages.Where(p => LinkOn(p.Route, modules, owners))];

    /// <summary>
    /// The pages a reminder can be sent to, as search results. Pages are not records, so their
    /// <see cref="ReminderLink.Kind"/> is "Page". Some routes carry the tab they open on.
    /// </summary>
    public static readonly IReadOnlyList<ReminderLink> Pages = new[]
    {
        new ReminderLink("To do list", "Page", "/to-do-list"),
        new ReminderLink("Payments · Queue", "Page", "/payments?tab=queue"),
        new ReminderLink("Payments · Claim runs", "Page", "/payments?tab=generate"),
        new ReminderLink("Payments · Direct credits", "Page", "/payments?tab=credits"),
        new ReminderLink("Payments · Invoices", "Page", "/payments?tab=invoices"),
        new ReminderLink("Payroll", "Page", "/payroll"),
        new ReminderLink("Funding · Processed claims", "Page", "/funding?tab=claims"),
        new ReminderLink("Funding · Review", "Page", "/funding?tab=review"),
        new ReminderLink("Funding · Contractors", "Page", "/funding?tab=contractors"),
        new ReminderLink("Service agreements", "Page", "/agreements"),
        new ReminderLink("People", "Page", "/people"),
        new ReminderLink("Teams", "Page", "/teams"),
        new ReminderLink("Admin · Logins", "Page", "/admin?tab=logins"),
        new ReminderLink("Admin · Positions", "Page", "/admin?tab=positions"),
        new ReminderLink("Admin · Reference data", "Page", "/admin?tab=reference"),
    };
}
