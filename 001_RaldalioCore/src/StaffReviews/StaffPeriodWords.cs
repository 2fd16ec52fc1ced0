using Raldalio.Core.Forms;

namespace Raldalio.Core.StaffReviews;

/// <summary>
/// What a probationary period is called in this organisation: Probation or the Trial
/// period. It changes only how the period is named: where it runs, the reviews at its
/// 30, 60 and 90 day marks, and the obligations to the staff member are the same
/// whatever it is called.
/// </summary>
public static class StaffPeriodWords
{
    /// <summary>New provisioning is a probation.</summary>
    public static StaffPeriodTerm Seed => StaffPeriodTerm.Probation;

    /// <summary>The term's name, as a label: "Trial period" or "Probation period".</summary>
    public static string Name(StaffPeriodTerm term) =>
        term == StaffPeriodTerm.TrialPeriod ? "Trial period" : "Probation period";

    // What the seeded text says, and what each becomes for a trial period.
    // Longest first, so "Final probation review" is not left reading "Final trial period review" when the
    // application turns to "probation" part way through.
    private static readonly (string From, string To)[] Pairs =
    {
        // Phrases come before the bare word, or the bare word would be replaced first and split them.
        ("Final probation reviews", "90 day reviews"), ("final probation reviews", "90 day reviews"),
        ("Final probation review", "90 day review"), ("final probation review", "90 day review"),
        ("Final probation", "90 day review"),
        ("In probation", "In the trial period"), ("in probation", "in the trial period"),
        ("at probation", "in the trial period"),
        ("Probation", "Trial period"), ("probation", "trial period"),
    };

    /// <summary>Rewords text into the term's words; for a probation, trial period wording is turned back.</summary>
    public static string Apply(string text, StaffPeriodTerm term)
    {
        // Null or empty text comes back as it is.
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // Text already in trial wording has no probation phrase left for the pairs to match. So a
        // final review written as "trial period" is named by its day count here first.
        if (term == StaffPeriodTerm.TrialPeriod)
        {
            // A trial period's final review is named by its day count.
            text = text.Replace("Final trial period review", "90 day review", StringComparison.Ordinal)
                .Replace("final trial period review", "90 day review", StringComparison.Ordinal);
        }

        // Replacement is ordinal and case sensitive, which is why each phrase is listed
        // capitalised and lower case. The order runs the same way in both directions. When turning
        // back to probation, where two pairs share a target, the first one wins. Example: "90 day
        // review" always becomes "Final probation review", never the lower case form. Likewise "in
        // the trial period" becomes "in probation", never "at probation".
        foreach (var (from, to) in Pairs)
        {
            text = term == StaffPeriodTerm.TrialPeriod
                ? text.Replace(from, to, StringComparison.Ordinal)
                : text.Replace(to, from, StringComparison.Ordinal);
        }

        // The text is rewritten whichever term is chosen. For a probation, this returns trial
        // wording to the probation form.
        return text;
    }

    /// <summary>
    /// Tolerates an absent value, since this is applied straight over optional texts as well as
    /// required ones.
    /// </summary>
    public static string? ApplyOrNull(string? text, StaffPeriodTerm term) => text is null ? null : Apply(text, term);

    /// <summary>Whether a review type is one of the period's own reviews: the 30, the 60 and the final.</summary>
    public static bool Names(string? typeKey) =>
        typeKey is "review30" or "review60" or "reviewfinal";

    /// <summary>A review form's definition read in the organisation's own words: its sections, fields,
    /// options, outcomes and steps.</summary>
    public static FormDefinitionBody Reword(FormDefinitionBody body, StaffPeriodTerm term) => body with
    {
        Sections = body.Sections.Select(s => s with
        {
            Title = Apply(s.Title, term),
            Sub = ApplyOrNull(s.Sub, term),
            Fields = s.Fields.Select(f => f with
            {
                Label = Apply(f.Label, term),
                Help = ApplyOrNull(f.Help, term),
                Text = ApplyOrNull(f.Text, term),
                Standard = ApplyOrNull(f.Standard, term),
                Evidence = ApplyOrNull(f.Evidence, term),
                Options = f.Options.Select(o => o with { Label = Apply(o.Label, term) }).ToList(),
                Paragraphs = f.Paragraphs.Select(s => Apply(s, term)).ToList(),
                LabelWhen = f.LabelWhen is { } w ? w with { Label = Apply(w.Label, term) } : null,
            }).ToList(),
        }).ToList(),
        Outcomes = body.Outcomes.Select(o => o with { Label = Apply(o.Label, term) }).ToList(),
        Steps = body.Steps.Select(st => st with { Name = Apply(st.Name, term) }).ToList(),
    };

    /// <summary>The terms the application offers, in the order it shows them.</summary>
    public static IReadOnlyList<StaffPeriodTerm> Choices { get; } =
    [
        StaffPeriodTerm.TrialPeriod,
        StaffPeriodTerm.Probation,
    ];
}
