using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Profile.Assessment.Steps;

/// <summary>
/// One row of the Cover step's Spoken-about table — an assessment area or an About-me
/// section, with the question to raise, a tangible example of what that can look like,
/// and whether the conversation, meeting or documents covered it.
/// </summary>
public sealed record AsmtCoverRow(
    string Kind,
    int? LifeDomainId,
    string SectionKey,
    string Name,
    string Ask,
    string Example,
    bool ExampleIsQuestion,
    bool Read,
    string Quote,
    string Note)
{
    /// <summary>
    /// Only a quote counts as coverage. An empty quote means not spoken about, even when a note is
    /// present.
    /// </summary>
    public bool SpokenTo => !string.IsNullOrEmpty(Quote);
}

/// <summary>
/// The Cover step's teaching and its coverage rules, as pure functions — the
/// "Sources and coverage" section for an Assessment.
/// </summary>
public static class AsmtCoverRules
{
    /// <summary>
    /// The lead-in for the questions: an assessment is now a meeting, so the
    /// questions begin with the meeting itself rather than going straight into content.
    /// </summary>
    public const string MeetingAsk =
        "Start with the meeting itself — who was there, when and where, who joined by phone, " +
        "and what was done to help them take part.";

    /// <summary>
    /// A tangible example for each area, so the person hearing it can tell what counts.
    /// Keyed by <see cref="ExampleKey"/>. An area without one falls back to the area's
    /// conversation starters, marked as a question.
    /// </summary>
    private static readonly Dictionary<string, string> Examples = new(StringComparer.Ordinal)
    {
        ["home and daily living"] =
            "Cooks two or three meals a week, always the same three. Does their own washing but the machine finishes and they forget it is there, so Sam reminds them at tea time. Shopping is done for them and nobody has asked whether they want to go.",
        ["living situation"] =
            "Three-bedroom flat in Papanui, four years there, two flatmates plus a staff sleepover. Says three is too many and wants it quieter — one flatmate, or their own place. Likes the street and does not want to leave the area.",
        ["physical health"] =
            "GP at Papanui Medical, last seen June. Two medications, morning and night; sets their own timer and takes them with staff in the room. Hospital appointment 2 Sep for a knee — family has the letter. Sleeps badly the night after a busy day.",
        ["emotional and behavioural wellbeing"] =
            "Flat since May, worse after a tangi in April. Goes quiet rather than angry, then stays in their room. What settles them is a drive and a coffee, and a particular support worker on shift. Sees a counsellor monthly, says it helps but does not want to talk about it in front of staff.",
        ["relationships"] =
            "An older brother in Hamilton is the one they ask for, visits twice a year. Came up four times in one conversation and Christmas is the one that matters. Friendly with both flatmates. No friends outside the house at the moment and they have noticed.",
        ["community participation"] =
            "Tuesday gym, now stopped. Library most Thursdays on their own, takes the 17 bus and manages the fare. Did a barista course in 2023 and liked it. No paid work; would like two mornings a week somewhere with people they know.",
    };

    /// <summary>
    /// The question each About-me section answers, keyed by the section key.
    /// </summary>
    private static readonly Dictionary<string, string> SectionAsks = new(StringComparer.Ordinal)
    {
        ["like"] = "Strengths, identity, what the people around them value — in their words where you have them.",
        ["matters"] = "The non-negotiables. People, routines and moments that make a good week.",
        ["support"] = "What good support looks like to them: what helps, what frustrates them, what to do rather than what not to.",
        ["comms"] = "How they take information in and get themselves across, especially under stress.",
        ["culture"] = "What respect and acknowledgement look like in practice — specific actions, not generalities.",
        ["people"] = "Who to involve in planning, who to ring when things go wrong, who makes them feel safe.",
        ["struggle"] = "The early signs, before a crisis. What helps, and what staff should avoid.",
    };

    /// <summary>
    /// Builds the Cover step's rows from the plan's assessment domains, its About-me sections,
    /// and the coverage the meeting, conversations and documents provided. <paramref name="result"/>
    /// is null until that has been computed — every row then records that it has not been read yet.
    /// </summary>
    public static IReadOnlyList<AsmtCoverRow> Rows(
        IEnumerable<PlanAssessmentDomainDto> domains,
        IEnumerable<AboutMeSection> sections,
        PlanNotesCoverageDto? result)
    {
        // Read is set the same way on every row: all true once coverage has been computed, all
        // false before, whether or not a given row was matched.
        var computed = result is not null;
        List<AsmtCoverRow> rows = [];

        // Domains are ordered by SortOrder, while sections keep the order they arrive in; domain
        // rows always come first.
        foreach (var domain in domains.OrderBy(d => d.SortOrder))
        {
            // A blank or whitespace-only description counts as unwritten, and the ask drops to the
            // first conversation starter, then to generic wording if there are none.
            var written = !string.IsNullOrWhiteSpace(domain.Description);
            var instruction = written
                ? domain.Description
                : domain.ConversationStarters.FirstOrDefault() ?? "What the write-up says about this part of their life.";

            // The example describes what it can look like; the questions are the fallback for
            // areas without one, and say as much rather than passing as a scripted example.
            var example = Examples.GetValueOrDefault(ExampleKey(domain.Name));
            // When the description stands as the ask, the first starter is still unused and
            // becomes the fallback; when the first starter is the ask, the fallback moves to the
            // second so the same question is not shown twice.
            var fallback = domain.ConversationStarters.Skip(written ? 0 : 1).FirstOrDefault();

            // Coverage rows are matched on kind plus id, so a domain result never lands on an
            // About-me section. With no result, or no match, quote and note stay null and the row
            // reads as not spoken about.
            var row = result?.Rows.FirstOrDefault(r =>
                r.Kind == "domain" && r.LifeDomainId == domain.LifeDomainId);

            // The example is marked as a question only when it came from the starters. With
            // neither an example nor a starter it is null and the flag stays false.
            rows.Add(new AsmtCoverRow(
                "domain",
                domain.LifeDomainId,
                null,
                domain.Name,
                instruction,
                example ?? fallback,
                ExampleIsQuestion: example is null && fallback is not null,
                Read: computed,
                Quote: row?.Source,
                Note: row?.Note));
        }

        foreach (var section in sections)
        {
            // Sections are matched by key with ordinal equality, so the key must be identical to
            // the one the coverage result carries.
            var row = result?.Rows.FirstOrDefault(r =>
                r.Kind == "about-me" && r.SectionKey == section.Key);

            rows.Add(new AsmtCoverRow(
                "about-me",
                null,
                section.Key,
                section.Label,
                SectionAsks.GetValueOrDefault(section.Key) ?? "What the write-up says about this.",
                null,
                ExampleIsQuestion: false,
                Read: computed,
                Quote: row?.Source,
                Note: row?.Note));
        }

        return rows;
    }

    /// <summary>
    /// The categories to send the coverage check with each call — the same list the rows
    /// show, so what a call says it covered lines up with what the step records.
    /// </summary>
    public static List<PlanNotesCategoryDto> Categories(IEnumerable<AsmtCoverRow> rows) =>
        rows.Select(r => new PlanNotesCategoryDto
        {
            Kind = r.Kind,
            LifeDomainId = r.LifeDomainId,
            SectionKey = r.SectionKey,
            Name = r.Name,
            Ask = r.Ask,
        }).ToList();

    /// <summary>
    /// The credited quote, cut to something the eye can scan, with the quotation marks
    /// left off.
    /// </summary>
    public static string Short(string quote)
    {
        // Surrounding quotation marks, straight or curly, are dropped before whitespace runs
        // collapse to one space, so a quote copied with line breaks still measures as one line.
        var text = Regex.Replace(quote.Trim().Trim('“', '”', '"'), @"\s+", " ");
        // Quotes of up to 86 characters pass whole with any trailing full stop removed. Longer
        // ones are cut at 84, trailing space, comma, semicolon or hyphen trimmed, then an ellipsis
        // added, so a 200-character quote shows at most 85.
        return text.Length <= 86
            ? text.TrimEnd('.')
            : text[..84].TrimEnd(' ', ',', ';', '-') + "…";
    }

    /// <summary>The join key between an area's name and <see cref="Examples"/>.</summary>
    public static string ExampleKey(string name) =>
        Regex.Replace(name.ToLowerInvariant().Replace("&", "and"), @"[^a-z ]", string.Empty).Trim();
}
