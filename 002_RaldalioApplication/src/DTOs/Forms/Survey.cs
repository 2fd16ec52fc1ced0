using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>One question the attendee must answer: just what they see.
/// <see cref="IsText"/> lets the webapp choose the control from the <em>structure</em> ("is this a text
/// answer?") rather than from the shown <see cref="Text"/>.</summary>
public sealed record SurveyQuestionDto
{
    /// <summary>
    /// Ties answers and conditions to this question; answers are keyed by it, so it must stay
    /// stable and unique within the form.
    /// </summary>
    public string Key { get; init; } = "";
    public string Text { get; init; } = "";
    public string? Help { get; init; }
    public bool IsText { get; init; }
    /// <summary>
    /// Empty for a text question; each entry's key is what the attendee sends back as the answer.
    /// </summary>
    public List<SurveyChoiceDto> Options { get; init; } = new();
    /// <summary>When set, this question counts only if the condition holds for the answers given so far.</summary>
    public FormCondition? When { get; init; }

    /// <summary>Flattens a form definition's questions into what a person answers. A blank help line
    /// becomes <see langword="null"/>, otherwise it is trimmed.</summary>
    public static List<SurveyQuestionDto> Of(FormDefinitionBody body) =>
        SurveyRules.Questions(body).Select(q => new SurveyQuestionDto
            {
                Key = q.Key, Text = q.Label,
                Help = string.IsNullOrWhiteSpace(q.Help) ? null : q.Help!.Trim(),
                IsText = SurveyRules.IsText(q.Kind),
                Options = SurveyRules.Options(q).Select(o => new SurveyChoiceDto(o.Key, o.Label)).ToList(),
                When = q.When,
            })
           .ToList();

    /// <summary>The questions this person actually counts as asked, given what they have answered so far.</summary>
    public static List<SurveyQuestionDto> Asked(IEnumerable<SurveyQuestionDto> questions, IReadOnlyDictionary<string, string?> answers) =>
        SurveyRules.Asked(questions, q => q.Key, q => q.When, answers, false);
}

/// <summary>
/// Key is what is stored and matched; Label is only shown, so it can change freely.
/// </summary>
public sealed record SurveyChoiceDto(string Key, string Label);

/// <summary>An attendee's answers. A choice answers by the option's <em>key</em>.</summary>
public sealed record AnswerSurveyRequest
{
    /// <summary>
    /// Keyed by question key. A choice question's value is the option key, so relabelling an option
    /// never changes stored answers.
    /// </summary>
    public Dictionary<string, string?> Answers { get; init; } = new();
    /// <summary>Only meaningful for an open survey: whether to go on the named roll.
    /// <see langword="null"/> leaves an earlier choice alone; <see langword="true"/> adds the person; <see langword="false"/>
    /// answers without joining.</summary>
    public bool? GaveName { get; init; }
}

/// <summary>One answer to a text question: <see cref="Text"/> is what was written and
/// <see cref="Who"/> names who answered it.</summary>
public sealed record SurveyTextAnswerDto(string Text, string Who);

/// <summary>A single attendee's answers, with the person's name where there is one — the shape
/// respondent-level reads answer with. A read only, never a create input.</summary>
public sealed record SurveyNamedRowDto
{
    /// <summary>
    /// What is shown for the person answering; empty string rather than null when unset.
    /// </summary>
    public string Name { get; init; } = "";
    /// <summary>The attendee's own team; <see langword="null"/> where no per-person team is on hand.</summary>
    public string? Team { get; init; }
    /// <summary>When this attendee answered; <see langword="null"/> when unknown.</summary>
    public DateTime? AnsweredAt { get; init; }
    /// <summary>Keyed by the question's key — an unanswered question does not appear.</summary>
    public Dictionary<string, string> Answers { get; init; } = new();
}

/// <summary>
/// One send of a survey to a person, with its questions carried along so the webapp needs no second
/// read.
/// </summary>
public sealed record SurveyInviteDto
{
    public int SendId { get; init; }
    public string Title { get; init; } = "";
    /// <summary>
    /// Decides whether answers are tied to names, which is what makes GaveName on an answer
    /// meaningful.
    /// </summary>
    public SurveyPrivacy Privacy { get; init; }
    public DateTime SentAt { get; init; }
    public DateTime DueOn { get; init; }
    public bool Pops { get; init; }
    /// <summary>The questions belonging to this send.</summary>
    public List<SurveyQuestionDto> Questions { get; init; } = new();
}
