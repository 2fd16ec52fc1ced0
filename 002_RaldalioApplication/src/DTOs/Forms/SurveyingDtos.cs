namespace Raldalio.Application.DTOs.Forms;

/// <summary>@catalog
/// One row on the Sent Surveys list.
/// </summary>
public sealed record SurveySendRowDto
{
    /// <summary>
    /// Key of the sent survey, distinct from FormTypeId, which identifies the reusable design it
    /// was sent from.
    /// </summary>
    public int Id { get; init; }
    public string Reference { get; init; } = "";
    public string Title { get; init; } = "";
    public Raldalio.Core.Forms.SurveyAudience Audience { get; init; }
    /// <summary>
    /// The audience as the composed scope line.
    /// </summary>
    public string ScopeLine { get; init; } = "";
    public DateTime SentAt { get; init; }
    public DateTime DueOn { get; init; }
    /// <summary>
    /// Null while the survey has not been closed; Open is stored separately rather than derived
    /// from this.
    /// </summary>
    public DateTime? ClosedAt { get; init; }
    public bool Open { get; init; }
    /// <summary>
    /// SentTo and Answered are counts of recipients, so a response rate is Answered / SentTo; guard
    /// SentTo of zero before dividing.
    /// </summary>
    public int SentTo { get; init; }
    public int Answered { get; init; }
    public Raldalio.Core.Forms.SurveyPrivacy Privacy { get; init; }
    public string SentBy { get; init; } = "";
    public Raldalio.Core.Forms.SurveyChannel Channel { get; init; }
}

/// <summary>@catalog
/// The pickers behind Send a Survey.
/// Designs are the reusable survey designs; Teams and People are the audiences a
/// survey can go to within the caller's scope. TeamScoped marks a caller whose
/// audience is limited to the teams they work with.
/// </summary>
public sealed record SurveySendSetupDto
{
    /// <summary>
    /// When true, Teams and People hold only the audiences this caller works with, not every team
    /// or person.
    /// </summary>
    public bool TeamScoped { get; init; }
    public List<SurveyDesignDto> Designs { get; init; } = [];
    public List<SurveyTeamDto> Teams { get; init; } = [];
    public List<SurveyPersonDto> People { get; init; } = [];
}

/// <summary>@catalog One survey design in the picker.</summary>
public sealed record SurveyDesignDto
{
    public int FormTypeId { get; init; }
    public string Title { get; init; } = "";
    public Raldalio.Core.Forms.SurveyAudience To { get; init; }
    public int Questions { get; init; }
    public Raldalio.Core.Forms.SurveyPrivacy Privacy { get; init; }
    /// <summary>
    /// Offset from the send date, e.g. a send on the 1st with DueDays 14 gives a due date of the
    /// 15th.
    /// </summary>
    public int DueDays { get; init; }
    /// <summary>Days after the send before a reminder is due.</summary>
    public int ReminderDays { get; init; }
}

/// <summary>@catalog One team the survey can go to.</summary>
public sealed record SurveyTeamDto(int Id, string Name);

/// <summary>@catalog One person the survey can go to.</summary>
public sealed record SurveyPersonDto(int Id, string Name, Raldalio.Core.Forms.SurveyAudience Kind, List<int> TeamIds)
{
    /// <summary>The person's own team: the first of their teams, none as 0.</summary>
    public int TeamId => TeamIds.FirstOrDefault();
}
