namespace Raldalio.Application.DTOs.Forms;

using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Forms;

#pragma warning disable CA1819

/// <summary>
/// Where and when a survey is put before somebody. <c>Scope</c> is what
/// picks the people - "all", "team" or "people", matching the subject of
/// the send.
/// </summary>
public sealed record SendSurveyRequest
{
    /// <summary>The questionnaire being sent out.</summary>
    public int FormTypeId { get; init; }

    /// <summary>"all", "team" or "people" - matches the send's Subject.</summary>
    [StringLength(20)]
    public string Scope { get; init; } = "all";

    /// <summary>Teams being asked, when the scope is team.</summary>
    public List<int> TeamIds { get; init; } = [];

    /// <summary>Named people being asked, when the scope is people.</summary>
    public List<int> PersonIds { get; init; } = [];

    /// <summary>The date the survey is due back by.</summary>
    public DateTime DueOn { get; init; }

    /// <summary>How it goes out.</summary>
    public SurveyChannel Channel { get; init; }
}

/// <summary>The result of one list write.</summary>
public sealed record SurveyWriteResultDto
{
    /// <summary>Whether the write went through.</summary>
    public bool Ok { get; init; }

    /// <summary>Why it did not, when it did not.</summary>
    public string? Problem { get; init; }

    /// <summary>The id of whatever was written, when one was.</summary>
    public int? Id { get; init; }

    /// <summary>A write that went through.</summary>
    public static SurveyWriteResultDto Done(int? id = null) => new() { Ok = true, Id = id };

    /// <summary>A write that did not.</summary>
    public static SurveyWriteResultDto Refused(string problem) => new() { Problem = problem };
}

/// <summary>
/// What a survey returned, tallied a question at a time.
/// Multiple-choice questions become a count per option. Textual questions
/// come back as the words themselves, never counted.
/// </summary>
public sealed record SurveyResultsDto
{
    /// <summary>The send itself.</summary>
    public SurveySendRowDto Send { get; init; } = new();

    /// <summary>Whether the caller may act on it.</summary>
    public bool CanAct { get; init; }

    /// <summary>The fewest responses any question rests on.</summary>
    public int Least { get; init; }

    /// <summary>Whether the caller may read the identified answers.</summary>
    public bool Readable { get; init; }

    /// <summary>How many identified answers there are.</summary>
    public int Named { get; init; }

    /// <summary>
    /// The earlier run of the same questionnaire it is compared with, when
    /// there is one.
    /// </summary>
    public string? ComparedWith { get; init; }

    /// <summary>The person at the top of the previous run, when there is one.</summary>
    public string? PreviousHead { get; init; }

    /// <summary>When the last reminder went out, when one did.</summary>
    public DateTime? RemindedAt { get; init; }

    /// <summary>The link the survey goes out on, when it is filled.</summary>
    public string? Link { get; init; }

    /// <summary>How many questions there are.</summary>
    public int QuestionCount { get; init; }

    /// <summary>The questions.</summary>
    public List<SurveyQuestionResultDto> Questions { get; init; } = [];

    /// <summary>Each named answer.</summary>
    public List<SurveyNamedRowDto> NamedRows { get; init; } = [];
}

/// <summary>One question's answers.</summary>
public sealed record SurveyQuestionResultDto
{
    /// <summary>The question's key.</summary>
    public string Key { get; init; } = "";

    /// <summary>The question as it was asked.</summary>
    public string Text { get; init; } = "";

    /// <summary>Whether the answer is a free word rather than a choice.</summary>
    public bool IsText { get; init; }

    /// <summary>How many people answered it at all.</summary>
    public int Answered { get; init; }

    /// <summary>How many each option got - multiple choice only.</summary>
    public List<SurveyOptionResultDto> Options { get; init; } = [];

    /// <summary>The words it came back as - textual only. Displayed, never counted.</summary>
    public List<SurveyTextAnswerDto> Texts { get; init; } = [];
}

/// <summary>How one option on a question was chosen.</summary>
public sealed record SurveyOptionResultDto(
    string Key, string Label, int Count, int? PreviousPercent);
