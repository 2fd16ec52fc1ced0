using System.Globalization;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Core;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// Pure.
/// The phone leave form's wording and layout rules: what the request covers,
/// which types are offered, and how balances and shifts are read out. No
/// <c>Db</c>, no HTTP, no UI handle.
/// </summary>
public static class PfLeaveRules
{
    /// <summary>
    /// Said while the type or the dates are still missing.
    /// </summary>
    public const string WaitingWords =
        "Choose the leave type and the start and end dates to see the shifts this leave covers.";

    /// <summary>
    /// Said when the chosen type is no longer offered.
    /// </summary>
    public const string NotOfferedWords = "That leave type is not offered any more. Choose another type.";

    /// <summary>
    /// Said when the preview could not be read for the form.
    /// </summary>
    public const string NoPreviewWords = "The shifts this leave covers could not be read for this form.";

    /// <summary>
    /// Said when the answers could not be kept, so no preview was read.
    /// </summary>
    public const string NotKeptWords =
        "Your answers could not be kept just now, so the shifts were not read. They are read again when you next change the type or the dates.";

    /// <summary>
    /// Said when the leave draws on no balance.
    /// </summary>
    public const string NoBalanceWords = "This type of leave does not use a leave balance.";

    /// <summary>
    /// Shown beside the whole-day choice.
    /// </summary>
    public const string EntireDayHelp =
        "No start or end time: the leave covers the whole of each day.";

    /// <summary>
    /// Said when the request is not complete enough to preview.
    /// </summary>
    public const string IncompleteWords =
        "Choose the leave type and the dates to see the days this leave covers.";

    /// <summary>"Choose for each shift before you approve."</summary>
    public const string ChooseWords = "Choose for each shift before you approve.";

    /// <summary>
    /// The span answer key that marks a split shift.
    /// </summary>
    public const string SplitKey = "split";

    /// <summary>
    /// The span answer key that marks whole days. Whole reads it first.
    /// </summary>
    public const string WholeKey = "whole";

    /// <summary>
    /// The hint on a shift that may be split, shown to the worker on their own
    /// leave.
    /// </summary>
    public const string KeptIfSplitWords =
        "if your manager splits the shift";

    /// <summary>
    /// Whether the preview names no balance the leave draws on.
    /// </summary>
    public static bool SaysNoBalance(LeavePreviewDto p)
        => !p.Incomplete && p.Balance == null && !p.Taken;

    /// <summary>
    /// True for the leave type.
    /// </summary>
    public static bool IsLeave(string? typeKey)
        => string.Equals(typeKey, "leave", StringComparison.Ordinal);

    /// <summary>
    /// Whether a draft answer feeds what shifts the leave covers and what it
    /// opens.
    /// </summary>
    public static bool Feeds(string key)
        => key is "type" or "start" or "end"
            || FeedsRework(key);

    /// <summary>Whether the field is one of the form's computed parts.</summary>
    public static bool IsPart(string key) => key is "shifts" or "bal";

    /// <summary>Whether the field is the start or the end of the leave.</summary>
    public static bool IsWhen(string key) => key is "start" or "end";

    /// <summary>Whether a form in this state still shows the live preview.</summary>
    public static bool Previews(FormRecordState state)
        => state is FormRecordState.Draft or FormRecordState.Submitted;

    /// <summary>Whether a form in this state reads a preview at all.</summary>
    public static bool Reads(FormRecordState state)
        => Previews(state) || state is FormRecordState.Approved or FormRecordState.Declined;

    /// <summary>
    /// Once the form is past draft or submitted, the preview still shows, but only when the leave
    /// has been taken.
    /// </summary>
    public static bool Shows(FormRecordState state, LeavePreviewDto? preview)
        => Previews(state) || preview is { Taken: true };

    /// <summary>The waiting words while the request is not complete, else null.</summary>
    public static string? WaitingFor(IReadOnlyDictionary<string, FormValue> answers)
        => LeaveRequestRules.AskOf(answers).Complete ? null : WaitingWords;

    /// <summary>
    /// The form's own preview is used except while its author is still writing an unsent form.
    /// </summary>
    public static bool UsesFormPreview(bool authorWriting, DateTime? submittedAt)
        => !authorWriting || submittedAt.HasValue;

    /// <summary>
    /// Whether the leave is given as whole days: a start date with no time on
    /// either end.
    /// </summary>
    public static bool EntireDay(IReadOnlyDictionary<string, FormValue> answers)
    {
        // Either end may be unanswered. A missing end counts as having no time.
        var start = answers.GetValueOrDefault("start");
        var end = answers.GetValueOrDefault("end");
        // Needs a start date as well. With the times blank but no start date, this is false.
        return start?.Date is not null && string.IsNullOrEmpty(start.Time)
               && string.IsNullOrEmpty(end?.Time);
    }

    /// <summary>
    /// The answers to change when whole days are switched on: each end that
    /// holds a time has it cleared.
    /// </summary>
    public static IReadOnlyList<(string Key, FormValue Value)> EntireDayChanges(
        IReadOnlyDictionary<string, FormValue> answers, bool on)
    {
        // Switching whole days off changes nothing. Any times stay as they were.
        if (!on) return [];

        var changes = new List<(string Key, FormValue Value)>();
        foreach (var key in new[] { "start", "end" })
        {
            var value = answers.GetValueOrDefault(key);
            // Only ends that hold a time are changed, so an end already without a time produces no
            // change.
            if (value is { Time.Length: > 0 })
                changes.Add((key, PfValues.Time(value, null)));
        }

        return changes;
    }

    /// <summary>
    /// Covering shifts read as information, and kept or worked ones as fine. Any other way of
    /// taking a shift gets no tone.
    /// </summary>
    public static string? Tone(LeaveFormRules.ShiftTake how) => how switch
    {
        LeaveFormRules.ShiftTake.Covering => "info",
        LeaveFormRules.ShiftTake.Keeps or LeaveFormRules.ShiftTake.Worked => "ok",
        _ => null,
    };

    public static string Hours(double hours)
    {
        var rounded = Math.Round(hours);
        // Within a hundredth of a whole number it is said as a whole. 7.996 reads "8 hours", 1.004
        // reads "1 hour", and 7.5 reads "7.5 hours", with at most two decimals.
        if (Math.Abs(hours - rounded) < 0.01)
        {
            return rounded == 1
                ? "1 hour"
                : rounded.ToString("0", CultureInfo.InvariantCulture) + " hours";
        }

        return hours.ToString("0.##", CultureInfo.InvariantCulture) + " hours";
    }

    public static string? Summary(LeavePreviewDto preview)
    {
        // No shifts means no summary at all. Shifts with zero hours say "no hours of leave"
        // instead of "0 hours".
        if (preview.Shifts.Count == 0) return null;
        // "1 shift" and "3 shifts": the count decides singular or plural.
        var shifts = preview.Shifts.Count == 1 ? "1 shift" : $"{preview.Shifts.Count} shifts";
        return preview.Hours > 0
            ? shifts + " · " + Hours(preview.Hours) + " of leave"
            : shifts + " · no hours of leave";
    }

    /// <summary>
    /// The kind is added only when it holds more than blanks.
    /// </summary>
    public static string ShiftLine(LeavePreviewShiftDto shift)
        => string.IsNullOrWhiteSpace(shift.Kind) ? shift.When : shift.When + " · " + shift.Kind;

    /// <summary>The preview's shifts in time order, grouped by day.</summary>
    public static IReadOnlyList<(string Day, IReadOnlyList<LeavePreviewShiftDto> Shifts)> Days(LeavePreviewDto preview)
        => preview.Shifts.OrderBy(s => s.Start)
            .GroupBy(s => s.Start.Date)
            .Select(g => (BlockRules.DayWords(g.Key), (IReadOnlyList<LeavePreviewShiftDto>)g.ToList()))
            .ToList();

    public static string Times(LeavePreviewShiftDto shift) => BlockRules.Span(shift.Start, shift.End);

    /// <summary>
    /// Null whenever there is no summary, so no line points at an empty list.
    /// </summary>
    public static string? ShownAboveLine(LeavePreviewDto preview)
    {
        var summary = Summary(preview);
        return summary == null ? null : summary + ", shown above";
    }

    /// <summary>
    /// Whether a draft answer changes a part of what the form says: for
    /// whom, the person, what they are offering and what they want in
    /// return.
    /// </summary>
    public static bool FeedsRework(string key)
        => key is "for" or "rel" or "person"
            or "atwork" or "span" or "over"
            or "matwork" or "injured" or "firstweek";

    /// <summary>
    /// Whether a named part is the report part.
    /// </summary>
    public static bool IsReportPart(string key) => key == "report";

    /// <summary>
    /// Whether a draft field is hidden while a form is still being written:
    /// who the leave is for, the person and how are hidden unless the preview
    /// lets the writer file for others. On a form without leave data this
    /// hides nothing.
    /// </summary>
    public static bool HiddenWhileWriting(string key, PfLeave? leave)
        => leave is not null
            && key is "for" or "person" or "how"
            && leave.Preview is not { CanFileForOthers: true };

    /// <summary>
    /// Whether the form takes whole days. An answer of <see cref="WholeKey"/>
    /// wins; otherwise the form is whole when both clocks are left out, which
    /// is how forms drafted before this question read as saved.
    /// </summary>
    public static bool Whole(IReadOnlyDictionary<string, FormValue> answers)
    {
        var chosen = answers.GetValueOrDefault("span")
            ?.Keys.FirstOrDefault();
        // An explicit "span" answer decides. Only when it is absent, or is some other key, do the
        // clocks decide.
        if (chosen == WholeKey) return true;
        if (chosen == "part") return false;
        // With no span answer and no time on either end, the form reads as whole days.
        return string.IsNullOrEmpty(answers.GetValueOrDefault("start")?.Time)
               && string.IsNullOrEmpty(answers.GetValueOrDefault("end")?.Time);
    }

    /// <summary>
    /// The balance a chosen option names.
    /// </summary>
    public static LeaveBalanceType? BalanceOf(string optionKey)
        => int.TryParse(optionKey, NumberStyles.None, CultureInfo.InvariantCulture, out var code)
            ? code switch
            {
                1 => LeaveBalanceType.AL4W,
                2 => LeaveBalanceType.SICK,
                7 => LeaveBalanceType.ALTHOL,
                _ => (LeaveBalanceType?)null,
            }
            : null;

    /// <summary>
    /// The hint a type of leave with no balance of its own is offered under.
    /// </summary>
    public static string? HintOf(string optionKey)
        => int.TryParse(optionKey, NumberStyles.None, CultureInfo.InvariantCulture, out var code)
            ? code switch
            {
                3 => "3 days or 1 day, by who it was",
                4 => "Your birthday off",
                5 => "Time off without pay",
                6 => "Opens no cover: shifts come off the roster",
                9 => "Sick with no sick leave left",
                10 => "Bereavement without pay",
                11 => "An injury, at work or outside it",
                12 => "Called for jury service",
                _ => null,
            }
            : null;

    /// <summary>
    /// The options the form may be changed to with <paramref name="picked"/>
    /// as the answers stand. Lieu time is offered only where it is already
    /// picked.
    /// </summary>
    public static IReadOnlyList<FormOptionDef> Offered(
        IReadOnlyList<FormOptionDef> options, IReadOnlyCollection<string> picked)
    {
        // Lieu time is option key "8". It stays in the list only when it is already among the
        // picked answers.
        var lieu = 8.ToString(CultureInfo.InvariantCulture);
        return options.Where(o => o.Key != lieu || picked.Contains(o.Key)).ToList();
    }

    /// <summary>
    /// Splits the finder's options into the types of leave (each with the
    /// hint naming its balance), the types without one of their own, and the
    /// hints by option.
    /// </summary>
    public static (IReadOnlyList<FormOptionDef> Leaves, IReadOnlyList<FormOptionDef> Choose,
        IReadOnlyDictionary<string, string> Hints) TypeGroups(
        IReadOnlyList<FormOptionDef> options, IReadOnlyList<MyLeaveBalanceDto>? balances)
    {
        var hints = new Dictionary<string, string>(StringComparer.Ordinal);
        var typed = new List<FormOptionDef>();
        var cover = new List<FormOptionDef>();
        foreach (var option in options)
        {
            // Options whose key names a balance go with the leave types. Every other option,
            // including unknown keys, goes with the choices.
            if (BalanceOf(option.Key) is { } type)
            {
                typed.Add(option);
                // Null balances means none were given, so typed options get no hint at all. A
                // given list that lacks the type says "No balance held".
                var held = balances?.FirstOrDefault(b => b.Type == type);
                if (held is not null) hints[option.Key] = LeftWords(held);
                else if (balances is not null) hints[option.Key] = "No balance held";
            }
            else
            {
                cover.Add(option);
                // A choice gets a hint only when its key is one HintOf knows.
                if (HintOf(option.Key) is { } hint) hints[option.Key] = hint;
            }
        }

        return (typed, cover, hints);
    }

    public static string PartWhen(LeavePreviewPartDto part)
    {
        // A part's end is exclusive, so the minute before it gives the last day covered. A part
        // from Monday 00:00 to Tuesday 00:00 reads as Monday alone, not "Monday to Tuesday".
        var last = part.End.AddMinutes(-1);
        return last.Date <= part.Start.Date
            ? BlockRules.DayWords(part.Start)
            : $"{BlockRules.DayWords(part.Start)} to {BlockRules.DayWords(last)}";
    }

    /// <summary>
    /// Words that only repeat the type name, ignoring case and outer spaces, are not shown again.
    /// </summary>
    public static string? PartNote(LeavePreviewPartDto part)
        => string.IsNullOrWhiteSpace(part.Words)
           || string.Equals(part.Words.Trim(), part.TypeName.Trim(), StringComparison.OrdinalIgnoreCase)
            ? null
            : part.Words;

    /// <summary>
    /// A named worker other than the viewer gets their name. Otherwise, even for someone else with
    /// no name known, it reads as the viewer's own.
    /// </summary>
    public static string BalancesGroupWords(LeavePreviewDto? preview)
        => preview is not null && !preview.Mine && !string.IsNullOrEmpty(preview.WorkerName)
            ? "From " + preview.WorkerName + "’s balances"
            : "From your balances";

    /// <summary>
    /// Only a form for another named worker gets this title.
    /// </summary>
    public static string? ForSomeoneElseTitle(LeavePreviewDto? preview)
        => preview is not null && !preview.Mine && !string.IsNullOrEmpty(preview.WorkerName)
            ? "Leave for " + preview.WorkerName + ", not sent yet"
            : null;

    /// <summary>A worker's balance in wording: what is left, or, once taken
    /// further than they are entitled, what is over and paid as unpaid
    /// leave.</summary>
    public static string LeftWords(MyLeaveBalanceDto b)
    {
        // Rounds to cents first, so a tiny negative left over from arithmetic (such as -0.004)
        // still reads as none left, not as over. Max keeps it from printing as a negative zero.
        if (Math.Round(b.Left, 2) >= 0)
        {
            return LeaveRequestRules.BalanceWords(b.Type, Math.Max(0, b.Left)) + " left";
        }

        // Left is below zero here, so it is negated to say how much is over.
        return LeaveRequestRules.BalanceWords(b.Type, -b.Left)
               + " over, paid as unpaid leave";
    }

    /// <summary>
    /// Whether the leave runs past a fortnight.
    /// </summary>
    public static bool Long(LeavePreviewDto preview) => preview.End - preview.Start > TimeSpan.FromDays(14);

    /// <summary>
    /// Kind is one of "out", "hol", "leave" or "off". Hours are non-zero only on "leave" days.
    /// </summary>
    public sealed record WeekDay(DateTime Day, string Kind, double Hours);

    /// <summary>
    /// Part is null when no shift that week carries a part statement.
    /// </summary>
    public sealed record WeekLine(string Label, IReadOnlyList<WeekDay> Days, double Hours, string? Part);

    /// <summary>
    /// The leave as calendar weeks, Monday first, one line per week the leave
    /// runs through. Days outside the leave are marked so the line still reads
    /// as a week.
    /// </summary>
    public static IReadOnlyList<WeekLine> Weeks(LeavePreviewDto preview)
    {
        var from = preview.Start.Date;
        // Steps back to the Monday of the start's week. DayOfWeek counts Sunday as 0, so adding 6
        // mod 7 gives days since Monday: Sunday goes back 6, Wednesday back 2, Monday back 0.
        var monday = from.AddDays(-(((int)from.DayOfWeek + 6) % 7));
        // A leave that ends exactly at midnight does not touch that day, so the last day is the
        // one before. A leave ending Thursday 00:00 lasts to Wednesday; one ending Thursday 13:00
        // lasts to Thursday.
        var last = preview.End.TimeOfDay == TimeSpan.Zero ? preview.End.Date.AddDays(-1) : preview.End.Date;
        var holidays = preview.Holidays.Select(h => h.Date).ToHashSet();
        var byDay = preview.Shifts.GroupBy(s => s.Start.Date)
            .ToDictionary(g => g.Key, g => g.ToList());

        var weeks = new List<WeekLine>();
        // One line per week whose Monday is on or before the last day. The loop ends once a whole
        // week starts after the leave.
        for (var w = monday; w <= last; w = w.AddDays(7))
        {
            var days = new List<WeekDay>();
            var statements = new HashSet<string>(System.StringComparer.Ordinal);
            for (var d = w; d < w.AddDays(7); d = d.AddDays(1))
            {
                // Days of the first and last weeks that fall outside the leave are padded as
                // "out", so each line still holds seven days.
                if (d < preview.Start.Date || d > last) days.Add(new WeekDay(d, "out", 0));
                else if (holidays.Contains(d)) days.Add(new WeekDay(d, "hol", 0));
                else
                {
                    var shifts = byDay.GetValueOrDefault(d) ?? [];
                    // Hours the worker keeps on a split shift are not leave, so they are left out
                    // of the day's total.
                    var taken = shifts.Where(s => s.How != LeaveFormRules.ShiftTake.Keeps)
                        .Sum(s => s.Hours);
                    // Each distinct part statement is named once per week, in the order first met.
                    // They are joined with ", then" below.
                    foreach (var shift in shifts)
                        if (shift.Part is { } s) statements.Add(s);
                    // A day inside the leave with no hours taken reads as "off", not as leave.
                    days.Add(new WeekDay(d, taken > 0 ? "leave" : "off", taken));
                }
            }

            // Labelled by the week's Monday in the NZ culture, and totalled over all seven days.
            // Padded and holiday days add 0.
            weeks.Add(new WeekLine(
                w.ToString("ddd d MMM", NzCulture.Nz),
                days,
                days.Sum(x => x.Hours),
                statements.Count == 0 ? null : string.Join(", then ", statements)));
        }

        return weeks;
    }

    /// <summary>
    /// The first letter of the NZ short day name.
    /// </summary>
    public static string Letter(DateTime day) => day.ToString("ddd", NzCulture.Nz)[..1];

    /// <summary>
    /// Any kind other than the three named reads as outside the leave.
    /// </summary>
    public static string DayLabel(WeekDay d) => d.Kind switch
    {
        "leave" => BlockRules.DayWords(d.Day) + ", leave, " + Hours(d.Hours),
        "hol" => BlockRules.DayWords(d.Day) + ", public holiday, not leave",
        "off" => BlockRules.DayWords(d.Day) + ", nothing taken",
        _ => BlockRules.DayWords(d.Day) + ", outside the leave",
    };

    /// <summary>
    /// The public holidays inside the requested span, named once: they are not
    /// leave.
    /// </summary>
    public static string? HolidaysLine(LeavePreviewDto preview) => preview.Holidays.Count switch
    {
        0 => null,
        1 => BlockRules.DayWords(preview.Holidays[0]) + " is a public holiday, not leave.",
        _ => string.Join(", ", preview.Holidays.Select(BlockRules.DayWords)) + " are public holidays, not leave.",
    };

    /// <summary>
    /// What a balance holds, as the share of it each part takes: the hours
    /// already booked awaiting approval, then what is left.
    /// </summary>
    public static IReadOnlyList<MeterPiece> Meter(MyLeaveBalanceDto b)
        => Pieces(("booked", b.Pending), ("left", b.Left));

    /// <summary>The same split for a balance the request would draw on: what
    /// is booked awaiting approval, what this request takes from what was
    /// available, what is short, and what is left after.</summary>
    public static IReadOnlyList<MeterPiece> Meter(LeaveBalanceAfterDto b)
    {
        // What this request takes is split at what was available. Available 8 and spent 12 give
        // "this" 8 and "short" 4. A negative available counts as 0, so the whole request shows as
        // short.
        var available = Math.Max(0, b.Available);
        return Pieces(("booked", b.Pending),
            ("this", Math.Min(b.Spent, available)),
            ("short", Math.Max(0, b.Spent - available)),
            ("left", Math.Max(0, b.After)));
    }

    private static IReadOnlyList<MeterPiece> Pieces(params (string Kind, double Amount)[] parts)
    {
        // Shares are out of the positive amounts only. Zero or negative parts add nothing and are
        // dropped. Booked 10 and left 30 give 25% and 75%. With nothing positive there are no
        // pieces.
        var total = parts.Sum(p => Math.Max(0, p.Amount));
        return total <= 0
            ? new List<MeterPiece>()
            : parts.Where(p => p.Amount > 0)
                .Select(p => new MeterPiece(p.Kind, Math.Round(p.Amount / total * 100, 1))).ToList();
    }

    /// <summary>
    /// Share is a percentage of the meter, rounded to one decimal.
    /// </summary>
    public sealed record MeterPiece(string Kind, double Share);

    /// <summary>
    /// Invariant culture keeps a point, not a comma, as the decimal mark.
    /// </summary>
    public static string Width(MeterPiece piece)
        => piece.Share.ToString("0.#", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// What a balance holds after the request, in wording: what is left, or
    /// what is short.
    /// </summary>
    public static string AfterWords(LeaveBalanceAfterDto b)
        => b.Short
            ? LeaveRequestRules.BalanceWords(b.Type, Math.Abs(b.After)) + " short"
            : LeaveRequestRules.BalanceWords(b.Type, Math.Max(0, b.After)) + " left";

    /// <summary>
    /// Whose leave the preview is about: the worker's own, or the person filed
    /// for.
    /// </summary>
    public static string WhoseWords(LeavePreviewDto preview)
        => !preview.Mine && !string.IsNullOrWhiteSpace(preview.WorkerName)
            ? preview.WorkerName + "’s leave"
            : "Your leave";

    /// <summary>The row's amount, signed for what the row did to the balance.</summary>
    public static string LedgerAmount(LeaveLedgerLineDto line, LeaveBalanceType type)
        => line.Kind switch
        {
            LedgerKind.Less => "− " + LeaveRequestRules.BalanceWords(type, Math.Abs(line.Amount)),
            LedgerKind.More => "+ " + LeaveRequestRules.BalanceWords(type, Math.Abs(line.Amount)),
            _ => LeaveRequestRules.BalanceWords(type, line.Amount),
        };

    /// <summary>
    /// The shifts the leave touches only in part. Empty when the leave covers
    /// whole shifts.
    /// </summary>
    public static IReadOnlyList<LeavePreviewShiftDto> CoveredInPart(LeavePreviewDto? preview)
        => preview?.Shifts.Where(s => s.Split).ToList() ?? [];

    /// <summary>How the note counting them is worded.</summary>
    public static string CoveredInPartTitle(int count) => count == 1
        ? "1 shift is covered in part"
        : count + " shifts are covered in part";

    /// <summary>The shift's day and its own span.</summary>
    public static string ShiftWhen(LeavePreviewShiftDto s)
        => BlockRules.DayWords(s.ShiftStart) + " " + BlockRules.Span(s.ShiftStart, s.ShiftEnd);

    /// <summary>Everything the shift is, bar its span: its kind, its length,
    /// and whether the worker checked in.</summary>
    public static string? ShiftFacts(LeavePreviewShiftDto s)
        => string.Join(" · ", new[]
        {
            s.Kind,
            Hours((s.ShiftEnd - s.ShiftStart).TotalHours),
            s.CheckedIn ? "checked in" : null,
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>"Split at 8am and 1pm", the clock at which each cut falls
    /// inside the shift.</summary>
    public static string SplitLabel(LeavePreviewShiftDto s)
    {
        var cuts = new List<string>();
        // A cut only names a clock when it falls inside the shift. A cut on the shift's own start
        // or end is not a split point, so "Split at" may carry one clock or none.
        if (s.CutStart is { } cutStart && cutStart > s.ShiftStart) cuts.Add(BlockRules.Clock(cutStart.TimeOfDay));
        if (s.CutEnd is { } cutEnd && cutEnd < s.ShiftEnd) cuts.Add(BlockRules.Clock(cutEnd.TimeOfDay));
        return "Split at " + string.Join(" and ", cuts);
    }

    /// <summary>The pieces the worker keeps when the shift is partly leave;
    /// empty when the shift has no cut.</summary>
    public static IReadOnlyList<(DateTime Start, DateTime End)> Kept(LeavePreviewShiftDto s)
    {
        // Both cut ends must be set to work out the kept pieces. With either missing, nothing is
        // kept.
        if (s.CutStart is not { } cutStart || s.CutEnd is not { } cutEnd) return [];

        var kept = new List<(DateTime, DateTime)>();
        // The kept pieces are before the cut start and after the cut end. A cut from 11am to 3pm
        // on a 9am to 5pm shift keeps 9 to 11 and 3 to 5.
        if (cutStart > s.ShiftStart) kept.Add((s.ShiftStart, cutStart));
        if (cutEnd < s.ShiftEnd) kept.Add((cutEnd, s.ShiftEnd));
        return kept;
    }

    /// <summary>
    /// Only covering shifts open for cover. Every other way of taking a shift takes it off the
    /// roster.
    /// </summary>
    private static string TakeVerb(LeavePreviewShiftDto s) => s.How == LeaveFormRules.ShiftTake.Covering
        ? "opens for cover"
        : "comes off the roster";

    /// <summary>
    /// The split shift narrated: the part the worker keeps or worked, then
    /// what happens to the part the leave takes and its hours.
    /// </summary>
    public static string SplitNote(LeavePreviewShiftDto s, string firstName)
    {
        // The kept pieces come from the cut, so the narration relies on the cut ends being set.
        var kept = Kept(s);
        var where = string.Join(" and ", kept.Select(k => BlockRules.Span(k.Item1, k.Item2)));
        // The kept hours sum every kept piece. The two pieces above make 4 hours.
        var keeps = Hours(kept.Sum(k => (k.Item2 - k.Item1).TotalHours));
        // Once checked in, the kept part is worked time and is not counted in hours here.
        var said = s.CheckedIn
            ? firstName + " worked " + where + ", which is reviewed as usual."
            : $"{firstName} keeps {where} ({keeps}).";
        // The cut's span is what the leave takes, and its hours are the leave hours.
        return $"{said} {BlockRules.Span(s.CutStart!.Value, s.CutEnd!.Value)} {TakeVerb(s)}: {Hours((s.CutEnd.Value - s.CutStart.Value).TotalHours)} of leave.";
    }

    /// <summary>The shift whole: not offered once the worker has checked
    /// in.</summary>
    public static string WholeNote(LeavePreviewShiftDto s, string firstName)
        => s.CheckedIn
            ? "Not offered: " + firstName + " has checked in."
            : $"{BlockRules.Span(s.ShiftStart, s.ShiftEnd)} {TakeVerb(s)}: {Hours((s.ShiftEnd - s.ShiftStart).TotalHours)} of leave.";

    /// <summary>Where the cut falls as shares of the shift's length: the part
    /// before it, the part it covers, and the part after. Whole as 0, 1,
    /// 0.</summary>
    public static (double Before, double Width, double Beyond) Shares(LeavePreviewShiftDto s)
    {
        var length = (s.ShiftEnd - s.ShiftStart).TotalMinutes;
        // A shift of zero or negative length, or one with no cut, counts as all covered: 0, 1, 0.
        // This also keeps the division below from running on zero.
        if (!s.Split || length <= 0 || s.CutStart is not { } cutStart || s.CutEnd is not { } cutEnd)
            return (0, 1, 0);

        // A 9am to 5pm shift cut 11am to 3pm gives 0.25, 0.5, 0.25.
        return (
            (cutStart - s.ShiftStart).TotalMinutes / length,
            (cutEnd - cutStart).TotalMinutes / length,
            (s.ShiftEnd - cutEnd).TotalMinutes / length);
    }

    /// <summary>The worker's first name, or "They" when no name is
    /// known.</summary>
    public static string FirstName(string? workerName)
        => string.IsNullOrWhiteSpace(workerName) ? "They" : workerName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];

    /// <summary>Who keeps the remainder of a split shift.</summary>
    public static string KeptChip(LeavePreviewDto preview)
        => preview.Mine ? "You keep this" : "Stays with " + FirstName(preview.WorkerName);

    /// <summary>The hint on the worker's own shift that may be split and is
    /// not yet checked in to, while no choice is being made.</summary>
    public static string? KeptIfSplit(LeavePreviewDto preview, LeavePreviewShiftDto s, bool choosing)
        => preview.Mine && !choosing && s.CanSplit && !s.CheckedIn
            ? KeptIfSplitWords
            : null;

    /// <summary>The piece's place among the shift's parts, said above it.</summary>
    public static string PieceWords(int index, int count) => $"part {index} of {count}";

    /// <summary>
    /// The shift's pieces in time order, the kept pieces among them, with the
    /// piece the leave covers marked.
    /// </summary>
    public static IReadOnlyList<(DateTime Start, DateTime End, bool Covered)> Pieces(LeavePreviewShiftDto s)
        => !s.Split
            ? [(s.Start, s.End, true)]
            : Kept(s).Select(k => (k.Start, k.End, false)).Append((s.Start, s.End, true)).OrderBy(p => p.Start).ToList();
}
