using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Forms;

namespace Raldalio.Core.Payroll;

/// <summary>
/// A pay query's own words: what a person is asking about and what they say went wrong.
/// Kept in one place so the wording a manager and a caller see is the same.
/// </summary>
public static class PayQueryRules
{
    /// <summary>What the caller is asking about, as a named answer.</summary>
    public const string KindField = "kind";

    /// <summary>The panel a missing shift is asked through.</summary>
    public const string ShiftPart = "payshift";

    /// <summary>What went wrong, named so the two sides say the same thing.</summary>
    public const string CauseField = "cause";

    /// <summary>The km the caller expected for the shift. Only for mileage.</summary>
    public const string KmField = "km";

    /// <summary>When they started working a missing shift, "HH:mm". Only for a missing shift.</summary>
    public const string StartField = "start";

    /// <summary>When they stopped, "HH:mm". Only for a missing shift.</summary>
    public const string EndField = "end";

    /// <summary>Which day the missing shift fell on.</summary>
    public const string DateField = "date";

    /// <summary>A short account of it, for a query the rest do not fit.</summary>
    public const string WhyField = "why";

    /// <summary>The kinds of question, as stored.</summary>
    public const string Mileage = "mileage";
    /// <summary>
    /// These stored values are matched exactly elsewhere, so changing one leaves earlier cases with
    /// a kind nobody recognises.
    /// </summary>
    public const string Times = "shift-times";
    public const string Missing = "missing-shift";
    public const string Other = "something-else";

    /// <summary>What to call each kind of question, for the first part of the sentence the caller reads back.</summary>
    public const string MileageLabel = "Mileage";
    /// <summary>
    /// Each label pairs with the kind above it through the switch in KindWords.
    /// </summary>
    public const string TimesLabel = "Shift times";
    public const string MissingLabel = "Missing shift";
    public const string OtherLabel = "Something else";

    /// <summary>The steps a pay query moves through: an approval by the manager, and the payroll step.</summary>
    public const string ApprovalStep = "approval";
    /// <summary>
    /// The step names are stored with cases; renaming one strands steps already saved under the old
    /// name.
    /// </summary>
    public const string PayStep = "payroll";

    /// <summary>An approval's outcome when the case was decided by a rule rather than a person, so the record says why nobody clicked.</summary>
    public const string RosteredOutcome = "rostered";

    /// <summary>A step's outcome when the manager settled it before an approval was decided: the shift was worked the way the caller said, just not on the roster.</summary>
    public const string SettledOutcome = "settled";

    /// <summary>A case's outcome when nobody's decision left it standing, told apart from one the system cancelled on its own.</summary>
    public const string DeclinedOutcome = "declined";

    /// <summary>What the caller can say went wrong with the km they were paid.</summary>
    public static IReadOnlyList<string> Causes { get; } =
    [
        "My home address is wrong",
        "The client's address is wrong",
        "I started or finished somewhere else",
        "A drive during the shift was not counted",
        "It was marked as a pool car",
        "The shift type pays no km",
        "Something else",
    ];

    /// <summary>The reasons an approver is held to when they leave a query as it was, as stored and as the screen names them.</summary>
    public static IReadOnlyList<(string Key, string Words)> DeclineReasons { get; } =
    [
        ("as-worked-out", "Paid as worked out: the shift was paid what the rules give it"),
        ("covered", "Covered by a cancelled shift's paid time, already paid"),
        ("commute", "The commute is taken off the drives to and from home"),
        ("not-worked", "Not a shift that was worked"),
        ("manager", "The manager does not agree with the change"),
        ("other", "Something else"),
    ];

    /// <summary>The reason as the screen names it. <c>null</c> when the key is not one the list holds, because a case loaded without one must not be shown as carrying a reason it was never given.</summary>
    public static string DeclineWords(string key) => DeclineReasons.FirstOrDefault(r => r.Key == key).Words;

    /// <summary>What was asked, from the attempt's answers: the kind, and the day the caller gave.</summary>
    public static Ask AskOf(IReadOnlyDictionary<string, FormValue> answers)
    {
        // Only the first chosen key is read; an absent answer or one with no keys leaves the kind
        // null, which reads as none of the four kinds.
        var kind = answers.GetValueOrDefault(KindField)?.Keys.FirstOrDefault();
        // A missing date answer gives null here, and the record then carries no missing day rather
        // than a default date.
        var on = answers.GetValueOrDefault(DateField)?.Date;
        // Only the calendar day is kept, so a time of day on the answer never moves a missing
        // shift onto another day.
        return new Ask(kind, on?.Date);
    }

    /// <param name="Kind">What the caller is asking about: one of the four kinds.</param>
    /// <param name="MissingDay">For a missing shift, the day it fell on, or null when that is what was left unsaid.</param>
    public sealed record Ask(string Kind, DateTime? MissingDay)
    {
        /// <summary>Whether this is a missing shift.</summary>
        public bool IsMissing => Kind == Missing;
    }

    /// <summary>
    /// A kind outside the four, including null, is named plainly as a pay query, so an unreadable
    /// case still has a label.
    /// </summary>
    public static string KindWords(string kind) => kind switch
    {
        Mileage => MileageLabel,
        Times => TimesLabel,
        Missing => MissingLabel,
        Other => OtherLabel,
        _ => "Pay query",
    };

    /// <summary>What to show as the day a caller's answer is about: the shift's own day when they have named it, and otherwise the day they picked, so a missing shift still shows its day.</summary>
    public static DateTime? DayOf(DateTime? shiftStart, Ask ask) =>
        shiftStart?.Date ?? (ask.IsMissing ? ask.MissingDay : null);

    /// <summary>Whether a day's pay has gone with the rest of its fortnight: payroll has closed that pay period. A query with no day counts as locked.</summary>
    public static bool Locked(DateTime? day, DateTime? lockedTo) =>
        day is not { } d || lockedTo is { } to && d.Date <= to.Date;

    /// <summary>Why a manager cannot raise a query about a day, when it can be changed before the pay is released: an open pay period is still changeable on the roster, so the fix is to make the change rather than to contest it. <c>null</c> when raising one is allowed.</summary>
    public static string ManagerRaiseProblem(bool locked) => locked
        ? null
        : $"This pay period is still open, so change the shift on the roster. A pay query is for a locked pay period.";

    /// <summary>What stops a query being sent: a missing shift on a day after today.</summary>
    public static List<FormProblem> SubmitProblems(Ask ask, DateTime today)
    {
        // An empty list means the query may be sent; each problem names the date field so the form
        // can show it there.
        var problems = new List<FormProblem>();
        // The day is compared by date alone, so a missing shift dated today passes; one with no
        // day given is not stopped here.
        if (ask.IsMissing && ask.MissingDay is { } missingDay && missingDay.Date > today.Date)
            problems.Add(new FormProblem(DateField, "A missing shift is one already worked: choose a day up to today."));
        return problems;
    }

    /// <summary>What the caller read back: for mileage the km they expected, for shift times the times they say they worked, for a missing shift its day and, when given, its times; otherwise what they are asking about.</summary>
    public static string Asked(IReadOnlyDictionary<string, FormValue> answers)
    {
        // A missing time answer gives null, which makes the time patterns below fail and fall
        // through to a shorter sentence.
        string Time(string key) => answers.GetValueOrDefault(key)?.Time;
        // The same reading of the kind and day as the rest of the rules, so the read-back matches
        // what was checked.
        var ask = AskOf(answers);
        // The arms are tried in order: a kind whose detail is missing falls to the last arm and
        // reads back as its label alone.
        return ask.Kind switch
        {
            Mileage when answers.GetValueOrDefault(KmField) is var km
                => km?.Number is { } expected ? $"Km expected: {expected:0.#}" : "Km",
            Times when Time(StartField) is { } started && Time(EndField) is { } finished
                => $"Worked {started} to {finished}",
            Missing when ask.MissingDay is { } day => $"{day:ddd d MMM}{(Time(StartField) is { } started && Time(EndField) is { } finished ? $", {started} to {finished}" : "")}",
            _ => KindWords(ask.Kind),
        };
    }
}
