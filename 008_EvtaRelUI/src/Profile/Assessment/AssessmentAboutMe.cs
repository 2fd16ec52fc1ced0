namespace EvtaRel.UI.Profile.Assessment;

using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

/// <summary>
/// One of the sections the person's own words are gathered under on the
/// Assessment. They are How I Am's section types, so there is no new data: an
/// Assessment's narrative lives in the same section rows with the same types as
/// How I Am, so a write-up written here is the write-up How I Am shows, and one
/// written there is these words.
/// </summary>
public sealed record AboutMeSection(
    string Key,
    string Label,
    MyPlanAboutMeSectionType Legacy,
    string? RailLabel = null)
{
    /// <summary>What the rail and the empty state call it, where it is not the Label.</summary>
    public string RailName => RailLabel ?? Label;
}

/// <summary>
/// The sections, in the order the portal shows them.
/// </summary>
public static class AssessmentAboutMe
{
    /// <summary>
    /// Keys are matched case-sensitively; an unknown key gives null.
    /// </summary>
    public static AboutMeSection? Find(string key) => All.FirstOrDefault(s => s.Key == key);

    /// <summary>What a drafted About me holds for one section: its drafted words, or nothing where the read left it.</summary>
    public static IReadOnlyList<Raldalio.Application.DTOs.Plan.PlanDraftTextDto> RosterOf(
        Raldalio.Application.DTOs.Plan.PlanAboutMeDraftResult draft, string key) =>
        draft.Sections.TryGetValue(key, out var words) && !string.IsNullOrWhiteSpace(words.Text) ? [words] : [];

    public static readonly IReadOnlyList<AboutMeSection> All = new[]
    {
        new AboutMeSection("like", "What people like about me", MyPlanAboutMeSectionType.WhatPeopleLikeAboutMe),
        new AboutMeSection("matters", "What matters to me", MyPlanAboutMeSectionType.WhatMattersToMe),
        new AboutMeSection("support", "How best to support me", MyPlanAboutMeSectionType.HowBestToSupportMe),
        new AboutMeSection("comms", "Communication", MyPlanAboutMeSectionType.Communication),
        new AboutMeSection("culture", "Culture, faith and identity", MyPlanAboutMeSectionType.CultureFaithIdentity),
        new AboutMeSection("people", "Important people", MyPlanAboutMeSectionType.ImportantPeople),
        new AboutMeSection("struggle", "How to know when I'm struggling", MyPlanAboutMeSectionType.HowToKnowWhenImStruggling, "When I'm struggling"),
    };
}

/// <summary>
/// The rail card lines that say what the open form already holds.
/// </summary>
public static class AssessmentDoneSoFar
{
    /// <summary>What an empty form says all by itself, repeating nothing of its heading.</summary>
    public const string Empty = "Nothing has been entered in it yet.";

    public static IReadOnlyList<string> Lines(PlanAssessmentDto a)
    {
        var lines = new List<string>();

        var wordsInMeeting = Words(a.Extras.ConversationNotes);
        if (wordsInMeeting > 0)
        {
            lines.Add($"The write-up, {Count(wordsInMeeting, "word", "words")}");
        }

        if (a.Meetings.Count > 0)
        {
            lines.Add($"About this plan, {Count(a.Meetings.Count, "meeting", "meetings")} recorded");
        }

        var sections = AssessmentAboutMe.All;
        var started = sections.Count(s => !string.IsNullOrWhiteSpace(AboutMeText(a, s)));
        // Sections kept unchanged from the last one count too, though they hold
        // no text here.
        var kept = sections.Count(s => string.IsNullOrWhiteSpace(AboutMeText(a, s))
            && a.Extras.AboutMeUnchanged.Contains(s.Key));
        // The total is shown when any section is either started or carried; "3 of 7 sections (1
        // carried unchanged)" means 2 with text and 1 carried.
        if (started + kept > 0)
        {
            lines.Add($"About me, {started + kept} of {sections.Count} sections"
                + (kept > 0 ? $" ({kept} carried unchanged)" : string.Empty));
        }

        // Domains carried from a checkpoint are counted apart from those rated
        // this sitting.
        var carriedDomains = a.Domains.Count(d => d.IsRated && d.CarriedFrom is not null);
        var ratedDomains = a.Domains.Count(d => d.IsRated && d.CarriedFrom is null);
        // The line appears only when something was rated this sitting; carried ratings alone give
        // no line, and the total is all domains, rated or not.
        if (ratedDomains > 0)
        {
            lines.Add($"Domains, {ratedDomains} of {a.Domains.Count} rated"
                + (carriedDomains > 0 ? $" ({carriedDomains} more carried from a checkpoint)" : string.Empty));
        }

        // Each objective's review event is worked out once and reused by the counts below.
        var events = a.Objectives.Select(o => (Objective: o, Event: AssessmentWords.ReviewEvent(a, o))).ToList();
        // An objective marked new counts as added whatever its event; "Updated" counts only with
        // its exact text.
        Kind(lines, "Goals", events.Count(x => x.Objective.IsNew && x.Objective.ObjectiveType == MyPlanObjectiveType.Goal), events.Count(x => x.Event == "Updated" && x.Objective.ObjectiveType == MyPlanObjectiveType.Goal));
        Kind(lines, "Support needs", events.Count(x => x.Objective.IsNew && x.Objective.ObjectiveType == MyPlanObjectiveType.SupportNeed), events.Count(x => x.Event == "Updated" && x.Objective.ObjectiveType == MyPlanObjectiveType.SupportNeed));
        // An existing objective whose event is none of new, updated or unchanged
        // was ended, held or reopened.
        var ended = events.Count(x => !x.Objective.IsNew && x.Event is not ("New" or "Updated" or "No change"));
        if (ended > 0)
        {
            lines.Add($"Ended, held or reopened, {ended}");
        }

        // A new risk and one set to Update are counted apart; a risk both new and Update counts in
        // both.
        Kind(lines, "Risks", a.Risks.Count(r => r.IsNew), a.Risks.Count(r => r.Action == MyPlanAssessmentRiskAction.Update));

        return lines;
    }

    /// <summary>"Goals, 1 added and 2 updated", each count only when there is any of it.</summary>
    private static void Kind(List<string> lines, string noun, int added, int updated)
    {
        var parts = new List<string>();
        if (added > 0)
        {
            parts.Add($"{added} added");
        }

        if (updated > 0)
        {
            parts.Add($"{updated} updated");
        }

        if (parts.Count > 0)
        {
            lines.Add($"{noun}, {string.Join(" and ", parts)}");
        }
    }

    /// <summary>
    /// Only the first row of the section's type is read; with no row the text is null and the
    /// section counts as not started.
    /// </summary>
    private static string? AboutMeText(PlanAssessmentDto a, AboutMeSection section) =>
        a.AboutMe.FirstOrDefault(x => x.SectionType == section.Legacy)?.Content;

    /// <summary>
    /// Splitting on no characters splits on white space, so runs of spaces and line breaks count
    /// once: "a  b\nc" is 3 words.
    /// </summary>
    private static int Words(string? text) =>
        string.IsNullOrWhiteSpace(text) ? 0 : text.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries).Length;

    /// <summary>
    /// Only exactly 1 takes the singular; 0 would read "0 words", though callers here only pass
    /// counts above 0.
    /// </summary>
    private static string Count(int n, string one, string many) => n == 1 ? $"1 {one}" : $"{n} {many}";
}
