using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The booking drawer's repeat pattern, and how it ends.
///
/// A repeat is one week, two, three or four; which days of that week the shift comes up on; how it ends;
/// and, as a plain sentence, what that adds up to (<see cref="SeriesRules"/>). A kind that does not repeat
/// has its pattern dropped before it is sent.
/// </summary>
public static class DrawerRepeats
{
    /// <summary>How a repeat ends.</summary>
    public enum Ending { Never, ThisShift, OnDate, AfterCount }

    /// <summary>The days of a week, in this product's order (a week here starts on a Monday).</summary>
    public static readonly IReadOnlyList<DayOfWeek> Week = [
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
        DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];

    /// <summary>The words every surface puts on a number of weeks, in the order they are offered.</summary>
    public static readonly IReadOnlyList<(int Weeks, string Label)> Choices = [
        (0, "Does not repeat"), (1, "Every week"), (2, "Every 2 weeks"), (3, "Every 3 weeks"), (4, "Every 4 weeks"),
    ];

    /// <summary>
    /// Whether the drawer should put the repeat choice in front of its reader: always for an edit of the
    /// whole series; otherwise for a new shift or one that may repeat, of a kind that can.
    /// </summary>
    public static bool Offered(bool isNew, bool mayRepeat, ApptEditScope scope, ApptKindDto? kind) =>
        scope == ApptEditScope.AllEvents || ((isNew || mayRepeat) && (kind?.CanRepeat ?? true));

    /// <summary>
    /// Drops the repeat from a shift being booked when its kind will not repeat, and says whether it did.
    /// A series, an edit of the whole series, or a shift with no pattern is left alone.
    /// </summary>
    public static bool DropIfCannot(ApptBookRequest b, ApptKindDto? kind, bool isSeries)
    {
        // A kind with no known CanRepeat counts as able to repeat, so the pattern stays when the
        // kind is not known.
        if (isSeries || b.Scope == ApptEditScope.AllEvents || b.Recurrence is null || (kind?.CanRepeat ?? true))
            return false;

        // The request is changed in place; the true result lets the caller show CannotWords.
        b.Recurrence = null;
        return true;
    }

    /// <summary>The English reason, for the note that says so.</summary>
    public static string CannotWords(ApptKindDto kind) =>
        $"{kind.Name} does not repeat: it is booked one shift at a time.";

    /// <summary>
    /// Whether the drawer can show this repeat: none, or a weekly one of every one to four weeks.
    /// </summary>
    public static bool Drawable(ApptRecurrenceDto? r) =>
        r is null || (r.RuleType == SeriesRuleType.Weekly && r.Interval is >= 1 and <= 4);

    /// <summary>A weekly pattern on the days this shift starts on: what choosing a number of weeks turns on.</summary>
    public static ApptRecurrenceDto Weekly(int weeks, DateTime start) => new()
    {
        RuleType = SeriesRuleType.Weekly, Interval = Math.Clamp(weeks, 1, 4), WeekDays = SeriesRules.Bit(start.DayOfWeek),
    };

    /// <summary>Whether the pattern comes up on a day.</summary>
    public static bool On(ApptRecurrenceDto r, DayOfWeek day) => (r.WeekDays & SeriesRules.Bit(day)) != 0;

    /// <summary>Toggle one day on the pattern; never leaves a weekly pattern with no day at all.</summary>
    public static void Toggle(ApptRecurrenceDto r, DayOfWeek day)
    {
        var bit = SeriesRules.Bit(day);
        // XOR flips only this day's bit, so Monday|Wednesday toggled on Wednesday leaves Monday.
        var flipped = (byte)(r.WeekDays ^ bit);
        // Turning off the last day would give 0, so the change is dropped and the pattern keeps
        // its one day.
        if (flipped != 0) r.WeekDays = flipped;
    }

    /// <summary>Two spellings of a day the design needs (the seven-day picker wants three letters; speech the word).</summary>
    public static (string Short, string Full) DayWords(DayOfWeek d) =>
        (d.ToString()[..3], d.ToString());

    /// <summary>The pattern in one line (<see cref="SeriesRules.Describe"/>).</summary>
    public static string Describe(ApptRecurrenceDto r, DateTime anchor) =>
        SeriesRules.Describe(new ApptSeriesVersion
        {
            RuleType = r.RuleType, Interval = (short)Math.Max(1, r.Interval), WeekDays = r.WeekDays,
            DayOfMonth = r.DayOfMonth, WeekOfMonth = r.WeekOfMonth, Month = r.Month, AnchorDate = anchor.Date,
        });

    /// <summary>How a repeat ends, in the order the drawer offers it. A new shift is not offered to be the last.</summary>
    public static IReadOnlyList<(Ending Ending, string Label)> Endings(bool isNew, string noun = "shift") => isNew
        ? [(Ending.Never, "Keeps going"), (Ending.OnDate, "On a date"), (Ending.AfterCount, Of("After a number of shifts", noun))]
        : [(Ending.Never, "Keeps going"), (Ending.ThisShift, Of("This is the last shift", noun)), (Ending.OnDate, "On a date"), (Ending.AfterCount, Of("After a number of shifts", noun))];

    /// <summary>The words as they are for <c>"shift"</c>, or with another noun in its place.</summary>
    private static string Of(string words, string noun) =>
        noun == "shift" ? words : words.Replace("shift", noun, StringComparison.Ordinal);

    /// <summary>
    /// How a repeat ends, read off the pattern; an end date on the day of <paramref name="thisShift"/>
    /// makes that shift the last.
    /// </summary>
    public static Ending EndingOf(ApptRecurrenceDto r, DateTime? thisShift = null)
    {
        // A count wins over an end date if both are set; SetEnding keeps them from being set
        // together.
        if (r.Count is not null) return Ending.AfterCount;
        if (r.EndDate is not { } end) return Ending.Never;
        // Only an end on the same calendar day as this shift makes it the last; without a shift
        // the end reads as a date.
        return thisShift is not { } t || end.Date != t.Date ? Ending.OnDate : Ending.ThisShift;
    }

    /// <summary>
    /// Put one ending on the pattern, clearing the other (so switching between them in the drawer never
    /// leaves both set). A <see cref="Ending.ThisShift"/> end names the shift being edited as the last.
    /// </summary>
    public static void SetEnding(ApptRecurrenceDto r, Ending ending, DateTime start)
    {
        switch (ending)
        {
            case Ending.Never:
                r.EndDate = null; r.Count = null;
                break;
            case Ending.ThisShift:
                // The end date is the shift's own day, so EndingOf reads it back as ThisShift for
                // that shift.
                r.Count = null; r.EndDate = start.Date;
                break;
            case Ending.OnDate:
                r.Count = null;
                // An end on the shift's own day would read as ThisShift, so it is moved to a month
                // on, e.g. 3 Mar gives 3 Apr.
                if (r.EndDate is not { } end || end.Date == start.Date)
                    r.EndDate = start.Date.AddMonths(1);
                break;
            default:
                r.EndDate = null;
                // An existing count is kept when switching back, and 10 is offered only when none
                // is set.
                r.Count ??= 10;
                break;
        }
    }

    /// <summary>The ending as a sentence the reader can check.</summary>
    public static string EndingLine(ApptRecurrenceDto r, DateTime? thisShift, string noun = "shift") => EndingOf(r, thisShift) switch
    {
        Ending.ThisShift => $"{thisShift!.Value.ToString("ddd d MMM", RosterView.En)} is the last {noun}; none after it.",
        Ending.OnDate    => $"The last {noun} is on or before {r.EndDate!.Value.ToString("ddd d MMM yyyy", RosterView.En)}.",
        Ending.AfterCount => $"It ends after {r.Count} {noun}{(r.Count == 1 ? "" : "s")}.",
        _                => $"It keeps going until someone ends it.",
    };
}
