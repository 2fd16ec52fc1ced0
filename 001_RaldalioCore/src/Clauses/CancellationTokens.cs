using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Clauses;

/// <summary>
/// The provider's cancellation terms as clause tokens, for templates that spell them out.
/// </summary>
public static class CancellationTokens
{
    /// <summary>The category a picker groups the cancellation tokens under.</summary>
    public const string Category = "Cancellations";

    public static Dictionary<string, string> For(CancellationTerms terms)
    {
        // Token names are matched by case, so templates must spell them exactly.
        var tokens = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["CancellationNotice"] = NoticeRules.Span(terms.NoticeHours),
            ["CancellationTerms"] = Sentences(terms),
        };
        // The cut-off token exists only for a positive cut-off. With zero minutes the key is
        // absent from the map.
        if (terms.CutoffMinutes > 0)
            tokens["CancellationCutoffTime"] = NoticeRules.Clock(terms.CutoffMinutes);
        // The three holiday tokens are present together or not at all.
        if (terms.HolidayOn)
        {
            tokens["HolidayPeriodStart"] = NoticeRules.DayWords(terms.HolidayFrom);
            tokens["HolidayPeriodEnd"] = NoticeRules.DayWords(terms.HolidayTo);
            tokens["HolidayCancelBy"] = NoticeRules.DayWords(terms.HolidayBy);
        }
        return tokens;
    }

    /// <summary>
    /// The whole policy in sentences: the notice as a span, the working-day and holiday rules where they apply,
    /// and the consequence of late notice.
    /// </summary>
    public static string Sentences(CancellationTerms t)
    {
        var sentences = new List<string>
        {
            $"Support must be cancelled at least {NoticeRules.Span(t.NoticeHours)} before it starts.",
        };
        // A zero-hour notice has no deadline to move, so the working-day sentence is skipped.
        if (t.WorkingDays && t.NoticeHours > 0)
            sentences.Add(t.CutoffMinutes > 0
                ? $"Where that falls on a weekend or public holiday, notice must be received by {NoticeRules.Clock(t.CutoffMinutes)} on the working day before."
                : "Where that falls on a weekend or public holiday, notice must be received by the same time on the working day before.");
        if (t.HolidayOn)
            sentences.Add($"Support between {NoticeRules.DayWords(t.HolidayFrom)} and {NoticeRules.DayWords(t.HolidayTo)} must be cancelled by {NoticeRules.DayWords(t.HolidayBy)}.");
        // The consequence sentence always comes last, whatever rules come before it.
        sentences.Add("Where the required notice has not been given, the support hours will be claimed as rostered.");
        return string.Join(" ", sentences);
    }

    /// <summary>What the picker offers: name, label, what the clause tag means, and a worked example.</summary>
    public static readonly IReadOnlyList<(string Name, string Label, string Description, string Example)> Placeholders =
    [
        ("CancellationNotice", "Cancellation notice", "The notice a cancellation needs, from the cancellation settings (the service type's own where it has one)", "24 hours"),
        ("CancellationCutoffTime", "Cancellation cut-off time", "The time a deadline on a weekend or public holiday moves to, on the working day before", "4:30 p.m."),
        ("HolidayPeriodStart", "Holiday period start", "The first day of the holiday period", "20 December"),
        ("HolidayPeriodEnd", "Holiday period end", "The last day of the holiday period", "5 January"),
        ("HolidayCancelBy", "Holiday cancel-by day", "The day support in the holiday period must be cancelled by", "10 December"),
        ("CancellationTerms", "Cancellation terms", "The whole cancellation policy in sentences, from the cancellation settings", "Support must be cancelled at least 24 hours before it starts."),
    ];
}
