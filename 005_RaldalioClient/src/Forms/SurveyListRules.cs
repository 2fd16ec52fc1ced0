using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms;

/// <summary>
/// The arithmetic of the surveys form, kept apart so it can be checked without
/// a browser.
/// </summary>
public static class SurveyListRules
{
    /// <summary>What a link that is not there yet says to do about it.</summary>
    public const string MakeLinkLabel = "Make the link";

    /// <summary>
    /// One line under the link, in the words a person would send: it works
    /// until the survey closes.
    /// </summary>
    public const string LinkLine = "Anyone with this link can answer until the survey closes. Send it by email or text through Comms.";

    /// <summary>
    /// What the numbers above the list say, from the rows themselves: how many
    /// are open, and how many were sent.
    /// </summary>
    public static IReadOnlyList<(string Value, string Label)> Stats(
        IReadOnlyCollection<SurveySendRowDto> rows, bool teamScoped)
    {
        // Only rows marked open count toward the first figure; the second counts every row, open
        // or closed, so it is never less than the first.
        var open = rows.Count(r => r.Open);
        return
        [
            (open.ToString("N0"), open == 1 ? "open survey" : "open surveys"),
            (rows.Count.ToString("N0"), teamScoped ? "sent to your teams" : "sent in total"),
        ];
    }

    /// <summary>
    /// The reach, by how much of the organisation each person is allowed to
    /// send to. A person limited to their own teams is not offered a choice of
    /// teams.
    /// </summary>
    public static IReadOnlyList<(string Value, string Label)> Scopes(bool teamScoped, SurveyAudience to)
        => teamScoped
            ? [("all", "Everyone in my teams"), ("people", "Chosen people")]
            :
            [
                ("all", $"All {SurveyRules.Noun(to, 2)}"),
                ("teams", "Some teams"),
                ("people", "Named people"),
            ];

    /// <summary>
    /// Who a send would go to before it is confirmed, from the people of the
    /// survey's kind on the page's setup.
    /// </summary>
    public static IReadOnlyList<SurveyPersonDto> Reach(
        SurveySendSetupDto setup, SurveyAudience to, string scope,
        IReadOnlyCollection<int> teamIds, IReadOnlyCollection<int> personIds)
    {
        // The setup holds people of every kind, so they are narrowed to the survey's audience
        // first. Every branch below picks only from these.
        IEnumerable<SurveyPersonDto> people = setup.People.Where(p => p.Kind == to);
        // A team-scoped person never gets "teams" on offer, so a stray "teams" scope from them
        // falls through to everyone of the kind. Any scope not matched, including an unknown
        // string, means everyone.
        return scope switch
        {
            "people" => people.Where(p => personIds.Contains(p.Id)).ToList(),
            "teams" when !setup.TeamScoped => people.Where(p => teamIds.Contains(p.TeamId)).ToList(),
            _ => people.ToList(),
        };
    }

    /// <summary>
    /// What the reach is, said in words. Where it is zero the same line says
    /// what is wrong with the choice instead of saying "send to 0".
    /// </summary>
    public static string ReachLine(int reach, SurveyAudience to, bool teamScoped, string scope, IReadOnlyList<string> myTeams)
    {
        // A negative reach is treated like zero, so the line always explains the empty choice and
        // never reads "Goes to 0".
        if (reach <= 0)
        {
            // A team-scoped person can only pick people, so there is one hint for them, whatever
            // the scope says.
            return teamScoped
                ? "Tick at least one person."
                : scope switch
                {
                    "teams" => "Pick at least one team.",
                    "people" => "Name at least one person.",
                    _ => $"There are no {SurveyRules.Noun(to, 2)} to send it to.",
                };
        }

        // The team names are added only for a team-scoped "all" with at least one team, e.g. "Goes
        // to 12 staff in Red and Blue."
        return $"Goes to {reach:N0} {SurveyRules.Noun(to, reach)}"
            + (teamScoped && scope == "all" && myTeams.Count > 0 ? $" in {AndList(myTeams)}" : "") + ".";
    }

    /// <summary>
    /// With nothing to send to, the button keeps a bare label rather than showing a count of zero.
    /// </summary>
    public static string SendLabel(int reach, SurveyAudience to)
        => reach > 0 ? $"Send to {reach:N0} {SurveyRules.Noun(to, reach)}" : "Send";

    /// <summary>One line about a design: who it is for, how many questions, and how private.</summary>
    public static string DesignLine(SurveyDesignDto d)
        => $"{SurveyRules.AudienceWord(d.To)} · {d.Questions} {(d.Questions == 1 ? "question" : "questions")} · {SurveyRules.PrivacyWord(d.Privacy)}";

    /// <summary>"2 of 4", for a team.</summary>
    public static string TeamCount(int on, int of) => $"{on:N0} of {of:N0}";

    /// <summary>Stated back, in one line a person can check before they go.</summary>
    public static string SentTo(SurveySendRowDto r)
        => $"{SurveyRules.AudienceWord(r.Audience)} · {r.ScopeLine}";

    /// <summary>
    /// How a table records what an answer is counted against on screen: the
    /// count against how many it went to where it was sent to people, and the
    /// count alone by a link, because a link does not know who was sent it.
    /// </summary>
    public static string AnsweredCell(SurveySendRowDto r)
        => r.Channel == SurveyChannel.Link ? r.Answered.ToString("N0") : $"{r.Answered:N0} of {r.SentTo:N0}";

    /// <summary>
    /// A link has no count of people it was sent to, so no percent can be worked out and the source
    /// is named instead.
    /// </summary>
    public static string AnsweredSub(SurveySendRowDto r)
        => r.Channel == SurveyChannel.Link ? "by link" : $"{SurveyRules.Percent(r.Answered, r.SentTo)}%";

    /// <summary>The route to Comms with this survey's letter open.</summary>
    public static string LetterRoute(int letterId) => $"/comms?tab=merge&letter={letterId}";

    /// <summary>
    /// A text answer is counted: how many answered and how many left it empty.
    /// </summary>
    public static string TextCount(int answered, int all)
        => $"{answered:N0} answered · {Math.Max(0, all - answered):N0} left it empty";

    /// <summary>
    /// A choice question counts only the answers, without the empty ones TextCount reports.
    /// </summary>
    public static string ChoiceCount(int answered) => $"{answered:N0} answered";

    /// <summary>A choice's share: how many picked it, and what percent of the total that is.</summary>
    public static string ChoiceNow(int count, int total) => $"{count:N0} · {SurveyRules.Percent(count, total)}%";

    /// <summary>
    /// What a person sees of the survey when they are invited: the title, the
    /// privacy, the day it is due and the questions.
    /// </summary>
    public static SurveyInviteDto PreviewInvite(string title, FormDefinitionBody body, DateTime today)
        => new()
        {
            Title = string.IsNullOrWhiteSpace(title) ? "Survey" : title.Trim(),
            Privacy = body.Settings.Privacy,
            DueOn = today.Date.AddDays(SurveyRules.Clean(body.Survey).DueDays),
            Pops = true,
            Questions = SurveyQuestionDto.Of(body),
        };

    /// <summary>
    /// Joins with commas and a final "and" and no serial comma: three items give "A, B and C". An
    /// empty list gives an empty string, which ReachLine never adds.
    /// </summary>
    public static string AndList(IReadOnlyList<string> items) => items.Count switch
    {
        0 => string.Empty,
        1 => items[0],
        _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
    };

    /// <summary>The ways a survey can go out, with their words.</summary>
    public static IReadOnlyList<(SurveyChannel Value, string Label)> Channels { get; } =
    [
        (SurveyChannel.InBox, SurveyRules.ChannelWord(SurveyChannel.InBox)),
        (SurveyChannel.Link, SurveyRules.ChannelWord(SurveyChannel.Link)),
    ];
}
