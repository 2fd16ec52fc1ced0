using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Forms;

/// <summary>
/// The same standard read three ways: a number, a word and the page colour.
/// </summary>
public static class FormRatings
{
    /// <summary>The stage of an early review.</summary>
    public const string Early = "early";

    /// <summary>The stage of the final review, which carries the employment decision.</summary>
    public const string Final = "final";

    /// <summary>The mark a value stands for, or null when it stands for none.</summary>
    public static FormRatingDef? MarkOf(FormDefinitionBody body, FormFieldDef rating, FormValue? v)
    {
        // Only the first key of a value is read; a value with no keys stands for no mark.
        var key = v?.Keys.FirstOrDefault();
        return key is null || rating.Scale is not { } sk || !body.Scales.TryGetValue(sk, out var s)
            ? null
            : s.FirstOrDefault(m => m.Key == key);
    }

    /// <summary>A critical mark of 2 or under: attention now, not summary alone.</summary>
    public static bool CriticalNow(FormDefinitionBody body, FormFieldDef rating, FormValue? v)
    {
        var m = rating.Critical ? MarkOf(body, rating, v) : null;
        // Only fields marked critical can be critical now; an unscored mark never is.
        return m is not null && m.Score <= 2;
    }

    /// <summary>
    /// Every rating that counts towards the summary: on the named sections, or, with none
    /// named, everywhere, on the score's own scale. Hidden and Off rows never count; a mark
    /// with no score counts in the list but not in the sum.
    /// </summary>
    public static IEnumerable<(FormSectionDef s, FormFieldDef f)> Pool(FormDefinitionBody body, FormFieldDef score,
        IReadOnlyDictionary<string, FormValue> answers)
    {
        // An empty set means no sections are named, and then every section counts.
        var parts = score.Parts.Select(p => p.Section).ToHashSet();
        foreach (var s in body.Sections)
        {
            if (parts.Count > 0 && !parts.Contains(s.Key)) continue;
            foreach (var c in s.Fields)
                if (c.Kind == FormFieldKind.Rating && !c.Off && c.Scale == score.Scale && FormRules.IsShown(c, answers))
                    yield return (s, c);
        }
    }

    public sealed record Fact(string Label, string Value);

    /// <param name="Tone">Which page colour it wears: ok, mid, bad or none. Never its wording.</param>
    public sealed record Summary(IReadOnlyList<Fact> Facts, string Word, string Tone, string? Sub, bool Complete);

    /// <summary>
    /// Everything the summary panel reads, decided once: the facts to show, the wording,
    /// the colour, and the suggestion worked from the ratings. Suggested, never decided.
    /// </summary>
    public static Summary Of(FormDefinitionBody body, FormFieldDef score,
        IReadOnlyDictionary<string, FormValue> answers)
    {
        const int Band = 2;
        var rows = Pool(body, score, answers)
            .Select(p =>
            {
                answers.TryGetValue(p.f.Key, out var v);
                var m = MarkOf(body, p.f, v);
                return (p.s.Key, p.f.Critical, Has: m is not null, m?.Score);
            })
            .ToList();
        var active = rows.Where(g => g.Has).ToList();
        int todo = rows.Count(g => !g.Has);
        var facts = new List<Fact> { new("Rated", $"{active.Count} of {rows.Count}") };
        // Each named section gets its own average from the same scored rows that feed the overall
        // one.
        foreach (var p in score.Parts) facts.Add(new(p.Label, One(Avg(active.Where(g => g.Key == p.Section)))));
        var avg = Avg(active);
        facts.Add(new(score.Parts.Count > 0 ? "Overall average" : "Summary score", One(avg)));
        if (score.Stage is { } stage)
        {
            var final = stage == Final;
            // A score of 1 on a staged form is a mark of its own weight: one pulls the outcome to
            // "mid", two or more to "bad", whatever the average.
            var unseen = active.Count(g => g.Score == 1);
            // A mark with no score stands for "not yet observed" here; it stays out of the average
            // but still counts as rated.
            var essential = rows.Count(g => g.Has && g.Score is null);
            // On a staged form nothing else is judged until every counted rating has a mark, so a
            // missing mark can never be read as a low one.
            if (todo > 0) return new(facts, "Incomplete", "none", $"{todo} still to rate", false);
            // A low score for an essential area is not an evidence gap, and "not yet
            // observed" is not part of graduation language.
            if (final && essential > 0) return new(facts, "Evidence needed", "mid",
                $"{essential} {(essential == 1 ? "area is" : "areas are")} not yet observed. Every essential area needs evidence before the decision.", true);
            // With every row marked but none scored the average is null, and that reads as serious
            // concerns rather than a pass.
            if (avg is null || avg < Band || unseen >= 2) return new(facts, "Serious concerns", "bad",
                final ? "May support ending employment under a valid trial period" : "Prompt action is required", true);
            if (avg < (decimal)2.5 || unseen == 1) return new(facts, "Additional support, closer monitoring or an employment review is required", "mid",
                "Suggested from the ratings. The decision is yours.", true);
            return new(facts, final ? "Endorse ongoing employment" : "Generally on track", "ok",
                "Suggested from the ratings. The decision is yours.", true);
        }
        // A null score compares false with <= 2, so unscored critical marks never raise a critical
        // action.
        var crit = rows.Count(g => g.Critical && g.Score <= 2);
        if (crit > 0) facts.Add(new("Critical actions", crit.ToString(CultureInfo.InvariantCulture)));
        if (todo > 0) return new(facts, "Incomplete", "none",
            $"{todo} still to rate" + (crit > 0 ? $" · {crit} critical action required" : ""), false);
        if (crit > 0) return new(facts, "Critical action required", "bad", null, true);
        if (avg is not { } a) return new(facts, "Nothing rated", "none", null, true);
        // Rounds half away from zero so 2.5 reads as the word for 3, not banker's 2; e.g. 2.45
        // becomes 2 while 2.5 becomes 3.
        var rounded = (int)Math.Round(a, MidpointRounding.AwayFromZero);
        // An average with no matching word on the scale gives an empty word, not a failure.
        var word = score.Scale is { } scale && body.Scales.TryGetValue(scale, out var mi)
            ? mi.FirstOrDefault(m => m.Score == rounded)?.Word ?? "" : "";
        // The colour uses the unrounded average, so 2.45 is "mid" even though its one-place
        // display reads 2.5.
        return new(facts, word, a >= (decimal)2.5 ? "ok" : "mid", null, true);
    }

    /// <summary>One line of an answer: "Minimally supported · 4", or just the word when unscored.</summary>
    public static string ReadWords(FormDefinitionBody body, FormFieldDef rating, FormValue? v)
        => MarkOf(body, rating, v) is not { } m ? "" : m.Score is { } s ? m.Word + " · " + s.ToString(CultureInfo.InvariantCulture) : m.Word;

    private static string One(decimal? n) => n is { } x ? Math.Round(x, 1, MidpointRounding.AwayFromZero)
        .ToString("0.0", CultureInfo.InvariantCulture) : "—";

    /// <summary>
    /// The mean of the scored marks only, or null when there are none. Never rounded here:
    /// only the display rounds.
    /// </summary>
    internal static decimal? Avg(IEnumerable<(string s, bool c, bool has, int? score)> xs)
    {
        var l = xs.Where(g => g.score is not null).ToList();
        // Casting to decimal keeps the mean exact for display rounding; e.g. scores 2, 3, 3 give
        // 2.666… shown as 2.7.
        return l is null or { Count: 0 } ? null : l.Average(g => (decimal)g.score!);
    }
}
